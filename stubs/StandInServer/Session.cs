// Stand-in for the real database server: GIOP framing, SPDUs and the connect exchange of one client connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using App.Core;
using Connections;

namespace StandInServer
{
	/// <summary>One client TCP connection: a main session (CONNECT ... FINISH) or a cancel connection (one EXPDATA).</summary>
	internal sealed class Session
	{
		private static readonly Dictionary<string, Dispatcher> sessions_ = new Dictionary<string, Dispatcher>();
		private readonly Stream stream_;
		private readonly Socket socket_;
		private byte[] key_ = new byte[0];
		private Dispatcher dispatcher_;

		public Session(Stream stream, Socket socket)
		{
			stream_ = stream;
			socket_ = socket;
		}

		public void Run()
		{
			try
			{
				while (true)
				{
					int requestId;
					byte[] data = ReadRequest(out requestId);
					if (data == null)
					{
						return;
					}
					MemoryStream input = new MemoryStream(data);
					byte[] key = ReadBytes(input, input.ReadByte());
					int tag = input.ReadByte();
					switch (tag)
					{
					case (int)SessionConstants.SiCode.kSI_CONNECT:
						Connect(input, requestId);
						break;
					case (int)SessionConstants.SiCode.kSI_SINGLE_GDT:
						byte[] payload = new byte[data.Length - (int)input.Position];
						input.Read(payload, 0, payload.Length);
						SendReply(requestId, SessionConstants.SiCode.kSI_SINGLE_GDT, dispatcher_.Handle(payload));
						break;
					case (int)SessionConstants.SiCode.kSI_FINISH:
						Options.Log("FINISH");
						SendReply(requestId, SessionConstants.SiCode.kSI_DISC, null);
						return;
					case (int)SessionConstants.SiCode.kSI_TYPEDATA:
						break;
					case (int)SessionConstants.SiCode.kSI_EXPDATA:
						Cancel(input, key, requestId);
						return;
					default:
						Options.Log("unexpected SPDU tag " + tag);
						return;
					}
				}
			}
			finally
			{
				if (dispatcher_ != null)
				{
					lock (sessions_)
					{
						sessions_.Remove(Convert.ToBase64String(key_));
					}
					dispatcher_.Dispose();
				}
			}
		}

		/// <summary>CONNECT: parameters up to tag 9 (int16 user-data length), then the SSP connect payload; answers ACCEPT.</summary>
		private void Connect(MemoryStream input, int requestId)
		{
			int tag;
			while ((tag = input.ReadByte()) != SessionConstants.kTag_UserData)
			{
				if (tag < 0)
				{
					throw new IOException("CONNECT without user data");
				}
				int length = input.ReadByte();
				input.Position += length;
			}
			input.Position += 2;
			// The client attributes (requested SSP range, client type/version, types) need no answer beyond ours.
			WireReader reader = new WireReader(ServerEncoding.AsciiEncoding);
			reader.SetStream(input);
			reader.ReadBytes(WireWriter.Preamble.Length);
			int count = reader.ReadInt();
			for (int i = 0; i < count && input.Position < input.Length; i++)
			{
				PacketBase.Read(reader);
			}
			key_ = RandomNumberGenerator.GetBytes(4);
			dispatcher_ = new Dispatcher();
			lock (sessions_)
			{
				sessions_[Convert.ToBase64String(key_)] = dispatcher_;
			}
			MemoryStream reply = new MemoryStream();
			WireWriter writer = new WireWriter(ServerEncoding.AsciiEncoding);
			writer.SetStream(reply);
			writer.WritePreamble();
			writer.WriteInt(5);
			WriteIntPacket(writer, SspAttribute.kSSP_ATTR_INFO_SERVERTYPE, 1);
			WriteIntPacket(writer, SspAttribute.kSSP_ATTR_INFO_SERVERVERSION, Options.ServerVersion);
			WriteIntPacket(writer, SspAttribute.kSSP_ATTR_SELECTED_SSP, Options.SspLevel);
			WriteIntPacket(writer, SspAttribute.kSSP_ATTR_SELECTED_TYPES, 0x7FF);
			byte[] charset = System.Text.Encoding.ASCII.GetBytes(Options.Charset);
			writer.WriteInt((int)SspAttribute.kSSP_ATTR_INFO_CHARSET);
			writer.WriteInt(charset.Length + 4);
			writer.WriteBytes(charset);
			byte[] payload = reply.ToArray();

			MemoryStream spdu = new MemoryStream();
			spdu.WriteByte(5); spdu.WriteByte(1); spdu.WriteByte(1);                   // version 1
			spdu.WriteByte(2); spdu.WriteByte(1); spdu.WriteByte(6);                   // transport + interrupt, no dead-connection probe
			spdu.WriteByte(3); spdu.WriteByte(2); spdu.WriteByte(0); spdu.WriteByte(0x35); // half duplex, expedited, exception, typed data
			spdu.WriteByte(4); spdu.WriteByte(8);
			WriteInt(spdu, int.MaxValue);
			WriteInt(spdu, int.MaxValue);
			byte[] selector = Selector((IPEndPoint)socket_.LocalEndPoint);
			spdu.WriteByte(7); spdu.WriteByte((byte)selector.Length); spdu.Write(selector, 0, selector.Length);
			spdu.WriteByte(8); spdu.WriteByte((byte)selector.Length); spdu.Write(selector, 0, selector.Length);
			spdu.WriteByte(9); spdu.WriteByte((byte)(payload.Length >> 8)); spdu.WriteByte((byte)payload.Length);
			spdu.Write(payload, 0, payload.Length);
			Options.Log("CONNECT -> ACCEPT (SSP " + Options.SspLevel + ", charset " + Options.Charset + ")");
			SendReply(requestId, SessionConstants.SiCode.kSI_ACCEPT, spdu.ToArray());
		}

