/*
 * Tests run the store data-access helpers against a shared database for transactions, audit
 * entries, receipt lookups, customer accounts, balances, receivables, payments, customer inserts,
 * optical contacts and optical orders. Each test seeds its own rows through Id, Customer or
 * Contact, calls the code under test inside db.Scope(), and then checks either the returned
 * objects or the tables, which it queries directly through db.Scalar. Some of these table checks
 * run after the using block has ended. Values bind by position as @p0, @p1 and so on.
 */
using System;
using System.Linq;
using MELDADEX.APP.DB;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Store document, customer and optical jobs on the store tables of stubs/, each on rows of its
	/// own (numbers starting 10 or "I10").
	/// </summary>
	[Collection("db")]
	public class StoreTests
	{
		/// <summary>
		/// Database fixture that xUnit passes to the constructor, shared by every test in the "db"
		/// collection.
		/// </summary>
		private readonly Db db;

		public StoreTests(Db db)
		{
			this.db = db;
		}

		/// <summary>
		/// Appends a SCOPE_IDENTITY select to the same batch, so one round trip runs the insert and
		/// returns the identity it generated. Some callers discard the result and use it only to
		/// run an insert.
		/// </summary>
		int Id(string sql, params object[] values)
		{
			return Convert.ToInt32(db.Scalar(sql + "; SELECT CAST(SCOPE_IDENTITY() AS int)", values));
		}

		int Customer(int id, decimal balance, decimal closingBalance, DateTime closingDate)
		{
			// The account number is "I10-" plus the ID, so 1020 gives "I10-1020", which GetAccount
			// must return below. Each call stores a fresh SyncGuid.
			return Id("INSERT INTO Customer (ID, AccountNumber, AccountBalance, LastClosingBalance, LastClosingDate, SyncGuid) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				id, "I10-" + id, balance, closingBalance, closingDate, Guid.NewGuid());
		}

		object CustomerValue(string column, int id)
		{
			// The column name is concatenated because SQL parameters cannot name columns. Every
			// caller passes a literal column name.
			return db.Scalar("SELECT " + column + " FROM Customer WHERE ID = @p0", id);
		}

		[Fact]
		public void TransactionIsInsertedReadAndPosted()
		{
			// Each field gets a distinct value, so any two columns swapped in the mapping make the
			// comparison below fail.
			var dor = new dorTransaction { UserID = 7, PostingDate = new DateTime(2024, 3, 5), CustomerID = 1010, OrderID = 11,
				DocumentType = (TransactionDocType)3, DocumentID = 12, Amount = 99.5m, Balance = 40.25m, BatchNumber = 13,
				CashierID = 14, TenderID = 15, ReceivableID = 16, Reference = "I10-T" };
			using (var scope = db.Scope())
			{
				var transactions = new doTransaction();
				transactions.Insert(scope, dor);
				Assert.True(dor.ID > 0);
				// Insert must fill in the new ID and leave the record marked Unchanged.
				Assert.Equal(DataRecState.Unchanged, dor.RecState);
				var read = transactions.Get(scope, dor.ID);
				// A fresh insert reads back with status 0 and no PostedDate.
				Assert.Equal(new object[] { 7, new DateTime(2024, 3, 5), 1010, 11, (TransactionDocType)3, 12, 99.5m, 40.25m, 13, 14, 15, 16, "I10-T", (TransactionStatus)0 },
					new object[] { read.UserID, read.PostingDate, read.CustomerID, read.OrderID, read.DocumentType, read.DocumentID, read.Amount, read.Balance,
						read.BatchNumber, read.CashierID, read.TenderID, read.ReceivableID, read.Reference, read.Status });
				Assert.Null(read.PostedDate);

				// Post is static and takes only the ID, so the row is reread through a new
				// instance. The five-minute window allows for clock difference between the
				// database server and this machine.
				doTransaction.Post(scope, dor.ID);
				read = new doTransaction().Get(scope, dor.ID);
				Assert.Equal(TransactionStatus.Posted, read.Status);
				Assert.InRange(read.PostedDate.Value, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
				// An ID that does not exist reads back as null rather than throwing.
				Assert.Null(transactions.Get(scope, -1));
			}
		}

		[Fact]
		public void AuditEntryReadsBackIdAndServerTime()
		{
			var dor = new dorAuditEntry { UserID = 1011, StoreID = 3, StoreUserID = 4 };
			int id;
			using (var scope = db.Scope())
				id = doAuditEntry.Insert(scope, dor);
			Assert.Equal(dor.ID, id);
			Assert.InRange(dor.TimeStamp, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
			Assert.Equal(1011, db.Scalar("SELECT UserID FROM AR_AuditEntry WHERE ID = @p0 AND StoreID = 3 AND StoreUserID = 4", dor.ID));
		}

		[Fact]
		public void ReceiptNumbersGiveOrderAndTransactionOrZero()
		{
			// R0 has a transaction but no order, so the order lookup for R0 gives 0. R2 has
			// neither, so the transaction lookup gives 0.
			Id("INSERT INTO [Transaction] (ReceiptNumber) VALUES (@p0)", "I10-R0");
			int order = Id("INSERT INTO [Order] (ReceiptNumber) VALUES (@p0)", "I10-R1");
			int transaction = Id("INSERT INTO [Transaction] (ReceiptNumber) VALUES (@p0)", "I10-R1");
			using (var scope = db.Scope())
			{
				Assert.Equal(order, doRmsV3Helper.ReceiptNumberToOrderID(scope, "I10-R1"));
				Assert.Equal(transaction, doRmsV3Helper.ReceiptNumberToTransactionID(scope, "I10-R1"));
				Assert.Equal(0, doRmsV3Helper.ReceiptNumberToOrderID(scope, "I10-R0"));
				Assert.Equal(0, doRmsV3Helper.ReceiptNumberToTransactionID(scope, "I10-R2"));
			}
		}

		[Fact]
		public void CustomerAccountIsReadAndLinkedByIdOrSyncGuid()
		{
			Customer(1020, 0, 0, DateTime.Today);
			var guid = Guid.NewGuid();
			// Customer 1021 has no account number, so GetAccount returns "" for it.
			Id("INSERT INTO Customer (ID, SyncGuid) VALUES (@p0, @p1)", 1021, guid);
			using (var scope = db.Scope())
			{
				Assert.Equal("I10-1020", doRmsCustomer.GetAccount(scope, 1020));
				Assert.Equal("", doRmsCustomer.GetAccount(scope, 1021));
				// The last argument picks the CustomText column: 2 writes CustomText2 and 5 writes
				// CustomText5. The second call finds its customer by SyncGuid.
				doRmsCustomer.LinkAccount(scope, 1020, "A-1020", 2);
				doRmsCustomer.LinkAccount(scope, guid, "A-1021", 5);
				// Slots 0 and 6 do not throw, and they leave CustomText1 to CustomText5 as the
				// check below expects, while LastUpdated is set.
				doRmsCustomer.LinkAccount(scope, 1020, "A-0", 0);
				doRmsCustomer.LinkAccount(scope, 1020, "A-6", 6);
			}
			Assert.Equal("A-1020", CustomerValue("CustomText2", 1020));
			Assert.Equal("A-1021", CustomerValue("CustomText5", 1021));
			Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM Customer WHERE ID = 1020 AND CustomText1 IS NULL AND CustomText3 IS NULL AND CustomText4 IS NULL AND CustomText5 IS NULL AND LastUpdated IS NOT NULL"));
			// Linking 1021 into slot 5 touched no other text column.
			Assert.Equal(DBNull.Value, CustomerValue("CustomText2", 1021));
		}

		[Fact]
		public void BalancesFollowTheClosingDate()
		{
			var closing = new DateTime(2024, 6, 30);
			// Each customer starts with balance 40 and a closing balance of 100 dated on the
			// closing date.
			Customer(1030, 40, 100, closing);
			Customer(1031, 40, 100, closing);
			Customer(1032, 40, 100, closing);
			Customer(1033, 40, 100, closing);
			using (var scope = db.Scope())
			{
				// Closing on the stored date gives 1030 balance 0 and closing balance 60. Closing
				// a day later gives 1031 balance 0 and leaves its closing balance at 100.
				doRmsCustomer.CloseBalance(scope, 1030, closing);
				doRmsCustomer.CloseBalance(scope, 1031, closing.AddDays(1));
				// An adjustment dated before the closing date changes both values (40-15.5=24.5,
				// 100-15.5=84.5). One dated after it changes only the balance (40+25=65, closing
				// still 100).
				doRmsCustomer.AdjustBalance(scope, 1032, -15.5m, closing.AddDays(-1));
				doRmsCustomer.AdjustBalance(scope, 1033, 25, closing.AddDays(1));
			}
			// Values come in pairs per customer, AccountBalance then LastClosingBalance.
			// Convert.ToDecimal evens out whatever numeric type Scalar returns before the arrays
			// are compared.
			Assert.Equal(new object[] { 0m, 60m, 0m, 100m, 24.5m, 84.5m, 65m, 100m },
				new[] { 1030, 1031, 1032, 1033 }.SelectMany(id => new[] { CustomerValue("AccountBalance", id), CustomerValue("LastClosingBalance", id) })
					.Select(Convert.ToDecimal).Cast<object>().ToArray());
		}

		[Fact]
		public void ReceivablesAndPaymentsAreDeletedAndMarked()
		{
			int receivable = Id("INSERT INTO AccountReceivable DEFAULT VALUES");
			// Two history rows hang off the receivable, and DeleteReceivable must remove both of
			// them along with the receivable.
			db.Scalar("INSERT INTO AccountReceivableHistory (AccountReceivableID) VALUES (@p0), (@p0)", receivable);
			// Two identical payments are created so the checks show that MarkPayment changes only
			// the ID it is given.
			int payment = Id("INSERT INTO Payment (Comment) VALUES (@p0)", "cash");
			int other = Id("INSERT INTO Payment (Comment) VALUES (@p0)", "cash");
			// Three rows for transaction 1040 hold amounts 12.5, 12.5 and 7.
			for (int i = 0; i < 3; i++)
				Id("INSERT INTO CustomerAccountPayment (TransactionID, Amount) VALUES (@p0, @p1)", 1040, i < 2 ? 12.5m : 7m);
			using (var scope = db.Scope())
			{
				doRmsCustomer.DeleteReceivable(scope, receivable);
				doRmsCustomer.MarkPayment(scope, payment);
				// Deleting 12.5 removes one of the two matching rows, not both. Deleting 99
				// matches nothing and leaves every row in place.
				doRmsCustomer.DeletePayment(scope, 1040, 12.5m);
				doRmsCustomer.DeletePayment(scope, 1040, 99m);
			}
			Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM AccountReceivable WHERE ID = @p0", receivable));
			Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM AccountReceivableHistory WHERE AccountReceivableID = @p0", receivable));
			Assert.Equal("A/R", db.Scalar("SELECT Comment FROM Payment WHERE ID = @p0", payment));
			Assert.Equal("cash", db.Scalar("SELECT Comment FROM Payment WHERE ID = @p0", other));
			Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM CustomerAccountPayment WHERE TransactionID = 1040 AND Amount = @p0", 12.5m));
			Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM CustomerAccountPayment WHERE TransactionID = 1040 AND Amount = @p0", 7m));
		}

		[Fact]
		public void CustomerIsInsertedOnceWithItsCatalogueRow()
		{
			var guid = Guid.NewGuid();
			var account = new dorAccount { ID = 1050, Number = "I10-1050", Company = "Acme" };
			account.DetailName.First = "Ann";
			account.DetailName.Last = "Lee";
			account.Address.City = "Dover";
			account.Address.EMail = "ann@example.org";
			int id;
			using (var scope = db.Scope())
			{
				// The first call returns a positive key that matches the row's AutoID. The second
				// call with the same SyncGuid returns 0 and inserts nothing, so only one Customer
				// row and one GlobalCatalog row exist.
				id = doRmsCustomer.InsertIfNotExistCustomer(scope, guid, 8, account);
				Assert.Equal(0, doRmsCustomer.InsertIfNotExistCustomer(scope, guid, 8, account));
			}
			Assert.True(id > 0);
			// Name, company, city and e-mail map to their own columns, the second argument becomes
			// StoreID, and GlobalCustomer and AccountOpened are set.
			Assert.Equal(guid, db.Scalar("SELECT SyncGuid FROM Customer WHERE AutoID = @p0 AND ID = 1050 AND AccountNumber = @p1 AND FirstName = @p2 AND LastName = @p3 AND Company = @p4 AND City = @p5 AND EmailAddress = @p6 AND StoreID = 8 AND GlobalCustomer = 1 AND AccountOpened IS NOT NULL",
				id, "I10-1050", "Ann", "Lee", "Acme", "Dover", "ann@example.org"));
			Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM Customer WHERE SyncGuid = @p0", guid));
			Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM GlobalCatalog WHERE TableName = 'Customer' AND StoreID = 8 AND SyncGuid = @p0 AND IsActive = 1 AND CreatedOn IS NOT NULL", guid));
		}

		int Contact(string number, int type, bool deleted = false)
		{
			// Company is filled only for type 2, which marks an insurer. ActiveAddress 1 and
			// ActiveEmail 2 point at the second address row and the email row inserted below.
			int id = Id("INSERT INTO RROPT_ContactDetail (AccountNumber, ContactDetailType, DisplayAs, FirstName, LastName, Company, LastUpdated, ActiveAddress, ActiveEmail, Deleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 1, 2, @p7)",
				number, type, "Name " + number, "First " + number, "Last " + number, type == 2 ? "Insurer " + number : null, new DateTime(2024, 1, 2), deleted ? 1 : 0);
			// The AddressType 0 row holds "old", so reading the wrong address shows up in the
			// checks. Street text is also written to City, so the City checks expect "Street ...".
			db.Scalar("INSERT INTO RROPT_ContactAddress (ContactDetailID, AddressType, Street, City) VALUES (@p0, 0, @p1, @p1), (@p0, 1, @p2, @p2)", id, "old", "Street " + number);
			db.Scalar("INSERT INTO RROPT_ContactEmail (ContactDetailID, ContactEmailType, Email) VALUES (@p0, 2, @p1)", id, number + "@example.org");
			return id;
		}

		[Fact]
		public void OpticalContactsAreListedInPagesAndRead()
		{
			int[] ids = Enumerable.Range(1, 5).Select(i => Contact("I10C" + i, 0)).ToArray();
			// The deleted contact falls outside the "I10C" filter and is used only to show that
			// Get skips deleted rows.
			int deleted = Contact("I10D", 0, true);
			// Two records per page sorted by ID, so five contacts make three pages.
			var query = new rrTableQuery(doOpticalContact.TABLE_NAME, "ID", doOpticalContact.TABLE_KEY) { MaxRecords = 2,
				SystFilters = new[] { new rrFilterConditionSql { Field = "AccountNumber", Operator = rrFilterComparisionOperator.StartsWith, Value = "I10C" } } };
			using (var scope = db.Scope())
			{
				// Page text "2" returns the third and fourth contacts.
				var page = doOpticalContact.Select(scope, query, 0, "2");
				Assert.Equal(new[] { ids[2], ids[3] }, page.Records.Select(r => r.ID));
				Assert.Equal(3, page.Pages);
				// With a record ID and no page text, the result is only ids[4], which is also the
				// whole third page. Its Address1 comes from the active address, not from "old".
				var last = doOpticalContact.Select(scope, query, ids[4], null);
				Assert.Equal(ids[4], last.Records.Single().ID);
				Assert.Equal("Street I10C5", last.Records[0].Address.Address1);

				var contact = new doOpticalContact().Get(scope, ids[0]);
				Assert.Equal(new[] { "I10C1", "Name I10C1", "First I10C1", "Last I10C1", "Street I10C1", "I10C1@example.org" },
					new[] { contact.AccountNumber, contact.Name, contact.DetailName.First, contact.DetailName.Last, contact.Address.City, contact.Address.EMail });
				// ContactDetailType 0 reads back as Patient.
				Assert.Equal(OpticalContactType.Patient, contact.Type);
				Assert.Equal(new DateTime(2024, 1, 2), contact.LastUpdated);
				Assert.Null(new doOpticalContact().Get(scope, deleted));
				Assert.Equal("I10C2", doOpticalContact.GetAccount(scope, ids[1]));
				Assert.Equal("", doOpticalContact.GetAccount(scope, -1));
			}
		}

		[Fact]
		public void OpticalOrderGivesItsIdAndItsPatientsInsurance()
		{
			// The "unnamed" insurer is created as type 0 so its Company stays null, and it is then
			// switched to type 2. Its Insurer then reads as its account number, "I10I2".
			int patient = Contact("I10P1", 0), other = Contact("I10P2", 0), insurer = Contact("I10I1", 2), unnamed = Contact("I10I2", 0);
			db.Scalar("UPDATE RROPT_ContactDetail SET ContactDetailType = 2 WHERE ID = @p0", unnamed);
			int order = Id("INSERT INTO RROPT_Order (RMSOrderID) VALUES (@p0)", 1060);
			int gold = Id("INSERT INTO RROPT_InsurancePlan (InsurerID, PlanName) VALUES (@p0, @p1)", insurer, "Gold");
			int basic = Id("INSERT INTO RROPT_InsurancePlan (InsurerID, PlanName) VALUES (@p0, @p1)", unnamed, "Basic");
			// Two jobs link the same patient to the order, but each of the patient's policies
			// still appears only once.
			db.Scalar("INSERT INTO RROPT_OrderJob (OrderID, PatientID) VALUES (@p0, @p1), (@p0, @p1)", order, patient);
			int policy = Id("INSERT INTO RROPT_PatientInsurance (PatientID, InsurancePlanID, PolicyNo) VALUES (@p0, @p1, @p2)", patient, gold, "PN-1");
			Id("INSERT INTO RROPT_PatientInsurance (PatientID, InsurancePlanID, PolicyNo) VALUES (@p0, @p1, @p2)", patient, basic, "PN-2");
			// PN-3 belongs to a patient who is not on the order, so it is left out.
			Id("INSERT INTO RROPT_PatientInsurance (PatientID, InsurancePlanID, PolicyNo) VALUES (@p0, @p1, @p2)", other, gold, "PN-3");
			using (var scope = db.Scope())
			{
				// GetOrderID maps an RMSOrderID to the optical order's own ID, and gives 0 when no
				// order matches.
				Assert.Equal(order, doOpticalOrder.GetOrderID(scope, 1060));
				Assert.Equal(0, doOpticalOrder.GetOrderID(scope, 1061));
				// Sorting by policy number puts PN-1 first, so the checks do not depend on the
				// order the rows come back in.
				var insurance = doOpticalOrder.Select(scope, order).Records.OrderBy(r => r.PolicyNumber).ToArray();
				Assert.Equal(2, insurance.Length);
				Assert.Equal(new object[] { policy, patient, insurer, "PN-1", "Insurer I10I1", "Gold", "First I10P1" },
					new object[] { insurance[0].ID, insurance[0].PatientID, insurance[0].InsurerID, insurance[0].PolicyNumber, insurance[0].Insurer, insurance[0].PlanName, insurance[0].DetailName.First });
				Assert.Equal(new object[] { "PN-2", "I10I2", "Basic" }, new object[] { insurance[1].PolicyNumber, insurance[1].Insurer, insurance[1].PlanName });
				Assert.Empty(doOpticalOrder.Select(scope, -1).Records);
			}
		}
	}
}
