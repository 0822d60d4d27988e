// This module defines the RequestBase class.

namespace App.Core
{
  using ConnectionPooling;
  using App.Resources;

  /// <summary>Base class for connection and context messages.</summary>
  internal abstract class RequestBase
  {
    private ProviderBase ssp_;
    private SspSession chain_;
    private int reference_;
    private ReferenceKind type_;
    private bool isActive_;
    abstract internal void Process(ErrorsHandler errors);

    ///<summary>Construct the message with the SSP type.</summary>
    internal RequestBase(ReferenceKind type)
    {
      type_ = type;
    }

    ///<summary>Set the BriveNia messsage chain.</summary>
    internal void SetChain(SspSession chain)
    {
      chain_ = chain;
    }

    ///<summary>Set the BriveNia driver.</summary>
    internal void SetSsp(ProviderBase ssp)
    {
      ssp_ = ssp;
    }

    ///<summary>Return the chain.</summary>
    internal SspSession Chain()
    {
      return chain_;
    }

    ///<summary>Return or set whether the context is active.</summary>
    internal bool IsActive()
    {
      return isActive_;
    }

    internal void SetActive(bool value)
    {
      isActive_ = value;
    }

    ///<summary>Return or set the object handle reference.</summary>
    internal int Reference
    {
      get
      {
        return reference_;
      }
      set
      {
        reference_ = value;
      }
    }

    ///<summary>Return the driver.</summary>
    internal ProviderBase Ssp()
    {
      return ssp_;
    }

    ///<summary>Return the BriveNia message type.</summary>
    internal ReferenceKind RequestType
    {
      get
      {
        return type_;
      }
    }

    /// <summary>
    /// Create, build, and send a statement.
    /// </summary>
    internal void Dispatch(ProtocolParameter[] parameters, global::Connections.ConnectionBase connection, ErrorsHandler errors)
    {
      // The message is added to the chain before send, so it goes out with any messages already
      // queued on the chain; SetChain and SetSsp must have been called first.
      MessageBase message = ssp_.CreateProvideSetCall(parameters, this);
      chain_.AddCodec(message);
      chain_.send(connection, errors);
    }

    /// <summary>
    /// Create, build, and send a statement.
    /// </summary>
    internal void DispatchPrepared(ProtocolParameter[] parameters, global::Connections.ConnectionBase connection, ErrorsHandler errors)
    {
      // Same as Dispatch except the parameters are passed through UnbindParameters, for prepared
      // statements.
      MessageBase message = ssp_.CreateProvideGetCall(parameters, this);
      chain_.AddCodec(message);
      chain_.send(connection, errors);
    }
  }
}
