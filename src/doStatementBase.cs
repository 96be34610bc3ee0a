/*
 * Loads the item lines shown on an account statement. GetRmsItems builds its SQL on each call,
 * choosing between three queries by product and overDueItems. It binds the account and date range,
 * then maps each row to a recStatementItem. The command is kept in the sqlGetRmsItems field, but a
 * new one replaces it on every call.
 */
namespace MELDADEX.AR.DB
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;

	using MELDADEX.APP.Common;
	using MELDADEX.APP.DB;

	public class doStatementBase : doBase
	{
		#region Items
		/// <summary>
		/// Get data collection.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		public List<recStatementItem> GetRmsItems(SqlDatabaseScope scope, int ID, DateTime? From, DateTime To, int product, bool overDueItems = false)
		{
			recStatementItem dor;
			List<recStatementItem> list = new List<recStatementItem>();

			// A fresh command on each call keeps the parameters added below from piling up on a
			// reused one.
			sqlGetRmsItems = scope.Database.GetSqlStringCommand();

			string dateWhere;
			// Product 0 covers ledger entries of types 3 and 4 for the account. It takes
			// TransactionEntry lines for document types 3 and 4 and OrderEntry lines for document
			// type 4; order lines report SalesTax as 0.
			if (product == 0)
			{
				// An entry qualifies if it was posted within From..To, or posted by To and due on
				// or after From. For example, with From Jan 1 and To Jan 31, an entry posted Dec
				// 20 and due Jan 10 is included.
				dateWhere = @"((CONVERT(DATE,[AR_LedgerEntry].PostingDate) BETWEEN CONVERT(DATE,@From) AND CONVERT(DATE, @To)) 
                    OR (CONVERT(DATE,[AR_LedgerEntry].PostingDate)<= CONVERT(DATE, @To) AND CONVERT(DATE,[AR_LedgerEntry].DueDate)>= CONVERT(DATE, @From) ) )";
				// Overdue mode ignores From: it keeps entries not closed by To (ClosingDate null
				// or later) and due on or before To.
				if (overDueItems)
					dateWhere = "(ClosingDate IS NULL OR ClosingDate > @To) AND (CONVERT(DATE,DueDate) <= CONVERT(DATE, @To))";
				// In the UNION the column names come from the first SELECT, so the order line's
				// QuantityOnOrder is read back as Quantity.
				sqlGetRmsItems.CommandText = string.Format(@"SELECT * FROM (SELECT TE.ID, TE.TransactionNumber, TE.ItemID, I.ItemLookupCode, I.Description, TE.Quantity, TE.Price, TE.SalesTax 
                    FROM TransactionEntry AS TE LEFT OUTER JOIN Item AS I ON TE.ItemID = I.ID 
                    INNER JOIN [AR_LedgerEntry] ON [TE].[TransactionNumber]=[AR_LedgerEntry].[DocumentID] AND [AR_LedgerEntry].[StoreID]=[TE].[StoreID]
                    WHERE ([AR_LedgerEntry].AccountID = @ID) AND {0} AND 
                    ([AR_LedgerEntry].LedgerType IN (3, 4)) AND ([AR_LedgerEntry].DocumentType IN( 3,4)
                    ) 
                    UNION ALL
                    SELECT OE.ID, OE.OrderID AS [TransactionNumber], OE.ItemID, I.ItemLookupCode, I.[Description], OE.QuantityOnOrder, OE.Price,0 AS SalesTax 
                    FROM [OrderEntry] AS OE LEFT OUTER JOIN Item AS I ON OE.ItemID = I.ID
                    INNER JOIN [AR_LedgerEntry] ON [OE].[OrderID]=[AR_LedgerEntry].[DocumentID] AND [AR_LedgerEntry].[StoreID]=[OE].[StoreID]
                    WHERE ([AR_LedgerEntry].AccountID = @ID) AND {0} AND
                    ([AR_LedgerEntry].LedgerType IN (3, 4)) AND ([AR_LedgerEntry].DocumentType = 4)
                    )A  ORDER BY TransactionNumber, ItemLookupCode", dateWhere);
			}
			else
				sqlGetRmsItems.CommandText = 
					"SELECT TE.ID, TE.TransactionID AS TransactionNumber, TE.ItemID, I.ItemLookupCode, I.Description, TE.Quantity, TE.Price, TE.SalesTax " +
					"FROM TransactionEntry AS TE LEFT OUTER JOIN Item AS I ON TE.ItemID = I.ID " +
					"WHERE TE.TransactionID IN " +
					"(SELECT DISTINCT DocumentID FROM AR_LedgerEntry WHERE (AccountID = @ID) AND (CONVERT(DATE,PostingDate) BETWEEN CONVERT(DATE,@From) AND CONVERT(DATE, @To)) " +
					"AND (LedgerType IN (3, 4)) AND (DocumentType = 3) ) ORDER BY TE.TransactionID, I.ItemLookupCode";

			// @From is declared even when overDueItems makes the text not use it.
			sqlGetRmsItems.Parameters.AddRange(new[]
            {
                new SqlParameter("@ID", SqlDbType.Int),
                new SqlParameter("@From", SqlDbType.DateTime),
                new SqlParameter("@To", SqlDbType.DateTime)
            });
			SmartCommand sqlCommand = new SmartCommand(sqlGetRmsItems);
			sqlCommand.SetParamValue("@ID", ID);
			// A missing From, or DateTime.MinValue, becomes SqlDateTime.MinValue (1753-01-01),
			// because the SQL datetime type cannot hold DateTime.MinValue.
			if (From.HasValue && From.Value.Equals(DateTime.MinValue) == false)
			{
				sqlCommand.SetParamValue("@From", From.Value);
			}
			else
				sqlCommand.SetParamValue("@From", SqlDateTime.MinValue.Value);
			sqlCommand.SetParamValue("@To", To);

			using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(sqlGetRmsItems)))
				while (reader.Read())
				{
					dor = new recStatementItem();
					dor.ID = reader.GetInt32("ID");
					// In the non-zero product query this column is TE.TransactionID under the
					// TransactionNumber alias.
					dor.TransactionNumber = reader.GetInt32("TransactionNumber");
					dor.ItemID = reader.GetInt32("ItemID");
					dor.ItemLookupCode = reader.GetString("ItemLookupCode");
					dor.Description = reader.GetString("Description");
					dor.Quantity = reader.GetDouble("Quantity");
					dor.Price = reader.GetDecimal("Price");
					dor.SalesTax = reader.GetDecimal("SalesTax");
					list.Add(dor);
				}

			return list;
		}
		#endregion

		#region SQL

		/// <summary>
		/// Replaced on each GetRmsItems call rather than cached for reuse.
		/// </summary>
		private SqlCommand sqlGetRmsItems = null;
		#endregion
	}
}
