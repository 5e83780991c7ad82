/*
 * Writes general-ledger sub-detail rows for payroll payments into the gldSubDetails table of the
 * database named by AnalyticsReference. It runs four INSERT ... SELECT statements one after
 * another on _Connection. Each statement reads PRPaymentDetails and PRPayments, keeps only
 * payments whose IDs appear in AI_PRPaymentIDs, and builds its description from
 * SHTransactionTypes. The first two statements post the net payment to the payment's account and
 * the detail lines to their own accounts. The last two add intercompany lines when a payment's
 * cash-book balance sheet group differs from a detail's group, and the payment's date and period
 * fill both the From and To columns.
 */
using System.Data.SqlClient;


namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Take one payment with amount A, detail group D and cash-book group C, where C differs
        /// from D. The four statements post -A to C, +A to D, +A to C and -A to D, so each balance
        /// sheet group nets to zero. When the payment has no cash-book group, or that group equals
        /// D, only Types 1 and 2 produce rows, and they cancel within D.
        /// </summary>
        private void PopulateGLSubDetails_PR_PostPayments()
        {
            // Recorded once, before any of the four statements below runs.
            RecordInformationalText("Populate GL SubDetails for PR_PostPayments");
            //Type 1 Net paycheck
            SqlCommand command = new SqlCommand(@"-- Type 1 Net paycheck
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT p.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       p.TransactionTypeID,
       p.PaymentNumber AS Reference,
       p.Date,
       p.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' net paycheck', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       p.Date AS FromDate,
       p.Date AS ToDate,
       p.Period AS FromPeriod,
       p.Period AS ToPeriod,
       p.CreatorID,
       p.CreateDate
FROM ( SELECT p.PaymentID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID, SUM(d.Amount) AS Amount
       FROM   PRPaymentDetails d
       JOIN   PRPayments P ON d.PaymentID=p.PaymentID
       GROUP BY p.PaymentID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID)
       HAVING SUM(d.Amount) <> 0.0
      )                  d
JOIN  PRPayments         P ON d.PaymentID=p.PaymentID
JOIN  AI_PRPaymentIDs    i  ON d.PaymentID = i.PaymentID
JOIN  SHTransactionTypes tt ON p.TransactionTypeID = tt.TransactionTypeID", _Connection);
            // Type 1 sums detail amounts per payment and per resolved cash-book group, which is
            // the payment's CashBookBalanceSheetGroupID or, when that is NULL, the detail's own
            // group. HAVING drops groups that sum to exactly zero. The sum is negated and posted
            // to the payment's GLID, with department, branch and division left NULL. For example,
            // details of 100 and 50 in one group give a single row of -150. The inner joins drop
            // payments that are missing from AI_PRPaymentIDs or have no matching transaction type.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            //Type 2 Paycheck detail
            command = new SqlCommand(@"-- Type 2 Paycheck detail
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.GLID,
       d.DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       p.TransactionTypeID,
       p.PaymentNumber AS Reference,
       p.Date,
       p.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' paycheck detail', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       p.Date AS FromDate,
       p.Date AS ToDate,
       p.Period AS FromPeriod,
       p.Period AS ToPeriod,
       p.CreatorID,
       p.CreateDate
FROM ( SELECT PaymentID, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID, SUM(Amount) AS Amount
       FROM   PRPaymentDetails d
       GROUP BY PaymentID, GLID, DeptID, BranchID, DivisionID, BalanceSheetGroupID
       HAVING SUM(Amount) <> 0.0
      )                  d
JOIN  PRPayments         p ON d.PaymentID=p.PaymentID
JOIN  AI_PRPaymentIDs    i  ON d.PaymentID = i.PaymentID
JOIN  SHTransactionTypes tt ON p.TransactionTypeID = tt.TransactionTypeID", _Connection);
            // Type 2 sums details per payment, GLID, DeptID, BranchID, DivisionID and
            // BalanceSheetGroupID, and posts each sum with its original sign. Each combination of
            // these dimensions therefore gets one row that keeps them. This grouping uses the
            // detail's own balance sheet group rather than the cash-book group, so the rows can
            // land in a different group from the Type 1 credit. That difference is what Types 3
            // and 4 balance out.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            //Type 3 intercompany
            command = new SqlCommand(@"-- Type 3 intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.CashbookIntercompanyGLID AS GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       p.TransactionTypeID,
       p.PaymentNumber AS Reference,
       p.Date,
       p.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' intercompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.CashBookBalanceSheetGroupID AS BalanceSheetGroupID,
       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       p.Date AS FromDate,
       p.Date AS ToDate,
       p.Period AS FromPeriod,
       p.Period AS ToPeriod,
       p.CreatorID,
       p.CreateDate
FROM ( SELECT p.PaymentID, d.BalanceSheetGroupID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID) AS CashBookBalanceSheetGroupID, d.CashbookIntercompanyGLID, SUM(d.Amount) AS Amount
       FROM   PRPaymentDetails d
       JOIN   PRPayments P ON d.PaymentID=p.PaymentID
       WHERE  ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID) <> d.BalanceSheetGroupID
       GROUP BY p.PaymentID, d.BalanceSheetGroupID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID), d.CashbookIntercompanyGLID
       HAVING SUM(d.Amount) <> 0.0
      )                  d
