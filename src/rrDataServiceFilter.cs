/*
 * Helps filter accounts by store, with an SQL condition template and helpers that read a store ID
 * from a parameter string.
 */
using System;
using System.Text.RegularExpressions;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
  internal class rrDataServiceFilter
  {
    #region Constants
    /// <summary>
    /// {0} is the store ID and appears twice: once for the store's own accounts, once for accounts
    /// linked to customers active in that store's catalog.
    /// </summary>
    public const string ACCOUNT_FILTER = @"A.StoreID={0} OR
        A.ID IN(Select AccountID From AR_ACCOUNTLINK AL
        INNER JOIN CUSTOMER C ON AL.LINKID= C.AUTOID AND AL.LINKTYPE= 1 WHERE
                         C.syncGuid In(Select GC.SyncGuid FROM GlobalCatalog GC where
                            GC.TABLENAME= 'CUSTOMER' AND GC.STOREID={0} AND GC.IsActive=1))";

    private const string FLT_REGEX = @"storeID:\d+";
    #endregion
    #region Get methods
    /// <summary>
    /// Returns the number after the first colon, so "storeID:42" gives 42; no colon, or text that
    /// is not a number, gives 0.
    /// </summary>
    public static int GetStoreId(string Param)
    {
      int storeId = 0;
      string[] split = Param.Split(':');
      if (split.Length > 1)
        Int32.TryParse(split[1], out storeId);
      return storeId;
    }
    /// <summary>
    /// Null counts as empty; the match ignores case and may occur anywhere in the string.
    /// </summary>
    public static bool HasStoreId(string param)
    {
      string p = (param != null) ? param : "";
      return Regex.IsMatch(p, rrDataServiceFilter.FLT_REGEX, RegexOptions.IgnoreCase);
    }
    #endregion
  }
}
