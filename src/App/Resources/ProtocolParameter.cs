/*
 * Holds one connection property exchanged with the server: an id, a wire type, and a value that is
 * a string, an int or a byte array. The type decides how writeObject encodes the value and how
 * readObject parses the server's answer, and each setter changes the type together with the value.
 * A parameter built with only an id and a type has no value and can be sent in a GET request,
 * after which readObject fills it in.
 */
using System;
using System.Linq;
using BriveNia.SuiteAnalyticsConnect;
using App.Core;

namespace App.Resources {
    internal class ProtocolParameter {
    
        private ConnectionPropertyId pid_;
    
        private SspDataType type_;
    
        /// <summary>
        /// Holds a boxed int, a string or a byte array matching type_, or null when only the id and
        /// type were given.
        /// </summary>
        private object data_;
        
        public ProtocolParameter(ConnectionPropertyId pid, SspDataType type) {
            this.pid_ = pid;
            this.type_ = type;
        }

        public ProtocolParameter(ConnectionPropertyId pid, string value) : this(pid, SspDataType.kSSP_TYPE_CHAR) {
            this.data_ = value;
        }
        
        public ProtocolParameter(ConnectionPropertyId pid, int value) : this(pid, SspDataType.kSSP_TYPE_INT32) {
            this.data_ = value;
        }
        
        public ProtocolParameter(ConnectionPropertyId pid, byte[] value) : this(pid, SspDataType.kSSP_TYPE_BINARY) {
            this.data_ = value;
        }

        // Access integer data.
        public int GetIntValue() {
            // Unboxing throws InvalidCastException when data_ holds a string or an array, and
            // NullReferenceException when it is null.
            return ((int)data_);
        }
        
        // Access integer data.
        public void SetIntValue(int value) {
            this.type_ = SspDataType.kSSP_TYPE_INT32;
            this.data_ = value;
        }
        
        // Access String data
        public string GetStringValue() {
            // Returns null when no value is set; a boxed int or a byte array here makes the cast
            // throw InvalidCastException.
            return ((string)(data_));
        }

        // Access String data.
        public void SetStringValue(string value) {
            this.type_ = SspDataType.kSSP_TYPE_CHAR;
            this.data_ = value;
        }
        
        // Access Binary data.
        public byte[] GetBinaryValue() {
            return ((byte[])data_);
        }

        // Access Binary data.
        public void SetBinaryValue(byte[] value) {
            this.type_ = SspDataType.kSSP_TYPE_BINARY;
            this.data_ = value;
        }
        
        // This routine is used to access the PID.
        public ConnectionPropertyId GetPid() {
            return this.pid_;
        }
        
        // Read an object from the server.
        public void readObject(WireReader reader) {
            // The current type_ chooses the decoder, so the parameter must already have the type
            // it was requested with; the value read replaces data_, and the type stays as it was.
            switch (this.type_) {
                case SspDataType.kSSP_TYPE_BINARY:
                    this.data_ = ProviderBase.ReadValue(reader, this.type_, ICredential.kRSRVC_TYPE_BINARY).GetBytes();
                    break;
                case SspDataType.kSSP_TYPE_CHAR:
                    this.data_ = ProviderBase.ReadValue(reader, this.type_, ICredential.kRSRVC_TYPE_CHAR).GetString();
                    break;
                case SspDataType.kSSP_TYPE_INT32:
                    this.data_ = ProviderBase.ReadValue(reader, this.type_, ICredential.kRSRVC_TYPE_INTEGER).GetInt32();
                    break;
                default:
                    // Only binary, char and int32 values can be read; any other type raises
                    // INVALID_SQLNKDBTYPE.
                    throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INVALID_SQLNKDBTYPE);
            }
        }

        public void writeObject(WireWriter writer, InfoAccessMode direction) {
            // Every request carries the id as a full int followed by the type in compact form.
            writer.WriteInt((int)this.pid_);
            writer.WriteCompact((int)this.type_);
            // If we are not sending a get, write out the value.
            if (direction != InfoAccessMode.kSSP_INFO_GET) {
                // String values are encoded with the writer's own encoding.
                ProviderBase.WriteValue(writer, this.type_, this.data_, writer.GetEncoding());
            }
        }
    }
}
