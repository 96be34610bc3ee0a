/*
 * Provides the AR_Statement table schema; it is built once and kept in TableSchema, so later
 * callers share the same object.
 */
using rGlobal = MELDADEX.AR.Common;
using rApp = MELDADEX.APP.DB;
using System;

namespace MELDADEX.AR.DB
{
  public static class tsAccountStatement
  {
    #region Table Schema

    public static rApp.rrTable Build()
    {
      // The first call finds nothing, so it builds the table and registers it under
      // "AR_Statement"; later calls return that registered instance without rebuilding it.
      rApp.rrTable t = rApp.TableSchema.Get("AR_Statement");

      if (t == null)
      {
        t = new rApp.rrTable("AR_Statement", rGlobal.rhAccountStatement.TableName, "ID");
        Build(t);
        rApp.TableSchema.Add("AR_Statement", t);
      }

      return t;
    }

    /// <summary>
    /// Adds the statement columns in order; AccountID carries only a name, and Number, PrintCount
    /// and FinChargeID have no explicit column type.
    /// </summary>
    public static void Build(rApp.rrTable table)
    {
      table.AddColumn(new rApp.rrTableColumn("AccountID"));
      table.AddColumn(new rApp.rrTableColumn("Number"        , rGlobal.rhAccountStatement.Field.Number        ));
      table.AddColumn(new rApp.rrTableColumn("ClosingDate"   , rGlobal.rhAccountStatement.Field.ClosingDate   , rApp.rrTableColumnType.Time    ));
      table.AddColumn(new rApp.rrTableColumn("ClosingBalance", rGlobal.rhAccountStatement.Field.ClosingBalance, rApp.rrTableColumnType.Decimal ));
      table.AddColumn(new rApp.rrTableColumn("PreviousDate"  , rGlobal.rhAccountStatement.Field.PreviousDate  , rApp.rrTableColumnType.Time    ));
      table.AddColumn(new rApp.rrTableColumn("PrintCount"    , rGlobal.rhAccountStatement.Field.PrintCount    ));
      table.AddColumn(new rApp.rrTableColumn("Voided"        , rGlobal.rhAccountStatement.Field.Voided        , rApp.rrTableColumnType.Bool    ));
      table.AddColumn(new rApp.rrTableColumn("FinChargeID"   , rGlobal.rhAccountStatement.Field.FinChargeID   ));
    }

    #endregion
  }
}
