// Stand-in for the Android API: a cursor over rows held in memory (the provider's query result).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.Database
{
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object[]> _rows;
        int _position = -1;

        internal RowCursor(string[] columns, IEnumerable<object[]> rows)
        {
            _columns = columns;
            _rows = rows.ToList();
        }

        public bool MoveToFirst()
        {
            _position = 0;
            return _rows.Count > 0;
        }

        public bool MoveToNext()
        {
            if (_position < _rows.Count)
                _position++;
            return _position < _rows.Count;
        }

        public int GetColumnIndex(string columnName)
        {
            return Array.IndexOf(_columns, columnName);
        }

        public string[] GetColumnNames()
        {
            return (string[])_columns.Clone();
        }

        object Value(int columnIndex)
        {
            if (_position < 0 || _position >= _rows.Count)
                throw new InvalidOperationException("Index " + _position + " requested, with a size of " + _rows.Count);
            if (columnIndex < 0 || columnIndex >= _columns.Length)
                throw new InvalidOperationException("Couldn't read row " + _position + ", col " + columnIndex + " from CursorWindow.");
            return _rows[_position][columnIndex];
        }

        /// <summary>
        /// Android's numbers of the types: null 0, integer 1, float 2, string 3, blob 4.
        /// </summary>
        public FieldType GetType(int columnIndex)
        {
            var value = Value(columnIndex);
            if (value == null) return (FieldType)0;
            if (value is byte[]) return (FieldType)4;
            if (value is long || value is int) return (FieldType)1;
            if (value is double || value is float) return (FieldType)2;
            return (FieldType)3;
        }

        public string GetString(int columnIndex)
        {
            var value = Value(columnIndex);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long GetLong(int columnIndex)
        {
            var value = Value(columnIndex);
            if (value == null) return 0;
            if (value is long l) return l;
            // A float or double value such as 3.5 fails this integer parse and gives 0, whereas
            // Android's cursor truncates it to 3.
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }

        public int GetInt(int columnIndex)
        {
            return (int)GetLong(columnIndex);
        }

        public float GetFloat(int columnIndex)
        {
            var value = Value(columnIndex);
            return value == null ? 0 : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public byte[] GetBlob(int columnIndex)
        {
            return Value(columnIndex) as byte[];
        }

        /// <summary>
        /// Closing does nothing, so reads after Close still work, whereas a closed Android cursor
        /// throws.
        /// </summary>
        public void Close()
        {
        }
    }
}
