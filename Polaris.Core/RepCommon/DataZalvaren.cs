/*
 * Wraps an IDataReader so that typed reads do not fail on a mismatched column type. Calls other
 * than the typed getters are forwarded unchanged to the inner reader. The numeric, boolean and
 * char getters go through _Get, which returns the stored object when it already has the requested
 * type and otherwise converts it with invariant culture. GetString formats dates itself,
 * GetDateTime maps NULL to DateTime.MaxValue, and GetGuid is passed straight through. The only
 * state is the inner reader, which Close and Dispose act on.
 */
using System;
using System.Data;
using System.Globalization;
using Npgsql;

namespace RepCommon
{
    // Lecteur tolérant posé sur un IDataReader : chaque Get* convertit la valeur de la colonne quel que soit son type
    // (GetString d'un bigint, d'une date ou d'un NULL, GetInt32 d'un bigint...) ; un NULL lu en nombre vaut 0,
    // en date DateTime.MaxValue (une fin sans borne : la collection la plus récente n'a pas de suivante).
    public class DataZalvaren : IDataReader
    {
        private readonly IDataReader _Reader;

        public DataZalvaren(IDataReader Reader)
        {
            _Reader = Reader;
        }

        // Code SQLSTATE de l'erreur PostgreSQL ("" si l'erreur ne vient pas du serveur).
        public static string CodeErreur(NpgsqlException Ex)
        {
            // A PostgresException carries the SQLSTATE. Any other NpgsqlException gives "", which
            // StringSQL.ReturnSqlCommonError classifies as NONE.
            return (Ex as PostgresException)?.SqlState ?? "";
        }

        private T _Get<T>(int i, Func<object, IFormatProvider, T> Convertir)
        {
            object v = _Reader.GetValue(i);
            // DBNull gives default(T): 0 for numbers, false for bool and '\0' for char. If the
            // provider already returns T, no conversion is done. Otherwise a bigint 5 read by
            // GetInt32 becomes 5 through Convert, and a value outside the target range throws
            // OverflowException.
            return v is DBNull ? default(T) : v is T ? (T)v : Convertir(v, CultureInfo.InvariantCulture);
        }

        public string GetString(int i)
        {
            object v = _Reader.GetValue(i);
            if (v is DBNull)
                return "";
            if (v is DateTime)
                return ((DateTime)v).ToString(_Reader.GetDataTypeName(i) == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
            // Invariant culture keeps a dot in numbers, so 12.5 gives "12.5" whatever the machine
            // culture.
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public long GetInt64(int i) => _Get(i, Convert.ToInt64);
        public int GetInt32(int i) => _Get(i, Convert.ToInt32);
        public short GetInt16(int i) => _Get(i, Convert.ToInt16);
        public byte GetByte(int i) => _Get(i, Convert.ToByte);
        public decimal GetDecimal(int i) => _Get(i, Convert.ToDecimal);
        public double GetDouble(int i) => _Get(i, Convert.ToDouble);
        public float GetFloat(int i) => _Get(i, Convert.ToSingle);
        public bool GetBoolean(int i) => _Get(i, Convert.ToBoolean);
        public char GetChar(int i) => _Get(i, Convert.ToChar);
        /// <summary>
        /// The NULL test comes first because _Get would return default(DateTime), which is
        /// DateTime.MinValue, instead of the open-ended MaxValue.
        /// </summary>
        public DateTime GetDateTime(int i) => _Reader.IsDBNull(i) ? DateTime.MaxValue : _Get(i, Convert.ToDateTime);
        public Guid GetGuid(int i) => _Reader.GetGuid(i);

        public object GetValue(int i) => _Reader.GetValue(i);
        public int GetValues(object[] values) => _Reader.GetValues(values);
        public bool IsDBNull(int i) => _Reader.IsDBNull(i);
        public object this[int i] => _Reader[i];
        public object this[string name] => _Reader[name];
        public int FieldCount => _Reader.FieldCount;
        public string GetName(int i) => _Reader.GetName(i);
        public int GetOrdinal(string name) => _Reader.GetOrdinal(name);
        public string GetDataTypeName(int i) => _Reader.GetDataTypeName(i);
        public Type GetFieldType(int i) => _Reader.GetFieldType(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _Reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _Reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public IDataReader GetData(int i) => _Reader.GetData(i);

        public bool Read() => _Reader.Read();
        public bool NextResult() => _Reader.NextResult();
        public int Depth => _Reader.Depth;
        public bool IsClosed => _Reader.IsClosed;
        public int RecordsAffected => _Reader.RecordsAffected;
        public DataTable GetSchemaTable() => _Reader.GetSchemaTable();
        public void Close() => _Reader.Close();
        public void Dispose() => _Reader.Dispose();
    }
}
