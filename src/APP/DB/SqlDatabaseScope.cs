using System;
using System.Data;
using System.Data.SqlClient;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// What the data objects need of a scope: its Database and the commands run on its connection.
	/// </summary>
	public interface ISqlDatabaseScope
	{
		SqlDatabase Database { get; }
		SqlDataReader ExecuteReader(SqlCommand command);
		int ExecuteNonQuery(SqlCommand command);
		object ExecuteScalar(SqlCommand command);
		object ExecuteScalar(CommandType commandType, string commandText);
	}

	/// <summary>
	/// Holds one open connection. Commands are cached on the data objects across scopes, so every
	/// Execute* first binds the command to this scope's connection.
	/// </summary>
	public class SqlDatabaseScope : ISqlDatabaseScope, IDisposable
	{
		public SqlConnection Connection { get; private set; }
		public SqlDatabase Database { get; private set; }

		public SqlDatabaseScope(string connectionString)
		{
			Connection = new SqlConnection(connectionString);
			Connection.Open();
			Database = new SqlDatabase(this);
		}

		public SqlDataReader ExecuteReader(SqlCommand command)
		{
			command.Connection = Connection;
			return command.ExecuteReader();
		}

		public int ExecuteNonQuery(SqlCommand command)
		{
			command.Connection = Connection;
			return command.ExecuteNonQuery();
		}

		public object ExecuteScalar(SqlCommand command)
		{
			command.Connection = Connection;
			return command.ExecuteScalar();
		}

		public object ExecuteScalar(CommandType commandType, string commandText)
		{
			SqlCommand command = Database.GetSqlStringCommand(commandText);
			command.CommandType = commandType;
			return ExecuteScalar(command);
		}

		public void Dispose()
		{
			Connection.Dispose();
		}
	}

	/// <summary>
	/// The scope's Database: makes text commands, adds and sets their parameters, and runs readers
	/// on the scope's connection.
	/// </summary>
	public class SqlDatabase
	{
		private readonly ISqlDatabaseScope scope;

		public SqlDatabase(ISqlDatabaseScope scope)
		{
			this.scope = scope;
		}

		public SqlCommand GetSqlStringCommand()
		{
			return new SqlCommand();
		}

		public SqlCommand GetSqlStringCommand(string query)
		{
			return new SqlCommand(query);
		}

		public SqlDataReader ExecuteReader(SqlCommand command)
		{
			return scope.ExecuteReader(command);
		}

		/// <summary>
		/// Adds a parameter typed from its value; null goes as a database NULL.
		/// </summary>
		public void AddParameter(SqlCommand command, string name, object value)
		{
			command.Parameters.AddWithValue(name, value ?? DBNull.Value);
		}

		public void SetParamValue(SqlCommand command, string name, int value)
		{
			command.Parameters[name].Value = value;
		}
	}
}
