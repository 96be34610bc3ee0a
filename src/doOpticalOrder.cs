/*
 * Looks up optical order data. GetOrderID maps an RMS order ID to the local order ID, and Select
 * lists the insurance policies of every patient who has a job on a given local order, with the
 * patient's name and the insurer and plan.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
    public class doOpticalOrder : doBase
    {
        /// <summary>
        /// With no matching row the scalar is null and Convert.ToInt32(null) is 0; a NULL ID gives
        /// DBNull, also mapped to 0, so 0 means no order was found.
        /// </summary>
        public static int GetOrderID(SqlDatabaseScope scope, int ID)
        {
            SqlCommand command = scope.Database.GetSqlStringCommand("SELECT ID FROM RROPT_Order WHERE RMSOrderID = @ID");
            scope.Database.AddParameter(command, "@ID", ID);
            object result = scope.ExecuteScalar(command);
            return Convert.IsDBNull(result)
                ? 0
                : Convert.ToInt32(result);
        }

        /// <summary>
        /// ID is the local order ID. DISTINCT takes each patient once even with several jobs, and
        /// the joins keep only patient contacts of type 0 and insurer contacts of type 2, so a
        /// policy linked to any other contact type is left out.
        /// </summary>
        public static dolRecord<dorOpticalPatientInsurance> Select(SqlDatabaseScope scope, int ID)
        {
            List<dorOpticalPatientInsurance> list = new List<dorOpticalPatientInsurance>();

            SqlCommand command = scope.Database.GetSqlStringCommand(
                "SELECT  PI.ID, PI.PatientID, C.AccountNumber AS PatientNumber, C.Title, C.FirstName, C.Middle, C.LastName, C.Suffix, " +
                "C.BirthDate, PI.PolicyNo, I.AccountNumber AS InsurerNumber, I.Company, IP.InsurerID, IP.PlanName " +
                "FROM RROPT_PatientInsurance AS PI INNER JOIN RROPT_InsurancePlan AS IP ON PI.InsurancePlanID = IP.ID " +
                "INNER JOIN RROPT_ContactDetail AS C ON PI.PatientID = C.ID AND C.ContactDetailType = 0 " +
                "INNER JOIN RROPT_ContactDetail AS I ON IP.InsurerID = I.ID AND I.ContactDetailType = 2 " +
                "WHERE PI.PatientID IN (SELECT DISTINCT PatientID FROM RROPT_OrderJob WHERE (OrderID = @ID))"
            );
            scope.Database.AddParameter(command, "@ID", ID);

            using (SmartDataReader reader = new SmartDataReader(scope.Database.ExecuteReader(command), null))
            {
                while (reader.Read())
                {
                    dorOpticalPatientInsurance dor = new dorOpticalPatientInsurance();
                    dor.ID = reader.GetInt32("ID");
                    dor.PatientID = reader.GetInt32("PatientID");
                    dor.BirthDate = reader.GetNullDateTime("BirthDate");
                    dor.PolicyNumber = reader.GetString("PolicyNo");
                    dor.InsurerID = reader.GetInt32("InsurerID");
                    dor.Insurer = reader.GetString("Company");
                    // An insurer without a company name is shown by its account number instead.
                    if (String.IsNullOrEmpty(dor.Insurer))
                        dor.Insurer = reader.GetString("InsurerNumber");
                    dor.PlanName = reader.GetString("PlanName");

                    recContactName name = dor.DetailName;
                    name.Title = reader.GetString("Title");
                    name.First = reader.GetString("FirstName");
                    name.Middle = reader.GetString("Middle");
                    name.Last = reader.GetString("LastName");
                    name.Suffix = reader.GetString("Suffix");

                    list.Add(dor);
                }
                return new dolRecord<dorOpticalPatientInsurance>(list.ToArray());
            }
        }
    }
}
