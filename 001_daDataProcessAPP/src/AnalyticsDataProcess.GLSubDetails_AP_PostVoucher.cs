/*
 * Copies voucher activity from APVouchers that was created within a time window into the
 * gldSubDetails table of the AnalyticsReference database. Each row holds one signed amount, tagged
 * with account, branch, division, balance sheet group, vendor, voucher number, date and period. A
 * single method builds eight INSERT ... SELECT statements in turn and passes each one to
 * ExecuteNonQuery on the shared _Connection with the regular timeout. The steps cover distribution
 * totals, offsetting pairs for applications that move amounts to another account, branch, division
 * or group, detail lines of selected transaction types, and offsetting intercompany pairs. Every
 * SELECT reads only source tables, so no step depends on rows an earlier step inserted.
 */
using System;
using System.Data.SqlClient;
namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        #region PopulateGLSubDetails_AP_PostVoucher
        /// <summary>
        /// fromSQLDate and toSQLDate are pasted straight into each statement's text, so they must
        /// already be SQL date expressions, such as a quoted literal, and not raw values. Each
        /// statement keeps vouchers with CreateDate greater than the first and at most the second.
        /// Back-to-back windows that share a boundary therefore pick up each voucher only once. No
        /// statement checks gldSubDetails for rows already there, so running the same window twice
        /// inserts its rows again unless the table itself refuses them.
        /// </summary>
        private void PopulateGLSubDetails_AP_PostVoucher(string fromSQLDate, string toSQLDate)
        {
            #region Local Variables Declaration
            // One variable is reused for all eight statements. Each new SqlCommand replaces the
            // previous one only after that one has been executed, so the build-then-execute order
            // within each step must be kept.
            SqlCommand command = null;
            #endregion

            // The label is recorded once, before the first insert, and covers all eight steps that
            // follow; no per-step label is written.
            RecordInformationalText("Populate GL SubDetails for AP_PostVoucher");

            // Type 1a writes one row per non-zero distribution of each voucher in the window,
            // joined through ReceivablePayableID. It carries the distribution's GLID as AccountID,
            // plus its amount, branch, division and balance sheet group, and Description is the
            // transaction type name plus ' Total', cut to 255 characters. A voucher with three
            // distributions yields three rows. The joins are inner, so a voucher whose
            // TransactionTypeID has no SHTransactionTypes row yields nothing. INSERT ... SELECT
            // maps columns by position, so the 29 select expressions must stay in column-list
            // order; the AS aliases don't affect placement.
            command = new SqlCommand(
                "-- Type 1a" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT d.GLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Total', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM ARAPReceivablePayableDistributions d" + Environment.NewLine +
                "JOIN APVouchers                         v  ON d.ReceivablePayableID = v.ReceivablePayableID" + Environment.NewLine +
                "JOIN SHTransactionTypes                 tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0", this._Connection);

            // Runs Type 1a with _regularTimeoutInSeconds, the same timeout every step uses. The
            // method has no try/catch, so an exception from any step stops the remaining steps,
            // and nothing in this method undoes the inserts of steps already run.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 1b covers each application of a voucher in the window that changes branch,
            // division or balance sheet group, or whose GLID differs from the distribution GLID.
            // For each one it adds +a.Amount under the application's GLID at the apply-to branch,
            // division and group. The derived table collapses all of a payable's distributions,
            // not just those in the window, to one row holding MAX(GLID), so each application
            // joins once; with distribution GLIDs 10 and 12, 12 is compared. A payable with no
            // distributions produces no row. A NULL on either side of a <> test does not count as
            // a difference.
            command = new SqlCommand(
                "-- Type 1b" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT a.GLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       a.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       a.ApplyToBranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Total', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       a.ApplyToDivisionID," + Environment.NewLine +
                "       a.ApplyToBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM ( SELECT ReceivablePayableID," + Environment.NewLine +
                "              MAX(GLID) AS GLID" + Environment.NewLine +
                "       FROM   ARAPReceivablePayableDistributions" + Environment.NewLine +
                "       GROUP BY ReceivablePayableID" + Environment.NewLine +
                "     )                                  d" + Environment.NewLine +
                "JOIN APVouchers                         v  ON d.ReceivablePayableID = v.ReceivablePayableID" + Environment.NewLine +
                "JOIN ARAPReceivablePayableApplications  a ON v.ReceivablePayableID = a.ReceivablePayableID" + Environment.NewLine +
                "JOIN SHTransactionTypes                 tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   (   a.ApplyToBranchID <> a.BranchID" + Environment.NewLine +
                "        OR a.ApplyToDivisionID <> a.DivisionID" + Environment.NewLine +
                "        OR a.ApplyToBalanceSheetGroupID <> a.BalanceSheetGroupID" + Environment.NewLine +
                "        OR d.GLID <> a.GLID" + Environment.NewLine +
                "      )" + Environment.NewLine +
                "AND   a.Amount <> 0", this._Connection);

            // Runs Type 1b. Type 1c must select the same applications so that each +a.Amount row
            // written here gets its matching negative row.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 1c is the offset for Type 1b. It uses the identical FROM and WHERE, so it
            // selects exactly the same applications, but writes -a.Amount under the MAX(GLID)
            // distribution account at the application's own branch, division and balance sheet
            // group. For an application of 100 moved from branch 1 to branch 2, 1b writes +100 at
            // branch 2 under a.GLID and 1c writes -100 at branch 1 under the distribution GLID.
            // The pair nets to zero. Any change to the filter of one statement has to be copied to
            // the other, or the pair stops balancing.
            command = new SqlCommand(
                "-- Type 1c" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                "SELECT d.GLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -a.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       a.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Total', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       a.DivisionID," + Environment.NewLine +
                "       a.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM ( SELECT ReceivablePayableID," + Environment.NewLine +
                "              MAX(GLID) AS GLID" + Environment.NewLine +
                "       FROM   ARAPReceivablePayableDistributions" + Environment.NewLine +
                "       GROUP BY ReceivablePayableID" + Environment.NewLine +
                "     )                                  d" + Environment.NewLine +
                "JOIN APVouchers                         v  ON d.ReceivablePayableID = v.ReceivablePayableID" + Environment.NewLine +
                "JOIN ARAPReceivablePayableApplications  a ON v.ReceivablePayableID = a.ReceivablePayableID" + Environment.NewLine +
                "JOIN SHTransactionTypes                 tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   (   a.ApplyToBranchID <> a.BranchID" + Environment.NewLine +
                "        OR a.ApplyToDivisionID <> a.DivisionID" + Environment.NewLine +
                "        OR a.ApplyToBalanceSheetGroupID <> a.BalanceSheetGroupID" + Environment.NewLine +
                "        OR d.GLID <> a.GLID" + Environment.NewLine +
                "      )" + Environment.NewLine +
                "AND   a.Amount <> 0", this._Connection);

            // Runs Type 1c. After it, the 1b and 1c rows for the window sum to zero for each
            // application.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 2 writes one row per non-zero voucher detail line, joined by VoucherID rather
            // than ReceivablePayableID, and only for TransactionTypeID 40, 41 or 42. Unlike the
            // other steps, it carries DeptID, EquipmentID, ContractID and CustomerID from the
            // line, and Description ends in ' Detail'. SCEquipments is LEFT JOINed, so a line with
            // no equipment match is still written, with ParentModelID NULL. ModelID itself is
            // always NULL, and the equipment's ModelID goes into ParentModelID. Adding or removing
            // a transaction type means editing the IN list in the SQL text.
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
                "SELECT d.GLID," + Environment.NewLine +
                "       d.DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       e.ModelID AS ParentModelID," + Environment.NewLine +
                "       d.EquipmentID," + Environment.NewLine +
                "       d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Detail', 255) AS Description," + Environment.NewLine +
                "       d.ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       d.CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM      APVoucherDetails   d" + Environment.NewLine +
                "JOIN      APVouchers         v  ON d.VoucherID = v.VoucherID" + Environment.NewLine +
                "JOIN      SHTransactionTypes tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "LEFT JOIN SCEquipments       e  ON d.EquipmentID=e.EquipmentID" + Environment.NewLine +
                "WHERE v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0" + Environment.NewLine +
                "AND   v.TransactionTypeID IN (40, 41, 42)", this._Connection);

            // Runs Type 2. Unlike 1b/1c and the intercompany steps, this one writes rows with no
            // paired negative, so no other statement in this method nets its amounts out.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 3 covers non-zero detail lines whose AdjBalanceSheetGroupID is set and differs
            // from BalanceSheetGroupID. For each it writes -d.Amount under IntercompanyGLID, keeps
            // the line's own group and records the adjusted group as
            // InterCompanyBalanceSheetGroupID. ISNULL maps a NULL BalanceSheetGroupID to 0 before
            // comparing. So a line with no group but an adjusted group of 5 qualifies, while one
            // with no group and an adjusted group of 0 does not. Unlike Type 2, there is no
            // transaction type filter, so lines of any type qualify. Description ends in '
            // InterCompany'.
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
                "SELECT d.IntercompanyGLID AS GLID," + Environment.NewLine +
                "       d.DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       d.AdjBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM APVoucherDetails   d" + Environment.NewLine +
                "JOIN APVouchers         v  ON d.VoucherID = v.VoucherID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE ISNULL(d.BalanceSheetGroupID, 0) <> ISNULL(AdjBalanceSheetGroupID, 0)" + Environment.NewLine +
                "AND   AdjBalanceSheetGroupID IS NOT NULL" + Environment.NewLine +
                "AND   v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0", this._Connection);

            // Runs Type 3. Type 4 uses the identical WHERE clause, so each detail line selected
            // here receives exactly one matching positive row next.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 4 mirrors Type 3 over the same detail lines, writing +d.Amount under
            // AdjIntercompanyGLID with the two groups swapped: the adjusted group goes into
            // BalanceSheetGroupID and the line's own group into InterCompanyBalanceSheetGroupID.
            // For a line of 250 with group 1 and adjusted group 2, Type 3 writes -250 in group 1
            // against 2, and Type 4 writes +250 in group 2 against 1. Each group sees its side of
            // the transfer, and the pair nets to zero. The swap relies on column position, not on
            // the AS names.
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
                "SELECT d.AdjIntercompanyGLID," + Environment.NewLine +
                "       d.DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.AdjBalanceSheetGroupID AS BalanceSheetGroupID," + Environment.NewLine +
                "       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM APVoucherDetails   d" + Environment.NewLine +
                "JOIN APVouchers         v  ON d.VoucherID = v.VoucherID" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE ISNULL(d.BalanceSheetGroupID, 0) <> ISNULL(AdjBalanceSheetGroupID, 0)" + Environment.NewLine +
                "AND   AdjBalanceSheetGroupID IS NOT NULL" + Environment.NewLine +
                "AND   v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0", this._Connection);

            // Runs Type 4, completing the intercompany pair for voucher detail lines.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // In Type 5, d aliases ARAPReceivablePayableApplications, not a distribution or detail
            // table. For each non-zero application of a voucher in the window whose group differs
            // from its apply-to group, it writes -d.Amount under ApplyToIntercompanyGLID at the
            // apply-to branch, division and group, with the application's own group as the
            // intercompany group. The test is a plain <>, so, unlike Types 3 and 4, an application
            // with a NULL in either group is skipped. Such an application is also picked up by 1b
            // and 1c when its payable has distributions, giving four rows in total.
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
                "SELECT d.ApplyToIntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       -d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.ApplyToBranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.ApplyToDivisionID," + Environment.NewLine +
                "       d.ApplyToBalanceSheetGroupID AS BalanceSheetGroupID," + Environment.NewLine +
                "       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM ARAPReceivablePayableApplications  d" + Environment.NewLine +
                "JOIN APVouchers                         v  ON d.ReceivablePayableID = v.ReceivablePayableID" + Environment.NewLine +
                "JOIN SHTransactionTypes                 tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE d.BalanceSheetGroupID <> d.ApplyToBalanceSheetGroupID" + Environment.NewLine +
                "AND   v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0", this._Connection);

            // Runs Type 5. Type 6 shares its WHERE clause, so every application written here gets
            // its positive counterpart in the next step.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 6 is the counterpart of Type 5 over the same applications. It writes +d.Amount
            // under IntercompanyGLID at the application's own branch, division and balance sheet
            // group, with the apply-to group as the intercompany group. For an application of 80
            // moving from group 3 to group 4, Type 5 writes -80 in group 4 against 3, and Type 6
            // writes +80 in group 3 against 4. Like every earlier step, it bounds voucher
            // CreateDate by the same half-open window, so all eight steps draw from the same set
            // of vouchers.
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
                "SELECT d.IntercompanyGLID," + Environment.NewLine +
                "       NULL AS DeptID," + Environment.NewLine +
                "       NULL AS ItemID," + Environment.NewLine +
                "       NULL AS ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       d.Amount," + Environment.NewLine +
                "       v.TransactionTypeID," + Environment.NewLine +
                "       v.VoucherNumber AS Reference," + Environment.NewLine +
                "       v.Date," + Environment.NewLine +
                "       v.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       d.ApplyToBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       v.VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       v.Date AS FromDate," + Environment.NewLine +
                "       v.Date AS ToDate," + Environment.NewLine +
                "       v.Period AS FromPeriod," + Environment.NewLine +
                "       v.Period AS ToPeriod," + Environment.NewLine +
                "       v.CreatorID," + Environment.NewLine +
                "       v.CreateDate" + Environment.NewLine +
                "FROM ARAPReceivablePayableApplications  d" + Environment.NewLine +
                "JOIN APVouchers                         v  ON d.ReceivablePayableID = v.ReceivablePayableID" + Environment.NewLine +
                "JOIN SHTransactionTypes                 tt ON v.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                "WHERE d.BalanceSheetGroupID <> d.ApplyToBalanceSheetGroupID" + Environment.NewLine +
                "AND   v.CreateDate >  " + fromSQLDate + Environment.NewLine +
                "AND   v.CreateDate <= " + toSQLDate + Environment.NewLine +
                "AND   d.Amount <> 0", this._Connection);

            // Runs Type 6, the last step. The method then returns nothing to the caller, so the
            // inserted rows can only be seen by reading gldSubDetails.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
        }
        #endregion
    }
}
