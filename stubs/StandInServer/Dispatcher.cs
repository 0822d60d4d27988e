// Stand-in for the real database server: the SSP request batches of one connection, one method per function code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Core;
using App.Resources;
using Npgsql;
using NpgsqlTypes;

namespace StandInServer
{
	/// <summary>A statement parameter as described by EXTENDEDDEFINE (or sent whole by PARTIALBIND).</summary>
	internal sealed class Param
	{
		public int Position, SqlType, Kind, Size, Precision, Scale;
		public SspDataType Ssp;
		public object Value;
		public bool IsLong;
		public bool IsOutput { get { return Kind == 5 || Kind == 6; } }
	}

	/// <summary>A statement opened by OPEN: its SQL, parameters, column defines and materialized results.</summary>
	internal sealed class Stmt
	{
		public PgSession Owner;
		public string Sql;
		public List<Param> Params = new List<Param>();
		public Dictionary<int, MemoryStream> LongData = new Dictionary<int, MemoryStream>();
		public Dictionary<int, SspDataType> Defines = new Dictionary<int, SspDataType>();
		public List<Result> Results;
		public int Index;
		public object[] Row;
		public int Timeout = 30, MaxRows;

		public Result Current { get { return Results != null && Index < Results.Count ? Results[Index] : null; } }
	}

	/// <summary>SSP state of one client connection: logon sessions and statements by reference, describe templates.</summary>
	internal sealed class Dispatcher : IDisposable
	{
		private readonly ServerEncoding encoding_ = new ServerEncoding(Options.Charset, Encoding.GetEncoding(Options.Charset));
		private readonly Dictionary<int, PgSession> logons_ = new Dictionary<int, PgSession>();
		private readonly Dictionary<int, Stmt> statements_ = new Dictionary<int, Stmt>();
		private readonly List<int[]> cursorTemplate_ = new List<int[]>();
		private int nextRef_ = 1, lastLogon_, lastStatement_;
		private PgSession authenticated_;
		private WireReader in_;
		private WireWriter out_;
		private Stream body_;

		/// <summary>Decodes one request batch (version, 2, n codecs), answers each codec in order; the first failure ends the batch.</summary>
		public byte[] Handle(byte[] payload)
		{
			WireReader request = new WireReader(encoding_);
			request.SetStream(new MemoryStream(payload));
			int version = request.ReadInt();
			request.ReadInt();
			int count = request.ReadInt();
			MemoryStream reply = new MemoryStream();
			out_ = new WireWriter(encoding_);
			out_.SetStream(reply);
			out_.WriteInt(Math.Max(version, 6));
			out_.WriteInt(0);
			out_.WriteInt(0);
			out_.WriteInt(0);
			int rc = 0, sessions = 0;
			for (int i = 0; i < count; i++)
			{
				SspFunction function = (SspFunction)request.ReadUInt32();
				byte[] body = request.ReadBytes();
				request.ReadByte();
				body_ = new MemoryStream(body);
				in_ = new WireReader(encoding_);
				in_.SetStream(body_);
				int start = out_.GetPosition();
				out_.WritePackedInt((int)function);
				int lengthAt = out_.GetPosition();
				out_.WriteInt(0);
				try
				{
					Options.Log("request " + (int)function + " " + function);
					Dispatch(function);
					EndSession(lengthAt);
					sessions++;
					if (WriteWarnings(false, null, function))
					{
						rc = 1;
						sessions++;
					}
				}
				catch (Exception e)
				{
					string message = PgValues.Message(e);
					Options.Log("  error: " + message);
					reply.SetLength(start);
					reply.Position = start;
					out_.WritePackedInt((int)function);
					lengthAt = out_.GetPosition();
					out_.WriteInt(0);
					WriteErrorHeader(function, body);
					EndSession(lengthAt);
					WriteWarnings(true, message, function);
					rc = 2;
					sessions++;
					break;
				}
			}
			out_.WriteIntAt(4, rc);
			out_.WriteIntAt(8, sessions);
			out_.WriteIntAt(12, rc == 2 ? sessions : 0);
			return reply.ToArray();
		}

		private void EndSession(int lengthAt)
		{
			out_.WriteIntAt(lengthAt, out_.GetPosition() - lengthAt - 4);
			out_.WriteCompact(0xCC);
		}

		/// <summary>Diagnostics session (function 11): PostgreSQL notices as warnings, then the error if any.</summary>
		private bool WriteWarnings(bool error, string message, SspFunction function)
		{
			List<PostgresNotice> notices = new List<PostgresNotice>();
			foreach (PgSession session in logons_.Values)
			{
				lock (session.Notices)
				{
					notices.AddRange(session.Notices);
					session.Notices.Clear();
				}
			}
			if (authenticated_ != null)
			{
				lock (authenticated_.Notices)
				{
					authenticated_.Notices.Clear();
				}
			}
			if (!error && notices.Count == 0)
			{
				return false;
			}
			out_.WritePackedInt((int)SspFunction.kSSP_FUNC_GETDIAGNOSTIC);
			int lengthAt = out_.GetPosition();
			out_.WriteInt(0);
			out_.WriteCompactInt(notices.Count + (error ? 1 : 0));
			foreach (PostgresNotice notice in notices)
			{
				WriteDiagnostic("[" + notice.SqlState + "]" + notice.MessageText, 1, function);
			}
			if (error)
			{
				WriteDiagnostic(message, 2, function);
			}
			EndSession(lengthAt);
			return true;
		}

