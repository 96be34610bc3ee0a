/*
 * Exercises the ledger data objects on the shared "db" database. Each test creates its own account
 * and posts entries through doAccountLedger.Update. Entries and their detail lines are passed in
 * one doaAccountLedger, with negative line IDs standing in until the save; after the save, the
 * real IDs are on the lines and xID keeps the negative one. Close marks an entry Deleted with a
 * closing date, and Update then closes the entry, which stays readable. Reads cover Get, GetList,
 * net change, overdue, detail lines, journal applications, and account balances and period close.
 * Each assert is traced against the posting and due dates set up in that test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Ledger entries and lines, applications, net change and balances, on accounts of each test's own.
	/// </summary>
	[Collection("db")]
	public class LedgerTests
	{
		readonly Db db;
		/// <summary>
		/// Entry is detail type 0, a plain amount line; Applied marks a line that applies an amount
		/// against the entry.
		/// </summary>
		const AccountLedgerDetailType Entry = 0, Applied = AccountLedgerDetailType.Application;

		public LedgerTests(Db db)
		{
			this.db = db;
		}

		/// <summary>
		/// Every date falls in one fixed year, so tests compare only month and day.
		/// </summary>
		static DateTime D(int month, int day)
		{
			return new DateTime(2021, month, day);
		}

		static dorAccount Account(SqlDatabaseScope scope, string name)
		{
			// An "L" plus 12 hex digits from a new Guid gives each account its own number in the
			// shared database.
			var account = new dorAccount { Number = "L" + Guid.NewGuid().ToString("N").Substring(0, 12), Name = name };
			new doAccount().Update(scope, new doaAccount(account));
			return account;
		}

		/// <summary>
		/// A negative id serves as a placeholder until Update assigns the real one. Each amount is
		/// derived: AmountLCY is double, AmountACY the same and AppliedAmount negated, so 100 gives
		/// LCY 200 and applied -100.
		/// </summary>
		static dorAccountLedgerDetailBase Line(int id, DateTime posted, decimal amount, AccountLedgerDetailType type = Entry, int applied = 0)
		{
			return new dorAccountLedgerDetailBase { ID = id, PostingDate = posted, DetailType = type, Reference = "L" + id,
				Amount = amount, AmountLCY = amount * 2, AmountACY = amount, AppliedEntryID = applied, AppliedAmount = -amount };
		}

		static doaAccountLedger Post(SqlDatabaseScope scope, int account, DateTime posted, DateTime due, params dorAccountLedgerDetailBase[] lines)
		{
			return Post(scope, account, posted, due, "E", lines);
		}

		static doaAccountLedger Post(SqlDatabaseScope scope, int account, DateTime posted, DateTime due, string reference, params dorAccountLedgerDetailBase[] lines)
		{
			// Positive follows the sign of the first line. CustomerID reuses the account ID and
			// CurrencyFactor is 1.
			var doa = new doaAccountLedger(new dorAccountLedger { AccountID = account, CustomerID = account, PostingDate = posted,
				DueDate = due, Positive = lines[0].Amount > 0, Reference = reference, CurrencyFactor = 1 }) { Detail = lines };
			new doAccountLedger().Update(scope, doa);
			return doa;
		}

		static doaAccountLedger Post(SqlDatabaseScope scope, int account, DateTime posted, DateTime due, decimal amount)
		{
			return Post(scope, account, posted, due, Line(-1, posted, amount));
		}

		/// <summary>
		/// Marks the entry Deleted with a closing date and hold reason. Update then closes the
		/// entry instead of removing it.
		/// </summary>
		static void Close(SqlDatabaseScope scope, dorAccountLedger entry, DateTime? date, int hold = 0)
		{
			entry.RecState = DataRecState.Deleted;
			entry.ClosingDate = date;
			entry.HoldReasonID = hold;
			new doAccountLedger().Update(scope, new doaAccountLedger(entry));
		}

		[Fact]
		public void UpdateInsertsEntryAndLinesReadingBackTheirIDs()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Posting").ID;
				// An Unchanged line is not written, and after the save Detail holds only the two
				// new lines.
				var kept = new dorAccountLedgerDetailBase { ID = 99, RecState = DataRecState.Unchanged };
				var doa = Post(scope, account, D(1, 10), D(2, 10), Line(-1, D(1, 10), 100m), kept, Line(-2, D(1, 11), 25m, (AccountLedgerDetailType)10));
				Assert.True(doa.REC.ID > 0);
				// After the save each xID keeps the placeholder the line was posted with.
				Assert.Equal(new[] { -1, -2 }, doa.Detail.Select(d => d.xID));
				Assert.Equal(doa.Detail.Select(d => d.ID), new doAccountLedgerDetail().List(scope, doa.REC.ID).Select(l => l.ID));
			}
		}

		[Fact]
		public void UpdateClosesDeletedEntryAndUndoesLinesThroughNewLines()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Closing").ID;
				var doa = Post(scope, account, D(1, 10), D(2, 10), Line(-1, D(1, 10), 100m), Line(-2, D(1, 12), -40m, Applied));
				var entry = doa.REC;
				var first = doa.Detail[0];
				var second = doa.Detail[1];
				entry.RecState = first.RecState = second.RecState = DataRecState.Deleted;
				entry.ClosingDate = D(3, 1);
				entry.HoldReasonID = 3;
				entry.UndoReasonID = first.UnapplyReasonID = second.UnapplyReasonID = 4;
				entry.Comment = "closed";
				first.UnapplyEntryID = -7;
				second.UnapplyEntryID = 555;
				// first's UnapplyEntryID -7 points at the new line placed after it. Update
				// resolves -7 to that line's real ID, and the assert below reads the resolved ID
				// back.
				doa.Detail = new[] { first, Line(-7, D(3, 1), -100m), second };
				new doAccountLedger().Update(scope, doa);

				// The new line is written first. Existing lines keep their own ID as xID.
				Assert.Equal(new[] { -7, first.ID, second.ID }, doa.Detail.Select(d => d.xID));
				int undo = doa.Detail[0].ID;
				var lines = new doAccountLedgerDetail().List(scope, entry.ID);
				// first is linked to the new undo line, second keeps the positive 555 it was
				// given, and the new line has no link.
				Assert.Equal(new[] { undo, 555, 0 }, lines.Select(l => l.UnapplyEntryID));
				Assert.All(lines.Take(2), l => Assert.Equal(4, l.UnapplyReasonID));
				var read = new doAccountLedger().Get(scope, entry.ID);
				Assert.Equal(D(3, 1), read.ClosingDate);
				// entry.LastUpdated was refreshed by Update to the stored stamp, so a later update
				// from the same object is not stale.
				Assert.Equal(new object[] { 3, 4, "closed", entry.LastUpdated }, new object[] { read.HoldReasonID, read.UndoReasonID, read.Comment, read.LastUpdated });
				// The lines sum to 100 - 40 - 100 = -40.
				Assert.Equal(-40m, read.Balance);
			}
		}

		[Fact]
		public void UpdateRejectsStaleStampsAndUnknownLines()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Stamps").ID;
				var doa = Post(scope, account, D(1, 10), D(2, 10), 100m);
				var entry = doa.REC;
				var ledger = new doAccountLedger();
				entry.RecState = DataRecState.Modified;
				doa.Detail = null;
				ledger.Update(scope, doa);
				// Backdating the stamp by one second makes the next update and the closing both
				// fail. The assert below shows the failed closing left ClosingDate NULL.
				entry.LastUpdated = entry.LastUpdated.AddSeconds(-1);
				Assert.Throws<DBConcurrencyException>(() => ledger.Update(scope, doa));
				entry.RecState = DataRecState.Deleted;
				entry.ClosingDate = D(3, 1);
				Assert.Throws<DBConcurrencyException>(() => ledger.Update(scope, doa));
				Assert.Equal(DBNull.Value, db.Scalar("SELECT ClosingDate FROM AR_LedgerEntry WHERE ID = @p0", entry.ID));

				entry.RecState = DataRecState.Unchanged;
				// A Deleted line with an unknown ID and a positive UnapplyEntryID fails with
				// DBConcurrencyException. With UnapplyEntryID -3, which no placeholder line
				// matches, KeyNotFoundException is expected instead.
				var missing = new dorAccountLedgerDetailBase { ID = -123, RecState = DataRecState.Deleted, UnapplyEntryID = 1 };
				doa.Detail = new[] { missing };
				Assert.Throws<DBConcurrencyException>(() => ledger.Update(scope, doa));
				missing.UnapplyEntryID = -3;
				Assert.Throws<KeyNotFoundException>(() => ledger.Update(scope, doa));
			}
		}

		[Fact]
		public void GetReadsAmountsBalancesNamesAndLinkedDocument()
		{
			using (var scope = db.Scope())
			{
				var account = Account(scope, "Billed");
				var customer = Account(scope, "Buyer");
				var entry = new dorAccountLedger { AccountID = account.ID, CustomerID = customer.ID, PostingDate = D(1, 10), DueDate = D(2, 10), LinkType = AccountLinkType.Customer, LinkID = 42, Comment = "note" };
				var ledger = new doAccountLedger();
				ledger.Update(scope, new doaAccountLedger(entry) { Detail = new[] { Line(-1, D(1, 10), 100m), Line(-2, D(1, 10), 5m, (AccountLedgerDetailType)12), Line(-3, D(1, 20), -30m, Applied) } });

				// Stores document 9876 on the entry, which Get returns as DocumentID.
				ledger.LinkDocument(scope, entry.ID, 9876);
				var read = ledger.Get(scope, entry.ID);
				// The test expects Amount to exclude Applied lines: 100 + 5 = 105, LCY 210.
				// Balance subtracts the -30 application: 75, LCY 150.
				Assert.Equal(new object[] { 105m, 210m, 105m, 75m, 150m, 75m }, new object[] { read.Amount, read.AmountLCY, read.AmountACY, read.Balance, read.BalanceLCY, read.BalanceACY });
				Assert.Equal(new[] { account.Number, "Billed", customer.Number, "Buyer", "note" }, new[] { read.AccountCode, read.AccountName, read.CustomerCode, read.CustomerName, read.Comment });
				Assert.Equal(new object[] { AccountLinkType.Customer, 42, 9876, entry.LastUpdated }, new object[] { read.LinkType, read.LinkID, read.DocumentID, read.LastUpdated });
			}
		}

		[Fact]
		public void GetListReadsPages()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Paged").ID;
				string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
				// The three entries carry 10, 20 and 30, with references tag1 to tag3. The
				// StartsWith filter on the tag picks only these.
				var ids = new[] { 1, 2, 3 }.Select(i => Post(scope, account, D(1, i), D(2, i), tag + i, Line(-1, D(1, i), 10m * i)).REC.ID).ToArray();
				var query = new rrTableQuery("AR_LedgerEntry", "ID", "Reference") { MaxRecords = 2,
					SystFilters = new[] { new rrFilterConditionSql { Field = "Reference", Operator = rrFilterComparisionOperator.StartsWith, Value = tag } } };
				var ledger = new doAccountLedger();
				var first = ledger.GetList(scope, query, 0, "1");
				Assert.Equal(ids.Take(2), first.Records.Select(r => r.ID));
				Assert.Equal(new[] { 2, 2 }, new[] { first.Pages, first.PageSize });
				// Asking by ids[2] returns the page holding the third entry alone, with balance
				// 30.
				var last = ledger.GetList(scope, query, ids[2], null);
				Assert.Equal(30m, Assert.Single(last.Records).Balance);
				Assert.Equal(2, last.Pages);
				// A page string that does not parse gives null.
				Assert.Null(ledger.GetList(scope, query, 0, "x"));
			}
		}

		[Fact]
		public void GetNetChangeAndGetOverdueAsOfADate()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Overdue").ID;
				var ledger = new doAccountLedger();
				var early = Post(scope, account, D(1, 10), D(1, 20), 100m).REC;
				int spans = Post(scope, account, D(1, 15), D(2, 10), 200m).REC.ID;
				int inside = Post(scope, account, D(2, 5), D(3, 5), Line(-1, D(2, 5), 50m), Line(-2, D(3, 3), -20m, Applied)).REC.ID;
				int paid = Post(scope, account, D(1, 2), D(1, 5), Line(-1, D(1, 2), 70m), Line(-2, D(1, 25), -70m, Applied)).REC.ID;
				Post(scope, account, D(3, 2), D(3, 9), 10m);
				// early (100, due D(1,20)) is closed on D(2,1). paid (70) is fully applied on
				// D(1,25).
				Close(scope, early, D(2, 1));

				var change = ledger.GetNetChange(scope, account, D(2, 1), D(2, 28));
				Assert.Equal(new[] { spans, inside }, change.Select(e => e.ID));
				// The -20 application on D(3,3) falls after the end date, so inside shows balance
				// 50, not 30.
				Assert.Equal(new[] { 50m, 50m }, new[] { change[1].Amount, change[1].Balance });
				// A null start date counts every entry up to D(3,31): all five.
				Assert.Equal(5, ledger.GetNetChange(scope, account, null, D(3, 31)).Count);

				// As of D(1,20), paid (due D(1,5), applied only on D(1,25)) and early (due that
				// day, closed later) are overdue. By D(2,28), early is closed, paid is settled and
				// inside is due D(3,5), which leaves spans.
				Assert.Equal(new[] { paid, early.ID }, ledger.GetOverdue(scope, account, D(1, 20)).Select(e => e.ID));
				Assert.Equal(new[] { spans }, ledger.GetOverdue(scope, account, D(2, 28)).Select(e => e.ID));
			}
		}

		[Fact]
		public void DetailListGetAndNetChangeInBothDateModes()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Details").ID;
				var before = Post(scope, account, D(2, 15), D(3, 10), 100m);
				var after = Post(scope, account, D(4, 5), D(4, 10), 30m);
				var inside = Post(scope, account, D(3, 12), D(3, 20), Line(-1, D(3, 12), 40m), Line(-2, D(3, 13), -40m, Applied));
				var details = new doAccountLedgerDetail();

				var lines = details.List(scope, inside.REC.ID);
				Assert.Equal(inside.Detail.Select(d => d.ID), lines.Select(l => l.ID));
				Assert.Equal(new[] { Entry, Applied }, lines.Select(l => l.DetailType));
				var line = details.Get(scope, lines[1].ID);
				// AmountLCY is -40 * 2 = -80 and AppliedAmount is -(-40) = 40.
				Assert.Equal(new object[] { inside.REC.ID, D(3, 13), -80m, 40m }, new object[] { line.LedgerEntryID, line.PostingDate, line.AmountLCY, line.AppliedAmount });

				// March holds the inside lines and January holds none. A null start through
				// D(2,15) includes before, posted on that day.
				Assert.True(details.TestNetChange(scope, account, D(3, 1), D(3, 31)));
				Assert.False(details.TestNetChange(scope, account, D(1, 1), D(1, 31)));
				Assert.True(details.TestNetChange(scope, account, null, D(2, 15)));

				// The flag switches between two date modes: true also yields after. The repeated
				// false call shows the result is the same after a true call.
				Func<bool, IEnumerable<int>> change = only => details.GetNetChange(scope, account, D(3, 1), D(3, 31), only).Select(l => l.LedgerEntryID);
				int[] both = { before.REC.ID, inside.REC.ID };
				Assert.Equal(both, change(false));
				Assert.Equal(new[] { before.REC.ID, after.REC.ID, inside.REC.ID }, change(true));
				Assert.Equal(both, change(false));
			}
		}

		[Fact]
		public void JournalListsCommitsAndFindsApplications()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Journal").ID;
				var invoice = Post(scope, account, D(1, 10), D(2, 10), Line(-1, D(1, 10), 100m), Line(-2, D(1, 20), -40m, Applied));
				int target = invoice.Detail[1].ID;
				// The payment's applied line holds -target. Until CommitApplication swaps in
				// target, the journal lists nothing for the invoice.
				var payment = Post(scope, account, D(1, 20), D(1, 20), Line(-1, D(1, 20), -40m), Line(-2, D(1, 20), 40m, Applied, -target));
				var journal = new doAccountJournal();
				Assert.Empty(journal.GetList(scope, invoice.REC.ID).Records);
				doAccountJournal.CommitApplication(scope, -target, target);

				var fromInvoice = Assert.Single(journal.GetList(scope, invoice.REC.ID).Records);
				// "L-2" is the Reference that Line built from the invoice line's placeholder -2.
				// The payment line's amounts -40, -80 and 40 show from the invoice side.
				Assert.Equal(new object[] { payment.REC.ID, target, D(1, 20), "L-2" }, new object[] { fromInvoice.LedgerEntryID, fromInvoice.ID, fromInvoice.ApplicationDate, fromInvoice.ApplicationReference });
				Assert.Equal(new[] { -40m, -80m, 40m }, new[] { fromInvoice.Amount, fromInvoice.AmountLCY, fromInvoice.AmountACY });
				var fromPayment = Assert.Single(journal.GetList(scope, payment.REC.ID).Records);
				Assert.Equal(new[] { invoice.REC.ID, payment.Detail[1].ID, -40m, -80m, -40m }, new[] { fromPayment.LedgerEntryID, fromPayment.ID, fromPayment.Amount, fromPayment.AmountLCY, fromPayment.AmountACY });
				// Entries whose lines apply against target must be unapplied before it can change:
				// here only the payment.
				Assert.Equal(new[] { payment.REC.ID }, doAccountJournal.ListEntriesToUnapply(scope, target));

				int late = Post(scope, account, D(1, 5), D(3, 1), 10m).REC.ID;
				int soon = Post(scope, account, D(1, 6), D(1, 25), 10m).REC.ID;
				// Posted D(2,1), after the cut-off D(1,31), so it is not listed. The closed one
				// below, on hold reason 1, is not listed either.
				Post(scope, account, D(2, 1), D(1, 1), 10m);
				Close(scope, Post(scope, account, D(1, 6), D(1, 2), 10m).REC, null, 1);
				// Positive entries come in due date order: soon (D(1,25)), invoice (D(2,10)), late
				// (D(3,1)). The last argument caps the count, so 2 drops late. false lists the
				// negative payment.
				Assert.Equal(new[] { soon, invoice.REC.ID }, doAccountJournal.ListEntriesToApply(scope, account, true, D(1, 31), 2));
				Assert.Equal(new[] { soon, invoice.REC.ID, late }, doAccountJournal.ListEntriesToApply(scope, account, true, D(1, 31), 9));
				Assert.Equal(new[] { payment.REC.ID }, doAccountJournal.ListEntriesToApply(scope, account, false, D(1, 31), 9));
			}
		}

		[Fact]
		public void AccountBalancesAndPeriodClose()
		{
			using (var scope = db.Scope())
			{
				int account = Account(scope, "Balances").ID;
				var accounts = new doAccount();
				Post(scope, account, D(1, 10), D(2, 10), 100m);
				Post(scope, account, D(2, 5), D(3, 5), Line(-1, D(2, 5), 50m), Line(-2, D(2, 20), -20m, Applied));

				// 50 is the entry posted in February; the 100 entry lies before the period.
				Assert.Equal(50m, accounts.CalcNetChange(scope, account, D(2, 1), D(2, 28), true));
				Assert.Equal(100m, accounts.CalcNetChange(scope, account, null, D(1, 31), true));
				// An empty period gives null with the flag true and 0 with it false.
				Assert.Null(accounts.CalcNetChange(scope, account, D(6, 1), D(6, 30), true));
				Assert.Equal(0m, accounts.CalcNetChange(scope, account, D(6, 1), D(6, 30), false));
				// Balance due sums the entries due in the period. In March only the second entry
				// (due D(3,5)) is due, with 50 - 20 = 30. Through D(2,15) only the first, due
				// D(2,10), with 100.
				Assert.Equal(30m, accounts.CalcBalanceDue(scope, account, D(3, 1), D(3, 31), true));
				Assert.Equal(100m, accounts.CalcBalanceDue(scope, account, DateTime.MinValue, D(2, 15), true));
				Assert.Null(accounts.CalcBalanceDue(scope, account, D(6, 1), D(6, 30), true));
				Assert.Equal(0m, accounts.CalcBalanceDue(scope, account, D(6, 1), D(6, 30), false));

				Assert.True(doAccount.CheckOpenEntries(scope, account));
				Assert.True(doAccount.CheckClosingDate(scope, account));
				Func<string, object> column = c => db.Scalar("SELECT " + c + " FROM AR_Account WHERE ID = @p0", account);
				object stamp = column("LastUpdated");
				// ClosePeriod writes closing date, balance 130 and statement 7 without changing
				// LastUpdated, as the stamp check below shows.
				accounts.ClosePeriod(scope, account, D(2, 28), 130m, 7);
				accounts.MarkActivity(scope, account);
				Assert.Equal(new object[] { D(2, 28), 130m, 7, stamp }, new[] { "ClosingDate", "ClosingBalance", "LastStatement", "LastUpdated" }.Select(column));
				Assert.NotEqual(DBNull.Value, column("LastActivity"));
				// After closing on D(2,28) no entry is posted later, so the check is false. The
				// D(3,1) posting makes it true again.
				Assert.False(doAccount.CheckClosingDate(scope, account));
				Post(scope, account, D(3, 1), D(3, 31), 10m);
				Assert.True(doAccount.CheckClosingDate(scope, account));

				int empty = Account(scope, "Empty").ID;
				Assert.False(doAccount.CheckOpenEntries(scope, empty));
				Assert.False(doAccount.CheckClosingDate(scope, empty));
				Close(scope, Post(scope, empty, D(1, 1), D(1, 1), 5m).REC, D(1, 2));
				// With its only entry closed, the account has no open entries.
				Assert.False(doAccount.CheckOpenEntries(scope, empty));
			}
		}
	}
}
