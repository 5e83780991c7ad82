/*
 * Brings the analytics item table icdItems in line with the source ICItems table. It drops
 * orphaned rows, updates changed rows, inserts new items, then repoints references from merged
 * items to their merge targets and deletes the merged rows. The unique index UDX_icdItems_Item is
 * disabled before the named transaction "ItemBacking" opens and rebuilt as its last step. A
 * scratch table AI_MergeColumns is built inside the transaction to list which table columns hold
 * item IDs; that list drives the merge step. On any failure the catch block drops the scratch
 * table, rolls back, rebuilds the index outside the transaction and rethrows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DG.Utils;

namespace da_DataProcessAPP
{
  /// <summary>
  /// run processing for data analytics
  /// </summary>
  public partial class AnalyticsDataProcess
  {
    #region PushNewUpdateMergeItems
    /// <summary>
    /// push any new, updated or merged item backing records to analytics DB
    /// </summary>
    private void PushNewUpdateMergeItems(IProgressIndicator progress)
    {
      // Every statement below reuses the single create variable, so the catch block can read
      // create.CommandText only for the command that was built last.
      SqlTransaction txn = null;
      SqlCommand create = null;
      DataTable tblColumns = null;
      DataTable tblMerged = null;
      string sql = null;
      // Collects the merged ItemIDs as ", id" pairs so that all merged rows can be deleted in one
      // statement once their references have been moved.
      StringBuilder sb = new StringBuilder();

      RecordProcessStep("Push New/Updated/Merged Item Backing Records");

      // The disable runs on the connection without a transaction, so a rollback does not undo it.
      // Both the success path and the catch block must rebuild the index to enable it again.
      create = new SqlCommand("ALTER INDEX UDX_icdItems_Item ON icdItems DISABLE", _ConnectionDA);
      ExecuteNonQuery(create, _regularTimeoutInSeconds);

      // The transaction name is passed again to Rollback in the catch block. Every command from
      // here to the commit is enlisted in txn except the orphan select.
      txn = _ConnectionDA.BeginTransaction("ItemBacking");
      try
      {
        // Create + Initialize Temp Table

        create = new SqlCommand("CREATE TABLE dbo.AI_MergeColumns(" + Environment.NewLine +
            "    TableName     VARCHAR(128) NOT NULL," + Environment.NewLine +
            "    ColumnName    VARCHAR(128) NOT NULL," + Environment.NewLine +
            "    ToDoFlag      BIT          NOT NULL DEFAULT 1" + Environment.NewLine +
            ")", _ConnectionDA, txn);
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed to create temp table:" + ex.Message, ex); }

        // direct foreign key references
        create = new SqlCommand("INSERT INTO AI_MergeColumns(TableName, ColumnName)" + Environment.NewLine +
            "SELECT DISTINCT object_name(fkeyid), col_name(fkeyid, fkey1)" + Environment.NewLine +
            "FROM   sysreferences" + Environment.NewLine +
            "WHERE  object_name(rkeyid) = 'icdItems'", _ConnectionDA, txn);
        // Each foreign key that references icdItems adds its referencing table and the first key
        // column (fkey1) from sysreferences. DISTINCT keeps a column listed once even if several
        // keys use it.
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed initial population of temp table: " + ex.Message, ex); }

        // indirect model value references
        create = new SqlCommand("INSERT INTO AI_MergeColumns(TableName, ColumnName)" + Environment.NewLine +
            "SELECT DISTINCT object_name(co.id), co.Name" + Environment.NewLine +
            "FROM      syscolumns      co" + Environment.NewLine +
            "JOIN      sysobjects      o  ON o.ID = co.ID" + Environment.NewLine +
            "LEFT JOIN AI_MergeColumns t  ON t.TableName = object_name(co.id)" + Environment.NewLine +
            "                            AND t.ColumnName = co.Name" + Environment.NewLine +
            "WHERE  o.xtype = 'U'" + Environment.NewLine +
            "AND    co.Name = 'ItemID'" + Environment.NewLine +
            "AND    co.xType = 56" + Environment.NewLine + // int type
            "AND    t.TableName IS NULL" + Environment.NewLine +
            "AND    object_name(co.id) <> 'icdItems'", _ConnectionDA, txn);
        // This also picks up user tables with an int column named ItemID that has no declared
        // foreign key. The LEFT JOIN to AI_MergeColumns with t.TableName IS NULL skips pairs
        // already added by the foreign key step, so no pair is listed twice.
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed initial population of temp table: " + ex.Message, ex); }

        // but not the self-reference in icdItems: I want them to go away
        create = new SqlCommand("UPDATE AI_MergeColumns SET ToDoFlag = 0 WHERE TableName = 'icdItems'", _ConnectionDA, txn);
        // Only the foreign key step can add icdItems rows, because the ItemID step excludes
        // icdItems by name. Flagging them 0 keeps the merge loop from rewriting icdItems' own
        // references.
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed update of temp table: " + ex.Message, ex); }

        try
        {
          // The list is read inside txn because the scratch table exists only in this uncommitted
          // transaction. It passes 2400 where the other calls pass _regularTimeoutInSeconds. Rows
          // come ordered by TableName.
          tblColumns = ExecuteSelectQuery("SELECT TableName, ColumnName FROM AI_MergeColumns WHERE ToDoFlag=1 ORDER BY TableName", true, 2400, txn);
        }
        catch (Exception ex) { throw new ApplicationException("failed to retrieve list from temp table:" + ex.Message, ex); }

        // The scratch table is dropped once its rows sit in tblColumns. From here on, only the IF
        // EXISTS guard in the catch block covers it.
        create = new SqlCommand("DROP TABLE dbo.AI_MergeColumns", _ConnectionDA, txn);
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed to remove temp table: " + ex.Message); }

        // Remove Orphaned Item Backing Records
        sql = "SELECT a.ItemID, m.MergeIntoID, a.Item" + Environment.NewLine +
            "FROM      " + AnalyticsReference + ".dbo.icdItems a" + Environment.NewLine +
            "LEFT JOIN ICItems                     e ON a.ItemID=e.ItemID" + Environment.NewLine +
            "LEFT JOIN CoMergeHistory              m ON a.ItemID=m.MergeID" + Environment.NewLine +
            "                                       AND m.TableName='ICItems'" + Environment.NewLine +
            "WHERE  a.ItemID > 0" + Environment.NewLine +
            "AND    e.ItemID IS NULL" + Environment.NewLine +
            "AND    m.MergeID IS NULL";
        // Returns icdItems rows with a positive ItemID that have neither a matching ICItems row
        // nor a CoMergeHistory entry for ICItems. Unlike the other selects, it names icdItems
        // through AnalyticsReference, leaves ICItems and CoMergeHistory unqualified, and is called
        // with false and no transaction.
        try { tblMerged = ExecuteSelectQuery(sql, false, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed to retrieve list of orphaned item backing records: " + ex.Message, ex); }
        if (tblMerged.Rows.Count > 0)
        {
          foreach (DataRow dr in tblMerged.Rows)
          {
            // ItemID is cast to int, so the DELETE text built from it contains only digits.
            int ItemID = (int)dr["ItemID"];
            // Rows are deleted one statement at a time inside txn, so one failing delete aborts
            // the whole push.
            create = new SqlCommand("DELETE FROM icdItems WHERE ItemID=" + ItemID.ToString(), _ConnectionDA, txn);
            try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
            catch (Exception ex) { throw new ApplicationException("failed to remove orphaned item backing record: " + ex.Message, ex); }
          }
        }

        // update existing
        create = new SqlCommand("UPDATE a" + Environment.NewLine +
            "SET    a.Item = e.Item," + Environment.NewLine +
            "       a.Description = e.Description," + Environment.NewLine +
            "       a.CategoryID = e.CategoryID," + Environment.NewLine +
            "       a.Category = t.Category," + Environment.NewLine +
            "       a.InventoryCodeID = e.InventoryCodeID," + Environment.NewLine +
            "       a.InventoryCode = c.InventoryCode," + Environment.NewLine +
            "       a.UOM = u.TextID," + Environment.NewLine +
            "       a.Cost = e.Cost," + Environment.NewLine +
            "       a.OnHandCost = e.OnHandCost," + Environment.NewLine +
            "       a.Tax = e.Tax," + Environment.NewLine +
            "       a.ServiceCodeID = e.ServiceCodeID," + Environment.NewLine +
            "       a.ServiceCode = s.ServiceCode," + Environment.NewLine +
            "       a.EquipmentCode = q.EquipmentCode," + Environment.NewLine +
            "       a.EquipmentCodeDescription = q.Description," + Environment.NewLine +
            "       a.Weight = e.Weight," + Environment.NewLine +
            "       a.ModelID = e.ModelID," + Environment.NewLine +
            "       a.PrefVendorID = e.PrefVendorID," + Environment.NewLine +
            "       a.PrefMfgNumber = e.PrefMfgNumber," + Environment.NewLine +
            "       a.SalesCodeID = e.SalesCodeID," + Environment.NewLine +
            "       a.DefaultPrice = e.DefaultPrice," + Environment.NewLine +
            "       a.TaxFlag = e.TaxFlag," + Environment.NewLine +
            "       a.Allocated = e.Allocated," + Environment.NewLine +
            "       a.EnableContractUsageLimits = e.EnableContractUsageLimits," + Environment.NewLine +
            "       a.UsageLimitMeterTypeID = e.UsageLimitMeterTypeID," + Environment.NewLine +
            "       a.Active = e.Active," + Environment.NewLine +
            "       a.UseBaseOutCost = e.UseBaseOutCost," + Environment.NewLine +
            "       a.BaseOutCost = e.BaseOutCost," + Environment.NewLine +
            "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
            "FROM   icdItems a" + Environment.NewLine +
            "JOIN            " + eautomateReference + "ICItems          e ON a.ItemID = e.ItemID" + Environment.NewLine +
            "JOIN            " + eautomateReference + "ICUnits          u ON e.UMID = u.ID" + Environment.NewLine +
            "JOIN            " + eautomateReference + "ICCategories     t ON e.CategoryID=t.CategoryID" + Environment.NewLine +
            "LEFT OUTER JOIN " + eautomateReference + "ICInventoryCodes c ON e.InventoryCodeID=c.InventoryCodeID" + Environment.NewLine +
            "LEFT OUTER JOIN " + eautomateReference + "ICServiceCodes   s ON e.ServiceCodeID=s.ServiceCodeID" + Environment.NewLine +
            "LEFT OUTER JOIN " + eautomateReference + "ICEquipmentCodes q ON e.EquipmentCodeID=q.EquipmentCodeID" + Environment.NewLine +
            "WHERE  (   a.Item <> e.Item" + Environment.NewLine +
            "        OR a.Description <> e.Description" + Environment.NewLine +
            "        OR a.CategoryID <> e.CategoryID" + Environment.NewLine +
            "        OR a.InventoryCodeID <> e.InventoryCodeID" + Environment.NewLine +
            "        OR a.UOM <> u.TextID" + Environment.NewLine +
            "        OR a.Cost <> e.Cost" + Environment.NewLine +
            "        OR a.OnHandCost <> e.OnHandCost" + Environment.NewLine +
            "        OR a.Tax <> e.Tax" + Environment.NewLine +
            "        OR a.ServiceCodeID <> e.ServiceCodeID" + Environment.NewLine +
            "        OR a.Weight <> e.Weight" + Environment.NewLine +
            "        OR a.ModelID <> e.ModelID" + Environment.NewLine +
            "        OR a.PrefVendorID <> e.PrefVendorID" + Environment.NewLine +
            "        OR a.PrefMfgNumber <> e.PrefMfgNumber" + Environment.NewLine +
            "        OR a.SalesCodeID <> e.SalesCodeID" + Environment.NewLine +
            "        OR a.DefaultPrice <> e.DefaultPrice" + Environment.NewLine +
            "        OR a.TaxFlag <> e.TaxFlag" + Environment.NewLine +
            "        OR a.Allocated <> e.Allocated" + Environment.NewLine +
            "        OR a.EnableContractUsageLimits <> e.EnableContractUsageLimits" + Environment.NewLine +
            "        OR a.UsageLimitMeterTypeID <> e.UsageLimitMeterTypeID" + Environment.NewLine +
            "        OR a.Active <> e.Active" + Environment.NewLine +
            "        OR a.UseBaseOutCost <> e.UseBaseOutCost" + Environment.NewLine +
            "        OR a.BaseOutCost <> e.BaseOutCost" + Environment.NewLine +
            "        OR a.LastUpdate <> e.LastUpdate" + Environment.NewLine +
            "        OR a.EquipmentCode <> q.EquipmentCode" + Environment.NewLine +
            "        OR a.EquipmentCodeDescription <> q.Description" + Environment.NewLine +
            "       )", _ConnectionDA, txn);
        // Rows are updated only when at least one compared column differs. Under SQL comparison
        // rules, a NULL on either side of <> never counts as a difference. Category, InventoryCode
        // and ServiceCode are copied but not compared. The inner joins to ICUnits and ICCategories
        // leave out items whose unit or category is missing.
        ExecuteNonQuery(create, _regularTimeoutInSeconds);

        // add new items
        create = new SqlCommand("INSERT INTO icdItems (ItemID," + Environment.NewLine +
            "                                               Item," + Environment.NewLine +
            "                                               Description," + Environment.NewLine +
            "                                               Type," + Environment.NewLine +
            "                                               CategoryID," + Environment.NewLine +
            "                                               Category," + Environment.NewLine +
            "                                               InventoryCodeID," + Environment.NewLine +
            "                                               InventoryCode," + Environment.NewLine +
            "                                               UOM," + Environment.NewLine +
            "                                               Cost," + Environment.NewLine +
            "                                               OnHandCost," + Environment.NewLine +
            "                                               Tax," + Environment.NewLine +
            "                                               ServiceCodeID," + Environment.NewLine +
            "                                               ServiceCode," + Environment.NewLine +
            "                                               EquipmentCode," + Environment.NewLine +
            "                                               EquipmentCodeDescription," + Environment.NewLine +
            "                                               Weight," + Environment.NewLine +
            "                                               ModelID," + Environment.NewLine +
            "                                               PrefVendorID," + Environment.NewLine +
            "                                               PrefMfgNumber," + Environment.NewLine +
            "                                               OEMNumber," + Environment.NewLine + // hard code to fake it as we now keep multiple OEM Numbers
            "                                               SalesCodeID," + Environment.NewLine +
            "                                               DefaultPrice," + Environment.NewLine +
            "                                               TaxFlag," + Environment.NewLine +
            "                                               Allocated," + Environment.NewLine +
            "                                               EnableContractUsageLimits," + Environment.NewLine +
            "                                               UsageLimitMeterTypeID," + Environment.NewLine +
            "                                               Active," + Environment.NewLine +
            "                                               CreatorID," + Environment.NewLine +
            "                                               CreateDate," + Environment.NewLine +
            "                                               LastUpdate," + Environment.NewLine +
            "                                               UseBaseOutCost," + Environment.NewLine +
            "                                               BaseOutCost)" + Environment.NewLine +
            "SELECT e.ItemID," + Environment.NewLine +
            "       e.Item," + Environment.NewLine +
            "       e.Description," + Environment.NewLine +
            "       COALESCE((CASE WHEN e.EquipmentCodeID IS NOT NULL THEN 'E' END), s.Category, 'O') AS Type," + Environment.NewLine +
            "       e.CategoryID," + Environment.NewLine +
            "       a.Category," + Environment.NewLine +
            "       e.InventoryCodeID," + Environment.NewLine +
            "       c.InventoryCode," + Environment.NewLine +
            "       u.TextID AS UOM," + Environment.NewLine +
            "       e.Cost," + Environment.NewLine +
            "       e.OnHandCost," + Environment.NewLine +
            "       e.Tax," + Environment.NewLine +
            "       e.ServiceCodeID," + Environment.NewLine +
            "       s.ServiceCode," + Environment.NewLine +
            "       q.EquipmentCode," + Environment.NewLine +
            "       q.Description," + Environment.NewLine +
            "       e.Weight," + Environment.NewLine +
            "       e.ModelID," + Environment.NewLine +
            "       e.PrefVendorID," + Environment.NewLine +
            "       e.PrefMfgNumber," + Environment.NewLine +
            "       '    ' AS OEMNumber," + Environment.NewLine + // hard code to fake it as we now keep multiple OEM Numbers
            "       e.SalesCodeID," + Environment.NewLine +
            "       e.DefaultPrice," + Environment.NewLine +
            "       e.TaxFlag," + Environment.NewLine +
            "       e.Allocated," + Environment.NewLine +
            "       e.EnableContractUsageLimits," + Environment.NewLine +
            "       e.UsageLimitMeterTypeID," + Environment.NewLine +
            "       e.Active," + Environment.NewLine +
            "       e.CreatorID," + Environment.NewLine +
            "       e.CreateDate," + Environment.NewLine +
            "       e.LastUpdate," + Environment.NewLine +
            "       e.UseBaseOutCost," + Environment.NewLine +
            "       e.BaseOutCost" + Environment.NewLine +
            "FROM      " + eautomateReference + "ICItems          e" + Environment.NewLine +
            "JOIN      " + eautomateReference + "ICUnits          u ON u.ID=e.UMID" + Environment.NewLine +
            "JOIN      " + eautomateReference + "ICCategories     a ON e.CategoryID=a.CategoryID" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "ICInventoryCodes c ON e.InventoryCodeID=c.InventoryCodeID" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "ICServiceCodes   s ON e.ServiceCodeID=s.ServiceCodeID" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "ICEquipmentCodes q ON e.EquipmentCodeID=q.EquipmentCodeID" + Environment.NewLine +
            "LEFT JOIN icdItems         i ON e.ItemID=i.ItemID" + Environment.NewLine +
            "WHERE  i.ItemID IS NULL", _ConnectionDA, txn);
        // Inserts only items that have no icdItems row yet (i.ItemID IS NULL). Type is 'E' when
        // the item has an equipment code, otherwise the service code's Category, otherwise 'O'.
        // For example, no equipment code plus a service code with Category 'S' gives 'S'.
        // OEMNumber gets a fixed four-space string. CreatorID and CreateDate are set only here and
        // never by the update above.
        ExecuteNonQuery(create, _regularTimeoutInSeconds);

        // Remove Merged Item Backing Records
        sql = "SELECT a.ItemID, m.MergeIntoID, a.Item" + Environment.NewLine +
            "FROM      icdItems a" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "ICItems        e ON a.ItemID=e.ItemID" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "CoMergeHistory m ON a.ItemID=m.MergeID" + Environment.NewLine +
            "                                       AND m.TableName='ICItems'" + Environment.NewLine +
            "LEFT JOIN " + eautomateReference + "ICItems        i ON m.MergeIntoID=i.ItemID" + Environment.NewLine +
            "LEFT JOIN icdItems                    x ON i.ItemID=x.ItemID" + Environment.NewLine +
            "WHERE  a.ItemID > 0" + Environment.NewLine +
            "AND    e.ItemID IS NULL" + Environment.NewLine +
            "AND    m.MergeID IS NOT NULL" + Environment.NewLine +
            "AND    i.ItemID IS NOT NULL" + Environment.NewLine +
            "AND    x.ItemID IS NOT NULL" + Environment.NewLine +
            "ORDER BY m.CreateDate";
        // Picks icdItems rows whose ICItems row is gone but whose CoMergeHistory entry points to a
        // MergeIntoID that exists in ICItems and already has an icdItems row. This runs after the
        // insert, so a target created by the same merge is already present. Rows come ordered by
        // the merge's CreateDate.
        try { tblMerged = ExecuteSelectQuery(sql, true, _regularTimeoutInSeconds, txn); }
        catch (Exception ex) { throw new ApplicationException("failed to retrieve list of item merges: " + ex.Message, ex); }
        // Everything inside, including the final delete, runs only when merged rows exist, which
        // keeps sb non-empty when Substring(2) is applied.
        if (tblMerged.Rows.Count > 0)
        {
          foreach (DataRow dr in tblMerged.Rows)
          {
            // Both IDs are cast to int before ToString, so the UPDATE and DELETE text built from
            // them holds only digits.
            string strItemID = ((int)dr["ItemID"]).ToString();
            string strMergeIntoID = ((int)dr["MergeIntoID"]).ToString();
            string strItem = dr["Item"].ToString();
            // For each merged item, every flagged table/column pair from AI_MergeColumns is
            // visited in TableName order.
            foreach (DataRow drCol in tblColumns.Rows)
            {
              string TableName = drCol["TableName"].ToString();
              string ColumnName = drCol["ColumnName"].ToString();
              // icdItemValues rows for the merged item are deleted rather than repointed, keyed on
              // ItemID whatever ColumnName says. scdContractEquipments is left untouched. Any
              // other pair is repointed; for example, item 17 merged into 42 on column ItemID of
              // table X gives "UPDATE X SET ItemID = 42 WHERE ItemID = 17".
              if (TableName == "icdItemValues")
                create = new SqlCommand("DELETE FROM icdItemValues WHERE ItemID=" + strItemID, _ConnectionDA, txn);
              else if (TableName == "scdContractEquipments")
                continue;
              else
                create = new SqlCommand("UPDATE " + TableName + " SET " + ColumnName + " = " + strMergeIntoID + " WHERE " + ColumnName + " = " + strItemID, _ConnectionDA, txn);
              // The error message carries the full statement text, so the failing table and IDs
              // show in the exception.
              try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
              catch (Exception ex) { throw new ApplicationException("failed to update merge reference: " + create.CommandText + Environment.NewLine + ex.Message, ex); }
            }
            // For merged items 17 and 23, sb becomes ", 17, 23".
            sb.Append(", ");
            sb.Append(strItemID);
          }
          // Substring(2) strips the leading ", ", so the statement becomes "DELETE FROM icdItems
          // WHERE ItemID IN (17, 23)". It runs after all references have been moved off these
          // rows.
          create = new SqlCommand("DELETE FROM icdItems WHERE ItemID IN (" + sb.ToString().Substring(2) + ")", _ConnectionDA, txn);
          try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
          catch (Exception ex) { throw new ApplicationException("failed to remove orphan item records: " + ex.Message, ex); }
        }

        // Rebuild UDX
        create = new SqlCommand("ALTER INDEX UDX_icdItems_Item ON icdItems REBUILD", _ConnectionDA, txn);
        // Rebuilding the unique index enables it again inside the transaction. If the updates,
        // inserts or merges left duplicate keys, the rebuild fails and everything rolls back.
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex) { throw new ApplicationException("failed to rebuild UDX: " + ex.Message, ex); }

        // Committing here makes all deletes, updates, inserts and the rebuild take effect
        // together.
        txn.Commit();
      }
      catch (Exception ex)
      {
        // cleanup temp table: don't treat errors in this step as fatal
        create = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_MergeColumns]') AND type=N'U') DROP TABLE dbo.AI_MergeColumns", _ConnectionDA, txn);
        // The IF EXISTS guard lets this run whether the failure came before the scratch table was
        // created, while it existed, or after it was dropped. The existing comment marks errors
        // here as non-fatal.
        ExecuteNonQuery(create, _regularTimeoutInSeconds, false);
        // abort txn
        if (txn.Connection != null)
          txn.Rollback("ItemBacking");
        // Rollback does not undo the disable, because the disable ran outside the transaction, so
        // the index is rebuilt here without txn.
        create = new SqlCommand("ALTER INDEX UDX_icdItems_Item ON icdItems REBUILD", _ConnectionDA);
        // If the index cannot be restored, the message joins the rebuild error with the original
        // error, and the original exception stays as the inner exception.
        try { ExecuteNonQuery(create, _regularTimeoutInSeconds); }
        catch (Exception ex0) { throw new ApplicationException("Fatal: push new/updated/merged item backing records failed to restore UDX: " + ex0.Message + Environment.NewLine + ex.Message, ex); }
        // Every failure inside the transaction reaches the caller as a "Fatal:"
        // ApplicationException that wraps the original exception.
        throw new ApplicationException("Fatal: push new/updated/merged item backing records failed: " + ex.Message, ex);
      }
    }
    #endregion PushNewUpdateMergeItems
  }
}