		private void WriteDiagnostic(string message, int severity, SspFunction function)
		{
			out_.WriteString(message);
			out_.WriteCompactInt(0);
			out_.WriteShort(severity);
			out_.WriteShort((int)DiagnosticSource.kSSP_DIAG_SERVICE);
			out_.WritePackedInt((int)function);
			out_.WriteCompactInt(0);
			out_.WriteCompactInt(0);
		}

		/// <summary>Fields the client reads (ReadHeader) even from a failed codec.</summary>
		private void WriteErrorHeader(SspFunction function, byte[] body)
		{
			switch (function)
			{
			case SspFunction.kSSP_FUNC_FETCH: out_.WriteInt(0); out_.WriteInt(0); break;
			case SspFunction.kSSP_FUNC_EXEC:
			case SspFunction.kSSP_FUNC_EXECDIRECT: out_.WriteInt(-1); out_.WriteInt(2); out_.WriteInt(0); break;
			case SspFunction.kSSP_FUNC_NEXTRESULT: out_.WriteInt(-1); out_.WriteInt(3); break;
			case SspFunction.kSSP_FUNC_EXECARRAY: out_.WriteInt(-1); out_.WriteCompactInt(0); break;
			case SspFunction.kSSP_FUNC_AUTHENTICATE: out_.WriteCompactInt(0); break;
			case SspFunction.kSSP_FUNC_ADMIN:
				int verbs = body.Length >= 4 ? (body[0] << 24) | (body[1] << 16) | (body[2] << 8) | body[3] : 0;
				out_.WritePackedInt(0);
				out_.WritePackedInt(verbs);
				for (int i = 0; i < verbs; i++)
				{
					out_.WritePackedInt(0);
					out_.WriteInt(0);
					out_.WriteInt(0);
				}
				break;
			case SspFunction.kSSP_FUNC_XAOPEN:
			case SspFunction.kSSP_FUNC_XACLOSE:
			case SspFunction.kSSP_FUNC_XASTART:
			case SspFunction.kSSP_FUNC_XAPREPARE:
			case SspFunction.kSSP_FUNC_XACOMMIT:
			case SspFunction.kSSP_FUNC_XAROLLBACK:
			case SspFunction.kSSP_FUNC_XAEND:
			case SspFunction.kSSP_FUNC_XARECOVER:
			case SspFunction.kSSP_FUNC_XAFORGET: out_.WriteCompactInt(-3); break;
			}
		}

		private void Dispatch(SspFunction function)
		{
			switch (function)
			{
			case SspFunction.kSSP_FUNC_ASSOCIATE: Associate(); break;
			case SspFunction.kSSP_FUNC_CLOSE: Close(); break;
			case SspFunction.kSSP_FUNC_CLOSECURSOR: Statement(in_.ReadReference()).Results = null; break;
			case SspFunction.kSSP_FUNC_COMMIT: Logon(in_.ReadReference()).Commit(); break;
			case SspFunction.kSSP_FUNC_ROLLBACK: Logon(in_.ReadReference()).Rollback(); break;
			case SspFunction.kSSP_FUNC_DEFINEDESCRIBE: DefineDescribe(cursorTemplate_); break;
			case SspFunction.kSSP_FUNC_DEFINEDESCRIBEPARAM: DefineDescribe(new List<int[]>()); break;
			case SspFunction.kSSP_FUNC_EXTENDEDDEFINE: ExtendedDefine(); break;
			case SspFunction.kSSP_FUNC_FETCH: Fetch(); break;
			case SspFunction.kSSP_FUNC_FREEVARIABLES: FreeVariables(); break;
			case SspFunction.kSSP_FUNC_GETDESCRIBE: GetDescribe(); break;
			case SspFunction.kSSP_FUNC_GETDESCRIBEPARAM: in_.ReadReference(); out_.WriteCompactInt(0); break;
			case SspFunction.kSSP_FUNC_LOGON: LogonRequest(); break;
			case SspFunction.kSSP_FUNC_LOGOFF: Logoff(); break;
			case SspFunction.kSSP_FUNC_EXEC: Exec(false); break;
			case SspFunction.kSSP_FUNC_EXECDIRECT: Exec(true); break;
			case SspFunction.kSSP_FUNC_NEXTRESULT: NextResult(); break;
			case SspFunction.kSSP_FUNC_OPEN: Open(); break;
			case SspFunction.kSSP_FUNC_PARTIALBIND: PartialBind(); break;
			case SspFunction.kSSP_FUNC_PARTIALFETCH: PartialFetch(); break;
			case SspFunction.kSSP_FUNC_PROVIDE: Provide(); break;
			case SspFunction.kSSP_FUNC_ADMIN: Admin(); break;
			case SspFunction.kSSP_FUNC_EXECRSN: ExecRsn(); break;
			case SspFunction.kSSP_FUNC_AUTHENTICATE: Authenticate(); break;
			case SspFunction.kSSP_FUNC_SETSAVEPOINT: Savepoint("SAVEPOINT "); break;
			case SspFunction.kSSP_FUNC_ROLLBACKTOSAVEPOINT: Savepoint("ROLLBACK TO SAVEPOINT "); break;
			case SspFunction.kSSP_FUNC_RELEASESAVEPOINT: Savepoint("RELEASE SAVEPOINT "); break;
			case SspFunction.kSSP_FUNC_GETLOBLENGTH: LobLength(); break;
			case SspFunction.kSSP_FUNC_GETLOBDATA: LobData(); break;
			case SspFunction.kSSP_FUNC_SETLOBDATA: SetLobData(); break;
			case SspFunction.kSSP_FUNC_EXECARRAY: ExecArray(); break;
			default: throw new NotSupportedException("function " + function + " is not supported by the stand-in server");
			}
		}

