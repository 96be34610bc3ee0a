using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MELDADEX.APP.DB
{
	/// <summary>
	/// Names the module whose database objects an admin installs.
	/// </summary>
	public class ModuleDescriptor
	{
		public string Name { get; private set; }

		public ModuleDescriptor(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// Installs, uninstalls and upgrades a module's database objects: Execute runs the script that
	/// GetActionScript picks for an action. The installed version is kept in AR_Version.
	/// </summary>
	public abstract class DatabaseAdminBase
	{
		public ModuleDescriptor Module { get; private set; }
		public Version Version { get; private set; }
		protected SqlDatabaseScope Scope { get; private set; }

		protected DatabaseAdminBase(ModuleDescriptor module, Version version, object options)
		{
			Module = module;
			Version = version;
		}

		public abstract DatabaseAdminScriptBase GetActionScript(SqlDatabaseScope scope, int number);

		public void Execute(SqlDatabaseScope scope, int action)
		{
			Scope = scope;
			DatabaseAdminScriptBase script = GetActionScript(scope, action);
			if (script != null)
				script.Run(scope);
		}

		/// <summary>
		/// The version recorded by the last install or upgrade; 0.0 when there is none.
		/// </summary>
		public Version CurrentVersion
		{
			get
			{
				SqlCommand command = Scope.Database.GetSqlStringCommand(
					"IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE UPPER(TABLE_NAME) = 'AR_VERSION') " +
					"SELECT Version FROM AR_Version WHERE Module = @Module");
				Scope.Database.AddParameter(command, "@Module", Module.Name);
				object version = Scope.ExecuteScalar(command);
				return version == null ? new Version(0, 0) : new Version((string)version);
			}
		}
	}

	/// <summary>
	/// Runs the embedded scripts it gathered, in order, batch by batch: a line holding only GO
	/// ends a batch.
	/// </summary>
	public class DatabaseAdminScriptBase
	{
		protected DatabaseAdminBase Admin { get; private set; }
		private readonly List<string> scripts = new List<string>();

		public DatabaseAdminScriptBase(DatabaseAdminBase admin)
		{
			Admin = admin;
		}

		public void AddScript(Assembly assembly, string resourceName)
		{
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
				scripts.Add(reader.ReadToEnd());
		}

		public virtual void Run(SqlDatabaseScope scope)
		{
			foreach (string script in scripts)
				foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
					if (batch.Trim().Length > 0)
						scope.ExecuteNonQuery(scope.Database.GetSqlStringCommand(batch));
		}
	}

	/// <summary>
	/// Runs its scripts, then records the admin's version for the module.
	/// </summary>
	public class DatabaseAdminScriptInstall : DatabaseAdminScriptBase
	{
		public DatabaseAdminScriptInstall(DatabaseAdminBase admin) : base(admin)
		{
		}

		public override void Run(SqlDatabaseScope scope)
		{
			base.Run(scope);
			SqlCommand command = scope.Database.GetSqlStringCommand(
				"DELETE FROM AR_Version WHERE Module = @Module; " +
				"INSERT INTO AR_Version (Module, Version) VALUES (@Module, @Version)");
			scope.Database.AddParameter(command, "@Module", Admin.Module.Name);
			scope.Database.AddParameter(command, "@Version", Admin.Version.ToString());
			scope.ExecuteNonQuery(command);
		}
	}
}
