using System.Collections.Generic;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// Kind of value a schema column shows.
	/// </summary>
	public enum rrTableColumnType
	{
		String,
		Code,
		Time,
		Bool,
		Decimal,
		Enum
	}

	/// <summary>
	/// The schema of a table for a grid: its name, title, key column and columns in the order added.
	/// </summary>
	public class rrTable
	{
		public readonly string Name;
		public readonly string Title;
		public readonly string Key;
		public readonly List<rrTableColumn> Columns = new List<rrTableColumn>();

		public rrTable(string name, string title, string key)
		{
			Name = name;
			Title = title;
			Key = key;
		}

		/// <summary>
		/// Appends the column and returns it, so relations can be added to it.
		/// </summary>
		public rrTableColumn AddColumn(rrTableColumn column)
		{
			Columns.Add(column);
			return column;
		}
	}

	/// <summary>
	/// One column of a table schema. Without a title the column has no label; without a type it is
	/// String. Mode 1: Source names the table the value is looked up in; mode 0: Source, when set,
	/// is the option list ("value=label" entries separated by ";").
	/// </summary>
	public class rrTableColumn
	{
		public readonly string Name;
		public readonly string Title;
		public readonly rrTableColumnType Type;
		public readonly int Mode;
		public readonly string Source;
		/// <summary>
		/// The relations added, by the field they show from the related table.
		/// </summary>
		public readonly Dictionary<string, rrTableRelation> Relations = new Dictionary<string, rrTableRelation>();

		public rrTableColumn(string name) : this(name, null) { }

		public rrTableColumn(string name, string title) : this(name, title, rrTableColumnType.String) { }

		public rrTableColumn(string name, string title, rrTableColumnType type) : this(name, title, type, 0, null) { }

		public rrTableColumn(string name, string title, rrTableColumnType type, int mode, string source)
		{
			Name = name;
			Title = title;
			Type = type;
			Mode = mode;
			Source = source;
		}

		/// <summary>
		/// Adds a relation: the column shows field of the related row (e.g. Number of AR_Account).
		/// </summary>
		public void AddRelation(string field, rrTableRelation relation)
		{
			Relations.Add(field, relation);
		}
	}

	/// <summary>
	/// Ties a column to a row of another table: Table's Key column equals this table's Field column.
	/// </summary>
	public class rrTableRelation
	{
		public readonly string Table;
		public readonly string Key;
		public readonly string Field;

		public rrTableRelation(string table, string key, string field)
		{
			Table = table;
			Key = key;
			Field = field;
		}
	}

	/// <summary>
	/// Registry of built table schemas by name, shared by the whole process.
	/// </summary>
	public static class TableSchema
	{
		private static readonly Dictionary<string, rrTable> _tables = new Dictionary<string, rrTable>();

		/// <summary>
		/// Returns null when no schema is registered under name.
		/// </summary>
		public static rrTable Get(string name)
		{
			lock (_tables)
				return _tables.TryGetValue(name, out rrTable table) ? table : null;
		}

		/// <summary>
		/// Registers table under name, in place of any schema registered there before.
		/// </summary>
		public static void Add(string name, rrTable table)
		{
			lock (_tables)
				_tables[name] = table;
		}
	}
}
