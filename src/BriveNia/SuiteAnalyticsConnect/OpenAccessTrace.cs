/*
 * Static front end for the shared TraceLog: it forwards the trace level, file and recreation
 * settings, and wraps TraceLog's writer and its enter and exit calls. The static constructor sets
 * TraceLog's default file name before any member here runs. Enter returns a handle that the
 * matching Exit takes, so the two are called in pairs around the traced work, as the exception
 * helpers do.
 */
using ConnectionPooling;

namespace BriveNia.SuiteAnalyticsConnect;

/// <summary>
/// OpenAccessTrace class is used to manage OpenAccessTrace. 
/// </summary>
public sealed class OpenAccessTrace
{
    internal const string footprint = "$Revision$";
    
    private static bool firstTime = true;
    
    internal const string defaultTraceFile = "OpenAccessTrace.txt";
    

    /// <summary>
    /// Gets or sets a value indicating whether trace is enabled.
    /// </summary>
    public static int EnableTrace
    {
    	get
    	{
    		return TraceLog.EnableTrace;
    	}
    	    	
    	set
    	{
    		TraceLog.SetTraceLevel(value);
    	}
    }

    /// <summary>
    /// Gets or sets the location of the trace file. 
    /// </summary>
    public static string TraceFile
    {
    	get
    	{
    		return TraceLog.TraceFile;
    	}
    	
    	set
    	{
    		TraceLog.TraceFile = value;
    	}
    }
    /// <summary>
    /// Gets or sets the recreation rate for the trace file.
    /// </summary>
    public static int RecreateTrace
    {
        get
        {
            return TraceLog.RecreateTrace;
        }
        set
        {
            TraceLog.RecreateTrace = value;
        }
    }
    /// <summary>
    /// Write, WriteLine and Assert return at once when tracing is off, so nothing reaches the
    /// writer, though callers still evaluate their arguments.
    /// </summary>
    internal static void Write(string text)
    {
    	if (!TraceLog.IsTracing)
        {
            return;
        }
        TraceLog.Writer.Write(text);
    }

    internal static void WriteLine(string format, params object[] args)
    {
    	if (!TraceLog.IsTracing)
        {
            return;
        }
        TraceLog.Writer.WriteLine(format, args);    	
    }

    static OpenAccessTrace()
    {
        TraceLog.DefaultTraceFile = defaultTraceFile;
    }

    internal static int Enter(string method, object instance, params object[] args)
    {
        return TraceLog.TraceEnter(method, instance, args);
    }
    
    internal static int Exit(string method, object instance, object result, int handle, params object[] args)
    {
        return TraceLog.TraceExit(method, instance, result, handle, args);
    }

    internal static void Get(string property, object instance, object value)
    {
        TraceLog.TraceGet(property, instance, value);
    }

    /// <summary>
    /// A false condition is recorded through TraceEnter under the name "Assert failed" with the
    /// message as its argument, and no matching exit is written.
    /// </summary>
    internal static void Assert(bool condition, object instance, string message)
    {
    	if (!TraceLog.IsTracing)
        {
            return;
        }
        if (!condition)
        {
            TraceLog.TraceEnter("Assert failed", instance, message);
        }
    }
    /// <summary>
    /// Brackets the message between an enter record and an exit record for the exception object.
    /// </summary>
    internal static void TraceOpenAccessException(System.Exception exception)
    {
        int handle = OpenAccessTrace.Enter("OpenAccessException::OpenAccessException", exception);

        OpenAccessTrace.WriteLine("    Message: {0}", exception.Message);

        OpenAccessTrace.Exit("OpenAccessException::OpenAccessException ", exception, null, handle);
    }

    /// <summary>
    /// Works like the method above but also writes the stack trace, which is null for an exception
    /// that was never thrown.
    /// </summary>
    internal static void TraceException(System.Exception exception)
    {
        int handle = OpenAccessTrace.Enter("Exception::Exception", exception);

        OpenAccessTrace.WriteLine("    Message: {0}", exception.Message);

        OpenAccessTrace.WriteLine("    StackTrace: {0}", exception.StackTrace);

        OpenAccessTrace.Exit("Exception::Exception ", exception, null, handle);
    }

    /// <summary>
    /// Runs its body on the first call only; the flag is cleared even when tracing is off, so the
    /// version lines are then not written on later calls.
    /// </summary>
    internal static void TraceAssemblyInfo()
    {
    	if (firstTime)
    	{
    		string fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

    		OpenAccessTrace.WriteLine("File version of Assembly is {0}", fileVersion);

    		OpenAccessTrace.WriteLine("Target Framework of Assembly is: {0}", System.Reflection.Assembly.GetExecutingAssembly().GetType().Assembly.ImageRuntimeVersion);

    		firstTime = false;
    	}
    }
}
