/*
 * Copies general-ledger sub-detail rows for purchase-order receipts into the gldSubDetails table
 * of the database named by AnalyticsReference. The source tables are unqualified, so they are read
 * from the database that _Connection points at. A single method runs six INSERT ... SELECT
 * statements in a fixed sequence on the same connection. Each statement joins receipts, their
 * detail lines and reference tables, and is limited to the receipts listed in AI_POReceiptIDs,
 * which must be filled before this runs. Each statement writes one kind of ledger line: stocked
 * purchase, non-stocked purchase, adjustment, offsetting amount, and an intercompany pair.
 */
namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
	{
		
		/// <summary>
		/// Runs each statement to completion before building the next one, with the same timeout
		/// for all six. Rows written by earlier statements stay in place when a later one runs.
		/// Every statement fills the same column list in the same order, so a new target column
		/// must be added to the INSERT list and to each of the six SELECT lists. The SQL text is
		/// fixed apart from the AnalyticsReference prefix, and no parameters are bound.
		/// </summary>
		private void PopulateGLSubDetails_PO_PostReceipt()
		{
			
			// One command variable is reused; each new SqlCommand replaces the previous one before
			// it is executed.
			System.Data.SqlClient.SqlCommand cmd = null;
			
			// Logs the step name before any insert runs.
			RecordInformationalText("Populate GL SubDetails for PO_PostReceipt");
			
			// Type 1 inserts stocked purchases: only detail lines with Stocked = 1 and a non-zero
			// PurchaseAmount on their cost row. Because POReceiptDetailCosts is an inner join on
			// ReceiptID and DetailID, a stocked line without a cost row writes nothing, and a line
			// with two cost rows writes two rows. Dept, branch and division are NULL, and the
			// balance sheet group comes from the cost row. The CR/LF after each fragment ends the
			// leading "--" SQL comment; without it, the whole statement would become part of that
			// comment. Description truncates "<TransactionType> Purchase" to 255 characters.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 1 ... stocked purchase" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT d.PurchaseGLID," + '\r' + '\n' +
				"       NULL AS DeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       dc.PurchaseAmount AS Amount," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       NULL AS BranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' Purchase', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       NULL AS DivisionID," + '\r' + '\n' +
				"       dc.PurchaseBalanceSheetGroupID AS BalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM   POReceipts           r" + '\r' + '\n' +
				"JOIN   AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN   POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"JOIN   POReceiptDetailCosts dc ON d.ReceiptID=dc.ReceiptID" + '\r' + '\n' +
				"                              AND d.DetailID=dc.DetailID" + '\r' + '\n' +
				"JOIN   ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN   SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE  d.Stocked=1" + '\r' + '\n' +
				"AND    dc.PurchaseAmount <> 0", _Connection);
			
			// Sends the Type 1 insert with the regular timeout; the result of this call is not
			// read here.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
			
			
			// Type 2 inserts non-stocked purchases (Stocked = 0). These are taken from the detail
			// row alone, with no cost join, using the detail's PurchaseAmount, PurchaseDeptID,
			// PurchaseBranchID, PurchaseDivisionID and PurchaseBalanceSheetGroupID. Types 1 and 2
			// split the detail lines on Stocked, so a line with a NULL Stocked value matches
			// neither. As in every statement here, a detail line whose ItemID has no ICItems
			// match, or whose receipt has no SHTransactionTypes match, is dropped by the inner
			// joins.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 2 ... not stocked purchase" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT d.PurchaseGLID," + '\r' + '\n' +
				"       d.PurchaseDeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       d.PurchaseAmount AS Amount," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       d.PurchaseBranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' Purchase', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       d.PurchaseDivisionID," + '\r' + '\n' +
				"       d.PurchaseBalanceSheetGroupID AS BalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM   POReceipts           r" + '\r' + '\n' +
				"JOIN   AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN   POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"JOIN   ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN   SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE  d.Stocked=0" + '\r' + '\n' +
				"AND    d.PurchaseAmount <> 0", _Connection);
			
			// Sends the Type 2 insert, after the Type 1 rows have already been written.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
			
			
			// Type 3 inserts adjustments from cost rows whose AdjAmount is non-zero, whatever the
			// line's Stocked value, so a stocked line can produce both a Type 1 and a Type 3 row.
			// The account and dept come from the detail (AdjGLID, AdjDeptID), while amount,
			// branch, division and balance sheet group come from the cost row. The description
			// suffix is " Adjustment". Only the cost row's amount is checked for zero here; the
			// purchase amounts do not gate this statement.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 3 ... adjustments" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT d.AdjGLID," + '\r' + '\n' +
				"       d.AdjDeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       dc.AdjAmount," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       dc.AdjBranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' Adjustment', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       dc.AdjDivisionID," + '\r' + '\n' +
				"       dc.AdjBalanceSheetGroupID AS BalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM   POReceipts           r" + '\r' + '\n' +
				"JOIN   AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN   POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"JOIN   POReceiptDetailCosts dc ON d.ReceiptID=dc.ReceiptID" + '\r' + '\n' +
				"                              AND d.DetailID=dc.DetailID" + '\r' + '\n' +
				"JOIN   ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN   SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE  dc.AdjAmount <> 0.0", _Connection);
			
			// Sends the Type 3 insert.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
			
			
			
			// Type 4 writes the offsetting line to the detail's GLID with the amount negated.
			// Because POReceiptDetailCosts is a LEFT JOIN, a line without a cost row still
			// appears. In that case ISNULL falls back to the detail's own Amount and
			// BalanceSheetGroupID. Example: cost Amount NULL and detail Amount 100 gives ISNULL =
			// 100, the row passes the <> 0.0 filter, and it is stored as -100. If the cost row has
			// Amount 40, the stored amount is -40 and the detail's 100 is ignored. Stocked is not
			// tested, so both stocked and non-stocked lines appear.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 4 ... amount" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT d.GLID," + '\r' + '\n' +
				"       NULL AS DeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       -ISNULL(dc.Amount, d.Amount)," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       NULL AS BranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' Amount', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       NULL AS DivisionID," + '\r' + '\n' +
				"       ISNULL(dc.BalanceSheetGroupID, d.BalanceSheetGroupID)," + '\r' + '\n' +
				"       NULL AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM      POReceipts           r" + '\r' + '\n' +
				"JOIN      AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN      POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"LEFT JOIN POReceiptDetailCosts dc ON d.ReceiptID=dc.ReceiptID" + '\r' + '\n' +
				"                                 AND d.DetailID=dc.DetailID" + '\r' + '\n' +
				"JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE  ISNULL(dc.Amount, d.Amount) <> 0.0", _Connection);
			
			// Sends the Type 4 insert.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
			
			
			// Types 5 and 6 write an intercompany pair, only for lines whose effective
			// PurchaseBalanceSheetGroupID differs from their effective BalanceSheetGroupID. Each
			// effective value is the cost row's value, falling back to the detail's value through
			// ISNULL. If either side is NULL after that fallback, the <> comparison is not true,
			// so no pair is written. Type 5 posts the negated amount to PurchaseInterCompanyGLID,
			// with the purchase group as BalanceSheetGroupID and the other group as
			// InterCompanyBalanceSheetGroupID. Example: purchase group A, group B, amount 100
			// gives -100 under A with counterpart B.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 5 ... Intercompany" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT dc.PurchaseInterCompanyGLID," + '\r' + '\n' +
				"       NULL AS DeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       -ISNULL(dc.Amount, d.Amount)," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       NULL AS BranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       NULL AS DivisionID," + '\r' + '\n' +
				"       ISNULL(dc.PurchaseBalanceSheetGroupID, d.PurchaseBalanceSheetGroupID) AS BalanceSheetGroupID," + '\r' + '\n' +
				"       ISNULL(dc.BalanceSheetGroupID, d.BalanceSheetGroupID) AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM      POReceipts           r" + '\r' + '\n' +
				"JOIN      AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN      POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"LEFT JOIN POReceiptDetailCosts dc ON d.ReceiptID=dc.ReceiptID" + '\r' + '\n' +
				"                                 AND d.DetailID=dc.DetailID" + '\r' + '\n' +
				"JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE ISNULL(dc.PurchaseBalanceSheetGroupID, d.PurchaseBalanceSheetGroupID) <> ISNULL(dc.BalanceSheetGroupID, d.BalanceSheetGroupID)" + '\r' + '\n' +
				"AND   ISNULL(dc.Amount, d.Amount) <> 0.0", _Connection);
			
			// Sends the Type 5 insert; the matching Type 6 insert follows, and the two filters are
			// identical.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
			
			
			// Type 6 is the mirror of Type 5. It uses the same filter, so it selects the same
			// lines, but posts the positive amount to InterCompanyGLID and swaps the two group
			// columns. Continuing the example, it writes +100 under B with counterpart A, so the
			// pair nets to zero across groups A and B. Any change to the Type 5 filter or amount
			// expression must be matched here to keep the pair balanced.
			cmd = new System.Data.SqlClient.SqlCommand(
				"-- Type 6 ... Intercompany" + '\r' + '\n' +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + '\r' + '\n' +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + '\r' + '\n' +
				"                                     Reference, Date, Period, BranchID," + '\r' + '\n' +
				"                                     Description, ContractID, BillToID," + '\r' + '\n' +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID," + '\r' + '\n' +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod," + '\r' + '\n' +
				"                                     [CreatorID], [CreateDate])" + '\r' + '\n' +
				"SELECT dc.InterCompanyGLID," + '\r' + '\n' +
				"       NULL AS DeptID," + '\r' + '\n' +
				"       d.ItemID," + '\r' + '\n' +
				"       ic.ModelID," + '\r' + '\n' +
				"       NULL AS ParentModelID," + '\r' + '\n' +
				"       NULL AS EquipmentID," + '\r' + '\n' +
				"       ISNULL(dc.Amount, d.Amount)," + '\r' + '\n' +
				"       r.TransactionTypeID," + '\r' + '\n' +
				"       r.ReceiptNumber AS Reference," + '\r' + '\n' +
				"       r.Date," + '\r' + '\n' +
				"       r.Period," + '\r' + '\n' +
				"       NULL AS BranchID," + '\r' + '\n' +
				"       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description," + '\r' + '\n' +
				"       NULL AS ContractID," + '\r' + '\n' +
				"       NULL AS BillToID," + '\r' + '\n' +
				"       NULL AS CustomerID," + '\r' + '\n' +
				"       NULL AS DivisionID," + '\r' + '\n' +
				"       ISNULL(dc.BalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID," + '\r' + '\n' +
				"       ISNULL(dc.PurchaseBalanceSheetGroupID, d.PurchaseBalanceSheetGroupID) AS InterCompanyBalanceSheetGroupID," + '\r' + '\n' +
				"       NULL AS ShipToID," + '\r' + '\n' +
				"       NULL AS VendorID," + '\r' + '\n' +
				"       NULL AS SalesRepID," + '\r' + '\n' +
				"       NULL AS TechnicianID," + '\r' + '\n' +
				"       r.Date AS FromDate," + '\r' + '\n' +
				"       r.Date AS ToDate," + '\r' + '\n' +
				"       r.Period AS FromPeriod," + '\r' + '\n' +
				"       r.Period AS ToPeriod," + '\r' + '\n' +
				"       r.CreatorID," + '\r' + '\n' +
				"       r.CreateDate" + '\r' + '\n' +
				"FROM      POReceipts           r" + '\r' + '\n' +
				"JOIN      AI_POReceiptIDs      i  ON r.ReceiptID = i.ReceiptID" + '\r' + '\n' +
				"JOIN      POReceiptDetails     d  ON r.ReceiptID=d.ReceiptID" + '\r' + '\n' +
				"LEFT JOIN POReceiptDetailCosts dc ON d.ReceiptID=dc.ReceiptID" + '\r' + '\n' +
				"                                 AND d.DetailID=dc.DetailID" + '\r' + '\n' +
				"JOIN      ICItems              ic ON d.ItemID=ic.ItemID" + '\r' + '\n' +
				"JOIN      SHTransactionTypes   tt ON r.TransactionTypeID = tt.TransactionTypeID" + '\r' + '\n' +
				"WHERE ISNULL(dc.PurchaseBalanceSheetGroupID, d.PurchaseBalanceSheetGroupID) <> ISNULL(dc.BalanceSheetGroupID, d.BalanceSheetGroupID)" + '\r' + '\n' +
				"AND   ISNULL(dc.Amount, d.Amount) <> 0.0", _Connection);
			
			// Sends the Type 6 insert, the last step; the method returns without reading any
			// result or row count.
			ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
		}
	}
}
