/*
 * Copies general-ledger sub-detail rows for sales-order fulfillments into the gldSubDetails table
 * of the database named by AnalyticsReference, using eleven INSERT ... SELECT statements run one
 * after another on the shared _Connection. Every statement inner-joins AI_FulfillIDs, so only
 * fulfillments listed there produce rows. AI_SplitGLEntries decides which fulfillments are split:
 * split ones get unearned-revenue postings and fulfillment-based references, while unsplit ones
 * keep invoice references. Apart from the Type 1 revenue row, the statements come in pairs with
 * identical joins and filters and opposite-signed amounts, so each pair nets to zero.
 */
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
	{
		/// <summary>
		/// Runs the eleven inserts in a fixed sequence, each with _regularTimeoutInSeconds. None of
		/// them reads gldSubDetails, so no statement depends on rows written by an earlier one.
		/// AI_FulfillIDs and AI_SplitGLEntries must already hold this run's fulfillments before the
		/// call; if AI_FulfillIDs is empty, every statement inserts nothing. The source tables are
		/// unqualified, so they resolve against the connection's current database, while the target
		/// is qualified with AnalyticsReference.
		/// </summary>
		private void PopulateGLSubDetails_SO_PostFulfillment()
		{
			// Logs a progress marker before any insert runs, so a failure or timeout in the
			// statements below shows up after this step in the log.
			RecordInformationalText(@"Populate GL SubDetails for SO_PostFulfillment (split)");

			// Type 1 creates one revenue row per billed fulfillment detail. ARInvoices is
			// inner-joined, so a fulfillment without an invoice gets no row here. Reference, date
			// and period come from the invoice. For an unsplit fulfillment the account is fd.GLID.
			// For a split one it is fd.UnearnedRevenueGLID, falling back to fd.GLID when that is
			// null. The amount is the negated BillAmount, so a BillAmount of 100 is stored as
			// -100. Inner joins to ICItems and SHTransactionTypes also drop details whose item or
			// transaction type has no matching row.
			SqlCommand cmd = new SqlCommand(@"-- Type 1 Sales Revenue
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT CASE WHEN s.FulFillID IS NULL THEN fd.GLID ELSE ISNULL(fd.UnearnedRevenueGLID, fd.GLID) END AS GLID,
       fd.DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       -fd.BillAmount AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar, fd.DetailID) AS SubReference,
       i.Date,
       i.Period,
       fd.BranchID,
       'Sales Revenue' AS Description,
       fd.ContractID,
       i.BillToID,
       i.CustomerID,
       fd.DivisionID,
       fd.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(i.LocationID, i.CustomerID) AS ShipToID,
       NULL AS VendorID,
       i.SalesRepID,
       NULL AS TechnicianID,
       i.Date AS FromDate,
       i.Date AS ToDate,
       i.Period AS FromPeriod,
       i.Period AS ToPeriod,
       i.CreatorID,
       i.CreateDate
FROM      SOFulfillDetails   fd
JOIN      AI_FulfillIDs      ii ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills         ff ON fd.FulfillID = ff.FulfillID
JOIN      ARInvoices         i  ON ff.InvoiceID = i.InvoiceID
JOIN      ICItems            ic ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
LEFT JOIN SCEquipments       e  ON fd.EquipmentID=e.EquipmentID
LEFT JOIN AI_SplitGLEntries  s  ON fd.FulFillID=s.FulFillID
WHERE  fd.GLID IS NOT NULL
AND    fd.BillQuantity <> 0", _Connection);
			// AnalyticsReference is spliced into the SQL text, so it has to form a valid database
			// name for the three-part dbo.gldSubDetails reference, or the statement fails when it
			// runs.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 2 applies only to split fulfillments, because AI_SplitGLEntries is inner-joined
			// here. It posts +fd.Amount to the unearned revenue account and uses the fulfillment's
			// number, date, period and transaction type rather than the invoice's. For a split
			// detail, Type 1 puts the negated bill amount on the same unearned account, and this
			// row adds the fulfilled amount back.
			cmd = new SqlCommand(@"-- Type 2 Decrease Unearned Revenue
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fd.UnearnedRevenueGLID,
       fd.DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       fd.Amount AS Amount,
       ff.TransactionTypeID,
       ff.FulfillNumber AS Reference,
       'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) AS SubReference,
       ff.Date,
       ff.Period,
       fd.BranchID,
       'Decrease Unearned Revenue' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fd.DivisionID,
       fd.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails   fd
JOIN      AI_FulfillIDs      ii ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills         ff ON fd.FulfillID = ff.FulfillID
JOIN      ICItems            ic ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes tt ON ff.TransactionTypeID = tt.TransactionTypeID
JOIN      AI_SplitGLEntries  s  ON fd.FulFillID=s.FulFillID
LEFT JOIN SCEquipments       e  ON fd.EquipmentID=e.EquipmentID
WHERE  fd.Amount <> 0.0
AND    fd.UnearnedRevenueGLID IS NOT NULL
AND    fd.Quantity <> 0", _Connection);
			// Type 3 must select the same rows as Type 2 for the pair to offset. Its joins and
			// WHERE clause are identical to Type 2's, so any change to one filter has to be copied
			// to the other.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 3 is the opposite leg of Type 2: the same split detail rows, posted to fd.GLID
			// with -fd.Amount. A detail with Amount 250 gives +250 on UnearnedRevenueGLID from
			// Type 2 and -250 on GLID here, netting to zero.
			cmd = new SqlCommand(@"-- Type 3 Recognize Earned Revenue
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fd.GLID,
       fd.DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       -fd.Amount AS Amount,
       ff.TransactionTypeID,
       ff.FulfillNumber AS Reference,
       'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) AS SubReference,
       ff.Date,
       ff.Period,
       fd.BranchID,
       'Recognize Earned Revenue' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fd.DivisionID,
       fd.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails   fd
JOIN      AI_FulfillIDs      ii ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills         ff ON fd.FulfillID = ff.FulfillID
JOIN      ICItems            ic ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes tt ON ff.TransactionTypeID = tt.TransactionTypeID
JOIN      AI_SplitGLEntries  s  ON fd.FulFillID=s.FulFillID
LEFT JOIN SCEquipments       e  ON fd.EquipmentID=e.EquipmentID
WHERE  fd.Amount <> 0.0
AND    fd.UnearnedRevenueGLID IS NOT NULL
AND    fd.Quantity <> 0", _Connection);
			// Details with Amount 0, Quantity 0 or a null UnearnedRevenueGLID are skipped by both
			// Type 2 and Type 3, so neither leg of the pair is ever written alone.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 4 posts cost to CostGLID and CostDeptID for every fulfilled detail, split or
			// not. The amount is the bin cost when a SOFulfillDetailBins row exists with a
			// non-null Cost, otherwise the detail cost. With fd.Cost 40 and a bin Cost of 15 it
			// stores 15; with no bin row it stores 40. A detail with several bin rows yields one
			// row per bin. Unsplit fulfillments take the invoice's transaction type and number and
			// a null SubReference. Because ARInvoices is left-joined here, those two values are
			// null when there is no invoice. Date and period always come from the fulfillment.
			cmd = new SqlCommand(@"-- Type 4 Cost
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fd.CostGLID,
       fd.CostDeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       ISNULL(fdb.Cost, fd.Cost) AS Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       CASE WHEN s.FulfillID IS NULL THEN NULL ELSE 'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) END AS SubReference,
       ff.Date,
       ff.Period,
       fd.BranchID,
       'Cost' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fd.DivisionID,
       fd.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails    fd
JOIN      AI_FulfillIDs       ii  ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills          ff  ON fd.FulfillID = ff.FulfillID
JOIN      ICItems             ic  ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes  tt  ON ff.TransactionTypeID = tt.TransactionTypeID
LEFT JOIN AI_SplitGLEntries   s   ON fd.FulFillID=s.FulFillID
LEFT JOIN ARInvoices          i   ON ff.InvoiceID = i.InvoiceID
LEFT JOIN SCEquipments        e   ON fd.EquipmentID=e.EquipmentID
LEFT JOIN SOFulfillDetailBins fdb ON fd.FulfillId = fdb.FulfillID AND fd.DetailID = fdb.DetailID
WHERE  ISNULL(fdb.Cost, fd.Cost) <> 0.0
AND    fd.Quantity <> 0", _Connection);
			// The WHERE clause uses the same ISNULL(fdb.Cost, fd.Cost) expression as the amount,
			// so only rows whose stored amount would be non-zero are inserted.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 5 is the offsetting cost leg. It uses the same rows as Type 4, the
			// CostAppliedGLID account and the negated cost. DeptID is left null for stocked items
			// (Stocked = 1). Branch, division and balance sheet group come from the bin row when
			// it supplies them, and fall back to the detail's values one field at a time.
			cmd = new SqlCommand(@"-- Type 5 Cost Applied
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fd.CostAppliedGLID,
       CASE WHEN fd.Stocked = 1 THEN NULL ELSE fd.CostAppliedDeptID END AS DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       -ISNULL(fdb.Cost, fd.Cost) AS Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       CASE WHEN s.FulfillID IS NULL THEN NULL ELSE 'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) END AS SubReference,
       ff.Date,
       ff.Period,
       ISNULL(fdb.BranchID, fd.BranchID) AS BranchID,
       'Cost Applied' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       ISNULL(fdb.DivisionID, fd.DivisionID) AS DivisionID,
       ISNULL(fdb.BalanceSheetGroupID, fd.BalanceSheetGroupID) AS BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails    fd
JOIN      AI_FulfillIDs       ii  ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills          ff  ON fd.FulfillID = ff.FulfillID
JOIN      ICItems             ic  ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes  tt  ON ff.TransactionTypeID = tt.TransactionTypeID
LEFT JOIN AI_SplitGLEntries   s   ON fd.FulFillID=s.FulFillID
LEFT JOIN ARInvoices          i   ON ff.InvoiceID = i.InvoiceID
LEFT JOIN SCEquipments        e   ON fd.EquipmentID=e.EquipmentID
LEFT JOIN SOFulfillDetailBins fdb ON fd.FulfillId = fdb.FulfillID AND fd.DetailID = fdb.DetailID
WHERE  ISNULL(fdb.Cost, fd.Cost) <> 0.0
AND    fd.Quantity <> 0", _Connection);
			// Types 4 and 5 share every join and filter, so each Type 4 row has a Type 5 row with
			// the opposite amount. Changing one statement's filters without the other breaks that
			// balance.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 6 adds an intercompany row only when a bin row exists whose BalanceSheetGroupID
			// is non-null and differs from the detail's. If the detail's group is null, the <>
			// test is unknown in SQL and the row is excluded. The row goes to the bin's
			// IntercompanyGLID with +cost and the bin's group. The detail's group is stored as the
			// intercompany counterpart. Branch, division and department are left null.
			cmd = new SqlCommand(@"-- Type 6 Intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fdb.IntercompanyGLID,
       NULL AS DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       ISNULL(fdb.Cost, fd.Cost) AS Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       CASE WHEN s.FulfillID IS NULL THEN NULL ELSE 'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) END AS SubReference,
       ff.Date,
       ff.Period,
       NULL AS BranchID,
       'Intercompany' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       NULL AS DivisionID,
       fdb.BalanceSheetGroupID,
       fd.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails    fd
JOIN      AI_FulfillIDs       ii  ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills          ff  ON fd.FulfillID = ff.FulfillID
JOIN      ICItems             ic  ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes  tt  ON ff.TransactionTypeID = tt.TransactionTypeID
LEFT JOIN AI_SplitGLEntries   s   ON fd.FulFillID=s.FulFillID
LEFT JOIN ARInvoices          i   ON ff.InvoiceID = i.InvoiceID
LEFT JOIN SCEquipments        e   ON fd.EquipmentID=e.EquipmentID
LEFT JOIN SOFulfillDetailBins fdb ON fd.FulfillId = fdb.FulfillID AND fd.DetailID = fdb.DetailID
WHERE  ISNULL(fdb.Cost, fd.Cost) <> 0.0
AND    fd.BalanceSheetGroupID <> ISNULL(fdb.BalanceSheetGroupID, 0)
AND    fdb.BalanceSheetGroupID IS NOT NULL
AND    fd.Quantity <> 0", _Connection);
			// With detail group 1, bin group 2 and cost 30, this inserts +30 under group 2 with
			// counterpart 1, and Type 7 below inserts -30 under group 1 with counterpart 2.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 7 is the mirror of Type 6. It selects the same rows but uses the detail's
			// IntercompanyGLID and the negated cost, and swaps the two balance sheet group columns
			// so that each side records the other as its intercompany counterpart.
			cmd = new SqlCommand(@"-- Type 7 Intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, SubReference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fd.IntercompanyGLID,
       NULL AS DeptID,
       fd.ItemID AS ItemID,
       ic.ModelID,
       e.ModelID AS ParentModelID,
       fd.EquipmentID,
       -ISNULL(fdb.Cost, fd.Cost) AS Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       CASE WHEN s.FulfillID IS NULL THEN NULL ELSE 'SOF: ' + ff.FulfillNumber + '-' + CONVERT(varchar,fd.DetailID) END AS SubReference,
       ff.Date,
       ff.Period,
       NULL AS BranchID,
       'Intercompany' AS Description,
       fd.ContractID,
       ff.BillToID,
       ff.CustomerID,
       NULL AS DivisionID,
       fd.BalanceSheetGroupID,
       fdb.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfillDetails    fd
JOIN      AI_FulfillIDs       ii  ON fd.FulfillID = ii.FulfillID
JOIN      SOFulfills          ff  ON fd.FulfillID = ff.FulfillID
JOIN      ICItems             ic  ON fd.ItemID=ic.ItemID
JOIN      SHTransactionTypes  tt  ON ff.TransactionTypeID = tt.TransactionTypeID
LEFT JOIN AI_SplitGLEntries   s   ON fd.FulFillID=s.FulFillID
LEFT JOIN ARInvoices          i   ON ff.InvoiceID = i.InvoiceID
LEFT JOIN SCEquipments        e   ON fd.EquipmentID=e.EquipmentID
LEFT JOIN SOFulfillDetailBins fdb ON fd.FulfillId = fdb.FulfillID AND fd.DetailID = fdb.DetailID
WHERE  ISNULL(fdb.Cost, fd.Cost) <> 0.0
AND    fd.BalanceSheetGroupID <> ISNULL(fdb.BalanceSheetGroupID, 0)
AND    fdb.BalanceSheetGroupID IS NOT NULL
AND    fd.Quantity <> 0", _Connection);
			// Types 6 and 7 must keep identical WHERE clauses, or one group's intercompany entry
			// would appear without the other's.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 8 starts the contract accrual rows, which come from SOFulfillsAccrualBases per
			// fulfillment rather than per detail, so item, model and equipment are null.
			// SubReference is not in the column list, so it takes the table's default. A row
			// qualifies when the billing and accrual accounts differ and AccrualGLID is set.
			// ISNULL(..., 0) makes a null BillingGLID count as different from a set AccrualGLID.
			// It posts +fb.Amount to AccrualGLID under AccrualDeptID. There is no filter on
			// Amount, so a zero amount still produces this row and its Type 9 partner.
			cmd = new SqlCommand(@"-- Type 8 Decrease Contract Unearned Revenue
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fb.AccrualGLID,
       fb.AccrualDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       fb.Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       ff.Date,
       ff.Period,
       fb.BranchID,
       'Decrease Contract Unearned Revenue' AS Description,
       fb.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fb.DivisionID,
       fb.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfills             ff
JOIN      AI_FulfillIDs          ii ON ff.FulfillID = ii.FulfillID
JOIN      SOFulfillsAccrualBases fb ON ff.FulfillID = fb.FulfillID
LEFT JOIN ARInvoices             i  ON ff.InvoiceID = i.InvoiceID
LEFT JOIN AI_SplitGLEntries      s  ON ff.FulfillID = s.FulfillID
WHERE  ISNULL(fb.BillingGLID,0) <> ISNULL(fb.AccrualGLID,0)
AND    fb.AccrualGLID IS NOT NULL", _Connection);
			// Type 8 reads no detail tables, so one fulfillment yields one row per matching
			// SOFulfillsAccrualBases row, regardless of how many details it has.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 9 is the offsetting leg of Type 8, with the same joins and filters. It posts
			// -fb.Amount to BillingGLID under BillingDeptID. An Amount of 80 gives +80 on the
			// accrual account and -80 on the billing account.
			cmd = new SqlCommand(@"-- Type 9 Recognize Contract Revenue
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fb.BillingGLID,
       fb.BillingDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -fb.Amount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       ff.Date,
       ff.Period,
       fb.BranchID,
       'Recognize Contract Revenue' AS Description,
       fb.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fb.DivisionID,
       fb.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfills             ff
JOIN      AI_FulfillIDs          ii ON ff.FulfillID = ii.FulfillID
JOIN      SOFulfillsAccrualBases fb ON ff.FulfillID = fb.FulfillID
LEFT JOIN ARInvoices             i  ON ff.InvoiceID = i.InvoiceID
LEFT JOIN AI_SplitGLEntries      s  ON ff.FulfillID = s.FulfillID
WHERE  ISNULL(fb.BillingGLID,0) <> ISNULL(fb.AccrualGLID,0)
AND    fb.AccrualGLID IS NOT NULL", _Connection);
			// References follow the same split rule as the cost rows: the invoice's type and
			// number when the fulfillment is not in AI_SplitGLEntries, otherwise the
			// fulfillment's.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 10 handles the discount part of the accrual basis. It requires differing
			// billing and accrual accounts and a non-zero DiscAmount, but unlike Type 8 it does
			// not test AccrualGLID for null. It posts -fb.DiscAmount to AccrualDiscGLID under
			// AccrualDeptID, so the signs run opposite to the Type 8/9 amount pair.
			cmd = new SqlCommand(@"-- Type 10 Decrease Contract Discount
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fb.AccrualDiscGLID,
       fb.AccrualDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -fb.DiscAmount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       ff.Date,
       ff.Period,
       fb.BranchID,
       'Decrease Contract Discount' AS Description,
       fb.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fb.DivisionID,
       fb.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfills             ff
JOIN      AI_FulfillIDs          ii ON ff.FulfillID = ii.FulfillID
JOIN      SOFulfillsAccrualBases fb ON ff.FulfillID = fb.FulfillID
LEFT JOIN ARInvoices             i  ON ff.InvoiceID = i.InvoiceID
LEFT JOIN AI_SplitGLEntries      s  ON ff.FulfillID = s.FulfillID
WHERE  ISNULL(fb.BillingGLID,0) <> ISNULL(fb.AccrualGLID,0)
AND    fb.DiscAmount <> 0.0", _Connection);
			// A basis row with DiscAmount 0 is skipped here and in Type 11, while its Amount rows
			// from Types 8 and 9 can still be written.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

			// Type 11 is the opposite leg of Type 10: the same rows, posting +fb.DiscAmount to
			// BillingDiscGLID under BillingDeptID. A DiscAmount of 12 gives -12 on the accrual
			// discount account and +12 on the billing discount account.
			cmd = new SqlCommand(@"-- Type 11 Recognize Contract Discount
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT fb.BillingDiscGLID,
       fb.BillingDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       fb.DiscAmount,
       CASE WHEN s.FulfillID IS NULL THEN i.TransactionTypeID ELSE ff.TransactionTypeID END AS TransactionTypeID,
       CASE WHEN s.FulfillID IS NULL THEN i.InvoiceNumber ELSE ff.FulfillNumber END AS Reference,
       ff.Date,
       ff.Period,
       fb.BranchID,
       'Recognize Contract Discount' AS Description,
       fb.ContractID,
       ff.BillToID,
       ff.CustomerID,
       fb.DivisionID,
       fb.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       ISNULL(ff.ShipToID, ff.CustomerID) AS ShipToID,
       NULL AS VendorID,
       ff.SalesRepID,
       NULL AS TechnicianID,
       ff.Date AS FromDate,
       ff.Date AS ToDate,
       ff.Period AS FromPeriod,
       ff.Period AS ToPeriod,
       ff.CreatorID,
       ff.CreateDate
FROM      SOFulfills             ff
JOIN      AI_FulfillIDs          ii ON ff.FulfillID = ii.FulfillID
JOIN      SOFulfillsAccrualBases fb ON ff.FulfillID = fb.FulfillID
LEFT JOIN ARInvoices             i  ON ff.InvoiceID = i.InvoiceID
LEFT JOIN AI_SplitGLEntries      s  ON ff.FulfillID = s.FulfillID
WHERE  ISNULL(fb.BillingGLID,0) <> ISNULL(fb.AccrualGLID,0)
AND    fb.DiscAmount <> 0.0", _Connection);
			// This is the last insert. Once it returns, gldSubDetails holds every entry type
			// produced for this set of fulfillments.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
		}
	}
}
