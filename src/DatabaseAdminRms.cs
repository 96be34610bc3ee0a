/*
 * Supplies this module's database administration scripts. The constructor stores the module
 * descriptor, a fixed version 1.1 and an extra integer. GetActionScript maps an action number to a
 * script object filled with embedded SQL resources from this assembly. Install (2) runs drop
 * scripts and then init scripts. Uninstall (3) only drops. Upgrade (4) adds the Ver11 script only
 * when the current version is 1.0.
 */
using MELDADEX.APP.Common;
using MELDADEX.APP.DB;
using System;
using System.Reflection;

namespace MELDADEX.AR.DB
{
    public class DatabaseAdminRms : DatabaseAdminBase
    {
        /// <summary>
        /// Holds the value passed as dbv to the constructor.
        /// </summary>
        private int DBV;

        /// <summary>
        /// The base receives version 1.1, the same version the Ver11 upgrade script is named for.
        /// </summary>
        public DatabaseAdminRms(ModuleDescriptor module, int dbv) :
            base(module, new Version(1, 1), null)
        {
            DBV = dbv;
        }


        public override DatabaseAdminScriptBase GetActionScript(SqlDatabaseScope scope, int number)
        {
            // Resource names below are looked up in the assembly that contains this class.
            Assembly assembly = Assembly.GetExecutingAssembly();

            DatabaseAdminScriptBase script = null;
            // Any number other than 2, 3 or 4 leaves script null, and null is returned.
            switch (number)
            {
                case 2:  // Install
                    {
                        script = new DatabaseAdminScriptInstall(this);

                        // Both drop scripts are added before the init scripts. The RMS drop comes
                        // before the shared drop, and the RMS init comes after the shared init.
                        script.AddScript(assembly, "SQL.RMS.Drop.sql");
                        script.AddScript(assembly, "SQL.Drop.sql");
                        script.AddScript(assembly, "SQL.Init.sql");
                        script.AddScript(assembly, "SQL.RMS.Init.sql");
                        script.AddScript(assembly, "SQL.Rdl.sql");

                        break;
                    }
                case 3: // Uninstall    
                    {
                        script = new DatabaseAdminScriptBase(this);

                        script.AddScript(assembly, "SQL.RMS.Drop.sql");
                        script.AddScript(assembly, "SQL.Drop.sql");
                        break;
                    }
                case 4:  // Upgrade   
                    {
                        // From any current version other than 1.0, the upgrade returns an install
                        // script with no SQL added.
                        script = new DatabaseAdminScriptInstall(this);

                        // เปลี่ยนโครงสร้าง
                        if (CurrentVersion.Major == 1 && CurrentVersion.Minor == 0)
                        {
                            script.AddScript(assembly, "SQL.Ver11.sql");
                        }

                        break;
                    }
            }

            return script;
        }
    }
}
