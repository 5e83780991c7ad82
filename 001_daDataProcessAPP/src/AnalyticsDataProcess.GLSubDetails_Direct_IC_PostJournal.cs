/*
 * Copies general-ledger journal lines and inventory journal lines into the gldSubDetails table of
 * the database named by AnalyticsReference, each through an INSERT ... SELECT run on the shared
 * _Connection with _regularTimeoutInSeconds. PopulateGLSubDetails_Direct reads GLJournal headers
 * and their GLJournalDetails lines for a creation-time window given by the caller.
 * PopulateGLSubDetails_IC_PostJournal takes no window and reads ICJournal lines only for journals
 * listed in AI_ICJournalIDs. For each bin line it writes up to five signed rows: inventory,
 * adjustment, one of two offsetting forms, and a pair of intercompany rows. When every statement
 * applies to a bin line, the inventory, adjustment and offsetting amounts cancel, and so do the
 * two intercompany amounts.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// This script should only be run on new entries created. So it will look from the last time
        /// the script ran from. And it will look until 30 minutes ago. To make sure any changes
        /// sitting in a transaction that has not been committed/ended yet are not considered.
        /// (This may not be needed, but I always feel that something could happen without that)
        /// </summary>
        /// <param name="SqlAfterDateFormatted">Look from using SQLAfterDateFormatted, at least for that transaction or thereafter</param>
        /// <param name="SqlUntilDateFormatted"> Look until this command date and time (until is not inclusive). Should be 30 minutes in the past. So now-30 minutes.</param>
        private void PopulateGLSubDetails_Direct(string SqlAfterDateFormatted, string SqlUntilDateFormatted) 
        {
            // Only manual journal postings are copied here. Inventory journals go through
            // PopulateGLSubDetails_IC_PostJournal, which applies its own signs and splits.
            RecordInformationalText("Populate GL SubDetails for direct postings");
            // The two bounds are pasted straight into the SQL text, so each must already be a
            // valid SQL expression, such as a quoted date literal. The lower bound uses > and the
            // upper bound uses <=, so a row created exactly at SqlUntilDateFormatted is included
            // and one created exactly at SqlAfterDateFormatted is not. If each run's after value
            // equals the previous run's until value, every boundary row is picked up once.
            // DatePeriod values whose last two digits are 98 or 99 are skipped (1298 and 1299 are
            // dropped, 1205 is kept), and only transaction type 38 is read.
            SqlCommand sqlCommand =
                new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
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
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EuipmentID," + Environment.NewLine +
                "       d.Amount," + Environment.NewLine +
                "       i.TransactionTypeID," + Environment.NewLine +
                "       i.reference," + Environment.NewLine +
                "       i.Date," + Environment.NewLine +
                "       i.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' GJ', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       d.CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       d.InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       i.Date AS FromDate," + Environment.NewLine +
                "       i.Date AS ToDate," + Environment.NewLine +
                "       i.Period AS FromPeriod," + Environment.NewLine +
                "       i.Period AS ToPeriod," + Environment.NewLine +
                "       i.CreatorID," + Environment.NewLine +
                "       i.CreateDate" + Environment.NewLine +
                "FROM GLJournal          i" + Environment.NewLine +
                "JOIN SHTransactionTypes tt ON tt.transactionTypeID = i.TransactionTypeID" + Environment.NewLine +
                "JOIN GLJournalDetails   d  ON d.JournalID = i.JournalID" + Environment.NewLine +
                "WHERE ( i.DatePeriod % 100 <> 98 )" + Environment.NewLine +
                "AND   ( i.DatePeriod % 100 <> 99 )" + Environment.NewLine +
                "AND   i.TransactionTypeID IN (38)" + Environment.NewLine +
                "AND   i.CreateDate > " + SqlAfterDateFormatted + Environment.NewLine +
                "AND   i.CreateDate <= " + SqlUntilDateFormatted,
                _Connection);
            // Each GLJournalDetails line that passes the filters becomes one row. The account,
            // department, branch, customer, division and both balance-sheet groups come from the
            // detail, and the type, reference, date, period and creator come from the header.
            // Item, model, equipment and party columns are NULL. INSERT ... SELECT maps columns by
            // position, not by alias, so the SELECT order must stay aligned with the column list
            // if either changes. Because the joins are inner joins, a header whose transaction
            // type has no SHTransactionTypes row adds nothing.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
        }

        /// <summary>
        /// Writes the inventory journal lines through six INSERT statements that share the same
        /// joins. Journal selection rests entirely on the inner join to AI_ICJournalIDs, and none
        /// of the statements checks for rows already present in gldSubDetails, so the caller's
        /// contents of that table decide which journals are copied. Inner joins also drop details
        /// that have no bin rows or no ICItems match. Amounts are per bin row, so a detail with
        /// three bins yields three rows per statement. A journal Type of 'I' flips the sign used by
        /// each statement.
        /// </summary>
        private void PopulateGLSubDetails_IC_PostJournal()
        {
            // One variable is reused for all six statements. Each new SqlCommand replaces the
            // reference to the previous one after it has run.
            SqlCommand sqlCommand = null;
            // Logged once before the first statement, not per statement.
            RecordInformationalText("Populate GL SubDetails for IC_PostJournal");

            //
            // Database Query part 1) Copy into GL SubDetail
            //
            sqlCommand =
                new SqlCommand("-- Type 1" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +

                "SELECT d.InventoryGLID," + Environment.NewLine +
                "       d.InventoryDeptID," + Environment.NewLine +
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN -1 ELSE 1 END) * db.InventoryAmount AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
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
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE db.InventoryAmount <> 0"+Environment.NewLine,
                _Connection);
            // Type 1 books the inventory side to the detail's InventoryGLID and InventoryDeptID,
            // with the balance-sheet group taken from the bin and branch and division left NULL.
            // The amount is the bin's InventoryAmount, negated when the journal Type is 'I'. For
            // example, InventoryAmount 50 on an 'I' journal gives -50, and on any other type gives
            // +50. Bins whose InventoryAmount is zero are skipped.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Type 2 books the adjustment amount to AdjGLID and AdjDeptID. Branch, division and
            // balance-sheet group come from the bin row. It uses the same sign rule as Type 1:
            // AdjAmount 5 on an 'I' journal gives -5. Details without an AdjGLID, and bins with a
            // zero AdjAmount, produce no row.
            sqlCommand =
                new SqlCommand("-- Type 2" + Environment.NewLine +
                "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                "                                     Description, ContractID, BillToID," + Environment.NewLine +
                "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                "                                     [CreatorID], [CreateDate])" + Environment.NewLine +

                "SELECT d.AdjGLID," + Environment.NewLine +
                "       d.AdjDeptID," + Environment.NewLine +
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN -1 ELSE 1 END) * db.AdjAmount AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
                "       db.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Adjustment', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       db.DivisionID," + Environment.NewLine +
                "       db.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE d.AdjGLID IS NOT NULL" + Environment.NewLine+
                "AND   db.AdjAmount <> 0",
                _Connection);
            // None of the statements reads gldSubDetails, so running Type 1 before Type 2 changes
            // only the insert order, not which rows are selected.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Type 3 is the offsetting entry to the detail's GLID and DeptID. It uses the opposite
            // sign on the bin's InventoryAmount plus AdjAmount. With InventoryAmount 50 and
            // AdjAmount 5 on an 'I' journal, this gives +55, which cancels the -50 from Type 1 and
            // the -5 from Type 2. This form applies when the detail lacks a branch, division or
            // balance-sheet group, and it copies all three from the bin row.
            sqlCommand =
                new SqlCommand("-- Type 3" + Environment.NewLine +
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
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN 1 ELSE -1 END) * (db.InventoryAmount + db.AdjAmount) AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
                "       db.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Offsetting Entry', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       db.DivisionID," + Environment.NewLine +
                "       db.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE (d.BranchID IS NULL OR d.DivisionID IS NULL OR d.BalanceSheetGroupID IS NULL)"+Environment.NewLine+
                "AND   (db.InventoryAmount + db.AdjAmount) <> 0",
                _Connection);
            // The Type 3 and Type 4 filters are exact complements, because IS NULL and IS NOT NULL
            // never yield unknown. Each bin line with a nonzero sum therefore gets its offsetting
            // row from exactly one of the two statements.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Type 4 writes the same account and amount as Type 3, but takes branch, division and
            // balance-sheet group from the detail. It applies only when all three are set on the
            // detail. Bins whose InventoryAmount plus AdjAmount is zero, for example 5 and -5, are
            // skipped.
            sqlCommand =
                new SqlCommand("-- Type 4" + Environment.NewLine +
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
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN 1 ELSE -1 END) * (db.InventoryAmount + db.AdjAmount) AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
                "       d.BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Offsetting Entry', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       d.DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE d.BranchID IS NOT NULL" + Environment.NewLine +
                "AND   d.DivisionID IS NOT NULL" + Environment.NewLine +
                "AND   d.BalanceSheetGroupID IS NOT NULL" + Environment.NewLine +
                "AND   (db.InventoryAmount + db.AdjAmount) <> 0",
                _Connection);
            // Run after Type 3. Together the two statements cover each qualifying bin line once.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            //Intercompany
            sqlCommand =
                new SqlCommand("-- Type 5" + Environment.NewLine +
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
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN -1 ELSE 1 END) * (db.InventoryAmount + db.AdjAmount) AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       db.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE d.BranchID IS NOT NULL" + Environment.NewLine +
                "AND   d.DivisionID IS NOT NULL" + Environment.NewLine +
                "AND   d.BalanceSheetGroupID IS NOT NULL" + Environment.NewLine +
                "AND   d.BalanceSheetGroupID <> db.BalanceSheetGroupID" + Environment.NewLine +
                "AND   (db.InventoryAmount + db.AdjAmount) <> 0",
                _Connection);
            // Type 5 applies only when the detail's balance-sheet group differs from the bin's. If
            // the bin's group is NULL, the <> test is unknown and the row is dropped. The row goes
            // to the detail's IntercompanyGLID, records the detail's group as BalanceSheetGroupID
            // and the bin's group as InterCompanyBalanceSheetGroupID, and leaves department,
            // branch and division NULL. The sign matches Types 1 and 2, so 50 plus 5 on an 'I'
            // journal gives -55.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);


            //Other-company Intercompany
            sqlCommand =
                new SqlCommand("-- Type 6" + Environment.NewLine +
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
                "       d.ItemID," + Environment.NewLine +
                "       i.ModelID," + Environment.NewLine +
                "       NULL AS ParentModelID," + Environment.NewLine +
                "       NULL AS EquipmentID," + Environment.NewLine +
                "       (CASE WHEN j.Type = 'I' THEN 1 ELSE -1 END) * (db.InventoryAmount + db.AdjAmount) AS Amount," + Environment.NewLine +
                "       j.TransactionTypeID," + Environment.NewLine +
                "       j.JournalNumber AS Reference," + Environment.NewLine +
                "       j.Date," + Environment.NewLine +
                "       j.Period," + Environment.NewLine +
                "       NULL AS BranchID," + Environment.NewLine +
                "       LEFT(tt.TransactionType + ' Intercompany', 255) AS Description," + Environment.NewLine +
                "       NULL AS ContractID," + Environment.NewLine +
                "       NULL AS BillToID," + Environment.NewLine +
                "       NULL AS CustomerID," + Environment.NewLine +
                "       NULL AS DivisionID," + Environment.NewLine +
                "       db.BalanceSheetGroupID," + Environment.NewLine +
                "       d.BalanceSheetGroupID," + Environment.NewLine +
                "       NULL AS ShipToID," + Environment.NewLine +
                "       NULL AS VendorID," + Environment.NewLine +
                "       NULL AS SalesRepID," + Environment.NewLine +
                "       NULL AS TechnicianID," + Environment.NewLine +
                "       j.Date AS FromDate," + Environment.NewLine +
                "       j.Date AS ToDate," + Environment.NewLine +
                "       j.Period AS FromPeriod," + Environment.NewLine +
                "       j.Period AS ToPeriod," + Environment.NewLine +
                "       j.CreatorID," + Environment.NewLine +
                "       j.CreateDate" + Environment.NewLine +
                "FROM ICJournal           j" + Environment.NewLine +
                "JOIN AI_ICJournalIDs     ii ON ii.JournalID = J.JournalID" + Environment.NewLine +
                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
                "JOIN ICJournalDetails    d  ON d.JournalID = j.JournalID" + Environment.NewLine +
                "JOIN ICJournalDetailBins db ON d.JournalID = db.JournalID" + Environment.NewLine +
                "                           AND d.DetailID = db.DetailID" + Environment.NewLine +
                "JOIN ICItems             i  ON i.ItemID = d.ItemID" + Environment.NewLine +
                "WHERE d.BranchID IS NOT NULL" + Environment.NewLine +
                "AND   d.DivisionID IS NOT NULL" + Environment.NewLine +
                "AND   d.BalanceSheetGroupID IS NOT NULL" + Environment.NewLine +
                "AND   d.BalanceSheetGroupID <> db.BalanceSheetGroupID" + Environment.NewLine +
                "AND   (db.InventoryAmount + db.AdjAmount) <> 0",
            _Connection);
            // Type 6 mirrors Type 5 over the same rows. It uses the bin's IntercompanyGLID and
            // swaps the two balance-sheet group columns by position, since the unaliased
            // d.BalanceSheetGroupID lands in InterCompanyBalanceSheetGroupID. The sign is
            // reversed, so the earlier example gives +55 against Type 5's -55, and the two rows
            // net to zero across the two groups.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
        }
    }
}
