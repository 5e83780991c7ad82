/*
 * Copies cash-book journal postings into the gldSubDetails table of the database named by
 * AnalyticsReference, using twelve INSERT…SELECT statements run one after another on the shared
 * _Connection, each with _regularTimeoutInSeconds as its timeout. Every statement reads only
 * journals whose JournalID appears in AI_CBJournalIDs, and only source rows whose amount is
 * neither NULL nor zero. The statements form three groups of four, one group each for
 * CBJournalDetails, CBJournalTransfers and CBJournalReceiptDistributions. Each group writes an
 * entry line, an opposite-signed detail line, and two intercompany lines that are added only when
 * the two balance-sheet groups differ. For a source row with non-null group IDs, the four lines
 * net to zero within each balance-sheet group.
 */
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Runs the twelve inserts in the order written. None of them reads gldSubDetails, so their
        /// rows do not depend on each other, and reordering them would not change the final
        /// contents. Nothing here removes rows written earlier, so each call appends a fresh set
        /// for whatever journal IDs AI_CBJournalIDs holds at that moment. Every statement
        /// inner-joins to that table, so if it is empty, nothing is inserted.
        /// </summary>
        private void PopulateGLSubDetails_CB_PostJournal()
        {
            // The same variable is reassigned for each statement, and each SqlCommand is bound to
            // _Connection and passed to ExecuteNonQuery before the next one is built.
            SqlCommand command = null;
            RecordInformationalText("Populate GL SubDetails for CB_PostJournal");
            // Type 1, detail entry side: writes one row per CBJournalDetails line, posted with its
            // own sign to the journal's account j.GLID. The balance-sheet group is the journal's
            // CashbookBalanceSheetGroupID, or the detail's group when the journal has none.
            // AnalyticsReference is spliced in as the database part of a three-part name, while
            // the unqualified source tables resolve in the connection's current database. The
            // inner join to SHTransactionTypes drops journals whose type has no row there. Types 2
            // to 4 use the same joins, so all four see the same source rows.
            command = new SqlCommand(@"-- Type 1
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT j.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Entry', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(j.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
JOIN   CBJournalDetails   d  ON j.JournalID = d.JournalID
WHERE ISNULL(d.Amount,0.0) <> 0.0", _Connection);
            // Example: a detail line of 100 with cashbook group C and detail group D writes +100
            // here on j.GLID under C. Type 2 adds −100 on d.GLID under D. Types 3 and 4 then add
            // −100 under C and +100 under D, which bring both groups back to zero.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 2, detail side: uses the same rows as Type 1, negates the amount and posts it
            // to each line's own account d.GLID. It carries the line's DeptID, BranchID and
            // DivisionID, which the entry side leaves NULL. Its group is always the detail's
            // BalanceSheetGroupID, with no fallback to the cashbook group. When the journal has no
            // cashbook group, Type 1 also falls back to the detail group, so Types 1 and 2 cancel
            // under that group and Types 3 and 4 add nothing.
            command = new SqlCommand(@"-- Type 2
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
       -d.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       d.BranchID,
       LEFT(tt.TransactionType + ' Detail', 255) AS Description,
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
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
JOIN   CBJournalDetails   d  ON j.JournalID = d.JournalID
WHERE  ISNULL(d.Amount,0.0) <> 0.0", _Connection);
            // Every type fills FromDate and ToDate with the journal Date, and FromPeriod and
            // ToPeriod with its Period, so each row covers a single date and period. CreatorID and
            // CreateDate are copied from the journal rather than taken from this run.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 3, intercompany offset on the cashbook side: writes a row only when the
            // detail's group differs from the journal's cashbook group. The ISNULL fallback makes
            // a NULL cashbook group compare equal to the detail group, so such journals never
            // reach this insert, and a NULL detail group also fails the comparison. The amount is
            // negated onto d.CashbookInterCompanyGLID under the cashbook group, which cancels Type
            // 1 there. The detail group is recorded as InterCompanyBalanceSheetGroupID.
            command = new SqlCommand(@"-- Type 3
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.CashbookInterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -d.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Entry InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(j.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID) AS BalanceSheetGroupID,
       d.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
JOIN   CBJournalDetails   d  ON j.JournalID = d.JournalID
WHERE  d.BalanceSheetGroupID <> ISNULL(j.CashbookBalanceSheetGroupID, d.BalanceSheetGroupID)
AND    ISNULL(d.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 4, intercompany offset on the detail side: posts the original sign onto
            // d.InterCompanyGLID under the detail's group, which cancels Type 2 there, and records
            // the cashbook group as the counterpart. Its filter compares directly against
            // j.CashbookBalanceSheetGroupID without ISNULL. A NULL there makes the comparison
            // unknown and excludes the row, so this selects exactly the same rows as Type 3, and
            // the two are written as a pair.
            command = new SqlCommand(@"-- Type 4
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT d.InterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       d.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Detail InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       d.BalanceSheetGroupID,
       j.CashbookBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
JOIN   CBJournalDetails   d  ON j.JournalID = d.JournalID
WHERE  d.BalanceSheetGroupID <> j.CashbookBalanceSheetGroupID
AND    ISNULL(d.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 5, transfer entry side: writes one row per CBJournalTransfers row, posted with
            // its own sign to j.GLID under the transfer's SourceBalanceSheetGroupID. Transfers
            // ignore the journal's CashbookBalanceSheetGroupID and take the group from the
            // transfer row itself. Types 6 to 8 use the same joins, so a journal with no transfer
            // rows contributes nothing to any of them.
            command = new SqlCommand(@"-- Type 5
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT j.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       t.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Transfer Entry', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       t.SourceBalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   CBJournalTransfers t  ON j.JournalID = t.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  ISNULL(t.Amount,0.0) <> 0.0", _Connection);
            // Example: a transfer of 50 from source group S to group B writes +50 under S here and
            // −50 under B in Type 6. When S differs from B, Type 7 adds −50 under S and Type 8
            // adds +50 under B, leaving each group at zero.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 6, transfer detail side: negates the amount onto the transfer row's own account
            // t.GLID, under its BalanceSheetGroupID. When that group equals the source group, this
            // row alone cancels Type 5 within the group.
            command = new SqlCommand(@"-- Type 6
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT t.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -t.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Transfer Detail', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       t.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   CBJournalTransfers t  ON j.JournalID = t.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  ISNULL(t.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 7, intercompany offset for the source group: written only when the transfer's
            // two groups differ. The amount is negated onto t.SourceInterCompanyGLID under the
            // source group, which cancels Type 5, and the other group is recorded as the
            // counterpart. A NULL in either group makes the <> test unknown, so such transfers get
            // neither this row nor a Type 8 row.
            command = new SqlCommand(@"-- Type 7
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT t.SourceInterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -t.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Transfer Entry InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       t.SourceBalanceSheetGroupID,
       t.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   CBJournalTransfers t  ON j.JournalID = t.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  t.BalanceSheetGroupID <> t.SourceBalanceSheetGroupID
AND    ISNULL(t.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 8, intercompany offset for the transfer's own group: uses the same filter as
            // Type 7, so the two are written as a pair. The original sign goes onto
            // t.InterCompanyGLID under t.BalanceSheetGroupID, which cancels Type 6, and the source
            // group is recorded as the counterpart.
            command = new SqlCommand(@"-- Type 8
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT t.InterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       t.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Transfer Detail InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       t.BalanceSheetGroupID,
       t.SourceBalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal          j
JOIN   AI_CBJournalIDs    ii ON j.JournalID = ii.JournalID
JOIN   CBJournalTransfers t  ON j.JournalID = t.JournalID
JOIN   SHTransactionTypes tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  t.BalanceSheetGroupID <> t.SourceBalanceSheetGroupID
AND    ISNULL(t.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 9, receipt entry side: joins each receipt to its distributions on both
            // JournalID and DetailID. A receipt split into several distributions therefore yields
            // one row per distribution, and a receipt with none yields no row. The distribution
            // amount is posted with its own sign to j.GLID under the cashbook group, falling back
            // to the distribution's group as in Type 1. Types 10 to 12 use the same joins, so all
            // four are driven by the same distribution rows.
            command = new SqlCommand(@"-- Type 9
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT j.GLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       rd.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Deposit Entry', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(j.CashbookBalanceSheetGroupID, rd.BalanceSheetGroupID) AS BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal                     j
JOIN   AI_CBJournalIDs               ii ON j.JournalID = ii.JournalID
JOIN   CBJournalReceipts             r  ON j.JournalID = r.JournalID
JOIN   CBJournalReceiptDistributions rd ON r.JournalID = rd.JournalID
                                       AND r.DetailID = rd.DetailID
JOIN   SHTransactionTypes tt ON      j.transactionTypeID = tt.TransactionTypeID
WHERE  ISNULL(rd.Amount,0.0) <> 0.0", _Connection);
            // Example: a receipt whose distributions are 30 and 50 produces two Type 9 rows, +30
            // and +50, rather than a single +80 row. Each one is matched by its own −30 or −50 row
            // in Type 10.
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 10, receipt side: negates each distribution amount onto the receipt's account
            // r.GLID, not an account on the distribution, under the distribution's
            // BalanceSheetGroupID. When there is no cashbook group, or the groups match, this
            // cancels Type 9 within that group.
            command = new SqlCommand(@"-- Type 10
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
       -rd.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Deposit Receipt', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       rd.BalanceSheetGroupID,
       NULL AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal                     j
JOIN   AI_CBJournalIDs               ii ON j.JournalID = ii.JournalID
JOIN   CBJournalReceipts             r  ON j.JournalID = r.JournalID
JOIN   CBJournalReceiptDistributions rd ON r.JournalID = rd.JournalID
                                       AND r.DetailID = rd.DetailID
JOIN   SHTransactionTypes            tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  ISNULL(rd.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 11, intercompany offset under the cashbook group: uses the same filter as Type
            // 3, so it writes a row only when both groups are set and differ. The negated amount
            // goes onto rd.CashbookInterCompanyGLID, which cancels Type 9 under the cashbook
            // group. The group expression has no alias. INSERT…SELECT maps columns by position, so
            // it lands in BalanceSheetGroupID because it is the eighteenth item, and the aliases
            // in every list here are labels only.
            command = new SqlCommand(@"-- Type 11
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT rd.CashbookInterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       -rd.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Deposit Entry InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       ISNULL(j.CashbookBalanceSheetGroupID, rd.BalanceSheetGroupID),
       rd.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal                     j
JOIN   AI_CBJournalIDs               ii ON j.JournalID = ii.JournalID
JOIN   CBJournalReceipts             r  ON j.JournalID = r.JournalID
JOIN   CBJournalReceiptDistributions rd ON r.JournalID = rd.JournalID
                                       AND r.DetailID = rd.DetailID
JOIN   SHTransactionTypes            tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  rd.BalanceSheetGroupID <> ISNULL(j.CashbookBalanceSheetGroupID, rd.BalanceSheetGroupID)
AND    ISNULL(rd.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);

            // Type 12, intercompany offset under the distribution's group: uses the same filter as
            // Type 11, so the two are written as a pair. The original sign goes onto
            // rd.InterCompanyGLID, which cancels Type 10. The counterpart column uses ISNULL with
            // the cashbook group, but because the filter already excludes a NULL cashbook group,
            // the value here is always the journal's own cashbook group.
            command = new SqlCommand(@"-- Type 12
INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID,
                                     ParentModelID, EquipmentID, Amount, TransactionTypeID,
                                     Reference, Date, Period, BranchID,
                                     Description, ContractID, BillToID,
                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
                                     ShipToID, VendorID, SalesRepID, TechnicianID,
                                     FromDate, ToDate, FromPeriod, ToPeriod,
                                     [CreatorID], [CreateDate])
SELECT rd.InterCompanyGLID,
       NULL AS DeptID,
       NULL AS ItemID,
       NULL AS ModelID,
       NULL AS ParentModelID,
       NULL AS EquipmentID,
       rd.Amount,
       j.TransactionTypeID,
       j.JournalNumber AS Reference,
       j.Date,
       j.Period,
       NULL AS BranchID,
       LEFT(tt.TransactionType + ' Deposit Receipt InterCompany', 255) AS Description,
       NULL AS ContractID,
       NULL AS BillToID,
       NULL AS CustomerID,
       NULL AS DivisionID,
       rd.BalanceSheetGroupID,
       ISNULL(j.CashbookBalanceSheetGroupID, rd.BalanceSheetGroupID) AS InterCompanyBalanceSheetGroupID,
       NULL AS ShipToID,
       NULL AS VendorID,
       NULL AS SalesRepID,
       NULL AS TechnicianID,
       j.Date AS FromDate,
       j.Date AS ToDate,
       j.Period AS FromPeriod,
       j.Period AS ToPeriod,
       j.CreatorID,
       j.CreateDate
FROM   CBJournal                     j
JOIN   AI_CBJournalIDs               ii ON j.JournalID = ii.JournalID
JOIN   CBJournalReceipts             r  ON j.JournalID = r.JournalID
JOIN   CBJournalReceiptDistributions rd ON r.JournalID = rd.JournalID
                                       AND r.DetailID = rd.DetailID
JOIN   SHTransactionTypes            tt ON j.transactionTypeID = tt.TransactionTypeID
WHERE  rd.BalanceSheetGroupID <> ISNULL(j.CashbookBalanceSheetGroupID, rd.BalanceSheetGroupID)
AND    ISNULL(rd.Amount,0.0) <> 0.0", _Connection);
            ExecuteNonQuery(command, _regularTimeoutInSeconds);
        }
    }
}
