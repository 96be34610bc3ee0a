/*
 * Holds the fields shared by optical contact records. Name parts and address live in nested
 * objects created with the record and exposed only through read-only properties, so readers such
 * as Fill set their fields in place.
 */
using System;

using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorOpticalContactBase : dorBase
    {
	    #region Members
        string _number = string.Empty;
        recContactName _detailName = new recContactName();
        recAddress _adrress = new recAddress();

        public string AccountNumber
        {
            get { return _number; }
            // The value passes through NotNullText from dorBase before it is stored.
            set { _number = NotNullText(value); }
        }
        public DateTime LastUpdated { get; set; }

        public OpticalContactType Type { get; set; }

        public string Name { get; set; }

        public string JobTitle { get; set; }

        public string Company { get; set; }

	    #endregion

        public recContactName DetailName
        {
            get { return _detailName; }
        }

        public recAddress Address
        {
            get { return _adrress; }
        }
    }
}
