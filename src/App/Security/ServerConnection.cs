/*
 * Runs one server session over a data source's network session. The constructor logs on, falls
 * back from SSL to a plain stream when the logon used SSL, loads a batch of server properties into
 * a cache, and defines the column and parameter descriptors, in that order, because the descriptor
 * step reads the cache. Later requests all follow one pattern: the Ssp builds a message, the
 * message is queued on the shared chain, the chain is sent over the network session, and the
 * result is read back from the message object. Property getters answer from the cache or make a
 * round trip, and setters drop the cache entry before sending. The XA calls turn failing return
 * codes into OpenAccessException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BriveNia.SuiteAnalyticsConnect;
using BriveNia.SuiteAnalyticsConnect.ssp;
using App.Core;
using App.Resources;
using App.Connections;
using ConnectionPooling;

namespace App.Security
{
	internal class ServerConnection : RequestBase
	{
		/// <summary>
		/// Data source whose network session carries every send and whose Ssp builds every message.
		/// </summary>
		private DataSourceSession conCtxt_;

		/// <summary>
		/// Connection settings read for credentials, the database, custom properties and the
		/// feature flags below.
		/// </summary>
		private ConnectionStringBuilderBase ctxtAttr_;

		/// <summary>
		/// Property cache keyed by ConnectionPropertyId, holding boxed ints or strings; it stays
		/// null until LoadServerProperties runs.
		/// </summary>
		private Hashtable pidCache_;

		/// <summary>
		/// This field and the two below are null until first read, then hold a boxed bool, so each
		/// setting is parsed at most once per connection.
		/// </summary>
		private object mapLongToDecimal_;

		private object number0IsNumeric_;

		private object allowBlockFetch_;

		private ColumnDescriptorCollection cursorDescriptors_;

		/// <summary>
		/// Left null unless the server is at version 84148224 or later and reports
		/// describe-parameter support.
		/// </summary>
		private ColumnDescriptorCollection paramDescriptors_;

		private OpenAccessSession session_;

		/// <summary>
		/// The steps depend on each other: the chain created here carries the logon, the logon must
		/// succeed before the plain-stream switch, and properties must be cached before descriptors
		/// are sized from them.
		/// </summary>
		internal ServerConnection(DataSourceSession dataSource, ConnectionStringBuilderBase settings, AttributeMap attributes, bool asyncCapable, ErrorsHandler errors, OpenAccessSession session)
			: base(ReferenceKind.kSSP_REFNUM_SESSION)
		{
			conCtxt_ = dataSource;
			ctxtAttr_ = settings;
			session_ = session;
			SetSsp(dataSource.Ssp());
			SetChain(base.Ssp().CreateSspSession());
			Logon(attributes, asyncCapable, errors);
			// After an SSL logon, the SSL flag is cleared and the first channel reverts to a plain
			// stream, so the property and descriptor exchanges that follow use the plain stream.
			if (session.IsLogonSSL)
			{
				if (TraceLog.EnableTrace > 0)
				{
					TraceLog.WriteLine("Client is switching back to normal stream.");
				}
				conCtxt_.GetNetSession().CreateRequest().SetSslEnabled(false);
				((IiopSession)conCtxt_.GetNetSession()).firstChannel_.RevertToPlainStream();
			}
			LoadServerProperties(errors);
			FetchDescriptors(errors);
		}

		/// <summary>
		/// Requires the cache created by LoadServerProperties. On a miss it sends a single INT32
		/// get, reads the answer from the same parameter object after the send, and caches the
		/// boxed result so the next call makes no round trip.
		/// </summary>
		internal int GetIntProperty(ConnectionPropertyId propertyId, ErrorsHandler errors)
		{
			object obj = pidCache_[propertyId];
			if (obj != null)
			{
				return (int)obj;
			}
			ProtocolParameter[] array = new ProtocolParameter[1]
			{
				new ProtocolParameter(propertyId, SspDataType.kSSP_TYPE_INT32)
			};
			DispatchPrepared(array, conCtxt_.GetNetSession(), errors);
			obj = array[0].GetIntValue();
			pidCache_[propertyId] = obj;
			return (int)obj;
		}

		internal void SetIntProperty(ConnectionPropertyId propertyId, int value, ErrorsHandler errors)
		{
			// Dropping the cached entry before sending makes the next get read the new value from
			// the server instead of returning the old one.
			pidCache_.Remove(propertyId);
			ProtocolParameter[] ssspVars_ = new ProtocolParameter[1]
			{
				new ProtocolParameter(propertyId, value)
			};
			Dispatch(ssspVars_, conCtxt_.GetNetSession(), errors);
		}

		internal string GetStringProperty(ConnectionPropertyId propertyId, ErrorsHandler errors)
		{
			// A missing entry reads as null, which is treated as a cache miss.
			string text = (string)pidCache_[propertyId];
			if (text != null)
			{
				return text;
			}
			text = FetchStringProperty(propertyId, errors);
			pidCache_[propertyId] = text;
			return text;
		}

		/// <summary>
		/// Always makes a round trip and never touches the cache; GetStringProperty adds the
		/// caching on top.
		/// </summary>
		internal string FetchStringProperty(ConnectionPropertyId propertyId, ErrorsHandler errors)
		{
			ProtocolParameter y = new ProtocolParameter(propertyId, SspDataType.kSSP_TYPE_CHAR);
			ProtocolParameter[] ssspVars_ = new ProtocolParameter[1] { y };
			DispatchPrepared(ssspVars_, conCtxt_.GetNetSession(), errors);
			return y.GetStringValue();
		}

		internal void SetStringProperty(ConnectionPropertyId propertyId, string value, ErrorsHandler errors)
		{
			// Same invalidate-then-send order as SetIntProperty.
			pidCache_.Remove(propertyId);
			ProtocolParameter[] ssspVars_ = new ProtocolParameter[1]
			{
				new ProtocolParameter(propertyId, value)
			};
			Dispatch(ssspVars_, conCtxt_.GetNetSession(), errors);
		}

		/// <summary>
		/// Reads only the cache, with no round trip. It returns null on servers older than
		/// 84148224, where LoadServerProperties never loads this key, unless GetStringProperty has
		/// fetched it since.
		/// </summary>
		internal string GetDefaultDescribeParamEncoding()
		{
			return (string)pidCache_[ConnectionPropertyId.kRSRVC_PID_DEFAULT_DESCRIBEPARAM_ENCODING];
		}

		internal int GetReference()
		{
			return base.Reference;
		}

		internal ColumnDescriptorCollection GetCursorDescriptors()
		{
			return cursorDescriptors_;
		}

		internal ColumnDescriptorCollection GetParamDescriptors()
		{
			return paramDescriptors_;
		}

		/// <summary>
		/// Ends the session: queued messages are flushed first, the session is marked inactive, and
		/// then the logoff message is queued and sent.
		/// </summary>
		internal override void Process(ErrorsHandler errors)
		{
			base.Chain().flush(conCtxt_.GetNetSession(), errors);
			base.SetActive(false);
			MessageBase obj = base.Ssp().CreateLogoffRequest(this);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		/// <summary>
		/// Fetches every startup property in a single get call. The arrays are sent in a fixed
		/// order, and the read-back below walks that same order with the running index num2.
		/// </summary>
		private void LoadServerProperties(ErrorsHandler errors)
		{
			ConnectionPropertyId[] array = new ConnectionPropertyId[16]
			{
				ConnectionPropertyId.kRSRVC_PID_READONLY,
				ConnectionPropertyId.kRSRVC_PID_RSN_ODBC3,
				ConnectionPropertyId.kRSRVC_PID_AUTOCOMMIT,
				ConnectionPropertyId.kRSRVC_PID_MAX_COLUMN_NAME_LEN,
				ConnectionPropertyId.kRSRVC_PID_MAX_SCHEMA_NAME_LEN,
				ConnectionPropertyId.kRSRVC_PID_MAX_PROCEDURE_NAME_LEN,
				ConnectionPropertyId.kRSRVC_PID_MAX_CATALOG_NAME_LEN,
				ConnectionPropertyId.kRSRVC_PID_MAX_TABLE_NAME_LEN,
				ConnectionPropertyId.kRSRVC_PID_CATALOG_LOCATION,
				ConnectionPropertyId.kRSRVC_PID_CATALOG_USAGE,
				ConnectionPropertyId.kRSRVC_PID_SCHEMA_USAGE,
				ConnectionPropertyId.kRSRVC_PID_TXN_CAPABLE,
				ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION,
				ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION_OPTION,
				ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_CASE,
				ConnectionPropertyId.kRSRVC_PID_SUPPORTSQUERYTIMEOUT
			};
			ConnectionPropertyId[] array2 = new ConnectionPropertyId[5]
			{
				ConnectionPropertyId.kRSRVC_PID_DBMS_NAME,
				ConnectionPropertyId.kRSRVC_PID_DBMS_VER,
				ConnectionPropertyId.kRSRVC_PID_CATALOG_NAME_SEPARATOR,
				ConnectionPropertyId.kRSRVC_PID_SCHEMA_NAME_SEPARATOR,
				ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_QUOTE_CHAR
			};
			ConnectionPropertyId[] array3 = new ConnectionPropertyId[3]
			{
				ConnectionPropertyId.kRSRVC_PID_SUPPORTSLOBS,
				ConnectionPropertyId.kRSRVC_PID_DESCRIBE_PARAMETER,
				ConnectionPropertyId.kRSRVC_PID_LOBLOCATORSIZE
			};
			ConnectionPropertyId[] array4 = new ConnectionPropertyId[1] { ConnectionPropertyId.kRSRVC_PID_DEFAULT_DESCRIBEPARAM_ENCODING };
			// Example: a server at version 84148224 or later needs 16 + 5 + 3 + 1 = 25 parameters;
			// one below 84082688 needs 16 + 5 = 21.
			int num = array.Length + array2.Length;
			if (base.Ssp().GetServerVersion() >= 84082688)
			{
				num += array3.Length;
			}
			if (base.Ssp().GetServerVersion() >= 84148224)
			{
				num += array4.Length;
			}
			int num2 = 0;
			ProtocolParameter[] array5 = new ProtocolParameter[num];
			for (int i = 0; i < array.Length; i++)
			{
				array5[num2++] = new ProtocolParameter(array[i], SspDataType.kSSP_TYPE_INT32);
			}
			for (int j = 0; j < array2.Length; j++)
			{
				array5[num2++] = new ProtocolParameter(array2[j], SspDataType.kSSP_TYPE_CHAR);
			}
			if (base.Ssp().GetServerVersion() >= 84082688)
			{
				for (int k = 0; k < array3.Length; k++)
				{
					array5[num2++] = new ProtocolParameter(array3[k], SspDataType.kSSP_TYPE_INT32);
				}
			}
			if (base.Ssp().GetServerVersion() >= 84148224)
			{
				for (int l = 0; l < array4.Length; l++)
				{
					array5[num2++] = new ProtocolParameter(array4[l], SspDataType.kSSP_TYPE_CHAR);
				}
			}
			// The autocommit set is queued ahead of the get call, and both go out in a single
			// send.
			ProtocolParameter[] array6 = new ProtocolParameter[1]
			{
				new ProtocolParameter(ConnectionPropertyId.kRSRVC_PID_AUTOCOMMIT, 1)
			};
			MessageBase obj = base.Ssp().CreateProvideSetCall(array6, this);
			base.Chain().AddCodec(obj);
			obj = base.Ssp().CreateProvideGetCall(array5, this);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			// The cache is created only after the exchange, so nothing may read pidCache_ before
			// this point.
			pidCache_ = new Hashtable(100);
			// num2 restarts at 0 so each parameter is read back with the same type it was
			// requested with.
			num2 = 0;
			for (int m = 0; m < array.Length; m++)
			{
				ProtocolParameter y = array5[num2++];
				pidCache_[y.GetPid()] = y.GetIntValue();
			}
			for (int n = 0; n < array2.Length; n++)
			{
				ProtocolParameter y2 = array5[num2++];
				pidCache_[y2.GetPid()] = y2.GetStringValue();
			}
			if (base.Ssp().GetServerVersion() >= 84082688)
			{
				for (int num3 = 0; num3 < array3.Length; num3++)
				{
					ProtocolParameter y3 = array5[num2++];
					pidCache_[y3.GetPid()] = y3.GetIntValue();
				}
				if (base.Ssp().GetServerVersion() >= 84148224)
				{
					for (int num4 = 0; num4 < array4.Length; num4++)
					{
						ProtocolParameter y4 = array5[num2++];
						pidCache_[y4.GetPid()] = y4.GetStringValue();
					}
				}
				// Returning here skips the zero defaults below, which are only for servers that
				// were never asked for those three properties.
				return;
			}
			// Below version 84082688 the three newer properties are cached as 0, so GetIntProperty
			// answers them locally instead of sending a request.
			object value = 0;
			for (int num5 = 0; num5 < array3.Length; num5++)
			{
				pidCache_[array3[num5]] = value;
			}
		}

		/// <summary>
		/// Builds the cursor descriptor set, sizes the name attributes from the cached maximum name
		/// lengths, and sends the define-describe call. On newer servers it also adds an encoding
		/// descriptor and can queue a parameter definition, which goes out in the same send ahead
		/// of the cursor definition.
		/// </summary>
		internal void FetchDescriptors(ErrorsHandler errors)
		{
			cursorDescriptors_ = new ColumnDescriptorCollection();
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_AUTO_UNIQUE_VALUE));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_CASE_SENSITIVE));
			// These lengths normally come from the cache, because LoadServerProperties requested
			// all four maximum-length properties.
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_CATALOG_NAME, GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_CATALOG_NAME_LEN, errors)));
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_SCHEMA_NAME, GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_SCHEMA_NAME_LEN, errors)));
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_TABLE_NAME, GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_TABLE_NAME_LEN, errors)));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_FIXED_PREC_SCALE));
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_LABEL, GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_COLUMN_NAME_LEN, errors)));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_LENGTH));
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_NAME, GetIntProperty(ConnectionPropertyId.kRSRVC_PID_MAX_COLUMN_NAME_LEN, errors)));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_NULLABLE));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_SCALE));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_SEARCHABLE));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_TYPE));
			cursorDescriptors_.Add(new CharArrayAttribute(ColumnDescriptorId.kRSRVC_DID_TYPE_NAME, 40));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_UNSIGNED));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_UPDATABLE));
			cursorDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_COLUMNFLAGS));
			if (base.Ssp().GetServerVersion() >= 84148224)
			{
				cursorDescriptors_.Add(new AsciiStringAttribute(ColumnDescriptorId.kRSRVC_DID_ENCODING, 40));
				// When this check fails, paramDescriptors_ stays null, so callers of
				// GetParamDescriptors must handle null.
				if (IsDescribeParamSupported())
				{
					paramDescriptors_ = new ColumnDescriptorCollection();
					paramDescriptors_.Add(new Int32Attribute(ColumnDescriptorId.kRSRVC_DID_TYPE));
					paramDescriptors_.Add(new AsciiStringAttribute(ColumnDescriptorId.kRSRVC_DID_ENCODING, 40));
					MessageBase obj = base.Ssp().CreateDefineDescribeParamCall(paramDescriptors_, this);
					base.Chain().AddCodec(obj);
				}
			}
			MessageBase obj2 = base.Ssp().CreateDefineDescribeCall(cursorDescriptors_, this);
			base.Chain().AddCodec(obj2);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		/// <summary>
		/// Builds the logon attribute map and sends it. It adds credentials according to the logon
		/// method stored under key 77, then the database, the SSL flag and the merged custom server
		/// properties. The session is marked active only after the send returns.
		/// </summary>
		private void Logon(AttributeMap attributes, bool asyncCapable, ErrorsHandler errors)
		{
			AttributeMap obj = new AttributeMap();
			// The methods are tried in order and the first match decides which credentials are
			// added. OSIntegrated and the anonymous fallback add none.
			if (attributes.ContainsValue(77, "DBMSLogon(UID,PWD)"))
			{
				if (TraceLog.EnableTrace > 0)
				{
					TraceLog.WriteLine("Current DataSource logon method is DBMSLogonMethods.UID_PWD");
				}
				ProtectedString g = ctxtAttr_.GetUserId();
				// Null or null-valued credentials are left out of the map instead of being sent
				// empty.
				if (g != null && !g.IsNull())
				{
					obj.AddEncryptedString(3000, g);
				}
				ProtectedString g2 = ctxtAttr_.GetPassword();
				if (g2 != null && !g2.IsNull())
				{
					obj.AddEncryptedString(3001, g2);
				}
			}
			else if (attributes.ContainsValue(77, "DBMSLogon(DBUID,DBPWD)"))
			{
				if (TraceLog.EnableTrace > 0)
				{
					TraceLog.WriteLine("Current DataSource logon method is DBMSLogonMethods.DBUID_DBPWD");
				}
				// This branch, like the custom-properties merge below, casts the settings to
				// ConnectionSettings, so any other settings type throws InvalidCastException.
				ProtectedString g3 = ((ConnectionSettings)ctxtAttr_).DBUser;
				if (g3 != null && !g3.IsNull())
				{
					obj.AddEncryptedString(3005, g3);
				}
				ProtectedString g4 = ((ConnectionSettings)ctxtAttr_).DBPassword;
				if (g4 != null && !g4.IsNull())
				{
					obj.AddEncryptedString(3006, g4);
				}
			}
			else if (attributes.ContainsValue(77, "OSIntegrated"))
			{
				if (TraceLog.EnableTrace > 0)
				{
					TraceLog.WriteLine("Current DataSource logon method is DBMSLogonMethods.OS_INTEGRATED");
				}
			}
			else if (TraceLog.EnableTrace > 0)
			{
				TraceLog.WriteLine("Current DataSource logon method is DBMSLogonMethods.Anonymous");
			}
			string text = ctxtAttr_.GetValue("database");
			if (text != null)
			{
				obj.AddString(36, text);
			}
			// Sends 1 when the logon is not over SSL and 0 when it is.
			int v = ((!session_.IsLogonSSL) ? 1 : 0);
			obj.AddInteger(176, v);
			// Only keys named in the data source's CUSTOMPROPERTIES_SERVER list are sent. A value
			// with the same key in the connection's CustomProperties overrides the data source
			// value, and keys that only the connection has are dropped. Key matching is
			// case-sensitive. Example: a data source list a=1;b=2 with connection b=9;c=3 yields
			// a=1;b=9;.
			string str = ctxtAttr_.GetValue("CUSTOMPROPERTIES_SERVER");
			Dictionary<string, string> val = new Dictionary<string, string>();
			new QueryStringParser().ParseKeyValues(ref val, str);
			Dictionary<string, string> val2 = new Dictionary<string, string>();
			new QueryStringParser().ParseKeyValues(ref val2, ((ConnectionSettings)ctxtAttr_).CustomProperties);
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			foreach (string key in val.Keys)
			{
				if (val2.ContainsKey(key))
				{
					stringBuilder.Append(string.Format("{0}={1};", key, val2[key]));
				}
				else
				{
					stringBuilder.Append(string.Format("{0}={1};", key, val[key]));
				}
			}
			// The merged string is added even when it is empty.
			obj.AddString(291, stringBuilder.ToString());
			MessageBase obj2 = base.Ssp().CreateLogonCall(obj, this);
			base.Chain().AddCodec(obj2);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			base.SetActive(true);
		}

		/// <summary>
		/// When sendNow is false the end message is only queued, and it goes out with the next send on
		/// this chain.
		/// </summary>
		internal void SendCommit(bool sendNow, ErrorsHandler errors)
		{
			MessageBase obj = base.Ssp().CreateCommitRequest(this);
			base.Chain().AddCodec(obj);
			if (sendNow)
			{
				base.Chain().send(conCtxt_.GetNetSession(), errors);
			}
		}

		/// <summary>
		/// Sends at once, so a commit queued earlier with sendNow false goes out in the same send,
		/// ahead of this rollback.
		/// </summary>
		internal void SendRollback(ErrorsHandler errors)
		{
			MessageBase obj = base.Ssp().CreateRollbackRequest(this);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		internal void SendSetSavepoint(string savepointName, ErrorsHandler errors)
		{
			SavepointCall obj = base.Ssp().CreateSetSavepointCall(this, savepointName);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		internal void SendRollbackToSavepoint(string savepointName, ErrorsHandler errors)
		{
			SavepointCall obj = base.Ssp().CreateRollbackToSavepointCall(this, savepointName);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		internal void SendGetLobLength(LobLocator locator, ErrorsHandler errors)
		{
			GetLobLengthCall obj = base.Ssp().CreateGetLobLengthCall(this, locator);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
		}

		/// <summary>
		/// Returns the byte count that the call object reports after the send, which is not
		/// necessarily the requested length.
		/// </summary>
		internal int ReadLobData(LobLocator locator, uint position, byte[] buffer, int offset, int length, ErrorsHandler errors)
		{
			GetLobDataCall obj = base.Ssp().CreateGetLobDataCall(this, locator, buffer, offset, position, length);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			return obj.GetLengthRead();
		}

		/// <summary>
		/// The argument order differs from ReadLobData: offset comes before position here.
		/// </summary>
		internal int SetLobData(LobLocator locator, byte[] buffer, int offset, uint position, int length, ErrorsHandler errors)
		{
			SetLobDataCall obj = base.Ssp().CreateSetLobDataCall(this, locator, buffer, offset, position, length);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), errors);
			return obj.getLengthWritten();
		}

		internal object GetAttribute(string name)
		{
			return ctxtAttr_.GetValue(name);
		}

		/// <summary>
		/// The version check short-circuits first, so the unboxing cast runs only when
		/// LoadServerProperties has loaded the describe-parameter value, and a missing entry cannot
		/// throw here.
		/// </summary>
		internal bool IsDescribeParamSupported()
		{
			return base.Ssp().GetServerVersion() >= 84148224 && (int)pidCache_[ConnectionPropertyId.kRSRVC_PID_DESCRIBE_PARAMETER] == 1;
		}

		/// <summary>
		/// Defaults to false before parsing, so a missing or unparsable setting leaves false. Any
		/// nonzero integer gives true.
		/// </summary>
		internal bool ShouldTreatNumber0AsNumeric()
		{
			if (number0IsNumeric_ == null)
			{
				number0IsNumeric_ = false;
				try
				{
					string text = ctxtAttr_.GetValue("DATASOURCEORANUMBER0ISNUMERIC");
					if (text != null)
					{
						number0IsNumeric_ = int.Parse(text) != 0;
					}
				}
				catch
				{
				}
			}
			return (bool)number0IsNumeric_;
		}

		/// <summary>
		/// A missing setting makes int.Parse throw ArgumentNullException, which is caught and gives
		/// false. Examples: "1" gives true, "0" gives false and "yes" gives false.
		/// </summary>
		internal bool ShouldMapLongToDecimal()
		{
			if (mapLongToDecimal_ == null)
			{
				try
				{
					string text = ctxtAttr_.GetValue("DATASOURCEMSSMAPLONGTODECIMAL");
					mapLongToDecimal_ = int.Parse(text) != 0;
				}
				catch (Exception)
				{
					mapLongToDecimal_ = false;
				}
			}
			return (bool)mapLongToDecimal_;
		}

		/// <summary>
		/// The sense is inverted: a setting of 0 gives true and any other integer gives false. A
		/// missing or non-numeric setting gives true.
		/// </summary>
		internal bool IsBlockFetchAllowed()
		{
			if (allowBlockFetch_ == null)
			{
				try
				{
					string text = ctxtAttr_.GetValue("block fetch for update");
					allowBlockFetch_ = int.Parse(text) == 0;
				}
				catch (Exception)
				{
					allowBlockFetch_ = true;
				}
			}
			return (bool)allowBlockFetch_;
		}

		/// <summary>
		/// Sends with a null error handler and throws if the return code is nonzero, passing the
		/// code as the message argument.
		/// </summary>
		internal void XaOpen()
		{
			ValueSource obj = base.Ssp().CreateXaOpenCall(this);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), null);
			int xaRetCode = obj.getXaRetCode();
			if (xaRetCode != 0)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XAOPEN_ERR, new string[] { xaRetCode.ToString() });
			}
		}

		internal void XaClose()
		{
			ValueSource obj = base.Ssp().CreateXaCloseCall(this);
			base.Chain().AddCodec(obj);
			base.Chain().send(conCtxt_.GetNetSession(), null);
			int xaRetCode = obj.getXaRetCode();
			if (xaRetCode != 0)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XACLOSE_ERR, new string[] { xaRetCode.ToString() });
			}
		}

		/// <summary>
		/// Transport failures and bad return codes both become CTX_XA_ERR; the first carries the
		/// exception text and the second the return code name. The result check sits outside the
		/// try block, so it is not wrapped again.
		/// </summary>
		internal void XaStart(XaIdentifier xid, int flags)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaStartCall(this, xid, flags);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode a = obj.GetResultCode();
			if (a != XaReturnCode.XA_OK)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { a.ToString() });
			}
		}

		internal void XaEnd(XaIdentifier xid, int flags)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaEndCall(this, xid, flags);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode a = obj.GetResultCode();
			// Besides XA_OK, codes from 100 through 107 inclusive are also accepted.
			if (a != XaReturnCode.XA_OK && (100 > (int)a || (int)a > 107))
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { a.ToString() });
			}
		}

		/// <summary>
		/// Returns the code so the caller can tell XA_RDONLY, or a code from 100 to 107, apart from
		/// XA_OK. Any other code throws.
		/// </summary>
		internal XaReturnCode XaPrepare(XaIdentifier xid)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaPrepareCall(this, xid);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode result = obj.GetResultCode();
			switch (result)
			{
			case XaReturnCode.XA_OK:
			case XaReturnCode.XA_RDONLY:
				break;
			default:
				if (100 > (int)result || (int)result > 107)
				{
					throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { result.ToString() });
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Commit, rollback and forget accept only XA_OK.
		/// </summary>
		internal void XaCommit(XaIdentifier xid, int flags)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaCommitCall(this, xid, flags);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode a = obj.GetResultCode();
			if (a != XaReturnCode.XA_OK)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { a.ToString() });
			}
		}

		internal void XaRollback(XaIdentifier xid)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaRollbackCall(this, xid);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode a = obj.GetResultCode();
			if (a != XaReturnCode.XA_OK)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { a.ToString() });
			}
		}

		internal void XaForget(XaIdentifier xid)
		{
			XaTransactionCall obj;
			try
			{
				obj = base.Ssp().CreateXaForgetCall(this, xid);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
			XaReturnCode a = obj.GetResultCode();
			if (a != XaReturnCode.XA_OK)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { a.ToString() });
			}
		}

		/// <summary>
		/// Fetches identifiers in batches. The first call passes 16777216 and later calls pass 0.
		/// Fetching continues while the last batch exactly filled the batch size. Example: with a
		/// batch size of 10 and batches of 10, 10 and 3, three calls return 23 identifiers. Any
		/// exception, including the ones thrown inside this method, is wrapped again as CTX_XA_ERR.
		/// </summary>
		internal IList XaRecover(int flags)
		{
			try
			{
				XaIdentifier[] array = null;
				int num = 16777216;
				XaRecoverCall obj = base.Ssp().CreateXaRecoverCall(this, num);
				base.Chain().AddCodec(obj);
				base.Chain().send(conCtxt_.GetNetSession(), null);
				int num2 = obj.GetXaRetCode();
				// Only negative codes fail; zero and positive codes are accepted.
				if (num2 < 0)
				{
					throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { num2.ToString() });
				}
				array = obj.GetXids();
				XaIdentifier[] array2 = array;
				while (array.Length == obj.GetBatchSize())
				{
					num = 0;
					obj = base.Ssp().CreateXaRecoverCall(this, num);
					base.Chain().AddCodec(obj);
					base.Chain().send(conCtxt_.GetNetSession(), null);
					num2 = obj.GetXaRetCode();
					if (num2 < 0)
					{
						throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { num2.ToString() });
					}
					array = obj.GetXids();
					// Each nonempty batch is appended by copying the result so far and the new
					// batch into a fresh, larger array.
					if (array.Length != 0)
					{
						XaIdentifier[] array3 = array2;
						array2 = new XaIdentifier[array3.Length + array.Length];
						Array.Copy(array3, 0, array2, 0, array3.Length);
						Array.Copy(array, 0, array2, array3.Length, array.Length);
					}
				}
				return array2;
			}
			catch (Exception ex)
			{
				throw OpenAccessException.FromCodeWithArgs(ErrorCode.CTX_XA_ERR, new string[] { ex.ToString() });
			}
		}
	}
}
