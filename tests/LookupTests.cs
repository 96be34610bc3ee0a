/*
 * Drives each of the four lookup data objects through the same cycle on a database scope: insert a
 * new record, compare its stamp with the table's DBTimeStamp column, read it back, save a copy by
 * marking it NewModified, list by ID and unfiltered, update, then delete. A second test for each
 * lookup reads the same row twice and saves through one reader. It then checks that the other
 * reader's stale stamp makes both Update and Delete throw DBConcurrencyException. The Db fixture
 * is shared through the "db" collection, and each test opens its own scope from it.
 */
using System;
using System.Data;
using System.Linq;
using MELDADEX.AR.DB;
using MELDADEX.APP.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// The lookups end to end: payment terms, payment profiles, finance charges and reason codes.
	/// Codes start with "LK" to keep this class's rows apart from other tests' rows.
	/// </summary>
	[Collection("db")]
	public class LookupTests
	{
		/// <summary>
		/// Shared fixture handed in by the xUnit "db" collection; the tests open their scopes and
		/// run their raw SQL stamp checks through it.
		/// </summary>
		readonly Db db;

		public LookupTests(Db db)
		{
			this.db = db;
		}

		/// <summary>
		/// Projects a list's records to their IDs, so an unfiltered GetList result can be turned
		/// into a set and checked to contain the rows a test made.
		/// </summary>
		static int[] Ids<T>(dolRecord<T> list) where T : dorBase
		{
			return list.Records.Select(r => r.ID).ToArray();
		}

		[Fact]
		public void PaymentTermsSaveReadListAndDelete()
		{
			var terms = new doPaymentTerms();
			using (var scope = db.Scope())
			{
				// Some values are out of range on purpose: the MinimumPayment setter turns -10
				// into 0 before the save, which is why the read-back below expects 0m while
				// GracePeriod 30 comes back unchanged.
				var dor = new dorPaymentTerms { Code = "LKT1", Name = "Net 30", ExtCode = "N30", Inactive = true, MLText = "<t/>",
					DateDueType = (PaymentTermsDateDue)2, GracePeriod = 30, MinimumPayment = -10m };
				// A new record with no ID is inserted; Update writes the new ID and the row's
				// stamp back into dor, which the next two asserts check against the table.
				terms.Update(scope, dor);
				Assert.True(dor.ID > 0);
				Assert.Equal(dor.TimeStamp, (byte[])db.Scalar("SELECT DBTimeStamp FROM AR_PaymentTerms WHERE ID = @p0", dor.ID));

				var read = terms.Get(scope, dor.ID);
				Assert.Equal(new object[] { "LKT1", "Net 30", "N30", true, "<t/>", (PaymentTermsDateDue)2, 30, 0m },
					new object[] { read.Code, read.Name, read.ExtCode, read.Inactive, read.MLText, read.DateDueType, read.GracePeriod, read.MinimumPayment });
				Assert.Equal(dor.TimeStamp, read.TimeStamp);

				// Marking a record that already has an ID as NewModified makes Update insert it as
				// another row, so the copy gets a fresh ID and the original row stays.
				read.RecState = DataRecState.NewModified;
				terms.Update(scope, read);
				int copy = read.ID;
				Assert.NotEqual(dor.ID, copy);

				// Passing an ID to GetList narrows the list to that one row; passing 0 below lists
				// every row, so only a subset check is made, since other tests add rows too.
				var one = terms.GetList(scope, null, dor.ID, null).Records.Single();
				Assert.Equal(new object[] { dor.ID, "Net 30", (PaymentTermsDateDue)2, 30, 0m, "<t/>" },
					new object[] { one.ID, one.Name, one.DateDueType, one.GracePeriod, one.MinimumPayment, one.MLText });
				Assert.Subset(Ids(terms.GetList(scope, null, 0, null)).ToHashSet(), new[] { dor.ID, copy }.ToHashSet());

				// The commands cached on terms are taken on to a later scope, as a program keeps a cacheable object.
				using (var later = db.Scope())
				{
					// The old stamp is kept so the update can be shown to change it; GracePeriod
					// -5 and MinimumPayment 5.25 also show the setters floor negatives at 0 but
					// keep positive values.
					byte[] stamp = dor.TimeStamp;
					dor.RecState = DataRecState.Modified;
					dor.Name = "Net 45";
					dor.GracePeriod = -5;
					dor.MinimumPayment = 5.25m;
					// A null MLText is saved and read back as null rather than keeping the old
					// text.
					dor.MLText = null;
					terms.Update(later, dor);
					Assert.NotEqual(stamp, dor.TimeStamp);
					read = terms.Get(later, dor.ID);
					Assert.Equal(new object[] { "Net 45", 0, 5.25m, null, dor.TimeStamp },
						new object[] { read.Name, read.GracePeriod, read.MinimumPayment, read.MLText, read.TimeStamp });

					// Delete uses dor's current stamp, which the Update above refreshed; the copy
					// made earlier must survive, so only this record's row is removed.
					terms.Delete(later, dor);
					Assert.Null(terms.Get(later, dor.ID));
					Assert.NotNull(terms.Get(later, copy));
				}
			}
		}

		[Fact]
		public void PaymentTermsStaleStampIsRefused()
		{
			var terms = new doPaymentTerms();
			using (var scope = db.Scope())
			{
				// first is inserted and then read back into second, so both hold the same stamp;
				// saving first again moves the row's stamp on and leaves second stale.
				var first = new dorPaymentTerms { Code = "LKT2", Name = "First" };
				terms.Update(scope, first);
				var second = terms.Get(scope, first.ID);
				first.RecState = DataRecState.Modified;
				terms.Update(scope, first);

				second.RecState = DataRecState.Modified;
				second.Name = "Second";
				// With a stale stamp both Update and Delete are refused, and the name check shows
				// the refused update changed nothing.
				Assert.Throws<DBConcurrencyException>(() => terms.Update(scope, second));
				Assert.Throws<DBConcurrencyException>(() => terms.Delete(scope, second));
				Assert.Equal("First", terms.Get(scope, first.ID).Name);

				// A record marked Unchanged is skipped by Update: no exception despite its stale
				// stamp, and the row keeps its name.
				second.RecState = DataRecState.Unchanged;
				terms.Update(scope, second);
				Assert.Equal("First", terms.Get(scope, first.ID).Name);
			}
		}

		[Fact]
		public void PaymentProfileSaveListAndDelete()
		{
			var profiles = new doPaymentProfile();
			using (var scope = db.Scope())
			{
				// MasterPayRate 1.5, PaymentPeriod 0 and InterestRate -2 are out of range; the
				// setters turn them into 0.0, 1 and 0.0 before the save, so the read-back expects
				// those, with PeriodType left at Month and Inactive at false.
				var dor = new dorPaymentProfile { Code = "LKP1", Name = "Thirds", ExtCode = "P3", MLText = "<p/>", MasterAccount = 7,
					MasterPayRate = 1.5, PaymentPeriod = 0, NoOfPayments = 3, PaymentDelay = 2, InitialPayment = 0.25,
					InterestMethod = (PaymentInterestMethod)1, InterestDelay = 4, InterestRate = -2 };
				profiles.Update(scope, dor);
				Assert.True(dor.ID > 0);
				Assert.Equal(dor.TimeStamp, (byte[])db.Scalar("SELECT DBTimeStamp FROM AR_PaymentProfile WHERE ID = @p0", dor.ID));

				// This lookup is read back through GetList with an ID filter rather than Get, and
				// the single record must carry every field, the stamp included.
				var read = profiles.GetList(scope, null, dor.ID, null).Records.Single();
				Assert.Equal(new object[] { "LKP1", "Thirds", "P3", false, "<p/>", 7, 0.0, PaymentPeriodType.Month, (byte)1, (byte)3, (byte)2, 0.25, (PaymentInterestMethod)1, (byte)4, 0.0, dor.TimeStamp },
					new object[] { read.Code, read.Name, read.ExtCode, read.Inactive, read.MLText, read.MasterAccount, read.MasterPayRate, read.PeriodType, read.PaymentPeriod,
						read.NoOfPayments, read.PaymentDelay, read.InitialPayment, read.InterestMethod, read.InterestDelay, read.InterestRate, read.TimeStamp });

				// Same copy-by-NewModified step as for payment terms; the copy keeps read's values
				// and gets a new ID.
				read.RecState = DataRecState.NewModified;
				profiles.Update(scope, read);
				Assert.NotEqual(dor.ID, read.ID);
				Assert.Subset(Ids(profiles.GetList(scope, null, 0, null)).ToHashSet(), new[] { dor.ID, read.ID }.ToHashSet());

				byte[] stamp = dor.TimeStamp;
				dor.RecState = DataRecState.Modified;
				dor.Inactive = true;
				// 0.18 is kept as given, while InitialPayment -1 is floored to 0 by its setter, as
				// the saved row shows.
				dor.InterestRate = 0.18;
				dor.InitialPayment = -1;
				profiles.Update(scope, dor);
				Assert.NotEqual(stamp, dor.TimeStamp);
				var saved = profiles.GetList(scope, null, dor.ID, null).Records.Single();
				Assert.Equal(new object[] { true, 0.18, 0.0, dor.TimeStamp }, new object[] { saved.Inactive, saved.InterestRate, saved.InitialPayment, saved.TimeStamp });

				profiles.Delete(scope, dor);
				// After the delete the ID-filtered list is empty rather than null, and the copy is
				// still listed.
				Assert.Empty(profiles.GetList(scope, null, dor.ID, null).Records);
				Assert.Single(profiles.GetList(scope, null, read.ID, null).Records);
			}
		}

		[Fact]
		public void PaymentProfileStaleStampIsRefused()
		{
			var profiles = new doPaymentProfile();
			using (var scope = db.Scope())
			{
				// Same stale-stamp sequence as for payment terms, with second taken from an
				// ID-filtered list.
				var first = new dorPaymentProfile { Code = "LKP2", Name = "First" };
				profiles.Update(scope, first);
				var second = profiles.GetList(scope, null, first.ID, null).Records.Single();
				first.RecState = DataRecState.Modified;
				profiles.Update(scope, first);

				second.RecState = DataRecState.Modified;
				second.Name = "Second";
				Assert.Throws<DBConcurrencyException>(() => profiles.Update(scope, second));
				Assert.Throws<DBConcurrencyException>(() => profiles.Delete(scope, second));
				Assert.Equal("First", profiles.GetList(scope, null, first.ID, null).Records.Single().Name);
			}
		}

		[Fact]
		public void FinanceChargeSaveReadListAndDelete()
		{
			var charges = new doFinanceCharge();
			using (var scope = db.Scope())
			{
				// MinimumCharge -5 and AnnualInterestRate -0.5 are floored to 0 by their setters,
				// so the row stores 0m and 0.0, while Inactive, MLText and ApplyToFinCharge keep
				// what was set.
				var dor = new dorFinanceCharge { Code = "LKF1", Name = "Monthly", ExtCode = "M1", Inactive = true, MLText = "<f/>",
					MinimumCharge = -5m, AnnualInterestRate = -0.5, ApplyToFinCharge = true };
				charges.Update(scope, dor);
				Assert.True(dor.ID > 0);
				Assert.Equal(dor.TimeStamp, (byte[])db.Scalar("SELECT DBTimeStamp FROM AR_FinanceCharge WHERE ID = @p0", dor.ID));

				var read = charges.Get(scope, dor.ID);
				Assert.Equal(new object[] { "LKF1", "Monthly", "M1", true, "<f/>", 0m, 0.0, true, dor.TimeStamp },
					new object[] { read.Code, read.Name, read.ExtCode, read.Inactive, read.MLText, read.MinimumCharge, read.AnnualInterestRate, read.ApplyToFinCharge, read.TimeStamp });

				read.RecState = DataRecState.NewModified;
				charges.Update(scope, read);
				Assert.NotEqual(dor.ID, read.ID);
				// The ID-filtered list returns the original row, not the copy, with the same
				// fields as Get.
				var one = charges.GetList(scope, null, dor.ID, null).Records.Single();
				Assert.Equal(new object[] { dor.ID, "Monthly", 0m, true, "<f/>" }, new object[] { one.ID, one.Name, one.MinimumCharge, one.ApplyToFinCharge, one.MLText });
				Assert.Subset(Ids(charges.GetList(scope, null, 0, null)).ToHashSet(), new[] { dor.ID, read.ID }.ToHashSet());

				byte[] stamp = dor.TimeStamp;
				dor.RecState = DataRecState.Modified;
				// Positive values are kept, and ApplyToFinCharge can be turned back off by an
				// update.
				dor.MinimumCharge = 2.5m;
				dor.AnnualInterestRate = 0.18;
				dor.ApplyToFinCharge = false;
				charges.Update(scope, dor);
				Assert.NotEqual(stamp, dor.TimeStamp);
				var saved = charges.Get(scope, dor.ID);
				Assert.Equal(new object[] { 2.5m, 0.18, false, dor.TimeStamp }, new object[] { saved.MinimumCharge, saved.AnnualInterestRate, saved.ApplyToFinCharge, saved.TimeStamp });

				charges.Delete(scope, dor);
				Assert.Null(charges.Get(scope, dor.ID));
				Assert.NotNull(charges.Get(scope, read.ID));
			}
		}

		[Fact]
		public void FinanceChargeStaleStampIsRefused()
		{
			var charges = new doFinanceCharge();
			using (var scope = db.Scope())
			{
				// Same stale-stamp sequence; charges use Get to take the second reader.
				var first = new dorFinanceCharge { Code = "LKF2", Name = "First" };
				charges.Update(scope, first);
				var second = charges.Get(scope, first.ID);
				first.RecState = DataRecState.Modified;
				charges.Update(scope, first);

				second.RecState = DataRecState.Modified;
				second.Name = "Second";
				Assert.Throws<DBConcurrencyException>(() => charges.Update(scope, second));
				Assert.Throws<DBConcurrencyException>(() => charges.Delete(scope, second));
				Assert.Equal("First", charges.Get(scope, first.ID).Name);
			}
		}

		[Fact]
		public void ReasonCodeSaveReadListAndDelete()
		{
			var codes = new doReasonCode();
			using (var scope = db.Scope())
			{
				// Type is cast from a number, so the read-back compares the enum value without
				// naming its members.
				var dor = new dorReasonCode { Code = "LKR1", Name = "Damaged", ExtCode = "D", Inactive = true, MLText = "<r/>", Type = (ReasonCodeTypeEnum)3 };
				codes.Update(scope, dor);
				Assert.True(dor.ID > 0);
				Assert.Equal(dor.TimeStamp, (byte[])db.Scalar("SELECT DBTimeStamp FROM AR_ReasonCode WHERE ID = @p0", dor.ID));

				var read = codes.Get(scope, dor.ID);
				Assert.Equal(new object[] { "LKR1", "Damaged", "D", true, "<r/>", (ReasonCodeTypeEnum)3, dor.TimeStamp },
					new object[] { read.Code, read.Name, read.ExtCode, read.Inactive, read.MLText, read.Type, read.TimeStamp });

				read.RecState = DataRecState.NewModified;
				codes.Update(scope, read);
				Assert.NotEqual(dor.ID, read.ID);
				var one = codes.GetList(scope, null, dor.ID, null).Records.Single();
				Assert.Equal(new object[] { dor.ID, "Damaged", (ReasonCodeTypeEnum)3, "<r/>" }, new object[] { one.ID, one.Name, one.Type, one.MLText });
				Assert.Subset(Ids(codes.GetList(scope, null, 0, null)).ToHashSet(), new[] { dor.ID, read.ID }.ToHashSet());

				byte[] stamp = dor.TimeStamp;
				dor.RecState = DataRecState.Modified;
				dor.Name = "Broken";
				// Changing Type along with Name shows the update writes the enum column too.
				dor.Type = (ReasonCodeTypeEnum)1;
				codes.Update(scope, dor);
				Assert.NotEqual(stamp, dor.TimeStamp);
				var saved = codes.Get(scope, dor.ID);
				Assert.Equal(new object[] { "Broken", (ReasonCodeTypeEnum)1, dor.TimeStamp }, new object[] { saved.Name, saved.Type, saved.TimeStamp });

				codes.Delete(scope, dor);
				Assert.Null(codes.Get(scope, dor.ID));
				Assert.NotNull(codes.Get(scope, read.ID));
			}
		}

		[Fact]
		public void ReasonCodeStaleStampIsRefused()
		{
			var codes = new doReasonCode();
			using (var scope = db.Scope())
			{
				// Same stale-stamp sequence as the other lookups.
				var first = new dorReasonCode { Code = "LKR2", Name = "First" };
				codes.Update(scope, first);
				var second = codes.Get(scope, first.ID);
				first.RecState = DataRecState.Modified;
				codes.Update(scope, first);

				second.RecState = DataRecState.Modified;
				second.Name = "Second";
				Assert.Throws<DBConcurrencyException>(() => codes.Update(scope, second));
				Assert.Throws<DBConcurrencyException>(() => codes.Delete(scope, second));
				Assert.Equal("First", codes.Get(scope, first.ID).Name);
			}
		}
	}
}