JOIN  PRPayments         p  ON d.PaymentID=p.PaymentID
JOIN  AI_PRPaymentIDs    i  ON d.PaymentID = i.PaymentID
JOIN  SHTransactionTypes tt ON p.TransactionTypeID = tt.TransactionTypeID", _Connection);
            // Type 3 considers only details whose group differs from the resolved cash-book group.
            // A NULL detail group makes the <> comparison unknown, so such details are skipped
            // both here and in Type 4. The summed amount is posted as a positive value to
            // CashbookIntercompanyGLID in the cash-book group, with the detail's group recorded as
            // InterCompanyBalanceSheetGroupID. This offsets the Type 1 credit that landed in the
            // cash-book group.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            //Type 4 intercompany
            command = new SqlCommand(@"-- Type 4 intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.IntercompanyGLID AS GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       p.TransactionTypeID,
       p.PaymentNumber AS Reference,
       p.Date,
       p.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' intercompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.BalanceSheetGroupID AS BalanceSheetGroupID,
       d.CashBookBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       p.Date AS FromDate,
       p.Date AS ToDate,
       p.Period AS FromPeriod,
       p.Period AS ToPeriod,
       p.CreatorID,
       p.CreateDate
FROM ( SELECT p.PaymentID, d.BalanceSheetGroupID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID) AS CashBookBalanceSheetGroupID, d.IntercompanyGLID, SUM(d.Amount) AS Amount
       FROM   PRPaymentDetails d
       JOIN   PRPayments P ON d.PaymentID=p.PaymentID
       WHERE  ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID) <> d.BalanceSheetGroupID
       GROUP BY p.PaymentID, d.BalanceSheetGroupID, ISNULL(p.CashBookBalanceSheetGroupID, d.BalanceSheetGroupID), d.IntercompanyGLID
       HAVING SUM(d.Amount) <> 0.0
      )                  d
JOIN  PRPayments         p  ON d.PaymentID=p.PaymentID
JOIN  AI_PRPaymentIDs    i  ON d.PaymentID = i.PaymentID
JOIN  SHTransactionTypes tt ON p.TransactionTypeID = tt.TransactionTypeID", _Connection);
            // Type 4 uses the same filter and grouping as Type 3 but with the sides swapped. It
            // posts the negated sum to IntercompanyGLID in the detail's own group and names the
            // cash-book group as the intercompany group, which offsets the Type 2 debit in that
            // group. For example, a payment of 200 with C differing from D yields +200 in C from
            // Type 3 and -200 in D from Type 4.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

        }
    }
}
