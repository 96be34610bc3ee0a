using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// Reads columns by name and converts them; a NULL gives the type's default in Get*, null in
	/// GetNull* and "" in GetString.
	/// </summary>
	public class SmartDataReader : IDisposable
	{
		private readonly SqlDataReader reader;

		public SmartDataReader(SqlDataReader reader) : this(reader, null)
		{
		}

		public SmartDataReader(SqlDataReader reader, string tableName)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		/// <summary>
		/// Throws DBConcurrencyException when the batch changed no row or, when a row is expected,
		/// none comes back. A row that comes back is the current one.
		/// </summary>
		public void TestConcurrency(bool row = true)
		{
			if (reader.RecordsAffected == 0 || (row && !reader.Read()))
				throw new DBConcurrencyException();
		}

		private object Value(string name)
		{
			object value = reader[name];
			return value == DBNull.Value ? null : value;
		}

		public int GetInt32(string name) { return Convert.ToInt32(Value(name)); }
		public short GetInt16(string name) { return Convert.ToInt16(Value(name)); }
		public byte GetByte(string name) { return Convert.ToByte(Value(name)); }
		public bool GetBoolean(string name) { return Convert.ToBoolean(Value(name)); }
		public decimal GetDecimal(string name) { return Convert.ToDecimal(Value(name)); }
		public double GetDouble(string name) { return Convert.ToDouble(Value(name)); }
		public string GetString(string name) { return Convert.ToString(Value(name)); }
		public DateTime GetDateTime(string name) { return Convert.ToDateTime(Value(name)); }
		public byte[] GetTimeStamp(string name) { return (byte[])Value(name); }
		public string GetNullString(string name) { return (string)Value(name); }
		public DateTime? GetNullDateTime(string name) { return (DateTime?)Value(name); }
		public decimal? GetNullDecimal(string name) { return (decimal?)Value(name); }
		public int? GetNullInt32(string name) { return (int?)Value(name); }

		public T GetEnum<T>(string name) where T : struct
		{
			return (T)Enum.ToObject(typeof(T), GetInt32(name));
		}

		/// <summary>
		/// The looked-up text of a key: null when the key is 0 (no row to look up).
		/// </summary>
		public string GetLookup(string name, int id)
		{
			return id == 0 ? null : GetNullString(name);
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
