// Stand-in for the real database server: the PostgreSQL side (Npgsql sessions, results, type mapping, values).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using App.Core;
using Npgsql;
using Npgsql.PostgresTypes;
using Npgsql.Schema;
using NpgsqlTypes;

namespace StandInServer
{
	/// <summary>How a PostgreSQL type travels: ODBC SQL type, SSP wire type, default length.</summary>
	internal sealed class TypeInfo
	{
		public int SqlType;
		public SspDataType Ssp;
		public int Length;
		public bool IsLong;
		public LobType Lob;

		public TypeInfo(int sqlType, SspDataType ssp, int length)
		{
			SqlType = sqlType;
			Ssp = ssp;
			Length = length;
			IsLong = sqlType == -1 || sqlType == -4 || sqlType == -10;
		}

		/// <summary>PostgreSQL internal type names and their ODBC types; the catalog queries use the same table.</summary>
		public static readonly Dictionary<string, TypeInfo> ByName = new Dictionary<string, TypeInfo>
		{
			{ "bool", new TypeInfo(-7, SspDataType.kSSP_TYPE_INT8, 1) },
			{ "int2", new TypeInfo(5, SspDataType.kSSP_TYPE_INT16, 5) },
			{ "int4", new TypeInfo(4, SspDataType.kSSP_TYPE_INT32, 10) },
			{ "int8", new TypeInfo(-5, SspDataType.kSSP_TYPE_BCD, 19) },
			{ "oid", new TypeInfo(-5, SspDataType.kSSP_TYPE_BCD, 10) },
			{ "float4", new TypeInfo(7, SspDataType.kSSP_TYPE_REAL, 7) },
			{ "float8", new TypeInfo(8, SspDataType.kSSP_TYPE_FLOAT, 15) },
			{ "numeric", new TypeInfo(2, SspDataType.kSSP_TYPE_BCD, 28) },
			{ "bpchar", new TypeInfo(1, SspDataType.kSSP_TYPE_CHAR, 1) },
			{ "char", new TypeInfo(1, SspDataType.kSSP_TYPE_CHAR, 1) },
			{ "varchar", new TypeInfo(12, SspDataType.kSSP_TYPE_CHAR, 255) },
			{ "name", new TypeInfo(12, SspDataType.kSSP_TYPE_CHAR, 63) },
			{ "uuid", new TypeInfo(12, SspDataType.kSSP_TYPE_CHAR, 36) },
			{ "date", new TypeInfo(91, SspDataType.kSSP_TYPE_DATE, 10) },
			{ "time", new TypeInfo(92, SspDataType.kSSP_TYPE_TIME, 8) },
			{ "timestamp", new TypeInfo(93, SspDataType.kSSP_TYPE_TIMESTAMP, 26) },
			{ "timestamptz", new TypeInfo(93, SspDataType.kSSP_TYPE_TIMESTAMP, 26) },
			{ "bytea", new TypeInfo(-4, SspDataType.kSSP_TYPE_BINARY, int.MaxValue) },
		};

		/// <summary>text, unbounded varchar and every other type: long character data (or VARCHAR with --text-as-varchar).</summary>
		public static TypeInfo Text()
		{
			return Options.TextAsVarchar ? new TypeInfo(12, SspDataType.kSSP_TYPE_CHAR, 65535) : new TypeInfo(-1, SspDataType.kSSP_TYPE_CHAR, int.MaxValue);
		}

		public static TypeInfo For(string internalName, int size)
		{
			TypeInfo info;
			if (!ByName.TryGetValue(internalName, out info) || (internalName == "varchar" && size <= 0))
			{
				return Text();
			}
			return info;
		}
	}

	/// <summary>One result column as described to the client.</summary>
	internal sealed class ResultColumn
	{
		public string Name, Table = "", Schema = "", Catalog = "", TypeName;
		public TypeInfo Type;
		public int Length, Precision, Scale, Nullable = 2;
		public bool AutoIncrement, IsKey;
		public uint TableOid;
		public short Attnum;
	}

	/// <summary>A row count or a materialized cursor.</summary>
	internal sealed class Result
	{
		public bool IsCursor;
		public int RowCount = -1;
		public List<ResultColumn> Columns = new List<ResultColumn>();
		public List<object[]> Rows = new List<object[]>();
		public int Position;
	}

