using App.Core;
using App.Resources;

// This module provides the PartialFetchRequest class.

namespace App.Security
{
  /// <summary>
  /// This class encodes a PREPARED_STATEMENT_PARTIAL_FETCH message or reads the response of this message from the server.
  /// </summary>
  internal class PartialFetchRequest : MessageBase
  {
    private IStreamableValue variable_;
    private SspIndicator indicator_;
    private byte[] area_;
    private int offset_;
    private int length_;
    private int lengthReturned_;
    private int offsetAtServer_;

        ///<summary>Construct this object, setting the message type and context.</summary>
        public PartialFetchRequest(IStreamableValue strVar, RequestBase context) : base(SspFunction.kSSP_FUNC_PARTIALFETCH, context) {
            variable_ = strVar;
        }

    /// <summary>Write the body of the message.</summary>
    protected override void WriteContext()
    {
      // The field order (reference, data descriptor, server offset) is the wire layout and must
      // match the reader on the server.
      sos.WriteReference(context.Reference);
      // setData must run before encoding, since length_ is sent here and area_, offset_ and
      // length_ are filled on decode.
      variable_.writeObjectOn(sos, length_);
      sos.WriteCompactInt(offsetAtServer_);
    }

    /// <summary>Read the body of the message.</summary>
    protected override void ReadPayload()
    {
      indicator_ = sis.ReadIndicator();
      // A null indicator means no data was sent, so the buffer is left untouched and zero is
      // returned.
      if (indicator_ != SspIndicator.kSSP_INDICATOR_NULL)
      {
        lengthReturned_ = variable_.readLongData(sis, area_, offset_, length_);
      }
      else
      {
        lengthReturned_ = 0;
      }
    }

    ///<summary>Set the data.</summary>
    public virtual void setData(byte[] area, int offset, int length)
    {
      area_ = area;
      offset_ = offset;
      length_ = length;
    }

    ///<summary>Set the offset to be encoded with this message.</summary>
    public virtual void setOffsetAtServer(int offsetAtServer)
    {
      offsetAtServer_ = offsetAtServer;
    }

    /// <summary>
    /// Return the indicator read from the server.
    /// </summary>
    public virtual SspIndicator getIndicator()
    {
      return indicator_;
    }

    /// <summary>
    /// Return the length returned from the server.
    /// </summary>
    public virtual int getLengthReturned()
    {
      return lengthReturned_;
    }
  }
}
