/*
 * Reads, inserts, updates and deletes rows of the AR_PaymentProfile table as dorPaymentProfile
 * records, and declares a serializable dorReasonCode record. GetList uses TableSelectBuilder to
 * build a select, reads the rows through SmartDataReader, and returns them in a dolRecord. Update
 * looks at the record's RecState and calls either executeInsert or executeUpdate. Each write
 * method builds its SqlCommand on first use, keeps it in a field, and sets every parameter again
 * on each call. Update and delete match both ID and DBTimeStamp, and insert and update copy the
 * values the database assigns back onto the record.
 */
namespace MELDADEX.AR.DB
{
     using System;
     using System.Data;
     using System.Data.SqlClient;
     using System.Collections.Generic;
     using MELDADEX.APP.DB;

     /// <summary>
     /// One instance keeps its insert, update and delete commands in fields, so the commands are
     /// built from the Database of the first scope that reaches each method and are reused on later
     /// calls.
     /// </summary>
     public class doPaymentProfile : doBase
     {

          #region Constants
          //-------------------------------------------------------------------------------
          public const string TABLE_NAME = "AR_PaymentProfile";
          public const int TABLE_ID = 101101004;
          /// <summary>
          /// Every column is prefixed with the alias A, so the table in the query that
          /// TableSelectBuilder produces must be aliased A, and each column name must match a name
          /// GetList reads from the reader.
          /// </summary>
          private const string SELECT_COLUMNS = "A.ID, A.DBTimeStamp, A.Code, A.Name, A.ExtCode, A.Inactive, A.MLText, A.MasterAccount, A.MasterPayRate, A.PeriodType, A.PaymentPeriod, A.NoOfPayments, A.PaymentDelay, A.InitialPayment, A.InterestMethod, A.InterestDelay, A.InterestRate ";
          /// <summary>
          /// Becomes true as soon as executeInsert or executeUpdate has built its command; building
          /// only the delete command leaves it false.
          /// </summary>
          public override bool Cacheable { get { return _CMD_INSERT != null || _CMD_UPDATE != null; } }
          #endregion

          #region Cached Commands
          //-------------------------------------------------------------------------------
          private SqlCommand _CMD_INSERT = null;
          /// <summary>
          /// Each command is null until the method that uses it runs for the first time. Its
          /// parameter values are overwritten on every call, so at any moment they hold the values
          /// of the latest call.
          /// </summary>
          private SqlCommand _CMD_UPDATE = null;
          private SqlCommand _CMD_DELETE = null;
          #endregion
          
