/*
 * Writes general-ledger sub-detail rows for accounts-receivable receipts into the gldSubDetails
 * table of the database named by AnalyticsReference. It runs ten INSERT ... SELECT statements in
 * turn on the shared _Connection. Each statement joins ARReceipts to AI_ARReceiptIDs, so only
 * receipts whose ReceiptID is listed there produce rows, and to SHTransactionTypes for the
 * description prefix. Rows come from three sources: receipt distributions (Types 1 and 5 to 8),
 * the receipt header (Type 2) and receipt applications (Types 3, 4, 9 and 10). No statement reads
 * rows written by an earlier one, so the order changes only the insertion order, and this method
 * opens no transaction of its own.
 */
using System.Data.SqlClient;



namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// GL SubDetails for AR_PostReceipt
        /// </summary>
        void PopulateGLSubDetails_AR_PostReceipt()
        {
            // The variable is replaced by a new SqlCommand bound to _Connection before each of the
            // ten executions, so each statement is built and run before the next one is created.
            // Every row takes Reference from ReceiptNumber and takes Date, Period, the From/To
            // dates and periods, CreatorID and CreateDate from the receipt header.
            SqlCommand cmd = null;

            // The step is logged before any statement runs. If an insert fails, this text is the
            // last entry written by this method.
            RecordInformationalText("Populate GL SubDetails for AR_PostReceipt");

            // Type 1 ... cash
            cmd = new SqlCommand(@"-- Type 1 ... cash
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT r.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Cash', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableDistributions d
JOIN ARReceipts                         r  ON d.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE r.Type <> 'AD'", _Connection);

            // Type 1 writes one cash row per distribution line of a receipt whose Type is not
            // 'AD'. The row goes to the receipt's GLID with the distribution amount negated, so a
            // 100.00 distribution becomes -100.00. The balance sheet group is the receipt's
            // CashbookBalanceSheetGroupID, or the distribution's group when that is NULL. Unlike
            // the later types, there is no nonzero-amount filter, so a zero distribution still
            // writes a zero row. Branch and division stay NULL. LEFT(..., 255) caps the
            // description at 255 characters.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 2 ... unapplied
            cmd = new SqlCommand(@"-- Type 2 ... unapplied
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT r.UnappliedGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       r.Unapplied AS Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       r.BranchID,
       LEFT(tt.TransactionType + ' Unapplied', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       r.DivisionID,
       r.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARReceipts                         r
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE r.Unapplied <> 0.0
AND   r.Type <> 'AD'
AND   r.SubType = ''", _Connection);

            // Only receipts with a nonzero Unapplied amount, a Type other than 'AD' and an empty
            // SubType get this line. A NULL SubType fails the = '' test, so such receipts are
            // skipped. The amount is not negated, so it takes the sign opposite the Type 1 cash
            // line. Branch, division and group come from the receipt header, not from a
            // distribution.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 3 ... applied/unapplied
            cmd = new SqlCommand(@"-- Type 3 ... applied/unapplied
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT a.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       (a.Amount + a.TermDiscount) AS Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       a.ApplyToBranchID,
       LEFT(tt.TransactionType + CASE WHEN a.GLTypeID = 1 THEN ' Applied' ELSE ' Unapplied' END, 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       a.ApplyToDivisionID,
       a.ApplyToBalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableApplications  a
JOIN ARReceipts                         r  ON a.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE (a.Amount + a.TermDiscount) <> 0.0", _Connection);

            // Type 3 writes one row per application whose Amount plus TermDiscount is nonzero, and
            // posts it to the application's GLID. For example, Amount 95 and TermDiscount 5 give
            // 100. The description suffix is ' Applied' only when GLTypeID is 1. Any other value,
            // including NULL, falls to the ELSE branch and reads ' Unapplied'. Branch, division
            // and group come from the apply-to side. This query has no Type <> 'AD' filter, so
            // applications of 'AD' receipts are included.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 4 ... term discount
            cmd = new SqlCommand(@"-- Type 4 ... term discount
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT a.TermDiscountGLID,
       a.TermDiscountDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -a.TermDiscount AS Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       a.ApplyToBranchID,
       LEFT(tt.TransactionType + ' Term Discount', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       a.ApplyToDivisionID,
       a.ApplyToBalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableApplications  a
JOIN ARReceipts                         r  ON a.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE  a.TermDiscount <> 0.0", _Connection);

            // Type 4 negates the term discount on TermDiscountGLID and TermDiscountDeptID, for
            // applications with a nonzero discount only. Continuing the Type 3 example,
            // TermDiscount 5 writes -5 here. Together with the 100 from Type 3, that leaves a net
            // of 95 attributed to the application's amount across the two accounts. It uses the
            // same apply-to branch, division and group as Type 3, so both halves land in the same
            // group.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 5 ... cash (fee)
            cmd = new SqlCommand(@"-- Type 5 ... cash (fee)
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT r.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Fee,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Cash (Fee)', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableDistributions d
JOIN ARReceipts                         r  ON d.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE d.Fee <> 0.0", _Connection);

            // Type 5 adds the fee back on the receipt's cash account, r.GLID, with a positive sign
            // and the same cashbook-or-distribution group rule as Type 1. With a 100.00
            // distribution and a 3.00 fee, Types 1 and 5 together leave -97.00 on the cash
            // account. Only distributions with a nonzero fee produce a row. As in Type 3, receipts
            // of Type 'AD' are not filtered out here.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 6 ... fee
            cmd = new SqlCommand(@"-- Type 6 ... fee
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT r.FeeGLID,
       r.FeeDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Fee,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Fee', 255) AS Description,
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
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableDistributions d
JOIN ARReceipts                         r  ON d.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE  d.Fee <> 0.0", _Connection);

            // Type 6 is the fee expense side of Type 5. It posts the negated fee to the receipt
            // header's FeeGLID and FeeDeptID, so the 3.00 fee writes -3.00. Branch, division and
            // group come from the distribution rather than the cashbook, so Types 5 and 6 can land
            // in different balance sheet groups. It uses the same d.Fee <> 0.0 filter as Type 5,
            // which makes the two types produce matching rows whose amounts sum to zero.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 7 ... intercompany
            cmd = new SqlCommand(@"-- Type 7 ... intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.CashbookIntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       (d.Amount - d.Fee),
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,
       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableDistributions d
JOIN ARReceipts                         r  ON d.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID)
AND   (d.Amount - d.Fee) <> 0.0", _Connection);

            // Type 7 runs only when the distribution's group differs from the effective cashbook
            // group. If CashbookBalanceSheetGroupID is NULL, ISNULL returns the distribution's own
            // group, the comparison is false and no row is written. A NULL d.BalanceSheetGroupID
            // makes the comparison unknown, which also excludes the row. The amount is net of fee,
            // so 100.00 minus 3.00 gives 97.00. It goes to CashbookIntercompanyGLID in the
            // cashbook group, and the distribution's group is recorded as the intercompany
            // counterpart.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 8 ... intercompany
            cmd = new SqlCommand(@"-- Type 8 ... intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.IntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -(d.Amount - d.Fee),
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.BalanceSheetGroupID,
       ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableDistributions d
JOIN ARReceipts                         r  ON d.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> ISNULL(r.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID)
AND   (d.Amount - d.Fee) <> 0.0", _Connection);

            // Type 8 mirrors Type 7 using the identical WHERE clause, so each Type 7 row has
            // exactly one Type 8 partner. The amount is negated, giving -97.00 for the example,
            // and goes to the distribution's IntercompanyGLID. The two group columns are swapped
            // relative to Type 7: the distribution's group is the owning group and the cashbook
            // group is the counterpart. Each pair therefore sums to zero while balancing both
            // groups.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 9 ... intercompany
            cmd = new SqlCommand(@"-- Type 9 ... intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT a.ApplyToIntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -a.Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       a.ApplyToBranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       a.ApplyToDivisionID,
       a.ApplyToBalanceSheetGroupID,
       a.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableApplications  a
JOIN ARReceipts                         r  ON a.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE a.BalanceSheetGroupID <> a.ApplyToBalanceSheetGroupID
AND   a.Amount <> 0.0", _Connection);

            // Type 9 handles applications where the receipt-side group, a.BalanceSheetGroupID,
            // differs from the apply-to group. It posts the negated Amount to
            // ApplyToIntercompanyGLID in the apply-to group, with the receipt-side group as the
            // counterpart. Only Amount is used and not TermDiscount, so Amount 95 writes -95
            // regardless of any discount. A NULL in either group column makes the comparison
            // unknown and excludes the row. Branch and division come from the apply-to side,
            // matching Types 3 and 4.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 10 ... intercompany
            cmd = new SqlCommand(@"-- Type 10 ... intercompany
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT a.IntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       a.Amount,
       r.TransactionTypeID,
       r.ReceiptNumber AS Reference,
       r.Date,
       r.Period,
       a.BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       a.DivisionID,
       a.BalanceSheetGroupID,
       a.ApplyToBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       r.Date AS FromDate,
       r.Date AS ToDate,
       r.Period AS FromPeriod,
       r.Period AS ToPeriod,
       r.CreatorID,
       r.CreateDate
FROM ARAPReceivablePayableApplications  a
JOIN ARReceipts                         r  ON a.ReceivablePayableID = r.ReceivablePayableID
JOIN AI_ARReceiptIDs                    i  ON i.ReceiptID = r.ReceiptID
JOIN SHTransactionTypes                 tt ON r.TransactionTypeID = tt.TransactionTypeID
WHERE a.BalanceSheetGroupID <> a.ApplyToBalanceSheetGroupID
AND   a.Amount <> 0.0", _Connection);

            // Type 10 mirrors Type 9 with the same WHERE clause, so the rows come in pairs. It
            // posts +Amount, 95 in the example, to the application's IntercompanyGLID in the
            // receipt-side group. The apply-to group is the counterpart, and branch and division
            // come from the receipt side rather than the apply-to side. This is the last
            // statement, and the method returns nothing once it completes.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
        }

    }
}
