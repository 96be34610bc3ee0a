/*
 * Reads receivable accounts and their aging buckets from SQL Server for reports, and defines
 * serializable containers that pair accounts with aging rows or statement customers with ledger
 * lines. Both queries keep only accounts listed in a #Account temporary table. The caller must
 * therefore create and fill that table on the same connection the scope uses before calling either
 * method. Each method returns a new list in query order and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;

namespace MELDADEX.AR.DB
{

#region CLASS recAccountAging

/// <summary>
/// One row per account from SelectAging. Due1 to Due4 hold summed open balances for age bands 0 to
/// 3, and Due4 also takes everything older.
/// </summary>
[Serializable()]
public class recAccountAging
{
    public int ID { get; set; }
    public decimal Due1 { get; set; }
    public decimal Due2 { get; set; }
    public decimal Due3 { get; set; }
    public decimal Due4 { get; set; }
}
#endregion
[Serializable()]
public class roaAccountAging
{
    public dorAccountBase[] Account;
    public recAccountAging[] Aging;
}

[Serializable()]
public class recCustomerStatement : dorAccountBase
{
    public AccountCreditLimitCheck CreditLimitCheck { get; set; }
    public string BillingAccountName { get; set; }
}
[Serializable()]
public class roaCustomerStatement
{
    public recCustomerStatement[] Customer;
    public dorAccountLedgerBase[] Ledger;
}



#region CLASS doAccountReport
public class doAccountReport : doBase
{
    #region METHOD SelectAccounts
    public static List<dorAccountBase> SelectAccounts(ISqlDatabaseScope scope, DateTime? To)
    {
        dorAccountBase AccountInfo;

        List<dorAccountBase> Collector;

        SqlCommand Command;
        SmartCommand SCommand;

        Collector = new List<dorAccountBase>();

        // Balance is the account's net change from fnAR_AccountNetChange with an open start and
        // @To as the end. BillingAccountCode is always returned as NULL, and rows come back
        // ordered by account number.
        Command = scope.Database.GetSqlStringCommand(
            "SELECT A.ID, A.LastUpdated, A.Number AS Number, A.Name, A.ExtCode, A.Title, A.FirstName, A.MiddleName, A.LastName, A.Suffix, A.JobTitle, A.Company, A.Type, A.Status, A.GroupID, A.PayTermsID, A.FinChargeID, A.ManagerID, A.CurrencyID, A.CreditLimit, A.BillingAccount, A.Address1, A.Address2, A.City, A.State, A.Zip, A.Country, A.PhoneNumber, A.MobileNumber, A.EMail "
            + ", NULL As BillingAccountCode, B.Amount AS Balance "
            + "FROM AR_Account AS A INNER JOIN #Account ON A.ID = #Account.ID CROSS APPLY fnAR_AccountNetChange(A.ID, NULL, @To) AS B ORDER BY A.Number");

        Command.Parameters.Add(new SqlParameter("@To", SqlDbType.DateTime));

        SCommand = new SmartCommand(Command);
        SCommand.SetParamNullValue("@To", To);

        using (SmartDataReader Reader = new SmartDataReader(scope.ExecuteReader(Command)))
        {
            while (Reader.Read())
            {
                AccountInfo = new dorAccountBase();
                doAccount.Copy(Reader, AccountInfo);

                Collector.Add(AccountInfo);
            }
        }

        return Collector;
    }
    #endregion

    #region METHOD SelectAging
    public static List<recAccountAging> SelectAging(ISqlDatabaseScope scope, DateTime To, int Days)
    {
        recAccountAging Aging; List<recAccountAging> Collector;
        SqlCommand Command; SmartCommand SCommand;

        Collector = new List<recAccountAging>();

        // The band is the whole number of @Day periods past the due date, found by integer
        // division and capped at 3. With Days = 30, an entry due 45 days before To gives 45 / 30 =
        // 1, which goes to Due2. An entry due 100 days before gives 3, which goes to Due4. An
        // entry due on To itself gives 0, which goes to Due1.
        Command = scope.Database.GetSqlStringCommand("SELECT AccountID AS ID, [0] AS Due1, [1] AS Due2, [2] AS Due3, [3] AS Due4 "
                    + "FROM (SELECT A.AccountID, B.AmountACY AS Balance, CASE DATEDIFF(day, A.DueDate, @To) / @Day WHEN 0 THEN 0 WHEN 1 THEN 1 WHEN 2 THEN 2 ELSE 3 END AS Band FROM AR_LedgerEntry A CROSS APPLY fnAR_LedgerBalance(A.ID, @To) AS B INNER JOIN #Account ON A.AccountID = #Account.ID "
                    + "WHERE (A.ClosingDate IS NULL OR A.ClosingDate > @To) AND (A.DueDate <= @To) ) AS L "
                    + "PIVOT ( SUM(Balance) FOR Band IN ([0], [1], [2], [3]) ) AS P");

        Command.Parameters.Add(new SqlParameter("@To", SqlDbType.DateTime));
        Command.Parameters.Add(new SqlParameter("@Day", SqlDbType.Int));

        SCommand = new SmartCommand(Command);
        SCommand.SetParamNullValue("@To", To);
        SCommand.SetParamValue("@Day", Days);

        using (SmartDataReader Reader = new SmartDataReader(scope.ExecuteReader(Command)))
        {
            while (Reader.Read())
            {
                Aging = new recAccountAging();

                // PIVOT yields one row per account that has at least one counted entry; accounts
                // without any are absent from the list.
                Aging.ID = Reader.GetInt32("ID");
                Aging.Due1 = Reader.GetDecimal("Due1");
                Aging.Due2 = Reader.GetDecimal("Due2");
                Aging.Due3 = Reader.GetDecimal("Due3");
                Aging.Due4 = Reader.GetDecimal("Due4");

                Collector.Add(Aging);
            }
        }

        return Collector;
    }
    #endregion
}
#endregion
}
