/*
 * Describes the columns of the AR_LedgerEntry table for the application's table layer. Build()
 * creates and fills a new table on each call, and Build(table) adds the ledger columns to a table
 * passed in. Columns are added in a fixed order, and each is tied to an rhAccountLedger field
 * where one is given.
 */
using System;
using rGlobal = MELDADEX.AR.Common;
using rApp = MELDADEX.APP.DB;
using rAppCommon = MELDADEX.APP.Common;

namespace MELDADEX.AR.DB
{
  public static class tsAccountLedgerBase
  {
    #region Table Schema

    /// <summary>
    /// No cached schema is looked up, so each call returns a new table object.
    /// </summary>
    public static rApp.rrTable Build()
    {
      rApp.rrTable t = new rApp.rrTable("AR_LedgerEntry", rGlobal.rhAccountLedger.TableName, "ID");
      Build(t);
      return t;
    }

    /// <summary>
    /// Adds the ledger columns to the given table, so a table built elsewhere can carry the same
    /// column set.
    /// </summary>
    public static void Build(rApp.rrTable table)
    {
      table.AddColumn(new rApp.rrTableColumn("LastUpdated", rAppCommon.rhSysRecord.Field.LastUpdated, rApp.rrTableColumnType.Time));
      // AccountID and CustomerID are given only by name, with no field or type.
      table.AddColumn(new rApp.rrTableColumn("AccountID"  ));
      table.AddColumn(new rApp.rrTableColumn("CustomerID"  ));

      // CustomerCode is a Code column over AR_Account, and its relation named Number refers to
      // AR_Account with ID and CustomerID.
      rApp.rrTableColumn tc  = table.AddColumn(new rApp.rrTableColumn("CustomerCode"       , rGlobal.rhAccountLedger.Field.CustomerID      , rApp.rrTableColumnType.Code   , 1          , "AR_Account"                                             ));
      tc.AddRelation("Number", new rApp.rrTableRelation("AR_Account", "ID", "CustomerID" ));

      // The two Enum columns here take their option lists from rhAccountLedger.Option, each built
      // with false.
      table.AddColumn(new rApp.rrTableColumn("DocumentType"   , rGlobal.rhAccountLedger.Field.DocumentType  , rApp.rrTableColumnType.Enum   , 0          , rGlobal.rhAccountLedger.Option.DocumentType(false) ));
      table.AddColumn(new rApp.rrTableColumn("DocumentID"     , rGlobal.rhAccountLedger.Field.DocumentID    ));
      table.AddColumn(new rApp.rrTableColumn("PostingDate"    , rGlobal.rhAccountLedger.Field.PostingDate   , rApp.rrTableColumnType.Time   ));
      table.AddColumn(new rApp.rrTableColumn("DueDate"        , rGlobal.rhAccountLedger.Field.DueDate       , rApp.rrTableColumnType.Time   ));
      table.AddColumn(new rApp.rrTableColumn("LedgerType"     , rGlobal.rhAccountLedger.Field.LedgerType    , rApp.rrTableColumnType.Enum   , 0          , rGlobal.rhAccountLedger.Option.LedgerType(false)   ));
      table.AddColumn(new rApp.rrTableColumn("Reference"      , rGlobal.rhAccountLedger.Field.Reference     , rApp.rrTableColumnType.String ));
      table.AddColumn(new rApp.rrTableColumn("Description"    , rGlobal.rhAccountLedger.Field.Description    , rApp.rrTableColumnType.String ));
      table.AddColumn(new rApp.rrTableColumn("Positive"       , rGlobal.rhAccountLedger.Field.Positive      , rApp.rrTableColumnType.Bool   ));
      table.AddColumn(new rApp.rrTableColumn("Open"           , rGlobal.rhAccountLedger.Field.Open          , rApp.rrTableColumnType.Bool   ));
      table.AddColumn(new rApp.rrTableColumn("ClosingDate"    , rGlobal.rhAccountLedger.Field.ClosingDate   , rApp.rrTableColumnType.Time   ));
      // All three reason columns refer to AR_ReasonCode, with the same argument 1 that
      // CustomerCode uses for AR_Account.
      table.AddColumn(new rApp.rrTableColumn("ReasonID"       , rGlobal.rhAccountLedger.Field.ReasonID      , rApp.rrTableColumnType.Enum   , 1    , "AR_ReasonCode"    ));
      table.AddColumn(new rApp.rrTableColumn("HoldReasonID"   , rGlobal.rhAccountLedger.Field.HoldReasonID  , rApp.rrTableColumnType.Enum   , 1    , "AR_ReasonCode"    ));
      table.AddColumn(new rApp.rrTableColumn("UndoReasonID"   , rGlobal.rhAccountLedger.Field.UndoReasonID  , rApp.rrTableColumnType.Enum   , 1    , "AR_ReasonCode"    ));
    }

    #endregion
  }
}
