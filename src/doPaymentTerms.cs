/*
 * Reads and writes rows of the AR_PaymentTerms table as dorPaymentTerms records. Get and GetList
 * load records, and Update sends a record to an insert or an in-place update according to its
 * RecState. Delete removes a record's row. Each method builds its SQL command on first use, keeps
 * it in a field and reuses it later with fresh parameter values. Updates and deletes match on both
 * ID and DBTimeStamp, so they leave alone a row that has changed since it was read, and each write
 * reads back the new timestamp for the next call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
  public class doPaymentTerms : doBase
  {
    #region Constants

    /// <summary>
    /// Passed to every SmartDataReader here, and used as the table of the default query in GetList.
    /// </summary>
    public const string TABLE_NAME = "AR_PaymentTerms";
    public const int TABLE_ID = 101101002;
    /// <summary>
    /// Column list for GetList; it uses the alias A, as Get's own SQL does.
    /// </summary>
    private const string COLUMN_LIST = "A.ID, A.DBTimeStamp, A.Code, A.Name, A.ExtCode, A.Inactive, A.DateDueType, A.GracePeriod, A.MinimumPayment, A.MLText";

    #endregion

    #region Cacheable

    /// <summary>
    /// Becomes true once UpdateAdd or UpdateModify has prepared its command on this instance.
    /// Before any insert or update, or after only reads and deletes, it stays false.
    /// </summary>
    public override bool Cacheable
    {
      get
      {
        return (_spInsertRecord != null) || (_spUpdateRecord != null);
      }
    }

    #endregion

    #region Get

    public dorPaymentTerms Get(SqlDatabaseScope scope, Int32 ID)
    {
      if (_spGetRecord == null)
      {
        _spGetRecord = scope.Database.GetSqlStringCommand("select ID, DBTimeStamp,\tCode, Name,\tExtCode, Inactive,  MLText, DateDueType, GracePeriod, MinimumPayment from AR_PaymentTerms A WHERE (A.ID = @ID)");

        _spGetRecord.Parameters.AddRange(new[] {
                                                 new SqlParameter("@ID", System.Data.SqlDbType.Int), 
                                               });
      }

      // The parameter is set through this wrapper, while the cached command itself is executed
      // below.
      SmartCommand cmd = new SmartCommand(_spGetRecord);

      cmd.SetParamValue("@ID", ID);

      dorPaymentTerms dor = null;
      using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_spGetRecord), TABLE_NAME))
      {
        // Only the first row is read; the WHERE clause filters on a single ID.
        if (dr.Read())
        {
          dor = new dorPaymentTerms();
          Read(dr, dor);
        }
      }

      return dor;
    }

    /// <summary>
    /// Copies the current row's columns into dor by name, so the reader must already be on a row.
    /// MLText is the only column read as nullable. DateDueType is read as a 16-bit integer and cast
    /// to the enum.
    /// </summary>
    internal static void Read(SmartDataReader dr, dorPaymentTerms dor)
    {
          
          dor.ID          = dr.GetInt32           ("ID");
          dor.TimeStamp   = dr.GetTimeStamp       ("DBTimeStamp");
          dor.Code        = dr.GetString          ("Code");
          dor.Name        = dr.GetString          ("Name");
          dor.ExtCode     = dr.GetString          ("ExtCode");
          dor.Inactive    = dr.GetBoolean         ("Inactive");
          dor.MLText      = dr.GetNullString      ("MLText");
          dor.DateDueType = (PaymentTermsDateDue) dr.GetInt16("DateDueType");
          dor.GracePeriod = dr.GetInt32           ("GracePeriod");
          dor.MinimumPayment = dr.GetDecimal      ("MinimumPayment");

    }

    #endregion

    #region GetList

    /// <summary>
    /// Returns the row with the given ID when ID is above zero, and every row the query selects
    /// when ID is 0 or negative. A null query falls back to one on this table built with "ID" and
    /// "Code". The result wraps an array, which is empty when nothing matches.
    /// </summary>
    public dolRecord<dorPaymentTerms> GetList(SqlDatabaseScope scope, rrTableQuery query, Int32 ID, string param)
    {
      if (query == null) 
        query = new rrTableQuery(TABLE_NAME, "ID", "Code");

      List<dorPaymentTerms> results = new List<dorPaymentTerms>();

      rrSelectQuery select = new rrSelectQuery(COLUMN_LIST);

      TableSelectBuilder builder = new TableSelectBuilder(scope, query, ID);

      if (ID > 0)
        builder.BuildSingle(select, ID);
      else
        builder.BuildSelect(select);
      
      // Each row becomes a new record, and the list keeps the order in which the reader returns
      // the rows.
      using (SmartDataReader dr = new SmartDataReader(scope.Database.ExecuteReader(builder.Command), TABLE_NAME))
      {
        while (dr.Read())
        {
          var dor = new dorPaymentTerms();
          
          dor.ID          = dr.GetInt32 ("ID");
          dor.TimeStamp   = dr.GetTimeStamp ("DBTimeStamp");
          dor.Code        = dr.GetString ("Code");
          dor.Name        = dr.GetString ("Name");
          dor.ExtCode     = dr.GetString ("ExtCode");
          dor.Inactive    = dr.GetBoolean("Inactive");
          dor.DateDueType = dr.GetEnum<PaymentTermsDateDue>("DateDueType");
          dor.GracePeriod = dr.GetInt32  ("GracePeriod");
          dor.MinimumPayment = dr.GetDecimal  ("MinimumPayment");
          dor.MLText      = dr.GetNullString ("MLText");
          results.Add(dor);
        }
      }

      return new dolRecord<dorPaymentTerms>(results.ToArray());
    }

    #endregion
  
    #region Update
    
    /// <summary>
    /// A null record throws before any database work.
    /// </summary>
    public void Update(SqlDatabaseScope scope, dorPaymentTerms dor)
    {
      if (dor == null)
        throw new ArgumentNullException("record");

      // New and NewModified both insert a new row, and Modified updates in place. Any other state
      // writes nothing.
      switch (dor.RecState)
      {
        case DataRecState.New:
        case DataRecState.NewModified:
          this.UpdateAdd(scope, dor);
          break;
        case DataRecState.Modified:
          this.UpdateModify(scope, dor);
          break;
        default:
          break;
      }
    }

    #endregion

    #region UpdateAdd
    
    /// <summary>
    /// Inserts dor as a new row, then copies the ID and DBTimeStamp that the server assigned back
    /// onto dor, so that a later update or delete has a timestamp that matches.
    /// </summary>
    private void UpdateAdd(SqlDatabaseScope scope, dorPaymentTerms dor)
    {
      if (_spInsertRecord == null)
      {
        // The trailing SELECT uses SCOPE_IDENTITY(), the identity created by this batch's INSERT,
        // so the row it returns is the one just added.
        _spInsertRecord = scope.Database.GetSqlStringCommand("INSERT INTO AR_PaymentTerms (Code, Name, ExtCode, Inactive, MLText, DateDueType, GracePeriod, MinimumPayment) Values (@Code, @Name, @ExtCode, @Inactive, @MLText, @DateDueType, @GracePeriod, @MinimumPayment);SELECT ID, DBTimeStamp FROM AR_PaymentTerms WHERE (ID = SCOPE_IDENTITY())"); 

        _spInsertRecord.Parameters.AddRange(new[] {
                                                    new SqlParameter("@Code"           , System.Data.SqlDbType.NVarChar,   20),
                                                    new SqlParameter("@Name"           , System.Data.SqlDbType.NVarChar,   50),
                                                    new SqlParameter("@ExtCode"        , System.Data.SqlDbType.NVarChar,   20),
                                                    new SqlParameter("@Inactive"       , System.Data.SqlDbType.Bit             ),
                                                    new SqlParameter("@DateDueType"    , System.Data.SqlDbType.TinyInt         ),
                                                    new SqlParameter("@GracePeriod"    , System.Data.SqlDbType.Int             ),
                                                    new SqlParameter("@MinimumPayment" , System.Data.SqlDbType.Decimal         ),
                                                    new SqlParameter("@MLText"         , System.Data.SqlDbType.NVarChar, Int32.MaxValue),
                                                  });
      }

      SmartCommand cmd = new SmartCommand(_spInsertRecord);

      cmd.SetParamValue("@Code"           , dor.Code);
      cmd.SetParamValue("@Name"           , dor.Name);
      cmd.SetParamValue("@ExtCode"        , dor.ExtCode);
      cmd.SetParamValue("@Inactive"       , dor.Inactive);
      cmd.SetParamEnumValue("@DateDueType", dor.DateDueType);
      cmd.SetParamValue("@GracePeriod"    , dor.GracePeriod);
      cmd.SetParamValue("@MinimumPayment" , dor.MinimumPayment);
      // MLText is the only value passed as possibly null.
      cmd.SetParamNullValue("@MLText"     , dor.MLText);
      
      using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_spInsertRecord), TABLE_NAME))
      {
        // Insert and update pass true, since their batches end in a SELECT that returns a row;
        // Delete passes false, since its batch returns none.
        dr.TestConcurrency(true);

        dor.ID        = dr.GetInt32       ("ID");
        dor.TimeStamp = dr.GetTimeStamp   ("DBTimeStamp");
      }
    }

    #endregion

    #region UpdateModify

    /// <summary>
    /// Updates the row for dor.ID only while its DBTimeStamp still equals dor.TimeStamp, then
    /// stores the row's current timestamp on dor. If another write changed the row first, the
    /// UPDATE matches no row.
    /// </summary>
    private void UpdateModify(SqlDatabaseScope scope, dorPaymentTerms dor)
    {
      if (_spUpdateRecord == null)
      {
        _spUpdateRecord = scope.Database.GetSqlStringCommand("UPDATE AR_PaymentTerms SET Code = @Code, Name = @Name, ExtCode = @ExtCode, Inactive = @Inactive, MLText = @MLText, DateDueType = @DateDueType, GracePeriod = @GracePeriod, MinimumPayment = @MinimumPayment WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp); SELECT DBTimeStamp FROM AR_PaymentTerms WHERE (ID = @ID)"); 

        _spUpdateRecord.Parameters.AddRange(new[] {
                                                    new SqlParameter("@ID"             , System.Data.SqlDbType.Int),
                                                    new SqlParameter("@TimeStamp"      , System.Data.SqlDbType.Timestamp),
                                                    new SqlParameter("@Code"           , System.Data.SqlDbType.NVarChar,   20),
                                                    new SqlParameter("@Name"           , System.Data.SqlDbType.NVarChar,   50),
                                                    new SqlParameter("@ExtCode"        , System.Data.SqlDbType.NVarChar,   20),
                                                    new SqlParameter("@Inactive"       , System.Data.SqlDbType.Bit                 ),
                                                    new SqlParameter("@DateDueType"    , System.Data.SqlDbType.TinyInt             ),
                                                    new SqlParameter("@GracePeriod"    , System.Data.SqlDbType.Int                 ),
                                                    new SqlParameter("@MinimumPayment" , System.Data.SqlDbType.Decimal             ),
                                                    new SqlParameter("@MLText"         , System.Data.SqlDbType.NVarChar,     Int32.MaxValue),
                                                  });
      }

      SmartCommand cmd = new SmartCommand(_spUpdateRecord);

      cmd.SetParamValue("@ID"            , dor.ID);
      // This must be the timestamp last loaded or returned by a write, or the WHERE clause above
      // will not match.
      cmd.SetParamNullValue("@TimeStamp" , dor.TimeStamp);
      cmd.SetParamValue("@Code"          , dor.Code);
      cmd.SetParamValue("@Name"          , dor.Name);
      cmd.SetParamValue("@ExtCode"       , dor.ExtCode);
      cmd.SetParamValue("@Inactive"      , dor.Inactive);
      cmd.SetParamEnumValue("@DateDueType", dor.DateDueType);
      cmd.SetParamValue("@GracePeriod"   , dor.GracePeriod);
      cmd.SetParamValue("@MinimumPayment", dor.MinimumPayment);
      cmd.SetParamNullValue("@MLText"    , dor.MLText);
      
      using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_spUpdateRecord), TABLE_NAME))
      {
        dr.TestConcurrency(true);
        dor.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
      }
    }
      
    #endregion

    #region Delete

    /// <summary>
    /// Deletes dor's row by matching both ID and DBTimeStamp, so a row changed since dor was read
    /// stays in place. A null record throws before any command is built.
    /// </summary>
    public void Delete(SqlDatabaseScope scope, dorPaymentTerms dor)
    {
      if (dor == null)
        throw new ArgumentNullException("record");
        
      if (_spDeleteRecord == null)
      {
        _spDeleteRecord = scope.Database.GetSqlStringCommand("DELETE FROM AR_PaymentTerms WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp)"); 

        _spDeleteRecord.Parameters.AddRange(new[] {
                                                    new SqlParameter("@ID", System.Data.SqlDbType.Int),
                                                    new SqlParameter("@TimeStamp", System.Data.SqlDbType.Timestamp),
                                                  });
      }

      SmartCommand cmd = new SmartCommand(_spDeleteRecord);

      cmd.SetParamValue("@ID"                , dor.ID);
      cmd.SetParamNullValue("@TimeStamp"      , dor.TimeStamp);

      using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_spDeleteRecord), TABLE_NAME))
      {
        dr.TestConcurrency(false);
      }
    }

    #endregion

    /// <summary>
    /// Each command is created on first use by its method and then reused by this instance; the
    /// insert and update commands also decide Cacheable.
    /// </summary>
    private SqlCommand _spGetRecord = null;
    private SqlCommand _spInsertRecord = null;
    private SqlCommand _spUpdateRecord = null;
    private SqlCommand _spDeleteRecord = null;
  }
}
