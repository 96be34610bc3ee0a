/*
 * Holds one patient's insurance data: patient and insurer IDs, policy number, insurer and plan
 * names, an optional birth date and a name record. DetailName is read-only and created with the
 * object, so it is never null and is filled in place.
 */
using System;
using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorOpticalPatientInsurance : dorBase
    {
        public int PatientID { get; set; }
        public DateTime? BirthDate { get; set; }
        public string PolicyNumber { get; set; }
        public int InsurerID { get; set; }
        public string Insurer { get; set; }
        public string PlanName { get; set; }
        public recContactName DetailName { get { return _detailName; } }
        private recContactName _detailName = new recContactName();
    }
}
