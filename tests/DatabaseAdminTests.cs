/*
 * Tests DatabaseAdminRms actions, each on a database of its own. These tests do not join the
 * shared collection. The internal Db constructor drops and recreates a database by name and loads
 * StoreTables.sql. The tests then run action 2 (install), action 3 (uninstall, by this test's
 * name) or action 4 (upgrade), and check the result with data objects and raw SQL.
 */
using System;
using System.Data.SqlClient;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Install, uninstall and upgrade through DatabaseAdminRms, each on a database of its own that
	/// holds the store tables.
	/// </summary>
	public class DatabaseAdminTests
	{
		static int AddAccount(Db db)
		{
			using (var scope = db.Scope())
			{
				var account = new dorAccount { Number = "A1", Name = "First" };
				new doAccount().Update(scope, new doaAccount(account));
				return account.ID;
			}
		}

		[Fact]
		public void InstallLeavesWorkingSchemaAndStartsEmptyAgain()
		{
			// With install false, the Execute call below is the first install. Running it again on
			// the same database empties the account table.
			var db = new Db("artest_install", false);
			using (var scope = db.Scope())
				Db.Admin().Execute(scope, 2);
			int id = AddAccount(db);
			using (var scope = db.Scope())
			{
				Assert.Equal("First", new doAccount().Get(scope, id).Name);
				Assert.Equal(1, doAccount.Count(scope));
				Db.Admin().Execute(scope, 2);
				Assert.Equal(0, doAccount.Count(scope));
			}
			// Install records version "1.1" for module AR in AR_Version.
			Assert.Equal("1.1", db.Scalar("SELECT Version FROM AR_Version WHERE Module = @p0", "AR"));
		}

		[Fact]
		public void UninstallRemovesSchema()
		{
			var db = new Db("artest_uninstall");
			using (var scope = db.Scope())
			{
				Db.Admin().Execute(scope, 3);
				// After uninstall the account table is gone, so even Count fails with a
				// SqlException.
				Assert.Throws<SqlException>(() => doAccount.Count(scope));
			}
			// The store tables from StoreTables.sql remain, and Customer can still be queried.
			Assert.Equal(0, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM Customer")));
		}

		[Fact]
		public void UpgradeFromVersion10RecordsVersion11()
		{
			var db = new Db("artest_upgrade");
			// Writes "1.0" as the recorded version before action 4, so the upgrade starts from
			// 1.0. CurrentVersion then reports 1.1.
			db.Scalar("UPDATE AR_Version SET Version = @p0", "1.0");
			var admin = Db.Admin();
			using (var scope = db.Scope())
			{
				admin.Execute(scope, 4);
				Assert.Equal(new Version(1, 1), admin.CurrentVersion);
			}
		}
	}
}
