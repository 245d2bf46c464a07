// Stand-in for the Infragistics data source (Infragistics.Win.UltraWinDataSource), which cannot be had here: a table of rows of cell values.
using System.Collections.Generic;

namespace Infragistics.Win.UltraWinDataSource
{
    /// <summary>
    /// A table whose rows hold cell values by column index.
    /// </summary>
    public class UltraDataSource
    {
        public UltraDataRowsCollection Rows { get; } = new UltraDataRowsCollection();
    }

    /// <summary>
    /// The rows of an UltraDataSource.
    /// </summary>
    public class UltraDataRowsCollection : List<UltraDataRow>
    {
        /// <summary>
        /// Appends a row holding the given cell values.
        /// </summary>
        public UltraDataRow Add(object[] cellValues)
        {
            UltraDataRow row = new UltraDataRow(cellValues);
            Add(row);
            return row;
        }
    }

    /// <summary>
    /// One row: its cell values by column index.
    /// </summary>
    public class UltraDataRow
    {
        readonly object[] mValues;

        internal UltraDataRow(object[] values)
        {
            mValues = (object[])values.Clone();
        }

        public object this[int column]
        {
            get { return mValues[column]; }
            set { mValues[column] = value; }
        }
    }
}
