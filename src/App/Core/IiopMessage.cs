/*
 * Holds the header fields of one IIOP/GIOP message, with protoId as the four ASCII bytes G, I, O,
 * P and version 1.1. Constructors and setters validate every enum value they store, because a cast
 * can produce numbers outside the declared members. The setters also reject a request id or data
 * length of zero or less, an object key longer than 64 bytes and an operation longer than 32.
 * Fragment kinds are allowed only on requests and replies, and setting either of those types
 * resets the fragment to single. No wire bytes are read or written here.
 */
using System;

using BriveNia.SuiteAnalyticsConnect;

using App.Resources;

namespace App.Core
{
    internal class IiopMessage
    {

        internal enum MessageType
        {
            kMSG_REQUEST = 0,
            kMSG_REPLY = 1,
            kMSG_CANCEL = 2,
            kMSG_CLOSE = 3,
            kMSG_ERROR = 4
        }

        internal enum ReplyStatus
        {
            kREPLY_NO_EXCEPTION = 0,
            kREPLY_USER_EXCEPTION = 1,
            kREPLY_SYSTEM_EXCEPTION = 2,
            kREPLY_LOCATION_FORWARD = 3
        }

        internal enum FragmentKind
        {
            kFRAG_SINGLE = 0,
            kFRAG_FIRST = 1,
            kFRAG_MIDDLE = 2,
            kFRAG_LAST = 3
        }

        // See IIOP specification, page 17-40 to 17-55

        internal static readonly byte[] protoId = { (byte)'G', (byte)'I', (byte)'O', (byte)'P' };

        internal const int majorVersion = 1;
        internal const int minorVersion = 1;

        /// <summary>
        /// Upper bounds checked by SetObjectKey and SetOperation: a 64-byte key is accepted and a
        /// 65-byte one throws.
        /// </summary>
        internal const int kOBJECTKEYLEN = 64;
        internal const int kOPERATIONLEN = 32;

        // Defaults
        internal static readonly byte[] defaultObjectKey = { (byte)'I', (byte)'I', (byte)'O', (byte)'P', (byte)':', (byte)'s', (byte)'l', (byte)'x', (byte)':', (byte)':' };
        /// <summary>
        /// Shared static defaults. Until a setter replaces them, GetObjectKey and GetOperation
        /// return these same arrays, so writing into the result changes the default for every
        /// message.
        /// </summary>
        internal static readonly byte[] defaultOperationTarget = { (byte)'S', (byte)'S', (byte)'P' };

        private MessageType msgType_;

        private int requestId_;

        /// <summary>
        /// Starts as kFRAG_SINGLE, the enum's zero value, so a new message is unfragmented.
        /// </summary>
        private FragmentKind fragment_;

        /// <summary>
        /// Starts as kREPLY_NO_EXCEPTION unless the four-argument constructor sets it.
        /// </summary>
        private ReplyStatus replyStatus_;

        private int dataLen_;

        /// <summary>
        /// No member of this class changes it, so IsReply returns true for every instance.
        /// </summary>
        private bool reply_ = true;

        /// <summary>
        /// Starts true; UseLittleEndian and UseBigEndian only flip this flag for whoever reads
        /// IsBigEndian.
        /// </summary>
        private bool bigEndian_ = true;

        private byte[] objectKey_ = defaultObjectKey;

        private byte[] operation_ = defaultOperationTarget;

        internal IiopMessage(MessageType type)
        {
            ValidateMessageType(type);
            msgType_ = type;
        }

        /// <summary>
        /// Constructors store requestId and dataLen without the range checks that SetRequestId and
        /// SetDataLength apply, so 0 is accepted here.
        /// </summary>
        internal IiopMessage(MessageType type,
                   int dataLen)
        {
            ValidateMessageType(type);
            msgType_ = type;
            dataLen_ = dataLen;
        }

        internal IiopMessage(MessageType type,
                   int requestId,
                   int dataLen)
        {
            ValidateMessageType(type);
            msgType_ = type;
            requestId_ = requestId;
            dataLen_ = dataLen;
        }

        internal IiopMessage(MessageType type,
                   int requestId,
                   int dataLen,
                   ReplyStatus replyStatus)
        {
            ValidateMessageType(type);
            ValidateReplyStatus(replyStatus);
            msgType_ = type;
            requestId_ = requestId;
            dataLen_ = dataLen;
            replyStatus_ = replyStatus;
        }

        /// <summary>
        /// Call after the message type is final. ValidateFragment checks the current type, and only
        /// requests and replies accept any fragment, even kFRAG_SINGLE.
        /// </summary>
        internal void SetFragment(FragmentKind value)
        {
            ValidateFragment(value);
            fragment_ = value;
        }

        internal FragmentKind GetFragment()
        {
            return (fragment_);
        }

