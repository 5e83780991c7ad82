/*
 * Writes general-ledger sub-detail rows for manufacturing transactions into the gldSubDetails
 * table of the database named by AnalyticsReference, using twelve INSERT…SELECT statements run in
 * sequence. Every statement reads manufacturing headers from ICMfgs and keeps only those whose
 * MfgID appears in AI_ICMfgIDs. All twelve fill the same column list and differ in which account,
 * amount, sign, dimension columns and description suffix they pick. The statements are grouped
 * into inventory, material, labor, overhead, intercompany and asset entries, and they share
 * _Connection and _regularTimeoutInSeconds. No result comes back to the process; all the work
 * happens on the server.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Builds its whole result on the server: each of the twelve commands is an INSERT…SELECT,
        /// so no row passes through this process. The set of manufacturings is whatever MfgIDs
        /// AI_ICMfgIDs holds when the method runs, and every statement inner-joins that table, so
        /// an empty AI_ICMfgIDs makes all twelve inserts write nothing. No statement checks
        /// gldSubDetails for rows already present, so running the method twice over the same
        /// AI_ICMfgIDs contents writes every entry twice. Source tables are unqualified and resolve
        /// in _Connection's current database; only the target is prefixed with AnalyticsReference.
        /// </summary>
        private void PopulateGLSubDetails_IC_PostMfgHelper ()
        {
            // Recorded before the first statement runs, so an exception from any of the twelve
            // inserts below comes after this message.
            RecordInformationalText("Populate GL SubDetails for IC_PostMfgHelper");

            #region Inventory
            // Type 1 posts each output bin's InventoryAmount, sign unchanged, to the header's
            // InventoryGLID, one row per ICMfgBins row. The leading "-- Type 1" is an SQL comment
            // carried in the command text, and the Environment.NewLine after it is what ends the
            // comment; without it the whole INSERT would be commented out. ICBins b supplies no
            // column, but as an inner join it drops bins whose BinID has no ICBins row.
            // Department, branch and division stay NULL here, while the bin supplies
            // BalanceSheetGroupID.
            SqlCommand command = new SqlCommand(
                "-- Type 1" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.InventoryGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       m.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.InventoryAmount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Inventory', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgBins          mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN ICBins             b  ON mb.BinID = b.BinID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE  mb.InventoryAmount <> 0.0", _Connection);
            // ExecuteNonQuery here is this class's two-argument method, not SqlCommand's own, and
            // every statement passes the same _regularTimeoutInSeconds. The calls run one at a
            // time, so if one throws, the statements after it never run while those before it have
            // already executed.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 2 posts each output bin's AdjAmount, sign unchanged, to the header's AdjGLID
            // with AdjDeptID as department. Unlike Type 1 it takes BranchID and DivisionID from
            // the bin row, so one manufacturing can yield Type 2 rows under different branches
            // when its bins differ. The SELECT list must match the INSERT column list position by
            // position, since INSERT…SELECT ignores the AS aliases; adding a column means editing
            // both lists in all twelve statements.
            command = new SqlCommand(
                "-- Type 2" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.AdjGLID," + Environment.NewLine +
                "       m.AdjDeptID," + Environment.NewLine +
                "       m.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.AdjAmount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       mb.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Adjustment', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       mb.DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgBins          mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN ICBins             b  ON mb.BinID = b.BinID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE  mb.AdjAmount <> 0.0", _Connection);
            // A bin with both InventoryAmount and AdjAmount nonzero yields one Type 1 and one Type
            // 2 row; with both zero it yields neither. The command variable is reassigned for each
            // statement, so nothing from the previous command carries over except the shared
            // connection.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
            #region Material
            // Type 3 posts material consumption: one row per ICMfgMaterialBins line, joined to its
            // ICMfgMaterials detail on both MfgID and DetailID, so a material line drawn from
            // three bins yields three rows. The amount is negated, e.g. a stored bin Amount of
            // 40.00 is written as -40.00 to the material line's GLID, the opposite sign convention
            // to Types 1 and 2, which keep stored signs. ItemID comes from the material line c,
            // not from the header, and BalanceSheetGroupID from the material bin.
            command = new SqlCommand(
                "-- Type 3" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT c.GLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       c.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -mb.Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Material', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterials     c  ON m.MfgID = c.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterialBins  mb ON c.MfgID = mb.MfgID" + Environment.NewLine +
                "                          AND c.DetailID = mb.DetailID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE  mb.Amount <> 0.0", _Connection);
            // The WHERE clause compares with <> 0.0, so material bins whose Amount is NULL are
            // skipped as well as zero ones, because a comparison with NULL is never true.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 4 mirrors Type 3 for adjustment amounts over the same material-bin rows.
            // Account and department come from the material line's AdjGLID and AdjDeptID, the
            // amount is -AdjAmount, and branch and division come from the material bin rather than
            // staying NULL as in Type 3. A bin with Amount 40.00 and AdjAmount 0 yields a Type 3
            // row only; with AdjAmount 2.50 it also yields a Type 4 row of -2.50.
            command = new SqlCommand(
                "-- Type 4" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT c.AdjGLID," + Environment.NewLine +
                "       c.AdjDeptID," + Environment.NewLine +
                "       c.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -mb.AdjAmount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       mb.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Material Adjustment', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       mb.DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterials     c  ON m.MfgID = c.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterialBins  mb ON c.MfgID = mb.MfgID" + Environment.NewLine +
                "                          AND c.DetailID = mb.DetailID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE  mb.AdjAmount <> 0.0", _Connection);
            // Material rows are written before labor and overhead. The order only affects insert
            // order in gldSubDetails, since no statement here reads that table.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
            #region Labor
            // Type 5 writes one row per manufacturing header rather than per bin, because it reads
            // Labor straight from ICMfgs with no bin join. The amount is negated, so Labor 30.00
            // becomes -30.00 on LaborGLID with LaborDeptID, and branch, division and balance sheet
            // group all come from the header. ItemID is NULL here. The join condition has its
            // sides swapped relative to Types 1 to 4, which makes no difference to an inner
            // equality join.
            command = new SqlCommand(
                "-- Type 5" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.LaborGLID," + Environment.NewLine +
                "       m.LaborDeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -m.Labor AS Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       m.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Labor', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       m.DivisionID," + Environment.NewLine +
                "       m.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE  m.Labor <> 0.0", _Connection);
            // Headers with Labor of zero or NULL produce no Type 5 row, and a header missing from
            // SHTransactionTypes produces none either because the join is inner.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
            #region Overhead
            // Type 6 follows Type 5 with Overhead in place of Labor: one row per header, posted to
            // OverheadGLID with OverheadDeptID, amount negated, e.g. Overhead 10.00 is written as
            // -10.00. The LEFT(…, 255) cap on Description cuts long text: a 250-character
            // transaction type name keeps only the first 5 characters of " Overhead".
            command = new SqlCommand(
                "-- Type 6" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.OverheadGLID," + Environment.NewLine +
                "       m.OverheadDeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -m.Overhead AS Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       m.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Overhead', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       m.DivisionID," + Environment.NewLine +
                "       m.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE  m.Overhead <> 0.0", _Connection);
            // Types 5 and 6 cover the header's Labor and Overhead columns once per manufacturing,
            // while material is posted per bin by Types 3 and 4.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
            #region Intercompany
            // Type 7 is the first half of an intercompany pair for material drawn from a bin whose
            // balance sheet group differs from the header's. It writes +mb.Amount to the material
            // bin's IntercompanyGLID, recorded under the bin's group with the header's group in
            // InterCompanyBalanceSheetGroupID. Example: header group 1, material bin group 2,
            // Amount 40.00 gives +40.00 under group 2 with intercompany group 1; Type 8 then
            // writes the matching -40.00 under group 1 with intercompany group 2.
            command = new SqlCommand(
                "-- Type 7" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT mb.IntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany Material', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       m.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterials     c  ON m.MfgID = c.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterialBins  mb ON c.MfgID = mb.MfgID" + Environment.NewLine +
                "                          AND c.DetailID = mb.DetailID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.BalanceSheetGroupID <> m.BalanceSheetGroupID" + Environment.NewLine +
                "AND   mb.Amount <> 0.0", _Connection);
            // Material bins in the same group as the header, or with either group NULL, fail the
            // <> test and get no Type 7 or Type 8 row; their material is posted only by Types 3
            // and 4.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 8 is the mirror of Type 7 over the identical joins and filter: the amount is
            // negated, the account is the header's MaterialIntercompanyGLID, and the two balance
            // sheet group columns are swapped. Because both statements select the same row set,
            // each qualifying material bin yields one row in each and the two amounts sum to zero;
            // changing the WHERE or joins in one without the other breaks that balance.
            command = new SqlCommand(
                "-- Type 8" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.MaterialIntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -mb.Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany Material', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       m.BalanceSheetGroupID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterials     c  ON m.MfgID = c.MfgID" + Environment.NewLine +
                "JOIN ICMfgMaterialBins  mb ON c.MfgID = mb.MfgID" + Environment.NewLine +
                "                          AND c.DetailID = mb.DetailID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.BalanceSheetGroupID <> m.BalanceSheetGroupID" + Environment.NewLine +
                "AND   mb.Amount <> 0.0", _Connection);
            // Type 8 reuses the " Intercompany Material" suffix of Type 7, so the pair's rows are
            // told apart by account, sign and the swapped group columns, not by description.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 9 starts a second intercompany pair, built from output bins in ICMfgBins
            // instead of material bins. The derived table mb gives every output bin an Amount:
            // bins other than the one with the highest BinID for that MfgID get the header's
            // Material + Labor + Overhead prorated by a.Quantity / m.Quantity and rounded to two
            // places, while the highest-BinID bin takes the header's InventoryAmount. The outer
            // row writes -mb.Amount to the bin's IntercompanyGLID under the bin's group, with the
            // header's group as the intercompany group.
            command = new SqlCommand(
                "-- Type 9" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT mb.IntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -mb.Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       m.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ( SELECT a.MfgID," + Environment.NewLine +
                "              a.IntercompanyGLID," + Environment.NewLine +
                "              a.BinID," + Environment.NewLine +
                "              CASE WHEN a.BinID <> b.MaxBinID THEN ROUND((m.Material + m.Labor + m.Overhead) * (a.Quantity / m.Quantity), 2) ELSE m.InventoryAmount END AS Amount," + Environment.NewLine +
                "              a.BalanceSheetGroupID" + Environment.NewLine +
                "       FROM   ICMfgBins a" + Environment.NewLine +
                "       JOIN   ( SELECT MfgID," + Environment.NewLine +
                "                       MAX(BinID) AS MaxBinID" + Environment.NewLine +
                "                FROM   ICMfgBins" + Environment.NewLine +
                "                GROUP BY MfgID" + Environment.NewLine +
                "              )         b ON a.MfgID=b.MfgID" + Environment.NewLine +
                "       JOIN   ICMfgs    m ON a.MfgID=m.MfgID" + Environment.NewLine +
                "     )                  mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.BalanceSheetGroupID <> m.BalanceSheetGroupID" + Environment.NewLine +
                "AND   m.Quantity <> 0" + Environment.NewLine +
                "AND   mb.Amount <> 0.0", _Connection);
            // Example with decimal quantities: Material 60, Labor 30, Overhead 10, Quantity 4,
            // header group 1, bins 5 (Quantity 1, group 2) and 7 (Quantity 3, group 2). Bin 5 is
            // not the highest BinID, so its Amount is ROUND(100 × 1/4, 2) = 25.00 and Type 9
            // writes -25.00; bin 7 takes InventoryAmount whatever its quantity. MAX(BinID) is
            // taken over all the manufacturing's bins before the group filter, so if the highest
            // bin shares the header's group it is dropped and every remaining bin is prorated. The
            // m.Quantity <> 0 filter drops zero-quantity headers.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 10 mirrors Type 9 over the same derived amounts and filter: +mb.Amount is
            // posted to the header's IntercompanyGLID rather than the bin's, with the header's
            // group as BalanceSheetGroupID and the bin's group as the intercompany group.
            // Continuing the Type 9 example, bin 5 yields +25.00 under group 1 with intercompany
            // group 2, so each bin's Type 9 and Type 10 rows cancel. The derived table is repeated
            // verbatim; changing the proration in one statement and not the other would leave the
            // pair unbalanced.
            command = new SqlCommand(
                "-- Type 10" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.IntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.Amount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       m.BalanceSheetGroupID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ( SELECT a.MfgID," + Environment.NewLine +
                "              a.IntercompanyGLID," + Environment.NewLine +
                "              a.BinID," + Environment.NewLine +
                "              CASE WHEN a.BinID <> b.MaxBinID THEN ROUND((m.Material + m.Labor + m.Overhead) * (a.Quantity / m.Quantity), 2) ELSE m.InventoryAmount END AS Amount," + Environment.NewLine +
                "              a.BalanceSheetGroupID" + Environment.NewLine +
                "       FROM   ICMfgBins a" + Environment.NewLine +
                "       JOIN   ( SELECT MfgID," + Environment.NewLine +
                "                       MAX(BinID) AS MaxBinID" + Environment.NewLine +
                "                FROM   ICMfgBins" + Environment.NewLine +
                "                GROUP BY MfgID" + Environment.NewLine +
                "              )         b ON a.MfgID=b.MfgID" + Environment.NewLine +
                "       JOIN   ICMfgs    m ON a.MfgID=m.MfgID" + Environment.NewLine +
                "     )                  mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON m.transactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.BalanceSheetGroupID <> m.BalanceSheetGroupID" + Environment.NewLine +
                "AND   m.Quantity <> 0" + Environment.NewLine +
                "AND   mb.Amount <> 0.0", _Connection);
            // Bins whose computed Amount rounds to zero are dropped by the final filter, e.g. a
            // prorated 0.004 becomes 0.00 and writes nothing for Types 9 and 10.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
            #region Asset
            // Type 11 posts each output bin's AssetCostOrBasisAmount, sign unchanged, to the
            // header's AssetGLID with the header's ItemID and the bin's balance sheet group. It
            // uses the same bin and ICBins joins as Types 1 and 2, so bins without an ICBins row
            // produce nothing here either. Branch, division and department stay NULL.
            command = new SqlCommand(
                "-- Type 11" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.AssetGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       m.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.AssetCostOrBasisAmount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Asset cost or basis', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgBins          mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN ICBins             b  ON mb.BinID = b.BinID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.AssetCostOrBasisAmount <> 0.0", _Connection);
            // Bins with a zero or NULL AssetCostOrBasisAmount are skipped, so a manufacturing with
            // no asset amounts on any bin gets no Type 11 row.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 12 follows Type 11 on the same bin rows, writing AssetAccumDeprAmount to the
            // header's AccumDeprGLID with its own " Asset accum depr." description. The two asset
            // statements filter independently, so a bin with cost 500.00 and accumulated
            // depreciation 0 yields a Type 11 row only, and one with both nonzero yields a row
            // from each.
            command = new SqlCommand(
                "-- Type 12" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT m.AccumDeprGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       m.ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       mb.AssetAccumDeprAmount," + Environment.NewLine +
                "       m.TransactionTypeID," + Environment.NewLine +
                "       m.MfgNumber AS Reference," + Environment.NewLine +
                "       m.Date," + Environment.NewLine +
                "       m.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Asset accum depr.', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       mb.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       m.Date AS FromDate," + Environment.NewLine +
                "       m.Date AS ToDate," + Environment.NewLine +
                "       m.Period AS FromPeriod," + Environment.NewLine +
                "       m.Period AS ToPeriod," + Environment.NewLine +
                "       m.CreatorID," + Environment.NewLine +
                "       m.CreateDate" + Environment.NewLine +
                "FROM ICMfgs             m" + Environment.NewLine +
                "JOIN AI_ICMfgIDs        ii ON m.MfgID = ii.MfgID" + Environment.NewLine +
                "JOIN ICMfgBins          mb ON m.MfgID = mb.MfgID" + Environment.NewLine +
                "JOIN ICBins             b  ON mb.BinID = b.BinID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = m.TransactionTypeID" + Environment.NewLine +
                "WHERE mb.AssetAccumDeprAmount <> 0.0", _Connection);
            // The method reads AI_ICMfgIDs but never changes it, so its contents are the same when
            // this last insert returns as when the first one ran.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
            #endregion
        }
    }
}