		private PgSession Logon(int reference)
		{
			PgSession session;
			if (!logons_.TryGetValue(reference == 0 ? lastLogon_ : reference, out session))
			{
				throw new InvalidOperationException("no logon session " + reference);
			}
			return session;
		}

		/// <summary>Reference 0 means the statement opened last (its OPEN travels in the same batch).</summary>
		private Stmt Statement(int reference)
		{
			Stmt statement;
			if (!statements_.TryGetValue(reference == 0 ? lastStatement_ : reference, out statement))
			{
				throw new InvalidOperationException("no statement " + reference);
			}
			return statement;
		}

		private bool AtEnd { get { return body_.Position >= body_.Length; } }

		// ---- connection and logon ----

		/// <summary>ADMIN: verb replies (rc, no instances, attribute map answering the requested attribute ids).</summary>
		private void Admin()
		{
			int verbs = (int)in_.ReadUInt32();
			List<AttributeMap> answers = new List<AttributeMap>();
			for (int v = 0; v < verbs; v++)
			{
				in_.ReadCompactInt();
				in_.ReadUInt32();
				new AttributeMap().Deserialize(in_);
				AttributeMap asked = new AttributeMap();
				asked.Deserialize(in_);
				AttributeMap answer = new AttributeMap();
				foreach (AttributeEntry entry in asked)
				{
					if (entry.value_ is int)
					{
						AddAdminAttribute(answer, (int)entry.value_);
					}
				}
				answers.Add(answer);
			}
			out_.WritePackedInt(0);
			out_.WritePackedInt(verbs);
			foreach (AttributeMap answer in answers)
			{
				out_.WritePackedInt(0);
				out_.WriteInt(0);
				answer.Serialize(out_);
			}
		}

		private static void AddAdminAttribute(AttributeMap answer, int id)
		{
			switch (id)
			{
			case 76: answer.AddString(76, Options.AnonymousOnly ? "Anonymous" : "OSLogon(Uid,Pwd)"); break; // authentication mechanisms
			case 77: answer.AddString(77, Options.AnonymousOnly ? "Anonymous" : "DBMSLogon(UID,PWD)"); break; // DBMS logon method
			case 36: answer.AddString(36, Options.PgDatabase); break;
			case 72: answer.AddInteger(72, 1); break;
			case 176: answer.AddInteger(176, 1); break; // keep TLS after logon
			case 112:
			case 291: answer.AddString(id, ""); break;
			case 173:
			case 174:
			case 236:
			case 292: answer.AddInteger(id, 0); break;
			}
		}

		/// <summary>AUTHENTICATE OSLogon(Uid,Pwd): the credentials must open a PostgreSQL session; the answer token is {1: 1, 9: 6 complete}.</summary>
		private void Authenticate()
		{
			string mechanism = in_.ReadString();
			in_.ReadCompactInt();
			AttributeMap token = new AttributeMap();
			token.Deserialize(in_);
			new AttributeMap().Deserialize(in_);
			Options.Log("  mechanism " + mechanism + ", user " + token.GetString(4));
			if (authenticated_ != null)
			{
				authenticated_.Dispose();
				authenticated_ = null;
			}
			authenticated_ = new PgSession(token.GetString(4), token.GetString(5), Options.PgDatabase);
			out_.WriteCompactInt(0);
			AttributeMap answer = new AttributeMap();
			answer.AddInteger(1, 1);
			answer.AddInteger(9, 6);
			answer.Serialize(out_);
			out_.WriteInt(0);
		}

		/// <summary>LOGON: opens the PostgreSQL session with the DBMS user (3000/3001 or 3005/3006), else the authenticated or default user.</summary>
		private void LogonRequest()
		{
			AttributeMap attributes = new AttributeMap();
			attributes.Deserialize(in_);
			string user = First(attributes, 3000, 3005), password = First(attributes, 3001, 3006), database = attributes.GetString(36);
			if (user.Length == 0)
			{
				user = authenticated_ != null ? authenticated_.User : Options.DefaultUser;
				password = authenticated_ != null ? authenticated_.Password : Options.DefaultPassword;
			}
			database = database.Length == 0 ? Options.PgDatabase : database;
			Options.Log("  user " + user + ", database " + database);
			PgSession session;
			if (authenticated_ != null && authenticated_.User == user && authenticated_.Password == password && authenticated_.Connection.Database == database)
			{
				session = authenticated_;
				authenticated_ = null;
			}
			else
			{
				session = new PgSession(user, password, database);
			}
			int reference = nextRef_++;
			logons_[reference] = session;
			lastLogon_ = reference;
			out_.WriteInt(reference);
			if (Options.SspLevel == 9)
			{
				out_.WriteStringWithEncoding("", ServerEncoding.AsciiEncoding);
			}
		}

		private static string First(AttributeMap map, int key, int alternative)
		{
			string value = map.GetString(key);
			return value.Length > 0 ? value : map.GetString(alternative);
		}

		private void Logoff()
		{
			int reference = in_.ReadReference();
			PgSession session = Logon(reference);
			List<int> owned = new List<int>();
			foreach (KeyValuePair<int, Stmt> pair in statements_)
			{
				if (pair.Value.Owner == session)
				{
					owned.Add(pair.Key);
				}
			}
			owned.ForEach(k => statements_.Remove(k));
			logons_.Remove(reference == 0 ? lastLogon_ : reference);
			session.Dispose();
		}

		private void Open()
		{
			Stmt statement = new Stmt();
			statement.Owner = Logon(in_.ReadReference());
			int reference = nextRef_++;
			statements_[reference] = statement;
			lastStatement_ = reference;
			out_.WriteInt(reference);
		}

