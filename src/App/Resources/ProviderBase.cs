/*
 * Turns server column type codes into wire data types and moves single values between
 * WireReader/WireWriter and typed objects, behind an abstract class whose subclasses build the
 * readers, writers, encodings, sessions and request messages for each server operation. A column's
 * ICredential code goes through MapRsrvcToSspType to an SspDataType. That SspDataType picks the
 * read branch in ReadValue, the write branch in WriteValue and the CLR type from ToClrType.
 * ReadValue also takes the original ICredential code, because some SSP types stand for more than
 * one server type. The static helpers need no instance and use no abstract member.
 */
namespace App.Resources
{
	using global::Connections;
	using System;
	using System.Collections;
	using System.Data.Common;
	using ArrayList = System.Collections.ArrayList;
	using BriveNia.SuiteAnalyticsConnect;
	using BriveNia.SuiteAnalyticsConnect.ssp;
	using App.Core;
	using App.Security;
	using App.Encryption;

	/// <summary>
	/// Subclasses implement every abstract member; the static helpers after them are self-contained
	/// and can be called as ProviderBase.X without a provider instance.
	/// </summary>
	internal abstract class ProviderBase
	{
		internal abstract int GetSspLevel();

		internal abstract int GetServerVersion();

		internal abstract WireReader CreateWireReader();

		internal abstract WireWriter CreateWireWriter();

		internal abstract ServerEncoding ResolveEncoding(string name);

		internal abstract void SetCursorName(string name);

		internal abstract byte[] EncodeString(string name);

		internal abstract SspSession CreateSspSession();

		internal abstract CommandInfo PrepareCommand(RequestBase request, ArrayList items);

		internal abstract ReaderInfo CreateReaderFor(string name, RequestBase request);

		internal abstract MessageBase CreateCloseRequest(RequestBase request);

		internal abstract MessageBase CreateCloseCursorRequest(RequestBase request);

		internal abstract MessageBase CreateCommitRequest(RequestBase request);

		internal abstract BatchResult CreateDefineDescribeCall(ICollection items, RequestBase request);

		internal abstract BatchResult CreateDefineDescribeParamCall(ICollection items, RequestBase request);

		internal abstract ExecuteQueryCall CreateExecuteCall(RequestBase request, OpenAccessParameter[] parameters);

		internal abstract ExecuteArrayCall CreateExecuteArrayCall(RequestBase request, int count, OpenAccessParameter[] parameters);

		internal abstract ExecuteDirectCall CreateExecuteDirectCall(string commandText, string name, RequestBase request, OpenAccessParameter[] parameters);

		internal abstract ExecuteRsnCall CreateExecuteRsnCall(RequestBase request, MetadataReason reason, OpenAccessParameter[] parameters);

		internal abstract ExtendedDefineCall CreateExtendedDefineCall(OpenAccessParameter[] parameters, ColumnCollection columns, RequestBase request);

		internal abstract FetchCall CreateFetchCall(int flags, ColumnCollection columns, OpenAccessParameter[] parameters, RequestBase request);

		internal abstract RowContext CreateFreeVariablesCall(SspBindKind kind, RequestBase request);

		internal abstract DescribeCall CreateGetDescribeCall(ICollection items, RequestBase request);

		internal abstract DescribeCall CreateGetDescribeParamCall(ICollection items, RequestBase request);

		internal abstract ProvideGetCall CreateProvideGetCall(ICollection items, RequestBase request);

		internal abstract MessageBase CreateLogoffRequest(RequestBase request);

		internal abstract LogonCall CreateLogonCall(AttributeMap attributes, RequestBase request);

		internal abstract LogonForXaCall CreateLogonForXaCall(AttributeMap attributes, RequestBase request);

		internal abstract NextResultCall CreateNextResultCall(RequestBase request, OpenAccessParameter[] parameters);

		internal abstract OpenSessionCall CreateOpenSessionCall(int count, RequestBase request, OpenSessionCall.OpenFinishedHandler handler);

		internal abstract PartialBindRequest CreatePartialBindRequest(IStreamableValue value, RequestBase request);

		internal abstract PartialFetchRequest CreatePartialFetchRequest(IStreamableValue value, RequestBase request);

		internal abstract MessageBase CreateRollbackRequest(RequestBase request);

		internal abstract MessageBase CreateProvideSetGetCall(ICollection items, RequestBase request);

		internal abstract MessageBase CreateProvideSetCall(ICollection items, RequestBase request);

		internal abstract ValueSource CreateXaCloseCall(RequestBase request);

		internal abstract ValueSource CreateXaOpenCall(RequestBase request);

		internal abstract XaTransactionCall CreateXaCommitCall(RequestBase request, XaIdentifier xid, int flags);