          #region Get Functions
          //-------------------------------------------------------------------------------
          // This method populates a RecordList record based on the ID parameter passed in.
          //-------------------------------------------------------------------------------
          public dolRecord<dorPaymentProfile> GetList(SqlDatabaseScope scope, rrTableQuery query, int ID, string param)
          {
               // A null query is replaced by a default rrTableQuery on this table, built from "ID"
               // and "Code", so callers may pass null.
               if (query == null)
                    query = new rrTableQuery(TABLE_NAME, "ID", "Code");

               List<dorPaymentProfile> dorList = new List<dorPaymentProfile>();
               dorPaymentProfile dor;

               rrSelectQuery selectQuery = new rrSelectQuery(SELECT_COLUMNS);
               TableSelectBuilder tsb = new TableSelectBuilder(scope, query, ID);

               // The ID picks the shape of the select: 0 or any negative value goes to BuildSelect
               // for all rows the query allows, while a positive value such as 7 goes to
               // BuildSingle for that one row. The builder also receives the same ID in its
               // constructor.
               if (ID <= 0)
                    tsb.BuildSelect(selectQuery);
               else
                    tsb.BuildSingle(selectQuery, ID);

               // Using structure ensures that the IDataReader will be closed after we're done
               using (SmartDataReader dr = new SmartDataReader(scope.Database.ExecuteReader(tsb.Command), TABLE_NAME))
               {
                    // Each row read becomes one record. When no rows match, the loop never runs
                    // and the result wraps an empty array.
                    while (dr.Read())
                    {
                         // Only MLText is read through GetNullString. Both enums are read through
                         // GetEnum, and the byte fields match the TinyInt parameters the write
                         // commands declare.
                         dor = new dorPaymentProfile
                              {
                                   ID = dr.GetInt32("ID"),
                                   TimeStamp = dr.GetTimeStamp("DBTimeStamp"),
                                   Code = dr.GetString("Code"),
                                   Name = dr.GetString("Name"),
                                   ExtCode = dr.GetString("ExtCode"),
                                   Inactive = dr.GetBoolean("Inactive"),
                                   MLText = dr.GetNullString("MLText"),
                                   MasterAccount = dr.GetInt32("MasterAccount"),
                                   MasterPayRate = dr.GetDouble("MasterPayRate"),
                                   PeriodType = dr.GetEnum<PaymentPeriodType>("PeriodType"),
                                   PaymentPeriod = dr.GetByte("PaymentPeriod"),
                                   NoOfPayments = dr.GetByte("NoOfPayments"),
                                   PaymentDelay = dr.GetByte("PaymentDelay"),
                                   InitialPayment = dr.GetDouble("InitialPayment"),
                                   InterestMethod = dr.GetEnum<PaymentInterestMethod>("InterestMethod"),
                                   InterestDelay = dr.GetByte("InterestDelay"),
                                   InterestRate = dr.GetDouble("InterestRate")
                              };

                         dorList.Add(dor);
                    }//end-while(dr.Read())...
               }//end-using-SmartDataReader...

               // The list is copied into an array and wrapped in a dolRecord. A positive ID with
               // no matching row gives an empty array, not null.
               return new dolRecord<dorPaymentProfile>(dorList.ToArray());
          }
          #endregion

          #region Update Functions
          //-------------------------------------------------------------------------------
          // This method writes out changes to a Payment Profile
          //-------------------------------------------------------------------------------
          public void Update(SqlDatabaseScope scope, dorPaymentProfile dor)
          {
               // Check to see if record is provided
               if (dor == null)
                    throw new ArgumentNullException("record");
               
               // New and NewModified both insert, so a copy gets a new ID and stamp. Modified updates.
               // Any other state writes nothing and does not raise an error.
               switch (dor.RecState)
               {
                    case DataRecState.New:
                    case DataRecState.NewModified:
                         executeInsert(scope, dor);
                         break;
                    // A Modified record goes through the update that checks the timestamp, so it
                    // must carry the DBTimeStamp it was read with.
                    case DataRecState.Modified:
                         executeUpdate(scope, dor); 
                         break;
               }//end-switch
          }//end-function-Update...

