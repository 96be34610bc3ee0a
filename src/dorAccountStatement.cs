/*
 * Holds one account statement: its closing date and balance, the previous statement's date, void
 * and print state, and the related finance charge.
 */
using System;

using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorAccountStatement : dorBase
    {
        public int AccountID { get; set; }
        public int Number { get; set; }
        public DateTime ClosingDate { get; set; }
        public decimal ClosingBalance { get; set; }
        public DateTime? PreviousDate { get; set; }
        public bool Voided { get; set; }
        public int FinChargeID { get; set; }
        public int AuditEntryID { get; set; }
        public decimal? FinChargeAmount { get; set; }
        public int PrintCount { get; set; }
        public int UserID { get; set; }
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// The period starts the day after the previous closing date, so a previous date at month
        /// end gives the first of the next month; without a previous date there is no starting
        /// date.
        /// </summary>
        public DateTime? StartingDate
        {
            get
            {
                return PreviousDate.HasValue
                    ? PreviousDate.Value.AddDays(1)
                    : null;
            }
        }
    }
}