		internal abstract XaTransactionCall CreateXaEndCall(RequestBase request, XaIdentifier xid, int flags);

		internal abstract XaTransactionCall CreateXaForgetCall(RequestBase request, XaIdentifier xid);

		internal abstract XaTransactionCall CreateXaStartCall(RequestBase request, XaIdentifier xid, int flags);

		internal abstract XaTransactionCall CreateXaPrepareCall(RequestBase request, XaIdentifier xid);

		internal abstract XaTransactionCall CreateXaRollbackCall(RequestBase request, XaIdentifier xid);

		internal abstract XaRecoverCall CreateXaRecoverCall(RequestBase request, int flags);

		internal abstract PreparedQuery CreateAuthenticateCall(RequestBase request, AuthMechanism mechanism, ISecurityToken token, int timeout);

		internal abstract SavepointCall CreateSetSavepointCall(RequestBase request, string name);

		internal abstract SavepointCall CreateRollbackToSavepointCall(RequestBase request, string name);

		internal abstract SavepointCall CreateReleaseSavepointCall(RequestBase request, string name);

		internal abstract GetLobLengthCall CreateGetLobLengthCall(RequestBase request, LobLocator locator);

		internal abstract GetLobDataCall CreateGetLobDataCall(RequestBase request, LobLocator locator, byte[] buffer, int offset, uint position, int count);

		internal abstract SetLobDataCall CreateSetLobDataCall(RequestBase request, LobLocator locator, byte[] buffer, int offset, uint position, int count);

		/// <summary>
		/// Folds many server type codes into a few SSP wire types: every character and graphic kind
		/// becomes CHAR, binary kinds and BLOB/CLOB become BINARY, and BIGINT joins NUMERIC/DECIMAL
		/// as BCD. A code with no case here throws INTERNALERR_5, so a new server type must be
		/// added before its columns can be mapped. Example: kRSRVC_TYPE_TINYINT gives
		/// kSSP_TYPE_INT16, so ReadValue later reads it with ReadShort as an Int16.
		/// </summary>
		internal static SspDataType MapRsrvcToSspType(ICredential rsrvcType)
		{
			switch (rsrvcType)
			{
				case ICredential.kRSRVC_TYPE_GRAPHIC:
				case ICredential.kRSRVC_TYPE_VARGRAPHIC:
				case ICredential.kRSRVC_TYPE_LONGVARGRAPHIC:
				case ICredential.kRSRVC_TYPE_WLONGVARCHAR:
				case ICredential.kRSRVC_TYPE_WVARCHAR:
				case ICredential.kRSRVC_TYPE_WCHAR:
				case ICredential.kRSRVC_TYPE_VARCHAR:
				case ICredential.kRSRVC_TYPE_LONGVARCHAR:
				case ICredential.kRSRVC_TYPE_CHAR:
					return SspDataType.kSSP_TYPE_CHAR;

				case ICredential.kRSRVC_TYPE_LONGVARBINARY:
				case ICredential.kRSRVC_TYPE_VARBINARY:
				case ICredential.kRSRVC_TYPE_BINARY:
					return SspDataType.kSSP_TYPE_BINARY;

				// BIGINT shares BCD with the decimal types; ReadValue checks the original code
				// again to decode BIGINT as Int64 instead of Decimal.
				case ICredential.kRSRVC_TYPE_BIGINT:
				case ICredential.kRSRVC_TYPE_NUMERIC:
				case ICredential.kRSRVC_TYPE_DECIMAL:
					return SspDataType.kSSP_TYPE_BCD;

				case ICredential.kRSRVC_TYPE_BIT:
					return SspDataType.kSSP_TYPE_INT8;	// OA Changes: sizeof(boolean)==1

				case ICredential.kRSRVC_TYPE_TINYINT:
				case ICredential.kRSRVC_TYPE_SMALLINT:
					return SspDataType.kSSP_TYPE_INT16;

				case ICredential.kRSRVC_TYPE_INTEGER:
					return SspDataType.kSSP_TYPE_INT32;

				case ICredential.kRSRVC_TYPE_REAL:
					return SspDataType.kSSP_TYPE_REAL;

				case ICredential.kRSRVC_TYPE_FLOAT:
				case ICredential.kRSRVC_TYPE_DOUBLE:
					return SspDataType.kSSP_TYPE_FLOAT;

				case ICredential.kRSRVC_TYPE_DATE:
					return SspDataType.kSSP_TYPE_DATE;

				case ICredential.kRSRVC_TYPE_TIME:
					return SspDataType.kSSP_TYPE_TIME;

				case ICredential.kRSRVC_TYPE_TIMESTAMP:
					return SspDataType.kSSP_TYPE_TIMESTAMP;

				// BLOB and CLOB land on the same BINARY type as ordinary binary columns;
				// IsLargeObjectType is how the two can still be told apart.
				case ICredential.kRSRVC_TYPE_BLOB:
				case ICredential.kRSRVC_TYPE_CLOB:
					return SspDataType.kSSP_TYPE_BINARY;

				// Unmapped codes raise an OpenAccessException rather than a default type.
				default:
					throw OpenAccessException.FromCode(ErrorCode.INTERNALERR_5);
			}
		}

