/*
 * Builds and records the exceptions raised by the data-provider layer, and holds a few small
 * checks they rely on. The Create methods construct an exception, pass it to TraceLog.TraceThrow
 * and return it without throwing, so call sites read "throw ExceptionFactory.CreateX()". Methods
 * with a message take a resource string from CommonStrings and go through a small set of protected
 * builders (…Message, …Format, …WithInner). Those builders do the string.Format call and the
 * tracing. A static constructor caches platform flags and the four exception types that IsNonFatal
 * tests against.
 */
namespace ConnectionPooling
{
	using System;
	using System.Data.Common;
	using System.Data;
	using System.Security;
	using System.Security.Cryptography;
	using Microsoft.Win32;
	using System.Collections;
	using System.Globalization;
	using System.Threading;
	using BriveNia.Common;

	/// <summary>
	/// Every member is static. The public constructor and protected builders let subclasses reuse
	/// the formatting-and-tracing helpers.
	/// </summary>
	internal class ExceptionFactory
	{
		/// <summary>
		/// Runs once, before the first use of the class. IsWindowsNT must be set before
		/// IsPlatformNT5, which reads it: on Win32NT with version 10.0 both are true, and on any
		/// other platform IsPlatformNT5 is false whatever the major version.
		/// </summary>
		static ExceptionFactory()
		{
			IsWindowsNT = (PlatformID.Win32NT == System.Environment.OSVersion.Platform);
			IsPlatformNT5 = (IsWindowsNT && 5 <= System.Environment.OSVersion.Version.Major);
			// The Type objects are cached so that IsNonFatal can compare by reference without
			// calling typeof on each call.
			StackOverflowType = typeof(StackOverflowException);
			OutOfMemoryType = typeof(OutOfMemoryException);
			ThreadAbortType = typeof(ThreadAbortException);
			NullReferenceType = typeof(NullReferenceException);
		}

		public ExceptionFactory()
		{
		}

		/// <summary>
		/// Maps a Type to a new parameterless exception of that type by exact equality. A derived
		/// type, an unlisted type or null therefore all fall through to InvalidOperationException,
		/// which also makes the order of the checks irrelevant.
		/// </summary>
		[Obsolete("Use generic methods instead like InvalidOperation or Argument or ...")]
		internal static Exception CreateExceptionByType(Type exceptionType)
		{
			Exception w = null;
			if (exceptionType == typeof(IndexOutOfRangeException))
			{
				w = new IndexOutOfRangeException();
			}
			else if (exceptionType == typeof(ArgumentOutOfRangeException))
			{
				w = new ArgumentOutOfRangeException();
			}
			else if (exceptionType == typeof(InvalidOperationException))
			{
				w = new InvalidOperationException();
			}
			else if (exceptionType == typeof(InvalidCastException))
			{
				w = new InvalidCastException();
			}
			else if (exceptionType == typeof(ArgumentNullException))
			{
				w = new ArgumentNullException();
			}
			else if (exceptionType == typeof(ArgumentException))
			{
				w = new ArgumentException();
			}
			else if (exceptionType == typeof(NotSupportedException))
			{
				w = new NotSupportedException();
			}
			else if (exceptionType == typeof(NullReferenceException))
			{
				w = new NullReferenceException();
			}
			else if (exceptionType == typeof(OverflowException))
			{
				w = new OverflowException();
			}
			else
			{
				// Fallback for every type not listed above, including null.
				w = new InvalidOperationException();
			}
			TraceLog.TraceThrow(w);
			return w;
		}

		/// <summary>
		/// Returns the ambient System.Transactions transaction for the current context, or null
		/// when there is none.
		/// </summary>
		internal static System.Transactions.Transaction GetCurrentTransaction()
		{
			return System.Transactions.Transaction.Current;
		}

		internal static bool IsNullOrEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// DBNull.Value is a single shared instance, so the object == reference comparison is
		/// enough to recognise it.
		/// </summary>
		internal static bool IsNullOrDBNull(object value)
		{
			return ((null == value) || (DBNull.Value == value));
		}

