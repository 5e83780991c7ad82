/*
 * Posts inventory-transfer activity into the analytics database's gldSubDetails table as
 * general-ledger sub-detail rows, for the transfers whose IDs are listed in AI_ICTransferIDs. One
 * method runs ten INSERT ... SELECT statements in turn over the shared _Connection, each with
 * _regularTimeoutInSeconds, and all of them read the same join of transfer header, details, items
 * and transaction types. In Parts 1 to 8 an odd part writes a detail-level amount in the detail's
 * balance-sheet group, and the next part writes the bin-level amount, negated, in the bin's group.
 * Parts 9 and 10 add the intercompany entries between the two groups, and no part reads
 * gldSubDetails.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Builds and runs the ten inserts one after another. Each is an INSERT ... SELECT, so the
        /// server produces and writes the rows and no data comes back into this method. The method
        /// only inserts and removes nothing, so running it twice over the same AI_ICTransferIDs
        /// contents writes every row twice. All ten statements share one 29-column list, and each
        /// SELECT list maps onto it by position, not by its AS aliases. A column added or moved
        /// must therefore change at the same place in all ten statements.
        /// </summary>
        private void PopulateGLSubDetails_IC_PostTransfer()
        {
            // The progress message is recorded once, before the first insert. Nothing is recorded
            // between the parts or after the last one, so the log shows the step starting but not
            // which part is running.
            RecordInformationalText("Populate GL SubDetails for IC_PostTransfer");
            // Part 1 writes the detail's InventoryAmount to the detail's inventory account and
            // department, keeping ItemID and the detail's balance-sheet group. Unlike Parts 3, 5
            // and 7, it does not join ICTransferDetailBins, so it writes one row per detail
            // whether or not the detail has bins. The inner joins shape every part: a transfer is
            // used only if its TransferID is in AI_ICTransferIDs, and a TransferID listed there
            // twice doubles every row. A detail whose ItemID has no ICItems row is dropped. The <>
            // 0.0 filter also drops NULL amounts, because a comparison with NULL is not true.
            SqlCommand Command = new SqlCommand("-- Part 1" + Environment.NewLine +
                                               "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                               "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                               "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                               "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                               "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                               "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                               "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                               "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                               "SELECT td.InventoryGLID," + Environment.NewLine +
                                               "       td.InventoryDeptID," + Environment.NewLine +
                                               "       td.ItemID," + Environment.NewLine +
                                               "       NULL AS ModelID," + Environment.NewLine +
                                               "       NULL AS ParentModelID," + Environment.NewLine +
                                               "       NULL AS EquipmentID," + Environment.NewLine +
                                               "       td.InventoryAmount," + Environment.NewLine +
                                               "       t.TransactionTypeID," + Environment.NewLine +
                                               "       t.TransferNumber AS Reference," + Environment.NewLine +
                                               "       t.Date," + Environment.NewLine +
                                               "       t.Period," + Environment.NewLine +
                                               "       NULL AS BranchID," + Environment.NewLine +
                                               "       LEFT(tt.TransactionType + ' Inventory', 255) AS Description," + Environment.NewLine +
                                               "       NULL AS ContractID," + Environment.NewLine +
                                               "       NULL AS BillToID," + Environment.NewLine +
                                               "       NULL AS CustomerID," + Environment.NewLine +
                                               "       NULL AS DivisionID," + Environment.NewLine +
                                               "       td.BalanceSheetGroupID," + Environment.NewLine +
                                               "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                               "       NULL AS ShipToID," + Environment.NewLine +
                                               "       NULL AS VendorID," + Environment.NewLine +
                                               "       NULL AS SalesRepID," + Environment.NewLine +
                                               "       NULL AS TechnicianID," + Environment.NewLine +
                                               "       t.Date AS FromDate," + Environment.NewLine +
                                               "       t.Date AS ToDate," + Environment.NewLine +
                                               "       t.Period AS FromPeriod," + Environment.NewLine +
                                               "       t.Period AS ToPeriod," + Environment.NewLine +
                                               "       t.CreatorID," + Environment.NewLine +
                                               "       t.CreateDate" + Environment.NewLine +
                                               "FROM ICTransfers          t" + Environment.NewLine +
                                               "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                               "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                               "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                               "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                               "WHERE td.InventoryAmount <> 0.0", _Connection);
            // The command text opens with a T-SQL comment naming the part; it does not change the
            // result but labels the statement text seen on the server. The target database comes
            // from AnalyticsReference, spliced into the text, while the unqualified source tables
            // resolve in the current database of _Connection. Description is the transaction
            // type's name plus a fixed suffix, cut to 255 characters by LEFT. Date and Period fill
            // both ends of the From/To range, so the range is the single point of the transfer's
            // own date and period.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--2
            Command = new SqlCommand("-- Part 2" + Environment.NewLine +
                                   "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                   "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                   "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                   "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                   "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                   "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                   "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                   "SELECT td.InventoryGLID," + Environment.NewLine +
                                   "       td.InventoryDeptID," + Environment.NewLine +
                                   "       td.ItemID," + Environment.NewLine +
                                   "       NULL AS ModelID," + Environment.NewLine +
                                   "       NULL AS ParentModelID," + Environment.NewLine +
                                   "       NULL AS EquipmentID," + Environment.NewLine +
                                   "       -db.InventoryAmount," + Environment.NewLine +
                                   "       t.TransactionTypeID," + Environment.NewLine +
                                   "       t.TransferNumber AS Reference," + Environment.NewLine +
                                   "       t.Date," + Environment.NewLine +
                                   "       t.Period," + Environment.NewLine +
                                   "       NULL AS BranchID," + Environment.NewLine +
                                   "       LEFT(tt.TransactionType + ' Inventory', 255) AS Description," + Environment.NewLine +
                                   "       NULL AS ContractID," + Environment.NewLine +
                                   "       NULL AS BillToID," + Environment.NewLine +
                                   "       NULL AS CustomerID," + Environment.NewLine +
                                   "       NULL AS DivisionID," + Environment.NewLine +
                                   "       db.BalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS ShipToID," + Environment.NewLine +
                                   "       NULL AS VendorID," + Environment.NewLine +
                                   "       NULL AS SalesRepID," + Environment.NewLine +
                                   "       NULL AS TechnicianID," + Environment.NewLine +
                                   "       t.Date AS FromDate," + Environment.NewLine +
                                   "       t.Date AS ToDate," + Environment.NewLine +
                                   "       t.Period AS FromPeriod," + Environment.NewLine +
                                   "       t.Period AS ToPeriod," + Environment.NewLine +
                                   "       t.CreatorID," + Environment.NewLine +
                                   "       t.CreateDate" + Environment.NewLine +
                                   "FROM ICTransfers          t" + Environment.NewLine +
                                   "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                   "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                   "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                   "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                   "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                   "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                   "WHERE db.InventoryAmount <> 0.0", _Connection);
            // Part 2 writes the counter side of Part 1 for each bin row: the bin's
            // InventoryAmount, negated, on the same inventory account, department and item, but in
            // the bin's balance-sheet group. Example: a detail with InventoryAmount 100 in group A
            // has bins of 60 in group B and 40 in group C. Part 1 gives +100 in A, and this part
            // gives -60 in B and -40 in C. When the bin amounts add up to the detail's, the
            // account nets to zero and only the split by group remains. A detail with no bins gets
            // its Part 1 row but no rows here.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);
            //PART--3
            Command = new SqlCommand("-- Part 3" + Environment.NewLine +
                                    "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                    "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                    "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                    "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                    "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                    "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                    "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                    "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                    "SELECT td.AdjGLID," + Environment.NewLine +
                                    "       td.AdjDeptID," + Environment.NewLine +
                                    "       NULL AS ItemID," + Environment.NewLine +
                                    "       NULL AS ModelID," + Environment.NewLine +
                                    "       NULL AS ParentModelID," + Environment.NewLine +
                                    "       NULL AS EquipmentID," + Environment.NewLine +
                                    "       td.AdjAmount," + Environment.NewLine +
                                    "       t.TransactionTypeID," + Environment.NewLine +
                                    "       t.TransferNumber AS Reference," + Environment.NewLine +
                                    "       t.Date," + Environment.NewLine +
                                    "       t.Period," + Environment.NewLine +
                                    "       td.BranchID," + Environment.NewLine +
                                    "       LEFT(tt.TransactionType + ' Adjustment', 255) AS Description," + Environment.NewLine +
                                    "       NULL AS ContractID," + Environment.NewLine +
                                    "       NULL AS BillToID," + Environment.NewLine +
                                    "       NULL AS CustomerID," + Environment.NewLine +
                                    "       td.DivisionID," + Environment.NewLine +
                                    "       td.BalanceSheetGroupID," + Environment.NewLine +
                                    "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                    "       NULL AS ShipToID," + Environment.NewLine +
                                    "       NULL AS VendorID," + Environment.NewLine +
                                    "       NULL AS SalesRepID," + Environment.NewLine +
                                    "       NULL AS TechnicianID," + Environment.NewLine +
                                    "       t.Date AS FromDate," + Environment.NewLine +
                                    "       t.Date AS ToDate," + Environment.NewLine +
                                    "       t.Period AS FromPeriod," + Environment.NewLine +
                                    "       t.Period AS ToPeriod," + Environment.NewLine +
                                    "       t.CreatorID," + Environment.NewLine +
                                    "       t.CreateDate" + Environment.NewLine +
                                    "FROM ICTransfers          t" + Environment.NewLine +
                                    "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                    "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                    "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                    "JOIN (SELECT DISTINCT TransferID, DetailID FROM ICTransferDetailBins) db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                    "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                    "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                    "WHERE td.AdjAmount <> 0.0", _Connection);
            // Part 3 posted the adjustment amount to the detail's adjustment account, and it is
            // the only pair besides Part 4 that carries BranchID and DivisionID. It joins the
            // distinct detail keys of the bins, so it writes one row for each detail that has bins
            // and whose AdjAmount is not zero. ItemID is NULL here, so these rows cannot be traced
            // back to an item.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--4
            Command = new SqlCommand("-- Part 4" + Environment.NewLine +
                                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                "SELECT td.AdjGLID," + Environment.NewLine +
                                "       td.AdjDeptID," + Environment.NewLine +
                                "       NULL AS ItemID," + Environment.NewLine +
                                "       NULL AS ModelID," + Environment.NewLine +
                                "       NULL AS ParentModelID," + Environment.NewLine +
                                "       NULL AS EquipmentID," + Environment.NewLine +
                                "       -db.AdjAmount," + Environment.NewLine +
                                "       t.TransactionTypeID," + Environment.NewLine +
                                "       t.TransferNumber AS Reference," + Environment.NewLine +
                                "       t.Date," + Environment.NewLine +
                                "       t.Period," + Environment.NewLine +
                                "       td.BranchID," + Environment.NewLine +
                                "       LEFT(tt.TransactionType + ' Adjustment', 255) AS Description," + Environment.NewLine +
                                "       NULL AS ContractID," + Environment.NewLine +
                                "       NULL AS BillToID," + Environment.NewLine +
                                "       NULL AS CustomerID," + Environment.NewLine +
                                "       td.DivisionID," + Environment.NewLine +
                                "       db.BalanceSheetGroupID," + Environment.NewLine +
                                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                "       NULL AS ShipToID," + Environment.NewLine +
                                "       NULL AS VendorID," + Environment.NewLine +
                                "       NULL AS SalesRepID," + Environment.NewLine +
                                "       NULL AS TechnicianID," + Environment.NewLine +
                                "       t.Date AS FromDate," + Environment.NewLine +
                                "       t.Date AS ToDate," + Environment.NewLine +
                                "       t.Period AS FromPeriod," + Environment.NewLine +
                                "       t.Period AS ToPeriod," + Environment.NewLine +
                                "       t.CreatorID," + Environment.NewLine +
                                "       t.CreateDate" + Environment.NewLine +
                                "FROM ICTransfers          t" + Environment.NewLine +
                                "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                "WHERE db.AdjAmount <> 0.0", _Connection);
            // Part 4 is the bin-side counterpart of Part 3: one row per bin with a non-zero
            // AdjAmount, negated, on the detail's adjustment account and department. BranchID and
            // DivisionID still come from the detail, so all bin rows of one detail share them,
            // while the balance-sheet group is the bin's. Example: a detail with AdjAmount 15 in
            // group A and one bin with AdjAmount 15 in group B gives +15 in A from Part 3 and -15
            // in B here. The filter reads the bin's amount, so a non-zero bin AdjAmount is written
            // even when the detail's is zero and Part 3 wrote nothing.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);
            //PART--5
            Command = new SqlCommand("-- Part 5" + Environment.NewLine +
                                   "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                   "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                   "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                   "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                   "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                   "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                   "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                   "SELECT td.AssetGLID," + Environment.NewLine +
                                   "       NULL AS DeptID," + Environment.NewLine +
                                   "       NULL AS ItemID," + Environment.NewLine +
                                   "       NULL AS ModelID," + Environment.NewLine +
                                   "       NULL AS ParentModelID," + Environment.NewLine +
                                   "       NULL AS EquipmentID," + Environment.NewLine +
                                   "       td.AssetCostOrBasisAmount," + Environment.NewLine +
                                   "       t.TransactionTypeID," + Environment.NewLine +
                                   "       t.TransferNumber AS Reference," + Environment.NewLine +
                                   "       t.Date," + Environment.NewLine +
                                   "       t.Period," + Environment.NewLine +
                                   "       NULL AS BranchID," + Environment.NewLine +
                                   "       LEFT(tt.TransactionType + ' Asset Cost Or Basis', 255) AS Description," + Environment.NewLine +
                                   "       NULL AS ContractID," + Environment.NewLine +
                                   "       NULL AS BillToID," + Environment.NewLine +
                                   "       NULL AS CustomerID," + Environment.NewLine +
                                   "       NULL AS DivisionID," + Environment.NewLine +
                                   "       td.BalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS ShipToID," + Environment.NewLine +
                                   "       NULL AS VendorID," + Environment.NewLine +
                                   "       NULL AS SalesRepID," + Environment.NewLine +
                                   "       NULL AS TechnicianID," + Environment.NewLine +
                                   "       t.Date AS FromDate," + Environment.NewLine +
                                   "       t.Date AS ToDate," + Environment.NewLine +
                                   "       t.Period AS FromPeriod," + Environment.NewLine +
                                   "       t.Period AS ToPeriod," + Environment.NewLine +
                                   "       t.CreatorID," + Environment.NewLine +
                                   "       t.CreateDate" + Environment.NewLine +
                                   "FROM ICTransfers          t" + Environment.NewLine +
                                   "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                   "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                   "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                   "JOIN (SELECT DISTINCT TransferID, DetailID FROM ICTransferDetailBins) db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                   "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                   "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                   "WHERE td.AssetCostOrBasisAmount <> 0.0", _Connection);
            // Part 5 writes the detail's AssetCostOrBasisAmount to the detail's asset account,
            // with no department and no item, in the detail's balance-sheet group. It joins only
            // the distinct TransferID and DetailID pairs of the bins, so a detail is written once
            // however many bins it has, and not at all if it has none. Joining the bins table
            // directly would repeat the detail's amount once per bin: a detail of 200 with three
            // bins would post 600.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--6
            Command = new SqlCommand("-- Part 6" + Environment.NewLine +
                                   "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                   "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                   "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                   "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                   "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                   "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                   "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                   "SELECT td.AssetGLID," + Environment.NewLine +
                                   "       NULL AS DeptID," + Environment.NewLine +
                                   "       NULL AS ItemID," + Environment.NewLine +
                                   "       NULL AS ModelID," + Environment.NewLine +
                                   "       NULL AS ParentModelID," + Environment.NewLine +
                                   "       NULL AS EquipmentID," + Environment.NewLine +
                                   "       -db.AssetCostOrBasisAmount," + Environment.NewLine +
                                   "       t.TransactionTypeID," + Environment.NewLine +
                                   "       t.TransferNumber AS Reference," + Environment.NewLine +
                                   "       t.Date," + Environment.NewLine +
                                   "       t.Period," + Environment.NewLine +
                                   "       NULL AS BranchID," + Environment.NewLine +
                                   "       LEFT(tt.TransactionType + ' Asset Cost Or Basis', 255) AS Description," + Environment.NewLine +
                                   "       NULL AS ContractID," + Environment.NewLine +
                                   "       NULL AS BillToID," + Environment.NewLine +
                                   "       NULL AS CustomerID," + Environment.NewLine +
                                   "       NULL AS DivisionID," + Environment.NewLine +
                                   "       db.BalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS ShipToID," + Environment.NewLine +
                                   "       NULL AS VendorID," + Environment.NewLine +
                                   "       NULL AS SalesRepID," + Environment.NewLine +
                                   "       NULL AS TechnicianID," + Environment.NewLine +
                                   "       t.Date AS FromDate," + Environment.NewLine +
                                   "       t.Date AS ToDate," + Environment.NewLine +
                                   "       t.Period AS FromPeriod," + Environment.NewLine +
                                   "       t.Period AS ToPeriod," + Environment.NewLine +
                                   "       t.CreatorID," + Environment.NewLine +
                                   "       t.CreateDate" + Environment.NewLine +
                                   "FROM ICTransfers          t" + Environment.NewLine +
                                   "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                   "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                   "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                   "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                   "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                   "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                   "WHERE db.AssetCostOrBasisAmount <> 0.0", _Connection);
            // Part 6 offsets Part 5 bin by bin. It writes each bin's AssetCostOrBasisAmount,
            // negated, on the same asset account as Part 5 but in the bin's group, and only where
            // the bin's amount is not zero. Example: a detail of 200 in group A with bins of 120
            // and 80 in group B gives +200 in A from Part 5 and rows of -120 and -80 in B here.
            // The total nets to zero, but 200 moves from A to B.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--7
            Command = new SqlCommand("-- Part 7" + Environment.NewLine +
                                   "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                   "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                   "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                   "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                   "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                   "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                   "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                   "SELECT td.AccumDeprGLID," + Environment.NewLine +
                                   "       NULL AS DeptID," + Environment.NewLine +
                                   "       NULL AS ItemID," + Environment.NewLine +
                                   "       NULL AS ModelID," + Environment.NewLine +
                                   "       NULL AS ParentModelID," + Environment.NewLine +
                                   "       NULL AS EquipmentID," + Environment.NewLine +
                                   "       td.AssetAccumDeprAmount," + Environment.NewLine +
                                   "       t.TransactionTypeID," + Environment.NewLine +
                                   "       t.TransferNumber AS Reference," + Environment.NewLine +
                                   "       t.Date," + Environment.NewLine +
                                   "       t.Period," + Environment.NewLine +
                                   "       NULL AS BranchID," + Environment.NewLine +
                                   "       LEFT(tt.TransactionType + ' Asset Accum Depr.', 255) AS Description," + Environment.NewLine +
                                   "       NULL AS ContractID," + Environment.NewLine +
                                   "       NULL AS BillToID," + Environment.NewLine +
                                   "       NULL AS CustomerID," + Environment.NewLine +
                                   "       NULL AS DivisionID," + Environment.NewLine +
                                   "       td.BalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                   "       NULL AS ShipToID," + Environment.NewLine +
                                   "       NULL AS VendorID," + Environment.NewLine +
                                   "       NULL AS SalesRepID," + Environment.NewLine +
                                   "       NULL AS TechnicianID," + Environment.NewLine +
                                   "       t.Date AS FromDate," + Environment.NewLine +
                                   "       t.Date AS ToDate," + Environment.NewLine +
                                   "       t.Period AS FromPeriod," + Environment.NewLine +
                                   "       t.Period AS ToPeriod," + Environment.NewLine +
                                   "       t.CreatorID," + Environment.NewLine +
                                   "       t.CreateDate" + Environment.NewLine +
                                   "FROM ICTransfers          t" + Environment.NewLine +
                                   "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                   "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                   "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                   "JOIN (SELECT DISTINCT TransferID, DetailID FROM ICTransferDetailBins) db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                   "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                   "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                   "WHERE td.AssetAccumDeprAmount <> 0.0", _Connection);
            // Part 7 writes the detail's AssetAccumDeprAmount to the detail's
            // accumulated-depreciation account, with no department or item, in the detail's group.
            // Like Parts 3 and 5, it joins the distinct bin keys, so it writes at most one row per
            // detail and skips details with no bins. The filter reads the detail's amount, so a
            // zero or NULL AssetAccumDeprAmount writes nothing even if the bins carry amounts.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--8
            Command = new SqlCommand("-- Part 8" + Environment.NewLine +
                                 "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                 "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                 "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                 "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                 "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                 "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                 "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                 "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                 "SELECT td.AccumDeprGLID," + Environment.NewLine +
                                 "       NULL AS DeptID," + Environment.NewLine +
                                 "       NULL AS ItemID," + Environment.NewLine +
                                 "       NULL AS ModelID," + Environment.NewLine +
                                 "       NULL AS ParentModelID," + Environment.NewLine +
                                 "       NULL AS EquipmentID," + Environment.NewLine +
                                 "       -db.AssetAccumDeprAmount," + Environment.NewLine +
                                 "       t.TransactionTypeID," + Environment.NewLine +
                                 "       t.TransferNumber AS Reference," + Environment.NewLine +
                                 "       t.Date," + Environment.NewLine +
                                 "       t.Period," + Environment.NewLine +
                                 "       NULL AS BranchID," + Environment.NewLine +
                                 "       LEFT(tt.TransactionType + ' Asset Accum Depr.', 255) AS Description," + Environment.NewLine +
                                 "       NULL AS ContractID," + Environment.NewLine +
                                 "       NULL AS BillToID," + Environment.NewLine +
                                 "       NULL AS CustomerID," + Environment.NewLine +
                                 "       NULL AS DivisionID," + Environment.NewLine +
                                 "       db.BalanceSheetGroupID," + Environment.NewLine +
                                 "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                 "       NULL AS ShipToID," + Environment.NewLine +
                                 "       NULL AS VendorID," + Environment.NewLine +
                                 "       NULL AS SalesRepID," + Environment.NewLine +
                                 "       NULL AS TechnicianID," + Environment.NewLine +
                                 "       t.Date AS FromDate," + Environment.NewLine +
                                 "       t.Date AS ToDate," + Environment.NewLine +
                                 "       t.Period AS FromPeriod," + Environment.NewLine +
                                 "       t.Period AS ToPeriod," + Environment.NewLine +
                                 "       t.CreatorID," + Environment.NewLine +
                                 "       t.CreateDate" + Environment.NewLine +
                                 "FROM ICTransfers          t" + Environment.NewLine +
                                 "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                 "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                 "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                 "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                 "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                 "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                 "WHERE db.AssetAccumDeprAmount <> 0.0", _Connection);
            // Part 8 is the bin side of Part 7: the bin's AssetAccumDeprAmount, negated, on the
            // same accumulated-depreciation account, in the bin's group, one row per bin with a
            // non-zero amount. Example: a detail with AssetAccumDeprAmount -50 in group A and one
            // bin of -50 in group B gives -50 in A from Part 7 and +50 in B here. Parts 1 through
            // 8 all leave InterCompanyBalanceSheetGroupID NULL; only the intercompany pair that
            // follows fills it.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);
            //PART--9 //IntercompanyAmount

            Command = new SqlCommand("-- Part 9" + Environment.NewLine +
                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                     "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                     "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                     "SELECT td.IntercompanyGLID," + Environment.NewLine +
                                     "       NULL AS DeptID," + Environment.NewLine +
                                     "       NULL AS ItemID," + Environment.NewLine +
                                     "       NULL AS ModelID," + Environment.NewLine +
                                     "       NULL AS ParentModelID," + Environment.NewLine +
                                     "       NULL AS EquipmentID," + Environment.NewLine +
                                     "       -db.Amount," + Environment.NewLine +
                                     "       t.TransactionTypeID," + Environment.NewLine +
                                     "       t.TransferNumber AS Reference," + Environment.NewLine +
                                     "       t.Date," + Environment.NewLine +
                                     "       t.Period," + Environment.NewLine +
                                     "       NULL AS BranchID," + Environment.NewLine +
                                     "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                                     "       NULL AS ContractID," + Environment.NewLine +
                                     "       NULL AS BillToID," + Environment.NewLine +
                                     "       NULL AS CustomerID," + Environment.NewLine +
                                     "       NULL AS DivisionID," + Environment.NewLine +
                                     "       td.BalanceSheetGroupID," + Environment.NewLine +
                                     "       db.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                     "       NULL AS ShipToID," + Environment.NewLine +
                                     "       NULL AS VendorID," + Environment.NewLine +
                                     "       NULL AS SalesRepID," + Environment.NewLine +
                                     "       NULL AS TechnicianID," + Environment.NewLine +
                                     "       t.Date AS FromDate," + Environment.NewLine +
                                     "       t.Date AS ToDate," + Environment.NewLine +
                                     "       t.Period AS FromPeriod," + Environment.NewLine +
                                     "       t.Period AS ToPeriod," + Environment.NewLine +
                                     "       t.CreatorID," + Environment.NewLine +
                                     "       t.CreateDate" + Environment.NewLine +
                                     "FROM ICTransfers          t" + Environment.NewLine +
                                     "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                     "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                     "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                     "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                     "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                     "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                     "WHERE td.BalanceSheetGroupID <> db.BalanceSheetGroupID" + Environment.NewLine +
                                     "AND   db.Amount <> 0.0", _Connection);
            // Part 9 wrote the detail-side intercompany entry, -db.Amount, to the detail's
            // intercompany account. BalanceSheetGroupID is the detail's group and
            // InterCompanyBalanceSheetGroupID is the bin's group. A row is written only where the
            // groups differ, once per such bin, and only if db.Amount is not zero.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);

            //PART--10 //IntercompanyAmount

            Command = new SqlCommand("-- Part 10" + Environment.NewLine +
                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                     "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                     "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                     "SELECT db.IntercompanyGLID," + Environment.NewLine +
                                     "       NULL AS DeptID," + Environment.NewLine +
                                     "       NULL AS ItemID," + Environment.NewLine +
                                     "       NULL AS ModelID," + Environment.NewLine +
                                     "       NULL AS ParentModelID," + Environment.NewLine +
                                     "       NULL AS EquipmentID," + Environment.NewLine +
                                     "       db.Amount," + Environment.NewLine +
                                     "       t.TransactionTypeID," + Environment.NewLine +
                                     "       t.TransferNumber AS Reference," + Environment.NewLine +
                                     "       t.Date," + Environment.NewLine +
                                     "       t.Period," + Environment.NewLine +
                                     "       NULL AS BranchID," + Environment.NewLine +
                                     "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                                     "       NULL AS ContractID," + Environment.NewLine +
                                     "       NULL AS BillToID," + Environment.NewLine +
                                     "       NULL AS CustomerID," + Environment.NewLine +
                                     "       NULL AS DivisionID," + Environment.NewLine +
                                     "       db.BalanceSheetGroupID," + Environment.NewLine +
                                     "       td.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                     "       NULL AS ShipToID," + Environment.NewLine +
                                     "       NULL AS VendorID," + Environment.NewLine +
                                     "       NULL AS SalesRepID," + Environment.NewLine +
                                     "       NULL AS TechnicianID," + Environment.NewLine +
                                     "       t.Date AS FromDate," + Environment.NewLine +
                                     "       t.Date AS ToDate," + Environment.NewLine +
                                     "       t.Period AS FromPeriod," + Environment.NewLine +
                                     "       t.Period AS ToPeriod," + Environment.NewLine +
                                     "       t.CreatorID," + Environment.NewLine +
                                     "       t.CreateDate" + Environment.NewLine +
                                     "FROM ICTransfers          t" + Environment.NewLine +
                                     "JOIN AI_ICTransferIDs     ii ON t.TransferID = ii.TransferID" + Environment.NewLine +
                                     "JOIN ICTransferDetails    td ON t.TransferID = td.TransferID" + Environment.NewLine +
                                     "JOIN ICItems              i  ON td.ItemID = i.ItemID" + Environment.NewLine +
                                     "JOIN ICTransferDetailBins db ON td.TransferID = db.TransferID" + Environment.NewLine +
                                     "                            AND td.DetailID = db.DetailID" + Environment.NewLine +
                                     "JOIN SHTransactionTypes   tt ON tt.transactionTypeID = t.TransactionTypeID" + Environment.NewLine +
                                     "WHERE td.BalanceSheetGroupID <> db.BalanceSheetGroupID" + Environment.NewLine +
                                     "AND   db.Amount <> 0.0", _Connection);
            // Part 10 is the other side of Part 9: db.Amount with its sign kept, on the bin's
            // intercompany account, in the bin's group, with the detail's group as
            // InterCompanyBalanceSheetGroupID. Both parts use the same joins and the same filter,
            // so they write the same number of rows and each bin's pair sums to zero. Example: a
            // detail in group A, a bin in group B and db.Amount 60 give -60 in A against B from
            // Part 9 and +60 in B against A here. A bin in the detail's own group gets no
            // intercompany rows. So does a bin whose group is NULL, because <> is not true for
            // NULL.
            ExecuteNonQuery(Command, _regularTimeoutInSeconds);
        }
    }
}