		/// <summary>
		/// Reports the CLR type for an SSP type. All three integer widths report Int32, even though
		/// ReadValue yields Byte, Boolean or Int16 for INT8 and INT16. Unlike the other switches
		/// here, an unknown type does not throw but falls back to String.
		/// </summary>
		internal static Type ToClrType(SspDataType sspType)
		{
			switch (sspType)
			{
				case SspDataType.kSSP_TYPE_INT8:
				case SspDataType.kSSP_TYPE_INT16:
				case SspDataType.kSSP_TYPE_INT32:
					return typeof(Int32);

				case SspDataType.kSSP_TYPE_CHAR:
					return typeof(String);

				case SspDataType.kSSP_TYPE_BCD:
					return typeof(Decimal);

				case SspDataType.kSSP_TYPE_BINARY:
					return typeof(byte[]);

				case SspDataType.kSSP_TYPE_REAL:
					return typeof(Single);

				case SspDataType.kSSP_TYPE_FLOAT:
					return typeof(Double);

				case SspDataType.kSSP_TYPE_TIME:
					return typeof(TimeSpan);

				case SspDataType.kSSP_TYPE_DATE:
				case SspDataType.kSSP_TYPE_TIMESTAMP:
				// TIME_T gets a CLR type here, although ReadValue and WriteValue both reject it
				// with an exception.
				case SspDataType.kSSP_TYPE_TIME_T:
					return typeof(DateTime);

				// There is no BOOLEAN case in ReadValue; a BIT column is mapped to INT8 and turned
				// into a bool there.
				case SspDataType.kSSP_TYPE_BOOLEAN:
					return typeof(bool);

				default:
					return typeof(String);
			}
		}

		/// <summary>
		/// True only for the two large-object codes, which MapRsrvcToSspType sends to BINARY
		/// alongside plain binary types.
		/// </summary>
		internal static bool IsLargeObjectType(ICredential rsrvcType)
		{
			return (rsrvcType == ICredential.kRSRVC_TYPE_BLOB) || (rsrvcType == ICredential.kRSRVC_TYPE_CLOB);
		}

		/// <summary>
		/// Matches the four LONG variable-length codes, graphic and wide ones included; BLOB and
		/// CLOB are not among them, so no code passes both this test and IsLargeObjectType.
		/// </summary>
		internal static bool IsLongType(ICredential rsrvcType)
		{
			return (rsrvcType == ICredential.kRSRVC_TYPE_LONGVARCHAR)
				|| (rsrvcType == ICredential.kRSRVC_TYPE_LONGVARBINARY)
				|| (rsrvcType == ICredential.kRSRVC_TYPE_LONGVARGRAPHIC)
				|| (rsrvcType == ICredential.kRSRVC_TYPE_WLONGVARCHAR)
			;
		}

