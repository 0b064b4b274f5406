// Stand-in for the Oracle client (Oracle.DataAccess.Client): the parameter and type names the
// project binds with. The work is handed on to Npgsql; see OracleCommand.cs.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Char,
        Date,
        Decimal,
        Double,
        Int32,
        NVarchar2,
        RefCursor,
        TimeStamp,
        Varchar2
    }

    public class OracleParameter : DbParameter
    {
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
        }

        public OracleParameter(string parameterName, OracleDbType oraType)
            : this(parameterName, oraType, ParameterDirection.Input)
        {
        }

        public OracleParameter(string parameterName, OracleDbType oraType, ParameterDirection direction)
            : this(parameterName, oraType, null, direction)
        {
        }

        public OracleParameter(string parameterName, OracleDbType oraType, object obj, ParameterDirection direction)
            : this(parameterName, oraType, 0, obj, direction)
        {
        }

        public OracleParameter(string parameterName, OracleDbType oraType, int size, object obj, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = oraType;
            Size = size;
            Value = obj;
            Direction = direction;
        }

        public override string ParameterName { get; set; }

        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;

        public override int Size { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override object Value { get; set; }

        public override DbType DbType { get; set; } = DbType.String;

        public override bool IsNullable { get; set; } = true;

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }

        /// <summary>The name as PostgreSQL placeholders use it: without the leading colon.</summary>
        internal string BareName => ParameterName.TrimStart(':');

        /// <summary>
        /// The value as the server receives it: untyped text, so that PostgreSQL converts it to
        /// the column's type the way Oracle converts implicitly. An empty string is a NULL, as in Oracle.
        /// </summary>
        internal object ServerValue
        {
            get
            {
                object v = Value is OracleValue ov ? ov.Value : Value;
                switch (v)
                {
                    case null:
                    case DBNull:
                        return DBNull.Value;
                    case string s:
                        return s.Length == 0 ? DBNull.Value : s;
                    case DateTime d:
                        return d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture);
                    case bool b:
                        return b ? "1" : "0";
                    default:
                        return Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// An output value as the Oracle client hands it back: a provider value whose ToString of a
    /// NULL is "null".
    /// </summary>
    public class OracleValue
    {
        public OracleValue(object value)
        {
            Value = value is DBNull ? null : value;
        }

        public object Value { get; }

        public override string ToString()
        {
            return Value == null ? "null" : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }
}
