/* $Revision$ */

using System;
using System.Diagnostics;
using System.IO;
using System.Data.Common;
using System.Data;
using System.Text;
using System.Threading;

namespace ConnectionPooling
{
  // This module defines the class TraceLog which permits tracing the
  // entry and exits of methods.

  /// <summary>
  /// Defines methods which permit tracing the entry and exits of methods.
  /// </summary>
  /// <remarks>
  ///
  /// Since trace files can become large, they should only be enabled while
  /// reproducing a problem.
  ///
  /// Tracing is controlled by the environment variables shown below.
  /// Trace must be enabled by setting the BriveNia_Enable_Trace environment
  /// variable to a non-zero value.
  /// By default, a new trace file is created.  However, if BriveNia_Recreate_Trace
  /// is set to 0, appending is enabled for the existing trace file.
  /// By default, the trace file is "BriveNiaTrace.txt" in the application's exes
  /// directory.  The trace file name can be changed by setting the environment
  /// variable BriveNia_Trace_File to the desired file name.
  ///
  /// Reentrant traces are prevented on a per thread basis.
  /// However, this behavior can be changed using the Trace_Reentrant variable.
  /// Normally trace messages issued while a trace message is already in progress
  /// are not output as part of the trace.  However by setting BriveNia_Trace_Reentrant
  /// to a non-zero value, this suppression of trace messages can be disabled.
  /// This is mainly useful for debugging the trace code itself and should not
  /// otherwise be enabled (as the trace will be corrupted in trying to show reentrant
  /// trace messages with the correct trace logic).
  ///</remarks>
  internal class TraceLog
  {
    /// <summary>
    /// Marker string kept as a constant; no member of this class reads it.
    /// </summary>
    internal const string footprint = "$Revision$";

    // Methods for tracing.
    //   enableTrace            Determines whether to trace.  -1 = Unknown, 0 = Disable, 1 = Enable, 2 = Create new trace file
    //   m_writer               A stream to write the trace to
    //   m_correlation          Correlation # for trace messages
    //   m_traceFile            File name for trace messages.
    //                          If null, use m_defaultTraceFile or use env var BriveNia_Trace_File if set.
    //   m_recreateTrace        Recreate traces (-1=Not Initialized, 0=Append, 1=OverWrite)
    //   m_defaultTraceFile     Default trace file name to use if TraceFile is not set.
    //   s_traceReentrant       A flag for disabling reentrant tracing

    internal static int EnableTrace = -1;
    /// <summary>
    /// A relative name, so File.Open resolves it against the process's current directory. It is
    /// used only when neither TraceFile nor ENV_TRACE_FILE supplies a name, and DefaultTraceFile
    /// can replace it before InitializeTrace runs.
    /// </summary>
    protected static string m_defaultTraceFile = "BriveNiaTrace.txt";
    /// <summary>
    /// Used only by InitializeTraceLevelFromEnvironment when ENV_XA_TRACE_FILE is unset. Because it
    /// is an absolute path, its directory must already exist; otherwise File.Open throws and that
    /// method turns tracing off.
    /// </summary>
    protected static string m_defaultXATraceFile = @"c:\temp\BriveNiaXATrace.txt";
    /// <summary>
    /// Stays null until InitializeTrace, a connection setting or the TraceFile setter fills it.
    /// While it is null, the TraceFile getter reports the default name.
    /// </summary>
    protected static string m_traceFile = null;
    /// <summary>
    /// -1 means not yet read. InitializeTrace turns it into 0 or the parsed ENV_RECREATE_TRACE
    /// value, and only the value 1 selects FileMode.Create, so any other number appends.
    /// </summary>
    protected static int m_recreateTrace = -1;
    /// <summary>
    /// Created by OpenTraceFile and shared by all threads. The trace methods write to it under
    /// TraceLock and dereference it with no null check, so EnableTrace must be 0 whenever no writer
    /// has been opened.
    /// </summary>
    protected static TextWriter m_writer = null;
    /// <summary>
    /// Incremented with Interlocked, so concurrent entry traces get distinct numbers without
    /// holding TraceLock. The first number handed out is 1, which leaves the returned 0 meaning
    /// that tracing is off.
    /// </summary>
    protected static int m_correlation = 0;
    /// <summary>
    /// Supplies the numbers in generated thread names: the first unnamed thread traced becomes T1,
    /// the next T2, and so on.
    /// </summary>
    protected static int m_threadNumber = 0;
    /// <summary>
    /// Set from ENV_TRACE_REENTRANT in InitializeTraceLevel. When it is true, SuppressTrace and
    /// ResumeTrace leave the thread slot alone.
    /// </summary>
    protected static bool s_traceReentrant = false;