		/// <summary>
		/// Reads exactly one value of sspType from the reader and tags it with a DataTypeCode. The
		/// DBNull tag set first never survives: every case either overwrites it or throws, so a
		/// null column is not produced by this method.
		/// </summary>
		internal static DataValue ReadValue(WireReader reader, SspDataType sspType, ICredential rsrvcType)
		{
			DataValue w = new DataValue();
			w.ValueType = DataTypeCode.DBNull;

			switch (sspType)
			{
				case SspDataType.kSSP_TYPE_INT8:
					// One byte is read; the BIT check below decides whether it is a flag or a
					// number.
					int v = reader.ReadByte();
					// Only the exact value 1 becomes true: a byte of 1 gives true, while 0 or 2
					// both give false.
					if (rsrvcType == ICredential.kRSRVC_TYPE_BIT)
					{
						w.SetValue(v == 1);
						w.ValueType = DataTypeCode.Boolean;
					}
					else
					{
						// Any non-BIT INT8 value is narrowed to Byte; TINYINT does not come
						// through here, since the mapping sends it to INT16.
						w.SetValue((Byte)v);
						w.ValueType = DataTypeCode.Byte;
					}
					break;
				case SspDataType.kSSP_TYPE_INT16:
					w.SetValue(reader.ReadShort());
					w.ValueType = DataTypeCode.Int16;
					break;
				case SspDataType.kSSP_TYPE_INT32:
					w.SetValue(reader.ReadInt());
					w.ValueType = DataTypeCode.Int32;
					break;
				case SspDataType.kSSP_TYPE_CHAR:
					w.SetValue(reader.ReadString());
					w.ValueType = DataTypeCode.String;
					break;
				case SspDataType.kSSP_TYPE_BINARY:
					w.SetValue(reader.ReadBytes());
					w.ValueType = DataTypeCode.ByteArray;
					break;
				case SspDataType.kSSP_TYPE_REAL:
					w.SetValue(reader.ReadReal());
					w.ValueType = DataTypeCode.Single;
					break;
				case SspDataType.kSSP_TYPE_FLOAT:
					w.SetValue(reader.ReadDouble());
					w.ValueType = DataTypeCode.Double;
					break;
				case SspDataType.kSSP_TYPE_TIME:
					w.SetValue(reader.ReadTime());
					w.ValueType = DataTypeCode.TimeSpan;
					break;
				case SspDataType.kSSP_TYPE_DATE:
					w.SetValue(reader.ReadDate());
					w.ValueType = DataTypeCode.DateTime;
					break;
				case SspDataType.kSSP_TYPE_TIMESTAMP:
					w.SetValue(reader.ReadTimestamp());
					w.ValueType = DataTypeCode.DateTime;
					break;
				case SspDataType.kSSP_TYPE_BCD:
					// The same BCD wire type is decoded two ways: a BIGINT code reads an Int64
					// with ReadBigInt, while NUMERIC or DECIMAL reads a Decimal.
					if (rsrvcType == ICredential.kRSRVC_TYPE_BIGINT)
					{
						w.SetValue(reader.ReadBigInt());
						w.ValueType = DataTypeCode.Int64;
					}
					else
					{
						w.SetValue(reader.ReadDecimal());
						w.ValueType = DataTypeCode.Decimal;
					}
					break;

				// TIME_T and unknown types throw SSP_UNEXPECTED_VALUE; WriteValue uses a different
				// code (INTERNALERR_6) for the same types.
				case SspDataType.kSSP_TYPE_TIME_T:
				default:
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.SSP_UNEXPECTED_VALUE);
			}

			return w;
		}

		/// <summary>
		/// Writes one value in the wire form of sspType, unboxing value to the CLR type the case
		/// expects. The unboxing casts need the exact boxed type: INT8, INT16 and INT32 all need a
		/// boxed int, so a boxed byte or short throws InvalidCastException, and REAL needs a
		/// Single, FLOAT a Double.
		/// </summary>
		internal static void WriteValue(WireWriter writer, SspDataType sspType, object value, ServerEncoding encoding)
		{
			switch (sspType)
			{
				case SspDataType.kSSP_TYPE_INT8:
					// Both INT8 and INT16 hand an int to the writer; the narrowing to one or two
					// bytes happens inside WriteByte and WriteShort.
					writer.WriteByte((int)value);
					break;
				case SspDataType.kSSP_TYPE_INT16:
					writer.WriteShort((int)value);
					break;
				case SspDataType.kSSP_TYPE_INT32:
					writer.WriteInt((int)value);
					break;
				case SspDataType.kSSP_TYPE_CHAR:
					// The encoding parameter is used only here, for character data.
					writer.WriteStringWithEncoding((String)value, encoding);
					break;
				case SspDataType.kSSP_TYPE_BINARY:
					writer.WriteBytes((byte[])value);
					break;
				case SspDataType.kSSP_TYPE_REAL:
					writer.WriteFloat((Single)value);
					break;
				case SspDataType.kSSP_TYPE_FLOAT:
					writer.WriteDouble((Double)value);
					break;
				case SspDataType.kSSP_TYPE_TIME:
					writer.WriteTimeSpan((TimeSpan)value);
					break;
				case SspDataType.kSSP_TYPE_DATE:
					writer.WriteDate((DateTime)value);
					break;
				case SspDataType.kSSP_TYPE_TIMESTAMP:
					writer.WriteTimestamp((DateTime)value);
					break;
				case SspDataType.kSSP_TYPE_BCD:
					// BCD is the one case that passes value on uncast, leaving its type checks to
					// WriteDecimal.
					writer.WriteDecimal(value);
					break;
				// TIME_T and unknown types cannot be written and raise INTERNALERR_6.
				case SspDataType.kSSP_TYPE_TIME_T:
				default:
					throw BriveNia.SuiteAnalyticsConnect.OpenAccessException.FromCode(ErrorCode.INTERNALERR_6);
			}
		}
	}
}
