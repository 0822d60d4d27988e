// This module defines the MessageBase class.

namespace App.Resources
{
  using App.Core;

  /// <summary>
  /// Base class for all SQL*BriveNia messages.
  /// 
  /// Messages supply a message type and context to the constructor.
  /// 
  /// Messages that encode a message body must override WriteContext.
  /// 
  /// Messages that decode a message body must override ReadPayload.
  /// </summary>
  internal class MessageBase
  {
    internal SspFunction sspCall;
    internal SspReturnCode sspError;
    internal RequestBase context;
    internal WireWriter sos;
    internal WireReader sis;
    protected int lenSubPacket;
    protected int delimiter;

    ///<summary>Construct the message, but do not set its type.</summary>
    public MessageBase()
    {
    }

    ///<summary>Construct the message, setting its type and context.</summary>
    public MessageBase(SspFunction sspCall, RequestBase context)
    {
      this.sspCall = sspCall;
      this.context = context;
    }

    /// <summary>Encode the sub packet.</summary>
    public void encode()
    {
      // Sub-packet layout: packed function code, a 4-byte length, then the body.
      sos.WritePackedInt((int) sspCall);

      // Remember length address so we can fix.
      int lengthPosition = sos.GetPosition();
      // Placeholder length, patched once the body size is known.
      sos.WriteInt(0); // lenSubPacket.

      WriteContext();

      // The length counts only the body after the 4-byte field; e.g. the field at 10 and the end
      // at 30 gives 16.
      sos.WriteIntAt(lengthPosition, sos.GetPosition() - lengthPosition - 4);
    }

    protected virtual void WriteContext()
    {
      sos.WriteReference(context.Reference);
    }

    public virtual void decode()
    {
      lenSubPacket = sis.ReadInt();
      long start = sis.GetPosition();
      // The header is read for success, warning and error; the payload only for success and
      // warning.
      if (sspError == SspReturnCode.kSSP_RC_SUCCESS || sspError == SspReturnCode.kSSP_RC_WARNING || sspError == SspReturnCode.kSSP_RC_ERROR)
      {
        ReadHeader();
      }
      if (sspError == SspReturnCode.kSSP_RC_SUCCESS || sspError == SspReturnCode.kSSP_RC_WARNING)
      {
        ReadPayload();
      }
      if (sspError == SspReturnCode.kSSP_RC_ERROR)
      {
        long end = sis.GetPosition();
        // On error the rest of the sub-packet is skipped using its declared length, so unread
        // payload cannot shift the delimiter check.
        sis.Skip(lenSubPacket - (end - start));
      }
      delimiter = sis.ReadSByte();
      // Each sub-packet must end with the 0xCC delimiter; anything else means the stream is out of
      // step, and decoding stops with an error.
      if (delimiter != -52/* 0xCC */)
      {
        throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
      }
      ReadTrailer();
    }

    protected virtual void ReadHeader()
    {
    }

    protected virtual void ReadPayload()
    {
    }

    protected virtual void ReadTrailer()
    {
    }
  }
}