	/// <summary>A PostgreSQL session opened by LOGON: connection, transaction state, notices, the running command.</summary>
	internal sealed class PgSession : IDisposable
	{
		public NpgsqlConnection Connection;
		public string User, Password;
		public bool AutoCommit = true;
		public int Isolation = 2;
		public readonly List<PostgresNotice> Notices = new List<PostgresNotice>();
		private NpgsqlTransaction transaction_;
		private volatile NpgsqlCommand running_;

		public PgSession(string user, string password, string database)
		{
			User = user;
			Password = password;
			Open(database);
		}

		/// <summary>Opens (or reopens, for a catalog switch) the connection to the given database.</summary>
		public void Open(string database)
		{
			NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
			builder.Host = Options.PgHost;
			builder.Port = Options.PgPort;
			builder.Database = string.IsNullOrEmpty(database) ? Options.PgDatabase : database;
			builder.Username = User;
			builder.Password = Password;
			builder.Pooling = false;
			builder.ApplicationName = "stand-in";
			NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString);
			connection.Notice += (sender, e) => { lock (Notices) { Notices.Add(e.Notice); } };
			connection.Open();
			if (Connection != null)
			{
				Connection.Dispose();
			}
			Connection = connection;
			transaction_ = null;
		}

		public void SetAutoCommit(bool on)
		{
			if (on && transaction_ != null)
			{
				Commit();
			}
			AutoCommit = on;
		}

		public void Commit()
		{
			if (transaction_ != null)
			{
				transaction_.Commit();
				transaction_ = null;
			}
		}

		public void Rollback()
		{
			if (transaction_ != null)
			{
				transaction_.Rollback();
				transaction_ = null;
			}
		}

		/// <summary>Manual-commit mode starts a transaction lazily, at the isolation level last set.</summary>
		private void EnsureTransaction()
		{
			if (!AutoCommit && transaction_ == null)
			{
				IsolationLevel level = Isolation == 1 ? IsolationLevel.ReadUncommitted : Isolation == 4 ? IsolationLevel.RepeatableRead : Isolation == 8 ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted;
				transaction_ = Connection.BeginTransaction(level);
			}
		}

		/// <summary>Executes SQL (PostgreSQL syntax, $n parameters) and materializes every result in statement order.</summary>
		public List<Result> Execute(string sql, List<NpgsqlParameter> parameters, int timeout, int maxRows)
		{
			EnsureTransaction();
			List<Result> cursors = new List<Result>();
			List<Result> results = new List<Result>();
			using (NpgsqlCommand command = new NpgsqlCommand(sql, Connection, transaction_))
			{
				command.CommandTimeout = timeout;
				if (parameters != null)
				{
					command.Parameters.AddRange(parameters.ToArray());
				}
				running_ = command;
				try
				{
					using (NpgsqlDataReader reader = command.ExecuteReader())
					{
						do
						{
							if (reader.FieldCount > 0)
							{
								cursors.Add(ReadCursor(reader, maxRows));
							}
						}
						while (reader.NextResult());
						// Statements without a row set become row counts; one that returned rows takes the next cursor.
						int next = 0;
						IReadOnlyList<NpgsqlBatchCommand> statements = reader.Statements;
						for (int i = 0; i < statements.Count; i++)
						{
							int selectsLeft = 0;
							for (int j = i; j < statements.Count; j++)
							{
								if (IsQuery(statements[j].StatementType))
								{
									selectsLeft++;
								}
							}
							if (next < cursors.Count && (IsQuery(statements[i].StatementType) || cursors.Count - next > selectsLeft))
							{
								results.Add(cursors[next++]);
							}
							else
							{
								Result count = new Result();
								count.RowCount = (int)statements[i].RecordsAffected;
								results.Add(count);
							}
						}
						while (next < cursors.Count)
						{
							results.Add(cursors[next++]);
						}
					}
				}
				finally
				{
					running_ = null;
				}
			}
			DescribeTableColumns(cursors);
			return results;
		}