		/// <summary>
		/// Answers only equal or not equal, never an ordering. Equal strings by ordinal comparison
		/// give 0 and anything else gives 1, so ("a", "b") and ("b", "a") both return 1. Two nulls
		/// give 0, while null against "" gives 1.
		/// </summary>
		internal static int CompareExact(string first, string second)
		{
			if (first == second)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// Culture-invariant comparison that ignores case, kana type and character width, returning
		/// a signed ordering. "ABC" against "abc" returns 0.
		/// </summary>
		internal static int CompareIgnoreCase(string first, string second)
		{
			return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.Compare(first, second, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth);
		}

		/// <summary>
		/// The only helper here that throws itself instead of returning the exception;
		/// parameterName becomes ParamName of the ArgumentNullException.
		/// </summary>
		internal static void ThrowIfNull(object value, string parameterName)
		{
			if (null == value)
			{
				throw CreateArgumentNullNamed(parameterName);
			}
		}

		/// <summary>
		/// Treats an exception as fatal only when its exact runtime type is one of the four cached
		/// types; any other type, even one derived from them, counts as non-fatal. The argument
		/// must not be null, since GetType is called on it.
		/// </summary>
		internal static bool IsNonFatal(Exception exception)
		{
			Type type = exception.GetType();
			return ((((type != StackOverflowType) && (type != OutOfMemoryType)) && (type != ThreadAbortType)) && (type != NullReferenceType));
		}

		/// <summary>
		/// Reads the SQLSTATE stored under the "BriveNia.SQLState" key in the exception's Data. If
		/// the key is missing or the value is not a string, it returns "00000", so callers always
		/// get a five-character code and never null.
		/// </summary>
		internal static string GetSqlStateCode(DbException exception)
		{
			string str = null;
			// A missing key or a non-string value leaves str null; only then is the default
			// applied below.
			if (exception.Data != null)
			{
				str = (exception.Data["BriveNia.SQLState"] as string);
			}
			if (str == null)
			{
				str = "00000";
			}
			return str;
		}

		/// <summary>
		/// The parameterless factories all follow the same pattern: construct, trace, return.
		/// </summary>
		internal static NotSupportedException CreateNotSupported()
		{
			NotSupportedException e = new NotSupportedException();
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static NotSupportedException CreateNotSupportedMessage(string message)
		{
			NotSupportedException e = new NotSupportedException(message);
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// string.Format runs when the exception is created, so a format string with more
		/// placeholders than args throws FormatException here instead of returning the intended
		/// exception.
		/// </summary>
		protected static NotSupportedException CreateNotSupportedFormat(string format, params object[] args)
		{
			NotSupportedException e = new NotSupportedException(string.Format(format, args));
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static ArgumentException CreateArgument()
		{
			ArgumentException e = new ArgumentException();
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static ArgumentException CreateArgumentMessage(string message)
		{
			ArgumentException e = new ArgumentException(message);
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static ArgumentException CreateArgumentFormat(string format, params object[] args)
		{
			ArgumentException e = new ArgumentException(string.Format(format, args));
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// Formats the message with exactly one argument and keeps inner as InnerException, so the
		/// original failure survives inside the new exception.
		/// </summary>
		protected static ArgumentException CreateArgumentWithInner(string format, object arg, Exception inner)
		{
			ArgumentException e = new ArgumentException(string.Format(format, arg), inner);
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static NullReferenceException CreateNullReference()
		{
			NullReferenceException e = new NullReferenceException();
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static OverflowException CreateOverflow()
		{
			OverflowException e = new OverflowException();
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static ArgumentNullException CreateArgumentNull()
		{
			ArgumentNullException e = new ArgumentNullException();
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// The single string argument of ArgumentNullException is the parameter name, not the
		/// message.
		/// </summary>
		internal static ArgumentNullException CreateArgumentNullNamed(string parameterName)
		{
			ArgumentNullException e = new ArgumentNullException(parameterName);
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static ArgumentNullException CreateArgumentNullNamedMessage(string parameterName, string message)
		{
			ArgumentNullException e = new ArgumentNullException(parameterName, message);
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// ArgumentNullException takes the parameter name first and the message second, the reverse
		/// of ArgumentException's (message, paramName) order.
		/// </summary>
		protected static ArgumentNullException CreateArgumentNullFormat(string parameterName, string format, params object[] args)
		{
			string str = string.Format(format, args);
			ArgumentNullException e = new ArgumentNullException(parameterName, str);
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static InvalidCastException CreateInvalidCast()
		{
			InvalidCastException e = new InvalidCastException();
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static InvalidCastException CreateInvalidCastFormat(string format, params object[] args)
		{
			InvalidCastException e = new InvalidCastException(string.Format(format, args));
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static InvalidOperationException CreateInvalidOperation()
		{
			InvalidOperationException e = new InvalidOperationException();
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static InvalidOperationException CreateInvalidOperationMessage(string message)
		{
			InvalidOperationException e = new InvalidOperationException(message);
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static InvalidOperationException CreateInvalidOperationFormat(string format, params object[] args)
		{
			InvalidOperationException e = new InvalidOperationException(string.Format(format, args));
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static InvalidOperationException CreateInvalidOperationWithInner(string format, object arg, Exception inner)
		{
			InvalidOperationException e = new InvalidOperationException(string.Format(format, arg), inner);
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// Two format arguments plus the inner exception; CreateQueryFailed and
		/// CreateInvalidOperationPair build on it.
		/// </summary>
		protected static InvalidOperationException CreateInvalidOperationWithTwoArgsInner(string format, object arg0, object arg1, Exception inner)
		{
			InvalidOperationException e = new InvalidOperationException(string.Format(format, arg0, arg1), inner);
			TraceLog.TraceThrow(e);
			return e;
		}

		internal static IndexOutOfRangeException CreateIndexOutOfRange()
		{
			IndexOutOfRangeException e = new IndexOutOfRangeException();
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// The string given here becomes the exception's message.
		/// </summary>
		protected static IndexOutOfRangeException CreateIndexOutOfRangeNamed(string message)
		{
			IndexOutOfRangeException e = new IndexOutOfRangeException(message);
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static IndexOutOfRangeException CreateIndexOutOfRangeFormat(string format, params object[] args)
		{
			IndexOutOfRangeException e = new IndexOutOfRangeException(string.Format(format, args));
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// Without a parameter name the exception's ParamName stays null; callers are pointed to
		/// the named overload.
		/// </summary>
		[Obsolete("Use other overload with name of parameter", false)]
		internal static ArgumentOutOfRangeException CreateArgumentOutOfRange()
		{
			ArgumentOutOfRangeException e = new ArgumentOutOfRangeException();
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// As with ArgumentNullException, the single string is ParamName, not the message.
		/// </summary>
		internal static ArgumentOutOfRangeException CreateArgumentOutOfRangeNamed(string parameterName)
		{
			ArgumentOutOfRangeException e = new ArgumentOutOfRangeException(parameterName);
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// The parameter name goes first and the formatted text becomes the message.
		/// </summary>
		protected static ArgumentOutOfRangeException CreateArgumentOutOfRangeFormat(string parameterName, string format, params object[] args)
		{
			string str = string.Format(format, args);
			ArgumentOutOfRangeException e = new ArgumentOutOfRangeException(parameterName, str);
			TraceLog.TraceThrow(e);
			return e;
		}

		protected static NoNullAllowedException CreateNoNullAllowed(string message)
		{
			NoNullAllowedException e = new NoNullAllowedException(message);
			TraceLog.TraceThrow(e);
			return e;
		}

		/// <summary>
		/// The methods from here on pair a specific CommonStrings text with one of the protected
		/// builders; the arguments fill the placeholders of that text in order.
		/// </summary>
		internal static ArgumentException CreateKeywordNotSupported(string keyword)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.KeywordNotSupported(), keyword);
		}

		internal static ArgumentException CreateInvalidSizeValue(int size)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.InvalidSizeValue(), size);
		}

		internal static InvalidOperationException CreateBadConnection()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.BadConnection());
		}

		internal static InvalidOperationException CreateTransactionNotActive()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.TxnNotActive());
		}

		internal static InvalidOperationException CreateReaderOpen()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.ReaderOpen());
		}

		internal static InvalidOperationException CreateConnectionRequiredToDeriveParameters()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.ConnectionRequiredToDeriveParams());
		}

		internal static InvalidOperationException CreateTransactionRequired()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.TransactionRequred());
		}

		internal static InvalidOperationException CreateTransactionConnectionMismatch()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.TransactionConnectionMismatch());
		}

		internal static InvalidOperationException CreateCommandTextNotInitialized()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.CmdtxtNotInitialized());
		}

		internal static InvalidOperationException CreateConnectionStringNotInitialized()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.ConstrNotInitialized());
		}

		internal static InvalidOperationException CreateNoDtcInstallation(Exception exception)
		{
			// The caught exception is only a format argument, so its ToString text goes into the
			// message; it is not attached as InnerException, unlike the WithInner builders.
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.NoDtcInstallation(), exception);
		}

		internal static InvalidOperationException CreateNoDtcInstallation()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.NoDtcInstallation());
		}

		internal static InvalidOperationException CreateConnectionPoolTimeout()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.ConnectionPoolTimeout());
		}