		private void Close()
		{
			int reference = in_.ReadReference();
			statements_.Remove(reference == 0 ? lastStatement_ : reference);
		}

		// ---- properties ----

		/// <summary>PROVIDE: ref, context kind, mode (1 SET, 2 GET, 3 SETGET), n x {pid, type, [value]}; GET answers n values in order.</summary>
		private void Provide()
		{
			int reference = in_.ReadReference();
			int kind = in_.ReadByte();
			int mode = in_.ReadByte();
			int count = in_.ReadCompactInt();
			PgSession session = kind == 1 ? (logons_.Count > 0 ? Logon(0) : null) : kind == 2 ? Logon(reference) : Statement(reference).Owner;
			Stmt statement = kind == 3 ? Statement(reference) : null;
			List<int[]> asked = new List<int[]>();
			for (int i = 0; i < count; i++)
			{
				int pid = in_.ReadInt();
				SspDataType type = (SspDataType)in_.ReadByte();
				if (mode != 2)
				{
					object value = type == SspDataType.kSSP_TYPE_INT32 ? (object)in_.ReadInt() : type == SspDataType.kSSP_TYPE_CHAR ? (object)in_.ReadString() : in_.ReadBytes();
					Options.Log("  set " + (ConnectionPropertyId)pid + " = " + (value is byte[] ? "<bytes>" : value));
					SetProperty((ConnectionPropertyId)pid, value, session, statement);
				}
				asked.Add(new int[] { pid, (int)type });
			}
			if (mode == 1)
			{
				return;
			}
			out_.WriteInt(count);
			foreach (int[] item in asked)
			{
				object value = GetProperty((ConnectionPropertyId)item[0], session, statement);
				Options.Log("  get " + (ConnectionPropertyId)item[0] + " = " + value);
				switch ((SspDataType)item[1])
				{
				case SspDataType.kSSP_TYPE_INT32:
					int number;
					out_.WriteInt(value is int ? (int)value : int.TryParse(value as string, out number) ? number : "Y".Equals(value) ? 1 : 0);
					break;
				case SspDataType.kSSP_TYPE_CHAR: out_.WriteString(value is string ? (string)value : value.ToString()); break;
				default: out_.WriteBytes(value as byte[] ?? new byte[0]); break;
				}
			}
		}

		private static void SetProperty(ConnectionPropertyId pid, object value, PgSession session, Stmt statement)
		{
			switch (pid)
			{
			case ConnectionPropertyId.kRSRVC_PID_AUTOCOMMIT: session.SetAutoCommit((int)value != 0); break;
			case ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION: session.Isolation = (int)value; break;
			case ConnectionPropertyId.kRSRVC_PID_CURRENT_CATALOG:
				session.Commit();
				session.Open((string)value);
				break;
			case ConnectionPropertyId.kRSRVC_PID_QUERYTIMEOUT: if (statement != null) statement.Timeout = (int)value; break;
			case ConnectionPropertyId.kRSRVC_PID_MAX_ROWS: if (statement != null) statement.MaxRows = (int)value; break;
			}
		}

		/// <summary>Server properties: fixed PostgreSQL traits plus live values queried from the session.</summary>
		private static object GetProperty(ConnectionPropertyId pid, PgSession session, Stmt statement)
		{
			switch (pid)
			{
			case ConnectionPropertyId.kRSRVC_PID_RSN_ODBC3:
			case ConnectionPropertyId.kRSRVC_PID_RSN_JDBC2:
			case ConnectionPropertyId.kRSRVC_PID_SUPPORTSQUERYTIMEOUT:
			case ConnectionPropertyId.kRSRVC_PID_SUPPORTSLOBS:
			case ConnectionPropertyId.kRSRVC_PID_SUPPORTSSAVEPOINTS:
			case ConnectionPropertyId.kRSRVC_PID_CATALOG_LOCATION:
			case ConnectionPropertyId.kRSRVC_PID_CATALOG_USAGE: return 1;
			case ConnectionPropertyId.kRSRVC_PID_MAX_COLUMN_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_CURSOR_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_SCHEMA_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_PROCEDURE_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_CATALOG_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_TABLE_NAME_LEN:
			case ConnectionPropertyId.kRSRVC_PID_MAX_IDENTIFIER_LENGTH: return session == null ? 63 : Convert.ToInt32(session.Scalar("SELECT current_setting('max_identifier_length')::int"));
			case ConnectionPropertyId.kRSRVC_PID_SCHEMA_USAGE: return 0x1F;
			case ConnectionPropertyId.kRSRVC_PID_TXN_CAPABLE: return 2;
			case ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION: return session == null ? 2 : session.Isolation;
			case ConnectionPropertyId.kRSRVC_PID_TXN_ISOLATION_OPTION: return 15;
			case ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_CASE: return 2;
			case ConnectionPropertyId.kRSRVC_PID_QUOTED_IDENTIFIER_CASE: return 3;
			case ConnectionPropertyId.kRSRVC_PID_GROUP_BY: return 2;
			case ConnectionPropertyId.kRSRVC_PID_OJ_CAPABILITIES: return 0x7F;
			case ConnectionPropertyId.kRSRVC_PID_AUTOCOMMIT: return session == null || session.AutoCommit ? 1 : 0;
			case ConnectionPropertyId.kRSRVC_PID_LOBLOCATORSIZE: return 5;
			case ConnectionPropertyId.kRSRVC_PID_QUERYTIMEOUT: return statement != null ? statement.Timeout : 0;
			case ConnectionPropertyId.kRSRVC_PID_MAX_ROWS: return statement != null ? statement.MaxRows : 0;
			case ConnectionPropertyId.kRSRVC_PID_DBMS_NAME: return "PostgreSQL";
			case ConnectionPropertyId.kRSRVC_PID_CATALOG_NAME_SEPARATOR:
			case ConnectionPropertyId.kRSRVC_PID_SCHEMA_NAME_SEPARATOR: return ".";
			case ConnectionPropertyId.kRSRVC_PID_IDENTIFIER_QUOTE_CHAR: return "\"";
			case ConnectionPropertyId.kRSRVC_PID_OUTER_JOINS:
			case ConnectionPropertyId.kRSRVC_PID_MULT_RESULT_SETS:
			case ConnectionPropertyId.kRSRVC_PID_CATALOG_NAME: return "Y";
			case ConnectionPropertyId.kRSRVC_PID_ORDER_BY_COLUMNS_IN_SELECT: return "N";
			case ConnectionPropertyId.kRSRVC_PID_CATALOG_TERM: return "database";
			case ConnectionPropertyId.kRSRVC_PID_SCHEMA_TERM: return "schema";
			case ConnectionPropertyId.kRSRVC_PID_DEFAULT_DESCRIBEPARAM_ENCODING: return Options.Charset;
			}
			if (session == null)
			{
				return 0;
			}
			Version version = session.Connection.PostgreSqlVersion;
			switch (pid)
			{
			case ConnectionPropertyId.kRSRVC_PID_DBMS_VER: return string.Format("{0:00}.{1:00}.{2:0000}", version.Major, Math.Max(version.Minor, 0), Math.Max(version.Build, 0));
			case ConnectionPropertyId.kRSRVC_PID_DATABASEMAJORVERSION: return version.Major;
			case ConnectionPropertyId.kRSRVC_PID_DATABASEMINORVERSION: return Math.Max(version.Minor, 0);
			case ConnectionPropertyId.kRSRVC_PID_CURRENT_CATALOG: return session.Scalar("SELECT current_database()");
			case ConnectionPropertyId.kRSRVC_PID_USER_NAME: return session.Scalar("SELECT current_user::text");
			case ConnectionPropertyId.kRSRVC_PID_READONLY: return "on".Equals(session.Scalar("SELECT current_setting('transaction_read_only')")) ? 1 : 0;
			case ConnectionPropertyId.kRSRVC_PID_KEYWORDS: return session.Scalar("SELECT string_agg(upper(word), ',' ORDER BY word) FROM pg_get_keywords() WHERE catcode <> 'U'");
			}
			return 0;
		}

