/*
 * Copies purchase-order voucher activity from the voucher tables into the gldSubDetails table of
 * the database named by AnalyticsReference, as general-ledger sub-detail rows. One private method
 * builds four INSERT ... SELECT statements in turn, one for each kind of posting line, and passes
 * each to ExecuteNonQuery over the class's shared _Connection with _regularTimeoutInSeconds. All
 * four fill the same column list and select from APVouchers joined to POVoucherDetails, ICItems
 * and SHTransactionTypes. Each keeps only vouchers whose CreateDate is after fromSQLDate and up to
 * toSQLDate. They differ in which detail or cost columns supply the account, amount and
 * dimensions, and in how POVoucherDetailCosts is joined.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        #region methods


        /// <summary>
        /// Inserts sub-detail rows for vouchers created in the window (fromSQLDate, toSQLDate]. The
        /// lower bound is exclusive and the upper is inclusive. When consecutive calls share a
        /// boundary, so that the first call's toSQLDate equals the next call's fromSQLDate, a
        /// voucher created exactly at that value is picked up only once. Both arguments are spliced
        /// into the SQL text unchanged, so each must already be a complete SQL expression, such as
        /// a quoted date literal. Nothing here parses or checks them. The statements only add rows,
        /// so running an overlapping window again inserts those vouchers again.
        /// </summary>
        private void PopulateGLSubDetails_PO_PostVoucher(string fromSQLDate, string toSQLDate)
        {
            // Holds each of the four commands in turn. Every assignment below replaces it just
            // before its ExecuteNonQuery call, so each call runs the statement built immediately
            // above it. The order of the blocks is therefore the order in which the inserts reach
            // gldSubDetails.
            SqlCommand command = null;

            // four inserts required due to the joins: Stocked vs. Not Stocked vs. Adjustments vs. Receipts
            RecordInformationalText("Populate GL SubDetails for PO_PostVoucher");

            // Stocked lines (d.Stocked=1) inner-join POVoucherDetailCosts on both VoucherID and
            // DetailID. This writes one row per matching cost row, and a stocked detail with no
            // cost row writes nothing here. The account comes from the detail's PurchaseGLID,
            // while the amount and balance-sheet group come from the cost row. DeptID, BranchID
            // and DivisionID stay NULL. Cost rows whose PurchaseAmount is zero are skipped. The
            // inner joins to ICItems and SHTransactionTypes drop any line whose item or
            // transaction type has no match, here and in the three statements below.
            command = new SqlCommand(
                "-- Type 1 ... stocked purchase" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (" + Environment.NewLine +
                "            AccountID, " + Environment.NewLine +
                "            DeptID, " + Environment.NewLine +
                "            ItemID, " + Environment.NewLine +
                "            ModelID, " + Environment.NewLine +
                "            ParentModelID, " + Environment.NewLine +
                "            EquipmentID, " + Environment.NewLine +
                "            Amount, " + Environment.NewLine +
                "            TransactionTypeID, " + Environment.NewLine +
                "            Reference, " + Environment.NewLine +
                "            Date, " + Environment.NewLine +
                "            Period, " + Environment.NewLine +
                "            BranchID, " + Environment.NewLine +
                "            Description, " + Environment.NewLine +
                "            ContractID, " + Environment.NewLine +
                "            BillToID, " + Environment.NewLine +
                "            CustomerID, " + Environment.NewLine +
                "            DivisionID, " + Environment.NewLine +
                "            BalanceSheetGroupID, " + Environment.NewLine +
                "            InterCompanyBalanceSheetGroupID, " + Environment.NewLine +
                "            ShipToID, " + Environment.NewLine +
                "            VendorID, " + Environment.NewLine +
                "            SalesRepID, " + Environment.NewLine +
                "            TechnicianID, " + Environment.NewLine +
                "            FromDate, " + Environment.NewLine +
                "            ToDate, " + Environment.NewLine +
                "            FromPeriod, " + Environment.NewLine +
                "            ToPeriod, " + Environment.NewLine +
                "            [CreatorID], " + Environment.NewLine +
                "            [CreateDate] ) " + Environment.NewLine +
                "SELECT    d.PurchaseGLID," + Environment.NewLine +
                "          NULL AS DeptID," + Environment.NewLine +
                "          d.ItemID," + Environment.NewLine +
                "          ic.ModelID," + Environment.NewLine +
                "          NULL AS ParentModelID," + Environment.NewLine +
                "          NULL AS EquipmentID," + Environment.NewLine +
                "          dc.PurchaseAmount AS Amount," + Environment.NewLine +
                "          r.TransactionTypeID," + Environment.NewLine +
                "          r.VoucherNumber AS Reference," + Environment.NewLine +
                "          r.Date," + Environment.NewLine +
                "          r.Period," + Environment.NewLine +
                "          NULL AS BranchID," + Environment.NewLine +
                "          LEFT(tt.TransactionType + ' Purchase Detail', 255) AS Description," + Environment.NewLine +
                "          NULL AS ContractID," + Environment.NewLine +
                "          NULL AS BillToID," + Environment.NewLine +
                "          NULL AS CustomerID," + Environment.NewLine +
                "          NULL AS DivisionID," + Environment.NewLine +
                "          dc.PurchaseBalanceSheetGroupID AS BalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS ShipToID," + Environment.NewLine +
                "          NULL AS VendorID," + Environment.NewLine +
                "          NULL AS SalesRepID," + Environment.NewLine +
                "          NULL AS TechnicianID," + Environment.NewLine +
                "          r.Date AS FromDate," + Environment.NewLine +
                "          r.Date AS ToDate," + Environment.NewLine +
                "          r.Period AS FromPeriod," + Environment.NewLine +
                "          r.Period AS ToPeriod," + Environment.NewLine +
                "          r.CreatorID," + Environment.NewLine +
                "          r.CreateDate" + Environment.NewLine +
                "FROM      APVouchers           r" + Environment.NewLine +
                "JOIN      POVoucherDetails     d  ON r.VoucherID=d.VoucherID" + Environment.NewLine +
                "JOIN      POVoucherDetailCosts dc ON d.VoucherID=dc.VoucherID" + Environment.NewLine +
                "                                 AND d.DetailID=dc.DetailID" + Environment.NewLine +
                "JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + Environment.NewLine +
                "JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE \n" + Environment.NewLine +
                "          d.Stocked=1\n" + Environment.NewLine +
                "AND\tr.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND\tr.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND\tdc.PurchaseAmount <> 0", _Connection);

            // Runs the stocked-purchase insert. In this statement and the three below, FromDate
            // and ToDate are both the voucher's Date, and FromPeriod and ToPeriod are both its
            // Period, so each row spans a single date and period. Reference carries the
            // VoucherNumber, and CreatorID and CreateDate are copied from the voucher rather than
            // set to the time of this run.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Not-stocked lines (d.Stocked=0) take every value from POVoucherDetails itself and do
            // not join POVoucherDetailCosts, so each qualifying detail writes exactly one row.
            // Together with the previous statement's filter, a detail whose Stocked is 1 or 0 is
            // counted as a purchase by only one of the two statements. A detail with any other
            // Stocked value, including NULL, is counted by neither. Unlike type 1, DeptID,
            // BranchID and DivisionID are filled from the detail's Purchase columns. Details whose
            // PurchaseAmount is zero are skipped.
            command = new SqlCommand(
                "-- Type 2 ... not stocked purchase" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (" + Environment.NewLine +
                "            AccountID, " + Environment.NewLine +
                "            DeptID, " + Environment.NewLine +
                "            ItemID, " + Environment.NewLine +
                "            ModelID, " + Environment.NewLine +
                "            ParentModelID, " + Environment.NewLine +
                "            EquipmentID, " + Environment.NewLine +
                "            Amount, " + Environment.NewLine +
                "            TransactionTypeID, " + Environment.NewLine +
                "            Reference, " + Environment.NewLine +
                "            Date, " + Environment.NewLine +
                "            Period, " + Environment.NewLine +
                "            BranchID, " + Environment.NewLine +
                "            Description, " + Environment.NewLine +
                "            ContractID, " + Environment.NewLine +
                "            BillToID, " + Environment.NewLine +
                "            CustomerID, " + Environment.NewLine +
                "            DivisionID, " + Environment.NewLine +
                "            BalanceSheetGroupID, " + Environment.NewLine +
                "            InterCompanyBalanceSheetGroupID, " + Environment.NewLine +
                "            ShipToID, " + Environment.NewLine +
                "            VendorID, " + Environment.NewLine +
                "            SalesRepID, " + Environment.NewLine +
                "            TechnicianID, " + Environment.NewLine +
                "            FromDate, " + Environment.NewLine +
                "            ToDate, " + Environment.NewLine +
                "            FromPeriod, " + Environment.NewLine +
                "            ToPeriod, " + Environment.NewLine +
                "            [CreatorID], " + Environment.NewLine +
                "            [CreateDate] ) " + Environment.NewLine +
                "SELECT    d.PurchaseGLID," + Environment.NewLine +
                "          d.PurchaseDeptID," + Environment.NewLine +
                "          d.ItemID," + Environment.NewLine +
                "          ic.ModelID," + Environment.NewLine +
                "          NULL AS ParentModelID," + Environment.NewLine +
                "          NULL AS EquipmentID," + Environment.NewLine +
                "          d.PurchaseAmount AS Amount," + Environment.NewLine +
                "          r.TransactionTypeID," + Environment.NewLine +
                "          r.VoucherNumber AS Reference," + Environment.NewLine +
                "          r.Date," + Environment.NewLine +
                "          r.Period," + Environment.NewLine +
                "          d.PurchaseBranchID," + Environment.NewLine +
                "          LEFT(tt.TransactionType + ' Purchase Detail', 255) AS Description," + Environment.NewLine +
                "          NULL AS ContractID," + Environment.NewLine +
                "          NULL AS BillToID," + Environment.NewLine +
                "          NULL AS CustomerID," + Environment.NewLine +
                "          d.PurchaseDivisionID," + Environment.NewLine +
                "          d.PurchaseBalanceSheetGroupID AS BalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS ShipToID," + Environment.NewLine +
                "          NULL AS VendorID," + Environment.NewLine +
                "          NULL AS SalesRepID," + Environment.NewLine +
                "          NULL AS TechnicianID," + Environment.NewLine +
                "          r.Date AS FromDate," + Environment.NewLine +
                "          r.Date AS ToDate," + Environment.NewLine +
                "          r.Period AS FromPeriod," + Environment.NewLine +
                "          r.Period AS ToPeriod," + Environment.NewLine +
                "          r.CreatorID," + Environment.NewLine +
                "          r.CreateDate" + Environment.NewLine +
                "FROM      APVouchers           r" + Environment.NewLine +
                "JOIN      POVoucherDetails     d  ON r.VoucherID=d.VoucherID" + Environment.NewLine +
                "JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + Environment.NewLine +
                "JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE \n" + Environment.NewLine +
                "          d.Stocked=0\n" + Environment.NewLine +
                "AND\tr.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND\tr.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND\td.PurchaseAmount <> 0", _Connection);

            // Runs the not-stocked insert. The Description built in both purchase statements is
            // the transaction type's name followed by " Purchase Detail", cut to its first 255
            // characters by LEFT. For example, a type name of "PO Voucher" gives "PO Voucher
            // Purchase Detail". The adjustment and receipt statements below use the same pattern
            // with their own suffix.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Adjustments have no Stocked filter, so stocked and not-stocked details can both
            // contribute. Like type 1, this statement inner-joins POVoucherDetailCosts and writes
            // one row per cost row with a non-zero AdjAmount. The account and DeptID come from the
            // detail (AdjGLID, AdjDeptID), but branch, division and balance-sheet group come from
            // the cost row. Two cost rows of one detail therefore share an account and department
            // but can differ in those three. A stocked detail's cost row with both amounts
            // non-zero yields one row here and one in type 1.
            command = new SqlCommand(
                "-- Type 3 ... adjustments" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (" + Environment.NewLine +
                "            AccountID, " + Environment.NewLine +
                "            DeptID, " + Environment.NewLine +
                "            ItemID, " + Environment.NewLine +
                "            ModelID, " + Environment.NewLine +
                "            ParentModelID, " + Environment.NewLine +
                "            EquipmentID, " + Environment.NewLine +
                "            Amount, " + Environment.NewLine +
                "            TransactionTypeID, " + Environment.NewLine +
                "            Reference, " + Environment.NewLine +
                "            Date, " + Environment.NewLine +
                "            Period, " + Environment.NewLine +
                "            BranchID, " + Environment.NewLine +
                "            Description, " + Environment.NewLine +
                "            ContractID, " + Environment.NewLine +
                "            BillToID, " + Environment.NewLine +
                "            CustomerID, " + Environment.NewLine +
                "            DivisionID, " + Environment.NewLine +
                "            BalanceSheetGroupID, " + Environment.NewLine +
                "            InterCompanyBalanceSheetGroupID, " + Environment.NewLine +
                "            ShipToID, " + Environment.NewLine +
                "            VendorID, " + Environment.NewLine +
                "            SalesRepID, " + Environment.NewLine +
                "            TechnicianID, " + Environment.NewLine +
                "            FromDate, " + Environment.NewLine +
                "            ToDate, " + Environment.NewLine +
                "            FromPeriod, " + Environment.NewLine +
                "            ToPeriod, " + Environment.NewLine +
                "            [CreatorID], " + Environment.NewLine +
                "            [CreateDate] ) " + Environment.NewLine +
                "SELECT    d.AdjGLID," + Environment.NewLine +
                "          d.AdjDeptID," + Environment.NewLine +
                "          d.ItemID," + Environment.NewLine +
                "          ic.ModelID," + Environment.NewLine +
                "          NULL AS ParentModelID," + Environment.NewLine +
                "          NULL AS EquipmentID," + Environment.NewLine +
                "          dc.AdjAmount," + Environment.NewLine +
                "          r.TransactionTypeID," + Environment.NewLine +
                "          r.VoucherNumber AS Reference," + Environment.NewLine +
                "          r.Date," + Environment.NewLine +
                "          r.Period," + Environment.NewLine +
                "          dc.AdjBranchID," + Environment.NewLine +
                "          LEFT(tt.TransactionType + ' Adjustment Detail', 255) AS Description," + Environment.NewLine +
                "          NULL AS ContractID," + Environment.NewLine +
                "          NULL AS BillToID," + Environment.NewLine +
                "          NULL AS CustomerID," + Environment.NewLine +
                "          dc.AdjDivisionID," + Environment.NewLine +
                "          dc.AdjBalanceSheetGroupID AS BalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS ShipToID," + Environment.NewLine +
                "          NULL AS VendorID," + Environment.NewLine +
                "          NULL AS SalesRepID," + Environment.NewLine +
                "          NULL AS TechnicianID," + Environment.NewLine +
                "          r.Date AS FromDate," + Environment.NewLine +
                "          r.Date AS ToDate," + Environment.NewLine +
                "          r.Period AS FromPeriod," + Environment.NewLine +
                "          r.Period AS ToPeriod," + Environment.NewLine +
                "          r.CreatorID," + Environment.NewLine +
                "          r.CreateDate" + Environment.NewLine +
                "FROM      APVouchers           r" + Environment.NewLine +
                "JOIN      POVoucherDetails     d  ON r.VoucherID=d.VoucherID" + Environment.NewLine +
                "JOIN      POVoucherDetailCosts dc ON d.VoucherID=dc.VoucherID" + Environment.NewLine +
                "                                 AND d.DetailID=dc.DetailID" + Environment.NewLine +
                "JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + Environment.NewLine +
                "JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE \n" + Environment.NewLine +
                "          r.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND\tr.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND\tdc.AdjAmount <> 0.0", _Connection);

            // Runs the adjustment insert before the receipt statement is built. Amounts in this
            // statement and the other three are copied exactly as stored. No sign is flipped and
            // nothing is summed, so each source row maps to exactly one inserted row.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Receipts use a LEFT JOIN, so a detail with no cost row still writes one row. ISNULL
            // takes the cost row's ReceiptAmount and ReceiptBalanceSheetGroupID when they are not
            // NULL, and otherwise the detail's own. The two ISNULLs are independent, so the amount
            // and the group can come from different tables. For example, a detail with
            // ReceiptAmount 50 and no cost rows writes one row of 50. With two cost rows of 30 and
            // 20, it writes rows of 30 and 20. The WHERE clause tests the same ISNULL expression,
            // so zero results are dropped whichever table supplied them.
            command = new SqlCommand(
                "-- Type 4 ... receipt" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (" + Environment.NewLine +
                "            AccountID, " + Environment.NewLine +
                "            DeptID, " + Environment.NewLine +
                "            ItemID, " + Environment.NewLine +
                "            ModelID, " + Environment.NewLine +
                "            ParentModelID, " + Environment.NewLine +
                "            EquipmentID, " + Environment.NewLine +
                "            Amount, " + Environment.NewLine +
                "            TransactionTypeID, " + Environment.NewLine +
                "            Reference, " + Environment.NewLine +
                "            Date, " + Environment.NewLine +
                "            Period, " + Environment.NewLine +
                "            BranchID, " + Environment.NewLine +
                "            Description, " + Environment.NewLine +
                "            ContractID, " + Environment.NewLine +
                "            BillToID, " + Environment.NewLine +
                "            CustomerID, " + Environment.NewLine +
                "            DivisionID, " + Environment.NewLine +
                "            BalanceSheetGroupID, " + Environment.NewLine +
                "            InterCompanyBalanceSheetGroupID, " + Environment.NewLine +
                "            ShipToID, " + Environment.NewLine +
                "            VendorID, " + Environment.NewLine +
                "            SalesRepID, " + Environment.NewLine +
                "            TechnicianID, " + Environment.NewLine +
                "            FromDate, " + Environment.NewLine +
                "            ToDate, " + Environment.NewLine +
                "            FromPeriod, " + Environment.NewLine +
                "            ToPeriod, " + Environment.NewLine +
                "            [CreatorID], " + Environment.NewLine +
                "            [CreateDate] ) " + Environment.NewLine +
                "SELECT    d.ReceiptGLID," + Environment.NewLine +
                "          NULL AS DeptID," + Environment.NewLine +
                "          d.ItemID," + Environment.NewLine +
                "          ic.ModelID," + Environment.NewLine +
                "          NULL AS ParentModelID," + Environment.NewLine +
                "          NULL AS EquipmentID," + Environment.NewLine +
                "          ISNULL(dc.ReceiptAmount, d.ReceiptAmount)," + Environment.NewLine +
                "          r.TransactionTypeID," + Environment.NewLine +
                "          r.VoucherNumber AS Reference," + Environment.NewLine +
                "          r.Date," + Environment.NewLine +
                "          r.Period," + Environment.NewLine +
                "          NULL AS BranchID," + Environment.NewLine +
                "          LEFT(tt.TransactionType + ' Receipt Detail', 255) AS Description," + Environment.NewLine +
                "          NULL AS ContractID," + Environment.NewLine +
                "          NULL AS BillToID," + Environment.NewLine +
                "          NULL AS CustomerID," + Environment.NewLine +
                "          NULL AS DivisionID," + Environment.NewLine +
                "          ISNULL(dc.ReceiptBalanceSheetGroupID, d.ReceiptBalanceSheetGroupID)," + Environment.NewLine +
                "          NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "          NULL AS ShipToID," + Environment.NewLine +
                "          NULL AS VendorID," + Environment.NewLine +
                "          NULL AS SalesRepID," + Environment.NewLine +
                "          NULL AS TechnicianID," + Environment.NewLine +
                "          r.Date AS FromDate," + Environment.NewLine +
                "          r.Date AS ToDate," + Environment.NewLine +
                "          r.Period AS FromPeriod," + Environment.NewLine +
                "          r.Period AS ToPeriod," + Environment.NewLine +
                "          r.CreatorID," + Environment.NewLine +
                "          r.CreateDate" + Environment.NewLine +
                "FROM      APVouchers           r" + Environment.NewLine +
                "JOIN      POVoucherDetails     d  ON r.VoucherID=d.VoucherID" + Environment.NewLine +
                "LEFT JOIN POVoucherDetailCosts dc ON d.VoucherID=dc.VoucherID" + Environment.NewLine +
                "                                 AND d.DetailID=dc.DetailID" + Environment.NewLine +
                "JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + Environment.NewLine +
                "JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE \n" + Environment.NewLine +
                "          r.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND\tr.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND\tISNULL(dc.ReceiptAmount, d.ReceiptAmount) <> 0.0", _Connection);

            // Runs the receipt insert, the last of the four. Every statement uses the same regular
            // timeout. Any value ExecuteNonQuery returns is discarded here, and the method returns
            // void, so the caller gets no count of inserted rows from it.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
        }

        #endregion methods
    }
}
