/*
 * Copies asset journal postings into the gldSubDetails table of the database named by
 * AnalyticsReference, using three separate INSERT ... SELECT statements run one after another on
 * the shared _Connection. Each statement reads only journals whose JournalID appears in
 * AI_GLAssetJournalIDs, inner-joined to their transaction type and detail rows, and skips rows
 * whose chosen amount is zero. The first writes each detail's amount to its GLID. The second
 * writes each detail's accumulated depreciation amount to AccumDepGLID, and the third writes the
 * negated amount of each distribution row together with its department. Columns the asset journal
 * has no source for are written as NULL, and the journal's single date and period fill both the
 * from and to ranges.
 */
using System;
using System.Data.SqlClient;


namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
                /// <summary>
                /// The method only appends rows and deletes nothing from gldSubDetails, so rows
                /// already in the table stay next to the new ones. None of the three SELECTs reads
                /// gldSubDetails, so the values each one inserts do not depend on the others having
                /// run.
                /// </summary>
                private void PopulateGLSubDetails_GL_PostAssetJournal()
        {
            // The label is recorded before any of the three statements is built or run.
            RecordInformationalText("Populate GL SubDetails for GL_PostAssetJournal");
            // Type 1 writes one row per GLAssetJournalDetails row, posting d.Amount to d.GLID.
            // Because every join is an inner join, a journal with no matching SHTransactionTypes
            // row or no detail rows contributes nothing. The description suffix depends only on
            // the transaction type ID. For IDs 58 or 59 a type named "X" gives "X Asset Cost or
            // Basis", and any other ID gives "X Accumulated Depreciation". LEFT cuts the combined
            // text to 255 characters. The filter d.Amount <> 0.0 also drops rows whose Amount is
            // NULL, because that comparison is not true.
            var cmd = new SqlCommand
            (
                  "-- Type 1" + Environment.NewLine
                + "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine
                + "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine
                + "                                     Reference, Date, Period, BranchID," + Environment.NewLine
                + "                                     Description, ContractID, BillToID," + Environment.NewLine
                + "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine
                + "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine
                + "                                     [CreatorID], [CreateDate])" + Environment.NewLine
                + "SELECT d.GLID," + Environment.NewLine
                + "       NULL AS DeptID," + Environment.NewLine
                + "       NULL AS ItemID," + Environment.NewLine
                + "       NULL AS ModelID," + Environment.NewLine
                + "       NULL AS ParentModelID," + Environment.NewLine
                + "       NULL AS EquipmentID," + Environment.NewLine
                + "       d.Amount," + Environment.NewLine
                + "       j.TransactionTypeID," + Environment.NewLine
                + "       j.JournalNumber AS Reference," + Environment.NewLine
                + "       j.Date," + Environment.NewLine
                + "       j.Period," + Environment.NewLine
                + "       d.BranchID," + Environment.NewLine
                + "       LEFT(tt.TransactionType + CASE WHEN j.TransactionTypeID IN (58, 59) THEN ' Asset Cost or Basis' ELSE ' Accumulated Depreciation' END, 255) AS Description," + Environment.NewLine
                + "       NULL AS ContractID," + Environment.NewLine
                + "       NULL AS BillToID," + Environment.NewLine
                + "       NULL AS CustomerID," + Environment.NewLine
                + "       d.DivisionID," + Environment.NewLine
                + "       d.BalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS ShipToID," + Environment.NewLine
                + "       NULL AS VendorID," + Environment.NewLine
                + "       NULL AS SalesRepID," + Environment.NewLine
                + "       NULL AS TechnicianID," + Environment.NewLine
                + "       j.Date AS FromDate," + Environment.NewLine
                + "       j.Date AS ToDate," + Environment.NewLine
                + "       j.Period AS FromPeriod," + Environment.NewLine
                + "       j.Period AS ToPeriod," + Environment.NewLine
                + "       j.CreatorID," + Environment.NewLine
                + "       j.CreateDate" + Environment.NewLine
                + "FROM GLAssetJournal        j" + Environment.NewLine
                + "JOIN AI_GLAssetJournalIDs  ii ON ii.JournalID = J.JournalID" + Environment.NewLine
                + "JOIN SHTransactionTypes    tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine
                + "JOIN GLAssetJournalDetails d  ON d.JournalID = j.JournalID" + Environment.NewLine
                + "WHERE  d.Amount <> 0.0", _Connection as SqlConnection
            );
            // This runs with the regular timeout, like the other two statements. Running it first
            // only decides the order in which rows are inserted.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 2 reads the same detail rows as Type 1 but posts d.AccumDepAmount to
            // d.AccumDepGLID, so a single detail can yield two rows. For example, Amount 1000 and
            // AccumDepAmount 0 gives only the Type 1 row. Unlike Type 1, the suffix here is always
            // " Accumulated Depreciation", whatever the transaction type ID is.
            cmd = new SqlCommand
            (
                  "-- Type 2" + Environment.NewLine
                + "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine
                + "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine
                + "                                     Reference, Date, Period, BranchID," + Environment.NewLine
                + "                                     Description, ContractID, BillToID," + Environment.NewLine
                + "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine
                + "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine
                + "                                     [CreatorID], [CreateDate])" + Environment.NewLine
                + "SELECT d.AccumDepGLID," + Environment.NewLine
                + "       NULL AS DeptID," + Environment.NewLine
                + "       NULL AS ItemID," + Environment.NewLine
                + "       NULL AS ModelID," + Environment.NewLine
                + "       NULL AS ParentModelID," + Environment.NewLine
                + "       NULL AS EquipmentID," + Environment.NewLine
                + "       d.AccumDepAmount," + Environment.NewLine
                + "       j.TransactionTypeID," + Environment.NewLine
                + "       j.JournalNumber AS Reference," + Environment.NewLine
                + "       j.Date," + Environment.NewLine
                + "       j.Period," + Environment.NewLine
                + "       d.BranchID," + Environment.NewLine
                + "       LEFT(tt.TransactionType + ' Accumulated Depreciation', 255) AS Description," + Environment.NewLine
                + "       NULL AS ContractID," + Environment.NewLine
                + "       NULL AS BillToID," + Environment.NewLine
                + "       NULL AS CustomerID," + Environment.NewLine
                + "       d.DivisionID," + Environment.NewLine
                + "       d.BalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS ShipToID," + Environment.NewLine
                + "       NULL AS VendorID," + Environment.NewLine
                + "       NULL AS SalesRepID," + Environment.NewLine
                + "       NULL AS TechnicianID," + Environment.NewLine
                + "       j.Date AS FromDate," + Environment.NewLine
                + "       j.Date AS ToDate," + Environment.NewLine
                + "       j.Period AS FromPeriod," + Environment.NewLine
                + "       j.Period AS ToPeriod," + Environment.NewLine
                + "       j.CreatorID," + Environment.NewLine
                + "       j.CreateDate" + Environment.NewLine
                + "FROM GLAssetJournal        j" + Environment.NewLine
                + "JOIN AI_GLAssetJournalIDs  ii ON ii.JournalID = J.JournalID" + Environment.NewLine
                + "JOIN SHTransactionTypes    tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine
                + "JOIN GLAssetJournalDetails d  ON d.JournalID = j.JournalID" + Environment.NewLine
                + "WHERE d.AccumDepAmount <> 0.0", _Connection
            );
            // The accumulated depreciation rows are inserted after the Type 1 rows and before the
            // distribution rows.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Type 3 joins each detail to its GLAssetJournalDetailDists rows on both JournalID and
            // DetailID, so it writes one row per distribution, not per detail. Only the account
            // and DeptID come from the distribution. BranchID, DivisionID and BalanceSheetGroupID
            // still come from the parent detail. The amount is negated, so a distribution of
            // 150.00 is stored as -150.00. The suffix is " Cost Adjustment" for transaction type
            // IDs 58 and 59 and " Depreciation" for all others, and LEFT again keeps at most 255
            // characters.
            cmd = new SqlCommand
            (
                  "-- Type 3" + Environment.NewLine
                + "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine
                + "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine
                + "                                     Reference, Date, Period, BranchID," + Environment.NewLine
                + "                                     Description, ContractID, BillToID," + Environment.NewLine
                + "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine
                + "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine
                + "                                     [CreatorID], [CreateDate])" + Environment.NewLine
                + "SELECT dd.GLID," + Environment.NewLine
                + "       dd.DeptID," + Environment.NewLine
                + "       NULL AS ItemID," + Environment.NewLine
                + "       NULL AS ModelID," + Environment.NewLine
                + "       NULL AS ParentModelID," + Environment.NewLine
                + "       NULL AS EquipmentID," + Environment.NewLine
                + "       -dd.Amount," + Environment.NewLine
                + "       j.TransactionTypeID," + Environment.NewLine
                + "       j.JournalNumber AS Reference," + Environment.NewLine
                + "       j.Date," + Environment.NewLine
                + "       j.Period," + Environment.NewLine
                + "       d.BranchID," + Environment.NewLine
                + "       LEFT(tt.TransactionType + CASE WHEN j.TransactionTypeID IN (58, 59) THEN ' Cost Adjustment' ELSE ' Depreciation' END, 255) AS Description," + Environment.NewLine
                + "       NULL AS ContractID," + Environment.NewLine
                + "       NULL AS BillToID," + Environment.NewLine
                + "       NULL AS CustomerID," + Environment.NewLine
                + "       d.DivisionID," + Environment.NewLine
                + "       d.BalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine
                + "       NULL AS ShipToID," + Environment.NewLine
                + "       NULL AS VendorID," + Environment.NewLine
                + "       NULL AS SalesRepID," + Environment.NewLine
                + "       NULL AS TechnicianID," + Environment.NewLine
                + "       j.Date AS FromDate," + Environment.NewLine
                + "       j.Date AS ToDate," + Environment.NewLine
                + "       j.Period AS FromPeriod," + Environment.NewLine
                + "       j.Period AS ToPeriod," + Environment.NewLine
                + "       j.CreatorID," + Environment.NewLine
                + "       j.CreateDate" + Environment.NewLine
                + "FROM GLAssetJournal            j" + Environment.NewLine
                + "JOIN AI_GLAssetJournalIDs      ii ON ii.JournalID = J.JournalID" + Environment.NewLine
                + "JOIN SHTransactionTypes        tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine
                + "JOIN GLAssetJournalDetails     d  ON d.JournalID = j.JournalID" + Environment.NewLine
                + "JOIN GLAssetJournalDetailDists dd ON d.JournalID = dd.JournalID" + Environment.NewLine
                + "                                 AND d.DetailID = dd.DetailID" + Environment.NewLine
                + "WHERE dd.Amount <> 0.0", _Connection
            );
            // As an example, a journal with two nonzero details, both with a nonzero accumulated
            // amount and three nonzero distributions each, adds 2 + 2 + 6 = 10 rows across the
            // three statements.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
        }
    }
}