		// ---- describe and define ----

		private void DefineDescribe(List<int[]> template)
		{
			in_.ReadReference();
			int count = in_.ReadCompactInt();
			template.Clear();
			for (int i = 0; i < count; i++)
			{
				int id = in_.ReadCompactInt();
				int type = in_.ReadByte();
				in_.ReadCompactInt();
				template.Add(new int[] { id, type });
			}
		}

		/// <summary>GETDESCRIBE: column count, then one value per template element for every column.</summary>
		private void GetDescribe()
		{
			Stmt statement = Statement(in_.ReadReference());
			Result result = statement.Current;
			List<ResultColumn> columns = result != null && result.IsCursor ? result.Columns : new List<ResultColumn>();
			out_.WriteCompactInt(columns.Count);
			foreach (ResultColumn column in columns)
			{
				foreach (int[] element in cursorTemplate_)
				{
					object value = Descriptor((ColumnDescriptorId)element[0], column, statement);
					if ((SspDataType)element[1] == SspDataType.kSSP_TYPE_INT32)
					{
						out_.WriteInt(Convert.ToInt32(value));
					}
					else
					{
						out_.WriteString(Convert.ToString(value));
					}
				}
			}
		}

		private object Descriptor(ColumnDescriptorId id, ResultColumn column, Stmt statement)
		{
			bool character = column.Type.Ssp == SspDataType.kSSP_TYPE_CHAR;
			switch (id)
			{
			case ColumnDescriptorId.kRSRVC_DID_AUTO_UNIQUE_VALUE: return column.AutoIncrement ? 1 : 0;
			case ColumnDescriptorId.kRSRVC_DID_CASE_SENSITIVE: return character ? 1 : 0;
			case ColumnDescriptorId.kRSRVC_DID_CATALOG_NAME: return column.Catalog;
			case ColumnDescriptorId.kRSRVC_DID_SCHEMA_NAME: return column.Schema;
			case ColumnDescriptorId.kRSRVC_DID_TABLE_NAME: return column.Table;
			case ColumnDescriptorId.kRSRVC_DID_LABEL:
			case ColumnDescriptorId.kRSRVC_DID_NAME: return column.Name;
			case ColumnDescriptorId.kRSRVC_DID_LENGTH: return column.Length;
			case ColumnDescriptorId.kRSRVC_DID_NULLABLE: return column.Nullable;
			case ColumnDescriptorId.kRSRVC_DID_SCALE: return column.Scale;
			case ColumnDescriptorId.kRSRVC_DID_SEARCHABLE: return column.Type.IsLong ? 1 : 3;
			case ColumnDescriptorId.kRSRVC_DID_TYPE: return column.Type.SqlType;
			case ColumnDescriptorId.kRSRVC_DID_TYPE_NAME:
			case ColumnDescriptorId.kRSRVC_DID_PROVIDERTYPES_NATIVETYPENAME: return column.TypeName;
			case ColumnDescriptorId.kRSRVC_DID_UNSIGNED: return column.Type.Ssp == SspDataType.kSSP_TYPE_CHAR || column.Type.Ssp == SspDataType.kSSP_TYPE_BINARY ? 1 : 0;
			case ColumnDescriptorId.kRSRVC_DID_UPDATABLE: return 2;
			case ColumnDescriptorId.kRSRVC_DID_COLUMNFLAGS: return column.IsKey ? DriverFlags.kRSRVC_DID_COLUMNFLAGS_ISROWID : 0;
			case ColumnDescriptorId.kRSRVC_DID_ENCODING: return Options.Charset;
			case ColumnDescriptorId.kRSRVC_DID_PARAMMODE: return 1;
			default: return 0;
			}
		}

