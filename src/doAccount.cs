/*
 * Reads and writes account rows in the AR_Account table through SQL commands that are built on
 * first use and then cached in private fields for reuse. Get runs one joined query and maps the
 * row onto a record; the shared Copy helpers map base columns when reading and bind parameters
 * when inserting or updating. Update sends a record to UpdateAdded or UpdateChanged based on its
 * state, and both check the stored LastUpdated value against the record's copy and read the new
 * value back. The remaining methods compute period sums, record period closing and activity, and
 * run one-off existence and count queries.
 */
using System;
using System.Data.SqlTypes;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.AR.DB;
using MELDADEX.APP.Common;
using MELDADEX.AR.AddIn;

namespace MELDADEX.AR.DB
{
	/// <summary>
	/// Class that implements the data persistence access services that supports the Account component.
	/// </summary>
	public class doAccount : doBase
	{
		/// <summary>
		/// Passed to every SmartDataReader created here, so readers are tied to this table's name.
		/// </summary>
		public const string TABLE_NAME =  "AR_Account";
		public const int TABLE_ID = 101101010;

		/// <summary>
		/// Reports true once any of the four cached record commands (Select, Add, Set, Remove) has
		/// been built; the NetChange, Due, Concurrency, Activity and Close commands do not affect
		/// it.
		/// </summary>
		public override bool Cacheable
		{
			get
			{
				return Select != null || 
					Add != null || 
					Set != null || 
					Remove != null;
			}
		}

		/// <summary>
		/// Methods that return an account record.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <returns>Encapuslated account record.</returns>
		public dorAccount Get(SqlDatabaseScope scope, int ID)
		{
			// The command is built from the database of the scope passed on the first call and
			// then reused by later calls, whatever scope they pass.
			if(Select == null)
			{
				// A record whose BillingAccount and balance rows are missing still returns a row
				// because every join is LEFT OUTER. The self-join on AR_Account brings in the
				// billing account's Number and Name under aliased names.
				Select = scope.Database.GetSqlStringCommand(
					"SELECT A.ID, A.LastUpdated, A.Number, A.Name, A.ExtCode, A.Title, " + 
					"A.FirstName, A.MiddleName, A.LastName, A.Suffix, A.JobTitle, A.Company, " + 
					"A.Type, A.Status, A.GroupID, A.PayTermsID, A.FinChargeID, A.ManagerID, " + 
					"A.CurrencyID, A.CreditLimit, A.CreditLimitCheck, A.BillingAccount, " + 
					"A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, " + 
					"A.PhoneNumber, A.MobileNumber, A.EMail, A.FaxNumber, A.HomePage, A.IMAddress, " + 
					"A.CountryID, A.RegionID, A.LocationID, A.StatementType, A.StatementDelivery, A.StatementAddress, " + 
					"A.ApplicationMethod, A.ClosingDate, A.ClosingBalance, A.LastStatement, " + 
					"A.Notes, A.ExtData, A.DateOpened, A.LastActivity, " + 
					"A.CustomCode1, A.CustomCode2, A.CustomCode3, A.CustomCode4, A.CustomCode5, " + 
					"A.CustomText1, A.CustomText2, A.CustomText3, A.CustomText4, A.CustomText5, " + 
					"A.CustomNumber1, A.CustomNumber2, A.CustomNumber3, A.CustomNumber4, A.CustomNumber5, " + 
					"A.CustomDate1, A.CustomDate2, A.CustomDate3, A.CustomDate4, A.CustomDate5,A.StoreID, " + 
					"AR_Account.Number AS BillingAccountCode, AR_Account.Name AS BillingAccountName, " + 
					"AR_AccountBalance.Amount AS Balance, AR_CustomerBalance.Amount AS CustomerBalance " + 
					"FROM AR_Account AS A LEFT OUTER JOIN AR_Account " + 
					"ON A.BillingAccount = AR_Account.ID LEFT OUTER JOIN AR_AccountBalance " + 
					"ON A.ID = AR_AccountBalance.ID LEFT OUTER JOIN AR_CustomerBalance " + 
					"ON A.ID = AR_CustomerBalance.ID WHERE (A.ID = @ID)");
				// Only @ID is declared here; its value is set on each call below, so a cached
				// command never keeps a stale ID.
				Select.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"         , SqlDbType.Int)
										});
			}

			// SmartCommand wraps the cached SqlCommand, so the value set here goes into Select
			// itself, which is the command executed next.
			SmartCommand smart = new SmartCommand(Select);
			smart.SetParamValue("@ID", ID);

