using System;
using System.Data;
using System.Globalization;

namespace QuickDL
{
    /// <summary>
    /// Reads columns by name. DBNull, or a column that the reader doesn't have, gives the type's
    /// default; GetString gives the text of a value of any type.
    /// </summary>
    public class SmartDataReader
    {
        private readonly IDataReader _reader;

        public SmartDataReader(IDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public string GetString(string column)
        {
            object value = GetValue(column);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string column)
        {
            object value = GetValue(column);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(string column)
        {
            object value = GetValue(column);
            return value == null ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        private object GetValue(string column)
        {
            for (int i = 0; i < _reader.FieldCount; i++)
            {
                if (string.Equals(_reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                {
                    return _reader.IsDBNull(i) ? null : _reader.GetValue(i);
                }
            }
            return null;
        }
    }
}