		/// <summary>
		/// EXTENDEDDEFINE: i32 numVars, then one descriptor each (cint position, cb sspType, cb sqlType, cb kind,
		/// cint size, str alias, cint precision, cint scale): kind CURSOR defines a result column's wire type,
		/// the other kinds describe the statement's parameters.
		/// </summary>
		private void ExtendedDefine()
		{
			Stmt statement = Statement(in_.ReadReference());
			int total = in_.ReadInt();
			bool cleared = false;
			for (int i = 0; i < total && !AtEnd; i++)
			{
				Param param = new Param();
				param.Position = in_.ReadCompactInt();
				param.Ssp = (SspDataType)in_.ReadByte();
				param.SqlType = in_.ReadSByte();
				param.Kind = in_.ReadByte();
				param.Size = in_.ReadCompactInt();
				in_.ReadString();
				param.Precision = in_.ReadCompactInt();
				param.Scale = in_.ReadCompactInt();
				if (param.Kind == (int)SspBindKind.kSSP_KIND_CURSOR)
				{
					statement.Defines[param.Position] = param.Ssp;
					continue;
				}
				if (!cleared)
				{
					statement.Params.Clear();
					cleared = true;
				}
				statement.Params.Add(param);
			}
		}

		private void FreeVariables()
		{
			Stmt statement = Statement(in_.ReadReference());
			int kind = in_.ReadByte();
			statement.Defines.Clear();
			if (kind == (int)SspBindKind.kSSP_KIND_ALL || kind == (int)SspBindKind.kSSP_KIND_INPUT)
			{
				statement.Params.Clear();
				statement.LongData.Clear();
			}
		}

		/// <summary>PARTIALBIND: cint position, cb sspType, cb netType, cint byteLength, str "", ind, value (CHAR raw bytes, else i32 count + bytes).</summary>
		private void PartialBind()
		{
			Stmt statement = Statement(in_.ReadReference());
			int position = in_.ReadCompactInt();
			SspDataType type = (SspDataType)in_.ReadByte();
			int sqlType = in_.ReadSByte();
			int length = in_.ReadCompactInt();
			in_.ReadString();
			bool isNull = in_.ReadIndicator() == SspIndicator.kSSP_INDICATOR_NULL;
			Param param = statement.Params.Find(p => p.Position == position);
			if (param == null)
			{
				param = new Param { Position = position, Kind = 2, Ssp = type, SqlType = sqlType };
				statement.Params.Add(param);
			}
			param.IsLong = true;
			if (isNull)
			{
				statement.LongData.Remove(position);
				return;
			}
			byte[] data = type == SspDataType.kSSP_TYPE_CHAR ? in_.ReadBytes(length) : in_.ReadBytes();
			MemoryStream buffer;
			if (!statement.LongData.TryGetValue(position, out buffer))
			{
				statement.LongData[position] = buffer = new MemoryStream();
			}
			buffer.Write(data, 0, data.Length);
		}

		// ---- execution ----

		private void Associate()
		{
			Stmt statement = Statement(in_.ReadReference());
			statement.Sql = in_.ReadString();
			Options.Log("  sql " + statement.Sql);
		}

		/// <summary>Input values in descriptor order (ind + value); without descriptors, (ind, string) pairs up to the end of the body.</summary>
		private void ReadValues(Stmt statement)
		{
			if (statement.Params.Count == 0)
			{
				for (int position = 1; !AtEnd; position++)
				{
					Param param = new Param { Position = position, Kind = 2, Ssp = SspDataType.kSSP_TYPE_CHAR, SqlType = 12 };
					param.Value = in_.ReadIndicator() == SspIndicator.kSSP_INDICATOR_NULL ? null : in_.ReadString();
					statement.Params.Add(param);
				}
				return;
			}
			foreach (Param param in statement.Params)
			{
				if (!param.IsLong && (param.Kind == 2 || param.Kind == 6))
				{
					param.Value = in_.ReadIndicator() == SspIndicator.kSSP_INDICATOR_NULL ? null : PgValues.Read(in_, param.Ssp, param.SqlType);
				}
			}
		}

		private void Exec(bool direct)
		{
			Stmt statement = Statement(in_.ReadReference());
			if (direct)
			{
				statement.Sql = in_.ReadString();
			}
			in_.ReadString();
			ReadValues(statement);
			Options.Log("  sql " + statement.Sql);
			List<Param> outputs = Run(statement);
			WriteResultHeader(statement, true);
			if (outputs.Count == 0)
			{
				out_.WriteInt(0);
				return;
			}
			out_.WriteInt(1);
			foreach (Param param in outputs)
			{
				if (param.Value == null)
				{
					out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
				}
				else
				{
					out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
					PgValues.Write(out_, param.Ssp, param.Value);
				}
			}
		}