			dorAccount dor = null;
			// The using block disposes the reader on both paths, whether a row was read or not.
			using(SmartDataReader rdr = new SmartDataReader(scope.ExecuteReader(Select), TABLE_NAME))
			{
				// When no row matches the ID, dor stays null and the caller gets null rather than
				// an empty record.
				if(rdr.Read())
				{
					dor = new dorAccount();

					// Copy fills the columns shared with dorAccountBase; the lines below add the
					// columns that only the full dorAccount carries.
					Copy(rdr, dor);

					// StoreID is read here but written only by the insert, because the UPDATE in
					// UpdateChanged has no StoreID column.
					dor.StoreID = rdr.GetInt32("StoreID");
					dor.CountryID = rdr.GetInt32("CountryID");
					dor.RegionID = rdr.GetInt32("RegionID");
					dor.LocationID = rdr.GetInt32("LocationID");

					dor.StatementType = rdr.GetInt32("StatementType");
					dor.StatementDelivery = rdr.GetEnum<StatementDeliveryMethod>("StatementDelivery");
					dor.StatementAddress = rdr.GetString("StatementAddress");

					dor.CreditLimitCheck = rdr.GetEnum<AccountCreditLimitCheck>("CreditLimitCheck");
					dor.ApplicationMethod = rdr.GetEnum<AccountApplicationMethod>("ApplicationMethod");
					dor.ClosingDate = rdr.GetNullDateTime("ClosingDate");
					dor.ClosingBalance = rdr.GetDecimal("ClosingBalance");
					dor.LastStatement = rdr.GetInt32("LastStatement");
					// Read with the nullable getter because the AR_CustomerBalance join yields
					// NULL when the account has no row there.
					dor.CustomerBalance = rdr.GetNullDecimal("CustomerBalance");
					dor.Notes = rdr.GetNullString("Notes");

					dor.DateOpened = rdr.GetDateTime("DateOpened");
					dor.LastActivity = rdr.GetNullDateTime("LastActivity");
					// Null when BillingAccount matches no account, because the self-join is outer.
					dor.BillingAccountName = rdr.GetNullString("BillingAccountName");

					dor.CustomCode1 = rdr.GetInt32("CustomCode1");
					dor.CustomCode2 = rdr.GetInt32("CustomCode2");
					dor.CustomCode3 = rdr.GetInt32("CustomCode3");
					dor.CustomCode4 = rdr.GetInt32("CustomCode4");
					dor.CustomCode5 = rdr.GetInt32("CustomCode5");
					dor.CustomText1 = rdr.GetString("CustomText1");
					dor.CustomText2 = rdr.GetString("CustomText2");
					dor.CustomText3 = rdr.GetString("CustomText3");
					dor.CustomText4 = rdr.GetString("CustomText4");
					dor.CustomText5 = rdr.GetString("CustomText5");
					dor.CustomNumber1 = rdr.GetDouble("CustomNumber1");
					dor.CustomNumber2 = rdr.GetDouble("CustomNumber2");
					dor.CustomNumber3 = rdr.GetDouble("CustomNumber3");
					dor.CustomNumber4 = rdr.GetDouble("CustomNumber4");
					dor.CustomNumber5 = rdr.GetDouble("CustomNumber5");
					dor.CustomDate1 = rdr.GetNullDateTime("CustomDate1");
					dor.CustomDate2 = rdr.GetNullDateTime("CustomDate2");
					dor.CustomDate3 = rdr.GetNullDateTime("CustomDate3");
					dor.CustomDate4 = rdr.GetNullDateTime("CustomDate4");
					dor.CustomDate5 = rdr.GetNullDateTime("CustomDate5");

					// Copy sets the common address fields; fax, home page and IM address are only
					// selected by this query, so they are filled here.
					recAddress address = dor.Address;
					address.Fax = rdr.GetString("FaxNumber");
					address.HomePage = rdr.GetString("HomePage");
					address.IM = rdr.GetString("IMAddress");
				}
			}
			// Either null or a fully mapped record; the record's change state is left as
			// dorAccount sets it on construction.
			return dor;
		}

		/// <summary>
		/// Maps columns by name, so any reader whose query exposes these column names can use it,
		/// such as the Get query above. Values are taken as the reader's typed getters convert
		/// them; enum columns go through GetEnum.
		/// </summary>
		internal static void Copy(SmartDataReader rdr, dorAccountBase dor)
		{
			dor.ID = rdr.GetInt32("ID");
			dor.LastUpdated = rdr.GetDateTime("LastUpdated");
			dor.Number = rdr.GetString("Number");
			dor.Name = rdr.GetString("Name");
			dor.ExtCode = rdr.GetString("ExtCode");
			dor.JobTitle = rdr.GetString("JobTitle");
			dor.Company = rdr.GetString("Company");
			dor.Type = rdr.GetEnum<AccountType>("Type");
			dor.Status = rdr.GetEnum<AccountStatus>("Status");
			dor.GroupID = rdr.GetInt32("GroupID");
			dor.PayTermsID = rdr.GetInt32("PayTermsID");
			dor.FinChargeID = rdr.GetInt32("FinChargeID");
			dor.ManagerID = rdr.GetInt32("ManagerID");
			dor.CurrencyID = rdr.GetInt32("CurrencyID");
			dor.CreditLimit = rdr.GetDecimal("CreditLimit");
			// Balance comes from the outer join to AR_AccountBalance and is null when that table
			// has no row for the account.
			dor.Balance = rdr.GetNullDecimal("Balance");
			dor.BillingAccount = rdr.GetInt32("BillingAccount");
			// Must follow the BillingAccount assignment, because GetLookup receives the value just
			// read along with the joined code column.
			dor.BillingAccountCode = rdr.GetLookup("BillingAccountCode", dor.BillingAccount);

			// DetailName is taken once and filled in place, so the record's own name object
			// receives the values.
			recContactName name = dor.DetailName;
			name.Title = rdr.GetString("Title");
			name.First = rdr.GetString("FirstName");
			name.Middle = rdr.GetString("MiddleName");
			name.Last = rdr.GetString("LastName");
			name.Suffix = rdr.GetString("Suffix");

			recAddress address = dor.Address;
			address.Address1 = rdr.GetString("Address1");
			address.Address2 = rdr.GetString("Address2");
			address.City = rdr.GetString("City");
			address.State = rdr.GetString("State");
			address.Zip = rdr.GetString("Zip");
			address.Country = rdr.GetString("Country");
			address.Phone = rdr.GetString("PhoneNumber");
			address.Mobile = rdr.GetString("MobileNumber");
			address.EMail = rdr.GetString("EMail");
		}

		/// <summary>
		/// Deletes an account record.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="dor">Encapsulated account record.</param>
		public void Delete(SqlDatabaseScope scope, dorAccountBase dor)
		{
			// The delete command is cached like the others and its two parameters are set on every
			// call.
			if(Remove == null)
			{
				// The first DELETE only matches when LastUpdated still equals the record's
				// timestamp, which is how a change made since loading is detected; the second
				// statement removes link rows keyed by the account ID alone.
				Remove = scope.Database.GetSqlStringCommand(
					"DELETE FROM AR_Account WHERE (ID = @ID) AND (LastUpdated = @TimeStamp); " + 
					"DELETE FROM AR_AccountLink WHERE (AccountID = @ID) ");
				Remove.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"         , SqlDbType.Int),
											new SqlParameter("@TimeStamp"  , SqlDbType.DateTime)
					});
			}

			SmartCommand smart = new SmartCommand(Remove);
			smart.SetParamValue("@ID", dor.ID);
			smart.SetParamValue("@TimeStamp", dor.LastUpdated);

			// The batch runs as a reader so that TestConcurrency can inspect the outcome of the
			// timestamped DELETE.
			using(SmartDataReader rdr = new SmartDataReader(scope.ExecuteReader(Remove), TABLE_NAME))
			{
				// The concurrency result is checked by the reader itself; this method returns
				// nothing and relies on TestConcurrency to report a mismatch.
				rdr.TestConcurrency(false);
			}
		}

		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="doa">Encapsulated accounts to update.</param>
		public void Update(SqlDatabaseScope scope, doaAccount doa)
		{
			// Taken once so an insert writes the same instant to both LastUpdated and DateOpened.
			DateTime now = DateTime.Now;
			dorAccount dor = doa.REC;

			// New and Modified are tested one after the other. Any other state writes nothing
			// here, and deletes go through Delete.
			if (dor.RecState == DataRecState.New)
				UpdateAdded(scope, dor, now);

			if (dor.RecState == DataRecState.Modified)
				UpdateChanged(scope, dor, now);
		}

		/// <summary>
		/// Matches the row only when both the ID and the record's current LastUpdated agree, then
		/// lets the reader's TestConcurrency judge the result.
		/// </summary>
		private void CheckConcurrency(SqlDatabaseScope scope, dorAccount dor, DateTime LastUpdated)
		{
			if(Concurrency == null)
			{
				Concurrency = scope.Database.GetSqlStringCommand(
					"SELECT ID FROM AR_Account WHERE (ID = @ID) AND (LastUpdated = @TimeStamp) ");
				Concurrency.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"         , SqlDbType.Int),
											new SqlParameter("@TimeStamp"  , SqlDbType.DateTime)
					});
			}

			SmartCommand smart = new SmartCommand(Concurrency);
			smart.SetParamValue("@ID", dor.ID);
			smart.SetParamValue("@TimeStamp", dor.LastUpdated);

			// The timestamp bound above is dor.LastUpdated, the value loaded with the record.
			using(SmartDataReader rdr = new SmartDataReader(scope.ExecuteReader(Concurrency), TABLE_NAME))
			{
				rdr.TestConcurrency();
			}
		}

		/// <summary>
		/// The insert and a follow-up SELECT run as one batch, so the new identity and stored
		/// timestamp come back in the same round trip.
		/// </summary>
		private void UpdateAdded(SqlDatabaseScope scope, dorAccount dor, DateTime LastUpdated)
		{
			if(Add == null)
			{
				// SCOPE_IDENTITY returns the identity made by this INSERT in the current scope, so
				// the SELECT reads back the row just added and not one added by a trigger or
				// another session.
				Add = scope.Database.GetSqlStringCommand(
					"INSERT INTO AR_Account " + 
					"( LastUpdated, Number, Name, ExtCode, " + 
					"Title, FirstName, MiddleName, LastName, Suffix, " + 
					"JobTitle, Company, Type, Status, GroupID, PayTermsID, " + 
					"FinChargeID, ManagerID, CurrencyID, CreditLimit, CreditLimitCheck, " + 
					"BillingAccount, Address1, Address2, City, State, Zip, Country, " + 
					"PhoneNumber, MobileNumber, EMail, FaxNumber, HomePage, IMAddress, " + 
					"CountryID, RegionID, LocationID, StatementType, StatementDelivery, StatementAddress, " + 
					"ApplicationMethod, Notes, ExtData, DateOpened, " + 
					"CustomCode1, CustomCode2, CustomCode3, CustomCode4, CustomCode5, " + 
					"CustomText1, CustomText2, CustomText3, CustomText4, CustomText5, " + 
					"CustomNumber1, CustomNumber2, CustomNumber3, CustomNumber4, CustomNumber5, " + 
					"CustomDate1, CustomDate2, CustomDate3, CustomDate4, CustomDate5,StoreID ) " + 
					"VALUES (@LastUpdated, @Number, @Name, @ExtCode, " + 
					"@Title, @FirstName, @MiddleName, @LastName, @Suffix, " + 
					"@JobTitle, @Company, @Type, @Status, @GroupID, @PayTermsID, " + 
					"@FinChargeID, @ManagerID, @CurrencyID, @CreditLimit, @CreditLimitCheck, " + 
					"@BillingAccount, @Address1, @Address2, @City, @State, @Zip, @Country, " + 
					"@PhoneNumber, @MobileNumber, @EMail, @FaxNumber, @HomePage, @IMAddress, " + 
					"@CountryID, @RegionID, @LocationID, @StatementType, @StatementDelivery, @StatementAddress, " + 
					"@ApplicationMethod, @Notes, @ExtData, @DateOpened, " + 
					"@CustomCode1, @CustomCode2, @CustomCode3, @CustomCode4, @CustomCode5, " + 
					"@CustomText1, @CustomText2, @CustomText3, @CustomText4, @CustomText5, " + 
					"@CustomNumber1, @CustomNumber2, @CustomNumber3, @CustomNumber4, @CustomNumber5, " + 
					"@CustomDate1, @CustomDate2, @CustomDate3, @CustomDate4, @CustomDate5,@StoreID ); " + 
					"SELECT ID, LastUpdated FROM AR_Account WHERE " + 
					"(ID = SCOPE_IDENTITY())");
				// Only the insert-specific parameters are declared here; the shared column
				// parameters are appended by Copy(SqlCommand) below.
				Add.Parameters.AddRange(
					new SqlParameter [] {
										   new SqlParameter("@LastUpdated"   , SqlDbType.DateTime),
					                       new SqlParameter("@DateOpened"    , SqlDbType.DateTime),
					                       new SqlParameter("@StoreID"    , SqlDbType.Int),
				                       });

				// Called inside the null check, so the shared parameters are declared once, when
				// the command is first built.
				Copy(Add);
			}

			SmartCommand smart = new SmartCommand(Add);
			smart.SetParamValue("@LastUpdated"  , LastUpdated);
			// DateOpened is set from the same save time as LastUpdated rather than from the
			// record, so callers cannot choose the opening date.
			smart.SetParamValue("@DateOpened", LastUpdated);
			smart.SetParamValue("@StoreID", dor.StoreID);
			Copy(smart, dor);

			// The reader is positioned by TestConcurrency(true) before the ID and LastUpdated
			// columns are read from the SELECT result.
			using(SmartDataReader rdr = new SmartDataReader(scope.ExecuteReader(Add), TABLE_NAME))
			{
				rdr.TestConcurrency(true);
				// The record takes its database-assigned ID and the stored timestamp, which later
				// updates and deletes must match.
				dor.ID = rdr.GetInt32("ID");
				dor.LastUpdated = rdr.GetDateTime("LastUpdated");
			}

			// Called only after the ID and timestamp are stored on the record; an exception raised
			// above leaves the record's state unchanged.
			dor.AcceptChanges();
		}

		/// <summary>
		/// Writes every editable column in one UPDATE guarded by the old timestamp, then reads the
		/// new timestamp back by ID.
		/// </summary>
		private void UpdateChanged(SqlDatabaseScope scope, dorAccount dor, DateTime LastUpdated)
		{
			if(Set == null)
			{
				// ClosingDate, ClosingBalance, LastStatement, LastActivity, DateOpened and StoreID
				// are not in this SET list; ClosePeriod and MarkActivity write the first four
				// through their own commands.
				Set = scope.Database.GetSqlStringCommand(
					"UPDATE AR_Account SET LastUpdated = @LastUpdated, " + 
					"Number = @Number, Name = @Name, ExtCode = @ExtCode, " + 
					"Title = @Title, FirstName = @FirstName, MiddleName = @MiddleName, " + 
					"LastName = @LastName, Suffix = @Suffix, JobTitle = @JobTitle, " + 
					"Company = @Company, Type = @Type, Status = @Status, GroupID = @GroupID, PayTermsID = @PayTermsID, " + 
					"FinChargeID = @FinChargeID, ManagerID = @ManagerID, CurrencyID = @CurrencyID, " + 
					"CreditLimit = @CreditLimit, CreditLimitCheck = @CreditLimitCheck, BillingAccount = @BillingAccount, " +
					"Address1 = @Address1, Address2 = @Address2, City = @City, State = @State, " + 
					"Zip = @Zip, Country = @Country, PhoneNumber = @PhoneNumber, " + 
					"MobileNumber = @MobileNumber, EMail = @EMail, FaxNumber = @FaxNumber, " + 
					"HomePage = @HomePage, IMAddress = @IMAddress, CountryID = @CountryID, RegionID = @RegionID, LocationID = @LocationID, " +
					"StatementType = @StatementType, StatementDelivery = @StatementDelivery, StatementAddress = @StatementAddress, " +
					"ApplicationMethod = @ApplicationMethod, Notes = @Notes, ExtData = @ExtData, " +
					"CustomCode1 = @CustomCode1, CustomCode2 = @CustomCode2, CustomCode3 = @CustomCode3, " +
					"CustomCode4 = @CustomCode4, CustomCode5 = @CustomCode5, CustomText1 = @CustomText1, " +
					"CustomText2 = @CustomText2, CustomText3 = @CustomText3, CustomText4 = @CustomText4, " +
					"CustomText5 = @CustomText5, CustomNumber1 = @CustomNumber1, CustomNumber2 = @CustomNumber2, " +
					"CustomNumber3 = @CustomNumber3, CustomNumber4 = @CustomNumber4, CustomNumber5 = @CustomNumber5, " +
					"CustomDate1 = @CustomDate1, CustomDate2 = @CustomDate2, CustomDate3 = @CustomDate3, " +
					"CustomDate4 = @CustomDate4, CustomDate5 = @CustomDate5 " +
					"WHERE (ID = @ID) AND (LastUpdated = @TimeStamp); " + 
					"SELECT LastUpdated FROM AR_Account WHERE (ID = @ID)");
				// @ID and @TimeStamp locate the old row version, and @LastUpdated carries the new
				// save time.
				Set.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"          , SqlDbType.Int),
					                       	new SqlParameter("@TimeStamp"   , SqlDbType.DateTime),
											new SqlParameter("@LastUpdated" , SqlDbType.DateTime),
					                   });

				Copy(Set);
			}

			SmartCommand smart = new SmartCommand(Set);
			smart.SetParamValue("@ID", dor.ID);
			// The old timestamp goes into the WHERE clause; if another save has changed
			// LastUpdated since loading, the UPDATE matches no row.
			smart.SetParamValue("@TimeStamp", dor.LastUpdated);
			smart.SetParamValue("@LastUpdated", LastUpdated);
			Copy(smart, dor);
			
			// The follow-up SELECT filters by ID only, so it returns a row whether or not the
			// UPDATE matched; deciding the outcome is left to TestConcurrency.
			using(SmartDataReader rdr = new SmartDataReader(scope.ExecuteReader(Set), TABLE_NAME))
			{
				rdr.TestConcurrency(true);
				// Storing the new timestamp on the record lets a second save of the same record
				// pass the timestamp check.
				dor.LastUpdated = rdr.GetDateTime("LastUpdated");
			}

			dor.AcceptChanges();
		}

		/// <summary>
		/// Declares the column parameters shared by the insert and update commands; the sizes given
		/// cap each NVarChar value, for example 20 characters for Number and 255 for EMail.
		/// </summary>
		private static void Copy(SqlCommand cmd)
		{
			// Enum-backed columns such as Type, Status and CreditLimitCheck are declared TinyInt,
			// and Notes and ExtData are declared with the maximum size so their length is not
			// capped here.
			cmd.Parameters.AddRange(
				new SqlParameter [] {
									   	new SqlParameter("@Number"               , SqlDbType.NVarChar, 20),
									   	new SqlParameter("@Name"                 , SqlDbType.NVarChar, 50),
									   	new SqlParameter("@ExtCode"              , SqlDbType.NVarChar, 20),
									   	new SqlParameter("@Title"                , SqlDbType.NVarChar, 20),
									   	new SqlParameter("@FirstName"            , SqlDbType.NVarChar, 30),
									   	new SqlParameter("@MiddleName"           , SqlDbType.NVarChar, 30),
									   	new SqlParameter("@LastName"             , SqlDbType.NVarChar, 50),
									   	new SqlParameter("@Suffix"               , SqlDbType.NVarChar, 20),
									   	new SqlParameter("@JobTitle"             , SqlDbType.NVarChar, 50),
									   	new SqlParameter("@Company"              , SqlDbType.NVarChar, 50),
										new SqlParameter("@Type"                 , SqlDbType.TinyInt),
									   	new SqlParameter("@Status"               , SqlDbType.TinyInt),
									   	new SqlParameter("@GroupID"              , SqlDbType.Int),
									   	new SqlParameter("@PayTermsID"           , SqlDbType.Int),
									   	new SqlParameter("@FinChargeID"          , SqlDbType.Int),
									   	new SqlParameter("@ManagerID"            , SqlDbType.Int),
									   	new SqlParameter("@CurrencyID"           , SqlDbType.Int),
									   	new SqlParameter("@CreditLimit"          , SqlDbType.Money),
									   new SqlParameter("@CreditLimitCheck"     , SqlDbType.TinyInt),
									   new SqlParameter("@BillingAccount"       , SqlDbType.Int),
									   new SqlParameter("@Address1"             , SqlDbType.NVarChar, 50),
									   new SqlParameter("@Address2"             , SqlDbType.NVarChar, 50),
									   new SqlParameter("@City"                 , SqlDbType.NVarChar, 50),
									   new SqlParameter("@State"                , SqlDbType.NVarChar, 20),
									   new SqlParameter("@Zip"                  , SqlDbType.NVarChar, 20),
									   new SqlParameter("@Country"              , SqlDbType.NVarChar, 30),
									   new SqlParameter("@PhoneNumber"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@MobileNumber"         , SqlDbType.NVarChar, 30),
									   new SqlParameter("@FaxNumber"            , SqlDbType.NVarChar, 30),
									   new SqlParameter("@EMail"                , SqlDbType.NVarChar, 255),
									   new SqlParameter("@HomePage"             , SqlDbType.NVarChar, 255),
									   new SqlParameter("@IMAddress"            , SqlDbType.NVarChar, 50),
									   new SqlParameter("@CountryID"            , SqlDbType.Int),
									   new SqlParameter("@RegionID"             , SqlDbType.Int),
									   new SqlParameter("@LocationID"           , SqlDbType.Int),
									   new SqlParameter("@StatementType"        , SqlDbType.Int),
									   new SqlParameter("@StatementDelivery"    , SqlDbType.TinyInt),
									   new SqlParameter("@StatementAddress"     , SqlDbType.NVarChar, 255),
									   new SqlParameter("@ApplicationMethod"    , SqlDbType.TinyInt),
									   new SqlParameter("@Notes"                , SqlDbType.NVarChar, Int32.MaxValue),
									   new SqlParameter("@ExtData"              , SqlDbType.NVarChar, Int32.MaxValue),
									   new SqlParameter("@CustomCode1"          , SqlDbType.Int),
									   new SqlParameter("@CustomCode2"          , SqlDbType.Int),
									   new SqlParameter("@CustomCode3"          , SqlDbType.Int),
									   new SqlParameter("@CustomCode4"          , SqlDbType.Int),
									   new SqlParameter("@CustomCode5"          , SqlDbType.Int),
									   new SqlParameter("@CustomText1"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@CustomText2"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@CustomText3"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@CustomText4"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@CustomText5"          , SqlDbType.NVarChar, 30),
									   new SqlParameter("@CustomNumber1"        , SqlDbType.Float),
									   new SqlParameter("@CustomNumber2"        , SqlDbType.Float),
									   new SqlParameter("@CustomNumber3"        , SqlDbType.Float),
									   new SqlParameter("@CustomNumber4"        , SqlDbType.Float),
									   new SqlParameter("@CustomNumber5"        , SqlDbType.Float),
									   new SqlParameter("@CustomDate1"          , SqlDbType.DateTime),
									   new SqlParameter("@CustomDate2"          , SqlDbType.DateTime),
									   new SqlParameter("@CustomDate3"          , SqlDbType.DateTime),
									   new SqlParameter("@CustomDate4"          , SqlDbType.DateTime),
									   new SqlParameter("@CustomDate5"          , SqlDbType.DateTime),
								   }
				);
		}

		/// <summary>
		/// Values are bound by parameter name, so their order here does not need to follow the
		/// declaration order in Copy(SqlCommand).
		/// </summary>
		private static void Copy(SmartCommand smart, dorAccount dor)
		{
			smart.SetParamValue("@Number", dor.Number);
			smart.SetParamValue("@Name", dor.Name);
			smart.SetParamValue("@ExtCode", dor.ExtCode);
			smart.SetParamValue("@Title", dor.DetailName.Title);
			smart.SetParamValue("@FirstName", dor.DetailName.First);
			smart.SetParamValue("@MiddleName", dor.DetailName.Middle);
			smart.SetParamValue("@LastName", dor.DetailName.Last);
			smart.SetParamValue("@Suffix", dor.DetailName.Suffix);
			smart.SetParamValue("@JobTitle", dor.JobTitle);
			smart.SetParamValue("@Company", dor.Company);
			smart.SetParamEnumValue("@Type", dor.Type);
			smart.SetParamEnumValue("@Status", dor.Status);
			smart.SetParamValue("@GroupID", dor.GroupID);
			smart.SetParamValue("@PayTermsID", dor.PayTermsID);
			smart.SetParamValue("@FinChargeID", dor.FinChargeID);
			smart.SetParamValue("@ManagerID", dor.ManagerID);
			smart.SetParamValue("@CurrencyID", dor.CurrencyID);
			smart.SetParamValue("@CreditLimit", dor.CreditLimit);
			smart.SetParamEnumValue("@CreditLimitCheck", dor.CreditLimitCheck);
			smart.SetParamValue("@BillingAccount", dor.BillingAccount);
			smart.SetParamValue("@Address1", dor.Address.Address1);
			smart.SetParamValue("@Address2", dor.Address.Address2);
			smart.SetParamValue("@City", dor.Address.City);
			smart.SetParamValue("@State", dor.Address.State);
			smart.SetParamValue("@Zip", dor.Address.Zip);
			smart.SetParamValue("@Country", dor.Address.Country);
			smart.SetParamValue("@PhoneNumber", dor.Address.Phone);
			smart.SetParamValue("@MobileNumber", dor.Address.Mobile);
			smart.SetParamValue("@EMail", dor.Address.EMail);
			smart.SetParamValue("@FaxNumber", dor.Address.Fax);
			smart.SetParamValue("@HomePage", dor.Address.HomePage);
			smart.SetParamValue("@IMAddress", dor.Address.IM);
			smart.SetParamValue("@CountryID", dor.CountryID);
			smart.SetParamValue("@RegionID", dor.RegionID);
			smart.SetParamValue("@LocationID", dor.LocationID);
			smart.SetParamValue("@StatementType", dor.StatementType);
			smart.SetParamEnumValue("@StatementDelivery", dor.StatementDelivery);
			smart.SetParamValue("@StatementAddress", dor.StatementAddress);
			smart.SetParamEnumValue("@ApplicationMethod", dor.ApplicationMethod);
			// Notes and the custom dates use the nullable setter because these fields are read
			// back with the nullable getters in Get.
			smart.SetParamNullValue("@Notes", dor.Notes);
			// ExtData is not taken from the record; every insert and update writes this same fixed
			// value.
			smart.SetParamNullValue("@ExtData", string.Empty);
			smart.SetParamValue("@CustomCode1", dor.CustomCode1);
			smart.SetParamValue("@CustomCode2", dor.CustomCode2);
			smart.SetParamValue("@CustomCode3", dor.CustomCode3);
			smart.SetParamValue("@CustomCode4", dor.CustomCode4);
			smart.SetParamValue("@CustomCode5", dor.CustomCode5);
			smart.SetParamValue("@CustomText1", dor.CustomText1);
			smart.SetParamValue("@CustomText2", dor.CustomText2);
			smart.SetParamValue("@CustomText3", dor.CustomText3);
			smart.SetParamValue("@CustomText4", dor.CustomText4);
			smart.SetParamValue("@CustomText5", dor.CustomText5);
			smart.SetParamValue("@CustomNumber1", dor.CustomNumber1);
			smart.SetParamValue("@CustomNumber2", dor.CustomNumber2);
			smart.SetParamValue("@CustomNumber3", dor.CustomNumber3);
			smart.SetParamValue("@CustomNumber4", dor.CustomNumber4);
			smart.SetParamValue("@CustomNumber5", dor.CustomNumber5);
			smart.SetParamNullValue("@CustomDate1", dor.CustomDate1);
			smart.SetParamNullValue("@CustomDate2", dor.CustomDate2);
			smart.SetParamNullValue("@CustomDate3", dor.CustomDate3);
			smart.SetParamNullValue("@CustomDate4", dor.CustomDate4);
			smart.SetParamNullValue("@CustomDate5", dor.CustomDate5);
		}

		/// <summary>
		/// Method that supports the calculation of the net change in an account.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <param name="From">Starting bound of the period.</param>
		/// <param name="To">Ending bound of the period.</param>
		/// <param name="nullable"><B>True</B> to return a null value when no netchange entries
		///  are found in the period; <B>False</B> to return <B>zero</B></param>
		/// <returns>Net change value.</returns>
		public decimal? CalcNetChange(SqlDatabaseScope scope, int ID, DateTime? From, DateTime To, bool nullable)
		{
			// The cached command sums AR_AccountNetChange amounts for one account over a date
			// range.
			if(NetChange == null)
			{
				// Both sides are converted to date, so times of day are ignored and BETWEEN
				// includes both end days; a To value at 15:00 still counts entries posted later
				// that same day.
				NetChange = scope.Database.GetSqlStringCommand(
					"SELECT SUM(Amount) AS Amount FROM AR_AccountNetChange " + 
					"WHERE (ID = @ID) AND (Convert(date, PostingDate) BETWEEN Convert(date, @From) AND Convert(date, @To)) ");
				NetChange.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"  , SqlDbType.Int),
											new SqlParameter("@From", SqlDbType.DateTime),
											new SqlParameter("@To"  , SqlDbType.DateTime),
					                    });				
			}
			SmartCommand smart = new SmartCommand(NetChange);
			smart.SetParamValue("@ID", ID);

			// A null or DateTime.MinValue start means no lower bound, and is replaced by
			// SqlDateTime.MinValue because DateTime.MinValue is earlier than the SQL datetime type
			// can hold.
			if(From == null || From.Value.Equals(DateTime.MinValue))
					smart.SetParamValue("@From", SqlDateTime.MinValue.Value);
			else
				smart.SetParamValue("@From", From.Value);

			smart.SetParamValue("@To", To); 

			// SUM over no matching rows yields a single NULL, which reaches this code as DBNull.
			object sum = scope.ExecuteScalar(NetChange);

			// The nullable flag decides whether an empty period is reported as null or as zero; a
			// period with entries always returns their sum.
			if (Convert.IsDBNull(sum))
				return nullable ? null : 0.0m;

			return Convert.ToDecimal(sum);		
		}

		/// <summary>
		/// Method that supports the calculation of the balance due in an account.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <param name="From">Starting bound of the period.</param>
		/// <param name="To">Ending bound of the period.</param>
		/// <param name="nullable"><B>True</B> to return a null value when no due entries
		/// are found in the period; <B>False</B> to return <B>zero</B></param>
		/// <returns>Balance due value when period closed.</returns>
		public decimal? CalcBalanceDue(SqlDatabaseScope scope, int ID, DateTime? From, DateTime To, bool nullable)
		{
			// Same pattern as CalcNetChange, but over AR_AccountBalanceDue and with an extra
			// posting-date limit.
			if(Due == null)
			{
				// An amount counts when its due date falls between From and To and it was posted
				// on or before To, all compared by date only; an amount due in the range but
				// posted after To is left out.
				Due = scope.Database.GetSqlStringCommand(
					"SELECT SUM(Amount) AS Amount FROM AR_AccountBalanceDue " +
					"WHERE (ID = @ID) AND (CONVERT(DATE,DueDate) BETWEEN CONVERT(DATE, @From) AND CONVERT(DATE, @To)) " +
					"AND (CONVERT(DATE,PostingDate) <= CONVERT(DATE,@To)) ");
				Due.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"  , SqlDbType.Int),
											new SqlParameter("@From", SqlDbType.DateTime),
											new SqlParameter("@To"  , SqlDbType.DateTime),
					                    });				
			}
			SmartCommand smart = new SmartCommand(Due);
			smart.SetParamValue("@ID", ID);

			// As in CalcNetChange, a missing or minimal start date becomes the earliest SQL
			// datetime so every due date up to To is included.
			if(From == null || From.Value.Equals(DateTime.MinValue))
				smart.SetParamValue("@From", SqlDateTime.MinValue.Value);
			else
				smart.SetParamValue("@From", From.Value);

			smart.SetParamValue("@To", To); 

			object sum = scope.ExecuteScalar(Due);

			if (Convert.IsDBNull(sum))
				return nullable ? null : 0.0m;

			return Convert.ToDecimal(sum);
		}

		/// <summary>
		/// Method that supports the process that closes a period.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <param name="date">Closing period date.</param>
		/// <param name="balance">Account balance.</param>
		/// <param name="statement">Statement identification code.</param>
		public void ClosePeriod(SqlDatabaseScope scope, int ID, DateTime date, decimal balance, int statement)
		{
			// Writes the period closing values directly, without a timestamp check and without
			// changing LastUpdated.
			if(Close == null)
			{
				// Because LastUpdated is left as it is, a record loaded before this call can still
				// be saved through UpdateChanged, whose SET list does not touch these three
				// columns.
				Close = scope.Database.GetSqlStringCommand(
					"UPDATE AR_Account SET ClosingDate = @ClosingDate, ClosingBalance = @ClosingBalance, " + 
					"LastStatement = @LastStatement WHERE (ID = @ID) ");
				Close.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"           , SqlDbType.Int),
						                    new SqlParameter("@ClosingDate"  , SqlDbType.DateTime),
						                    new SqlParameter("@ClosingBalance"  , SqlDbType.Money),
						                    new SqlParameter("@LastStatement"  , SqlDbType.Int),
					                    });
				
			}
			SmartCommand smart = new SmartCommand(Close);
			smart.SetParamValue("@ID", ID);
			smart.SetParamValue("@ClosingDate", date);
			smart.SetParamValue("@ClosingBalance", balance);
			smart.SetParamValue("@LastStatement", statement);

			// The number of affected rows is not examined, so an unknown ID raises no error here.
			scope.ExecuteNonQuery(Close);	
		}

		/// <summary>
		/// Methods that support the execution of a
		/// command onto a data source based on SQL queries.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		public void MarkActivity(SqlDatabaseScope scope, int ID)
		{
			// Records the time of the latest activity on an account without changing LastUpdated,
			// so loaded copies of the record do not become stale.
			if(Activity == null)
			{
				Activity = scope.Database.GetSqlStringCommand(
					"UPDATE AR_Account SET LastActivity = @LastActivity WHERE (ID = @ID) ");
				Activity.Parameters.AddRange(
					new SqlParameter [] {
											new SqlParameter("@ID"           ,     SqlDbType.Int),
											new SqlParameter("@LastActivity" , SqlDbType.DateTime),
					                    });
				
			}
			SmartCommand smart = new SmartCommand(Activity);
			smart.SetParamValue("@ID", ID);
			// The local time of this machine is stored, not a time supplied by the caller or by
			// the database server.
			smart.SetParamValue("@LastActivity", DateTime.Now);

			scope.ExecuteNonQuery(Activity);
		}
	
		/// <summary>
		/// Method that checks for the existence of open entries
		/// for a specific account identification code.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <returns>True when there is at least 1 open entry.</returns>
		public static bool CheckOpenEntries(SqlDatabaseScope scope, int ID)
		{
			// Unlike the instance methods, this static query is built anew on each call and not
			// cached.
			SqlCommand cmd = scope.Database.GetSqlStringCommand(
				"SELECT TOP 1 * FROM AR_LedgerEntry WHERE AccountID = @ID AND ClosingDate IS NULL");
			scope.Database.AddParameter(cmd, "@ID", ID);

			using(SqlDataReader rdr = scope.ExecuteReader(cmd))
			{
				// Returning from inside the using block still disposes the reader.
				if(rdr.HasRows)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Method that checks for the closing date on all ledgers
		/// to an specific account identification code.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <param name="ID">Internal account identification code.</param>
		/// <returns>True when is not at least 1 ledger in the closing date.</returns>
		public static bool CheckClosingDate(SqlDatabaseScope scope, int ID)
		{
			// An entry counts when it was posted after the account's ClosingDate, or when the
			// account has never been closed, in which case any ledger entry makes the result true.
			SqlCommand cmd = scope.Database.GetSqlStringCommand(
				"SELECT TOP 1 * FROM AR_LedgerEntry AS LE " + 
				"INNER JOIN AR_Account AS A " + 
				"ON LE.AccountID = A.ID " + 
				"WHERE (LE.AccountID = @ID) AND ((LE.PostingDate > A.ClosingDate) " + 
				"OR (A.ClosingDate IS NULL))");
			scope.Database.AddParameter(cmd, "@ID", ID);

			using(SqlDataReader rdr = scope.ExecuteReader(cmd))
			{
				if(rdr.HasRows)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Method that count the number of existing accounts
		/// that have been defined.
		/// </summary>
		/// <param name="scope">SQL database scope of operation.</param>
		/// <returns>Count of number of accounts that exists.</returns>
		public static int Count(SqlDatabaseScope scope)
		{
			// Counts every row in AR_Account, whatever its status.
			SqlCommand cmd = scope.Database.GetSqlStringCommand("SELECT COUNT(*) FROM AR_Account");
			return Convert.ToInt32(scope.ExecuteScalar(cmd));
		}

		/// <summary>
		/// Cached commands, each null until the method that owns it first runs; the command is then
		/// built from that call's scope and its parameter values are overwritten on every later
		/// call.
		/// </summary>
		private SqlCommand Select        = null;
		private SqlCommand NetChange     = null;
		private SqlCommand Due           = null;
		private SqlCommand Concurrency   = null;
		private SqlCommand Add           = null;
		private SqlCommand Set           = null;
		private SqlCommand Activity      = null;
		private SqlCommand Close         = null;
		private SqlCommand Remove        = null;
	}
}