    // Provide a single object for locking when writing to the trace.
    internal static object TraceLock = new object();

    // Don't output traces on re-entry, unless overridden via an environment variable.

    internal const string TraceSuppressionSlotName="BriveNiaSuppressTrace";

    // Environment variables to help configure trace output

    protected const string ENV_ENABLE_TRACE = "BriveNia_Enable_Trace";
    /// <summary>
    /// Read only by InitializeTrace, and only while m_traceFile is still null, so a name from
    /// connection settings or from the TraceFile setter takes precedence.
    /// </summary>
    protected const string ENV_TRACE_FILE = "BriveNia_Trace_File";
    /// <summary>
    /// Parsed with Int32.Parse. A trace level of 2 forces overwriting before this variable is
    /// consulted.
    /// </summary>
    protected const string ENV_RECREATE_TRACE = "BriveNia_Recreate_Trace";
    /// <summary>
    /// Consulted only by InitializeTraceLevelFromEnvironment.
    /// </summary>
    protected const string ENV_XA_TRACE_FILE = "BriveNia_XA_Trace_File";
    /// <summary>
    /// Any non-zero integer turns off reentrancy suppression. Non-numeric text makes Int32.Parse
    /// throw, and the caller's catch then disables tracing entirely.
    /// </summary>
    protected const string ENV_TRACE_REENTRANT = "BriveNia_Trace_Reentrant";

    // Initialize trace logic, setting the enableTrace according to the
    // environment variable BriveNia_Enable_Trace if not already set.
    // If tracing is enabled, enough initialization is performed that the
    // trace file is created now.

        internal static TextWriter Writer {
            get {
                // Returns null until a trace file has been opened. Code that writes through this
                // property does not get TraceLock unless it takes the lock itself.
                return m_writer;
            }
        }

        /// <summary>
        /// Double-checked initialization: the unlocked test gives a fast return once the level is
        /// known (&gt;= 0), and the test repeated inside the lock stops two racing threads from
        /// both opening the file. A positive level from the settings enables tracing with the
        /// settings' file name; otherwise the environment decides. Any exception, whether from
        /// parsing or from opening the file, leaves tracing disabled instead of propagating.
        /// </summary>
        internal static int InitializeTraceLevel(ConnectionStringBuilderBase settings) {
            if (EnableTrace >= 0) {
                return EnableTrace;
            }
            lock (TraceLock) {
                if (EnableTrace < 0) {
                    try {
                        // Null settings count as 0 and fall through to the environment branch, so
                        // settings is dereferenced again only when it is non-null.
                        EnableTrace = settings != null ? settings.GetEnableTrace() : 0;
                        if (EnableTrace > 0) {
                            // If this returns null, InitializeTrace substitutes ENV_TRACE_FILE or
                            // the default name.
                            m_traceFile = settings.GetTraceFile();
                        } else {
                            // Reached when the settings are null or report 0 or less. For example,
                            // with the settings reporting 0 and this variable set to "2", tracing
                            // is enabled and InitializeTrace creates a fresh file.
                            string value = Environment.GetEnvironmentVariable(ENV_ENABLE_TRACE);
                            if (value == null) {
                                EnableTrace = 0;
                            } else {
                                // Non-numeric text throws FormatException, and the catch below
                                // turns that into level 0.
                                EnableTrace = Int32.Parse(value);
                                // Negative values collapse to 0, so later "== 0" checks treat them
                                // as off.
                                if (EnableTrace <= 0) {
                                    EnableTrace = 0;
                                }
                                // The reentrancy switch is read only on this environment path.
                                // When the settings enable tracing, the switch keeps its current
                                // value.
                                value = Environment.GetEnvironmentVariable(ENV_TRACE_REENTRANT);
                                if( value != null && Int32.Parse(value) != 0 ) {
                                    s_traceReentrant = true;
                                }
                            }
                        }
                        if (EnableTrace > 0) {
                            // Opens the file during initialization, so m_writer exists before
                            // trace calls start writing.
                            InitializeTrace();
                        }
                    } catch (Exception) {
                        // Also covers failures after EnableTrace was already set positive, such as
                        // File.Open throwing. Tracing ends up at 0, so the trace methods return
                        // early.
                        EnableTrace = 0;
                    }
                }
            }
            return EnableTrace;
        }

