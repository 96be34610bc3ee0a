/*
 * Converts a receipt number into the ID of the matching order or transaction. Both methods return
 * 0 when no row matches, because Convert.ToInt32(null) is 0, and also when the ID is NULL; if
 * several rows share the number, the scalar is taken from the first row returned.
 */
using System;

using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    public class doRmsV3Helper : doBase
    {
        public static int ReceiptNumberToOrderID(SqlDatabaseScope scope, string number)
        {
            SqlCommand command = scope.Database.GetSqlStringCommand("SELECT ID FROM [Order] WHERE ReceiptNumber = @ReceiptNumber");
            scope.Database.AddParameter(command, "@ReceiptNumber", number);
            object result = scope.ExecuteScalar(command);
            return Convert.IsDBNull(result)
                ? 0
                : Convert.ToInt32(result);
        }

        public static int ReceiptNumberToTransactionID(SqlDatabaseScope scope, string number)
        {
            SqlCommand command = scope.Database.GetSqlStringCommand("SELECT ID FROM [Transaction] WHERE ReceiptNumber = @ReceiptNumber");
            scope.Database.AddParameter(command, "@ReceiptNumber", number);
            object result = scope.ExecuteScalar(command);
            return Convert.IsDBNull(result)
                ? 0
                : Convert.ToInt32(result);
        }
    }
}
