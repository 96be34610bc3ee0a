/*
 * Reads accounts-receivable accounts from AR_Account, aliased A, in four ways: one page of full
 * rows, a LIKE search over fixed text columns, a list of IDs only, and an unpaged select of full
 * rows. Get, GetIndexes and Select hand a rrSelectQuery to TableSelectBuilder. When the query
 * parameter carries a central-aware store filter, they widen the filter to that store's accounts
 * and to accounts linked to its active customers. Find writes its own SQL and parameters.
 * CreateBuffer fills the temporary table #Account with matching IDs, and DropBuffer removes that
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB {
	public static class doAccountList {

		#region SQL CODE DEFINITION

		/// <summary>
		/// Columns of alias A shared by every full-row select below; it is public, so code outside
		/// this class can reuse it.
		/// </summary>
		public const string BASE_SELECT =
			"A.ID, A.LastUpdated, A.Number AS Number, A.Name, A.ExtCode, A.Title, A.FirstName, " +
			"A.MiddleName, A.LastName, A.Suffix, A.JobTitle, A.Company, A.Type, A.Status, A.GroupID, " +
			"A.PayTermsID, A.FinChargeID, A.ManagerID, A.CurrencyID, A.CreditLimit, A.BillingAccount, " +
			"A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, A.PhoneNumber, A.MobileNumber, " +
			"A.EMail ";

		/// <summary>
		/// Adds the billing account's number and the balance to BASE_SELECT; these columns need the
		/// B and AR_AccountBalance joins of X_TABLE.
		/// </summary>
		const string X_SELECT =
			BASE_SELECT +
			", B.Number AS BillingAccountCode, AR_AccountBalance.Amount AS Balance";
		/// <summary>
		/// Left outer joins keep accounts that have no billing account or no balance row, and give
		/// them a null BillingAccountCode or Balance.
		/// </summary>
		const string X_TABLE =
			"LEFT OUTER JOIN AR_Account B ON A.BillingAccount = B.ID " +
			"LEFT OUTER JOIN AR_AccountBalance ON A.ID = AR_AccountBalance.ID";

		/// <summary>
		/// Only the billing-account join, used by GetIndexes, which selects A.ID alone.
		/// </summary>
		const string X2_TABLE =
			"LEFT OUTER JOIN AR_Account B ON A.BillingAccount = B.ID ";

		/// <summary>
		/// Passed together with X_TABLE to rrSelectQuery in Get and Select.
		/// </summary>
		const string X_TABLE_JOIN = "AR_Account:BillingAccount$B;AR_AccountBalance:ID";

		#endregion

		#region GET/FIND ACTION

		/// <summary>
		/// Returns one page of accounts with billing account number and balance. Returns null when
		/// BuildPaging reports failure.
		/// </summary>
		public static dolRecord<dorAccountBase> Get(SqlDatabaseScope scope, rrTableQuery query, int ID, string param) {
			dorAccountBase dor;
			int pageNumber, pageSize;

			List<dorAccountBase> list = new List<dorAccountBase>();

			rrSelectQuery selectSpec = new rrSelectQuery(X_SELECT, X_TABLE, X_TABLE_JOIN);

			// Limits rows to the store in query.Parameter, or to accounts linked (link type 1) to
			// a customer whose sync GUID is active in that store's GlobalCatalog. The store value
			// is inlined as the number StoreFilterHelper.GetRequestedStoreID reads, not passed as a parameter.
			if (StoreFilterHelper.HasCentralAwareStoreFilter(query.Parameter)) {
				bool hasFilter = !String.IsNullOrEmpty(selectSpec.Filter);
				if (hasFilter)
					selectSpec.Filter +=
						String.Format(@" AND A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
				else
					selectSpec.Filter = String.Format(@" A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
			}

			// The flag passed is true only when no positive ID was given.
			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, ID <= 0);

			if (!tsb.BuildPaging(selectSpec, ID, param, out pageNumber, out pageSize))
				return null;

			using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(tsb.Command), "AR_Account")) {
				while (dr.Read()) {
					dor = new dorAccountBase();
					doAccount.Copy(dr, dor);
					list.Add(dor);
				}
			}

			// The page count takes the place of the page number only when BuildPaging returned a
			// page number, and it uses the rows actually read.
			if (pageNumber > 0) pageNumber = tsb.CountPages(selectSpec, list.Count);
			return new dolRecord<dorAccountBase>(list.ToArray(), pageNumber, pageSize);
		}

		/// <summary>
		/// Searches accounts with the text filters in query.SystFilters, ANDed together, each one a
		/// LIKE test. With no filters there is no WHERE clause, and a positive MaxRecords still
		/// caps the rows.
		/// </summary>
		public static dolRecord<dorAccountBase> Find(SqlDatabaseScope scope, rrTableQuery query) {
			if (query == null) throw new ArgumentNullException("query");

			List<dorAccountBase> list = new List<dorAccountBase>();
			dorAccountBase dor;

			#region SQL SELECT PREPARATION

			SqlCommand cmd = scope.Database.GetSqlStringCommand();

			StringBuilder filterBuilder = new StringBuilder();
			if (query.SystFilters != null) {
				rrFilterConditionSql[] filterItems = query.SystFilters;
				for (int i = 0; i < filterItems.Length; i++) {
					rrFilterConditionSql filter = filterItems[i];

					// One parameter per filter, shared by every column in that field's OR group.
					string fieldParam = "@" + filter.Field + i;
					// Example: field City at index 2 with operator Contains and value Rome gives
					// parameter @City2 holding %Rome%.
					string fieldValue = AppendWildcards(filter);

					string f = null;
					// Fields not named here leave f null, so they add neither a condition nor a
					// parameter. The index i still advances, so parameter numbers can skip.
					switch (filter.Field) {
						case "Number":
							f = BuildFilter(filter, fieldParam, "A.Number", "A.Name");
							break;
						case "Company":
							f = BuildFilter(filter, fieldParam, "A.Company");
							break;
						case "FirstName":
							f = BuildFilter(filter, fieldParam, "A.FirstName");
							break;
						case "LastName":
							f = BuildFilter(filter, fieldParam, "A.LastName");
							break;
						case "Address":
							f = BuildFilter(filter, fieldParam, "A.Address1", "A.Address2");
							break;
						case "City":
							f = BuildFilter(filter, fieldParam, "A.City");
							break;
						case "State":
							f = BuildFilter(filter, fieldParam, "A.State");
							break;
						case "Zip":
							f = BuildFilter(filter, fieldParam, "A.Zip");
							break;
						case "Country":
							f = BuildFilter(filter, fieldParam, "A.Country");
							break;
						case "PhoneNumber":
							f = BuildFilter(filter, fieldParam, "A.PhoneNumber", "A.MobileNumber", "A.FaxNumber");
							break;
						case "CustomText":
							f = BuildFilter(filter, fieldParam, "A.CustomText1", "A.CustomText2", "A.CustomText3", "A.CustomText4", "A.CustomText5");
							break;
					}

					if (!String.IsNullOrEmpty(f)) {
						if (filterBuilder.Length > 0)
							filterBuilder.AppendFormat(" AND ({0})", f);
						else
							filterBuilder.AppendFormat("WHERE ({0})", f);

						// The parameter is added only when its condition is written, so each
						// parameter in the command is referred to by the SQL.
						scope.Database.AddParameter(cmd, fieldParam, fieldValue);
					}
				}
			}

			StringBuilder b = new StringBuilder();
			// SET ROWCOUNT caps the rows of the SELECT in the same batch, and the trailing SET
			// ROWCOUNT 0 lifts the cap again for the session.
			if (query.MaxRecords > 0)
				b.AppendFormat("SET ROWCOUNT {0} ; ", query.MaxRecords);
			b.AppendFormat("SELECT {0} ", X_SELECT);
			b.AppendFormat("FROM {0} AS A ", SQLQuery.WrapTableName(query.Name));
			b.AppendFormat("{0} {1} ", X_TABLE, filterBuilder.ToString());
			// Without a SortOrder, the query's Key is used as the ORDER BY text.
			b.AppendFormat("ORDER BY {0} ", query.SortOrder == null ? query.Key : SQLQuery.BuildOrder(query.SortOrder));
			if (query.MaxRecords > 0)
				b.Append("; SET ROWCOUNT 0");
			cmd.CommandText = b.ToString();

			#endregion

			using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(cmd), "AR_Account")) {
				while (dr.Read()) {
					dor = new dorAccountBase();
					doAccount.Copy(dr, dor);
					list.Add(dor);
				}
			}

			return new dolRecord<dorAccountBase>(list.ToArray());
		}

		/// <summary>
		/// Turns the filter value into a LIKE pattern: Contains gives %v%, EndsWith gives %v, and
		/// any other operator gives the prefix match v%. Example: Smi with a default operator
		/// becomes Smi%.
		/// </summary>
		static string AppendWildcards(rrFilterConditionSql filter) {
			string r;
			switch (filter.Operator) {
				case rrFilterComparisionOperator.Contains:
					r = String.Format("%{0}%", filter.Value);
					break;
				case rrFilterComparisionOperator.EndsWith:
					r = String.Format("%{0}", filter.Value);
					break;
				default:
					r = String.Format("{0}%", filter.Value);
					break;
			}
			return r;
		}

		static string BuildFilter(rrFilterConditionSql filter, string fieldParam, params string[] fields) {
			string f;
			if (fields == null || fields.Length < 1) { f = null; } else {
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < fields.Length; i++) {
					if (i > 0) builder.Append(" OR ");
					builder.AppendFormat("{0} LIKE {1}", fields[i], fieldParam);
				}
				f = builder.ToString();
			}
			return f;
		}

		#endregion

		#region BUFFER

		/// <summary>
		/// Returns only account IDs for the caller's filter text and parameters. When the store
		/// filter is appended to an existing filter, it is wrapped in parentheses so that it is
		/// ANDed as a whole.
		/// </summary>
		public static List<int> GetIndexes(SqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters) {
			rrSelectQuery selectSpec = new rrSelectQuery("A.ID", X2_TABLE, null);
			selectSpec.Filter = filter;
			selectSpec.Parameters = parameters;

			if (StoreFilterHelper.HasCentralAwareStoreFilter(query.Parameter)) {
				bool hasFilter = !String.IsNullOrEmpty(selectSpec.Filter);
				if (hasFilter)
					selectSpec.Filter +=
						String.Format(@" AND (A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1)))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
				else
					selectSpec.Filter = String.Format(@" A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
			}

			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, true);
			tsb.BuildSelect(selectSpec);

			List<int> list = new List<int>();
			using (SqlDataReader reader = scope.ExecuteReader(tsb.Command)) {
				while (reader.Read())
					list.Add(reader.GetInt32(0));
			}
			return list;
		}

		/// <summary>
		/// Inserts the IDs that match filter, ordered by the first column, into #Account, then
		/// returns the count of rows in that table. #Account is a SQL Server local temporary table,
		/// so only the connection that created it can see it, and DropBuffer must run on that scope
		/// to remove it.
		/// </summary>
		public static int CreateBuffer(ISqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters) {
			rrSelectQuery selectSpec = new rrSelectQuery("A.ID");
			selectSpec.Filter = filter;
			selectSpec.Parameters = parameters;
			selectSpec.Order = "1";
			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, true);
			tsb.BuildSelect(selectSpec);
			MELDADEX.APP.DB.Helper.CreateTempTable(scope, "Account", "ID int NOT NULL");
			tsb.Command.CommandText = "INSERT INTO #Account (ID) " + tsb.Command.CommandText;
			scope.ExecuteNonQuery(tsb.Command);
			return Convert.ToInt32(scope.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM #Account"));
		}

		public static void DropBuffer(ISqlDatabaseScope scope) {
			MELDADEX.APP.DB.Helper.DropTempTable(scope, "Account");
		}

		#endregion

		#region SELECT ACTION

		/// <summary>
		/// Returns every matching account as a full row with billing account number and balance,
		/// without paging. The caller's filter and parameters are used as given, and the store
		/// filter is appended as in GetIndexes.
		/// </summary>
		public static List<dorAccountBase> Select(ISqlDatabaseScope scope, rrTableQuery query, string filter, params SqlParamValue[] parameters) {
			dorAccountBase dor;
			List<dorAccountBase> list = new List<dorAccountBase>();

			rrSelectQuery selectSpec = new rrSelectQuery(X_SELECT, X_TABLE, X_TABLE_JOIN);
			selectSpec.Filter = filter;

			if (StoreFilterHelper.HasCentralAwareStoreFilter(query.Parameter)) {
				bool hasFilter = !String.IsNullOrEmpty(selectSpec.Filter);
				if (hasFilter)
					selectSpec.Filter +=
						String.Format(@" AND (A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1)))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
				else
					selectSpec.Filter = String.Format(@" A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))", StoreFilterHelper.GetRequestedStoreID(query.Parameter));
			}

			selectSpec.Parameters = parameters;

			TableSelectBuilder tsb = new TableSelectBuilder(scope, query, true);
			tsb.BuildSelect(selectSpec);

			using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(tsb.Command))) {
				while (dr.Read()) {
					dor = new dorAccountBase();
					doAccount.Copy(dr, dor);
					list.Add(dor);
				}
			}
			return list;
		}

		#endregion
	}
}
