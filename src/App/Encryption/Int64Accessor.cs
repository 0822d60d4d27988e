/*
 * Reads one column value from the wire as a 64-bit integer. The indicator chooses between a value,
 * SQL null or an error, and a value arrives as decimal text that is parsed and narrowed. Only the
 * read step is overridden; construction and the other members come from DecimalAccessor.
 */
using System;
using App.Core;
using App.Resources;
using ConnectionPooling;

namespace App.Encryption
{
    internal class Int64Accessor : DecimalAccessor
    {
        internal const string footprint = "$Revision$";

        internal Int64Accessor(ColumnCollection mb, int size, ICredential endian, int columnIndex, int max, int sequence) : base(mb, size, endian, columnIndex, max, sequence)
        {
        }

        public override void readObjectAndIndicatorFrom(WireReader reader)
        {
            SspIndicator ind = reader.ReadIndicator();
            if (ind.isData() || ind == SspIndicator.kSSP_INDICATOR_UNKNOWN)
            {
                // decimal.ToInt64 truncates toward zero, so "12.9" is stored as 12, and text
                // outside the Int64 range throws OverflowException.
                dataValue.SetValue(decimal.ToInt64(decimal.Parse(reader.ReadDecimalText())));
                dataValue.ValueType = DataTypeCode.Int64;
            }
            else
            {
                if (ind == SspIndicator.kSSP_INDICATOR_NULL)
                {
                    dataValue.ValueType = DataTypeCode.DBNull;
                }
                else
                {
                    this.serviceError(null);
                }
            }
        }
    }
}