        /// <summary>
        /// Variant that ignores connection settings and the reentrancy and recreate variables. It
        /// uses the same double-checked locking and enables tracing from ENV_ENABLE_TRACE alone.
        /// Whichever initializer runs first fixes EnableTrace for the process, because both return
        /// at once when it is non-negative.
        /// </summary>
        internal static int InitializeTraceLevelFromEnvironment() {
            if (EnableTrace >= 0) {
                return EnableTrace;
            }
            lock (TraceLock) {
                if (EnableTrace < 0) {
                    try {
                        string value = Environment.GetEnvironmentVariable(ENV_ENABLE_TRACE);
                        if (value == null) {
                            EnableTrace = 0;
                        } else {
                            EnableTrace = Int32.Parse(value);
                            if (EnableTrace <= 0) {
                                EnableTrace = 0;
                            }
                        }
                        if (EnableTrace > 0) {
                            string fileName = Environment.GetEnvironmentVariable(ENV_XA_TRACE_FILE);
                            if (fileName == null) {
                                fileName = m_defaultXATraceFile;
                            }
                            // Always opens in append mode, so even a level of 2 does not recreate
                            // the file on this path.
                            OpenTraceFile(fileName,false);
                        }
                    } catch (Exception) {
                        // Covers both a malformed number and a file that cannot be opened.
                        EnableTrace = 0;
                    }
                }
            }
            return EnableTrace;
        }


  // Prevent trace message reentrancy for this thread using our data slot.

  internal static void SuppressTrace()
  {
    // Stores true in a named thread-local slot. TraceEnter, TraceExit, TraceSet, TraceGet and the
    // other guarded methods then skip output on this thread until ResumeTrace is called.
    // TraceCallEnter, TraceCallExit, WriteLine and TraceException do not check the flag.
    if( ! s_traceReentrant )
      Thread.SetData(Thread.GetNamedDataSlot(TraceSuppressionSlotName), true);
  }

  // Allow trace message reentrancy for this thread using our data slot.

  internal static void ResumeTrace()
  {
    // Calls do not nest: a single ResumeTrace ends suppression however many SuppressTrace calls
    // came before it.
    if( ! s_traceReentrant )
      Thread.SetData(Thread.GetNamedDataSlot(TraceSuppressionSlotName), false);
  }

  // See if this thread suppresses trace message reentrancy using our data slot.

    internal static bool IsTraceSuppressed {
            get {
                // GetNamedDataSlot returns the same slot for the same name, so this reads the
                // value that SuppressTrace or ResumeTrace stored for the current thread.
                LocalDataStoreSlot slot = Thread.GetNamedDataSlot(TraceSuppressionSlotName);
                if ( slot != null) {
                    object data = Thread.GetData(slot);
                    // A thread that never called either method has no value here and counts as not
                    // suppressed.
                    if ( data != null && data is bool ) {
                        return (bool) data;
                    }
                }
                return false;
            }
        }

        // Trace entry to a method, generating a correlation value and returning it.
        internal static int TraceEnter(string method, object instance, params object[] args) {
            // Tests for exactly 0, whereas WriteLine and WriteRaw test for <= 0.
            if (EnableTrace == 0) {
                return 0;
            }
            // The number is taken before the suppression check, so a suppressed call still uses
            // one up. The caller passes it to TraceExit, which prints it, letting ENTER and EXIT
            // lines be paired; for example, both lines begin with 00000042.
            int correlation = Interlocked.Increment(ref m_correlation);
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    // The format pads to eight digits and adds a trailing space: 42 becomes
                    // "00000042 ".
                    m_writer.Write(correlation.ToString("00000000 "));
                    // Local time as hours, minutes, seconds and milliseconds.
                    m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
                    // Get the thread name and write it followed by T (thread) and 5 digit number of the thread trace data object.
                    string threadName = Thread.CurrentThread.Name;
                    if (threadName == null) {
                        // Names an unnamed thread permanently, so later TraceExit, TraceSet and
                        // TraceGet lines, which print Thread.CurrentThread.Name directly, show the
                        // same T-number.
                        Thread.CurrentThread.Name = threadName = "T" + Interlocked.Increment(ref m_threadNumber).ToString();
                    } else if (threadName == string.Empty) {
                        // An empty name is printed as "T-" but the thread's name is not changed.
                        threadName = "T-";
                    }
                    m_writer.Write(threadName + " ");
                    // Identifies the object by hash code, padded to at least five digits.
                    // Different objects can share a hash code, and instance must not be null.
                    m_writer.Write("I" + instance.GetHashCode().ToString("00000 "));
                    m_writer.Write(method + " ");
                    m_writer.WriteLine("ENTER");
                    // Because args is a params array, a call with no extra arguments gives an
                    // empty array and writes no Arg lines. Numbering starts at 1.
                    for (int i = 0; i < args.Length; i++) {
                        m_writer.WriteLine("    Arg #{0}: {1}", i + 1, FormatValue(args[i]));
                    }
                    // The blank line separates records. Flushing after each record keeps the file
                    // up to date if the process stops.
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
            return correlation;
        }