          // This Private Routine will exec a SQL command to insert a new record
          private void executeInsert(SqlDatabaseScope scope, dorPaymentProfile dor)
          {
               // The first call builds the SQL text and parameter list. Later calls skip this
               // block and reuse the same command.
               if (_CMD_INSERT == null)
               {
                    // The batch inserts the row and then selects it back by SCOPE_IDENTITY().
                    // SCOPE_IDENTITY() returns the identity value created in the current scope, so
                    // the reader sees the new row's ID and DBTimeStamp. The INSERT itself returns
                    // no result set.
                    _CMD_INSERT = scope.Database.GetSqlStringCommand(
                         "INSERT INTO AR_PaymentProfile (Code, Name, ExtCode, Inactive, MLText, MasterAccount, MasterPayRate, PeriodType, PaymentPeriod, NoOfPayments, PaymentDelay, InitialPayment, InterestMethod, InterestDelay, InterestRate) " +
                         "Values (@Code, @Name, @ExtCode, @Inactive, @MLText, @MasterAccount, @MasterPayRate, @PeriodType, @PaymentPeriod, @NoOfPayments, @PaymentDelay, @InitialPayment, @InterestMethod, @InterestDelay, @InterestRate);" +
                         "SELECT ID, DBTimeStamp FROM AR_PaymentProfile WHERE (ID = SCOPE_IDENTITY())");
              
                    // Define Parameters
                    _CMD_INSERT.Parameters.AddRange(new SqlParameter[] 
                      { 
                         new SqlParameter("@Code", SqlDbType.NVarChar, 20), 
                         new SqlParameter("@Name", SqlDbType.NVarChar, 50), 
                         new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20), 
                         new SqlParameter("@Inactive", SqlDbType.Bit), 
                         new SqlParameter("@MasterAccount", SqlDbType.Int), 
                         new SqlParameter("@MasterPayRate", SqlDbType.Float), 
                         new SqlParameter("@PeriodType", SqlDbType.TinyInt), 
                         new SqlParameter("@PaymentPeriod", SqlDbType.TinyInt), 
                         new SqlParameter("@NoOfPayments", SqlDbType.TinyInt), 
                         new SqlParameter("@PaymentDelay", SqlDbType.TinyInt), 
                         new SqlParameter("@InitialPayment", SqlDbType.Float), 
                         new SqlParameter("@InterestMethod", SqlDbType.TinyInt), 
                         new SqlParameter("@InterestDelay", SqlDbType.TinyInt), 
                         new SqlParameter("@InterestRate", SqlDbType.Float), 
                         new SqlParameter("@MLText", SqlDbType.NVarChar, Int32.MaxValue) 
                      });
               }

               // Use SmartCommand style to handle NULL parameters
               SmartCommand cmdParams = new SmartCommand(_CMD_INSERT);
               // The parameters are bound by name, so the order of these calls and of the AddRange
               // list does not matter. Each name must match a declared parameter, and every value
               // is set before each run so that no value from an earlier record stays behind.
               cmdParams.SetParamValue("@Code", dor.Code);
               cmdParams.SetParamValue("@Name", dor.Name);
               cmdParams.SetParamValue("@ExtCode", dor.ExtCode);
               cmdParams.SetParamValue("@Inactive", dor.Inactive);
               cmdParams.SetParamValue("@MasterAccount", dor.MasterAccount);
               cmdParams.SetParamValue("@MasterPayRate", dor.MasterPayRate);
               // Both enum properties go through SetParamEnumValue into TinyInt parameters. This
               // pairs with GetEnum when the rows are read back.
               cmdParams.SetParamEnumValue("@PeriodType", dor.PeriodType);
               cmdParams.SetParamValue("@PaymentPeriod", dor.PaymentPeriod);
               cmdParams.SetParamValue("@NoOfPayments", dor.NoOfPayments);
               cmdParams.SetParamValue("@PaymentDelay", dor.PaymentDelay);
               cmdParams.SetParamValue("@InitialPayment", dor.InitialPayment);
               cmdParams.SetParamEnumValue("@InterestMethod", dor.InterestMethod);
               cmdParams.SetParamValue("@InterestDelay", dor.InterestDelay);
               cmdParams.SetParamValue("@InterestRate", dor.InterestRate);
               // MLText is the only insert value passed through SetParamNullValue, which pairs
               // with the GetNullString read in GetList.
               cmdParams.SetParamNullValue("@MLText", dor.MLText);

