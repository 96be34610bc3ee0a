/*
 * Holds the record types for ItemTax rows. dorItemTaxBase carries the row fields, and its Code
 * setter passes every value through NotNullCode over a backing field that starts as an empty
 * string. dorItemTax adds nothing to the base, and doaItemTax passes a dorItemTax to the doaBase
 * constructor.
 */
using System;
using System.Data.SqlClient;
using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    /// <summary />
    [Serializable]
    public class dorItemTaxBase : dorBase
    {
        #region Properties
        /// <summary />
        public string Code
        {
            get { return _code; }
            set { _code = NotNullCode(value); }
        }
        private string _code = string.Empty;
        /// <summary />
        public string Description { get; set; }
        /// <summary />
        public int HQID { get; set; }
        /// <summary />
        public bool Inactive { get; set; }
        /// <summary />
        public byte[] TimeStamp;

        #endregion
    }

    [Serializable]
    /// <summary />
    public class dorItemTax : dorItemTaxBase
    {

    }

    [Serializable]
    /// <summary />
    public class doaItemTax : doaBase<dorItemTax>
    {
        /// <summary />
        public doaItemTax(dorItemTax dor) : base(dor)
        {
        }
    }
}
