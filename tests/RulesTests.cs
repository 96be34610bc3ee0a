/*
 * Checks, with no database, how StoreFilterHelper reads a store filter parameter and how the
 * record setters bring out-of-range values back into range.
 */
using MELDADEX.AR.DB;
using Xunit;

namespace AR.DB.Tests
{
	/// <summary>
	/// Rules that need no database: the store filter parameter and the records' setters.
	/// </summary>
	public class RulesTests
	{
		/// <summary>
		/// The prefix is matched whatever its case, and a space after the colon is allowed; when
		/// the text after the colon is not a number, the parameter is not taken as a filter and the
		/// parsed store is 0.
		/// </summary>
		[Theory]
		[InlineData("storeID:28", true, 28)]
		[InlineData("STOREID:7", true, 7)]
		[InlineData("storeID: 28", true, 28)]
		[InlineData("storeID:x", false, 0)]
		[InlineData("nothing", false, 0)]
		public void StoreFilterMatchesAndParses(string parameter, bool match, int store)
		{
			Assert.Equal(match, StoreFilterHelper.HasCentralAwareStoreFilter(parameter));
			Assert.Equal(store, StoreFilterHelper.GetRequestedStoreID(parameter));
		}

		[Fact]
		public void StoreFilterTakesNullAsNoFilter()
		{
			// A null parameter means no store filter rather than an error.
			Assert.False(StoreFilterHelper.HasCentralAwareStoreFilter(null));
		}

		[Fact]
		public void SettersKeepValuesInRange()
		{
			// MasterPayRate 1.5 and the negative values fall back to 0 and PaymentPeriod 0 to 1,
			// while 0.25 shows an in-range rate is kept.
			var profile = new dorPaymentProfile { MasterPayRate = 1.5, InitialPayment = -0.1, PaymentPeriod = 0, InterestRate = -2 };
			Assert.Equal(0, profile.MasterPayRate);
			Assert.Equal(0, profile.InitialPayment);
			Assert.Equal(1, profile.PaymentPeriod);
			Assert.Equal(0, profile.InterestRate);
			profile.MasterPayRate = 0.25;
			Assert.Equal(0.25, profile.MasterPayRate);

			var charge = new dorFinanceCharge { MinimumCharge = -5m, AnnualInterestRate = -0.5 };
			Assert.Equal(0m, charge.MinimumCharge);
			Assert.Equal(0, charge.AnnualInterestRate);

			var terms = new dorPaymentTerms { GracePeriod = -5, MinimumPayment = -10m };
			Assert.Equal(0, terms.GracePeriod);
			Assert.Equal(0m, terms.MinimumPayment);

			// CurrencyFactor falls back to 1, not 0, for a negative value, and keeps 1.2.
			var journal = new dorAccountJournal { CurrencyFactor = -2.5 };
			Assert.Equal(1, journal.CurrencyFactor);
			journal.CurrencyFactor = 1.2;
			Assert.Equal(1.2, journal.CurrencyFactor);
		}
	}
}
