/*
 * Column accessor that keeps a decimal column's value as the raw text read from the wire and
 * converts it to OpenAccessDecimal only on request. readObjectAndIndicatorFrom must run first,
 * because it fills dataValue and its type code, and ToDecimalObject reads that state.
 */
using System;
using App.Core;
using App.Resources;
using BriveNia.SuiteAnalyticsConnect;

namespace ConnectionPooling
{
    internal class DecimalAccessor : Column
    {
        internal const string footprint = "$Revision$";

        internal DecimalAccessor(ColumnCollection mb, int size, ICredential endian, int columnIndex, int max, int sequence) : base(mb, size, endian, columnIndex, max, sequence)
        {
        }

        public override void readObjectAndIndicatorFrom(WireReader reader)
        {
            SspIndicator ind = reader.ReadIndicator();
            // An unknown indicator is handled like data, so its decimal text is still consumed
            // from the reader.
            if (ind.isData() || ind == SspIndicator.kSSP_INDICATOR_UNKNOWN)
            {
                // The text is stored unparsed, and its format is first checked in ToDecimalObject.
                dataValue.SetValue(reader.ReadDecimalText());
                dataValue.ValueType = DataTypeCode.Decimal;
            }
            else
            {
                if (ind == SspIndicator.kSSP_INDICATOR_NULL)
                {
                    dataValue.ValueType = DataTypeCode.DBNull;
                }
                else
                {
                    // This branch covers any indicator that is not data, unknown or null.
                    this.serviceError(null);
                }
            }
        }

        internal Object ToDecimalObject()
        {
            if (!this.IsNullValue())
            {
                String num = dataValue.GetString();
                OpenAccessDecimal bgDec = OpenAccessDecimal.Parse(num);
                // This is a round-trip check: if the parsed value does not print back as exactly
                // the stored text, it is rejected as an overflow.
                if (!String.Equals(bgDec.ToString(), num))
                {
                    throw ExceptionFactory.CreateOverflow();
                }
                return bgDec;
            }
            else
            {
                // For a null column the dataValue holder itself is returned, not a null reference.
                return dataValue;
            }
        }
    }
}