		private static void WriteIntPacket(WireWriter writer, SspAttribute id, int value)
		{
			writer.WriteInt((int)id);
			writer.WriteInt(4);
			writer.WriteInt(value);
		}

		/// <summary>IPv4 (4 bytes) or IPv6 (16 bytes) address followed by the int16 port.</summary>
		private static byte[] Selector(IPEndPoint endPoint)
		{
			IPAddress address = endPoint.Address.IsIPv4MappedToIPv6 ? endPoint.Address.MapToIPv4() : endPoint.Address;
			byte[] ip = address.GetAddressBytes();
			byte[] selector = new byte[ip.Length + 2];
			ip.CopyTo(selector, 0);
			selector[ip.Length] = (byte)(endPoint.Port >> 8);
			selector[ip.Length + 1] = (byte)endPoint.Port;
			return selector;
		}

		/// <summary>Cancel connection: EXPDATA user data `01 int32 pendingRequestId`; the answer echoes it.</summary>
		private void Cancel(MemoryStream input, byte[] key, int requestId)
		{
			byte[] data = ReadBytes(input, input.ReadByte());
			key_ = key;
			Dispatcher target;
			lock (sessions_)
			{
				sessions_.TryGetValue(Convert.ToBase64String(key), out target);
			}
			Options.Log("CANCEL " + (target != null ? "of a running request" : "for an unknown session"));
			if (target != null)
			{
				target.Cancel();
			}
			byte[] reply = new byte[data.Length + 1];
			reply[0] = (byte)data.Length;
			data.CopyTo(reply, 1);
			SendReply(requestId, SessionConstants.SiCode.kSI_EXPDATA, reply);
			key_ = new byte[0];
		}

		/// <summary>Reads one GIOP request; returns its data (SPDU + payload), or null at end of stream.</summary>
		private byte[] ReadRequest(out int requestId)
		{
			requestId = 0;
			byte[] header = new byte[12];
			if (!ReadFully(header, true))
			{
				return null;
			}
			if (header[0] != 'G' || header[1] != 'I' || header[2] != 'O' || header[3] != 'P' || header[7] != 0)
			{
				throw new IOException("not a GIOP request");
			}
			byte[] body = new byte[GetInt(header, 8)];
			ReadFully(body, false);
			requestId = GetInt(body, 4);
			// svc ctx, request id, flags, object key (int32 n, n bytes, (n/4+1)*4-n pad), operation (int32 n incl. NUL),
			// principal, int32 dataLength, one pad byte, data.
			int keyLength = GetInt(body, 12);
			int at = 16 + keyLength + ((keyLength / 4 + 1) * 4 - keyLength);
			at += 4 + GetInt(body, at) + 4;
			int dataLength = GetInt(body, at);
			if (dataLength <= 0 || at + 5 + dataLength != body.Length)
			{
				throw new IOException("bad GIOP request body");
			}
			byte[] data = new byte[dataLength];
			Array.Copy(body, at + 5, data, 0, dataLength);
			return data;
		}

		/// <summary>GIOP reply (status 0, body byte order 0) carrying `keyLen key tag` + data.</summary>
		private void SendReply(int requestId, SessionConstants.SiCode tag, byte[] data)
		{
			int dataLength = 1 + key_.Length + 1 + (data == null ? 0 : data.Length);
			MemoryStream message = new MemoryStream();
			message.Write(new byte[] { (byte)'G', (byte)'I', (byte)'O', (byte)'P', 1, 1, 0, 1 }, 0, 8);
			WriteInt(message, 17 + dataLength);
			WriteInt(message, 0);
			WriteInt(message, requestId);
			WriteInt(message, 0);
			WriteInt(message, dataLength);
			message.WriteByte(0);
			message.WriteByte((byte)key_.Length);
			message.Write(key_, 0, key_.Length);
			message.WriteByte((byte)(int)tag);
			if (data != null)
			{
				message.Write(data, 0, data.Length);
			}
			stream_.Write(message.GetBuffer(), 0, (int)message.Length);
			stream_.Flush();
		}

		private bool ReadFully(byte[] buffer, bool endAllowed)
		{
			int total = 0;
			while (total < buffer.Length)
			{
				int n = stream_.Read(buffer, total, buffer.Length - total);
				if (n <= 0)
				{
					if (endAllowed && total == 0)
					{
						return false;
					}
					throw new EndOfStreamException();
				}
				total += n;
			}
			return true;
		}

		private static byte[] ReadBytes(Stream input, int count)
		{
			byte[] data = new byte[Math.Max(count, 0)];
			input.Read(data, 0, data.Length);
			return data;
		}

		private static int GetInt(byte[] buffer, int at)
		{
			return (buffer[at] << 24) | (buffer[at + 1] << 16) | (buffer[at + 2] << 8) | buffer[at + 3];
		}

		private static void WriteInt(Stream stream, int value)
		{
			stream.WriteByte((byte)(value >> 24));
			stream.WriteByte((byte)(value >> 16));
			stream.WriteByte((byte)(value >> 8));
			stream.WriteByte((byte)value);
		}
	}
}
