/*
 * Exercises the account data classes: accounts (insert, read with balances, update, delete), paged
 * and filtered account lists, links between accounts and store customers, and account managers.
 * Each test runs inside one using block around db.Scope(). It makes its own rows with the Add,
 * AddCustomer and AddManager helpers or with SQL text passed to db.Scalar using @p0, @p1
 * placeholders, then checks the results through the data classes and through direct SELECTs.
 * Concurrency is checked by keeping an older copy of a row and expecting DBConcurrencyException
 * when that copy is updated or deleted after a newer save.
 */
using System;
using System.Data;
using System.Linq;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Accounts, account lists, links to store customers and account managers, end to end. Every
	/// row made here carries a number or code starting "I5" (store 9051 for the store filter).
	/// </summary>
	[Collection("db")]
	public class AccountTests
	{
		readonly Db db;

		public AccountTests(Db db)
		{
			this.db = db;
		}

		static dorAccount Add(SqlDatabaseScope scope, string number, string name, int store = 0, int billing = 0)
		{
			// Company is "Co " plus the name, so "Beta Findme" gets Company "Co Beta Findme". The
			// EndsWith filter on Company in AccountListFindMatchesPatternsAndCapsRows relies on
			// that.
			var account = new dorAccount { Number = number, Name = name, StoreID = store, BillingAccount = billing, Company = "Co " + name };
			new doAccount().Update(scope, new doaAccount(account));
			return account;
		}

		int AddCustomer(string number, string first, int store, Guid guid)
		{
			// The address becomes "1 <first> Road", which AccountLinkGetListReadsLinkedCustomers
			// reads back as Address1. The StoreID and SyncGuid set here are what the store filter
			// test joins on.
			db.Scalar("INSERT INTO Customer (AccountNumber, FirstName, Address, City, StoreID, SyncGuid) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				number, first, "1 " + first + " Road", "Town", store, guid);
			// The new AutoID is found again by SyncGuid, so each caller passes a fresh GUID to
			// make this lookup hit exactly one row.
			return Convert.ToInt32(db.Scalar("SELECT AutoID FROM Customer WHERE SyncGuid = @p0", guid));
		}

		static rrTableQuery Query(string prefix, int max = 0, string parameter = null)
		{
			// The Number filter leaves Operator at its default. The paging tests rely on it
			// selecting every account whose number starts with the given prefix, for example all
			// three I5-PG rows when max is 0.
			return new rrTableQuery("AR_Account", "ID", "Number") {
				MaxRecords = max, Parameter = parameter,
				SystFilters = new[] { new rrFilterConditionSql { Field = "Number", Value = prefix } } };
		}

		[Fact]
		public void AccountInsertReadsBackIDAndStamp()
		{
			using (var scope = db.Scope())
			{
				int before = doAccount.Count(scope);
				var account = Add(scope, "I5-INS", "Inserted", 7);
				Assert.True(account.ID > 0);
				Assert.Equal(DataRecState.Unchanged, account.RecState);
				Assert.Equal(before + 1, doAccount.Count(scope));
				// The LastUpdated held by the object after Update must equal the stored column, so
				// the object's stamp is the one later updates compare against.
				Assert.Equal(account.LastUpdated, db.Scalar("SELECT LastUpdated FROM AR_Account WHERE ID = @p0", account.ID));
				Assert.Equal("Inserted", db.Scalar("SELECT Name FROM AR_Account WHERE ID = @p0 AND StoreID = @p1", account.ID, 7));
			}
		}

		[Fact]
		public void AccountGetReadsBillingAccountAndBalances()
		{
			using (var scope = db.Scope())
			{
				var billing = Add(scope, "I5-BILL", "Billing");
				var account = Add(scope, "I5-GET", "Getter", 0, billing.ID);
				// one entry of the account's own (a DetailType 5 line does not count), one billed to the other account
				int own = Convert.ToInt32(db.Scalar("INSERT INTO AR_LedgerEntry (LastUpdated, AccountID, CustomerID) VALUES (@p0, @p1, @p1); SELECT SCOPE_IDENTITY()", DateTime.Now, account.ID));
				int other = Convert.ToInt32(db.Scalar("INSERT INTO AR_LedgerEntry (LastUpdated, AccountID, CustomerID) VALUES (@p0, @p1, @p2); SELECT SCOPE_IDENTITY()", DateTime.Now, billing.ID, account.ID));
				// Amounts traced through the asserts below: Balance is 12.5, the own type-0 line,
				// because the DetailType 5 line of 2.5 is left out. CustomerBalance is 12.5 + 7 =
				// 19.5, which adds the line billed to the other account.
				db.Scalar("INSERT INTO AR_LedgerEntryDetail (LedgerEntryID, AccountID, DetailType, Amount) VALUES (@p0, @p1, 0, @p2), (@p0, @p1, 5, @p3), (@p4, @p5, 0, @p6)",
					own, account.ID, 12.5m, 2.5m, other, billing.ID, 7m);

				var read = new doAccount().Get(scope, account.ID);
				Assert.Equal("I5-BILL", read.BillingAccountCode);
				Assert.Equal("Billing", read.BillingAccountName);
				Assert.Equal(12.5m, read.Balance);
				Assert.Equal(19.5m, read.CustomerBalance);

				var record = read.GetRecord();
				Assert.Equal("I5-GET", record.Number);
				Assert.Equal("Billing", record.BillingAccountName);
				Assert.Equal(12.5m, record.Balance);
			}
		}

		[Fact]
		public void AccountUpdateRenewsStampAndRefusesStaleOne()
		{
			using (var scope = db.Scope())
			{
				var account = Add(scope, "I5-UPD", "Before");
				// Read before the update, so this copy keeps the old LastUpdated and serves as the
				// stale row further down.
				var stale = new doAccount().Get(scope, account.ID);
				DateTime first = account.LastUpdated;
				// Lets the clock move on, so the NotEqual check below cannot fail because both
				// stamps fell in the same tick.
				System.Threading.Thread.Sleep(20);
				account.Name = "After";
				account.RecState = DataRecState.Modified;
				new doAccount().Update(scope, new doaAccount(account));
				Assert.NotEqual(first, account.LastUpdated);
				Assert.Equal(DataRecState.Unchanged, account.RecState);
				Assert.Equal("After", new doAccount().Get(scope, account.ID).Name);

				stale.Name = "Lost";
				stale.RecState = DataRecState.Modified;
				// Both the update and the delete of the stale copy must be refused, and the
				// "After" check below shows neither changed the row.
				Assert.Throws<DBConcurrencyException>(() => new doAccount().Update(scope, new doaAccount(stale)));
				Assert.Throws<DBConcurrencyException>(() => new doAccount().Delete(scope, stale));
				Assert.Equal("After", new doAccount().Get(scope, account.ID).Name);
			}
		}

		[Fact]
		public void AccountDeleteRemovesRowAndLinks()
		{
			using (var scope = db.Scope())
			{
				var account = Add(scope, "I5-DEL", "Deleted");
				int customer = AddCustomer("I5-DELC", "Del", 1, Guid.NewGuid());
				new doAccountLink().Insert(scope, customer, AccountLinkType.Customer, account.ID);
				int before = doAccount.Count(scope);
				new doAccount().Delete(scope, account);
				Assert.Equal(before - 1, doAccount.Count(scope));
				Assert.Null(new doAccount().Get(scope, account.ID));
				// GetID gives 0 for the customer once its account is deleted, so deleting an
				// account also removes its links.
				Assert.Equal(0, new doAccountLink().GetID(scope, customer, AccountLinkType.Customer));
			}
		}

		[Fact]
		public void AccountListGetGivesPageAndPagingNumbers()
		{
			using (var scope = db.Scope())
			{
				// Three accounts at two per page give two pages: page "1" holds PG1 and PG2, and
				// page "2" holds only PG3.
				var third = new[] { "1", "2", "3" }.Select(n => Add(scope, "I5-PG" + n, "Page " + n)).ToArray()[2];
				var page = doAccountList.Get(scope, Query("I5-PG", 2), 0, "2");
				Assert.Equal("I5-PG3", page.Records.Single().Number);
				Assert.Equal(2, page.Pages);
				Assert.Equal(2, page.PageSize);
				page = doAccountList.Get(scope, Query("I5-PG", 2), 0, "1");
				Assert.Equal(new[] { "I5-PG1", "I5-PG2" }, page.Records.Select(r => r.Number));
				Assert.Equal(2, page.Pages);
				// With an ID and no page string, the page containing that ID is returned, here
				// page 2 with PG3.
				page = doAccountList.Get(scope, Query("I5-PG", 2), third.ID, null);
				Assert.Equal("I5-PG3", page.Records.Single().Number);
				// MaxRecords 0 means no page limit, so all three rows come back in one list.
				Assert.Equal(3, doAccountList.Get(scope, Query("I5-PG"), 0, null).Records.Length);
				// A page string that is not a number gives null rather than an empty page.
				Assert.Null(doAccountList.Get(scope, Query("I5-PG", 2), 0, "x"));
			}
		}

		[Fact]
		public void AccountListFindMatchesPatternsAndCapsRows()
		{
			using (var scope = db.Scope())
			{
				Add(scope, "I5-FND1", "Alpha Findme");
				Add(scope, "I5-FND2", "Beta Findme");
				Add(scope, "I5-FND3", "Gamma");
				Func<rrFilterComparisionOperator, string, string, int, string[]> find = (op, field, value, max) =>
					doAccountList.Find(scope, new rrTableQuery("AR_Account", "ID", "Number") { MaxRecords = max,
						SystFilters = new[] { new rrFilterConditionSql { Field = field, Operator = op, Value = value } } })
					.Records.Select(r => r.Number).ToArray();
				var prefix = rrFilterComparisionOperator.StartsWith;
				Assert.Equal(new[] { "I5-FND1", "I5-FND2", "I5-FND3" }, find(prefix, "Number", "I5-FND", 0));
				Assert.Equal(new[] { "I5-FND1", "I5-FND2" }, find(rrFilterComparisionOperator.Contains, "Number", "Findm", 0));
				Assert.Equal(new[] { "I5-FND2" }, find(rrFilterComparisionOperator.EndsWith, "Company", "Beta Findme", 0));
				// A max of 2 keeps the first two rows in Number order.
				Assert.Equal(new[] { "I5-FND1", "I5-FND2" }, find(prefix, "Number", "I5-FND", 2));
				// Both filters must match: EndsWith "2" and the I5-FND prefix leave only I5-FND2.
				Assert.Equal(new[] { "I5-FND2" }, doAccountList.Find(scope, new rrTableQuery("AR_Account", "ID", "Number") { SystFilters = new[] {
					new rrFilterConditionSql { Field = "Number", Operator = rrFilterComparisionOperator.EndsWith, Value = "2" },
					new rrFilterConditionSql { Field = "Number", Operator = prefix, Value = "I5-FND" } } }).Records.Select(r => r.Number));
				// the row cap ends with the command
				Assert.Equal(3, find(prefix, "Number", "I5-FND", 0).Length);
			}
		}

		[Fact]
		public void AccountListSelectAndGetIndexesTakeCallersFilter()
		{
			using (var scope = db.Scope())
			{
				var billing = Add(scope, "I5-SELB", "Sel billing");
				var a = Add(scope, "I5-SEL1", "Sel one", 0, billing.ID);
				Add(scope, "I5-SEL2", "Sel two");
				var query = new rrTableQuery("AR_Account", "ID", "Number");
				// A is the account and B its billing account. SEL1 is the only account whose
				// billing account is SELB, because SEL2 and SELB have none.
				const string filter = "A.Number LIKE @N AND B.Number = @B";
				var values = new[] { new SqlParamValue("@N", "I5-SEL%"), new SqlParamValue("@B", "I5-SELB") };
				// The caller's SQL filter and its own @ parameters are passed through unchanged,
				// so Select and GetIndexes must accept named parameters besides the query's own.
				var row = doAccountList.Select(scope, query, filter, values).Single();
				Assert.Equal(a.ID, row.ID);
				Assert.Equal("I5-SELB", row.BillingAccountCode);
				Assert.Equal(new[] { a.ID }, doAccountList.GetIndexes(scope, query, filter, values));
			}
		}

		[Fact]
		public void AccountListStoreParameterLimitsToStoreAndItsCustomers()
		{
			using (var scope = db.Scope())
			{
				// Store 9051 setup: ST1 belongs to the store directly. ST2 and ST3 are in store 1
				// but linked to customers, ST4 has no link, and only ST2's customer is active in
				// 9051's catalog.
				var own = Add(scope, "I5-ST1", "In store", 9051);
				var linked = Add(scope, "I5-ST2", "Linked active", 1);
				var inactive = Add(scope, "I5-ST3", "Linked inactive", 1);
				Add(scope, "I5-ST4", "Elsewhere", 1);
				Guid active = Guid.NewGuid(), off = Guid.NewGuid();
				new doAccountLink().Insert(scope, AddCustomer("I5-STC1", "Act", 1, active), AccountLinkType.Customer, linked.ID);
				new doAccountLink().Insert(scope, AddCustomer("I5-STC2", "Off", 1, off), AccountLinkType.Customer, inactive.ID);
				// The catalog rows are tied to the customers by SyncGuid, so the active GUID marks
				// STC1 active in store 9051 and the off GUID marks STC2 inactive.
				db.Scalar("INSERT INTO GlobalCatalog (TableName, StoreID, SyncGuid, IsActive) VALUES (@p0, @p1, @p2, 1), (@p0, @p1, @p3, 0)", "Customer", 9051, active, off);

				// The expected rows are the store's own account and the account linked to an
				// active customer. ST3 drops out through IsActive 0, and ST4 drops out because it
				// has no link.
				var expected = new[] { own.ID, linked.ID };
				Assert.Equal(expected, doAccountList.Get(scope, Query("I5-ST", 0, "storeID:9051"), 0, null).Records.Select(r => r.ID));
				var query = new rrTableQuery("AR_Account", "ID", "Number") { Parameter = "storeID:9051" };
				Assert.Equal(expected, doAccountList.Select(scope, query, null).Select(r => r.ID));
				Assert.Equal(expected, doAccountList.GetIndexes(scope, query, null));
				var own1 = new[] { new SqlParamValue("@N", "I5-ST1") };
				// A caller filter narrows the store-limited rows further, so only ST1 is left.
				Assert.Equal(new[] { own.ID }, doAccountList.Select(scope, query, "A.Number = @N", own1).Select(r => r.ID));
				Assert.Equal(new[] { own.ID }, doAccountList.GetIndexes(scope, query, "A.Number = @N", own1));
			}
		}

		[Fact]
		public void AccountLinkInsertByKeyAndGuidMovesAndFinds()
		{
			using (var scope = db.Scope())
			{
				var first = Add(scope, "I5-LNK1", "Link one");
				var second = Add(scope, "I5-LNK2", "Link two");
				Guid guid = Guid.NewGuid();
				int byKey = AddCustomer("I5-LNKC1", "Key", 3, Guid.NewGuid());
				AddCustomer("I5-LNKC2", "Guid", 3, guid);
				var keyLinks = new doAccountLink();
				var guidLinks = new doAccountLink();

				keyLinks.Insert(scope, byKey, AccountLinkType.Customer, first.ID);
				Assert.Equal(first.ID, keyLinks.GetID(scope, byKey, AccountLinkType.Customer));
				// Inserting a link for a key that is already linked moves it to the new account.
				// The COUNT below confirms the old row is replaced rather than duplicated.
				keyLinks.Insert(scope, byKey, AccountLinkType.Customer, second.ID);
				Assert.Equal(second.ID, keyLinks.GetID(scope, byKey, AccountLinkType.Customer));
				Assert.Equal(1, Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM AR_AccountLink WHERE LinkID = @p0", byKey)));

				guidLinks.Insert(scope, guid, AccountLinkType.Customer, first.ID);
				Assert.Equal(first.ID, guidLinks.GetID(scope, guid, AccountLinkType.Customer));
				guidLinks.Insert(scope, guid, AccountLinkType.Customer, second.ID);
				Assert.Equal(second.ID, guidLinks.GetID(scope, guid, AccountLinkType.Customer));

				// Keys that were never linked give 0, whether they are int or GUID.
				Assert.Equal(0, keyLinks.GetID(scope, -7, AccountLinkType.Customer));
				Assert.Equal(0, guidLinks.GetID(scope, Guid.NewGuid(), AccountLinkType.Customer));

				// one instance takes an int key after a GUID and the other way round
				Assert.Equal(second.ID, keyLinks.GetID(scope, guid, AccountLinkType.Customer));
				// A delete by GUID through the instance last used with int keys removes the link,
				// and the other instance then sees 0.
				keyLinks.Delete(scope, guid, AccountLinkType.Customer);
				Assert.Equal(0, guidLinks.GetID(scope, guid, AccountLinkType.Customer));
				guidLinks.Insert(scope, byKey, AccountLinkType.Customer, first.ID);
				Assert.Equal(first.ID, guidLinks.GetID(scope, byKey, AccountLinkType.Customer));
			}
		}

		[Fact]
		public void AccountLinkGetListReadsLinkedCustomers()
		{
			using (var scope = db.Scope())
			{
				var account = Add(scope, "I5-GL", "Listed");
				var links = new doAccountLink();
				// Zed is linked first, in store 12, and Ann second, in store 11. The list still
				// comes back in customer Number order, GLC1 before GLC2.
				links.Insert(scope, AddCustomer("I5-GLC2", "Zed", 12, Guid.NewGuid()), AccountLinkType.Customer, account.ID);
				int customer = AddCustomer("I5-GLC1", "Ann", 11, Guid.NewGuid());
				links.Insert(scope, customer, AccountLinkType.Customer, account.ID);

				var list = links.GetList(scope, account.ID, false).Records;
				Assert.Equal(new[] { "I5-GLC1", "I5-GLC2" }, list.Select(l => l.Number));
				// The list IDs are 1 and 2 in row order, not database keys; the customer key is in
				// LinkID.
				Assert.Equal(new[] { 1, 2 }, list.Select(l => l.ID));
				Assert.Equal(customer, list[0].LinkID);
				Assert.Equal(account.ID, list[0].AccountID);
				Assert.Equal("Ann", list[0].FirstName);
				Assert.Equal("1 Ann Road", list[0].Address.Address1);
				Assert.Equal(new[] { 11, 12 }, list.Select(l => l.StoreID));
			}
		}

		[Fact]
		public void AccountLinkDeleteRemovesAndRefusesMissingLink()
		{
			using (var scope = db.Scope())
			{
				var account = Add(scope, "I5-LD", "Unlinked");
				int customer = AddCustomer("I5-LDC", "Gone", 4, Guid.NewGuid());
				var links = new doAccountLink();
				links.Insert(scope, customer, AccountLinkType.Customer, account.ID);
				links.Delete(scope, customer, AccountLinkType.Customer);
				Assert.Equal(0, links.GetID(scope, customer, AccountLinkType.Customer));
				// Deleting a link that no longer exists is refused with DBConcurrencyException,
				// not ignored.
				Assert.Throws<DBConcurrencyException>(() => links.Delete(scope, customer, AccountLinkType.Customer));
			}
		}

		static dorAccountManager AddManager(SqlDatabaseScope scope, string code, int? login)
		{
			// LoginID is nullable, and the tests store both a number and null. DetailName.Last is
			// set separately and read back by Get and GetList.
			var manager = new dorAccountManager { Code = code, Name = "Manager " + code, LoginID = login, EMail = code + "@example.org" };
			manager.DetailName.Last = "Last " + code;
			new doAccountManager().Update(scope, manager);
			return manager;
		}

		[Fact]
		public void ManagerInsertAndGetReadItBack()
		{
			using (var scope = db.Scope())
			{
				var manager = AddManager(scope, "I5-M1", 41);
				Assert.True(manager.ID > 0);
				Assert.NotNull(manager.TimeStamp);
				var read = new doAccountManager().Get(scope, manager.ID);
				Assert.Equal("Manager I5-M1", read.Name);
				Assert.Equal("Last I5-M1", read.DetailName.Last);
				Assert.Equal(41, read.LoginID);
				// The TimeStamp saved by Update matches the one Get reads, so either object can
				// serve as the current version.
				Assert.Equal(manager.TimeStamp, read.TimeStamp);
			}
		}

		[Fact]
		public void ManagerUpdateRenewsTimeStampAndRefusesStaleOne()
		{
			using (var scope = db.Scope())
			{
				var manager = AddManager(scope, "I5-M2", 42);
				var read = new doAccountManager().Get(scope, manager.ID);
				// The stamp is a byte array, and the NotEqual below compares its contents, so
				// Update must replace it with different bytes.
				byte[] first = read.TimeStamp;
				read.Name = "Renamed";
				read.RecState = DataRecState.Modified;
				new doAccountManager().Update(scope, read);
				Assert.NotEqual(first, read.TimeStamp);
				// A rename leaves the other columns as they were, for example LoginID stays 42.
				Assert.Equal(42, Convert.ToInt32(db.Scalar("SELECT LoginID FROM AR_AccountManager WHERE ID = @p0", manager.ID)));
				Assert.Equal("Renamed", new doAccountManager().Get(scope, manager.ID).Name);

				// manager still holds the stamp from its insert, which the update through read has
				// replaced, so it is now stale.
				manager.Name = "Lost";
				manager.RecState = DataRecState.Modified;
				Assert.Throws<DBConcurrencyException>(() => new doAccountManager().Update(scope, manager));
				Assert.Throws<DBConcurrencyException>(() => new doAccountManager().Delete(scope, manager));
				Assert.Equal("Renamed", new doAccountManager().Get(scope, manager.ID).Name);
			}
		}

		[Fact]
		public void ManagerGetListGivesOneOrAll()
		{
			using (var scope = db.Scope())
			{
				var one = AddManager(scope, "I5-M3", null);
				var two = AddManager(scope, "I5-M4", 44);
				// A nonzero ID gives just that manager, while 0 gives every manager. A null
				// LoginID comes back as null, not 0.
				var single = new doAccountManager().GetList(scope, null, two.ID, null).Records.Single();
				Assert.Equal("I5-M4", single.Code);
				Assert.Equal(44, single.LoginID);
				var all = new doAccountManager().GetList(scope, null, 0, null).Records;
				Assert.Contains(all, m => m.ID == one.ID && m.LoginID == null && m.DetailName.Last == "Last I5-M3");
			}
		}

		[Fact]
		public void ManagerDeleteRemovesRow()
		{
			using (var scope = db.Scope())
			{
				var manager = AddManager(scope, "I5-M5", null);
				new doAccountManager().Delete(scope, manager);
				// After Delete, Get gives null for the removed ID.
				Assert.Null(new doAccountManager().Get(scope, manager.ID));
			}
		}
	}
}