               // Using structure ensures that the IDataReader will be closed after we're done
               using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_CMD_INSERT), TABLE_NAME))
               {
                    // Test for Concurrency Error
                    dr.TestConcurrency(true);

                    // Read fields back from query 
                    dor.ID = dr.GetInt32("ID");
                    // Writing back both the new ID and the new stamp lets a later Update or Delete
                    // on this same object match its WHERE on ID and DBTimeStamp.
                    dor.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
               }
          }
          
          // This Private Routine will exec a SQL command to update the updateable fields
          private void executeUpdate(SqlDatabaseScope scope, dorPaymentProfile dor)
          {
               // Built once, like the insert command. The parameter list adds @ID and @TimeStamp
               // in front of the field parameters.
               if (_CMD_UPDATE == null)
               {
                    // The UPDATE changes the row only if its DBTimeStamp still equals the one the
                    // record holds. If another writer changed the row after it was read, the
                    // stamps differ and no row is updated. The trailing SELECT filters on ID
                    // alone, so it returns the row's current stamp whether or not the UPDATE
                    // matched.
                    _CMD_UPDATE = scope.Database.GetSqlStringCommand(
                         "UPDATE AR_PaymentProfile SET Code = @Code, Name = @Name, ExtCode = @ExtCode, Inactive = @Inactive, MLText = @MLText, MasterAccount = @MasterAccount, MasterPayRate = @MasterPayRate, PeriodType = @PeriodType, PaymentPeriod = @PaymentPeriod, NoOfPayments = @NoOfPayments, PaymentDelay = @PaymentDelay, InitialPayment = @InitialPayment, InterestMethod = @InterestMethod, InterestDelay = @InterestDelay, InterestRate = @InterestRate " +
                         "WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp); " +
                         "SELECT DBTimeStamp FROM AR_PaymentProfile WHERE (ID = @ID)");
              
                    // Define Parameters
                    _CMD_UPDATE.Parameters.AddRange(new SqlParameter[] 
                      { 
                         new SqlParameter("@ID", SqlDbType.Int), 
                         new SqlParameter("@TimeStamp", SqlDbType.Timestamp), 
                         new SqlParameter("@Code", SqlDbType.NVarChar, 20), 
                         new SqlParameter("@Name", SqlDbType.NVarChar, 50), 
                         new SqlParameter("@ExtCode", SqlDbType.NVarChar, 20), 
                         new SqlParameter("@Inactive", SqlDbType.Bit), 
                         new SqlParameter("@MasterAccount", SqlDbType.Int), 
                         new SqlParameter("@MasterPayRate", SqlDbType.Float), 
                         new SqlParameter("@PeriodType", SqlDbType.TinyInt), 
                         new SqlParameter("@PaymentPeriod", SqlDbType.TinyInt), 
                         new SqlParameter("@NoOfPayments", SqlDbType.TinyInt), 
                         new SqlParameter("@PaymentDelay", SqlDbType.TinyInt), 
                         new SqlParameter("@InitialPayment", SqlDbType.Float), 
                         new SqlParameter("@InterestMethod", SqlDbType.TinyInt), 
                         new SqlParameter("@InterestDelay", SqlDbType.TinyInt), 
                         new SqlParameter("@InterestRate", SqlDbType.Float), 
                         new SqlParameter("@MLText", SqlDbType.NVarChar, Int32.MaxValue) 
                      });
               }

               // Use SmartCommand style to handle NULL parameters
               SmartCommand cmdParams = new SmartCommand(_CMD_UPDATE);
               // @ID and @TimeStamp come from the record's last read or write. For example, a
               // record loaded by GetList and then saved twice needs the stamp written back by the
               // first save for the second save to match.
               cmdParams.SetParamValue("@ID", dor.ID);
               // The stamp is passed through SetParamNullValue, the same helper used for MLText,
               // rather than SetParamValue.
               cmdParams.SetParamNullValue("@TimeStamp", dor.TimeStamp);
               cmdParams.SetParamValue("@Code", dor.Code);
               cmdParams.SetParamValue("@Name", dor.Name);
               cmdParams.SetParamValue("@ExtCode", dor.ExtCode);
               cmdParams.SetParamValue("@Inactive", dor.Inactive);
               cmdParams.SetParamValue("@MasterAccount", dor.MasterAccount);
               cmdParams.SetParamValue("@MasterPayRate", dor.MasterPayRate);
               cmdParams.SetParamEnumValue("@PeriodType", dor.PeriodType);
               cmdParams.SetParamValue("@PaymentPeriod", dor.PaymentPeriod);
               cmdParams.SetParamValue("@NoOfPayments", dor.NoOfPayments);
               cmdParams.SetParamValue("@PaymentDelay", dor.PaymentDelay);
               cmdParams.SetParamValue("@InitialPayment", dor.InitialPayment);
               cmdParams.SetParamEnumValue("@InterestMethod", dor.InterestMethod);
               cmdParams.SetParamValue("@InterestDelay", dor.InterestDelay);
               cmdParams.SetParamValue("@InterestRate", dor.InterestRate);
               // All fifteen data columns are rewritten on every update, not only the ones that
               // changed.
               cmdParams.SetParamNullValue("@MLText", dor.MLText);

               // Using structure ensures that the IDataReader will be closed after we're done
               using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_CMD_UPDATE), TABLE_NAME))
               {
                    // Test for Concurrency Error
                    dr.TestConcurrency(true);

                    // Read fields back from query 
                    dor.TimeStamp = dr.GetTimeStamp("DBTimeStamp");
               }
          }
          #endregion

          #region Delete Functions
          //-------------------------------------------------------------------------------
          // This method deletes a Payment Profile
          //-------------------------------------------------------------------------------
          public void Delete(SqlDatabaseScope scope, dorPaymentProfile dor)
          {
               // A null record is rejected before any command is built. The exception names the
               // parameter "record".
               if (dor == null)
                    throw new ArgumentNullException("record");

               // Set-up SQL string for Delete
               if (_CMD_DELETE == null)
               {
                    // Like the update, the delete matches both ID and DBTimeStamp, so a record
                    // holding an out-of-date stamp deletes nothing. There is no trailing SELECT,
                    // and TestConcurrency receives false here, while insert and update pass true.
                    _CMD_DELETE = scope.Database.GetSqlStringCommand(
                         "DELETE FROM AR_PaymentProfile WHERE (ID = @ID) AND (DBTimeStamp = @TimeStamp)");

                    // Define Parameters
                    _CMD_DELETE.Parameters.AddRange(new SqlParameter[] { new SqlParameter("@ID", SqlDbType.Int), new SqlParameter("@TimeStamp", SqlDbType.Timestamp) });
               }

               // Use SmartCommand style to handle NULL parameters    
               SmartCommand cmdParams = new SmartCommand(_CMD_DELETE);
               // The ID and stamp should be the values from the latest read or save of this
               // record; after an update, that is the stamp executeUpdate wrote back.
               cmdParams.SetParamValue("@ID", dor.ID);
               cmdParams.SetParamNullValue("@TimeStamp", dor.TimeStamp);

               // Using structure ensures that the IDataReader will be closed after we're done
               using (SmartDataReader dr = new SmartDataReader(scope.ExecuteReader(_CMD_DELETE), TABLE_NAME))
               {
                    // Test for Concurrency Error
                    dr.TestConcurrency(false);
               }
          }
          #endregion
     }

     //==========================================================================================
     // 'Reason Code' Database Object Record
     //==========================================================================================
     [Serializable()]
     public class dorReasonCode : dorBaseLookup
     {
          //------------------------------------------------------------------------------------
          public byte[] TimeStamp { get; set; }
          /// <summary>
          /// These auto-properties sit alongside the members the record inherits from
          /// dorBaseLookup. Because the class is marked Serializable, their backing fields go along
          /// when the object is serialized.
          /// </summary>
          public bool Inactive { get; set; }
          /// <summary>
          /// Type holds a ReasonCodeTypeEnum value rather than a raw number.
          /// </summary>
          public ReasonCodeTypeEnum Type { get; set; }
          /// <summary>
          /// MLText is a plain string property and may hold null.
          /// </summary>
          public string MLText { get; set; }
          //------------------------------------------------------------------------------------
     }
}
