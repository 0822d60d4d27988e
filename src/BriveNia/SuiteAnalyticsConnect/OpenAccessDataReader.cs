using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using App.Encryption;
using App.Resources;
using ConnectionPooling;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// A reader for a command
    /// </summary>
    public sealed class OpenAccessDataReader : DbDataReader
    {
        /// <summary>
        /// Source identification information
        /// </summary>
        internal const string footprint = "$Revision$";

        /// <summary>
        /// The connection object
        /// </summary>
        private OpenAccessConnection connection;

        /// <summary>
        /// The command that spawned the data reader.
        /// </summary>
        private OpenAccessCommand command;

        /// <summary>
        /// The command behavior for the reader
        /// </summary>
        private CommandBehavior behavior;

        /// <summary>
        /// Whether more resultsets might exist
        /// </summary>
        private bool more2come_ = true;

        /// <summary>
        /// A Data Table that defines schema for the result set
        /// </summary>
        private DataTable m_schemaTable = null;

        /// <summary>
        /// Whether we are in the middle of reading a row
        /// </summary>
        private bool m_rowValid = false;

        /// <summary>
        /// Number of rows affected by this data read.
        /// </summary>
        private int rowsAffected_ = -1;

        /// <summary>
        /// The connection close count.
        /// </summary>
        private int connectionCloseCount = 0;

        /// <summary>
        ///     Has a row been peeked at ?
        /// </summary>
        private bool hasPeeked = false;

        /// <summary>
        /// have we returned at least one result set  to the user?
        /// </summary>
        private bool firstResultSet = true;

        /// <summary>
        /// Tracks whether the command has any result sets.
        /// </summary>
        /// <value>-1 = Unknown, 0 = No, 1 = Yes</value>
        private int hasRows = -1;

        /// <summary>
        /// Number of rows handed out from the current result set.
        /// </summary>
        private long rowsRead_ = 0;

        /// <summary>
        /// The columns we are reading from
        /// </summary>
        internal ColumnCollection Columns;

        #region Public/Overrides/DataReader

        /// <summary>
        /// cleans up the db connection that the reader was using.
        /// </summary>
        public override void Close()
        {
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::Close", this);

            // With no connection or session, the reader is already closed and Close does nothing,
            // so Close can be called more than once.
            if (this.connection != null && this.connection.session_ != null) {
                // The session lock keeps cleanup from running alongside a GetBytes or GetChars
                // read on the same session.
                lock (this.connection.session_) {
                    //cleanup the command
                    this.command.Cleanup();

                    //if we have an open fetch we need to close it.
                    //otherwise we break the session.
                    if (!this.connection.session_.IsClosingReaders()) {
                        // While the session is closing its readers, it handles unregistering them
                        // itself. Doing it here as well would change its reader list while it is
                        // going through it, so the reader also leaves the connection open in that
                        // case.
                        this.connection.session_.UnregisterReader(this);

                        if (this.HasBehavior(CommandBehavior.CloseConnection) && this.connection != null) {
                            this.connection.Close();
                        }
                    }

                    // The command's link to this reader is cleared before the fields are set to
                    // null, because the command field is needed for that call.
                    this.command.SetDataReader(null);

                    // Setting connection to null is what makes IsClosed true.
                    this.connection = null;
                    this.command = null;

                    this.m_rowValid = false;
                    this.m_schemaTable = null;
                }
            }
            if (TraceLog.EnableTrace > 0)
                TraceLog.TraceExit("DataReader::Close", this, null, footPId);
        }

        /// <summary>
        /// returns the depth where this datareader is within the current statement
        /// </summary>
        public override int Depth
        {
            get
            {
                //ODBC Appendix A specifies that it is 0 when a cursor
                //is positioned on at a result set.
                ValidateDataReaderState();

                // The reader never nests, so the depth is always 0 once the state check passes.
                return 0;
            }
        }

        /// <summary>
        ///  indexer where the col head is a string
        /// </summary>
        public override object this[String name]
        {
            get
            {
                // This indexer checks the reader's state through GetOrdinal, but it does not check
                // that a current row exists.
                int columnIndex = GetOrdinal(name);
                return Columns.GetColumn(columnIndex).GetData().GetObject();
            }
        }

        /// <summary>
        /// indexer where the col head is an int
        /// </summary>
        public override object this[int ordinal]
        {
            get
            {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                return Columns.GetColumn(ordinal).GetData().GetObject();
            }
        }

        /// <summary>
        /// returns the number of columns in the result set
        /// </summary>
        public override int FieldCount
        {
            get
            {
                ValidateDataReaderState();

                // A reader with no columns in its current result set reports 0 fields rather than
                // throwing.
                if (Columns == null)
                    return 0;
                else
                    return Columns.GetCount();
            }
        }

        /// <summary>
        /// indicates whether this reader has any rows
        /// </summary>
        public override bool HasRows
        {
            get
            {
                int footPId = 0;
                if (TraceLog.EnableTrace > 0)
                    footPId = TraceLog.TraceEnter("DataReader::HasRows", this);

                try {
                    // A pending cancel request is used up here, so it raises COMMAND_CANCELED once
                    // and then the flag is cleared.
                    if (this.UserRequestCancel) {
                        this.UserRequestCancel = false;
                        throw OpenAccessException.FromCode(ErrorCode.COMMAND_CANCELED);
                    }
                    ValidateDataReaderState();

                    // Under SchemaOnly, or when there are no columns, the answer is fixed at 0.
                    // This also makes every later Read return false straight away.
                    if (HasBehavior(CommandBehavior.SchemaOnly) || Columns == null) {
                        this.hasRows = 0;
                    }
                    else {
                        // The answer is worked out once for each result set by reading the first
                        // row. NextResult sets hasRows back to -1.
                        if (this.hasRows == -1) {
                            // Only attempt to determine ahead of time
                            // whether the query will produce some rows if the
                            // CommandBehavior is not SchemaOnly.
                            this.hasRows = this.Read() ? 1 : 0;
                            // The flag is set after the inner Read returns, so that Read goes
                            // through the normal path. The caller's next Read then sees hasPeeked
                            // and returns the row that was already fetched, without moving
                            // forward.
                            this.hasPeeked = true;
                        }
                    }
                }
                finally {
                    if (TraceLog.EnableTrace > 0)
                        TraceLog.TraceExit("DataReader::HasRows", this, hasRows == 1, footPId);
                }

                return this.hasRows == 1;
            }
        }

        /// <summary>
        /// is this data reader closed
        /// </summary>
        public override bool IsClosed
        {
            get
            {
                if (this.connection == null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// navigates to the next result
        /// </summary>
        public override bool NextResult()
        {
            int footPId = 0;
            // Per-result-set state is cleared before the state check. NextResult on a closed
            // reader therefore still throws, but it has already dropped the old schema and
            // columns.
            m_schemaTable = null;

            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::NextResult", this);

            Columns = null;

            more2come_ = true;
            rowsRead_ = 0;

            hasRows = -1;

            bool retVal = false;

            ValidateDataReaderState();
            // SingleResult means no further result set is ever shown. The server side is not
            // advanced either.
            if (HasBehavior(CommandBehavior.SingleResult)) {
                // No other active results sets because we've got only one result.
                // There's nothing for us to do.
                retVal = false;
                Columns = null;
            }
            else if (this.UserRequestCancel == false && AdvanceResultSet()) {
                retVal = SkipToResultWithColumns();
            }

            if (TraceLog.EnableTrace > 0)
                TraceLog.TraceExit("DataReader::NextResult", this, retVal, footPId);

            return retVal;
        }

        /// <summary>
        /// navigates to the next row
        /// </summary>
        public override bool Read()
        {
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::Read", this);

            bool newRowFetchedFromClient = false;
            bool retVal = false;

            // If the columns didn't come back, there's no point in reading.
            if (this.hasRows == 0)
                return false;

            if (this.UserRequestCancel)
            {
                // The cancel flag is cleared before throwing, so only the next Read after Cancel
                // fails. Calls after that go on normally.
                this.UserRequestCancel = false;
                throw OpenAccessException.FromCode(ErrorCode.COMMAND_CANCELED);
            }

            ValidateDataReaderState();

            if (Columns == null) {
                retVal = false;
                return false;
            }

            // No rows for schema only.  Don't even bother reading. 
            if (HasBehavior(CommandBehavior.SchemaOnly)) {
                retVal = false;
                DrainTheRest();
                return false;
            }

            // No rows for single row queries, if we've already read them. 
            if (HasBehavior(CommandBehavior.SingleRow) && rowsRead_ > 0) {
                retVal = false;
                return false;
            }
            
            // On the first Read of a result set, the columns are bound to the command and the
            // cursor moves to buffer row 0 before anything is fetched. newRowFetchedFromClient
            // stops the step below from skipping that first row.
            if (rowsRead_ == 0)
            {
                command.BindColumns(Columns);
                Columns.SetCurrentRow(0);
                newRowFetchedFromClient = true;
            }

            long rowsFetched = command.GetRowsFetched();

            // Is there still some data n the client ? Or do we need to go to the server 
            // try and get more ? 
            if (rowsRead_ >= rowsFetched && more2come_ == true) {

                Columns.SetCurrentRow(0);

                // Long-variable columns and SingleRow fetch one row per round trip, and other
                // result sets ask for as many rows as the server will send. A long-variable column
                // is read lazily after the fetch, so its row has to stay the only one in the
                // buffer while GetBytes or GetChars reads it.
                int numRows = ((behavior & CommandBehavior.SingleRow) != 0 || Columns.hasLongVariables()) ? 1 : int.MaxValue;
                if (command.FetchRows(numRows,Columns))
                {
                    rowsFetched = command.GetRowsFetched();
                }
                else
                {
                    // When a fetch fails, the result set is taken as ended. rowsFetched falls back
                    // to whatever the column buffer still holds, and later calls never go back to
                    // the server for this result set.
                    more2come_ = false;
                    rowsFetched = Columns.GetRowCount();
                }

                Columns.SetCurrentRow(0);
                newRowFetchedFromClient = true;
            }
            
            // when using HasRows() we have already read the first line.
            if (hasPeeked == false) {
                // Are there any rows to give out ?
                if (rowsRead_ < command.GetRowsFetched()) {
                    // first one is the current one, 
                    // subsequent ones require us to advance
                    if (!newRowFetchedFromClient) {
                        // A row that is already in the buffer is reached by moving the cursor one
                        // place. Right after a fetch the cursor stays on row 0, because that row
                        // is the one being handed out.
                        ColumnCollection cols = Columns;
                        int rowNumber = cols.GetCurrentRow() + 1;
                        cols.SetCurrentRow(rowNumber);
                    }

                    rowsRead_ = rowsRead_ + 1;

                    retVal = true;
                }
            }
            else {
            	// clear it on first read.
            	
            	hasPeeked = false;
                // HasRows has already called Read and moved onto the first row. This call only
                // clears the peek flag and reports that row without moving again, so the first row
                // is not skipped.
                if (this.HasRows) {
                    m_rowValid = true;
                    return true;   
                }
                else  {
                    return false;
                }
            }

            // m_rowValid follows the latest Read, so the value getters throw once the rows run
            // out.
            m_rowValid = retVal;

            // The first Read without a peek also records whether the result set has rows, so a
            // later HasRows does not read ahead.
            if (hasRows == -1)
                hasRows = m_rowValid ? 1 : 0;

            if (TraceLog.EnableTrace > 0)
                TraceLog.TraceExit("DataReader::Read", this, retVal, footPId, "NumRowsRead = " + rowsRead_.ToString());

            return retVal;
        }

        /// <summary>
        /// gets the rows affected when this query has been executed. -1 indicates that this was a pure select
        /// </summary>
        public override int RecordsAffected
        {
            get { return this.rowsAffected_; }
        }

        #endregion //public/overrides .net/datareader

        #region Public/not-Overrides .net/DataReader

        /// <summary>
        /// gets a boolean value
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            int footPId = 0;
            bool retVal = false;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetBoolean", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetBoolean();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetBoolean", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets a byte value
        /// </summary>
        public override byte GetByte(int ordinal)
        {
            int footPId = 0;
            byte retVal = 0;

            if (TraceLog.EnableTrace > 0) 
                footPId = TraceLog.TraceEnter("DataReader::GetByte", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetByte();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetByte", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets bytes from a binary column
        /// </summary>
        public override long GetBytes(int ordinal, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            int footPId = 0;
            long charsRead = 0;

            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetBytes", this, ordinal, fieldOffset, buffer, bufferOffset, length);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                Column column = Columns.GetColumn(ordinal);
                // Only columns exposed as byte arrays, and not null, can be read in chunks.
                if (column.ExposedType != typeof(byte[]) || column.IsNullValue())
                    throw ExceptionFactory.CreateInvalidCast();

                if (length < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("length");

                if (fieldOffset < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("fieldOffset");

                if (bufferOffset < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("bufferOffset");

                // A null buffer gets past the size checks and goes on to ReadData. An offset at or
                // past the end of a given buffer is rejected.
                if (buffer != null && buffer.Length <= bufferOffset)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("bufferOffset");

                // Chunked reads may go to the server, so they hold the session lock.
                lock (connection.session_) {
                    charsRead = column.ReadData(fieldOffset, buffer, bufferOffset, length);
                }
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetBytes", this, charsRead, footPId);
            }

            return charsRead;
        }

        /// <summary>
        /// gets the char of a column
        /// </summary>
        public override char GetChar(int ordinal)
        {
            char retVal = '\0';
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetChar", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetChar();
            }
            finally {
                if (TraceLog.EnableTrace > 0)
                    TraceLog.TraceExit("DataReader::GetChar", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the string from an ordinal
        /// </summary>
        public override long GetChars(int ordinal, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            int footPId = 0;
            long charsRead = 0;

            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetChars", this, ordinal, fieldOffset, buffer, bufferOffset, length);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                Column column = Columns.GetColumn(ordinal);
                // Unlike GetBytes, any column type that is not null is passed to ReadData here.
                if (column.IsNullValue())
                    throw ExceptionFactory.CreateInvalidCast();

                if (length < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("length");

                if (fieldOffset < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("fieldOffset");

                if (bufferOffset < 0)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("bufferOffset");

                if (buffer != null && buffer.Length <= bufferOffset)
                    throw ExceptionFactory.CreateArgumentOutOfRangeNamed("bufferOffset");


                lock (connection.session_)
                {
                    charsRead = column.ReadData(fieldOffset, buffer, bufferOffset, length);
                }
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetChars", this, charsRead, footPId);
            }

            return charsRead;
        }

        /// <summary>
        /// gets the name of the data type
        /// </summary>
        public override string GetDataTypeName(int ordinal)
        {
            ValidateDataReaderState();

            return Columns.GetColumn(ordinal).GetDataTypeName();
        }

        /// <summary>
        /// get the date time of an ordinal
        /// </summary>
        public override DateTime GetDateTime(int ordinal)
        {
            DateTime retVal = DateTime.MinValue;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetDateTime", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetDateTime();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetDateTime", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the decimal value of the ordinal
        /// </summary>
        public override decimal GetDecimal(int ordinal)
        {
            decimal retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetDecimal", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetDecimal();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetDecimal", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the openaccess decimal value of the ordinal
        /// </summary>
        public OpenAccessDecimal GetOpenAccessDecimal(int ordinal)
        {
            OpenAccessDecimal retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetDecimal", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetOpenAccessDecimal();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetDecimal", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the double value of an ordinal
        /// </summary>
        public override double GetDouble(int ordinal)
        {
            double retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetDouble", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetDouble();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetDouble", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the enumerator
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this, HasBehavior(CommandBehavior.CloseConnection));
        }

        /// <summary>
        /// gets the expected dotnet type of the column
        /// </summary>
        public override Type GetFieldType(int ordinal)
        {
            ValidateDataReaderState();
            if (Columns == null)
                throw ExceptionFactory.CreateDataReaderNoData();

            return Columns.GetColumn(ordinal).ExposedType;
        }

        /// <summary>
        /// returns the providerspecificfieldType for the specificed ordinal.
        /// </summary>
        public override Type GetProviderSpecificFieldType(int ordinal)
        {
            ValidateDataReaderState();
            if (Columns == null)
                throw ExceptionFactory.CreateDataReaderNoData();

            // Decimal columns give the provider's decimal type. A column that is also an
            // Int64Accessor keeps its exposed type.
            if (Columns.GetColumn(ordinal) is DecimalAccessor && !(Columns.GetColumn(ordinal) is Int64Accessor) )
                return new OpenAccessDecimal(0).GetType();
            else
                return Columns.GetColumn(ordinal).ExposedType;
        }

        /// <summary>
        /// gets a specific float value
        /// </summary>
        public override float GetFloat(int ordinal)
        {
            float retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetFloat", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetFloat();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetFloat", this, retVal, footPId);
            }

            return retVal;

        }

        /// <summary>
        /// gets the guid or object identifier
        /// </summary>
        public override Guid GetGuid(int ordinal)
        {
            Guid retVal = Guid.Empty;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetGuid", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = (Guid)Columns.GetColumn(ordinal).GetData().GetObject();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetGuid", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets a short value
        /// </summary>
        public override Int16 GetInt16(int ordinal)
        {
            Int16 retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetInt16", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetInt16();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetInt16", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets an 32 bit int
        /// </summary>
        public override Int32 GetInt32(int ordinal)
        {
            Int32 retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetInt32", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetInt32();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetInt32", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets an int64 from an column number
        /// </summary>
        public override Int64 GetInt64(int ordinal)
        {
            Int64 retVal = 0;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetInt64", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetInt64();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetInt64", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the column name from an ordinal
        /// </summary>
        public override string GetName(int ordinal)
        {
            int footPId = 0;
            string retVal = null;

            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetName", this, ordinal);

            try {
                ValidateDataReaderState();
                retVal = Columns.GetColumn(ordinal).ColumnName;
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetName", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets the column index of a column source
        /// </summary>
        public override Int32 GetOrdinal(string name)
        {
            ValidateDataReaderState();

            if (Columns == null)
                throw ExceptionFactory.CreateDataReaderNoData();

            int retVal = Columns.IndexOf(name);
            // An unknown name throws instead of returning -1.
            if (retVal == -1)
                throw ExceptionFactory.CreateColumnIndexOutOfRange();

            return retVal;
        }

        /// <summary>
        /// returns the datatable that represents the schema of the current statement.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetSchemaTable", this);

            int ordinal = 0;
            // The schema table is built once for each result set and kept. NextResult clears it.
            // With no columns, it returns null.
            if (m_schemaTable == null && Columns != null) {
                ValidateDataReaderState();

                m_schemaTable = new DataTable("SchemaTable");
                m_schemaTable.Columns.Add("ColumnName", typeof(string));
                m_schemaTable.Columns.Add("ColumnOrdinal", typeof(int));
                m_schemaTable.Columns.Add("ColumnSize", typeof(int));
                m_schemaTable.Columns.Add("NumericPrecision", typeof(Int16));
                m_schemaTable.Columns.Add("NumericScale", typeof(Int16));
                m_schemaTable.Columns.Add("IsUnique", typeof(bool));
                m_schemaTable.Columns.Add("IsKey", typeof(bool));
                m_schemaTable.Columns.Add("BaseServerName", typeof(string));
                m_schemaTable.Columns.Add("BaseCatalogName", typeof(string));
                m_schemaTable.Columns.Add("BaseColumnName", typeof(string));
                m_schemaTable.Columns.Add("BaseSchemaName", typeof(string));
                m_schemaTable.Columns.Add("BaseTableName", typeof(string));
                m_schemaTable.Columns.Add("DataType", typeof(object));
                m_schemaTable.Columns.Add("AllowDBNull", typeof(bool));
                m_schemaTable.Columns.Add("ProviderType", typeof(int));
                m_schemaTable.Columns.Add("IsAliased", typeof(bool));
                m_schemaTable.Columns.Add("IsExpression", typeof(bool));
                m_schemaTable.Columns.Add("IsIdentity", typeof(bool));
                m_schemaTable.Columns.Add("IsAutoIncrement", typeof(bool));
                m_schemaTable.Columns.Add("IsRowVersion", typeof(bool));
                m_schemaTable.Columns.Add("IsHidden", typeof(bool));
                m_schemaTable.Columns.Add("IsLong", typeof(bool));
                m_schemaTable.Columns.Add("IsReadOnly", typeof(bool));

                foreach (Column info in Columns) {
                    DataRow row = m_schemaTable.NewRow();

                    // Name and base fields that are null stay DBNull in the row rather than being
                    // set.
                    if (info.ColumnName != null) {
                        row["ColumnName"] = info.ColumnName;
                    }
                    // The ordinal is the column's place in the enumeration, counted from 0.
                    row["ColumnOrdinal"] = ordinal;
                    row["ColumnSize"] = info.ColumnSize;
                    row["NumericPrecision"] = info.Precision;
                    row["NumericScale"] = info.Scale;
                    SetTrinaryValue(row, "IsUnique", info.IsUnique);
                    SetTrinaryValue(row, "IsKey", info.IsKeyColumn);
                    if (info.BaseCatalogName != null) {
                        row["BaseCatalogName"] = info.BaseCatalogName;
                    }
                    if (info.BaseColumnName != null) {
                        row["BaseColumnName"] = info.BaseColumnName;
                    }
                    if (info.BaseSchemaName != null) {
                        row["BaseSchemaName"] = info.BaseSchemaName;
                    }
                    if (info.BaseTableName != null) {
                        row["BaseTableName"] = info.BaseTableName;
                    }
                    row["DataType"] = info.ExposedType;
                    SetTrinaryValue(row, "AllowDBNull", info.AllowDBNull);
                    row["ProviderType"] = info.GetProviderType();
                    SetTrinaryValue(row, "IsAliased", info.IsAliased);
                    SetTrinaryValue(row, "IsExpression", info.IsExpression);
                    SetTrinaryValue(row, "IsIdentity", info.IsIdentity);
                    SetTrinaryValue(row, "IsAutoIncrement", info.IsAutoIncrement);
                    SetTrinaryValue(row, "IsRowVersion", info.IsRowVersion);
                    SetTrinaryValue(row, "IsHidden", info.IsHidden);
                    SetTrinaryValue(row, "IsLong", info.IsLong);
                    SetTrinaryValue(row, "IsReadOnly", info.IsReadOnly);
                    m_schemaTable.Rows.Add(row);
                    ordinal++;
                }
            }

            if (TraceLog.EnableTrace > 0) {
                TraceLog.TraceExit("DataReader::GetSchemaTable", this, m_schemaTable, footPId);
                TraceLog.TraceDataTable(m_schemaTable);
            }

            return m_schemaTable;
        }

        /// <summary>
        /// gets a string value from an ordinal
        /// </summary>
        public override string GetString(int ordinal)
        {
            string retVal = String.Empty;
            int footPId = 0;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetString", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetString();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetString", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets a generic CLR object value from an ordinal
        /// </summary>
        public override object GetValue(int ordinal)
        {
            int footPId = 0;
            object retVal = null;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetValue", this, ordinal);

            try {

                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).GetData().GetObject();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetValue", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// returns the provider-specific field value.
        /// </summary>
        public override object GetProviderSpecificValue(int ordinal)
        {
            int footPId = 0;
            object retVal = null;
            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::GetValue", this, ordinal);

            try
            {

                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();
                // The same decimal rule as in GetProviderSpecificFieldType is used here, so the
                // value and its reported type agree.
                if (Columns.GetColumn(ordinal) is DecimalAccessor && !(Columns.GetColumn(ordinal) is Int64Accessor))
                    retVal = ((DecimalAccessor)(object)Columns.GetColumn(ordinal)).GetData().GetOpenAccessDecimal();
                else
                    retVal = Columns.GetColumn(ordinal).GetData().GetObject();
            }
            finally
            {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetValue", this, retVal, footPId);
            }

            return retVal;
        }

        /// <summary>
        /// gets an array of objects  from an ordinal
        /// </summary>
        public override int GetValues(object[] values)
        {
            int footPId = 0;
            int retVal = 0;

            if (TraceLog.EnableTrace > 0) {
                // The array size is written to the trace only. A null array counts as 0 there.
                int arraySize = values == null ? 0 : values.Length;

                footPId = TraceLog.TraceEnter("DataReader::GetValues", this, "ArraySize = " + arraySize);
            }

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                // Copies only as many values as both the array and the row can hold. For example,
                // an array of 3 and a row of 5 columns copies 3 values and returns 3.
                retVal = Math.Min(values.Length, Columns.GetCount());
                for (int i = 0; i < retVal; i++) {
                    values[i] = Columns.GetColumn(i).GetData().GetObject();
                }
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetValues", this, retVal, footPId, values);
            }

            return retVal;
        }

        /// <summary>
        /// function that gets the provider-specific-values for all the fields in the row
        /// Copies the System.Data.Common.DbDataReader.FieldCount provider-specific field values for all the columns 
        /// in the current row into an array.
        /// </summary>
        public override int GetProviderSpecificValues(object[] values)
        {
            int footPId = 0;
            int retVal = 0;

            if (TraceLog.EnableTrace > 0) {
                int arraySize = values == null ? 0 : values.Length;

                footPId = TraceLog.TraceEnter("DataReader::GetValues", this, "ArraySize = " + arraySize);
            }

            try
            {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Math.Min(values.Length, Columns.GetCount());
                for (int i = 0; i < retVal; i++)
                {
                    if (Columns.GetColumn(i) is DecimalAccessor && !(Columns.GetColumn(i) is Int64Accessor))
                        values[i] = Columns.GetColumn(i).GetData().GetOpenAccessDecimal();
                    else
                        values[i] = Columns.GetColumn(i).GetData().GetObject();
                }
            }
            finally
            {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::GetValues", this, retVal, footPId, values);
            }

            return retVal;
        }

        /// <summary>
        /// decides if the ordinalth object is null
        /// </summary>
        public override bool IsDBNull(int ordinal)
        {
            int footPId = 0;
            bool retVal = false;

            if (TraceLog.EnableTrace > 0)
                footPId = TraceLog.TraceEnter("DataReader::IsDBNull", this, ordinal);

            try {
                ValidateDataReaderState();
                if (!m_rowValid)
                    throw ExceptionFactory.CreateDataReaderNoData();

                retVal = Columns.GetColumn(ordinal).IsNullValue();
            }
            finally {
                if (footPId != 0)
                    TraceLog.TraceExit("DataReader::IsDBNull", this, retVal, footPId);
            }

            return retVal;
        }

        #endregion //Public/not-overrides .net/datareader

        #region Protected/Overrides .net/datareader

        /// <summary>
        /// disposes safely
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose closes the reader whether or not disposing is true. The finalizer reaches
            // this path as well.
            Close();
            base.Dispose(disposing);
        }

        #endregion

        #region Internal

        internal bool UserRequestCancel;

        /// <summary>
        /// constructor
        /// </summary>
        internal OpenAccessDataReader(OpenAccessCommand command, OpenAccessConnection conn, CommandBehavior behavior, bool more2come)
        {
            this.connection = conn;
            this.connectionCloseCount = conn.CloseCount;
            this.command = command;
            this.behavior = behavior;
            more2come_ = more2come;
            
            // Register the reader with the session.
            conn.session_.RegisterReader(this);

            // Column set-up and SkipToResultWithColumns talk to the session, so they run under the
            // session lock, the same lock Close and the chunked reads use.
            lock (conn.session_) {
                // Prepared columns from the command are used as they are. Otherwise the columns
                // are taken from the command's current result set.
                if (!command.HasPreparedColumns())
                    SetColumnInformation ();
                
                else
                    Columns = command.GetPreparedColumns();
                
                // The command's count for the first result set is taken as the starting value.
                // AdvanceResultSet adds the counts of the sets that follow.
                rowsAffected_ = command.RowsAffected;
                
                // The constructor moves forward to the first result set that has columns. If there
                // is none, Columns stays null, and FieldCount returns 0 while Read returns false.
                SkipToResultWithColumns();
            }
        }

        /// <summary>
        ///  deconstructor
        /// </summary>
        ~OpenAccessDataReader()
        {
            // The finalizer calls Dispose(true), so Close and its session calls can run on the
            // finalizer thread.
            Dispose(true);
        }

        /// <summary>
        /// advances through the result sets until one with columns is found
        /// </summary>
        internal bool SkipToResultWithColumns()
        {
            bool result = true;
            // Result sets with no columns, such as ones that only carry a row count, are passed
            // over. This returns false when no later result set has columns.
            while (Columns == null && result)
                result = AdvanceResultSet();
            return result;
        }

        /// <summary>
        /// moves the command to its next result set, adding up the rows affected.
        /// </summary>
        internal bool AdvanceResultSet()
        {
            if (command.HasMoreResults()) {
                // A count of -1 means the result set had no count. The total stays at -1 until the
                // first real count comes in, and then counts are added up. For example, result
                // sets with -1, 3 and 4 give a total of 7.
                // The current result set's count was already taken, so the move comes first and
                // the count of the result set moved to is added.
                command.MoveToNextResult();

                if (command.RowsAffected != -1) {
                    if (this.rowsAffected_ == -1)
                        this.rowsAffected_ = 0;
                    this.rowsAffected_ += command.RowsAffected;
                }

                SetColumnInformation();

                return true;
            }

            return false;
        }

        private static void SetTrinaryValue(DataRow dataRow, string name, TriState trinaryVal)
        {
            // A NULL value leaves the cell as DBNull, so "unknown" is kept apart from false.
            if (trinaryVal != TriState.NULL) {
                dataRow[name] = (trinaryVal == TriState.TRUE);
            }
        }

        /// <summary>
        /// we need to read the whole resultset.  we dont want it cluttering up the
        /// rowarray and bloating memory usage.
        /// </summary>
        private void DrainTheRest()
        {
            // Read is called over and over while the behaviour is switched to SequentialAccess
            // only. This takes away SchemaOnly, which would otherwise bring Read back into this
            // method, and SingleRow, which would stop it after one row.
            CommandBehavior oldBehavior = this.behavior;
            this.behavior = CommandBehavior.SequentialAccess; 

            if (TraceLog.EnableTrace > 0)
                TraceLog.SuppressTrace();

            // The try block puts the caller's behaviour back and resumes tracing even when a fetch
            // throws part way through.
            try {
                do {
                }
                while (Read() == true);
            }
            finally {
                // ResumeTrace is called whether or not tracing was suppressed above.
                TraceLog.ResumeTrace();
                this.behavior = oldBehavior;
            }

        }

        /// <summary>
        /// is it still connected and open ?
        /// </summary>
        private void ValidateDataReaderState()
        {
            // When the connection's close count has moved on since this reader was made, the
            // connection has been closed and opened again under it. The call is rejected here,
            // and the reopened connection is left as it is.
            if (connection != null && connectionCloseCount != connection.CloseCount)
                throw ExceptionFactory.CreateInvalidOperation();

            // IsClosed is checked first, so a closed reader throws the plain invalid-operation
            // error. A connection that is there but not open throws the bad-connection one.
            if (IsClosed)
                throw ExceptionFactory.CreateInvalidOperation();

            if (connection == null || connection.State != ConnectionState.Open)
                throw ExceptionFactory.CreateBadConnection();
        }

        private void SetColumnInformation()
        {
            Columns = command.GetColumns();
        }
       
        /// <summary>
        /// Whether the reader's behavior includes all of the given flags
        /// </summary>
        internal bool HasBehavior(CommandBehavior flags)
        {
            // Returns true only when every requested flag is set, so asking for several flags
            // together needs all of them.
            return ((flags & behavior) == flags);
        }
        #endregion
    }
}
