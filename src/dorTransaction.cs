/*
 * Carries one AR_Transaction row for doTransaction, with one property per column other than ID,
 * which comes from dorBase and is set by Insert. Reference and PostedDate may be null, and
 * doTransaction reads and writes them with null-aware calls.
 */
#region Libraries

using System;
using System.Data.SqlClient;
using MELDADEX.APP.DB;
using MELDADEX.APP.Common;

#endregion

namespace MELDADEX.AR.DB
{
    [Serializable]
    public class dorTransaction : dorBase
    {
        public int UserID { get; set; }
        public DateTime PostingDate { get; set; }
        public int CustomerID { get; set; }
        public int OrderID { get; set; }
        public TransactionDocType DocumentType { get; set; }
        public int DocumentID { get; set; }
        public decimal Amount { get; set; }
        public decimal Balance { get; set; }
        public int BatchNumber { get; set; }
        public int CashierID { get; set; }
        public int TenderID { get; set; }
        public int ReceivableID { get; set; }
        public string Reference { get; set; }
        public TransactionStatus Status { get; set; }
        public DateTime? PostedDate { get; set; }
    }
}
