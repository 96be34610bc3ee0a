using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// What a list asks of a table: its name, key and code columns, a store parameter such as
	/// "storeID:28", the page size (MaxRecords, 0 for all rows), filters and sort order.
	/// </summary>
	public class rrTableQuery
	{
		public string Name { get; set; }
		public string Key { get; set; }
		public string Code { get; set; }
		public string Parameter { get; set; }
		public int MaxRecords { get; set; }
		public rrFilterConditionSql[] SystFilters { get; set; }
		public rrSortOrder[] SortOrder { get; set; }

		public rrTableQuery(string name, string key, string code)
		{
			Name = name;
			Key = key;
			Code = code;
		}
	}

	public class rrSortOrder
	{
		public string Field { get; set; }
		public bool Descending { get; set; }
	}

	/// <summary>
	/// StartsWith matches "value%", Contains "%value%", EndsWith "%value".
	/// </summary>
	public enum rrFilterComparisionOperator
	{
		StartsWith,
		Contains,
		EndsWith
	}

	public class rrFilterConditionSql
	{
		public string Field { get; set; }
		public rrFilterComparisionOperator Operator { get; set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// The columns, joins, filter, order and parameters of one select on the query's table, which
	/// the joins and columns name as A.
	/// </summary>
	public class rrSelectQuery
	{
		public string Select { get; set; }
		public string Join { get; set; }
		public string TableJoin { get; set; }
		public string Filter { get; set; }
		public string Order { get; set; }
		public SqlParamValue[] Parameters { get; set; }

		public rrSelectQuery(string select) : this(select, null, null)
		{
		}

		public rrSelectQuery(string select, string join, string tableJoin)
		{
			Select = select;
			Join = join;
			TableJoin = tableJoin;
		}
	}

	public class SqlParamValue
	{
		public string Name { get; set; }
		public object Value { get; set; }

		public SqlParamValue(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}

	/// <summary>
	/// Builds the T-SQL of a select: "SELECT select.Select FROM query.Name AS A select.Join", WHERE
	/// select.Filter and each of the query's SystFilters in parentheses, ORDER BY select.Order, else
	/// the query's sort order, else A.Key.
	/// Paging: the page size is query.MaxRecords (0: one page of all rows). BuildPaging takes the
	/// page number from param, or, with ID > 0, the page that holds that row; its first out value
	/// is that page number (0 when not paged) and its second the page size. It returns false when
	/// param is no page number or the row is not found. CountPages gives the number of pages.
	/// </summary>
	public class TableSelectBuilder
	{
		private readonly ISqlDatabaseScope scope;
		private readonly rrTableQuery query;
		private int page;

		public SqlCommand Command { get; private set; }

		public TableSelectBuilder(ISqlDatabaseScope scope, rrTableQuery query)
		{
			this.scope = scope;
			this.query = query;
		}

		public TableSelectBuilder(ISqlDatabaseScope scope, rrTableQuery query, bool list) : this(scope, query)
		{
		}

		public TableSelectBuilder(ISqlDatabaseScope scope, rrTableQuery query, int ID) : this(scope, query)
		{
		}

		public void BuildSelect(rrSelectQuery select)
		{
			Build(select, select.Select, null, BuildOrder(select));
		}

		public void BuildSingle(rrSelectQuery select, int ID)
		{
			Build(select, select.Select, "A." + query.Key + " = @ID", null);
			Command.Parameters.AddWithValue("@ID", ID);
		}

		public bool BuildPaging(rrSelectQuery select, int ID, string param, out int pageNumber, out int pageSize)
		{
			pageNumber = 0;
			pageSize = query.MaxRecords;
			page = 1;
			if (ID > 0)
			{
				Build(select, "A." + query.Key, null, BuildOrder(select));
				List<int> keys = new List<int>();
				using (SqlDataReader reader = scope.ExecuteReader(Command))
					while (reader.Read())
						keys.Add(Convert.ToInt32(reader[0]));
				if (!keys.Contains(ID))
					return false;
				if (pageSize > 0)
					page = keys.IndexOf(ID) / pageSize + 1;
			}
			else if (!String.IsNullOrEmpty(param) && !int.TryParse(param, out page) || page < 1)
				return false;

			string order = BuildOrder(select);
			if (pageSize > 0)
			{
				pageNumber = page;
				order += String.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", (page - 1) * pageSize, pageSize);
			}
			Build(select, select.Select, null, order);
			return true;
		}

		/// <summary>
		/// The number of pages; a page read short of the page size is the last one.
		/// </summary>
		public int CountPages(rrSelectQuery select, int rows)
		{
			if (query.MaxRecords <= 0)
				return 1;
			if (rows < query.MaxRecords)
				return page;
			SqlCommand command = Command;
			Build(select, "COUNT(*)", null, null);
			int count = Convert.ToInt32(scope.ExecuteScalar(Command));
			Command = command;
			return (count + query.MaxRecords - 1) / query.MaxRecords;
		}

		private string BuildOrder(rrSelectQuery select)
		{
			if (!String.IsNullOrEmpty(select.Order))
				return select.Order;
			return query.SortOrder != null ? SQLQuery.BuildOrder(query.SortOrder) : "A." + query.Key;
		}

		private void Build(rrSelectQuery select, string columns, string condition, string order)
		{
			Command = scope.Database.GetSqlStringCommand();
			List<string> where = new List<string>();
			if (!String.IsNullOrEmpty(select.Filter))
				where.Add(select.Filter);
			if (query.SystFilters != null)
				for (int i = 0; i < query.SystFilters.Length; i++)
				{
					rrFilterConditionSql filter = query.SystFilters[i];
					string format = filter.Operator == rrFilterComparisionOperator.Contains ? "%{0}%"
						: filter.Operator == rrFilterComparisionOperator.EndsWith ? "%{0}" : "{0}%";
					where.Add(String.Format("A.{0} LIKE @F{1}", filter.Field, i));
					Command.Parameters.AddWithValue("@F" + i, String.Format(format, filter.Value));
				}
			if (condition != null)
				where.Add(condition);
			if (select.Parameters != null)
				foreach (SqlParamValue parameter in select.Parameters)
					Command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);

			StringBuilder sql = new StringBuilder();
			sql.AppendFormat("SELECT {0} FROM {1} AS A {2}", columns, SQLQuery.WrapTableName(query.Name), select.Join);
			if (where.Count > 0)
				sql.Append(" WHERE (" + String.Join(") AND (", where) + ")");
			if (order != null)
				sql.Append(" ORDER BY " + order);
			Command.CommandText = sql.ToString();
		}
	}

	public static class SQLQuery
	{
		public static string WrapTableName(string name)
		{
			return "[" + name + "]";
		}

		public static string BuildOrder(rrSortOrder[] order)
		{
			List<string> fields = new List<string>();
			foreach (rrSortOrder item in order)
				fields.Add(item.Field + (item.Descending ? " DESC" : ""));
			return String.Join(", ", fields);
		}
	}

	public static class Helper
	{
		/// <summary>
		/// Creates #name on the scope's connection; it lasts until dropped or the connection closes.
		/// </summary>
		public static void CreateTempTable(ISqlDatabaseScope scope, string name, string columns)
		{
			scope.ExecuteNonQuery(scope.Database.GetSqlStringCommand("CREATE TABLE #" + name + " (" + columns + ")"));
		}

		public static void DropTempTable(ISqlDatabaseScope scope, string name)
		{
			scope.ExecuteNonQuery(scope.Database.GetSqlStringCommand("DROP TABLE #" + name));
		}
	}
}
