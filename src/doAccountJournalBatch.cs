using System;

using MELDADEX.APP.DB;

namespace MELDADEX.AR.DB {
	[Serializable]
	public class dorAccountJournalBatch : dorBase {
		// P R O P E R T I E S
		public AccountDocumentType DocumentType { get; set; }
		public int DocumentID { get; set; }
		public string ExtReference { get; set; }
	}

	/// <summary>
	/// Groups journal entries under one batch document.
	/// </summary>
	[Serializable]
	public class doaAccountJournalBatch : doaBase<dorAccountJournalBatch> {
		public doaAccountJournal[] Journal;

		public doaAccountJournalBatch(dorAccountJournalBatch dor) : base(dor) { }
	}
}