		internal static InvalidOperationException CreateConnectionAlreadyOpen()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.ConnectionAlreadyOpen());
		}

		internal static IndexOutOfRangeException CreateColumnIndexOutOfRange()
		{
			return CreateIndexOutOfRangeNamed(BriveNia.Common.CommonStrings.ColumnIndexOutOfRange());
		}

		[Obsolete("Let the System.Array validate index", false)]
		internal static IndexOutOfRangeException CreateInvalidColumnIndex()
		{
			return CreateIndexOutOfRangeNamed(BriveNia.Common.CommonStrings.InvalidColumnIndex());
		}

		internal static ArgumentException CreateInvalidParameterDbType()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.InvalidParameterDbtype());
		}

		/// <summary>
		/// Reads the type of the collection, so a null collection throws NullReferenceException
		/// before any message is built.
		/// </summary>
		internal static ArgumentNullException CreateArgumentNullParameter(string parameterName, IDataParameterCollection collection, Type parameterType)
		{
			return CreateArgumentNullTypes(parameterName, collection.GetType(), parameterType);
		}

		internal static ArgumentNullException CreateArgumentNullTypes(string parameterName, Type collectionType, Type parameterType)
		{
			return CreateArgumentNullFormat(parameterName, BriveNia.Common.CommonStrings.CollectionNullValue(), collectionType, parameterType);
		}

		internal static ArgumentException CreateConnectionStringSyntax(int index)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.ConnectionStringSyntax(), index);
		}

		/// <summary>
		/// Delegates with a null inner exception, giving the same message as the
		/// invalid-option-value case.
		/// </summary>
		internal static ArgumentException CreateArgumentFromName(string value)
		{
			return CreateInvalidConnectionOptionValue(value, null);
		}

		internal static ArgumentException CreateInvalidMinMaxPoolSizeValues()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.InvalidMinMaxPoolSizeValues());
		}

		internal static ArgumentException CreateInvalidConnectionOptionValue(string value, Exception inner)
		{
			return CreateArgumentWithInner(BriveNia.Common.CommonStrings.InvalidConnectionOptionValue(), value, inner);
		}

		/// <summary>
		/// Only ConnectionState.Open picks the "open" text; every other state, such as Broken or
		/// Connecting, is described with the "closed" text.
		/// </summary>
		internal static InvalidOperationException CreateInvalidConnectionState(string propertyName, ConnectionState state)
		{
			string d = ((state == ConnectionState.Open) ? BriveNia.Common.CommonStrings.ConnectionStateOpen() : BriveNia.Common.CommonStrings.ConnectionStateClosed());
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.OpenConnectionPropertySet(), propertyName, d);
		}

		internal static InvalidOperationException CreateTransactionPresent()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.TransactionPresent());
		}

		/// <summary>
		/// The enum's type name is used both as ParamName and as the first format argument, and the
		/// value is passed as an int. Example: CommandType value 99 gives ParamName "CommandType"
		/// and format arguments ("CommandType", 99).
		/// </summary>
		internal static ArgumentOutOfRangeException CreateArgumentOutOfRangeForType(Type enumType, int value)
		{
			return CreateArgumentOutOfRangeFormat(enumType.Name, BriveNia.Common.CommonStrings.InvalidEnumerationValue(), enumType.Name, value);
		}

		internal static ArgumentOutOfRangeException CreateUpdateRowSourceOutOfRange(UpdateRowSource value)
		{
			return CreateArgumentOutOfRangeForType(typeof(UpdateRowSource), (int)value);
		}

		internal static ArgumentOutOfRangeException CreateCommandTypeOutOfRange(CommandType value)
		{
			return CreateArgumentOutOfRangeForType(typeof(CommandType), (int)value);
		}

		internal static ArgumentOutOfRangeException CreateParameterDirectionOutOfRange(ParameterDirection value)
		{
			return CreateArgumentOutOfRangeForType(typeof(ParameterDirection), (int)value);
		}

		internal static ArgumentOutOfRangeException CreateDataRowVersionOutOfRange(DataRowVersion value)
		{
			return CreateArgumentOutOfRangeForType(typeof(DataRowVersion), (int) value);
		}

		internal static InvalidOperationException CreateDataReaderNoData()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.DataReaderNoData());
		}

		internal static InvalidOperationException CreateDataReaderIsClosed(string methodName)
		{
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.DataReaderIsClosed(), methodName);
		}

		internal static ArgumentException CreateInvalidOffsetValue(int offset)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.InvalidOffsetValue(), offset);
		}

		/// <summary>
		/// Supplies the literal property name "ParameterName". The item type is passed as a Type
		/// object, which formats as its full name, while the collection contributes only its short
		/// Name.
		/// </summary>
		internal static IndexOutOfRangeException CreateIndexOutOfRangeParameter(string parameterName, IDataParameterCollection collection, Type parameterType)
		{
			return CreateIndexOutOfRangeParameterType(parameterType, "ParameterName", parameterName, collection.GetType());
		}

		internal static IndexOutOfRangeException CreateIndexOutOfRangeParameterType(Type itemType, string propertyName, string propertyValue, Type collectionType)
		{
			return CreateIndexOutOfRangeFormat(BriveNia.Common.CommonStrings.CollectionIndexString(), itemType, propertyName, propertyValue, collectionType.Name);
		}

		internal static ArgumentException CreateArgumentCollectionType(Type itemType, ICollection collection)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.CollectionRemoveInvalidObject(), itemType.Name, collection.GetType().Name);
		}

		/// <summary>
		/// The collection's current Count is put into the message, next to the rejected index.
		/// </summary>
		internal static IndexOutOfRangeException CreateIndexOutOfRangeCount(int index, IDataParameterCollection collection)
		{
			return CreateIndexOutOfRangeCountDetail(index, collection.GetType(), collection.Count);
		}

		internal static IndexOutOfRangeException CreateIndexOutOfRangeCountDetail(int index, Type collectionType, int count)
		{
			return CreateIndexOutOfRangeFormat(BriveNia.Common.CommonStrings.CollectionIndexInt32(), index, collectionType.Name, count);
		}

		internal static ArgumentException CreateArgumentParameterCollectionType(Type itemType, IDataParameterCollection collection)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.CollectionIsParent(), itemType.Name, collection.GetType().Name);
		}

		internal static Exception CreateParameterCollectionException(Type itemType, IDataParameterCollection collection)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.CollectionIsNotParent(), itemType.Name, collection.GetType().Name);
		}

		internal static Exception CreateParameterTypeException(IDataParameterCollection collection, Type itemType, object item)
		{
			return CreateInvalidCastValue(collection.GetType(), itemType, item);
		}

		/// <summary>
		/// item must be non-null, since its runtime type name is formatted into the message.
		/// </summary>
		internal static InvalidCastException CreateInvalidCastValue(Type collectionType, Type itemType, object item)
		{
			return CreateInvalidCastFormat(BriveNia.Common.CommonStrings.CollectionInvalidType(), collectionType.Name, itemType.Name, item.GetType().Name);
		}

		internal static ArgumentException CreateTooManyRestrictions(string collectionName)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.TooManyRestrictions(), collectionName);
		}

		/// <summary>
		/// The failing DbException appears twice: its Message fills the second placeholder, and the
		/// exception itself becomes InnerException.
		/// </summary>
		internal static InvalidOperationException CreateQueryFailed(string collectionName, DbException exception)
		{
			return CreateInvalidOperationWithTwoArgsInner(BriveNia.Common.CommonStrings.QueryFailed(), collectionName, exception.Message, exception);
		}

		/// <summary>
		/// Only the collection name is formatted; the DbException is kept as InnerException and its
		/// message is not put into the text.
		/// </summary>
		internal static InvalidOperationException CreateCollectionTimedOut(string collectionName, DbException exception)
		{
			return CreateInvalidOperationWithInner(BriveNia.Common.CommonStrings.CollectionTimedOut(), collectionName, exception);
		}

		internal static ArgumentException CreateUndefinedCollection(string collectionName)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.UndefinedCollection(), collectionName);
		}

		internal static ArgumentException CreateUnsupportedVersion(string collectionName)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.UnsupportedVersion(), collectionName);
		}

		internal static ArgumentException CreateMissingRestrictionDefault()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.MissingRestrictionDefault());
		}

		internal static InvalidOperationException CreateNoParallelTransactions()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.NoParallelTransactions());
		}

		internal static InvalidOperationException CreateEnlistFailed()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.EnlistFailed());
		}

		internal static ArgumentException CreateEmptyDatabaseName()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.EmptyDatabaseName());
		}

		internal static ArgumentException CreateRequiredRestrictionNotSpecified(string restrictionName)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.RequiredRestrictionNotSpecified(), restrictionName);
		}

		/// <summary>
		/// Arguments are passed in the order licensed, then actual, matching the placeholders of
		/// the CPU-count text.
		/// </summary>
		internal static InvalidOperationException CreateInvalidOperationRange(int licensed, int actual)
		{
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.CpuCountViolation(), licensed, actual);
		}

		internal static ArgumentException CreateBadFieldOffset()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.BadFieldOffset());
		}

		internal static InvalidOperationException CreateNamedParameterMarkerMismatch(string parameterName)
		{
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.NamedParameterMarkerMismatch(), parameterName);
		}

		internal static ArgumentException CreateUnsupportedParameterMode()
		{
			return CreateArgumentMessage(BriveNia.Common.CommonStrings.UnsupportedParameterMode());
		}

		/// <summary>
		/// Same message text as the next method, but this one keeps the cause as InnerException.
		/// </summary>
		internal static InvalidOperationException CreateInvalidOperationPair(string helperName, string location, Exception inner)
		{
			return CreateInvalidOperationWithTwoArgsInner(BriveNia.Common.CommonStrings.HelperNotFound(), helperName, location, inner);
		}

		internal static InvalidOperationException CreateInvalidOperationPairMessage(string helperName, string location)
		{
			return CreateInvalidOperationFormat(BriveNia.Common.CommonStrings.HelperNotFound(), helperName, location);
		}

		internal static InvalidOperationException CreateCannotChangeCurrentUser()
		{
			return CreateInvalidOperationMessage(BriveNia.Common.CommonStrings.CannotChangeCurrentuser());
		}

		internal static ArgumentException CreateCannotSpecifyOptionAgain(string optionName)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.CannotSpecifyOptionAgain(), optionName);
		}
		
		/// <summary>
		/// The caller's message fills the single placeholder of the GSS text, and inner is kept as
		/// InnerException.
		/// </summary>
		internal static InvalidOperationException CreateGssError(string message, Exception inner)
		{
			return CreateInvalidOperationWithInner(BriveNia.Common.CommonStrings.GssError(), message, inner);
		}

		internal static ArgumentException CreateSupersededOptionsCantCoexist(string firstOption, string secondOption)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.SupersededOptionsCantCoexist(), firstOption, secondOption);
		}

		/// <summary>
		/// Both option names are formatted in the order given.
		/// </summary>
		internal static ArgumentException CreateMutuallyExclusiveOptions(string firstOption, string secondOption)
		{
			return CreateArgumentFormat(BriveNia.Common.CommonStrings.MutuallyExclusiveOptions(), firstOption, secondOption);
		}

		internal const string footprint = "$Revision$";

		/// <summary>
		/// Set once in the static constructor; true when the process runs on the Win32NT platform
		/// family.
		/// </summary>
		internal static readonly bool IsWindowsNT;
		internal static readonly bool IsPlatformNT5;
		/// <summary>
		/// The four exact types that IsNonFatal reports as fatal; they are private and assigned
		/// only in the static constructor.
		/// </summary>
		static readonly Type StackOverflowType;
		static readonly Type OutOfMemoryType;
		static readonly Type ThreadAbortType;
		static readonly Type NullReferenceType;
	}
}
