/*
 * Builds general-ledger sub-detail rows for AP payments by running eight INSERT ... SELECT
 * statements, one after another, into the gldSubDetails table of the database named by
 * AnalyticsReference. The rows are read from the connection's own database. Every statement joins
 * APPayments to AI_APPaymentIDs, so only payments listed there produce rows. Every statement also
 * joins SHTransactionTypes to get the description prefix. The statements draw on three sources:
 * payment distribution lines (cash and two intercompany legs), the payment header (unapplied), and
 * payment applications (applied/unapplied, term discount and two more intercompany legs). All
 * eight share one column list and stamp the payment's Date and Period into both the From and To
 * columns.
 */
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
	{
		#region --- Private Properties ---

		#region - Populate GL SubDetails for AP_PostPayment Properties -
		/// <summary>
		/// Only inserts: nothing here deletes or updates gldSubDetails, and no transaction is
		/// opened or passed to the commands. Each statement is therefore committed on its own as
		/// ExecuteNonQuery runs it. If a later statement fails, rows from the earlier ones are not
		/// undone by this method. The target is written as a three-part name,
		/// AnalyticsReference.dbo.gldSubDetails, so the value of AnalyticsReference is spliced into
		/// the SQL text as a database name. The unqualified source tables resolve in whatever
		/// database _Connection is using.
		/// </summary>
		private void PopulateGLSubDetails_AP_PostPayment()
		{
			// Called before the first command is built, so the step label is recorded ahead of any
			// insert.
			RecordInformationalText("Populate GL SubDetails for AP_PostPayment");
			// This method is specifically for AP_PostPayment

			// Type 1 ..... cash

			SqlCommand sql;

			// Cash leg: one row per distribution line joined to its payment through
			// ReceivablePayableID, posted to the payment's GLID with the sign flipped. For
			// example, a distribution of 250.00 yields -250.00. The balance sheet group comes from
			// the payment's cashbook group when it is set and from the distribution's group
			// otherwise. Payments whose Type is 'AD' are skipped. There is no zero-amount filter
			// here, unlike the other statements, so a zero distribution still produces a row with
			// Amount 0. Descriptions are cut to 255 characters by LEFT.
			sql = new SqlCommand(
				"-- Type 1 ... cash\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT p.GLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       -d.Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       NULL AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' Cash', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       NULL AS DivisionID,\r\n" +
				"       ISNULL(p.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,\r\n" +
				"       NULL AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM   ARAPReceivablePayableDistributions d\r\n" +
				"JOIN   APPayments                         p  ON d.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN   AI_APPaymentIDs                    ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN   SHTransactionTypes                 tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE  p.Type <> 'AD'"
				, _Connection);
			// Runs the cash statement to completion before the next command is built into the same
			// sql variable. Every statement in this method uses _regularTimeoutInSeconds.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 2 ..... unapplied
			sql = new SqlCommand(
				"-- Type 2 ... unapplied\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT p.UnappliedGLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       p.Unapplied AS Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       p.BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' Unapplied', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       p.DivisionID,\r\n" +
				"       p.BalanceSheetGroupID,\r\n" +
				"       NULL AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM APPayments                        p\r\n" +
				"JOIN AI_APPaymentIDs                   ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE p.Unapplied <> 0.0\r\n" +
				"AND   p.Type <> 'AD'\r\n" +
				"AND   p.SubType = ''"
				, _Connection);
			// Unapplied leg: one row per payment header rather than per distribution. It is posted
			// to UnappliedGLID with p.Unapplied kept at its stored sign. Unlike the cash row, it
			// carries the payment's own BranchID, DivisionID and BalanceSheetGroupID. Rows are
			// written only when Unapplied is non-zero, Type is not 'AD' and SubType matches the
			// literal in the WHERE clause. For example, a payment with Unapplied 40.00 gives one
			// row of 40.00, and one with Unapplied 0 gives none.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 3 ..... applied/unapplied
			sql = new SqlCommand(
				"-- Type 3 ... applied/unapplied\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT a.GLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       (a.Amount + a.TermDiscount) AS Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       a.ApplyToBranchID AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + CASE WHEN a.GLTypeID = 1 THEN ' Applied' ELSE ' Unapplied' END, 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       a.ApplyToDivisionID AS DivisionID,\r\n" +
				"       a.ApplyToBalanceSheetGroupID AS BalanceSheetGroupID,\r\n" +
				"       NULL AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM ARAPReceivablePayableApplications a\r\n" +
				"JOIN APPayments                        p ON a.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN AI_APPaymentIDs                   ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE (a.Amount + a.TermDiscount) <> 0.0"
				, _Connection);
			// Applied/unapplied leg from payment applications: the amount is the applied amount
			// grossed up by the term discount. For example, Amount 95.00 with TermDiscount 5.00
			// gives 100.00. The description suffix is ' Applied' when GLTypeID is 1 and '
			// Unapplied' for any other value. Branch, division and balance sheet group come from
			// the apply-to side of the application. The WHERE clause drops rows whose sum is zero,
			// such as Amount 5 with TermDiscount -5. This statement and the three other
			// application statements have no Type 'AD' filter.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 4 ..... term discount
			sql = new SqlCommand(
				"-- Type 4 ... term discount\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT a.TermDiscountGLID,\r\n" +
				"       a.TermDiscountDeptID AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       -a.TermDiscount AS Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       a.ApplyToBranchID AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' Term Discount', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       a.ApplyToDivisionID AS DivisionID,\r\n" +
				"       a.ApplyToBalanceSheetGroupID AS BalanceSheetGroupID,\r\n" +
				"       NULL AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM   ARAPReceivablePayableApplications a\r\n" +
				"JOIN   APPayments                        p ON a.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN   AI_APPaymentIDs                   ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN   SHTransactionTypes                tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE  a.TermDiscount <> 0.0"
				, _Connection);
			// Term discount leg: the discount is posted negated to TermDiscountGLID, together with
			// TermDiscountDeptID, so the applied row above nets back to the cash actually applied.
			// Continuing the example, the applied row of +100.00 plus this row of -5.00 comes to
			// 95.00, which equals a.Amount. Only applications with a non-zero TermDiscount produce
			// a row. The branch, division and balance sheet group match those of the applied row.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 5 ..... intercompany
			sql = new SqlCommand(
				"-- Type 5 ... intercompany\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT d.CashbookIntercompanyGLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       d.Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       NULL AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       NULL AS DivisionID,\r\n" +
				"       ISNULL(p.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,\r\n" +
				"       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM ARAPReceivablePayableDistributions d\r\n" +
				"JOIN APPayments                         p  ON d.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN AI_APPaymentIDs                    ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                 tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE d.BalanceSheetGroupID <> ISNULL(p.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID)\r\n" +
				"AND   d.Amount <> 0.0\r\n" +
				"AND   p.Type <> 'AD'"
				, _Connection);
			// First intercompany leg for distributions: it fires only when the distribution's
			// balance sheet group differs from the group the cash row used. When
			// CashbookBalanceSheetGroupID is NULL, ISNULL yields the distribution's own group, the
			// comparison is false, and no row is written. A NULL distribution group also makes the
			// comparison unknown, which excludes the row. The row posts +d.Amount to
			// CashbookIntercompanyGLID in the cashbook group, with the distribution's group as the
			// intercompany partner. This offsets the cash row's -d.Amount inside the cashbook
			// group. For example, cash -250.00 in group X is matched by +250.00 in X with partner
			// Y.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 6 ..... intercompany
			sql = new SqlCommand(
				"-- Type 6 ... intercompany\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT d.IntercompanyGLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       -d.Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       NULL AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       NULL AS DivisionID,\r\n" +
				"       d.BalanceSheetGroupID AS BalanceSheetGroupID,\r\n" +
				"       ISNULL(p.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM ARAPReceivablePayableDistributions d\r\n" +
				"JOIN APPayments                         p  ON d.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN AI_APPaymentIDs                    ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                 tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE  d.BalanceSheetGroupID <> ISNULL(p.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID)\r\n" +
				"AND    d.Amount <> 0\r\n" +
				"AND    p.Type <> 'AD'"
				, _Connection);
			// Mirror of the previous leg, using the same filter, so the two always come as a pair.
			// It posts -d.Amount to the distribution's IntercompanyGLID in the distribution's own
			// group, with the cashbook group as the partner. In the running example this is
			// -250.00 in group Y with partner X, so the pair sums to zero for each distribution.
			// Both intercompany legs leave BranchID and DivisionID NULL, as the cash row does.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 7 ..... intercompany
			sql = new SqlCommand(
				"-- Type 7 ... intercompany\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT a.ApplyToIntercompanyGLID,\r\n" +
				"       a.TermDiscountDeptID AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       -a.Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       a.ApplyToBranchID AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' Term Discount', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       a.ApplyToDivisionID AS DivisionID,\r\n" +
				"       a.ApplyToBalanceSheetGroupID AS BalanceSheetGroupID,\r\n" +
				"       a.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM ARAPReceivablePayableApplications a\r\n" +
				"JOIN APPayments                        p ON a.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN AI_APPaymentIDs                   ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE a.BalanceSheetGroupID <> a.ApplyToBalanceSheetGroupID\r\n" +
				"AND   a.Amount <> 0.0"
				, _Connection);
			// First intercompany leg for applications: written only when the application's own
			// balance sheet group differs from its apply-to group, and only for a non-zero Amount.
			// It posts -a.Amount to ApplyToIntercompanyGLID in the apply-to group, with the
			// application's own group as the partner. It carries the apply-to branch and division
			// and TermDiscountDeptID as DeptID. Its description suffix is the same as the
			// term-discount rows and the next statement's rows, so Description alone does not tell
			// these rows apart. A NULL group on either side makes the inequality unknown, and no
			// row is written.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);

			// Type 8 ..... intercompany
			sql = new SqlCommand(
				"-- Type 8 ... intercompany\r\n" +
				"INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,\r\n" +
				"                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,\r\n" +
				"                                     Reference, Date, Period, BranchID,\r\n" +
				"                                     Description, ContractID, BillToID,\r\n" +
				"                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,\r\n" +
				"                                     ShipToID, VendorID, SalesRepID, TechnicianID,\r\n" +
				"                                     FromDate, ToDate, FromPeriod, ToPeriod,\r\n" +
				"                                     [CreatorID], [CreateDate])\r\n" +

				"SELECT a.IntercompanyGLID,\r\n" +
				"       NULL AS DeptID,\r\n" +
				"       NULL AS ItemID,\r\n" +
				"       NULL AS ModelID,\r\n" +
				"       NULL AS ParentModelID,\r\n" +
				"       NULL AS EquipmentID,\r\n" +
				"       a.Amount,\r\n" +
				"       p.TransactionTypeID,\r\n" +
				"       p.PaymentNumber AS Reference,\r\n" +
				"       p.Date,\r\n" +
				"       p.Period,\r\n" +
				"       a.BranchID AS BranchID,\r\n" +
				"       LEFT(tt.TransactionType + ' Term Discount', 255) AS Description,\r\n" +
				"       NULL AS ContractID,\r\n" +
				"       NULL AS BillToID,\r\n" +
				"       NULL AS CustomerID,\r\n" +
				"       a.DivisionID AS DivisionID,\r\n" +
				"       a.BalanceSheetGroupID AS BalanceSheetGroupID,\r\n" +
				"       a.ApplyToBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,\r\n" +
				"       NULL AS ShipToID,\r\n" +
				"       NULL AS VendorID,\r\n" +
				"       NULL AS SalesRepID,\r\n" +
				"       NULL AS TechnicianID,\r\n" +
				"       p.Date AS FromDate,\r\n" +
				"       p.Date AS ToDate,\r\n" +
				"       p.Period AS FromPeriod,\r\n" +
				"       p.Period AS ToPeriod,\r\n" +
				"       p.CreatorID,\r\n" +
				"       p.CreateDate\r\n" +

				"FROM ARAPReceivablePayableApplications a\r\n" +
				"JOIN APPayments                        p ON a.ReceivablePayableID = p.ReceivablePayableID\r\n" +
				"JOIN AI_APPaymentIDs                   ii ON p.PaymentID = ii.PaymentID\r\n" +
				"JOIN SHTransactionTypes                tt ON p.TransactionTypeID = tt.TransactionTypeID\r\n" +

				"WHERE a.BalanceSheetGroupID <> a.ApplyToBalanceSheetGroupID\r\n" +
				"AND   a.Amount <> 0.0"
				, _Connection);
			// Mirror of the previous application leg, using the same filter, and the last
			// statement in the method. It posts +a.Amount to the application's IntercompanyGLID in
			// the application's own balance sheet group, taking branch and division from the
			// application's own side and the apply-to group as the partner. For example, an
			// application of 100.00 from group X applied into group Y yields -100.00 in Y from the
			// previous statement and +100.00 in X here, so the pair nets to zero across the two
			// groups.
			ExecuteNonQuery(sql, _regularTimeoutInSeconds);
		}
		#endregion

		#endregion 
	}
}