		/// <summary>
		/// Runs the statement: ODBC call escapes and "? = CALL F(...)" become CALL / SELECT, `?` become $n bound in position order to the values
		/// the client sent (output-only parameters as NULL; PostgreSQL reports a marker left without one); output values are taken from the first row the call returns. Returns the output parameters.
		/// </summary>
		private List<Param> Run(Stmt statement)
		{
			string sql = statement.Sql.Trim();
			// An ODBC call escape left in the text ({call p(..)}, {? = call f(..)}), or "? = CALL F(..)" as the driver
			// writes a return value: the first parameter then takes the function's result.
			string call = sql.StartsWith("{") && sql.EndsWith("}") ? sql.Substring(1, sql.Length - 2).Trim() : sql;
			bool returnValue = call.StartsWith("?");
			if (returnValue)
			{
				call = call.Substring(1).TrimStart().TrimStart('=').TrimStart();
			}
			if ((returnValue || call != sql) && call.StartsWith("call", StringComparison.OrdinalIgnoreCase))
			{
				call = call.Substring(4).Trim();
				sql = (returnValue ? "SELECT * FROM " : "CALL ") + call + (call.EndsWith(")") ? "" : "()");
			}
			int markers;
			string text = PgValues.Dialect(PgValues.Markers(sql, out markers));
			List<Param> ordered = new List<Param>(statement.Params);
			ordered.Sort((a, b) => a.Position.CompareTo(b.Position));
			List<NpgsqlParameter> bound = new List<NpgsqlParameter>();
			for (int i = returnValue ? 1 : 0; i < ordered.Count && bound.Count < markers; i++)
			{
				Param param = ordered[i];
				MemoryStream data;
				object value = param.Kind == 5 ? null : param.Value;
				if (statement.LongData.TryGetValue(param.Position, out data))
				{
					value = param.Ssp == SspDataType.kSSP_TYPE_CHAR ? (object)encoding_.realEncoding.GetString(data.ToArray()) : data.ToArray();
				}
				bound.Add(PgValues.Parameter(value, param.SqlType));
			}
			statement.Results = statement.Owner.Execute(text, bound, statement.Timeout, statement.MaxRows);
			statement.Index = 0;
			statement.Defines.Clear();
			statement.LongData.Clear();
			List<Param> outputs = statement.Params.FindAll(p => p.IsOutput && !p.IsLong);
			Result first = statement.Results.Find(r => r.IsCursor);
			if (outputs.Count > 0 && first != null && first.Rows.Count > 0)
			{
				List<Param> byPosition = ordered.FindAll(p => p.IsOutput);
				for (int i = 0; i < byPosition.Count && i < first.Columns.Count; i++)
				{
					byPosition[i].Value = first.Rows[0][i];
				}
				statement.Results.Remove(first);
			}
			return outputs;
		}

		/// <summary>Row count and kind of the current result: cursor = (-1, 1), row count = (n, 0); EXEC adds the transaction value.</summary>
		private void WriteResultHeader(Stmt statement, bool withTransaction)
		{
			Result result = statement.Current;
			out_.WriteInt(result == null || result.IsCursor ? -1 : result.RowCount);
			out_.WriteInt(result != null && result.IsCursor ? 1 : 0);
			if (withTransaction)
			{
				out_.WriteInt(0);
			}
		}

		private void NextResult()
		{
			Stmt statement = Statement(in_.ReadReference());
			statement.Index++;
			statement.Defines.Clear();
			if (statement.Current == null)
			{
				out_.WriteInt(-1);
				out_.WriteInt((int)SspResultStatus.kSSP_RESULT_END);
			}
			else
			{
				WriteResultHeader(statement, false);
			}
			out_.WriteInt(0);
		}

		/// <summary>EXECARRAY: one execution per parameter set; the total and each set's count.</summary>
		private void ExecArray()
		{
			Stmt statement = Statement(in_.ReadReference());
			int sets = in_.ReadCompactInt();
			List<int> counts = new List<int>();
			int total = 0;
			for (int i = 0; i < sets; i++)
			{
				ReadValues(statement);
				Run(statement);
				int count = 0;
				statement.Results.ForEach(r => count += r.IsCursor ? 0 : Math.Max(r.RowCount, 0));
				counts.Add(count);
				total += count;
			}
			out_.WriteInt(total);
			out_.WriteCompactInt(counts.Count);
			counts.ForEach(c => out_.WriteCompactInt(c));
		}

		/// <summary>EXECRSN: catalog request by MetadataReason, restrictions as input values in ODBC argument order.</summary>
		private void ExecRsn()
		{
			MetadataReason reason = (MetadataReason)in_.ReadByte();
			Stmt statement = Statement(in_.ReadReference());
			long start = body_.Position;
			try
			{
				ReadValues(statement);
			}
			catch (Exception)
			{
				body_.Position = body_.Length + 1;
			}
			if (!AtEnd || body_.Position > body_.Length)
			{
				// The descriptors left from an earlier execute do not fit: the restrictions are (ind, string) pairs.
				body_.Position = start;
				statement.Params.Clear();
				ReadValues(statement);
			}
			List<object> restrictions = new List<object>();
			List<Param> ordered = new List<Param>(statement.Params);
			ordered.Sort((a, b) => a.Position.CompareTo(b.Position));
			ordered.ForEach(p => restrictions.Add(p.Value));
			Options.Log("  reason " + reason + " (" + restrictions.Count + " restrictions)");
			List<NpgsqlParameter> parameters;
			string sql = Catalog.Query(reason, restrictions, out parameters);
			statement.Results = statement.Owner.Execute(sql, parameters, statement.Timeout, statement.MaxRows);
			statement.Index = 0;
			statement.Defines.Clear();
			out_.WriteInt(0);
		}

