using System;
using System.IO;
using System.Text.RegularExpressions;
using MELDADEX.APP.DB;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// A fresh database through the SQL Server stand-in: the store tables of stubs/, then the
	/// library's install (DatabaseAdminRms, action 2). Server and port come from AR_SQL_HOST and
	/// AR_SQL_PORT, the database's name from AR_SQL_DATABASE.
	/// </summary>
	public class Db
	{
		public string Name { get; private set; }

		public Db() : this(Environment.GetEnvironmentVariable("AR_SQL_DATABASE") ?? "artest")
		{
		}

		internal Db(string name, bool install = true)
		{
			Name = name;
			using (var master = new SqlDatabaseScope(ConnectionString("master")))
			{
				master.ExecuteNonQuery(master.Database.GetSqlStringCommand("DROP DATABASE IF EXISTS [" + name + "]"));
				master.ExecuteNonQuery(master.Database.GetSqlStringCommand("CREATE DATABASE [" + name + "]"));
			}
			using (var scope = Scope())
			{
				foreach (string batch in Regex.Split(File.ReadAllText("StoreTables.sql"), @"^\s*GO\s*$", RegexOptions.Multiline))
					if (batch.Trim().Length > 0)
						scope.ExecuteNonQuery(scope.Database.GetSqlStringCommand(batch));
				if (install)
					Admin().Execute(scope, 2);
			}
		}

		public static string ConnectionString(string database)
		{
			return String.Format("Server={0},{1};Database={2};User ID=sa;Password=sa;Encrypt=false",
				Environment.GetEnvironmentVariable("AR_SQL_HOST") ?? "localhost",
				Environment.GetEnvironmentVariable("AR_SQL_PORT") ?? "14333", database);
		}

		public SqlDatabaseScope Scope()
		{
			return new SqlDatabaseScope(ConnectionString(Name));
		}

		public static DatabaseAdminRms Admin()
		{
			return new DatabaseAdminRms(new ModuleDescriptor("AR"), 1);
		}

		/// <summary>
		/// Runs a statement of a test's own, with its values as parameters @p0, @p1, ...
		/// </summary>
		public object Scalar(string sql, params object[] values)
		{
			using (var scope = Scope())
			{
				var command = scope.Database.GetSqlStringCommand(sql);
				for (int i = 0; i < values.Length; i++)
					scope.Database.AddParameter(command, "@p" + i, values[i]);
				return scope.ExecuteScalar(command);
			}
		}
	}

	[CollectionDefinition("db")]
	public class DbCollection : ICollectionFixture<Db>
	{
	}
}
