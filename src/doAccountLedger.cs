/*
 * Reads and writes accounts-receivable ledger entries in AR_LedgerEntry, with amounts and balances
 * drawn from the fnAR_LedgerAmount and fnAR_LedgerBalance table functions. It offers a paged list,
 * a single read by ID, a net-change query over a date range, an overdue query, and a save path for
 * an entry together with its detail lines. Most SQL commands are built on first use, kept in
 * instance fields and reused with new parameter values. Two Field overloads turn reader rows into
 * records: the core one fills the columns every query shares, and the base one adds amounts,
 * balances and the customer lookup. Update saves the entry header by its record state first, and
 * then saves detail lines.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using MELDADEX.APP.DB;
using MELDADEX.AR.AddIn;
namespace MELDADEX.AR.DB
{
  public class doAccountLedger : doBase
  {
    public const string TABLE_NAME = "AR_LedgerEntry";
    public const int TABLE_ID = 101101020;

    /// <summary>
    /// True once the select, insert or update command has been built on this instance. A new
    /// instance reports false until one of them has run; the other cached commands do not count.
    /// </summary>
    public override Boolean Cacheable
    {
      get { return _SELECT != null || _INSERT != null || _UPDATE != null; }
    }

    /// <summary>
    /// Creates the detail data object on first access and returns the same instance afterwards, so
    /// every detail line in one Update call goes through one object.
    /// </summary>
    public doAccountLedgerDetail LED
    {
      get
      {
        if (_LED != null) return _LED;
        _LED = new doAccountLedgerDetail();
        return _LED;
      }
    }

    /// <summary>
    /// Returns one page of entries with customer code and name. TableSelectBuilder applies the
    /// query, ID and param to the select below, and the last argument names AR_Account as the
    /// lookup table for CustomerID. Returns null instead of an empty list when BuildPaging returns
    /// false.
    /// </summary>
    public dolRecord<dorAccountLedgerBase> GetList(SqlDatabaseScope scope,
      rrTableQuery query, int ID, string param)
    {
      List<dorAccountLedgerBase> LIST = new List<dorAccountLedgerBase>();

      rrSelectQuery rrq = new rrSelectQuery
        ("A.ID AS ID, A.LastUpdated, A.AccountID, A.CustomerID, A.StoreID, " +
        "A.DocumentType, A.DocumentID, A.PostingDate, A.DueDate, A.LedgerType, " +
        "A.Reference, A.Description, A.CurrencyID, A.CurrencyFactor, A.Positive, " +
        "A.ClosingDate, A.ReasonID, A.HoldReasonID, A.UndoReasonID, " +
        "A.AuditEntryID, A.PayMethodID, A.TransactionID, A.ExtReference, " +
        "B.Amount AS Amount, B.AmountLCY AS AmountLCY, B.AmountACY AS AmountACY, " +
        "C.Amount AS Balance, C.AmountLCY AS BalanceLCY, C.AmountACY AS BalanceACY, " +
        "AR_Account.Number AS CustomerCode, AR_Account.Name AS CustomerName",
        "LEFT OUTER JOIN AR_Account ON A.CustomerID = AR_Account.ID " +
        "CROSS APPLY fnAR_LedgerAmount(A.ID, NULL) AS B " +
        "CROSS APPLY fnAR_LedgerBalance(A.ID, NULL) AS C",
        "AR_Account:CustomerID");

      // The third argument tells the builder whether no positive ID was given, so an ID of 0 or
      // below is passed as true.
      TableSelectBuilder tsb = new TableSelectBuilder(scope, query, ID <= 0);

      Int32 pageNumber; Int32 pageSize;
      if (tsb.BuildPaging(rrq, ID, param, out pageNumber, out pageSize))
      {
        dorAccountLedgerBase DATA;
        using (SmartDataReader DR = new SmartDataReader(scope.ExecuteReader(
          tsb.Command), TABLE_NAME))
          while (DR.Read())
          {
            DATA = new dorAccountLedgerBase();
            Field(DR, DATA);
            LIST.Add(DATA);
          }
        // A positive page number is replaced by the CountPages result, which takes the number of
        // rows just read; a page number of zero or less is passed through unchanged.
        if (pageNumber > 0) pageNumber = tsb.CountPages(rrq, LIST.Count);

        return new dolRecord<dorAccountLedgerBase>(
          LIST.ToArray(), pageNumber, pageSize);
      }
      return null;
    }

    /// <summary>
    /// Reads one entry by ID, or returns null when no row matches. This query alone joins both the
    /// account and the customer and selects LinkType, LinkID and Comment, so those fields are
    /// filled only here.
    /// </summary>
    public dorAccountLedger Get(SqlDatabaseScope scope, Int32 ID)
    {
      
      if(_SELECT == null)
      {
        _SELECT = scope.Database.GetSqlStringCommand(
          "SELECT A.ID, A.LastUpdated, A.AccountID, A.CustomerID, A.StoreID, " +
          "A.LinkType, A.LinkID, A.DocumentType, A.DocumentID, A.PostingDate, A.DueDate, A.LedgerType, " +
          "A.Reference, A.Description, A.CurrencyID, A.CurrencyFactor, A.Positive, " +
          "A.ClosingDate, A.ReasonID, A.HoldReasonID, A.UndoReasonID, A.Comment, " +
          "A.AuditEntryID, A.PayMethodID, A.TransactionID, A.ExtReference, " +
          "B.Amount AS Amount, B.AmountLCY AS AmountLCY, B.AmountACY AS AmountACY, " +
          "C.Amount AS Balance, C.AmountLCY AS BalanceLCY, C.AmountACY AS BalanceACY, " +
          "ARA.Number AS AccountCode, ARA.Name AS AccountName, " +
          "ARC.Number AS CustomerCode, ARC.Name AS CustomerName " +
          "FROM AR_LedgerEntry AS A " +
          "LEFT OUTER JOIN AR_Account ARA ON A.AccountID = ARA.ID " +
          "LEFT OUTER JOIN AR_Account ARC ON A.CustomerID = ARC.ID " +
          "CROSS APPLY fnAR_LedgerAmount(A.ID, NULL) AS B " +
          "CROSS APPLY fnAR_LedgerBalance(A.ID, NULL) AS C " +
          "WHERE (A.ID = @ID)");

        _SELECT.Parameters.AddRange(new SqlParameter[] {
          new SqlParameter("@ID", SqlDbType.Int) 
        });
      }
      // SmartCommand wraps the cached command to set @ID. The reader below executes _SELECT
      // itself, which is the same pattern every cached command in this class uses.
      SmartCommand cmd = new SmartCommand(_SELECT);
      cmd.SetParamValue("@ID", ID);

      dorAccountLedger DORA = null;
      using (SmartDataReader DR = new SmartDataReader(scope.ExecuteReader(
        _SELECT), TABLE_NAME))
      {
        if(DR.Read())
        {
          DORA = new dorAccountLedger();
          Field(DR, DORA);
          // The account code comes through GetLookup with the entry's AccountID; the account name
          // is read as a possibly null string.
          DORA.AccountCode = DR.GetLookup("AccountCode", DORA.AccountID);
          DORA.AccountName = DR.GetNullString("AccountName");
          DORA.LinkType = DR.GetEnum<AccountLinkType>("LinkType");
          DORA.LinkID = DR.GetInt32("LinkID");
          DORA.Comment = DR.GetNullString("Comment");
        }
      }
      return DORA;
    }

    /// <summary>
    /// Fills the columns selected by every query in this class. Nullable columns such as
    /// ClosingDate and ExtReference use the GetNull readers. It is internal so other code that
    /// reads the same columns can reuse it.
    /// </summary>
    internal static void Field(SmartDataReader DR, dorAccountLedgerCore DATA)
    {
      DATA.ID = DR.GetInt32("ID");
      DATA.LastUpdated = DR.GetDateTime("LastUpdated");
      DATA.AccountID = DR.GetInt32("AccountID");
      DATA.CustomerID = DR.GetInt32("CustomerID");
      DATA.StoreID = DR.GetInt32("StoreID");
      DATA.DocumentType = DR.GetEnum<AccountDocumentType>("DocumentType");
      DATA.AuditEntryID = DR.GetInt32("AuditEntryID");
      DATA.DocumentID = DR.GetInt32("DocumentID");
      DATA.PostingDate = DR.GetDateTime("PostingDate");
      DATA.DueDate = DR.GetDateTime("DueDate");
      DATA.LedgerType = DR.GetEnum<AccountLedgerType>("LedgerType");
      DATA.Reference = DR.GetString("Reference");
      DATA.Description = DR.GetString("Description");
      DATA.CurrencyID = DR.GetInt32("CurrencyID");
      DATA.CurrencyFactor = DR.GetDouble("CurrencyFactor");
      DATA.Positive = DR.GetBoolean("Positive");
      DATA.ClosingDate = DR.GetNullDateTime("ClosingDate");
      DATA.ReasonID = DR.GetInt32("ReasonID");
      DATA.HoldReasonID = DR.GetInt32("HoldReasonID");
      DATA.UndoReasonID = DR.GetInt32("UndoReasonID");
      DATA.PayMethodID = DR.GetInt32("PayMethodID");
      DATA.TransactionID = DR.GetInt32("TransactionID");
      DATA.ExtReference = DR.GetNullString("ExtReference");
    }

    /// <summary>
    /// Adds the amounts and balances, both calculated by the table functions, to the core fields.
    /// </summary>
    private static void Field(SmartDataReader DR, dorAccountLedgerBase DATA)
    {
      // The cast makes the call resolve to the core overload. Without it, overload resolution
      // would pick this method again and recurse without end.
      Field(DR, (dorAccountLedgerCore)DATA);
      DATA.Amount = DR.GetDecimal("Amount");
      DATA.AmountLCY = DR.GetDecimal("AmountLCY");
      DATA.AmountACY = DR.GetDecimal("AmountACY");
      DATA.Balance = DR.GetDecimal("Balance");
      DATA.BalanceLCY = DR.GetDecimal("BalanceLCY");
      DATA.BalanceACY = DR.GetDecimal("BalanceACY");
      // Customer code and name are filled only when the customer differs from the account; when
      // the two IDs are equal they keep their defaults.
      if(DATA.CustomerID != DATA.AccountID)
      {
        DATA.CustomerCode = DR.GetLookup("CustomerCode", DATA.CustomerID);
        DATA.CustomerName = DR.GetNullString("CustomerName");
      }
    }

    /// <summary>
    /// Commands built lazily and cached per instance. Each is prepared against the scope that first
    /// uses it.
    /// </summary>
    private SqlCommand _SELECT = null;
    private SqlCommand _INSERT = null;
    private SqlCommand _UPDATE = null;
    private SqlCommand _TestConcurrency = null;
    private doAccountLedgerDetail _LED = null;

    /// <summary>
    /// Saves the header according to its state. Modified only runs the concurrency check and writes
    /// nothing. New inserts a row. Deleted writes the closing date, reasons and comment through
    /// doUpdate. Any other state skips the header. Detail lines follow when present.
    /// </summary>
    public void Update(SqlDatabaseScope scope, doaAccountLedger doa)
    {
      dorAccountLedger DOR = doa.REC;
      // One timestamp is taken per call, so the header write uses a single LastUpdated value.
      DateTime NOW = DateTime.Now;

      switch (DOR.RecState)
      {
        case DataRecState.Modified:
          doTest(scope, DOR);
          break;
        case DataRecState.New:
          doInsert(scope, DOR, NOW);
          break;
        case DataRecState.Deleted:
          doUpdate(scope, DOR, NOW);
          break;
      }

      // With no detail array, the method ends after the header and Detail stays null.
      if (doa.Detail == null) return;

      List<dorAccountLedgerDetailBase> llist =
        new List<dorAccountLedgerDetailBase>();
      // Maps each new line's negative temporary xID to the ID it holds after LED.Insert. A
      // duplicate negative xID makes Add throw partway through the loop.
      Dictionary<Int32, Int32> KEYS = new Dictionary<Int32, Int32>();
      foreach (dorAccountLedgerDetailBase DORD in doa.Detail)
      {
        /////////////////////////////////////////////////////////////
        //CREATING NEW LINES.
        /////////////////////////////////////////////////////////////
        if(DORD.RecState == DataRecState.New) 
        {
          // KEYS reads DORD.ID after this insert, so the ID recorded is the one the line holds
          // once LED.Insert returns.
          LED.Insert(scope, DOR, DORD);
          llist.Add(DORD);
          if (DORD.xID < 0)
            KEYS.Add(DORD.xID, DORD.ID);
        }
      }

      // This loop runs only after every insert. That lets a deleted line refer to a line created
      // earlier in this same call.
      foreach (dorAccountLedgerDetailBase DORD in doa.Detail)
      {
        /////////////////////////////////////////////////////////////
        //UNDOING LINES.
        /////////////////////////////////////////////////////////////
        if (DORD.RecState == DataRecState.Deleted)
        {
          // A negative UnapplyEntryID is a temporary key. For example, -3 becomes the ID recorded
          // for the new line whose xID was -3. A key with no entry in KEYS throws
          // KeyNotFoundException.
          if (DORD.UnapplyEntryID < 0)
            DORD.UnapplyEntryID = KEYS[DORD.UnapplyEntryID];
          LED.Update(scope, DOR, DORD);
          llist.Add(DORD);
        }
      }

      // Detail is replaced by only the lines processed here: new lines first, then deleted ones.
      // Lines in any other state drop out of the array.
      doa.Detail = llist.ToArray();
    }

    /// <summary>
    /// Checks that the stored row still carries the LastUpdated value the record was read with. A
    /// row comes back only on a match, and the reader's TestConcurrency acts on that result.
    /// </summary>
    private void doTest(SqlDatabaseScope scope, dorAccountLedger DOR)
    {
      if(_TestConcurrency == null)
      {
        _TestConcurrency = scope.Database.GetSqlStringCommand(
          "SELECT ID FROM AR_LedgerEntry WHERE (ID = @ID) AND (LastUpdated = @TimeStamp) ");

        _TestConcurrency.Parameters.AddRange(new SqlParameter[] {
          new SqlParameter("@ID", SqlDbType.Int),
          new SqlParameter("@TimeStamp", SqlDbType.DateTime) });
      }
      SmartCommand CMD = new SmartCommand(_TestConcurrency);
      CMD.SetParamValue("@ID", DOR.ID);
      CMD.SetParamValue("@TimeStamp", DOR.LastUpdated);

      using (SmartDataReader SDR = new SmartDataReader(
        scope.ExecuteReader(_TestConcurrency), TABLE_NAME))
        SDR.TestConcurrency();
    }

    /// <summary>
    /// Inserts the header with LastUpdated set to NOW. The batched SELECT on SCOPE_IDENTITY returns
    /// the new ID and the stored timestamp, and both are copied onto the record before
    /// AcceptChanges.
    /// </summary>
    private void doInsert(SqlDatabaseScope scope, 
      dorAccountLedger DOR, DateTime NOW)
    {
      if (_INSERT == null)
      {
        _INSERT = scope.Database.GetSqlStringCommand(
          "INSERT INTO AR_LedgerEntry ( LastUpdated, AccountID, CustomerID, StoreID, LinkType, LinkID, " +
          "DocumentType, DocumentID, PostingDate, DueDate, LedgerType, Reference, Description, " +
          "CurrencyID, CurrencyFactor, Positive, ClosingDate, ReasonID, HoldReasonID, UndoReasonID, " +
          "Comment, AuditEntryID, PayMethodID, TransactionID, ExtReference ) " +
          "VALUES (@LastUpdated, @AccountID, @CustomerID, @StoreID, @LinkType, @LinkID, " +
          "@DocumentType, @DocumentID, @PostingDate, @DueDate, @LedgerType, @Reference, @Description, " +
          "@CurrencyID, @CurrencyFactor, @Positive, @ClosingDate, @ReasonID, @HoldReasonID, " +
          "@UndoReasonID, @Comment, @AuditEntryID, @PayMethodID, @TransactionID, @ExtReference ); " +
          "SELECT ID, LastUpdated FROM AR_LedgerEntry WHERE (ID = SCOPE_IDENTITY())");

        // SqlClient binds parameters by name, so this list need not follow the column order in the
        // INSERT text.
        _INSERT.Parameters.AddRange(new SqlParameter[] {
          new SqlParameter("@LastUpdated", SqlDbType.DateTime),
          new SqlParameter("@AccountID", SqlDbType.Int),
          new SqlParameter("@CustomerID", SqlDbType.Int),
          new SqlParameter("@StoreID", SqlDbType.Int),
          new SqlParameter("@LinkType", SqlDbType.TinyInt),
          new SqlParameter("@LinkID", SqlDbType.Int),
          new SqlParameter("@AuditEntryID", SqlDbType.Int),
          new SqlParameter("@DocumentType", SqlDbType.TinyInt),
          new SqlParameter("@DocumentID", SqlDbType.Int),
          new SqlParameter("@PostingDate", SqlDbType.DateTime),
          new SqlParameter("@DueDate", SqlDbType.DateTime),
          new SqlParameter("@LedgerType", SqlDbType.TinyInt),
          new SqlParameter("@Reference", SqlDbType.NVarChar, 20),
          new SqlParameter("@Description", SqlDbType.NVarChar, 50),
          new SqlParameter("@CurrencyID", SqlDbType.Int),
          new SqlParameter("@CurrencyFactor", SqlDbType.Float),
          new SqlParameter("@Positive", SqlDbType.Bit),
          new SqlParameter("@ClosingDate", SqlDbType.DateTime),
          new SqlParameter("@ReasonID", SqlDbType.Int),
          new SqlParameter("@HoldReasonID", SqlDbType.Int),
          new SqlParameter("@UndoReasonID", SqlDbType.Int),
          new SqlParameter("@PayMethodID", SqlDbType.Int),
          new SqlParameter("@TransactionID", SqlDbType.Int),
          new SqlParameter("@ExtReference", SqlDbType.NVarChar, 50),
          new SqlParameter("@Comment", SqlDbType.NVarChar, 255)});
      }
      SmartCommand CMD = new SmartCommand(_INSERT);
      CMD.SetParamValue("@LastUpdated", NOW);
      CMD.SetParamValue("@AccountID", DOR.AccountID);
      CMD.SetParamValue("@CustomerID", DOR.CustomerID);
      CMD.SetParamValue("@StoreID", DOR.StoreID);
      CMD.SetParamEnumValue("@LinkType", DOR.LinkType);
      CMD.SetParamValue("@LinkID", DOR.LinkID);
      CMD.SetParamValue("@AuditEntryID", DOR.AuditEntryID);
      CMD.SetParamEnumValue("@DocumentType", DOR.DocumentType);
      CMD.SetParamValue("@DocumentID", DOR.DocumentID);
      CMD.SetParamValue("@PostingDate", DOR.PostingDate);
      CMD.SetParamValue("@DueDate", DOR.DueDate);
      CMD.SetParamEnumValue("@LedgerType", DOR.LedgerType);
      CMD.SetParamValue("@Reference", DOR.Reference);
      CMD.SetParamValue("@Description", DOR.Description);
      CMD.SetParamValue("@CurrencyID", DOR.CurrencyID);
      CMD.SetParamValue("@CurrencyFactor", DOR.CurrencyFactor);
      CMD.SetParamValue("@Positive", DOR.Positive);
      // ClosingDate, ExtReference and Comment are set through SetParamNullValue, matching the
      // nullable columns read by Field and Get.
      CMD.SetParamNullValue("@ClosingDate", DOR.ClosingDate);
      CMD.SetParamValue("@ReasonID", DOR.ReasonID);
      CMD.SetParamValue("@HoldReasonID", DOR.HoldReasonID);
      CMD.SetParamValue("@UndoReasonID", DOR.UndoReasonID);
      CMD.SetParamValue("@PayMethodID", DOR.PayMethodID);
      CMD.SetParamValue("@TransactionID", DOR.TransactionID);
      CMD.SetParamNullValue("@ExtReference", DOR.ExtReference);
      CMD.SetParamNullValue("@Comment", DOR.Comment);

      using (SmartDataReader SDR = new SmartDataReader(
        scope.ExecuteReader(_INSERT), TABLE_NAME))
      {
        // The result is checked before ID and LastUpdated are read from the returned row.
        SDR.TestConcurrency(true);
        DOR.ID = SDR.GetInt32("ID");
        DOR.LastUpdated = SDR.GetDateTime("LastUpdated");
      }
      DOR.AcceptChanges();
    }

    /// <summary>
    /// Writes only LastUpdated, ClosingDate, HoldReasonID, UndoReasonID and Comment. The WHERE
    /// clause matches only while the stored timestamp equals the one the record was read with. The
    /// trailing SELECT returns the row's current LastUpdated.
    /// </summary>
    private void doUpdate(SqlDatabaseScope scope, dorAccountLedger DOR, DateTime NOW)
    {
      if (_UPDATE == null)
      {
        _UPDATE = scope.Database.GetSqlStringCommand(
          "UPDATE AR_LedgerEntry " +
          "SET LastUpdated = @LastUpdated, ClosingDate = @ClosingDate, HoldReasonID = " +
          "@HoldReasonID, UndoReasonID = @UndoReasonID, Comment = @Comment " +
          "WHERE (ID = @ID) AND (LastUpdated = @TimeStamp); " +
          "SELECT LastUpdated FROM AR_LedgerEntry WHERE (ID = @ID)");

        _UPDATE.Parameters.AddRange(new SqlParameter[] {
         new SqlParameter("@ID", SqlDbType.Int),
         new SqlParameter("@TimeStamp", SqlDbType.DateTime),
         new SqlParameter("@LastUpdated", SqlDbType.DateTime),
         new SqlParameter("@ClosingDate", SqlDbType.DateTime),
         new SqlParameter("@HoldReasonID", SqlDbType.Int),
         new SqlParameter("@UndoReasonID", SqlDbType.Int),
         new SqlParameter("@Comment", SqlDbType.NVarChar, 255)});
      }
      SmartCommand CMD = new SmartCommand(_UPDATE);
      CMD.SetParamValue("@ID", DOR.ID);
      // @TimeStamp takes the old value before DOR.LastUpdated is overwritten below. Reversing that
      // order would compare against the new timestamp.
      CMD.SetParamValue("@TimeStamp", DOR.LastUpdated);
      CMD.SetParamValue("@LastUpdated", NOW);
      CMD.SetParamNullValue("@ClosingDate", DOR.ClosingDate);
      CMD.SetParamValue("@HoldReasonID", DOR.HoldReasonID);
      CMD.SetParamValue("@UndoReasonID", DOR.UndoReasonID);
      CMD.SetParamNullValue("@Comment", DOR.Comment);

      using (SmartDataReader SDR = new SmartDataReader(
        scope.ExecuteReader(_UPDATE), TABLE_NAME))
      {
        SDR.TestConcurrency(true);
        DOR.LastUpdated = SDR.GetDateTime("LastUpdated");
      }
      DOR.AcceptChanges();
    }

    /// <summary>
    /// Builds a new command on each call and sets only DocumentID. LastUpdated is not changed, so
    /// records read earlier still pass the timestamp checks in doTest and doUpdate.
    /// </summary>
    public void LinkDocument(SqlDatabaseScope scope,
      Int32 ID, Int32 documentID)
    {
      SqlCommand cmd = scope.Database.GetSqlStringCommand(
        "UPDATE AR_LedgerEntry SET DocumentID = @DocumentID " +
        "WHERE (ID = @ID)");
      scope.Database.AddParameter(cmd, "@ID", ID);
      scope.Database.AddParameter(cmd, "@DocumentID", documentID);
      scope.ExecuteNonQuery(cmd);
    }

    SqlCommand _SELECTRANGE = null;
    SqlCommand _SELECTDUE = null;

    public List<dorAccountLedgerBase> GetNetChange(SqlDatabaseScope scope,
      Int32 ID, DateTime? From, DateTime To)
    {
      List<dorAccountLedgerBase> LIST = new List<dorAccountLedgerBase>();
      if(_SELECTRANGE == null)
      {
        _SELECTRANGE = scope.Database.GetSqlStringCommand(
          "SELECT A.ID AS ID, A.LastUpdated, A.AccountID, A.CustomerID, A.StoreID, " +
          "A.DocumentType, A.DocumentID, A.PostingDate, A.DueDate, A.LedgerType, " +
          "A.Reference, A.Description, A.CurrencyID, A.CurrencyFactor, A.Positive, " +
          "A.ClosingDate, A.ReasonID, A.HoldReasonID, A.UndoReasonID, " +
          "A.AuditEntryID, A.PayMethodID, A.TransactionID, A.ExtReference, " +
          "C.Number AS CustomerCode, C.Name AS CustomerName, " +
          "LA.Amount AS Amount, LA.AmountLCY AS AmountLCY, " +
          "LA.AmountACY AS AmountACY, LB.Amount AS Balance, " +
          "LB.AmountLCY AS BalanceLCY, LB.AmountACY AS BalanceACY " +
          "FROM AR_LedgerEntry A " +
          "LEFT OUTER JOIN AR_Account AS C ON A.CustomerID = C.ID " +
          "CROSS APPLY fnAR_LedgerAmount(A.ID, @To) AS LA " +
          "CROSS APPLY fnAR_LedgerBalance(A.ID, @To) AS LB " +
          "WHERE A.ID IN (SELECT DISTINCT LedgerEntryID FROM AR_LedgerEntryDetail " +
          "WHERE (AccountID = @ID) AND (CONVERT(DATE,PostingDate) BETWEEN CONVERT(DATE, @From) " +
          "AND CONVERT(DATE, @To) OR (CONVERT(DATE,PostingDate)<= CONVERT(DATE, @To) " +
          "AND CONVERT(DATE,DueDate)>= CONVERT(DATE, @From) )) AND (DetailType = 0 OR DetailType > 9) ) " +
          "ORDER BY A.PostingDate");

        _SELECTRANGE.Parameters.AddRange(new SqlParameter[]
          {
            new SqlParameter("@ID", SqlDbType.Int),
            new SqlParameter("@From", SqlDbType.DateTime),
            new SqlParameter("@To", SqlDbType.DateTime)
          });
      }
      SmartCommand cmd = new SmartCommand(_SELECTRANGE);

      cmd.SetParamValue("@ID", ID);
      // A null From, or DateTime.MinValue, becomes SqlDateTime.MinValue. The year-1
      // DateTime.MinValue is below the range SQL datetime accepts.
      if (From.HasValue && !From.Value.Equals(DateTime.MinValue)) cmd.SetParamValue("@From", From.Value);
      else cmd.SetParamValue("@From", SqlDateTime.MinValue.Value);
      cmd.SetParamValue("@To", To);

      using (SmartDataReader SDR = new SmartDataReader(
        scope.ExecuteReader(_SELECTRANGE), TABLE_NAME))
        while (SDR.Read())
        {
          dorAccountLedgerBase DLR = new dorAccountLedgerBase();
          Field(SDR, DLR);
          LIST.Add(DLR);
        }
      return LIST;
    }

    public List<dorAccountLedgerBase> GetOverdue(SqlDatabaseScope scope,
      Int32 ID, DateTime To)
    {
      List<dorAccountLedgerBase> LIST = new List<dorAccountLedgerBase>();
      if (_SELECTDUE == null)
      {
        _SELECTDUE = scope.Database.GetSqlStringCommand(
          "SELECT A.ID AS ID, A.LastUpdated, A.AccountID, A.CustomerID, A.StoreID, " +
          "A.DocumentType, A.DocumentID, A.PostingDate, A.DueDate, A.LedgerType, " +
          "A.Reference, A.Description, A.CurrencyID, A.CurrencyFactor, A.Positive, " +
          "A.ClosingDate, A.ReasonID, A.HoldReasonID, A.UndoReasonID, " +
          "A.AuditEntryID, A.PayMethodID, A.TransactionID, A.ExtReference, " +
          "C.Number AS CustomerCode, C.Name AS CustomerName, " +
          "LA.Amount AS Amount, LA.AmountLCY AS AmountLCY, " +
          "LA.AmountACY AS AmountACY, LB.Amount AS Balance, " +
          "LB.AmountLCY AS BalanceLCY, LB.AmountACY AS BalanceACY " +
          "FROM AR_LedgerEntry A " +
          "LEFT OUTER JOIN AR_Account AS C ON A.CustomerID = C.ID " +
          "CROSS APPLY fnAR_LedgerAmount(A.ID, @To) AS LA " +
          "CROSS APPLY fnAR_LedgerBalance(A.ID, @To) AS LB " +
          "WHERE (A.AccountID = @ID) AND (A.ClosingDate IS NULL OR A.ClosingDate > @To) " +
          "AND (CONVERT(DATE,A.DueDate) <= CONVERT(DATE, @To)) " +
          "AND (LB.AmountACY <> 0) ORDER BY A.DueDate");

        _SELECTDUE.Parameters.AddRange(new SqlParameter[]
          {
            new SqlParameter("@ID", SqlDbType.Int),
            new SqlParameter("@To", SqlDbType.DateTime)
          });
      }
      SmartCommand cmd = new SmartCommand(_SELECTDUE);

      // @To serves both the date filters and the amount and balance functions, so the balance test
      // and the due test use the same cut-off.
      cmd.SetParamValue("@ID", ID);
      cmd.SetParamValue("@To", To);

      using (SmartDataReader SDR = new SmartDataReader(
        scope.ExecuteReader(_SELECTDUE), TABLE_NAME))
        while (SDR.Read())
        {
          dorAccountLedgerBase DLR = new dorAccountLedgerBase();
          Field(SDR, DLR);
          LIST.Add(DLR);
        }
      return LIST;
    }
  }
}
