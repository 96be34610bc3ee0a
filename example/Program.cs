/*
 * Builds a throwaway database and runs the library against it in a fixed order. The master
 * connection drops and recreates the database and is closed first. A second scope on the new
 * database then loads the store tables and the library schema. Only then do the account, link,
 * ledger and aging calls run, all on that one scope.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.AR.DB;

namespace AR.Example
{
	/// <summary>
	/// Makes a fresh database with the store tables, installs the library's schema, then writes an
	/// account, links a store customer to it, posts a charge and a payment, and prints the
	/// account's net change, balance and aging line. The server comes from AR_SQL_HOST and
	/// AR_SQL_PORT, the database's name from AR_SQL_DATABASE.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			// The connection string ends with a semicolon and has no Database key, so each use
			// appends its own Database=. Host and port fall back to localhost and 14333 when the
			// variables are unset.
			string server = String.Format("Server={0},{1};User ID=sa;Password=sa;Encrypt=false;",
				Environment.GetEnvironmentVariable("AR_SQL_HOST") ?? "localhost",
				Environment.GetEnvironmentVariable("AR_SQL_PORT") ?? "14333");
			string name = Environment.GetEnvironmentVariable("AR_SQL_DATABASE") ?? "arexample";
			using (var master = new SqlDatabaseScope(server + "Database=master"))
			{
				master.ExecuteNonQuery(master.Database.GetSqlStringCommand("DROP DATABASE IF EXISTS [" + name + "]"));
				master.ExecuteNonQuery(master.Database.GetSqlStringCommand("CREATE DATABASE [" + name + "]"));
			}

			using (var scope = new SqlDatabaseScope(server + "Database=" + name))
			{
				// Splits the script at lines holding only GO, matched in upper case only here, and
				// skips the blank pieces around each separator.
				foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StoreTables.sql")), @"^\s*GO\s*$", RegexOptions.Multiline))
					if (batch.Trim().Length > 0)
						scope.ExecuteNonQuery(scope.Database.GetSqlStringCommand(batch));
				var admin = new DatabaseAdminRms(new ModuleDescriptor("AR"), 1);
				admin.Execute(scope, 2);
				// CurrentVersion reads through the scope that Execute stored, so it must come
				// after Execute; it shows 0.0 when no AR_Version row was written.
				Console.WriteLine("Schema installed, version {0}", admin.CurrentVersion);

				var accounts = new doAccount();
				var account = new dorAccount { Number = "C-100", Name = "Corner Cafe" };
				account.Address.EMail = "owner@cornercafe.example";
				accounts.Update(scope, new doaAccount(account));
				// Read back so the printed fields are the stored ones.
				account = accounts.Get(scope, account.ID);
				Console.WriteLine("Account {0}: {1} {2} <{3}>", account.ID, account.Number, account.Name, account.Address.EMail);

				// ExecuteScalar returns the SELECT's value because the INSERT yields no result
				// set; SCOPE_IDENTITY is numeric, hence Convert.ToInt32.
				var insert = scope.Database.GetSqlStringCommand(
					"INSERT INTO Customer (AccountNumber, FirstName, LastName) VALUES (@Number, @First, @Last); SELECT SCOPE_IDENTITY()");
				scope.Database.AddParameter(insert, "@Number", "S-7");
				scope.Database.AddParameter(insert, "@First", "Ana");
				scope.Database.AddParameter(insert, "@Last", "Silva");
				int customer = Convert.ToInt32(scope.ExecuteScalar(insert));
				new doAccountLink().Insert(scope, customer, AccountLinkType.Customer, account.ID);
				foreach (var link in new doAccountLink().GetList(scope, account.ID, false).Records)
					Console.WriteLine("Linked store customer {0}: {1} {2}", link.Number, link.FirstName, link.LastName);

				DateTime today = DateTime.Today;
				// The charge is 45 days old and the payment 5 days old, so the two fall at
				// different ages for the aging below.
				Post(scope, account.ID, "Charge", today.AddDays(-45), 100m);
				Post(scope, account.ID, "Payment", today.AddDays(-5), -40m);
				Console.WriteLine("Net change up to today: {0:0.00}", accounts.CalcNetChange(scope, account.ID, null, today, false));
				Console.WriteLine("Balance: {0:0.00}", accounts.Get(scope, account.ID).Balance);

				// The buffer is made on this scope before SelectAging and dropped after it,
				// filtered to this one account by @ID.
				doAccountList.CreateBuffer(scope, new rrTableQuery(doAccount.TABLE_NAME, "ID", "Number"), "A.ID = @ID", new SqlParamValue("@ID", account.ID));
				foreach (var aging in doAccountReport.SelectAging(scope, today, 30))
					Console.WriteLine("Aging of account {0} by 30 days: {1:0.00} | {2:0.00} | {3:0.00} | {4:0.00}", aging.ID, aging.Due1, aging.Due2, aging.Due3, aging.Due4);
				doAccountList.DropBuffer(scope);
			}
		}

		/// <summary>
		/// Posts one ledger entry of the account, due on its posting date, with its amount line.
		/// </summary>
		static void Post(SqlDatabaseScope scope, int account, string reference, DateTime date, decimal amount)
		{
			// CustomerID takes the account's ID, and Positive is false for a negative amount such
			// as the -40 payment.
			var entry = new dorAccountLedger { AccountID = account, CustomerID = account, PostingDate = date, DueDate = date, Reference = reference, Description = reference, CurrencyFactor = 1, Positive = amount > 0 };
			var doa = new doaAccountLedger(entry);
			doa.Detail = new dorAccountLedgerDetailBase[] { new dorAccountLedgerDetailBase { PostingDate = date, Reference = reference, Amount = amount, AmountLCY = amount, AmountACY = amount } };
			new doAccountLedger().Update(scope, doa);
			Console.WriteLine("Posted {0} of {1:0.00} on {2:yyyy-MM-dd}: entry {3}", reference, amount, date, entry.ID);
		}
	}
}