        // Trace exit from a method, including the correlation # returned by the trace entry call.
        internal static int TraceExit(string method, object instance, object result, int correlation, params object[] args) {
            // Takes no new correlation number; it prints the one that TraceEnter returned.
            if (EnableTrace == 0) {
                return 0;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    m_writer.Write(correlation.ToString("00000000 "));
                    m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
                    // Printed without TraceEnter's null and empty-name handling, so a thread first
                    // seen here shows an empty name.
                    m_writer.Write(Thread.CurrentThread.Name + " ");
                    m_writer.Write("I" + instance.GetHashCode().ToString("00000 "));
                    m_writer.Write(method + " ");
                    m_writer.WriteLine("EXIT");
                    // Unlike TraceEnter, this tolerates a null args array.
                    if (args != null) {
                        for (int i = 0; i < args.Length; i++) {
                            m_writer.WriteLine("    Out #{0}: {1}", i + 1, FormatValue(args[i]));
                        }
                    }
                    // A null result writes no Return line, so a void method and a method returning
                    // null look the same.
                    if (result != null) {
                        m_writer.WriteLine("    Return: " + FormatValue(result));
                    }
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
            return 0;
        }

        // Trace setting an object property.
        internal static void TraceSet(string property, object instance, object value) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    // Property records carry eight zeros in place of a correlation number, because
                    // they have no matching exit record.
                    m_writer.Write("00000000 ");
                    m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
                    m_writer.Write(Thread.CurrentThread.Name + " ");
                    m_writer.Write("I" + instance.GetHashCode().ToString("00000 "));
                    m_writer.Write(property + " ");
                    m_writer.WriteLine("SET");
                    m_writer.WriteLine("    Set: " + FormatValue(value));
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        // Trace reading an object property.
        internal static void TraceGet(string property, object instance, object value) {
            // Same layout as TraceSet, with GET labels; value is whatever the caller read.
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    m_writer.Write("00000000 ");
                    m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
                    m_writer.Write(Thread.CurrentThread.Name + " ");
                    m_writer.Write("I" + instance.GetHashCode().ToString("00000 "));
                    m_writer.Write(property + " ");
                    m_writer.WriteLine("GET");
                    m_writer.WriteLine("    Get: " + FormatValue(value));
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the connection string with the password and user values replaced by "*****", then
        /// the timeout. It writes no header, so these lines appear under whatever record comes
        /// before them.
        /// </summary>
        internal static void TraceConnection(DbConnection connection) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    string connectionString = connection.ConnectionString;
                    // The search runs on a lower-cased copy, so it ignores case, and the index it
                    // finds is then applied to the original string. Only the first occurrence is
                    // masked.
                    int passwordIndex = connectionString.ToLower().IndexOf("password");
                    int userIndex;
                    int userKeyLength;
                    if (passwordIndex >= 0) {
                        // Keeps everything up to and including the 8-letter key, then adds
                        // "=*****". For "Host=h;Password=abc;Port=1", passwordIndex is 7, the
                        // prefix is "Host=h;Password", end is 19, and the result is
                        // "Host=h;Password=*****;Port=1".
                        string masked = connectionString.Substring(0, passwordIndex + 8) + "=*****";
                        int end = connectionString.IndexOf(";", passwordIndex);
                        // If no semicolon follows, the rest of the string is the secret and is
                        // dropped entirely.
                        if (end > 0) {
                            connectionString = masked + connectionString.Substring(end);
                        } else {
                            connectionString = masked;
                        }
                    }
                    // Looks for "userid" first and for "user id" only if that is absent.
                    // userKeyLength (6 or 7) keeps the key text itself before "=*****".
                    userIndex = connectionString.ToLower().IndexOf("userid");
                    userKeyLength = 6;
                    if (userIndex == -1) {
                        userIndex = connectionString.ToLower().IndexOf("user id");
                        userKeyLength = 7;
                    }
                    if (userIndex >= 0) {
                        string maskedUser = connectionString.Substring(0, userIndex + userKeyLength) + "=*****";
                        int userEnd = connectionString.IndexOf(";", userIndex);
                        if (userEnd > 0) {
                            connectionString = maskedUser + connectionString.Substring(userEnd);
                        } else {
                            connectionString = maskedUser;
                        }
                    }
                    m_writer.WriteLine("    ConnectionString:  {0}", connectionString);
                    m_writer.WriteLine("    ConnectionTimeout: {0}", connection.ConnectionTimeout);
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the command's settings and parameters under the preceding record. TraceParameters
        /// is called while TraceLock is held because that helper does not lock.
        /// </summary>
        internal static void TraceCommand(DbCommand command) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    m_writer.WriteLine("    CommandText:      {0}", command.CommandText);
                    m_writer.WriteLine("    CommandType:      {0}", command.CommandType);
                    m_writer.WriteLine("    CommandTimeout:   {0}", command.CommandTimeout);
                    m_writer.WriteLine("    UpdatedRowSource: {0}", command.UpdatedRowSource);
                    TraceParameters(command.Parameters);
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        private static void TraceParameters(DbParameterCollection parameters) {
            for (int i = 0; i < parameters.Count; i++) {
                DbParameter parameter = parameters[i];
                string value = FormatValue(parameter.Value);
                m_writer.WriteLine("    Par #{0}: {1}, {2}, {3}, {4}, {5}, {6}", i + 1, parameter.ParameterName, parameter.Direction, parameter.DbType, parameter.Size, GetTypeName(parameter.Value), value);
            }
        }

        /// <summary>
        /// Like TraceCommand, but takes the batch text and parameters separately instead of reading
        /// them from a DbCommand.
        /// </summary>
        internal static void TraceBatchCommand(string commandText, DbParameterCollection parameters) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    m_writer.WriteLine("    BatchCommandText: {0}", commandText);
                    TraceParameters(parameters);
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        internal static void TraceRecordsAffected(DbDataReader reader) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    // A null reader still writes the blank separator line.
                    if (reader != null) {
                        m_writer.WriteLine("    RecordsAffected:      {0}", reader.RecordsAffected);
                    }
                    m_writer.WriteLine();
                    m_writer.Flush();
                }
            }
        }