		/// <summary>FETCH: up to n rows of the current cursor, row-major, every non-long column as indicator + value.</summary>
		private void Fetch()
		{
			Stmt statement = Statement(in_.ReadReference());
			int wanted = in_.ReadCompactInt();
			Result result = statement.Current;
			int available = result != null && result.IsCursor ? result.Rows.Count - result.Position : 0;
			int count = Math.Max(0, Math.Min(wanted, available));
			out_.WriteInt(count);
			out_.WriteInt(count < available ? 1 : 0);
			for (int r = 0; r < count; r++)
			{
				object[] row = result.Rows[result.Position++];
				statement.Row = row;
				for (int c = 0; c < result.Columns.Count; c++)
				{
					ResultColumn column = result.Columns[c];
					if (column.Type.IsLong)
					{
						continue;
					}
					if (row[c] == null)
					{
						out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
						continue;
					}
					out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
					if (column.Type.Lob != LobType.kSSP_LOBTYPE_UNKNOWN)
					{
						out_.WriteBytes(Locator(column.Type.Lob, Convert.ToUInt32(row[c])));
						continue;
					}
					SspDataType type;
					PgValues.Write(out_, statement.Defines.TryGetValue(c + 1, out type) ? type : column.Type.Ssp, row[c]);
				}
			}
			out_.WriteInt(0);
		}

		/// <summary>PARTIALFETCH of a long column of the last fetched row: length 0 asks for the total length; the last chunk carries indicator OK.</summary>
		private void PartialFetch()
		{
			Stmt statement = Statement(in_.ReadReference());
			int ordinal = in_.ReadCompactInt();
			in_.ReadByte();
			int length = in_.ReadCompactInt();
			in_.ReadString();
			int offset = in_.ReadCompactInt();
			object value = statement.Row != null ? statement.Row[Math.Max(ordinal - 1, 0)] : null;
			if (value == null)
			{
				out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
				return;
			}
			byte[] data = value as byte[] ?? encoding_.realEncoding.GetBytes(PgValues.Text(value));
			int n = Math.Max(0, Math.Min(length, data.Length - offset));
			out_.WriteInt(length == 0 ? data.Length : offset + n >= data.Length ? 0 : data.Length);
			out_.WriteCountedBytes(data, Math.Min(offset, data.Length), n);
		}

		private void Savepoint(string verb)
		{
			PgSession session = Logon(in_.ReadReference());
			string name = in_.ReadString();
			session.Execute(verb + "\"" + name.Replace("\"", "\"\"") + "\"", null, 0, 0);
		}

		// ---- LOBs: PostgreSQL large objects behind columns of the domains blob / clob / lo ----

		private static byte[] Locator(LobType type, uint oid)
		{
			return new byte[] { (byte)type, (byte)(oid >> 24), (byte)(oid >> 16), (byte)(oid >> 8), (byte)oid };
		}

		private static NpgsqlParameter Oid(byte[] locator)
		{
			uint oid = (uint)((locator[1] << 24) | (locator[2] << 16) | (locator[3] << 8) | locator[4]);
			return new NpgsqlParameter { Value = oid, NpgsqlDbType = NpgsqlDbType.Oid };
		}

		private static NpgsqlParameter Number(long value)
		{
			return new NpgsqlParameter { Value = value, NpgsqlDbType = NpgsqlDbType.Bigint };
		}

		private byte[] ReadLocator(out PgSession session)
		{
			session = Logon(in_.ReadReference());
			int type = in_.ReadByte();
			byte[] locator = in_.ReadLob();
			if (Options.SspLevel == 9 && type == (int)LobType.kSSP_LOBTYPE_CLOB)
			{
				in_.ReadString(ServerEncoding.AsciiEncoding);
			}
			return locator;
		}

		private void LobLength()
		{
			PgSession session;
			byte[] locator = ReadLocator(out session);
			if (locator == null || locator.Length < 5)
			{
				out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
				return;
			}
			out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
			out_.WriteInt(Convert.ToInt32(session.Scalar("SELECT length(lo_get($1))", Oid(locator))));
		}

		private void LobData()
		{
			PgSession session;
			byte[] locator = ReadLocator(out session);
			long offset = in_.ReadUInt32();
			int length = in_.ReadCompactInt();
			if (locator == null || locator.Length < 5)
			{
				out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_NULL);
				out_.WriteLob(locator);
				return;
			}
			long total = Convert.ToInt64(session.Scalar("SELECT length(lo_get($1))", Oid(locator)));
			byte[] data = (byte[])session.Scalar("SELECT lo_get($1, $2, $3)", Oid(locator), Number(offset), new NpgsqlParameter { Value = length, NpgsqlDbType = NpgsqlDbType.Integer }) ?? new byte[0];
			out_.WriteIndicator(SspIndicator.kSSP_INDICATOR_OK);
			out_.WriteLob(locator);
			out_.WriteCompactInt(offset + data.Length < total ? 1 : 0);
			out_.WriteBytes(data);
		}

		private void SetLobData()
		{
			PgSession session;
			byte[] locator = ReadLocator(out session);
			long offset = in_.ReadUInt32();
			if (in_.ReadIndicator() != SspIndicator.kSSP_INDICATOR_NULL)
			{
				byte[] data = in_.ReadBytes();
				session.Scalar("SELECT lo_put($1, $2, $3)", Oid(locator), Number(offset), new NpgsqlParameter { Value = data, NpgsqlDbType = NpgsqlDbType.Bytea });
			}
			out_.WriteLob(locator);
		}

		// ---- cancel and teardown ----

		public void Cancel()
		{
			foreach (PgSession session in new List<PgSession>(logons_.Values))
			{
				session.Cancel();
			}
		}

		public void Dispose()
		{
			foreach (PgSession session in logons_.Values)
			{
				session.Dispose();
			}
			logons_.Clear();
			if (authenticated_ != null)
			{
				authenticated_.Dispose();
			}
		}
	}
}
