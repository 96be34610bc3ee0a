/*
 * Builds accounts, ledger postings and statements inside a scope, then checks how
 * doAccountStatement finds, lists and prints statements and how doStatementBase gathers item
 * lines. It also checks how doAccountReport works out balances and aging from a buffered account
 * list. Postings go through doAccountLedger via Post, which writes one Entry detail line and, when
 * asked, one Application line. Items, sale and order lines, customers and catalog links are
 * inserted with raw SQL through the Db fixture. The last two tests check the ledger and statement
 * grid schemas with no database work.
 */
using System;
using System.Linq;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Statements, statement items, aging and the grid schemas, on postings made through
	/// doAccountLedger. Each test makes its own accounts, store numbers and document numbers.
	/// </summary>
	[Collection("db")]
	public class StatementTests
	{
		/// <summary>
		/// One generator shared by every test; Unique locks on it since Random is not thread-safe.
		/// </summary>
		static readonly Random Rnd = new Random();
		readonly Db db;

		public StatementTests(Db db)
		{
			this.db = db;
		}

		/// <summary>
		/// Six-digit numbers from 100000 to 899999 give each test its own store, account and
		/// document numbers, so other rows in the database are unlikely to match its filters.
		/// </summary>
		static int Unique()
		{
			lock (Rnd)
				return Rnd.Next(100000, 900000);
		}

		/// <summary>
		/// Saves an account through doAccount and returns the ID the save assigned; email goes on
		/// the account's address, and statementAddress, when given, takes its place on printed
		/// statements.
		/// </summary>
		static int AddAccount(SqlDatabaseScope scope, int store, string email = null, string statementAddress = null)
		{
			var account = new dorAccount { Number = "S" + Unique(), Name = "Statement test", StoreID = store, StatementAddress = statementAddress };
			account.Address.EMail = email;
			new doAccount().Update(scope, new doaAccount(account));
			return account.ID;
		}

		/// <summary>
		/// Posts one ledger entry whose posting date, due date, closing date and amount drive the
		/// item and aging checks; the customer is the account itself, and Positive follows the sign
		/// of amount.
		/// </summary>
		static void Post(SqlDatabaseScope scope, int account, int store, AccountDocumentType type, int document,
			DateTime posted, DateTime due, decimal amount, decimal applied = 0, DateTime? closed = null)
		{
			var entry = new dorAccountLedger { AccountID = account, CustomerID = account, StoreID = store, DocumentType = type,
				DocumentID = document, PostingDate = posted, DueDate = due, LedgerType = AccountLedgerType.Invoice,
				CurrencyFactor = 1, Positive = amount > 0, ClosingDate = closed, Reference = "R" + document };
			var lines = new[] { Line(AccountLedgerDetailType.Entry, posted, amount) };
			// An Application line is added only for a non-zero applied amount; for example, 100
			// with -20 applied leaves 80 open in the aging test.
			if (applied != 0)
				lines = lines.Append(Line(AccountLedgerDetailType.Application, posted, applied)).ToArray();
			new doAccountLedger().Update(scope, new doaAccountLedger(entry) { Detail = lines });
		}

		static dorAccountLedgerDetailBase Line(AccountLedgerDetailType type, DateTime posted, decimal amount)
		{
			// The same amount goes into all three currency amounts, matching the CurrencyFactor of
			// 1 set on the entry.
			return new dorAccountLedgerDetailBase { DetailType = type, PostingDate = posted, Amount = amount, AmountLCY = amount, AmountACY = amount };
		}

		static dorAccountStatement Statement(int account, int number, DateTime closing, decimal balance, bool voided = false)
		{
			// Statement 1 has no PreviousDate; later numbers get one a month before closing, which
			// GetPrint turns into StartingDate.
			return new dorAccountStatement { AccountID = account, Number = number, ClosingDate = closing, ClosingBalance = balance,
				PreviousDate = number > 1 ? closing.AddMonths(-1) : null, Voided = voided, LastUpdated = DateTime.Now };
		}

		[Fact]
		public void StatementInsertGetAndMarkPrint()
		{
			var closing = new DateTime(2030, 1, 31, 18, 0, 0);
			using (var scope = db.Scope())
			{
				int account = AddAccount(scope, 0);
				var statements = new doAccountStatement();
				// Statement 3 is voided, so the latest statement found for the account is number 2
				// even though 3 closes later.
				statements.Insert(scope, Statement(account, 1, closing.AddMonths(-1), 10m));
				statements.Insert(scope, Statement(account, 2, closing, 25.5m));
				var voided = Statement(account, 3, closing.AddMonths(1), 40m, true);
				statements.Insert(scope, voided);
				Assert.True(voided.ID > 0);

				// Given only the account, Get returns the latest statement that is not voided.
				var latest = statements.Get(scope, account);
				Assert.Equal(2, latest.Number);
				Assert.Equal(25.5m, latest.ClosingBalance);
				Assert.Equal(closing.AddMonths(-1), latest.PreviousDate);
				// Asking for the voided number gives null, and number 1 has no PreviousDate, as
				// Statement left it.
				Assert.Null(statements.Get(scope, account, 3));
				Assert.Null(statements.Get(scope, account, 1).PreviousDate);
				// Lookup by date matches the exact closing time, so the same day at midnight finds
				// nothing.
				Assert.Equal(latest.ID, statements.Get(scope, account, closing).ID);
				Assert.Null(statements.Get(scope, account, closing.Date));

				// Each MarkPrint adds one to PrintCount, so two calls on a new statement give 2.
				statements.MarkPrint(scope, latest.ID);
				statements.MarkPrint(scope, latest.ID);
				Assert.Equal(2, statements.Get(scope, account).PrintCount);
				// An account with no statements gives null rather than an empty record.
				Assert.Null(statements.Get(scope, AddAccount(scope, 0)));
			}
		}

		[Fact]
		public void StatementListByStoreListsStatementsOfThatStoresAccounts()
		{
			int store = Unique();
			using (var scope = db.Scope())
			{
				int mine = AddAccount(scope, store);
				int other = AddAccount(scope, store + 1);
				int linked = AddAccount(scope, store + 1);
				var guid = Guid.NewGuid();
				// linked belongs to store + 1, but its customer's SyncGuid is entered in
				// GlobalCatalog for store, and that entry pulls its statements into store's list
				// below.
				object customer = db.Scalar("INSERT INTO Customer (StoreID, SyncGuid) VALUES (@p0, @p1); SELECT SCOPE_IDENTITY()", store + 1, guid);
				db.Scalar("INSERT INTO AR_AccountLink (LinkID, LinkType, AccountID) VALUES (@p0, 1, @p1)", Convert.ToInt32(customer), linked);
				db.Scalar("INSERT INTO GlobalCatalog (TableName, StoreID, SyncGuid, IsActive) VALUES (@p0, @p1, @p2, 1)", "Customer", store, guid);
				var statements = new doAccountStatement();
				foreach (int account in new[] { linked, other, mine })
					statements.Insert(scope, Statement(account, 1, new DateTime(2030, 2, 28), 5m));

				// With a storeID parameter the list holds statements of accounts in that store
				// plus accounts reached through the catalog link; other, in store + 1 with no
				// link, is left out.
				var query = new rrTableQuery(doAccountStatement.TABLE_NAME, "ID", "Number") { Parameter = "storeID:" + store };
				var list = statements.GetList(scope, query, 0, null);
				Assert.Equal(new[] { mine, linked }, list.Records.Select(s => s.AccountID).OrderBy(i => i).ToArray());

				// Without a parameter no store filter applies, so accounts of both stores show.
				query.Parameter = null;
				var all = statements.GetList(scope, query, 0, null).Records.Select(s => s.AccountID).ToArray();
				Assert.Contains(mine, all);
				Assert.Contains(other, all);
			}
		}

		[Fact]
		public void StatementPrintListsTheDayWithAddressFallingBackToEmail()
		{
			// A random day of the month keeps this test's statements apart from other statements
			// listed for the same day.
			var day = new DateTime(2031, 3, Unique() % 28 + 1);
			using (var scope = db.Scope())
			{
				int byEmail = AddAccount(scope, 0, "pay@example.com");
				int byAddress = AddAccount(scope, 0, "x@example.com", "statements@example.com");
				var statements = new doAccountStatement();
				// The first account's statement closes at 20:00 of day; the second account has one
				// on day, a voided one, and one on the next day, and only the first of these three
				// is expected.
				statements.Insert(scope, Statement(byEmail, 1, day.AddHours(20), 1m));
				statements.Insert(scope, Statement(byAddress, 4, day, 2m));
				statements.Insert(scope, Statement(byAddress, 5, day, 3m, true));
				statements.Insert(scope, Statement(byAddress, 6, day.AddDays(1), 4m));

				var query = new rrTableQuery("AR_Account", "ID", "Number");
				// GetPrint is given 09:00 but matches both the 20:00 and the midnight closings, so
				// it selects by calendar day; filtering on the two accounts ignores statements
				// made elsewhere.
				var print = statements.GetPrint(scope, query, day.AddHours(9), 0, null)
					.Where(p => p.AccountID == byEmail || p.AccountID == byAddress).ToArray();
				Assert.Equal(2, print.Length);
				var first = print.Single(p => p.AccountID == byEmail);
				// With no StatementAddress the account's email is used; when one is set, it wins
				// over the email.
				Assert.Equal("pay@example.com", first.StatementAddress);
				Assert.Equal(day.AddHours(20), first.ClosingDate);
				var second = print.Single(p => p.AccountID == byAddress);
				Assert.Equal("statements@example.com", second.StatementAddress);
				Assert.Equal(4, second.Number);
				// StartingDate is the day after PreviousDate, which Statement set a month before
				// day.
				Assert.Equal(day.AddMonths(-1).AddDays(1), second.StartingDate);

				// The fourth GetPrint argument picks a delivery method: this account uses method
				// 1, so it is left out with 0 and is the only one of the three accounts listed
				// with 1.
				var post = new dorAccount { Number = "S" + Unique(), Name = "By post", StatementDelivery = (StatementDeliveryMethod)1 };
				new doAccount().Update(scope, new doaAccount(post));
				statements.Insert(scope, Statement(post.ID, 1, day, 6m));
				Assert.DoesNotContain(statements.GetPrint(scope, query, day, 0, null), p => p.AccountID == post.ID);
				Assert.Equal(new[] { post.ID }, statements.GetPrint(scope, query, day, 1, null)
					.Select(p => p.AccountID).Where(id => id == post.ID || id == byEmail || id == byAddress));
			}
		}

		[Fact]
		public void StatementItemsOfTransactionsAndOrders()
		{
			// All document numbers come from one random base, so the transaction, order, late and
			// old documents are distinct.
			int store = Unique(), transaction = Unique(), order = transaction + 1, late = transaction + 2, old = transaction + 3;
			var from = new DateTime(2030, 4, 1);
			var to = new DateTime(2030, 4, 30);
			// Items and the sale and order lines the postings point to are written with raw SQL
			// before the scope opens.
			int itemA = Convert.ToInt32(db.Scalar("INSERT INTO Item (ItemLookupCode, Description) VALUES (@p0, @p1); SELECT SCOPE_IDENTITY()", "A" + store, "Apple"));
			int itemB = Convert.ToInt32(db.Scalar("INSERT INTO Item (ItemLookupCode, Description) VALUES (@p0, @p1); SELECT SCOPE_IDENTITY()", "B" + store, "Bread"));
			const string entry = "INSERT INTO TransactionEntry (TransactionNumber, TransactionID, StoreID, ItemID, Quantity, Price, SalesTax) VALUES (@p0, @p0, @p1, @p2, @p3, @p4, @p5)";
			db.Scalar(entry, transaction, store, itemB, 2.5, 3.2m, 0.4m);
			db.Scalar(entry, transaction, store, itemA, 1.0, 1.5m, 0.1m);
			db.Scalar(entry, late, store, itemA, 9.0, 1m, 0m);
			db.Scalar(entry, old, store, itemB, 4.0, 2m, 0m);
			db.Scalar("INSERT INTO OrderEntry (OrderID, StoreID, ItemID, QuantityOnOrder, Price) VALUES (@p0, @p1, @p2, @p3, @p4)", order, store, itemA, 3.0, 7m);
			using (var scope = db.Scope())
			{
				int account = AddAccount(scope, store);
				// Only the transaction and the order are posted inside the from-to range; late is
				// posted the day after to, and old twenty days before from, falling due five days
				// before it.
				Post(scope, account, store, AccountDocumentType.Transaction, transaction, from.AddDays(4), to.AddDays(30), 10m);
				Post(scope, account, store, AccountDocumentType.Order, order, from.AddDays(9), to.AddDays(30), 21m);
				Post(scope, account, store, AccountDocumentType.Transaction, late, to.AddDays(1), to.AddDays(30), 9m);
				Post(scope, account, store, AccountDocumentType.Transaction, old, from.AddDays(-20), from.AddDays(-5), 8m);

				var statement = new doStatementBase();
				// Lines come grouped by document: the transaction's lines first, A before B though
				// B was inserted first, then the order line; late and old lie outside the range.
				var items = statement.GetRmsItems(scope, account, from, to, 0);
				Assert.Equal(new[] { transaction + ":A", transaction + ":B", order + ":A" },
					items.Select(i => i.TransactionNumber + ":" + i.ItemLookupCode.Substring(0, 1)).ToArray());
				var bread = items[1];
				Assert.Equal(itemB, bread.ItemID);
				Assert.Equal("Bread", bread.Description);
				Assert.Equal(2.5, bread.Quantity);
				Assert.Equal(3.2m, bread.Price);
				Assert.Equal(0.4m, bread.SalesTax);
				// The order line carries QuantityOnOrder as its quantity and a SalesTax of 0.
				Assert.Equal(3.0, items[2].Quantity);
				Assert.Equal(0m, items[2].SalesTax);

				// With the overdue flag only old is returned: it was posted before from and fell
				// due before it.
				var overdue = statement.GetRmsItems(scope, account, from, to, 0, true);
				Assert.Equal(new[] { old }, overdue.Select(i => i.TransactionNumber).ToArray());

				// Passing 1 instead of 0 leaves the order line out, giving only the transaction's
				// two items.
				var other = statement.GetRmsItems(scope, account, from, to, 1);
				Assert.Equal(new[] { itemA, itemB }, other.Select(i => i.ItemID).ToArray());
				Assert.All(other, i => Assert.Equal(transaction, i.TransactionNumber));
				// A null from drops the lower bound, so old's line joins the transaction's two for
				// 3; late still falls after to.
				Assert.Equal(3, statement.GetRmsItems(scope, account, null, to, 1).Count);
			}
		}

		[Fact]
		public void ReportSelectsAccountsWithBalanceAndAging()
		{
			var to = new DateTime(2030, 6, 30);
			using (var scope = db.Scope())
			{
				// quiet gets no postings and outside is kept out of the buffer, so only account
				// has amounts to report.
				int account = AddAccount(scope, 0), quiet = AddAccount(scope, 0), outside = AddAccount(scope, 0);
				// Relative to to: 100 with -20 applied is 10 days overdue, 30 is 40 days, 7 is 70
				// days and 5 is 100 days; 11 is closed, 13 falls due 25 days after to, and 50 is
				// posted after to.
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-40), to.AddDays(-10), 100m, -20m);
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-60), to.AddDays(-40), 30m);
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-90), to.AddDays(-70), 7m);
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-120), to.AddDays(-100), 5m);
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-120), to.AddDays(-100), 11m, 0, to.AddDays(-1));
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-5), to.AddDays(25), 13m);
				Post(scope, account, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(1), to.AddDays(-1), 50m);
				Post(scope, outside, 0, AccountDocumentType.Transaction, Unique(), to.AddDays(-40), to.AddDays(-10), 1m);

				var query = new rrTableQuery("AR_Account", "ID", "Number");
				// CreateBuffer fills the account buffer that SelectAccounts and SelectAging read,
				// limited by the filter to account and quiet, and returns how many rows it took.
				int count = doAccountList.CreateBuffer(scope, query, "A.ID IN (@A, @B)", new SqlParamValue("@A", account), new SqlParamValue("@B", quiet));
				Assert.Equal(2, count);

				var accounts = doAccountReport.SelectAccounts(scope, to);
				Assert.Equal(new[] { account, quiet }, accounts.Select(a => a.ID).OrderBy(i => i).ToArray());
				// The balance is 166: every entry amount posted by to, the closed 11 and the not
				// yet due 13 included, with the -20 application not taken off; the 50 posted after
				// to is left out.
				Assert.Equal(100m + 30m + 7m + 5m + 11m + 13m, accounts.Single(a => a.ID == account).Balance);
				// An account with no postings gets a null balance, not 0.
				Assert.Null(accounts.Single(a => a.ID == quiet).Balance);

				// Aging with 30-day buckets leaves out the closed and not yet due entries and
				// takes off the application: 80 at 10 days, 30 at 40, 7 at 70 and 5 at 100 land in
				// buckets one to four, and quiet has nothing to age.
				var aging = doAccountReport.SelectAging(scope, to, 30).Single();
				Assert.Equal(account, aging.ID);
				Assert.Equal(new[] { 80m, 30m, 7m, 5m }, new[] { aging.Due1, aging.Due2, aging.Due3, aging.Due4 });
				// With 50-day buckets, 10 and 40 days share the first (80 + 30 = 110), 70 falls in
				// the second and 100 in the third, so exactly twice the width starts the third
				// bucket and the fourth is 0.
				var wide = doAccountReport.SelectAging(scope, to, 50).Single();
				Assert.Equal(new[] { 110m, 7m, 5m, 0m }, new[] { wide.Due1, wide.Due2, wide.Due3, wide.Due4 });

				// Once the buffer is dropped, SelectAccounts has nothing to read and throws.
				doAccountList.DropBuffer(scope);
				Assert.ThrowsAny<Exception>(() => doAccountReport.SelectAccounts(scope, to));
			}
		}

		[Fact]
		public void LedgerSchemaHasColumnsLabelsRelationAndOptions()
		{
			// Build gives a new table on each call, unlike the statement schema below, which is
			// built once and registered.
			var table = tsAccountLedgerBase.Build();
			Assert.Equal("AR_LedgerEntry", table.Name);
			Assert.Equal("ID", table.Key);
			Assert.Equal(17, table.Columns.Count);
			Assert.NotSame(table, tsAccountLedgerBase.Build());

			var code = table.Columns.Single(c => c.Name == "CustomerCode");
			Assert.Equal(rrTableColumnType.Code, code.Type);
			Assert.Equal("AR_Account", code.Source);
			// The Number relation joins AR_Account on its ID to the ledger's CustomerID, so the
			// code column shows the account number.
			var relation = code.Relations["Number"];
			Assert.Equal(new[] { "AR_Account", "ID", "CustomerID" }, new[] { relation.Table, relation.Key, relation.Field });

			var document = table.Columns.Single(c => c.Name == "DocumentType");
			Assert.Equal(rrTableColumnType.Enum, document.Type);
			Assert.Equal("3=Transaction;4=Order", document.Source);
			Assert.Equal(MELDADEX.AR.Common.rhAccountLedger.Option.LedgerType(false), table.Columns.Single(c => c.Name == "LedgerType").Source);
			Assert.Equal(MELDADEX.APP.Common.rhSysRecord.Field.LastUpdated, table.Columns[0].Title);
			Assert.Equal(rrTableColumnType.Time, table.Columns.Single(c => c.Name == "DueDate").Type);
			// Three columns look up reason codes in mode 1.
			Assert.Equal(3, table.Columns.Count(c => c.Source == "AR_ReasonCode" && c.Mode == 1));
		}

		[Fact]
		public void StatementSchemaIsRegisteredOnce()
		{
			// Build returns the same instance each time and registers it under AR_Statement, where
			// TableSchema.Get finds it.
			var table = tsAccountStatement.Build();
			Assert.Same(table, tsAccountStatement.Build());
			Assert.Same(table, TableSchema.Get("AR_Statement"));
			Assert.Equal(new[] { "AccountID", "Number", "ClosingDate", "ClosingBalance", "PreviousDate", "PrintCount", "Voided", "FinChargeID" },
				table.Columns.Select(c => c.Name).ToArray());
			// Columns keep the order listed above, so index 3 is ClosingBalance and 6 is Voided.
			Assert.Equal(rrTableColumnType.Decimal, table.Columns[3].Type);
			Assert.Equal("Closing balance", table.Columns[3].Title);
			Assert.Equal(rrTableColumnType.Bool, table.Columns[6].Type);
		}
	}
}
