/*
 * Builds general-ledger sub-detail rows for posted AR invoices by running a fixed sequence of
 * INSERT…SELECT statements into the gldSubDetails table of the database named by
 * AnalyticsReference. The method logs a message, then creates thirteen SQL commands on the shared
 * _Connection, one after another, and hands each to ExecuteNonQuery with _regularTimeoutInSeconds.
 * Every SELECT keeps only invoices whose InvoiceID appears in AI_InvoiceIDs, and each fills the
 * same 29 target columns in the same order. Several statements form offsetting pairs, so the
 * amounts they insert for one source row sum to zero within each balance sheet group.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Only inserts: nothing here deletes or checks existing gldSubDetails rows. No SELECT
        /// reads gldSubDetails, so the rows a statement inserts do not depend on the statements run
        /// before it. The order affects only which rows are written first.
        /// </summary>
        private void PopulateGLSubDetails_AR_PostInvoice()
        {
            // Called before the first command is created, so the text marks the start of the whole
            // sequence rather than any single insert.
            RecordInformationalText("Populate GL SubDetails for AR_PostInvoice");

            #region Type 1a: Main transaction
            #region Transaction Details 
            #region Type 1a SQL INSERT Command
            // Inserts one row per AR distribution, using the distribution's own GLID, Amount,
            // branch, division and balance sheet group. The invoice supplies the transaction type,
            // the invoice number as Reference, the date, period, bill-to, customer and sales rep.
            // The amount keeps its stored sign, whereas the detail-line insert in Type 4 negates
            // its amount. There is no WHERE clause, so zero-amount distributions are inserted too.
            // ShipToID falls back to the customer: a NULL LocationID with CustomerID 42 gives 42.
            // Both date columns repeat the invoice date, and both period columns repeat its
            // period.
            SqlCommand sqlCommand = new SqlCommand(
                          "-- Type 1a" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Total', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
FROM ARAPReceivablePayableDistributions d
JOIN ARInvoices                         i  ON d.ReceivablePayableID = i.ReceivablePayableID
JOIN AI_InvoiceIDs                      ii ON i.InvoiceID = ii.InvoiceID
JOIN SHTransactionTypes                 tt ON i.TransactionTypeID = tt.TransactionTypeID"
                        , _Connection);
            #endregion Type 1a SQL INSERT Command
            // Each of the thirteen statements is handed to ExecuteNonQuery with the same
            // _regularTimeoutInSeconds. None of them uses a different timeout.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 1a: Main transaction

            #region Type 1b: In the event that we need AR Payment Applications not recognized above
            #region Transaction Details 
            #region Type 1b SQL INSERT Command
            // Selects payment applications whose apply-to side differs from their distribution in
            // branch, division, balance sheet group or GL account, and skips zero amounts. Each
            // selected application posts +a.Amount to its own GLID, using the ApplyTo branch,
            // division and balance sheet group. Applications join their distribution on both
            // ReceivablePayableID and ReceivablePayableDistributionID. A NULL in a compared column
            // makes that comparison unknown, so such a row is picked up only if another of the
            // four comparisons is true.
            sqlCommand = new SqlCommand(
                          "-- Type 1b" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT a.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       a.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       a.ApplyToBranchID,
       LEFT(tt.TransactionType + ' Total', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       a.ApplyToDivisionID,
       a.ApplyToBalanceSheetGroupID,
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
FROM ARAPReceivablePayableDistributions d
JOIN ARAPReceivablePayableApplications  a  ON a.ReceivablePayableID=d.ReceivablePayableID
                                          AND a.ReceivablePayableDistributionID=d.ReceivablePayableDistributionID
JOIN ARInvoices                         i  ON a.ReceivablePayableID = i.ReceivablePayableID
JOIN AI_InvoiceIDs                      ii ON i.InvoiceID = ii.InvoiceID
JOIN SHTransactionTypes                 tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE (   a.ApplyToBranchID <> a.BranchID
       OR a.ApplyToDivisionID <> a.DivisionID
       OR a.ApplyToBalanceSheetGroupID <> a.BalanceSheetGroupID
       OR a.GLID <> d.GLID
      )
AND   a.Amount <> 0"
                        , _Connection);
            #endregion Type 1b SQL INSERT Command
            // Type 1c uses an equivalent filter and join, so every application row inserted by 1b
            // gets its negating row from the next statement.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            #region Type 1c SQL INSERT Command
            // Mirrors 1b with the same joins and filter. The GL comparison is only written the
            // other way round, and the invoice is reached through d.ReceivablePayableID, which
            // equals a's, so the same application rows are selected. It posts -a.Amount to the
            // distribution's GLID under the application's own branch, division and balance sheet
            // group. Example: an application of 100 moved from branch A to branch B gives +100 in
            // branch B from 1b and -100 in branch A here, so the pair sums to zero.
            sqlCommand = new SqlCommand(
                          "-- Type 1c" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -a.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       a.BranchID,
       LEFT(tt.TransactionType + ' Total', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       a.DivisionID,
       a.BalanceSheetGroupID,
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
FROM ARAPReceivablePayableDistributions d
JOIN ARAPReceivablePayableApplications  a  ON a.ReceivablePayableID=d.ReceivablePayableID
                                          AND a.ReceivablePayableDistributionID=d.ReceivablePayableDistributionID
JOIN ARInvoices                         i  ON d.ReceivablePayableID = i.ReceivablePayableID
JOIN AI_InvoiceIDs                      ii ON i.InvoiceID = ii.InvoiceID
JOIN SHTransactionTypes                 tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE (   a.ApplyToBranchID <> a.BranchID
       OR a.ApplyToDivisionID <> a.DivisionID
       OR a.ApplyToBalanceSheetGroupID <> a.BalanceSheetGroupID
       OR d.GLID <> a.GLID
      )
AND   a.Amount <> 0"
                        , _Connection);
            #endregion Type 1c SQL INSERT Command
            // Completes the 1b/1c pair. If the filter were changed in only one of the two, the
            // inserted rows would no longer cancel out.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 1b: In the event that we need AR Payment Applications not recognized above

            #region Type 2: Discount recognized at time of invoicing
            #region Transaction Details 
            #region Type 2 SQL INSERT Command
            // Inserts one row per distribution with a non-zero Discount. The row goes to the
            // invoice's DiscountGLID and DiscountDeptID, and the discount keeps its stored sign,
            // unlike freight in Type 3, which is negated. Branch, division and balance sheet group
            // come from the distribution, so an invoice spread over two distributions yields two
            // discount rows. A NULL Discount fails the <> 0.0 test and is skipped.
            sqlCommand = new SqlCommand(
                          "-- Type 2" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT i.DiscountGLID,
       i.DiscountDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Discount AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Discount', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
FROM ARAPReceivablePayableDistributions d
JOIN ARInvoices                         i  ON d.ReceivablePayableID = i.ReceivablePayableID
JOIN AI_InvoiceIDs                      ii ON i.InvoiceID = ii.InvoiceID
JOIN SHTransactionTypes                 tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.Discount <> 0.0"
                        , _Connection);
            #endregion Type 2 SQL INSERT Command
            // Like 1a, this statement reads distributions directly, so its row count follows the
            // number of distributions per invoice, not the number of invoice detail lines.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 2: Discount recognized at time of invoicing

            #region Type 3: Freight recognized at time of invoicing
            #region Transaction Details 
            #region Type 3 SQL INSERT Command
            // Same shape as Type 2 but for Freight. Account and department come from the invoice's
            // FreightGLID and FreightDeptID, and the amount is negated, so a freight of 12.50 is
            // inserted as -12.50. The WHERE clause skips zero and NULL freight.
            sqlCommand = new SqlCommand(
                          "-- Type 3" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT i.FreightGLID,
       i.FreightDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Freight AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Freight', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
FROM ARAPReceivablePayableDistributions d
JOIN ARInvoices                         i  ON d.ReceivablePayableID = i.ReceivablePayableID
JOIN AI_InvoiceIDs                      ii ON i.InvoiceID = ii.InvoiceID
JOIN SHTransactionTypes                 tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.Freight <> 0.0"
                        , _Connection);
            #endregion Type 3 SQL INSERT Command
            // Freight and discount rows use invoice-level accounts but per-distribution
            // dimensions, so a distribution's branch, division and group decide where these rows
            // land.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 3: Freight recognized at time of invoicing

            #region Type 4: Transaction detail (excluding Tax)
            #region Transaction Details
            #region Type 4 SQL INSERT Command
            // Switches the source to ARInvoiceDetails. It inserts one row per detail line that has
            // a GLID, for invoices whose TransactionTypeID is 4, 5 or 6, posting -d.Amount with
            // the line's own department, branch, division and balance sheet group. A line amount
            // of 80 becomes -80. Lines without a GLID are left out here but can still appear in
            // Types 5 and 6, whose descriptions switch on that same NULL test.
            sqlCommand = new SqlCommand(
                          "-- Type 4" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.GLID,
       d.DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Detail', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
FROM ARInvoices         i
JOIN AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceDetails   d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.GLID IS NOT NULL
AND   i.TransactionTypeID IN (4,5,6)"
                        , _Connection);
            #endregion Type 4 SQL INSERT Command
            // Types 4 to 8 all use the same four-table join and the same TransactionTypeID IN
            // (4,5,6) filter. Changing that list means changing it in each of them.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 4: Transaction detail (excluding Tax)

            #region Type 5: Cost Transaction detail (excluding Tax)
            #region Transaction Details
            #region Type 5 SQL INSERT Command
            // For every detail line with a CostGLID, posts the line's Cost, at its stored sign, to
            // CostGLID and CostDeptID. The Description depends on the line's GLID: NULL gives the
            // type text plus ' Decrease Unearned Revenue', otherwise ' Cost'. Branch, division and
            // balance sheet group are the line's own, which matches the group Type 7 books its
            // offsetting entry in.
            sqlCommand = new SqlCommand(
                          "-- Type 5" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.CostGLID,
       d.CostDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Cost AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + CASE WHEN d.GLID IS NULL THEN ' Decrease Unearned Revenue' ELSE ' Cost' END, 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i. CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
FROM ARInvoices         i
JOIN AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceDetails   d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.CostGLID IS NOT NULL -- !!!! Had to add this to avoid NULL issue !!!!
AND   i.TransactionTypeID IN (4,5,6)"
                        , _Connection);
            #endregion Type 5 SQL INSERT Command
            // Type 6 uses exactly the same WHERE clause, so each cost row inserted here has a
            // matching negated cost-applied row.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 5: Cost Transaction detail (excluding Tax)

            #region Type 6: Cost Applied Transaction detail (excluding Tax)
            #region Transaction Details
            #region Type 6 SQL INSERT Command
            // The other side of Type 5: posts -d.Cost to CostAppliedGLID and CostAppliedDeptID.
            // Branch, division and balance sheet group are taken from the CostApplied columns,
            // which can differ from the line's own. The same NULL-GLID test picks ' Recognize
            // Revenue' or ' Cost Applied'. With a cost of 50, Type 5 adds +50 and this adds -50.
            // When the two balance sheet groups differ, each group is left holding a one-sided
            // amount, which Types 7 and 8 offset.
            sqlCommand = new SqlCommand(
                          "-- Type 6" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.CostAppliedGLID,
       d.CostAppliedDeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Cost AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.CostAppliedBranchID,
       LEFT(tt.TransactionType + CASE WHEN d.GLID IS NULL THEN ' Recognize Revenue' ELSE ' Cost Applied' END, 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.CostAppliedDivisionID,
       d.CostAppliedBalanceSheetGroupID,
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
FROM ARInvoices         i
JOIN AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceDetails   d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.CostGLID IS NOT NULL -- !!!! Had to add this to avoid NULL issue !!!!
AND   i.TransactionTypeID IN (4,5,6)"
                        , _Connection);
            #endregion Type 6 SQL INSERT Command
            // After Types 5 and 6, amounts stay one-sided per balance sheet group only for lines
            // whose two groups differ. The next two statements cover those lines when they have a
            // CostAppliedGLID.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 6: Cost Applied Transaction detail (excluding Tax)

            #region Type 7: Balancing Cost InterCompany (for non-trading-partner companies)
            #region Transaction Details
            #region Type 7 SQL INSERT Command
            // Runs only for lines that have a CostAppliedGLID and whose balance sheet group
            // differs from the cost-applied group. The ISNULL makes a NULL
            // CostAppliedBalanceSheetGroupID compare the group with itself, so such lines are
            // skipped, and a NULL BalanceSheetGroupID also fails the test. It posts -d.Cost to
            // IntercompanyGLID in the line's own group and names the cost-applied group as
            // counterparty. Branch, division, bill-to and customer are left NULL. Example: group
            // 1, cost-applied group 2 and cost 50 give +50 in group 1 from Type 5 and -50 in group
            // 1 here.
            sqlCommand = new SqlCommand(
                          "-- Type 7" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.IntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Cost AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.BalanceSheetGroupID,
       d.CostAppliedBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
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
FROM ARInvoices         i
JOIN AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceDetails   d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> ISNULL(d.CostAppliedBalanceSheetGroupID, d.BalanceSheetGroupID)
AND   d.CostAppliedGLID IS NOT NULL
AND   i.TransactionTypeID IN (4,5,6)"
                        , _Connection);
            #endregion Type 7 SQL INSERT Command
            // Type 8 repeats this filter exactly, so the two statements insert rows for the same
            // lines.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 7: Balancing Cost InterCompany (for non-trading-partner companies)

            #region Type 8: Balancing Cost Applied InterCompany (for non-trading-partner companies)
            #region Transaction Details
            #region Type 8 SQL INSERT Command
            // Counterpart of Type 7 with the groups swapped: posts +d.Cost to
            // CostAppliedIntercompanyGLID in the cost-applied group and names the line's own group
            // as counterparty. Continuing the example, Type 6 gave -50 in group 2 and this gives
            // +50 in group 2. Group 1 then nets +50 - 50 = 0, and group 2 nets -50 + 50 = 0.
            sqlCommand = new SqlCommand(
                          "-- Type 8" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.CostAppliedIntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Cost AS Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.CostAppliedBalanceSheetGroupID AS BalanceSheetGroupID,
       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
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
FROM ARInvoices         i
JOIN AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceDetails   d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> ISNULL(d.CostAppliedBalanceSheetGroupID, d.BalanceSheetGroupID)
AND   d.CostAppliedGLID IS NOT NULL
AND   i.TransactionTypeID IN (4,5,6)"
                        , _Connection);
            #endregion Type 8 SQL INSERT Command
            // The intercompany rows from Types 7 and 8 leave department, branch, division, bill-to
            // and customer NULL, so grouping by those columns puts them under NULL.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 8: Balancing Cost Applied InterCompany (for non-trading-partner companies)

            #region Type 9: Transaction detail for Tax
            #region Transaction Details
            #region Type 9 SQL INSERT Command
            // Collapses tax detail rows: tax rows that share GLID, invoice number, branch,
            // division, balance sheet group and the other listed fields become one row carrying
            // the negated sum. For example, tax lines of 3 and 2 on one account give -5.
            // CreateDate is not grouped, so MIN picks the earliest of the combined rows.
            // LocationID and CustomerID are in the GROUP BY, which lets the ISNULL ShipToID
            // expression appear in the select list. Unlike Types 4 to 8, there is no
            // TransactionTypeID filter.
            sqlCommand = new SqlCommand(
                          "-- Type 9" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -SUM(d.Amount),
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Tax', 255) AS Description,
       NULL AS ContractID,
       i.BillToID,
       i.CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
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
       MIN(i.CreateDate)
FROM ARInvoices          i
JOIN AI_InvoiceIDs       ii ON i.InvoiceID = ii.InvoiceID
JOIN ARInvoiceTaxDetails d  ON i.InvoiceID=d.InvoiceID
JOIN SHTransactionTypes  tt ON i.TransactionTypeID = tt.TransactionTypeID
GROUP BY d.GLID, i.TransactionTypeID, i.InvoiceNumber, i.Date, i.Period, d.BranchID, tt.TransactionType, d.DivisionID, d.BalanceSheetGroupID, i.CreatorID, i.BillToID, i.CustomerID, i.LocationID, i.SalesRepID"
                        , _Connection);
            #endregion Type 9 SQL INSERT Command
            // Tax rows are inserted with a NULL DeptID, so, unlike Type 4 detail rows, they cannot
            // be split by department.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 9: Transaction detail for Tax

            #region Type 10: InterCompany Payment Application
            #region Transaction Details
            #region Type 10 SQL INSERT Command
            // Reads payment applications directly, joined to the invoice by ReceivablePayableID
            // only, and keeps those whose balance sheet group differs from the apply-to group; a
            // NULL on either side fails the test. It posts -d.Amount to ApplyToIntercompanyGLID in
            // the apply-to group, branch and division, and names the application's own group as
            // counterparty. Customer, bill-to, ship-to and sales rep are left NULL. Unlike 1b and
            // 1c, there is no zero-amount filter, so zero applications still insert rows.
            sqlCommand = new SqlCommand(
                          "-- Type 10" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.ApplyToIntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.ApplyToBranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       d.ApplyToDivisionID,
       d.ApplyToBalanceSheetGroupID AS BalanceSheetGroupID,
       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       i.Date AS FromDate,
       i.Date AS ToDate,
       i.Period AS FromPeriod,
       i.Period AS ToPeriod,
       i.CreatorID,
       i.CreateDate
FROM ARInvoices                        i
JOIN AI_InvoiceIDs                     ii ON i.InvoiceID = ii.InvoiceID
JOIN ARAPReceivablePayableApplications d  ON i.ReceivablePayableID=d.ReceivablePayableID
JOIN SHTransactionTypes                tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> d.ApplyToBalanceSheetGroupID"
                        , _Connection);
            #endregion Type 10 SQL INSERT Command
            // Type 11 uses the identical join and filter, so every application inserted here gets
            // a matching row of opposite sign.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details
            #endregion Type 10: InterCompany Payment Application

            #region Type 11: Balancing total transaction detail for InterCompany Payment Application
            #region Transaction Details
            #region Type 11 SQL INSERT Command
            // The balancing side of Type 10: posts +d.Amount to IntercompanyGLID in the
            // application's own branch, division and group, and names the apply-to group as
            // counterparty. Example together with 1b and 1c: an application of 100 from group 1 to
            // group 2 gives +100 from 1b and -100 from Type 10 in group 2. It gives -100 from 1c
            // and +100 here in group 1, so both groups net to zero.
            sqlCommand = new SqlCommand(
                          "-- Type 11" + Environment.NewLine
                        + "INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])" + Environment.NewLine
                        + @"SELECT d.IntercompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       i.TransactionTypeID,
       i.InvoiceNumber AS Reference,
       i.Date,
       i.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       d.DivisionID,
       d.BalanceSheetGroupID,
       d.ApplyToBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       i.Date AS FromDate,
       i.Date AS ToDate,
       i.Period AS FromPeriod,
       i.Period AS ToPeriod,
       i.CreatorID,
       i.CreateDate
FROM ARInvoices                        i
JOIN AI_InvoiceIDs                     ii ON i.InvoiceID = ii.InvoiceID
JOIN ARAPReceivablePayableApplications d  ON i.ReceivablePayableID=d.ReceivablePayableID
JOIN SHTransactionTypes                tt ON i.TransactionTypeID = tt.TransactionTypeID
WHERE d.BalanceSheetGroupID <> d.ApplyToBalanceSheetGroupID"
                        , _Connection);
            #endregion Type 11 SQL INSERT Command
            // Types 10 and 11 must keep the same WHERE clause. If only one of them changed, the
            // intercompany amounts would no longer cancel within each group.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            #endregion Transaction Details

            #endregion Type 11: Balancing total transaction detail for InterCompany Payment Application
        }
    }
}
