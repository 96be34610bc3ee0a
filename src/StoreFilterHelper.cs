namespace MELDADEX.AR.DB {
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A class containing a collection of helper methods related to storeIDs, such as
    /// FilterData related methods.
    /// </summary>
    internal class StoreFilterHelper {
        /// <summary>
        /// StoreID clause used for accounts
        /// </summary> 
        internal const string FILTER_STORE_ACCOUNTS = @"A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))";

        /// <summary>
        /// Gets the StoreId value contained in the string containing the search parameter
        /// By convention, the parameter sent by SmartUI is of the form:
        /// storeID: number
        /// Example:
        ///     - "storeID: 28"
        /// Returns 0 when the value after the first colon is not a number.
        /// </summary>
        internal static int GetRequestedStoreID(string parameter) {
            int requestedStoreID = 0;
            // A null parameter throws here, and the text before the colon is never checked.
            var parts = parameter.Split(':');
            if (parts.Length > 1) {
                // Only the text between the first and second colon is parsed. Surrounding spaces
                // are allowed, so "storeID: 28" gives 28, and a failed parse leaves 0.
                int.TryParse(parts[1], out requestedStoreID);
            }

            return requestedStoreID;
        }

        /// <summary>
        /// Gets a value indicating whether the storeID search parameter is contained
        /// within the given parameter
        /// </summary>
        internal static bool HasCentralAwareStoreFilter(string parameter) {
            // Null counts as empty and gives false. Spaces may follow the colon, so both
            // "storeID:28" and "storeID: 28" match, as GetRequestedStoreID reads them.
            return Regex.IsMatch(parameter ?? "", @"storeID:\s*\d+", RegexOptions.IgnoreCase);
        }
    }
}