        /// <summary>
        /// Validates first, so an unknown type leaves msgType_ unchanged. Switching to cancel,
        /// close or error keeps whatever fragment was set before.
        /// </summary>
        internal void SetMessageType(MessageType value)
        {
            ValidateMessageType(value);
            msgType_ = value;
            if (value == MessageType.kMSG_REQUEST || value == MessageType.kMSG_REPLY)
            {
                if (fragment_ != FragmentKind.kFRAG_SINGLE)
                {
                    fragment_ = FragmentKind.kFRAG_SINGLE;
                }
            }
        }

        internal MessageType GetMessageType()
        {
            return (msgType_);
        }

        internal int GetRequestId()
        {
            return (requestId_);
        }

        internal void SetRequestId(int value)
        {
            // Zero and negative ids are rejected; 1 is the smallest accepted.
            if (value <= 0)
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_REQUESTID);
            }
            requestId_ = value;
        }

        internal bool IsReply()
        {
            return (reply_);
        }

        internal ReplyStatus GetReplyStatus()
        {
            return (replyStatus_);
        }

        internal void SetReplyStatus(ReplyStatus value)
        {
            ValidateReplyStatus(value);
            replyStatus_ = value;
        }

        internal int GetDataLength()
        {
            return (dataLen_);
        }

        internal void SetDataLength(int value)
        {
            // Zero and negative lengths throw, so an empty body cannot be recorded through this
            // setter.
            if (value <= 0)
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_DATALEN);
            }
            dataLen_ = value;
        }

        internal bool IsBigEndian()
        {
            return (bigEndian_);
        }

        internal void UseLittleEndian()
        {
            bigEndian_ = false;
        }

        internal void UseBigEndian()
        {
            bigEndian_ = true;
        }

        internal byte[] GetObjectKey()
        {
            return (objectKey_);
        }

        internal void SetObjectKey(byte[] value)
        {
            // Only the length is checked; the array is kept by reference.
            if (value.Length > kOBJECTKEYLEN)
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_OBJECTKEY);
            }
            objectKey_ = value;
        }

        internal byte[] GetOperation()
        {
            return (operation_);
        }

        internal void SetOperation(byte[] value)
        {
            if (value.Length > kOPERATIONLEN)
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_OPERATION);
            }
            operation_ = value;
        }

        internal void LogMessage()
        {
            // Writes to standard output regardless of any trace setting; only the request and
            // reply lines include the id.
            switch (msgType_)
            {
                case MessageType.kMSG_REQUEST:
                    Console.Out.WriteLine("IIOP Request " + requestId_.ToString());
                    break;
                case MessageType.kMSG_REPLY:
                    Console.Out.WriteLine("IIOP Reply " + requestId_.ToString());
                    break;
                case MessageType.kMSG_CANCEL:
                    Console.Out.WriteLine("IIOP Cancel");
                    break;
                case MessageType.kMSG_CLOSE:
                    Console.Out.WriteLine("IIOP Close");
                    break;
                case MessageType.kMSG_ERROR:
                    Console.Out.WriteLine("IIOP Error");
                    break;
            }
        }

        private void ValidateMessageType(MessageType type)
        {
            switch (type)
            {
                case MessageType.kMSG_REQUEST:
                case MessageType.kMSG_REPLY:
                case MessageType.kMSG_CANCEL:
                case MessageType.kMSG_CLOSE:
                case MessageType.kMSG_ERROR:
                    break;
                // Reached by numbers cast to MessageType that match no member, for example
                // (MessageType)7.
                default:
                    throw OpenAccessException.FromCode(ErrorCode.IIOP_MSGTYPE);
            }
        }

        private void ValidateFragment(FragmentKind value)
        {
            // Checked before the value itself, so on a cancel message even a valid kind gives the
            // not-allowed error rather than the invalid-fragment one.
            if (msgType_ != MessageType.kMSG_REQUEST && msgType_ != MessageType.kMSG_REPLY)
            {
                throw OpenAccessException.FromCode(ErrorCode.IIOP_FRAGNOTALL);
            }
            switch (value)
            {
                case FragmentKind.kFRAG_SINGLE:
                case FragmentKind.kFRAG_FIRST:
                case FragmentKind.kFRAG_MIDDLE:
                case FragmentKind.kFRAG_LAST:
                    break;
                default:
                    throw OpenAccessException.FromCode(ErrorCode.IIOP_FRAGMENT);
            }
        }

        private void ValidateReplyStatus(ReplyStatus value)
        {
            switch (value)
            {
                case ReplyStatus.kREPLY_NO_EXCEPTION:
                case ReplyStatus.kREPLY_USER_EXCEPTION:
                case ReplyStatus.kREPLY_SYSTEM_EXCEPTION:
                case ReplyStatus.kREPLY_LOCATION_FORWARD:
                    break;
                default:
                    throw OpenAccessException.FromCode(ErrorCode.IIOP_REPLYSTATUS);
            }
        }
    }
}