        /// <summary>
        /// Writes a header line of column names, then one comma-separated line per row, each
        /// indented four spaces. A null table writes nothing; the return inside the lock releases
        /// it.
        /// </summary>
        internal static void TraceDataTable(DataTable table) {
            if (EnableTrace == 0) {
                return;
            }
            if (!IsTraceSuppressed) {
                lock (TraceLock) {
                    if (table == null) {
                        return;
                    }
                    m_writer.Write("    ");
                    bool first = true;
                    foreach (DataColumn column in table.Columns) {
                        if (!first) {
                            m_writer.Write(", ");
                        }
                        m_writer.Write(column.ColumnName);
                        first = false;
                    }
                    m_writer.WriteLine("");
                    foreach (DataRow row in table.Rows) {
                        first = true;
                        m_writer.Write("    ");
                        foreach (DataColumn column in table.Columns) {
                            if (!first) {
                                m_writer.Write(", ");
                            }
                            first = false;
                            // TextWriter.Write(object) writes the value's text, so DBNull cells
                            // appear empty here, not as FormatValue's "<NULL>".
                            m_writer.Write(row[column]);
                        }
                        m_writer.WriteLine("");
                    }
                    m_writer.WriteLine("");
                    m_writer.Flush();
                }
            }
        }

        // Return the type name of a value for tracing.
        private static string GetTypeName(object value) {
            if (value == null) {
                // Fills the type column of parameter lines; a null value has no runtime type.
                return "Unknown";
            }
            // The full type name including namespace, for example System.String.
            return value.GetType().ToString();
        }

