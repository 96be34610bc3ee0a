/*
 * Defines the Department record (HQID, name, code), a subclass that copies itself into a
 * recDepartment, and a wrapper used by Update. doDepartment reads, deletes, inserts, updates and
 * counts Department rows. It builds each parameterized SqlCommand on first use and keeps it in an
 * instance field, so later calls reuse it with new parameter values. Cacheable turns true once any
 * of those commands exists. Update picks insert or update from the record's RecState and accepts
 * the record's changes after the write.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using MELDADEX.AR.AddIn;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorDepartmentBase : dorBase
    {
        /// <summary>
        /// Both fields start as empty strings, and every assignment passes through NotNullText.
        /// </summary>
        private string _Name = string.Empty;
        private string _Code = string.Empty;

        public int HQID { get; set; }
        public string Name { get { return _Name; } set { _Name = NotNullText(value); } }
        public string Code { get { return _Code; } set { _Code = NotNullText(value); } }
    }

    [Serializable]
    public class dorDepartment : dorDepartmentBase
    {
        //*-* Methods ***//
        public recDepartment GetRecord()
        {
            recDepartment result = new recDepartment();
            result.HQID = HQID;
            result.ID = ID;
            result.Name = Name;
            result.Code = Code;
            return result;
        }
    }

    [Serializable]
    public class doaDepartment : doaBase<dorDepartment>
    {
        public doaDepartment(dorDepartment dor) : base(dor)
        {
        }
    }

    //*-----------------------------------------------------------------------*
    public class doDepartment : doBase
    {
        public const string TABLE_NAME = "Department"; 
        public const int TABLE_ID = 101101014; 
        #region Members
        
        
        /// <summary>
        /// Each command is built from the scope of the first call that needs it and reused on later
        /// calls, whatever scope those calls pass.
        /// </summary>
        private SqlCommand cmdGet = null;
        private SqlCommand cmdInsert = null;
        private SqlCommand cmdUpdate = null;
        private SqlCommand cmdDelete = null;
        
        #endregion
        #region Public Properties
        public override bool Cacheable { get {
            return ((cmdGet != null) || (cmdInsert != null) || (cmdUpdate != null) || (cmdDelete != null));
        }}

        #endregion    
        #region Get Object Methods

        public dorDepartment Get(SqlDatabaseScope scope, int ID)
        {
            if (cmdGet == null)
            {
                // Create Static Command
                cmdGet = scope.Database.GetSqlStringCommand("SELECT HQID,ID, Name,Code From Department WHERE (ID = @ID)");
                cmdGet.Parameters.AddRange(new SqlParameter[] { 
                    new SqlParameter("@ID", System.Data.SqlDbType.Int), });
            }
            
            // Load Data
            SmartCommand sCmd = new SmartCommand(cmdGet);
            // The value is set through a SmartCommand wrapper, but cmdGet itself is executed. The
            // wrapper must therefore act on that same command.
            sCmd.SetParamValue("@ID", ID);
            dorDepartment dor = null;
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdGet), TABLE_NAME))
            {
                // Only the first row is read, and when no row matches, null is returned.
                if (reader.Read())
                {
                    dor = new dorDepartment();
                    Read(reader, dor);
                }
            }
            return dor;
        }
        
        /// <summary>
        /// The column names must match those Get selects. Name and Code are read through
        /// GetNullString.
        /// </summary>
        internal static void Read(SmartDataReader reader, dorDepartmentBase dor)
        {
            dor.HQID = reader.GetInt32("HQID");
            dor.ID = reader.GetInt32("ID");
            dor.Name = reader.GetNullString("Name");
            dor.Code = reader.GetNullString("Code");
         }
        #endregion

        #region Others Methods
        public void Delete(SqlDatabaseScope scope, dorDepartmentBase dor)
        {
            if (cmdDelete == null)
            {
                // Create Static Command
                cmdDelete = scope.Database.GetSqlStringCommand("DELETE FROM Department WHERE (ID = @ID)");
                cmdDelete.Parameters.AddRange(new SqlParameter[] { 
                    new SqlParameter("@ID", System.Data.SqlDbType.Int), });
            }
            
            SmartCommand sCmd = new SmartCommand(cmdDelete);
            sCmd.SetParamValue("@ID", dor.ID);
            // DELETE returns no row. The reader exists only to call TestConcurrency(false), the
            // same call Update makes for an update.
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmdDelete), TABLE_NAME))
            reader.TestConcurrency(false);
        }

        public void Update(SqlDatabaseScope scope, doaDepartment doa)
        {
            dorDepartment dor = doa.REC;

            // New records are inserted and read back their ID, modified ones are written by ID.
            bool insert = (dor.RecState == DataRecState.New || dor.RecState == DataRecState.NewModified);
            // A record in any other state returns at once, with no database call and no
            // AcceptChanges.
            if (!insert && dor.RecState != DataRecState.Modified)
                return;
            if (insert && cmdInsert == null)
            {
                // Create Static Command
                cmdInsert = scope.Database.GetSqlStringCommand("INSERT INTO Department (HQID, Name, Code) VALUES (@HQID, @Name, @Code); SELECT ID FROM Department WHERE (ID = SCOPE_IDENTITY())");
                cmdInsert.Parameters.AddRange(new SqlParameter[] { 
                    new SqlParameter("@HQID", System.Data.SqlDbType.Int),
                    new SqlParameter("@Name", System.Data.SqlDbType.NVarChar, 30),
                    new SqlParameter("@Code", System.Data.SqlDbType.NVarChar, 20), });
            }
            if (!insert && cmdUpdate == null)
            {
                // Create Static Command
                cmdUpdate = scope.Database.GetSqlStringCommand("UPDATE Department SET HQID = @HQID, Name = @Name, Code = @Code WHERE (ID = @ID)");
                cmdUpdate.Parameters.AddRange(new SqlParameter[] { 
                    new SqlParameter("@ID", System.Data.SqlDbType.Int),
                    new SqlParameter("@HQID", System.Data.SqlDbType.Int),
                    new SqlParameter("@Name", System.Data.SqlDbType.NVarChar, 30),
                    new SqlParameter("@Code", System.Data.SqlDbType.NVarChar, 20), });
            }

            SqlCommand cmd = insert ? cmdInsert : cmdUpdate;
            SmartCommand sCmd = new SmartCommand(cmd);
            // The insert command has no @ID parameter, so @ID is set only for updates.
            if (!insert)
                sCmd.SetParamValue("@ID", dor.ID);
            sCmd.SetParamValue("@HQID", dor.HQID);
            sCmd.SetParamValue("@Name", dor.Name);
            sCmd.SetParamValue("@Code", dor.Code);
            using (SmartDataReader reader = new SmartDataReader(scope.ExecuteReader(cmd), TABLE_NAME))
            {
                // The update returns no row, and fails when no department has this ID.
                reader.TestConcurrency(insert);
                if (insert)
                    dor.ID = reader.GetInt32("ID");
            }
            // This is reached only if the write and the concurrency test did not throw. A failed
            // write therefore leaves RecState unchanged.
            dor.AcceptChanges();
        }


        //*** Count Record ***//

        public static int Count(SqlDatabaseScope scope)
        {
            // Unlike the other commands, this one is built anew on each call and not kept.
            SqlCommand cmd = scope.Database.GetSqlStringCommand("SELECT COUNT(*) FROM Department");
            return Convert.ToInt32(scope.ExecuteScalar(cmd));
        }

        #endregion
    }
}