		/// <summary>
		/// Columns taken from a table, in one catalog query: base table and schema, nullability, primary-key membership,
		/// and the blob/clob/lo domain of an oid column (result rows carry only the domain's base type).
		/// </summary>
		private void DescribeTableColumns(List<Result> cursors)
		{
			List<uint> tables = new List<uint>();
			List<short> numbers = new List<short>();
			cursors.ForEach(r => r.Columns.FindAll(c => c.TableOid != 0).ForEach(c => { tables.Add(c.TableOid); numbers.Add(c.Attnum); }));
			if (tables.Count == 0)
			{
				return;
			}
			const string sql = "SELECT a.attrelid, a.attnum, c.relname::text, n.nspname::text, a.attnotnull, "
				+ "EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = a.attrelid AND i.indisprimary AND a.attnum = ANY (i.indkey)), "
				+ "(SELECT t.typname::text FROM pg_type t WHERE t.oid = a.atttypid AND t.typtype = 'd' AND t.typbasetype = 'oid'::regtype) "
				+ "FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace "
				+ "WHERE (a.attrelid, a.attnum) IN (SELECT * FROM unnest($1::oid[], $2::int2[]))";
			using (NpgsqlCommand command = new NpgsqlCommand(sql, Connection, transaction_))
			{
				command.Parameters.Add(new NpgsqlParameter { Value = tables.ToArray(), NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Oid });
				command.Parameters.Add(new NpgsqlParameter { Value = numbers.ToArray(), NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Smallint });
				using (NpgsqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						uint table = reader.GetFieldValue<uint>(0);
						short number = reader.GetInt16(1);
						string domain = reader.IsDBNull(6) ? null : reader.GetString(6);
						foreach (Result cursor in cursors)
						{
							foreach (ResultColumn column in cursor.Columns.FindAll(c => c.TableOid == table && c.Attnum == number))
							{
								column.Table = reader.GetString(2);
								column.Schema = reader.GetString(3);
								column.Nullable = reader.GetBoolean(4) ? 0 : 1;
								column.IsKey = reader.GetBoolean(5);
								if (domain == "blob" || domain == "clob" || domain == "lo")
								{
									column.Type = new TypeInfo(domain == "clob" ? 2005 : 2004, SspDataType.kSSP_TYPE_BINARY, int.MaxValue);
									column.Type.Lob = domain == "clob" ? LobType.kSSP_LOBTYPE_CLOB : LobType.kSSP_LOBTYPE_BLOB;
									column.TypeName = domain;
									column.Length = column.Precision = int.MaxValue;
								}
							}
						}
					}
				}
			}
		}

		private static bool IsQuery(Npgsql.StatementType type)
		{
			return type == Npgsql.StatementType.Select || type == Npgsql.StatementType.Fetch;
		}

		private Result ReadCursor(NpgsqlDataReader reader, int maxRows)
		{
			Result result = new Result();
			result.IsCursor = true;
			foreach (NpgsqlDbColumn column in reader.GetColumnSchema())
			{
				ResultColumn described = new ResultColumn();
				described.Name = column.ColumnName ?? "";
				described.Table = column.BaseTableName ?? "";
				described.Schema = column.BaseSchemaName ?? "";
				described.Catalog = column.BaseCatalogName ?? "";
				PostgresType type = column.PostgresType;
				described.TypeName = type != null ? type.Name : column.DataTypeName;
				string baseName = type != null ? type.InternalName : "";
				int size = column.ColumnSize ?? -1;
				described.Type = TypeInfo.For(baseName, size);
				if (column.TableOID != 0 && column.ColumnAttributeNumber != null)
				{
					described.TableOid = column.TableOID;
					described.Attnum = column.ColumnAttributeNumber.Value;
				}
				described.Length = size > 0 ? size : described.Type.Length;
				described.Precision = column.NumericPrecision ?? described.Length;
				described.Scale = column.NumericScale ?? (described.Type.SqlType == 93 ? 6 : 0);
				if (baseName == "numeric")
				{
					described.Length = column.NumericPrecision ?? 28;
				}
				described.Nullable = column.AllowDBNull == null ? 2 : column.AllowDBNull.Value ? 1 : 0;
				described.AutoIncrement = column.IsAutoIncrement == true;
				result.Columns.Add(described);
			}
			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				for (int i = 0; i < row.Length; i++)
				{
					row[i] = reader.IsDBNull(i) ? null : ReadField(reader, i);
				}
				if (maxRows <= 0 || result.Rows.Count < maxRows)
				{
					result.Rows.Add(row);
				}
			}
			return result;
		}

		/// <summary>Values Npgsql has no CLR mapping for (or that overflow one) are taken as text.</summary>
		private static object ReadField(NpgsqlDataReader reader, int i)
		{
			try
			{
				object value = reader.GetValue(i);
				Array array = value as Array;
				if (array != null && !(value is byte[]))
				{
					List<string> items = new List<string>();
					foreach (object item in array)
					{
						items.Add(item == null ? "NULL" : Convert.ToString(item, CultureInfo.InvariantCulture));
					}
					return "{" + string.Join(",", items) + "}";
				}
				return value;
			}
			catch (InvalidCastException)
			{
				return reader.GetFieldValue<string>(i);
			}
			catch (OverflowException)
			{
				return reader.GetFieldValue<string>(i);
			}
		}

		/// <summary>Runs a scalar query (server properties, LOB calls).</summary>
		public object Scalar(string sql, params NpgsqlParameter[] parameters)
		{
			EnsureTransaction();
			using (NpgsqlCommand command = new NpgsqlCommand(sql, Connection, transaction_))
			{
				command.Parameters.AddRange(parameters);
				object value = command.ExecuteScalar();
				return value is DBNull ? null : value;
			}
		}

		public void Cancel()
		{
			NpgsqlCommand command = running_;
			if (command != null)
			{
				try
				{
					command.Cancel();
				}
				catch (Exception e)
				{
					Options.Log("cancel failed: " + e.Message);
				}
			}
		}

		public void Dispose()
		{
			try
			{
				Rollback();
			}
			catch (Exception)
			{
			}
			Connection.Dispose();
		}
	}

	/// <summary>SQL text and value conversions between the client's forms and PostgreSQL's.</summary>
	internal static class PgValues
	{
		/// <summary>
		/// The server dialect the driver's escape translator (SqlFunctionRewriter) writes, in PostgreSQL's: TIME('h.m.s'),
		/// TIMESTAMP('y-m-d-h.m.s.f'), CURRENT DATE/TIME/TIMESTAMP/SERVER, then the scalar functions in Scalars and the
		/// CAST types in Types. Quoted text is left as it is. It runs after Markers, so an argument may be repeated.
		/// </summary>
		public static string Dialect(string sql)
		{
			return ScalarFunctions(Regex.Replace(sql, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""|\b(TIMESTAMP|TIME)\s*\(\s*'(\d+-\d+-\d+)?-?(\d+)\.(\d+)\.(\d+)(\.\d*)?'\s*\)|\bCURRENT\s+(DATE|TIME|TIMESTAMP|SERVER)\b", m =>
				m.Groups[1].Success ? m.Groups[1].Value.ToUpperInvariant() + " '" + (m.Groups[2].Success ? m.Groups[2].Value + " " : "") + m.Groups[3].Value + ":" + m.Groups[4].Value + ":" + m.Groups[5].Value + m.Groups[6].Value + "'"
				: m.Groups[7].Success ? Registers[m.Groups[7].Value.ToUpperInvariant()] : m.Value, RegexOptions.IgnoreCase));
		}

		private static readonly Dictionary<string, string> Registers = new Dictionary<string, string>
		{
			{ "DATE", "CURRENT_DATE" }, { "TIME", "LOCALTIME" }, { "TIMESTAMP", "LOCALTIMESTAMP" }, { "SERVER", "current_database()" },
		};

		/// <summary>
		/// The ODBC scalar functions that the translator passes on as written, and the POSSTR it writes for POSITION, by name and
		/// argument count, with their ODBC meaning: date parts as integers, DAYOFWEEK 1 for Sunday, WEEK counted from Sunday with
		/// 1 January in week 1, LOCATE a 1-based position or 0.
		/// </summary>
		private static readonly Dictionary<string, Func<string[], string>> Scalars = new Dictionary<string, Func<string[], string>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "DAYOFMONTH/1", a => DatePart("day", a[0]) },
			{ "DAYOFWEEK/1", a => "(" + DatePart("dow", a[0]) + " + 1)" },
			{ "DAYOFYEAR/1", a => DatePart("doy", a[0]) },
			{ "MONTH/1", a => DatePart("month", a[0]) },
			{ "QUARTER/1", a => DatePart("quarter", a[0]) },
			{ "YEAR/1", a => DatePart("year", a[0]) },
			{ "WEEK/1", a => "((" + DatePart("doy", a[0]) + " + extract(dow from date_trunc('year', (" + a[0] + ")::date))::int - 1) / 7 + 1)" },
			{ "HOUR/1", a => "extract(hour from (" + a[0] + ")::time)::int" },
			{ "MINUTE/1", a => "extract(minute from (" + a[0] + ")::time)::int" },
			{ "SECOND/1", a => "floor(extract(second from (" + a[0] + ")::time))::int" },
			{ "IFNULL/2", a => "coalesce(" + a[0] + ", " + a[1] + ")" },
			{ "INSERT/4", a => "overlay(" + a[0] + " placing " + a[3] + " from " + a[1] + " for " + a[2] + ")" },
			{ "LCASE/1", a => "lower(" + a[0] + ")" },
			{ "UCASE/1", a => "upper(" + a[0] + ")" },
			{ "LOCATE/2", a => "strpos(" + a[1] + ", " + a[0] + ")" },
			{ "LOCATE/3", a => "(CASE WHEN strpos(substr(" + a[1] + ", " + a[2] + "), " + a[0] + ") > 0 THEN strpos(substr(" + a[1] + ", " + a[2] + "), " + a[0] + ") + " + a[2] + " - 1 ELSE 0 END)" },
			{ "POSSTR/2", a => "strpos((" + a[0] + ")::text, (" + a[1] + ")::text)" },
			{ "RAND/0", a => "random()" },
			{ "RAND/1", a => "(SELECT random() FROM setseed((" + a[0] + ") / 2147483648.0))" },
			{ "SPACE/1", a => "repeat(' ', " + a[0] + ")" },
			{ "TRUNCATE/2", a => "trunc((" + a[0] + ")::numeric, " + a[1] + ")" },
			{ "TIMESTAMPADD/3", a => Interval(a[0]) < 0 ? "(" + a[2] + " + (" + a[1] + ") * interval '" + -Interval(a[0]) + " month')" : "(" + a[2] + " + (" + a[1] + ") * interval '1 second' * " + Interval(a[0]) + ")" },
			{ "TIMESTAMPDIFF/3", a => Interval(a[0]) < 0
				? "trunc((extract(year from age((" + a[2] + ")::timestamp, (" + a[1] + ")::timestamp)) * 12 + extract(month from age((" + a[2] + ")::timestamp, (" + a[1] + ")::timestamp))) / " + -Interval(a[0]) + ")::int"
				: "trunc(extract(epoch from (" + a[2] + ")::timestamp - (" + a[1] + ")::timestamp) / " + Interval(a[0]) + ")::int" },
		};

		private static string DatePart(string field, string value)
		{
			return "extract(" + field + " from (" + value + ")::date)::int";
		}

		/// <summary>A TIMESTAMPADD/TIMESTAMPDIFF interval (SQL_TSI_*) in seconds, or in months where negative.</summary>
		private static decimal Interval(string name)
		{
			switch (name.Trim().ToUpperInvariant())
			{
			case "SQL_TSI_FRAC_SECOND": return 0.000000001m;
			case "SQL_TSI_SECOND": return 1;
			case "SQL_TSI_MINUTE": return 60;
			case "SQL_TSI_HOUR": return 3600;
			case "SQL_TSI_DAY": return 86400;
			case "SQL_TSI_WEEK": return 604800;
			case "SQL_TSI_MONTH": return -1;
			case "SQL_TSI_QUARTER": return -3;
			case "SQL_TSI_YEAR": return -12;
			default: throw new NotSupportedException("interval " + name.Trim() + " is not supported by the stand-in server");
			}
		}

		/// <summary>The SQL_* type names that CONVERT is written with (CAST(x AS SQL_VARCHAR)), as PostgreSQL types.</summary>
		private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "SQL_BIGINT", "bigint" }, { "SQL_BINARY", "bytea" }, { "SQL_BIT", "boolean" }, { "SQL_CHAR", "varchar" }, { "SQL_DATE", "date" },
			{ "SQL_DECIMAL", "numeric" }, { "SQL_DOUBLE", "double precision" }, { "SQL_FLOAT", "double precision" }, { "SQL_GUID", "uuid" },
			{ "SQL_INTEGER", "integer" }, { "SQL_LONGVARBINARY", "bytea" }, { "SQL_LONGVARCHAR", "text" }, { "SQL_NUMERIC", "numeric" },
			{ "SQL_REAL", "real" }, { "SQL_SMALLINT", "smallint" }, { "SQL_TIME", "time" }, { "SQL_TIMESTAMP", "timestamp" },
			{ "SQL_TINYINT", "smallint" }, { "SQL_TYPE_DATE", "date" }, { "SQL_TYPE_TIME", "time" }, { "SQL_TYPE_TIMESTAMP", "timestamp" },
			{ "SQL_VARBINARY", "bytea" }, { "SQL_VARCHAR", "varchar" }, { "SQL_WCHAR", "varchar" }, { "SQL_WLONGVARCHAR", "text" }, { "SQL_WVARCHAR", "varchar" },
		};

		/// <summary>Rewrites each call in Scalars (its arguments first) and each type in Types that follows AS, outside quoted text.</summary>
		private static string ScalarFunctions(string sql)
		{
			StringBuilder text = new StringBuilder(sql.Length + 16);
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				int end = i + 1;
				if (c == '\'' || c == '"')
				{
					end = QuoteEnd(sql, i);
				}
				else if ((char.IsLetter(c) || c == '_') && (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '.' || sql[i - 1] == '$')))
				{
					while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
					{
						end++;
					}
					string word = sql.Substring(i, end - i);
					int close;
					List<string> arguments = Arguments(sql, end, out close);
					Func<string[], string> rewrite;
					string type;
					if (arguments != null && Scalars.TryGetValue(word + "/" + arguments.Count, out rewrite))
					{
						text.Append(rewrite(arguments.ConvertAll(ScalarFunctions).ToArray()));
						i = close + 1;
						continue;
					}
					if (Types.TryGetValue(word, out type) && Regex.IsMatch(text.ToString(), @"\bAS\s+$", RegexOptions.IgnoreCase))
					{
						text.Append(type);
						i = end;
						continue;
					}
				}
				text.Append(sql, i, end - i);
				i = end;
			}
			return text.ToString();
		}

		/// <summary>The comma-separated arguments of a parenthesised list at or after start (past white space), null where none.</summary>
		private static List<string> Arguments(string sql, int start, out int close)
		{
			close = start;
			while (close < sql.Length && char.IsWhiteSpace(sql[close]))
			{
				close++;
			}
			if (close >= sql.Length || sql[close] != '(')
			{
				return null;
			}
			List<string> arguments = new List<string>();
			int from = ++close;
			for (int depth = 0; close < sql.Length; close++)
			{
				char c = sql[close];
				if (c == '\'' || c == '"')
				{
					close = QuoteEnd(sql, close) - 1;
				}
				else if (c == '(')
				{
					depth++;
				}
				else if (c == ')' && depth-- == 0 || c == ',' && depth == 0)
				{
					arguments.Add(sql.Substring(from, close - from));
					from = close + 1;
					if (c == ')')
					{
						return arguments.Count == 1 && arguments[0].Trim().Length == 0 ? new List<string>() : arguments;
					}
				}
			}
			return null;
		}

		/// <summary>The index just past the quoted text ('..' or "..", doubled quotes inside) that starts at i.</summary>
		private static int QuoteEnd(string sql, int i)
		{
			char c = sql[i];
			int end = sql.IndexOf(c, i + 1);
			while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == c)
			{
				end = sql.IndexOf(c, end + 2);
			}
			return end < 0 ? sql.Length : end + 1;
		}

		/// <summary>Replaces `?` markers (outside literals, quoted names, comments, dollar quotes) with $1..$n.</summary>
		public static string Markers(string sql, out int count)
		{
			StringBuilder text = new StringBuilder(sql.Length + 8);
			count = 0;
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				int end = i + 1;
				if (c == '\'' || c == '"')
				{
					end = QuoteEnd(sql, i);
				}
				else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
				{
					end = sql.IndexOf('\n', i);
					end = end < 0 ? sql.Length : end;
				}
				else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
				{
					end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
					end = end < 0 ? sql.Length : end + 2;
				}
				else if (c == '$' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
				{
					int close = sql.IndexOf('$', i + 1);
					string tag = close > i ? sql.Substring(i, close - i + 1) : null;
					if (tag != null && (tag.Length == 2 || char.IsLetter(tag[1]) || tag[1] == '_'))
					{
						end = sql.IndexOf(tag, close + 1, StringComparison.Ordinal);
						end = end < 0 ? sql.Length : end + tag.Length;
					}
				}
				else if (c == '?')
				{
					text.Append('$').Append(++count);
					i++;
					continue;
				}
				text.Append(sql, i, end - i);
				i = end;
			}
			return text.ToString();
		}

		/// <summary>Typed Npgsql parameter for a client value of the given ODBC SQL type; character data goes untyped so PostgreSQL infers it.</summary>
		public static NpgsqlParameter Parameter(object value, int sqlType)
		{
			NpgsqlParameter parameter = new NpgsqlParameter();
			parameter.Value = value ?? DBNull.Value;
			switch (sqlType)
			{
			case -7: parameter.NpgsqlDbType = NpgsqlDbType.Boolean; break;
			case -6:
			case 5: parameter.NpgsqlDbType = NpgsqlDbType.Smallint; break;
			case 4: parameter.NpgsqlDbType = NpgsqlDbType.Integer; break;
			case -5: parameter.NpgsqlDbType = NpgsqlDbType.Bigint; break;
			case 7: parameter.NpgsqlDbType = NpgsqlDbType.Real; break;
			case 6:
			case 8: parameter.NpgsqlDbType = NpgsqlDbType.Double; break;
			case 2:
			case 3: parameter.NpgsqlDbType = NpgsqlDbType.Numeric; break;
			case 91: parameter.NpgsqlDbType = NpgsqlDbType.Date; break;
			case 92: parameter.NpgsqlDbType = NpgsqlDbType.Time; break;
			case 93: parameter.NpgsqlDbType = NpgsqlDbType.Timestamp; break;
			case -2:
			case -3:
			case -4:
			case 2004: parameter.NpgsqlDbType = NpgsqlDbType.Bytea; break;
			default: parameter.NpgsqlDbType = NpgsqlDbType.Unknown; break;
			}
			if (value is DateTime && parameter.NpgsqlDbType == NpgsqlDbType.Timestamp)
			{
				parameter.Value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Unspecified);
			}
			if (value is byte[] && parameter.NpgsqlDbType == NpgsqlDbType.Unknown)
			{
				parameter.NpgsqlDbType = NpgsqlDbType.Bytea;
			}
			return parameter;
		}

		/// <summary>Reads one value of an SSP wire type (parameter data).</summary>
		public static object Read(WireReader reader, SspDataType type, int sqlType)
		{
			switch (type)
			{
			case SspDataType.kSSP_TYPE_INT8:
				int b = reader.ReadByte();
				return sqlType == -7 ? (object)(b == 1) : (short)b;
			case SspDataType.kSSP_TYPE_INT16: return reader.ReadShort();
			case SspDataType.kSSP_TYPE_INT32: return reader.ReadInt();
			case SspDataType.kSSP_TYPE_CHAR: return reader.ReadString();
			case SspDataType.kSSP_TYPE_BINARY: return reader.ReadBytes();
			case SspDataType.kSSP_TYPE_REAL: return reader.ReadReal();
			case SspDataType.kSSP_TYPE_FLOAT: return reader.ReadDouble();
			case SspDataType.kSSP_TYPE_TIME: return reader.ReadTime();
			case SspDataType.kSSP_TYPE_DATE: return reader.ReadDate();
			case SspDataType.kSSP_TYPE_TIMESTAMP: return reader.ReadTimestamp();
			case SspDataType.kSSP_TYPE_BCD:
				decimal value = Bcd(reader.ReadBcd());
				return sqlType == -5 ? (object)(long)value : value;
			default: throw new NotSupportedException("wire type " + type);
			}
		}

		/// <summary>BcdNumber layout: ndigits, scale, packed digits with the sign in the last nibble (0xD negative).</summary>
		private static decimal Bcd(byte[] bcd)
		{
			int digits = bcd[0];
			int scale = (sbyte)bcd[1];
			StringBuilder text = new StringBuilder();
			for (int n = (digits % 2 == 0) ? 1 : 0, k = 0; k < digits; n++, k++)
			{
				int nibble = n % 2 == 0 ? bcd[2 + n / 2] >> 4 : bcd[2 + n / 2] & 0xF;
				text.Append((char)('0' + nibble));
			}
			decimal value = decimal.Parse(text.Length == 0 ? "0" : text.ToString(), CultureInfo.InvariantCulture);
			for (; scale > 0; scale--) value /= 10;
			for (; scale < 0; scale++) value *= 10;
			return (bcd[2 + digits / 2] & 0xF) == 0xD ? -value : value;
		}

		/// <summary>Writes a PostgreSQL value as the given SSP wire type (row data, output parameters).</summary>
		public static void Write(WireWriter writer, SspDataType type, object value)
		{
			IFormatProvider inv = CultureInfo.InvariantCulture;
			switch (type)
			{
			case SspDataType.kSSP_TYPE_INT8: writer.WriteByte(value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt32(value, inv)); break;
			case SspDataType.kSSP_TYPE_INT16: writer.WriteShort(Convert.ToInt32(value, inv)); break;
			case SspDataType.kSSP_TYPE_INT32: writer.WriteInt(Convert.ToInt32(value, inv)); break;
			case SspDataType.kSSP_TYPE_CHAR: writer.WriteString(Text(value)); break;
			case SspDataType.kSSP_TYPE_BINARY: writer.WriteBytes(value as byte[] ?? writer.GetEncoding().realEncoding.GetBytes(Text(value))); break;
			case SspDataType.kSSP_TYPE_REAL: writer.WriteFloat(Convert.ToSingle(value, inv)); break;
			case SspDataType.kSSP_TYPE_FLOAT: writer.WriteDouble(Convert.ToDouble(value, inv)); break;
			case SspDataType.kSSP_TYPE_TIME: writer.WriteTimeSpan(value is TimeSpan ? (TimeSpan)value : value is TimeOnly ? ((TimeOnly)value).ToTimeSpan() : value is DateTime ? ((DateTime)value).TimeOfDay : TimeSpan.Parse(Text(value), inv)); break;
			case SspDataType.kSSP_TYPE_DATE: writer.WriteDate(DateValue(value)); break;
			case SspDataType.kSSP_TYPE_TIMESTAMP: writer.WriteTimestamp(DateValue(value)); break;
			case SspDataType.kSSP_TYPE_BCD: writer.WriteDecimal(value is string ? value : Convert.ToDecimal(value, inv)); break;
			default: throw new NotSupportedException("wire type " + type);
			}
		}

		private static DateTime DateValue(object value)
		{
			if (value is DateTime) return (DateTime)value;
			if (value is DateTimeOffset) return ((DateTimeOffset)value).DateTime;
			if (value is DateOnly) return ((DateOnly)value).ToDateTime(TimeOnly.MinValue);
			return DateTime.Parse(Text(value), CultureInfo.InvariantCulture);
		}

		public static string Text(object value)
		{
			if (value is bool) return (bool)value ? "1" : "0";
			if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Client-facing diagnostic text: "[SQLSTATE]message".</summary>
		public static string Message(Exception e)
		{
			PostgresException pg = e as PostgresException ?? e.InnerException as PostgresException;
			if (pg != null)
			{
				return "[" + pg.SqlState + "]" + pg.MessageText + (string.IsNullOrEmpty(pg.Detail) ? "" : " (" + pg.Detail + ")");
			}
			if (e is OperationCanceledException || e.InnerException is OperationCanceledException)
			{
				return "[HY008]Operation canceled";
			}
			NpgsqlException npgsql = e as NpgsqlException;
			if (npgsql != null && npgsql.InnerException is TimeoutException)
			{
				return "[HYT00]" + npgsql.InnerException.Message;
			}
			return "[HY000]" + e.Message;
		}
	}
}