        // Trace values for diagnosis purposes.
        private static string FormatValue(object value) {
            // Tells a C# null ("null") apart from a database null ("<NULL>"). Strings are quoted
            // so that empty and whitespace values stay visible: an empty string prints as two
            // quote marks.
            if (value == null) {
                return "null";
            }
            // DBNull has a single instance, so a reference comparison identifies it.
            if (value == System.DBNull.Value) {
                return "<NULL>";
            }
            if (value is string) {
                return "\"" + value?.ToString() + "\"";
            }
            if (value is byte[]) {
                byte[] bytes = (byte[])value;
                // The whole array is rendered as hex after a 0x prefix, so large blobs produce
                // long lines.
                return "0x" + App.Resources.ByteUtil.ToHexString(bytes, bytes.Length);
            }
            if (value is DateTime) {
                // Year-month-day followed by the time with millisecond precision.
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            // String arrays become a comma-joined list without brackets. For example, { "a", null
            // } prints as "a",<NULL>.
            if (value is string[]) {
                StringBuilder builder = new StringBuilder();
                string[] strings = value as string[];
                bool first = true;

                foreach (string item in strings) {
                    if (!first) builder.Append(",");

                    if (item == null)
                        builder.Append("<NULL>");
                    else {
                        builder.Append("\"");
                        builder.Append(item);
                        builder.Append("\"");
                    }

                    first = false;
                }

                return builder.ToString();
            }
            // Anything else, such as numbers and bools, falls back to ToString.
            return value.ToString();
        }

        // Return whether tracing is enabled.

    protected internal static bool IsTracing
    {
      // True only for positive levels, so the uninitialized value -1 reads as false.
      get { return EnableTrace > 0; }
    }

        // Enable tracing
        internal static void SetTraceLevel(int level) {
            // Turns tracing on or off at run time; zero or negative levels store 0. A positive
            // level opens a file only when no writer exists yet, so changing from 1 to 2 later
            // does not recreate an open file, and turning tracing off leaves the writer open for
            // reuse. If opening fails, the level goes back to 0 and the exception reaches the
            // caller, unlike in the initializers.
            lock (TraceLock) {
                EnableTrace = level;
                if (EnableTrace <= 0) {
                    EnableTrace = 0;
                } else if (m_writer == null) {
                    try {
                        InitializeTrace();
                    } catch (Exception) {
                        EnableTrace = 0;
                        throw;
                    }
                }
            }
        }

        // Set trace file
        internal static string TraceFile{
            get {
                // Reports the default name while no file has been chosen.
                if (m_traceFile == null) {
                    return m_defaultTraceFile;
                }
                return m_traceFile;
            }
            set {
                // Setting a name before initialization makes InitializeTrace ignore
                // ENV_TRACE_FILE. After the writer is open, a new name affects only a file opened
                // later.
                m_traceFile = value;
            }
        }

        // Set recreate trace file flag
        internal static int RecreateTrace{
            get {
                // A value set here before initialization wins over ENV_RECREATE_TRACE, which is
                // read only while the field is -1.
                return m_recreateTrace;
            }
            set {
                m_recreateTrace = value;
            }
        }

        internal static string DefaultTraceFile{
            // Changing this matters only before InitializeTrace copies it into m_traceFile.
            get {
                return m_defaultTraceFile;
            }
            set {
                m_defaultTraceFile = value;
            }
        }

        // Initialize tracing.
        private static void InitializeTrace() {
            // Both callers hold TraceLock while this resolves the file name and open mode and
            // opens the writer.
            bool recreate;
            // Name priority: a value already in m_traceFile, then ENV_TRACE_FILE, then the
            // default.
            if (m_traceFile == null) {
                m_traceFile = m_defaultTraceFile;
                string fileName = Environment.GetEnvironmentVariable(ENV_TRACE_FILE);
                if (fileName != null) {
                    m_traceFile = fileName;
                }
            }
            // Level 2 forces overwriting. Because m_recreateTrace is then no longer -1, the
            // environment variable below is not read.
            if (EnableTrace == 2) {
                m_recreateTrace = 1;
            }
            if (m_recreateTrace == -1) {
                m_recreateTrace = 0;
                string value = Environment.GetEnvironmentVariable(ENV_RECREATE_TRACE);
                if (value != null) {
                    // "0" appends and "1" overwrites; any other number also appends, since only 1
                    // is tested. Non-numeric text throws to the caller.
                    m_recreateTrace = Int32.Parse(value);
                }
            }
            recreate = m_recreateTrace == 1;
            OpenTraceFile(m_traceFile, recreate);
        }

        private static void OpenTraceFile(string fileName, bool recreate) {
            // Open and configure the trace file writer.
            FileMode mode = recreate ? FileMode.Create : FileMode.Append;
            // FileShare.ReadWrite lets others open the same file while it is being written. This
            // class does not close the writer, and the trace methods flush it explicitly.
            m_writer = new StreamWriter(File.Open(fileName, mode, FileAccess.Write, FileShare.ReadWrite));
        }

        // Output an arbitrary trace.
        internal static void WriteRaw(string text) {
            // Writes the text exactly as given, with no newline and no flush, so it can stay
            // buffered until a later call flushes.
            if (EnableTrace <= 0) {
                return;
            }
            lock (TraceFile) {
                m_writer.Write(text);
            }
        }

        /// <summary>
        /// Composite formatting: WriteLine("Rows: {0}", 3) writes "Rows: 3". This method flushes
        /// but does not consult IsTraceSuppressed.
        /// </summary>
        internal static void WriteLine(string format, params object[] args) {
            if (EnableTrace <= 0) {
                return;
            }
            lock (TraceLock) {
                m_writer.WriteLine(format, args);
                m_writer.Flush();
            }
        }

        /// <summary>
        /// Logs the inputs of a certificate validation callback: the policy errors, the server
        /// certificate's subject, and the issuer and subject of each chain element, numbered from
        /// 0. It does not flush.
        /// </summary>
        internal static void TraceServerCertificate(System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors) {
            if (EnableTrace <= 0) {
                return;
            }
            lock (TraceLock) {
                m_writer.WriteLine("ValidateServerCertificate Policy Errors: {0}", errors);
                m_writer.WriteLine("Server Certificate: {0}", certificate.Subject);
                m_writer.WriteLine("Chain:");
                int index = 0;
                System.Security.Cryptography.X509Certificates.X509ChainElementEnumerator enumerator = chain.ChainElements.GetEnumerator();
                while (enumerator.MoveNext()) {
                    System.Security.Cryptography.X509Certificates.X509ChainElement element = enumerator.Current;
                    m_writer.WriteLine("Element #{0}", index);
                    m_writer.WriteLine("\tIssuer: {0}", element.Certificate.Issuer);
                    m_writer.WriteLine("\tSubject: {0}", element.Certificate.Subject);
                    index++;
                }
                m_writer.WriteLine("");
            }
        }

        // Types of exceptions to trace
        internal enum TraceFailureKind {
            /// <summary>
            /// With Throwing, TraceException records the current call stack, because an exception
            /// that has not been thrown yet has no StackTrace of its own.
            /// </summary>
            Throwing,
            /// <summary>
            /// Used by TraceDiscard for exceptions that are caught and not propagated.
            /// </summary>
            Discarding,
            /// <summary>
            /// Used by TraceRethrow.
            /// </summary>
            ReThrowing,
            /// <summary>
            /// Labels each nested inner exception as TraceException recurses.
            /// </summary>
            InnerException
        }

        // Trace an exception.
        internal static void TraceException(Exception exception, TraceFailureKind kind) {
            // Writes the kind and type, message, source, a stack trace and any Data entries, then
            // recurses into InnerException while still holding TraceLock. Monitor locks are
            // reentrant on the same thread, so the nested lock does not deadlock. For A wrapping B
            // wrapping C, three blocks are written: the given kind, then InnerException twice.
            if (EnableTrace > 0) {
                lock (TraceLock) {
                    m_writer.WriteLine("{0}: {1}", kind, exception.GetType());
                    m_writer.WriteLine("Message: {0}", exception.Message);
                    m_writer.WriteLine("Source: {0}", exception.Source);
                    m_writer.WriteLine("Stack Trace");
                    if (kind == TraceFailureKind.Throwing) {
                        StackTrace stackTrace = new StackTrace();
                        m_writer.WriteLine(stackTrace);
                    } else {
                        m_writer.WriteLine(exception.StackTrace);
                    }
                    if (exception.Data != null) {
                        foreach (System.Collections.DictionaryEntry entry in exception.Data) {
                            m_writer.WriteLine("{0}: {1}", entry.Key, entry.Value);
                        }
                    }
                    m_writer.WriteLine();
                    if (exception.InnerException != null) {
                        TraceException(exception.InnerException, TraceFailureKind.InnerException);
                    }
                    m_writer.Flush();
                }
            }
        }

        // Trace entry to a method, generating a correlation value and returning it.

    internal static int TraceCallEnter(string method, params object[] args)
    {
      // Static-call form of TraceEnter: it uses the same correlation numbering and thread naming
      // but writes no instance hash and ignores the per-thread suppression flag.
      if (EnableTrace == 0)
      {
        return 0;
      }
      // Correlate trace entries and exits.
      int correlation = Interlocked.Increment(ref m_correlation);
      lock (TraceLock)
      {
        m_writer.Write(correlation.ToString("00000000 "));
        m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
        // Get the thread name and write it followed by T (thread) and 5 digit number of the thread trace data object.
        string threadName = Thread.CurrentThread.Name;
        if (threadName == null)
        {
          Thread.CurrentThread.Name = threadName = "T" + Interlocked.Increment(ref m_threadNumber).ToString();
        }
        else if (threadName == String.Empty)
        {
          threadName = "T-";
        }
        m_writer.Write(threadName + " ");
        m_writer.Write(method + " ");
        m_writer.WriteLine("ENTER");
        for (int i = 0; i < args.Length; i++)
        {
          m_writer.WriteLine("    Arg #{0}: {1}", i + 1, FormatValue(args[i]));
        }
        m_writer.WriteLine();
        m_writer.Flush();
      }
      return correlation;
    }

    // Trace exit from a method, including the correlation # returned by the trace entry call.

    internal static int TraceCallExit(string method, int result, int correlation, params object[] args)
    {
      // result is an int, so it is boxed and never null, and every call writes a Return line such
      // as "    Return: 0".
      if (EnableTrace == 0)
      {
        return 0;
      }
      lock (TraceLock)
      {
        m_writer.Write(correlation.ToString("00000000 "));
        m_writer.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
        m_writer.Write(Thread.CurrentThread.Name + " ");
        m_writer.Write(method + " ");
        m_writer.WriteLine("EXIT");
        for (int i = 0; i < args.Length; i++)
        {
          m_writer.WriteLine("    Out #{0}: {1}", i + 1, FormatValue(args[i]));
        }
        m_writer.WriteLine("    Return: " + FormatValue(result));
        m_writer.WriteLine();
        m_writer.Flush();
      }
      return 0;
    }

    internal static void TraceThrow(Exception exception) {
      // Unlike TraceDiscard and TraceRethrow, this lets exceptions raised while writing the trace
      // reach the caller.
      TraceException(exception, TraceFailureKind.Throwing);
        }

        internal static void TraceDiscard(Exception exception) {
            // A failure while writing the trace is swallowed, so the caller's handling of the
            // discarded exception goes on unchanged.
            try {
                TraceException(exception, TraceFailureKind.Discarding);
            } catch (System.Exception) {
            }
        }

        internal static void TraceRethrow(Exception exception) {
            try {
                // Writes the stack at the point of the rethrow, then the exception's own details
                // labelled ReThrowing. TraceException takes TraceLock again on the same thread,
                // which Monitor allows.
                if (IsTracing) {
                    lock (TraceLock) {
                        m_writer.WriteLine("Rethrowing exception.  Stack Trace for rethrow:");
                        StackTrace stackTrace = new StackTrace();
                        m_writer.WriteLine(stackTrace);
                        TraceException(exception, TraceFailureKind.ReThrowing);
                    }
                }
            } catch (Exception) {
            }
        }

        // List versions of source files used.
        internal static void PrintSourceFileRevisions() {
            // Writes to the console, not to the trace file, and runs whether or not tracing is
            // enabled. Each line pairs a file name with its revision marker.
            Console.WriteLine();
            Console.WriteLine("CommonCallEscape.cs $Revision$");
            Console.WriteLine("CommonConnectionOptions.cs $Revision$");
            Console.WriteLine("CommonConnectionOptionsParser.cs $Revision$");
            Console.WriteLine("CommonCounters.cs $Revision$");
            Console.WriteLine("CommonErrorManagement.cs $Revision$");
            Console.WriteLine("CommonEscape.cs $Revision$");
            Console.WriteLine("CommonEscapeEscape.cs $Revision$");
            Console.WriteLine("CommonEscapeParameterList.cs $Revision$");
            Console.WriteLine("CommonEscapeTranslator.cs $Revision$");
            Console.WriteLine("CommonExtensionEscape.cs $Revision$");
            Console.WriteLine("CommonFunctionEscape.cs $Revision$");
            Console.WriteLine("CommonIdentity.cs $Revision$");
            Console.WriteLine("CommonJoinEscape.cs $Revision$");
            Console.WriteLine("CommonSession.cs $Revision$");
            Console.WriteLine("CommonSessionFactory.cs $Revision$");
            Console.WriteLine("CommonSessionPool.cs $Revision$");
            Console.WriteLine("CommonTimestampEscape.cs $Revision$");
            Console.WriteLine("CommonTrace.cs $Revision$");
            Console.WriteLine("CommonTransactedSessionPool.cs $Revision$");
            Console.WriteLine("CommonUtility.cs $Revision$");
            Console.WriteLine();
            Console.WriteLine("BaseSQL.cs $Revision$");
            Console.WriteLine("BaseSQLColumnSpecification.cs $Revision$");
            Console.WriteLine("BaseSQLEscapeProcessor.cs $Revision$");
            Console.WriteLine("BaseSQLFromSpecificationGenerator.cs $Revision$");
            Console.WriteLine("BaseSQLListManipulator.cs $Revision$");
            Console.WriteLine("BaseSQLListPartManipulator.cs $Revision$");
            Console.WriteLine("BaseSQLNodeLocator.cs $Revision$");
            Console.WriteLine("BaseSQLParameterProcessor.cs $Revision$");
            Console.WriteLine("BaseSQLParenExpListManipulator.cs $Revision$");
            Console.WriteLine("BaseSQLParser.cs $Revision$");
            Console.WriteLine("BaseSQLPredicateParamProcessor.cs $Revision$");
            Console.WriteLine("BaseSQLScanner.cs $Revision$");
            Console.WriteLine("BaseSQLStringGenerator.cs $Revision$");
            Console.WriteLine("BaseSQLTableReference.cs $Revision$");
            Console.WriteLine("BaseSQLToken.cs $Revision$");
            Console.WriteLine("BaseSQLTreeNode.cs $Revision$");
            Console.WriteLine("BaseSQLTreeNodeSearch.cs $Revision$");
            Console.WriteLine("BaseSQLTreePostOrderTraverser.cs $Revision$");
            Console.WriteLine("BaseSQLTreePreOrderTraverser.cs $Revision$");
            Console.WriteLine("BaseSQLTreeTraversalVisitor.cs $Revision$");
            Console.WriteLine("BaseSQLTreeTraverser.cs $Revision$");
            Console.WriteLine("Tokens.cs $Revision$");
        }
    }

}
