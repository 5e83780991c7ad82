/*
 * Brings the analytics database up to date from the operational tables in one fixed sequence. A
 * few small tables (collected metrics, service hours, aging details) are emptied and rebuilt each
 * run; every other table only receives source rows whose key is not yet present, and rows already
 * copied are never changed here. Most statements are built as text on the shared cmdTmp variable
 * and run through ExecuteNonQuery with _regularTimeoutInSeconds. Source tables are named bare,
 * while analytics tables are reached through the AnalyticsReference prefix on _Connection. Lookup
 * tables such as makes, warehouses, customers, invoices and equipment are copied before the tables
 * whose rows carry their IDs, and the aging rebuild at the end reads the invoices copied just
 * before it. Any exception along the way is rethrown as a single ApplicationException that carries
 * the text of the last command built.
 */
namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Copies new backing records into the analytics database for the current cycle. progress
        /// may be null, and only a non-null value gets a stage started. oldestFormattedCutoff and
        /// latestFormattedCutoff are concatenated straight into the SQL text, so each must already
        /// be a complete SQL expression, including any quotes it needs. oldestFormattedCutoff is
        /// used only in the invoice window. latestFormattedCutoff bounds both the invoice window
        /// and the aging dates.
        /// </summary>
        private void PushNewBackingRecords(DG.Utils.IProgressIndicator progress, string oldestFormattedCutoff, string latestFormattedCutoff)
        {
            // One variable is reused for every command so that the catch block can report the text
            // of the last command built. It starts as null and is assigned first inside the try,
            // before any statement in the try runs.
            System.Data.SqlClient.SqlCommand cmdTmp = null;

            // Stage 0 is started only when a progress indicator was supplied. The same reference,
            // null or not, is later passed on to PushNewUpdateMergeItems.
            if (progress != null) { progress.InitStage(stageIndex: 0, stageLabel: "Add new backing data records"); }

            // The step is recorded outside the try. A failure while recording it is therefore not
            // wrapped in the ApplicationException built by the catch below.
            RecordProcessStep(stepText: "Push New Backing Records");
            // Everything from here to the final aging insert runs as one ordered sequence. The
            // first exception skips every later statement, including the constraint re-enables
            // further down, and goes straight to the catch.
            try
            {
                // AnalyticsReference is concatenated as the database part of a three-part name,
                // analytics database + ".dbo." + table. Unprefixed names therefore resolve in
                // _Connection's current database, and prefixed names in the analytics one. The
                // metrics table is emptied on every run because the three inserts that follow
                // rebuild its whole contents.
                cmdTmp = new System.Data.SqlClient.SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.aidCollectedMetrics", _Connection);
                // Clearing must come before the metric inserts. Without it each run would append
                // another copy of every metric row, because these inserts have no existence check.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Writes at most one row, stamped with the current server time. No row is written
                // when CORegValues has no entry with that Name, and one row per matching entry
                // when there are several.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.aidCollectedMetrics (MetricName, MetricDate, MetricValue)" + System.Environment.NewLine +
                                             "SELECT 'AccrueOnLastDayOfCycle'," + System.Environment.NewLine +
                                             "       GETDATE()," + System.Environment.NewLine +
                                             "       CONVERT(INTEGER, Value)" + System.Environment.NewLine +
                                             "FROM   CORegValues" + System.Environment.NewLine +
                                             "WHERE  Name = 'AccrueOnLastDayOfCycle'"
                                            , _Connection);
                // CONVERT(INTEGER, Value) fails on a value that is not a whole number, such as
                // "yes" or "1.5". That error ends the whole method through the catch, before any
                // lookup table has been copied.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Produces one row per ReadingDate, counting readings whose MeterSource contains
                // neither "auto" nor "web" anywhere. For example, sources "Manual", "AutoRead" and
                // "web portal" on the same date count 1, provided the collation compares
                // case-insensitively. A NULL MeterSource makes NOT LIKE unknown, so such readings
                // are never counted.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.aidCollectedMetrics(MetricName, MetricDate, MetricValue)" + System.Environment.NewLine +
                                             "SELECT 'ManualMeterReadings'," + System.Environment.NewLine +
                                             "       ReadingDate," + System.Environment.NewLine +
                                             "       COUNT(*) AS ReadingCount" + System.Environment.NewLine +
                                             "FROM   v_MTMeterReadings" + System.Environment.NewLine +
                                             "WHERE  MeterSource NOT LIKE '%auto%'" + System.Environment.NewLine +
                                             "AND    MeterSource NOT LIKE '%web%'" + System.Environment.NewLine +
                                             "GROUP BY ReadingDate"
                                            , _Connection);
                // The v_MTMeterReadings view is read in full on every run, with no date window.
                // The counts therefore cover all history and replace the previous run's counts,
                // which were deleted above.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Counts purchase orders per Date whose Description does not begin with "ILC-".
                // For example, descriptions "ILC-100", "Stock top-up" and "ILC-7" on one day give
                // a count of 1. Orders with a NULL Description drop out of the count, because NOT
                // LIKE on NULL is not true.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.aidCollectedMetrics(MetricName, MetricDate, MetricValue)" + System.Environment.NewLine +
                                             "SELECT 'ManuallyPlacedPOs'," + System.Environment.NewLine +
                                             "       Date," + System.Environment.NewLine +
                                             "       COUNT(*) AS ManualCount" + System.Environment.NewLine +
                                             "FROM   POOrders" + System.Environment.NewLine +
                                             "WHERE  Description NOT LIKE 'ILC-%'" + System.Environment.NewLine +
                                             "GROUP BY Date"
                                          , _Connection);
                // This is the last of the three metric inserts. From here on, every insert guards
                // itself with a LEFT JOIN against the target table, so running it again only adds
                // missing keys.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Anti-join pattern used from here on: the source row is left-joined to the
                // analytics table on its key, and only rows with no match (the joined key IS NULL)
                // are inserted. For example, with source IDs 1, 2 and 3 and analytics IDs 1 and 2,
                // only 3 is inserted.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdTransactionTypes (TransactionTypeID," + System.Environment.NewLine +
                                                         "                                                  TransactionType)" + System.Environment.NewLine +
                                             "SELECT e.TransactionTypeID," + System.Environment.NewLine +
                                             "       e.TransactionType" + System.Environment.NewLine +
                                             "FROM      SHTransactionTypes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.shdTransactionTypes i ON e.TransactionTypeID=i.TransactionTypeID" + System.Environment.NewLine +
                                             "WHERE i.TransactionTypeID IS NULL"
                                           , _Connection);
                // Transaction types go first among the lookups. The aging rebuild at the end
                // inner-joins the source type table, and the invoices copied later carry
                // TransactionTypeID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies contract codes keyed on ContractCodeID. A code already present is not
                // refreshed, even if its text or description changed in the source.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdContractCodes (ContractCodeID, ContractCode, Description)" + System.Environment.NewLine +
                                             "SELECT e.ContractCodeID," + System.Environment.NewLine +
                                             "       e.ContractCode," + System.Environment.NewLine +
                                             "       e.Description" + System.Environment.NewLine +
                                             "FROM      SCContractCodes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdContractCodes a ON e.ContractCodeID=a.ContractCodeID" + System.Environment.NewLine +
                                             "WHERE  a.ContractCodeID IS NULL"
                                           , _Connection);
                // Contract codes are in place before scdContracts is filled further down. Contract
                // rows carry ContractCodeID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies model categories keyed on ModelCategoryID. This runs before icdModels,
                // whose rows carry ModelCategoryID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdModelCategories (ModelCategoryID, ModelCategory, Description)" + System.Environment.NewLine +
                                             "SELECT e.ModelCategoryID," + System.Environment.NewLine +
                                             "       e.ModelCategory," + System.Environment.NewLine +
                                             "       e.Description" + System.Environment.NewLine +
                                             "FROM      ICModelCategories e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdModelCategories a ON e.ModelCategoryID = a.ModelCategoryID" + System.Environment.NewLine +
                                             "WHERE  a.ModelCategoryID IS NULL"
                                           , _Connection);
                // Model categories are now present for the model insert below, which copies
                // ModelCategoryID unchanged.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The key columns are named differently on each side: the source's ShAttributeID
                // is matched to and stored as the analytics AttributeID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdAttributes (AttributeID, AttributeName)" + System.Environment.NewLine +
                                             "SELECT e.ShAttributeID, e.AttributeName" + System.Environment.NewLine +
                                             "FROM      ShAttributes     e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.shdAttributes i ON e.ShAttributeID=i.AttributeID" + System.Environment.NewLine +
                                             "WHERE i.AttributeID IS NULL"
                                           , _Connection);
                // Attributes are copied before equipment custom properties, which carry the same
                // attribute ID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The join matches on all three columns: property ID, equipment ID and attribute
                // ID. When no analytics row agrees on all three, every joined column is NULL, so
                // testing EquipmentID and AttributeID for NULL picks exactly those unmatched rows.
                // For example, source row (5, 10, 2) against an existing analytics row (5, 10, 3)
                // is inserted.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdEquipmentCustomProperties (PropertyID, EquipmentID, AttributeID, TextVal)" + System.Environment.NewLine +
                                             "SELECT e.EquipmentCustomPropertyID, e.EquipmentID, e.ShAttributeID, e.textVal" + System.Environment.NewLine +
                                             "FROM      SCEquipmentCustomProperties     e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdEquipmentCustomProperties i ON e.EquipmentCustomPropertyID=i.PropertyID" + System.Environment.NewLine +
                                             "                                AND e.EquipmentID=i.EquipmentID" + System.Environment.NewLine +
                                             "                                AND e.ShAttributeID=i.AttributeID" + System.Environment.NewLine +
                                             "WHERE i.EquipmentID IS NULL" + System.Environment.NewLine +
                                             "AND   i.AttributeID IS NULL"
                                           , _Connection);
                // Custom properties are copied before scdEquipments further down, so property rows
                // can reference equipment IDs not yet present in the analytics copy at this point.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The inner JOIN to GLAccountTypes takes AccountClass and AccountType from the
                // account's type. An account whose AccountTypeID matches no type row is skipped
                // now and retried on every later run, because its ID stays missing from
                // gldAccounts. Balance is copied once at insert time and not refreshed here.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldAccounts (AccountID," + System.Environment.NewLine +
                                                         "                                                  AccountNumber," + System.Environment.NewLine +
                                                         "                                                  AccountName," + System.Environment.NewLine +
                                                         "                                                  Active," + System.Environment.NewLine +
                                                         "                                                  Balance," + System.Environment.NewLine +
                                                         "                                                  AccountClass," + System.Environment.NewLine +
                                                         "                                                  AccountTypeID," + System.Environment.NewLine +
                                                         "                                                  AccountType)" + System.Environment.NewLine +
                                             "SELECT e.AccountID," + System.Environment.NewLine +
                                             "       e.AccountNumber," + System.Environment.NewLine +
                                             "       e.AccountName," + System.Environment.NewLine +
                                             "       e.Active," + System.Environment.NewLine +
                                             "       e.Balance," + System.Environment.NewLine +
                                             "       t.AccountClass," + System.Environment.NewLine +
                                             "       e.AccountTypeID," + System.Environment.NewLine +
                                             "       t.AccountType" + System.Environment.NewLine +
                                             "FROM      GLAccounts     e" + System.Environment.NewLine +
                                             "JOIN      GLAccountTypes t ON e.AccountTypeID=t.AccountTypeID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.gldAccounts i ON e.AccountID=i.AccountID" + System.Environment.NewLine +
                                             "WHERE i.AccountID IS NULL"
                                           , _Connection);
                // Accounts are copied before balance sheet groups, whose GLReceivableAccountID and
                // GLPayableAccountID hold account IDs.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies balance sheet groups keyed on BalanceSheetGroupID, carrying the
                // receivable and payable account IDs and the IsMainBalanceSheetGroup flag
                // unchanged. The mixed-case column name in the NULL test is resolved according to
                // the database collation.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldBalanceSheetGroups (BalanceSheetGroupID," + System.Environment.NewLine +
                                                         "                                                 BalanceSheetGroupNumber," + System.Environment.NewLine +
                                                         "                                                 BalanceSheetGroupName," + System.Environment.NewLine +
                                                         "                                                 GLReceivableAccountID," + System.Environment.NewLine +
                                                         "                                                 GLPayableAccountID," + System.Environment.NewLine +
                                                         "                                                 IsMainBalanceSheetGroup," + System.Environment.NewLine +
                                                         "                                                 Active)" + System.Environment.NewLine +
                                             "SELECT e.BalanceSheetGroupID," + System.Environment.NewLine +
                                             "       e.BalanceSheetGroupNumber," + System.Environment.NewLine +
                                             "       e.BalanceSheetGroupName," + System.Environment.NewLine +
                                             "       e.GLReceivableAccountID," + System.Environment.NewLine +
                                             "       e.GLPayableAccountID," + System.Environment.NewLine +
                                             "       e.IsMainBalanceSheetGroup," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      GLBalanceSheetGroups e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.gldBalanceSheetGroups a ON e.BalanceSheetGroupID=a.BalanceSheetGroupID" + System.Environment.NewLine +
                                             "WHERE a.BalanceSheetgroupID IS NULL"
                                           , _Connection);
                // Balance sheet groups are the last general-ledger lookup before the inventory
                // makes and models.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies makes keyed on MakeID, with their creator and timestamp columns, for the
                // model insert that follows.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdMakes (MakeID," + System.Environment.NewLine +
                                                         "                                               Make," + System.Environment.NewLine +
                                                         "                                               Description," + System.Environment.NewLine +
                                                         "                                               CreatorID," + System.Environment.NewLine +
                                                         "                                               CreateDate," + System.Environment.NewLine +
                                                         "                                               LastUpdate )" + System.Environment.NewLine +
                                             "SELECT e.MakeID," + System.Environment.NewLine +
                                             "       e.Make," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      ICMakes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdMakes i ON e.MakeID=i.MakeID" + System.Environment.NewLine +
                                             "WHERE  i.MakeID IS NULL"
                                           , _Connection);
                // Makes must exist before models. Each model row stores the MakeID of its make.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies models keyed on ModelID, carrying MakeID and ModelCategoryID from the two
                // lookups inserted above.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdModels (ModelID," + System.Environment.NewLine +
                                                         "                                                Model," + System.Environment.NewLine +
                                                         "                                                Description," + System.Environment.NewLine +
                                                         "                                                MakeID," + System.Environment.NewLine +
                                                         "                                                ModelCategoryID," + System.Environment.NewLine +
                                                         "                                                CreatorID," + System.Environment.NewLine +
                                                         "                                                CreateDate," + System.Environment.NewLine +
                                                         "                                                LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.ModelID," + System.Environment.NewLine +
                                             "       e.Model," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.MakeID," + System.Environment.NewLine +
                                             "       e.ModelCategoryID," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      ICModels e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdModels i ON e.ModelID=i.ModelID" + System.Environment.NewLine +
                                             "WHERE  i.ModelID IS NULL"
                                          , _Connection);
                // Models are in place before equipment. scdEquipments rows carry ModelID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies vendors keyed on VendorID. The source column UpdatorID is stored in the
                // analytics column UpdaterID; the spellings differ, so both names must stay as
                // written. Invoices and Orders are whatever values the source row holds at copy
                // time.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.apdVendors (VendorID," + System.Environment.NewLine +
                                                         "                                                 VendorNumber," + System.Environment.NewLine +
                                                         "                                                 VendorName," + System.Environment.NewLine +
                                                         "                                                 Address," + System.Environment.NewLine +
                                                         "                                                 City," + System.Environment.NewLine +
                                                         "                                                 State," + System.Environment.NewLine +
                                                         "                                                 Zip," + System.Environment.NewLine +
                                                         "                                                 Phone," + System.Environment.NewLine +
                                                         "                                                 Fax," + System.Environment.NewLine +
                                                         "                                                 Contact," + System.Environment.NewLine +
                                                         "                                                 VendorAccountNumber," + System.Environment.NewLine +
                                                         "                                                 Invoices," + System.Environment.NewLine +
                                                         "                                                 Orders," + System.Environment.NewLine +
                                                         "                                                 CreatorID," + System.Environment.NewLine +
                                                         "                                                 UpdaterID," + System.Environment.NewLine +
                                                         "                                                 CreateDate," + System.Environment.NewLine +
                                                         "                                                 LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.VendorID," + System.Environment.NewLine +
                                             "       e.VendorNumber," + System.Environment.NewLine +
                                             "       e.VendorName," + System.Environment.NewLine +
                                             "       e.Address," + System.Environment.NewLine +
                                             "       e.City," + System.Environment.NewLine +
                                             "       e.State," + System.Environment.NewLine +
                                             "       e.Zip," + System.Environment.NewLine +
                                             "       e.Phone," + System.Environment.NewLine +
                                             "       e.Fax," + System.Environment.NewLine +
                                             "       e.Contact," + System.Environment.NewLine +
                                             "       e.VendorAccountNumber," + System.Environment.NewLine +
                                             "       e.Invoices," + System.Environment.NewLine +
                                             "       e.Orders," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.UpdatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      APVendors e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.apdVendors i ON e.VendorID=i.VendorID" + System.Environment.NewLine +
                                             "WHERE  i.VendorID IS NULL"
                                           , _Connection);
                // Vendors have no dependents in this method. Their position in the sequence only
                // matters for when a failure stops the later inserts.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The inner JOIN to MTMeterTypeCategories takes the category name. A meter type
                // whose MeterTypeCategoryID has no category row is not copied and stays missing on
                // later runs until the category appears.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.mtdMeterTypes (MeterTypeID," + System.Environment.NewLine +
                                                         "                                                    MeterType," + System.Environment.NewLine +
                                                         "                                                    Description," + System.Environment.NewLine +
                                                         "                                                    MeterTypeCategoryID," + System.Environment.NewLine +
                                                         "                                                    MeterTypeCategory," + System.Environment.NewLine +
                                                         "                                                    CreatorID," + System.Environment.NewLine +
                                                         "                                                    CreateDate)" + System.Environment.NewLine +
                                             "SELECT e.MeterTypeID," + System.Environment.NewLine +
                                             "       e.MeterType," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.MeterTypeCategoryID," + System.Environment.NewLine +
                                             "       c.MeterTypeCategory," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate" + System.Environment.NewLine +
                                             "FROM      MTMeterTypes          e" + System.Environment.NewLine +
                                             "JOIN      MTMeterTypeCategories c ON e.MeterTypeCategoryID=c.MeterTypeCategoryID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.mtdMeterTypes          i ON e.MeterTypeID=i.MeterTypeID" + System.Environment.NewLine +
                                             "WHERE  i.MeterTypeID IS NULL"
                                           , _Connection);
                // Meter types are copied before mtdMeters near the end, whose rows carry
                // MeterTypeID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies bill codes keyed on BillCodeID, along with the travel base, travel rate
                // and mileage rate values as they stand at copy time.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdBillCodes (BillCodeID," + System.Environment.NewLine +
                                                         "                                                   BillCode," + System.Environment.NewLine +
                                                         "                                                   Description," + System.Environment.NewLine +
                                                         "                                                   TravelBase," + System.Environment.NewLine +
                                                         "                                                   TravelRate," + System.Environment.NewLine +
                                                         "                                                   MileageRate," + System.Environment.NewLine +
                                                         "                                                   CreatorID," + System.Environment.NewLine +
                                                         "                                                   CreateDate," + System.Environment.NewLine +
                                                         "                                                   LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.BillCodeID," + System.Environment.NewLine +
                                             "       e.BillCode," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.TravelBase," + System.Environment.NewLine +
                                             "       e.TravelRate," + System.Environment.NewLine +
                                             "       e.MileageRate," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      SCBillCodes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdBillCodes i ON e.BillCodeID=i.BillCodeID" + System.Environment.NewLine +
                                             "WHERE i.BillCodeID IS NULL"
                                           , _Connection);
                // Bill codes come before contracts and equipment, both of which store BillCodeID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies branches keyed on BranchID. Agents, customers, contracts, invoices and
                // equipment inserted later all carry a BranchID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldBranches (BranchID," + System.Environment.NewLine +
                                                         "                                                  BranchNumber," + System.Environment.NewLine +
                                                         "                                                  BranchName," + System.Environment.NewLine +
                                                         "                                                  Active)" + System.Environment.NewLine +
                                             "SELECT e.BranchID," + System.Environment.NewLine +
                                             "       e.BranchNumber," + System.Environment.NewLine +
                                             "       e.BranchName," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      GLBranches e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.gldBranches i ON e.BranchID=i.BranchID" + System.Environment.NewLine +
                                             "WHERE  i.BranchID IS NULL"
                                           , _Connection);
                // Branches are now present before the agent insert, whose rows carry BranchID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies divisions keyed on DivisionID, including the IsMainDivision flag.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldDivisions (DivisionID, DivisionNumber, DivisionName, IsMainDivision, Active)" + System.Environment.NewLine +
                                             "SELECT e.DivisionID," + System.Environment.NewLine +
                                             "       e.DivisionNumber," + System.Environment.NewLine +
                                             "       e.DivisionName," + System.Environment.NewLine +
                                             "       e.IsMainDivision," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      GLDivisions e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.gldDivisions a ON e.DivisionID=a.DivisionID" + System.Environment.NewLine +
                                             "WHERE a.DivisionID IS NULL"
                                           , _Connection);
                // Divisions are the last lookup copied before the agent block, which needs its
                // foreign key suspended around the insert.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Sigh, circular references with manager.id as manager == agent; disable the FK check and re-enable when done
                cmdTmp = new System.Data.SqlClient.SqlCommand("ALTER TABLE shdAgents NOCHECK CONSTRAINT FK_shdAgents_ManagerID_shdAgents", _ConnectionDA);
                // The ALTER goes over _ConnectionDA, not _Connection, and the table name has no
                // AnalyticsReference prefix. It therefore acts on shdAgents in the database that
                // _ConnectionDA points to.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The IsSalesRep and IsTechnician flags come from the matching ARSalesReps and
                // SCTechnicians rows' Active value, or 0 when the agent has no such row. For
                // example, an agent with an inactive technician row and no sales rep row gets 0
                // and 0. PayRate and BurdenRate fall back to 0 when PREmployees has no row for
                // that AgentID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdAgents (AgentID," + System.Environment.NewLine +
                                                         "                                                AgentNumber," + System.Environment.NewLine +
                                                         "                                                FirstName," + System.Environment.NewLine +
                                                         "                                                LastName," + System.Environment.NewLine +
                                                         "                                                PrefFullName," + System.Environment.NewLine +
                                                         "                                                BranchID," + System.Environment.NewLine +
                                                         "                                                Active," + System.Environment.NewLine +
                                                         "                                                IsSalesRep," + System.Environment.NewLine +
                                                         "                                                IsTechnician," + System.Environment.NewLine +
                                                         "                                                IsManager," + System.Environment.NewLine +
                                                         "                                                ManagerID," + System.Environment.NewLine +
                                                         "                                                PayRate," + System.Environment.NewLine +
                                                         "                                                BurdenRate," + System.Environment.NewLine +
                                                         "                                                UserID," + System.Environment.NewLine +
                                                         "                                                CreatorID," + System.Environment.NewLine +
                                                         "                                                UpdaterID," + System.Environment.NewLine +
                                                         "                                                CreateDate," + System.Environment.NewLine +
                                                         "                                                LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.AgentID," + System.Environment.NewLine +
                                             "       e.AgentNumber," + System.Environment.NewLine +
                                             "       e.FirstName," + System.Environment.NewLine +
                                             "       e.LastName," + System.Environment.NewLine +
                                             "       e.PrefFullName," + System.Environment.NewLine +
                                             "       e.BranchID," + System.Environment.NewLine +
                                             "       e.Active," + System.Environment.NewLine +
                                             "       ISNULL(sr.Active, 0) AS IsSalesRep," + System.Environment.NewLine +
                                             "       ISNULL(tc.Active, 0) AS IsTechnician," + System.Environment.NewLine +
                                             "       e.IsManager," + System.Environment.NewLine +
                                             "       e.ManagerID," + System.Environment.NewLine +
                                             "       ISNULL(p.PayRate, 0) AS PayRate," + System.Environment.NewLine +
                                             "       ISNULL(p.BurdenRate, 0) AS BurdenRate," + System.Environment.NewLine +
                                             "       e.UserID," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.UpdatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM       SHAgents e" + System.Environment.NewLine +
                                             "LEFT JOIN  PREmployees p ON e.AgentID=p.EmployeeID" + System.Environment.NewLine +
                                             "LEFT JOIN ( SELECT SalesRepID, Active FROM ARSalesReps ) sr ON e.AgentID=sr.SalesRepID" + System.Environment.NewLine +
                                             "LEFT JOIN ( SELECT TechnicianID, Active FROM SCTechnicians ) tc ON e.AgentID=tc.TechnicianID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.shdAgents i ON e.AgentID=i.AgentID" + System.Environment.NewLine +
                                             "WHERE  i.AgentID IS NULL"
                                           , _Connection);
                // All new agents go in with one statement while the manager check is off. Agents
                // whose ManagerID points to another agent in the same batch are stored even though
                // that manager row does not exist yet when the row is written.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Re-enables the manager check over the same _ConnectionDA connection used to
                // disable it. If the agent insert above threw, control is already in the outer
                // catch and this statement never runs.
                cmdTmp = new System.Data.SqlClient.SqlCommand("ALTER TABLE shdAgents CHECK CONSTRAINT FK_shdAgents_ManagerID_shdAgents", _ConnectionDA);
                // reThrowException: true is passed so that a failure of this step reaches the
                // local catch. There it is logged as a warning and the run carries on with
                // contacts, instead of aborting the whole stage.
                try { ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds, reThrowException: true); } catch { RecordInformationalText(information: "Warning: could not re-enable the Agent-Manager linkage check on the [shdAgents] table -- could be corrupt data!"); }

                // Copies contacts keyed on ContactID. Here, unlike the vendor and agent inserts,
                // the analytics column is spelled UpdatorID like the source.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.cmdContacts(ContactID," + System.Environment.NewLine +
                                                         "                                                ContactNumber," + System.Environment.NewLine +
                                                         "                                                LastName," + System.Environment.NewLine +
                                                         "                                                FirstName," + System.Environment.NewLine +
                                                         "                                                PrefFullName," + System.Environment.NewLine +
                                                         "                                                Address," + System.Environment.NewLine +
                                                         "                                                City," + System.Environment.NewLine +
                                                         "                                                State," + System.Environment.NewLine +
                                                         "                                                Zip," + System.Environment.NewLine +
                                                         "                                                Country," + System.Environment.NewLine +
                                                         "                                                Phone1," + System.Environment.NewLine +
                                                         "                                                Fax," + System.Environment.NewLine +
                                                         "                                                Email," + System.Environment.NewLine +
                                                         "                                                CreatorID," + System.Environment.NewLine +
                                                         "                                                UpdatorID," + System.Environment.NewLine +
                                                         "                                                CreateDate," + System.Environment.NewLine +
                                                         "                                                LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.ContactID," + System.Environment.NewLine +
                                             "       e.ContactNumber," + System.Environment.NewLine +
                                             "       e.LastName," + System.Environment.NewLine +
                                             "       e.FirstName," + System.Environment.NewLine +
                                             "       e.PrefFullName," + System.Environment.NewLine +
                                             "       e.Address," + System.Environment.NewLine +
                                             "       e.City," + System.Environment.NewLine +
                                             "       e.State," + System.Environment.NewLine +
                                             "       e.Zip," + System.Environment.NewLine +
                                             "       e.Country," + System.Environment.NewLine +
                                             "       e.Phone1," + System.Environment.NewLine +
                                             "       e.Fax," + System.Environment.NewLine +
                                             "       e.Email," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.UpdatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      CMContacts e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.cmdContacts i ON e.ContactID=i.ContactID" + System.Environment.NewLine +
                                             "WHERE  i.ContactID IS NULL"
                                           , _Connection);
                // Contacts are copied before customers, whose ARContactID holds a contact ID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The source table GLDepts feeds the analytics table gldDepartments, matched on
                // DeptID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldDepartments (DeptID," + System.Environment.NewLine +
                                                         "                                               DeptNumber," + System.Environment.NewLine +
                                                         "                                               DeptName," + System.Environment.NewLine +
                                                         "                                               Active)" + System.Environment.NewLine +
                                             "SELECT e.DeptID," + System.Environment.NewLine +
                                             "       e.DeptNumber," + System.Environment.NewLine +
                                             "       e.DeptName," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      GLDepts e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.gldDepartments i ON e.DeptID=i.DeptID" + System.Environment.NewLine +
                                             "WHERE  i.DeptID IS NULL"
                                           , _Connection);
                // Departments precede sales codes. Each sales code carries a SalesDeptID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies sales codes keyed on SalesCodeID, keeping SalesDeptID unchanged.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdSalesCodes (SalesCodeID," + System.Environment.NewLine +
                                                         "                                               SalesCode," + System.Environment.NewLine +
                                                         "                                               SalesDeptID)" + System.Environment.NewLine +
                                             "SELECT e.SalesCodeID," + System.Environment.NewLine +
                                             "       e.SalesCode," + System.Environment.NewLine +
                                             "       e.SalesDeptID" + System.Environment.NewLine +
                                             "FROM      ICSalesCodes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdSalesCodes a ON e.SalesCodeID=a.SalesCodeID" + System.Environment.NewLine +
                                             "WHERE a.SalesCodeID IS NULL"
                                           , _Connection);
                // This is the last simple lookup before control passes to PushNewUpdateMergeItems.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Receives the same progress reference, which may be null. If this call throws,
                // the catch attaches cmdTmp's text, which is still the sales-code insert.
                PushNewUpdateMergeItems(progress: progress);

                // Copies tax authorities keyed on TaxAuthorityID, along with their Active flag.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdTaxAuthorities (TaxAuthorityID," + System.Environment.NewLine +
                                                         "                                                        TaxAuthority," + System.Environment.NewLine +
                                                         "                                                        Description," + System.Environment.NewLine +
                                                         "                                                        Active)" + System.Environment.NewLine +
                                             "SELECT e.TaxAuthorityID," + System.Environment.NewLine +
                                             "       e.TaxAuthority," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      SHTaxAuthorities e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.shdTaxAuthorities i ON e.TaxAuthorityID=i.TaxAuthorityID" + System.Environment.NewLine +
                                             "WHERE  i.TaxAuthorityID IS NULL"
                                           , _Connection);
                // Tax authorities come right before tax codes in the sequence.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies tax codes keyed on TaxCodeID. Customers and contracts inserted below
                // store TaxCodeID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdTaxCodes (TaxCodeID," + System.Environment.NewLine +
                                                         "                                                  TaxCode," + System.Environment.NewLine +
                                                         "                                                  Description," + System.Environment.NewLine +
                                                         "                                                  Active)" + System.Environment.NewLine +
                                             "SELECT e.TaxCodeID," + System.Environment.NewLine +
                                             "       e.TaxCode," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      SHTaxCodes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.shdTaxCodes i ON e.TaxCodeID=i.TaxCodeID" + System.Environment.NewLine +
                                             "WHERE  i.TaxCodeID IS NULL"
                                           , _Connection);
                // Tax codes are now present before the customer and contract inserts.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies warehouses keyed on WarehouseID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdWarehouses (WarehouseID," + System.Environment.NewLine +
                                                         "                                                    Warehouse," + System.Environment.NewLine +
                                                         "                                                    Description," + System.Environment.NewLine +
                                                         "                                                    Active)" + System.Environment.NewLine +
                                             "SELECT e.WarehouseID," + System.Environment.NewLine +
                                             "       e.Warehouse," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM       ICWarehouses e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdWarehouses i ON e.WarehouseID=i.WarehouseID" + System.Environment.NewLine +
                                             "WHERE  i.WarehouseID IS NULL"
                                           , _Connection);
                // Warehouses must go in before bins, since each bin row stores its WarehouseID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies bins keyed on BinID, carrying WarehouseID. Equipment inserted later
                // stores BinID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.icdBins (BinID," + System.Environment.NewLine +
                                                         "                                              Bin," + System.Environment.NewLine +
                                                         "                                              Description," + System.Environment.NewLine +
                                                         "                                              WarehouseID," + System.Environment.NewLine +
                                                         "                                              Active)" + System.Environment.NewLine +
                                             "SELECT e.BinID," + System.Environment.NewLine +
                                             "       e.Bin," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.WarehouseID," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM       ICBins e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.icdBins i ON e.BinID=i.BinID" + System.Environment.NewLine +
                                             "WHERE  i.BinID IS NULL"
                                           , _Connection);
                // The next statement runs through the other ExecuteNonQuery overload, which takes
                // raw SQL and inAnalytics: true. It does not touch cmdTmp, so a failure there is
                // reported with the bin insert's text.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Sigh, need to disable to reduce overhead (but will re-enable after if all good)
                ExecuteNonQuery(sql: "ALTER TABLE dbo.ardCustomers NOCHECK CONSTRAINT ALL", inAnalytics: true);

                // Each new customer's ParentCustomerID is the customer named by its LocationID, or
                // itself. For example, customer 50 with LocationID 12, where customer 12 exists,
                // gets 12; with a NULL LocationID it gets 50. eInfoEnabled is 1 only when a
                // feature row with Features above 0 exists. eInfoUsers counts that customer's web
                // users, or 0. In SQL Server, SUBSTRING(e.Address, 0, 64) keeps the first 63
                // characters, so a 100-character address is cut to 63.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.ardCustomers (CustomerID," + System.Environment.NewLine +
                                                         "                                                   CustomerType," + System.Environment.NewLine +
                                                         "                                                   Address," + System.Environment.NewLine +
                                                         "                                                   City," + System.Environment.NewLine +
                                                         "                                                   State," + System.Environment.NewLine +
                                                         "                                                   Zip," + System.Environment.NewLine +
                                                         "                                                   Country," + System.Environment.NewLine +
                                                         "                                                   Phone1," + System.Environment.NewLine +
                                                         "                                                   Email," + System.Environment.NewLine +
                                                         "                                                   Fax," + System.Environment.NewLine +
                                                         "                                                   EIN," + System.Environment.NewLine +
                                                         "                                                   ARContactID," + System.Environment.NewLine +
                                                         "                                                   BillToID," + System.Environment.NewLine +
                                                         "                                                   LocationID," + System.Environment.NewLine +
                                                         "                                                   CustomerNumber," + System.Environment.NewLine +
                                                         "                                                   CustomerName," + System.Environment.NewLine +
                                                         "                                                   ParentCustomerID," + System.Environment.NewLine +
                                                         "                                                   SalesRepID," + System.Environment.NewLine +
                                                         "                                                   TaxCodeID," + System.Environment.NewLine +
                                                         "                                                   Invoices," + System.Environment.NewLine +
                                                         "                                                   Orders," + System.Environment.NewLine +
                                                         "                                                   ShipTo," + System.Environment.NewLine +
                                                         "                                                   BranchID," + System.Environment.NewLine +
                                                         "                                                   TechnicianID," + System.Environment.NewLine +
                                                         "                                                   Active," + System.Environment.NewLine +
                                                         "                                                   eInfoEnabled," + System.Environment.NewLine +
                                                         "                                                   eInfoUsers," + System.Environment.NewLine +
                                                         "                                                   Unapplied," + System.Environment.NewLine +
                                                         "                                                   CreatorID," + System.Environment.NewLine +
                                                         "                                                   CreateDate," + System.Environment.NewLine +
                                                         "                                                   UpdaterID," + System.Environment.NewLine +
                                                         "                                                   LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.CustomerID," + System.Environment.NewLine +
                                             "       t.CustomerType," + System.Environment.NewLine +
                                             "       SUBSTRING(e.Address, 0, 64)," + System.Environment.NewLine +
                                             "       e.City," + System.Environment.NewLine +
                                             "       e.State," + System.Environment.NewLine +
                                             "       e.Zip," + System.Environment.NewLine +
                                             "       e.Country," + System.Environment.NewLine +
                                             "       e.Phone1," + System.Environment.NewLine +
                                             "       e.Email," + System.Environment.NewLine +
                                             "       e.Fax," + System.Environment.NewLine +
                                             "       e.EIN," + System.Environment.NewLine +
                                             "       e.ARContactID," + System.Environment.NewLine +
                                             "       e.BillToID," + System.Environment.NewLine +
                                             "       e.LocationID," + System.Environment.NewLine +
                                             "       e.CustomerNumber," + System.Environment.NewLine +
                                             "       e.CustomerName," + System.Environment.NewLine +
                                             "       ISNULL(p.CustomerID, e.CustomerID)," + System.Environment.NewLine +
                                             "       e.SalesRepID," + System.Environment.NewLine +
                                             "       e.TaxCodeID," + System.Environment.NewLine +
                                             "       e.Invoices," + System.Environment.NewLine +
                                             "       e.Orders," + System.Environment.NewLine +
                                             "       e.ShipTo," + System.Environment.NewLine +
                                             "       e.BranchID," + System.Environment.NewLine +
                                             "       e.TechnicianID," + System.Environment.NewLine +
                                             "       e.Active," + System.Environment.NewLine +
                                             "       CASE WHEN ISNULL(en.Features,0) > 0 THEN 1 ELSE 0 END," + System.Environment.NewLine +
                                             "       ISNULL(eu.eInfoUsers,0)," + System.Environment.NewLine +
                                             "       e.Unapplied," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.UpdatorID," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      ARCustomers           e" + System.Environment.NewLine +
                                             "LEFT JOIN WebARCustomerFeatures en ON e.CustomerID = en.CustomerID" + System.Environment.NewLine +
                                             "LEFT JOIN ARCustomerTypes       t  ON e.CustomerTypeID=t.CustomerTypeID" + System.Environment.NewLine +
                                             "LEFT JOIN ARCustomers           p  ON e.LocationID=p.CustomerID" + System.Environment.NewLine +
                                             "LEFT JOIN ( SELECT CustomerID," + System.Environment.NewLine +
                                             "                         COUNT(WebARCustomerID) AS eInfoUsers" + System.Environment.NewLine +
                                             "                  FROM   WebARCustomersUsers" + System.Environment.NewLine +
                                             "                  GROUP BY CustomerID" + System.Environment.NewLine +
                                             "          )                     eu ON e.CustomerID=eu.CustomerID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.ardCustomers i ON e.CustomerID=i.CustomerID" + System.Environment.NewLine +
                                             "WHERE  i.CustomerID IS NULL" + System.Environment.NewLine +
                                             "ORDER BY e.CustomerID"
                                          , _Connection);
                // While this insert runs, ardCustomers constraints are switched off. If it throws,
                // the catch is reached and the re-enable and check statements below are skipped.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Sigh, see note above on disable..
                ExecuteNonQuery(sql: "ALTER TABLE dbo.ardCustomers CHECK CONSTRAINT ALL", inAnalytics: true);
                // ALTER TABLE ... CHECK CONSTRAINT without WITH CHECK turns the constraints back
                // on for future writes but does not re-validate rows already inserted. DBCC
                // CHECKCONSTRAINTS is the step that scans ardCustomers and reports violating rows.
                // This call goes through the non-query overload, which does not read a result set.
                ExecuteNonQuery(sql: "DBCC CHECKCONSTRAINTS(ardCustomers)", inAnalytics: true);

                // ardCustomers.OnHoldCode & .Term wasn't intended to stay saved - update with joins; also need oldest order (from Orders table) for Loyalty Year resets
                cmdTmp = new System.Data.SqlClient.SqlCommand("UPDATE c" + System.Environment.NewLine +
                                             "SET    OnHoldCode = ISNULL(shh.OnHoldCode, '')," + System.Environment.NewLine +
                                             "       FirstSODate = (SELECT TOP 1 so.Date" + System.Environment.NewLine +
                                             "                      FROM   SOOrders so" + System.Environment.NewLine +
                                             "                      WHERE  so.CustomerID = c.CustomerID" + System.Environment.NewLine +
                                             "                      ORDER BY so.Date ASC)," + System.Environment.NewLine +
                                             "       Term = ISNULL(sht.Term, '')" + System.Environment.NewLine +
                                             "FROM            " + AnalyticsReference + ".dbo.ardCustomers c" + System.Environment.NewLine +
                                             "LEFT JOIN ARCustomers   a   ON a.CustomerID = c.CustomerID" + System.Environment.NewLine +
                                             "LEFT JOIN ShOnHoldCodes shh ON shh.OnHoldCodeID = a.OnHoldCodeID" + System.Environment.NewLine +
                                             "LEFT JOIN ShTerms       sht on sht.TermID = a.TermID" + System.Environment.NewLine
                                          , _Connection);
                // The update has no WHERE clause, so every ardCustomers row is refreshed on each
                // run, not only the ones just inserted. It must follow the insert so that new
                // customers are covered. A customer with no on-hold code or term gets an empty
                // string. A customer with no sales orders gets NULL for FirstSODate, because the
                // subquery returns no row.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies termination codes keyed on TerminationCodeID. This runs before contracts,
                // which store TerminationCodeID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdTerminationCodes (TerminationCodeID,TerminationCode,Description,Active)" + System.Environment.NewLine +
                                             "SELECT e.TerminationCodeID," + System.Environment.NewLine +
                                             "       e.TerminationCode," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.Active" + System.Environment.NewLine +
                                             "FROM      scTerminationCodes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdTerminationCodes a ON e.TerminationCodeID=a.TerminationCodeID" + System.Environment.NewLine +
                                             "WHERE  a.TerminationCodeID IS NULL"
                                           , _Connection);
                // Termination codes are now present before scdContracts is filled.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // SCBillingCycles is joined twice, as bbc for the base cycle and obc for the
                // overage cycle, so each cycle ID gets its own name. Either name is NULL when its
                // ID matches no cycle. BillGroup and BillGroupDescription come from the contract's
                // bill group, or NULL when BillGroupID matches no GroupID.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdContracts (ContractID," + System.Environment.NewLine +
                                                         "                                                   ContractNumber," + System.Environment.NewLine +
                                                         "                                                   ContractMajor," + System.Environment.NewLine +
                                                         "                                                   CustomerID," + System.Environment.NewLine +
                                                         "                                                   BillToID," + System.Environment.NewLine +
                                                         "                                                   TerminationCodeID," + System.Environment.NewLine +
                                                         "                                                   ContractCodeID," + System.Environment.NewLine +
                                                         "                                                   BillCodeID," + System.Environment.NewLine +
                                                         "                                                   TaxCodeID," + System.Environment.NewLine +
                                                         "                                                   BillGroup," + System.Environment.NewLine +
                                                         "                                                   BillGroupDescription," + System.Environment.NewLine +
                                                         "                                                   StartDate," + System.Environment.NewLine +
                                                         "                                                   ExpDate," + System.Environment.NewLine +
                                                         "                                                   SumIndividualBaseRates," + System.Environment.NewLine +
                                                         "                                                   BaseRate," + System.Environment.NewLine +
                                                         "                                                   CoveredCopies," + System.Environment.NewLine +
                                                         "                                                   MiscChargeAmount," + System.Environment.NewLine +
                                                         "                                                   MiscChargeTaxFlag," + System.Environment.NewLine +
                                                         "                                                   MiscChargeDescription," + System.Environment.NewLine +
                                                         "                                                   MiscChargeGLID," + System.Environment.NewLine +
                                                         "                                                   MiscChargeDeptID," + System.Environment.NewLine +
                                                         "                                                   Bill," + System.Environment.NewLine +
                                                         "                                                   BranchID," + System.Environment.NewLine +
                                                         "                                                   SalesRepID," + System.Environment.NewLine +
                                                         "                                                   Billed," + System.Environment.NewLine +
                                                         "                                                   BaseBillingCycleID," + System.Environment.NewLine +
                                                         "                                                   BaseBillingCycle," + System.Environment.NewLine +
                                                         "                                                   BaseArrears," + System.Environment.NewLine +
                                                         "                                                   BaseNextBillingDate," + System.Environment.NewLine +
                                                         "                                                   BaseLastBillingDate," + System.Environment.NewLine +
                                                         "                                                   OverageBillingCycleID," + System.Environment.NewLine +
                                                         "                                                   OverageBillingCycle," + System.Environment.NewLine +
                                                         "                                                   OverageNextBillingDate," + System.Environment.NewLine +
                                                         "                                                   OverageLastBillingDate," + System.Environment.NewLine +
                                                         "                                                   Active," + System.Environment.NewLine +
                                                         "                                                   BSABillForServices," + System.Environment.NewLine +
                                                         "                                                   UnearnedBalance," + System.Environment.NewLine +
                                                         "                                                   Accrual," + System.Environment.NewLine +
                                                         "                                                   Terminated," + System.Environment.NewLine +
                                                         "                                                   Activated," + System.Environment.NewLine +
                                                         "                                                   Renewed," + System.Environment.NewLine +
                                                         "                                                   BaseNextAccrualDate," + System.Environment.NewLine +
                                                         "                                                   BaseLastAccrualDate," + System.Environment.NewLine +
                                                         "                                                   BaseAccrualCycleID," + System.Environment.NewLine +
                                                         "                                                   BaseAccruedThruDate," + System.Environment.NewLine +
                                                         "                                                   BaseBilledThruDate," + System.Environment.NewLine +
                                                         "                                                   CreatorID," + System.Environment.NewLine +
                                                         "                                                   CreateDate," + System.Environment.NewLine +
                                                         "                                                   LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.ContractID," + System.Environment.NewLine +
                                             "       e.ContractNumber," + System.Environment.NewLine +
                                             "       e.ContractMajor," + System.Environment.NewLine +
                                             "       e.CustomerID," + System.Environment.NewLine +
                                             "       e.BillToID," + System.Environment.NewLine +
                                             "       e.TerminationCodeID," + System.Environment.NewLine +
                                             "       e.ContractCodeID," + System.Environment.NewLine +
                                             "       e.BillCodeID," + System.Environment.NewLine +
                                             "       e.TaxCodeID," + System.Environment.NewLine +
                                             "       g.BillGroup," + System.Environment.NewLine +
                                             "       g.Description," + System.Environment.NewLine +
                                             "       e.StartDate," + System.Environment.NewLine +
                                             "       e.ExpDate," + System.Environment.NewLine +
                                             "       e.SumIndividualBaseRates," + System.Environment.NewLine +
                                             "       e.BaseRate," + System.Environment.NewLine +
                                             "       e.CoveredCopies," + System.Environment.NewLine +
                                             "       e.MiscChargeAmount," + System.Environment.NewLine +
                                             "       e.MiscChargeTaxFlag," + System.Environment.NewLine +
                                             "       e.MiscChargeDescription," + System.Environment.NewLine +
                                             "       e.MiscChargeGLID," + System.Environment.NewLine +
                                             "       e.MiscChargeDeptID," + System.Environment.NewLine +
                                             "       e.Bill," + System.Environment.NewLine +
                                             "       e.BranchID," + System.Environment.NewLine +
                                             "       e.SalesRepID," + System.Environment.NewLine +
                                             "       e.Billed," + System.Environment.NewLine +
                                             "       e.BaseBillingCycleID," + System.Environment.NewLine +
                                             "       bbc.BillingCycle," + System.Environment.NewLine +
                                             "       e.BaseArrears," + System.Environment.NewLine +
                                             "       e.BaseNextBillingDate," + System.Environment.NewLine +
                                             "       e.BaseLastBillingDate," + System.Environment.NewLine +
                                             "       e.OverageBillingCycleID," + System.Environment.NewLine +
                                             "       obc.BillingCycle," + System.Environment.NewLine +
                                             "       e.OverageNextBillingDate," + System.Environment.NewLine +
                                             "       e.OverageLastBillingDate," + System.Environment.NewLine +
                                             "       e.Active," + System.Environment.NewLine +
                                             "       e.BSABillForServices," + System.Environment.NewLine +
                                             "       e.UnearnedBalance," + System.Environment.NewLine +
                                             "       e.Accrual," + System.Environment.NewLine +
                                             "       e.Terminated," + System.Environment.NewLine +
                                             "       e.Activated," + System.Environment.NewLine +
                                             "       e.Renewed," + System.Environment.NewLine +
                                             "       e.BaseNextAccrualDate," + System.Environment.NewLine +
                                             "       e.BaseLastAccrualDate," + System.Environment.NewLine +
                                             "       e.BaseAccrualCycleID," + System.Environment.NewLine +
                                             "       e.BaseAccruedThruDate," + System.Environment.NewLine +
                                             "       e.BaseBilledThruDate," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM      SCContracts          e" + System.Environment.NewLine +
                                             "LEFT JOIN SCContractBillGroups g   ON e.BillGroupID=g.GroupID" + System.Environment.NewLine +
                                             "LEFT JOIN SCBillingCycles      bbc ON e.BaseBillingCycleID=bbc.BillingCycleID" + System.Environment.NewLine +
                                             "LEFT JOIN SCBillingCycles      obc ON e.OverageBillingCycleID=obc.BillingCycleID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdContracts i ON e.ContractID=i.ContractID" + System.Environment.NewLine +
                                             "WHERE  i.ContractID IS NULL"
                                           , _Connection);
                // Contracts are copied after customers, contract codes, bill codes, tax codes,
                // branches and termination codes, all of whose IDs they carry.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Only invoices created strictly after oldestFormattedCutoff and at or before
                // latestFormattedCutoff are copied. A row created exactly at the oldest cutoff is
                // left out, and one created exactly at the latest cutoff is taken. Consecutive
                // runs that share a boundary therefore pick such a row once. ShipToID falls back
                // to the CustomerID when LocationID is NULL.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.ardInvoices (InvoiceID," + System.Environment.NewLine +
                                                         "                                   InvoiceNumber," + System.Environment.NewLine +
                                                         "                                   Type," + System.Environment.NewLine +
                                                         "                                   CustomerID," + System.Environment.NewLine +
                                                         "                                   BillToID," + System.Environment.NewLine +
                                                         "                                   ShipToID," + System.Environment.NewLine +
                                                         "                                   BranchID," + System.Environment.NewLine +
                                                         "                                   Total," + System.Environment.NewLine +
                                                         "                                   Tax," + System.Environment.NewLine +
                                                         "                                   Date," + System.Environment.NewLine +
                                                         "                                   DueDate," + System.Environment.NewLine +
                                                         "                                   Due," + System.Environment.NewLine +
                                                         "                                   VOID," + System.Environment.NewLine +
                                                         "                                   TransactionTypeID," + System.Environment.NewLine +
                                                         "                                   CreateDate," + System.Environment.NewLine +
                                                         "                                   CreatorID)" + System.Environment.NewLine +
                                             "SELECT e.InvoiceID," + System.Environment.NewLine +
                                             "       e.InvoiceNumber," + System.Environment.NewLine +
                                             "       e.Type," + System.Environment.NewLine +
                                             "       e.CustomerID," + System.Environment.NewLine +
                                             "       e.BillToID," + System.Environment.NewLine +
                                             "       ISNULL(e.LocationID, e.CustomerID)," + System.Environment.NewLine +
                                             "       e.BranchID," + System.Environment.NewLine +
                                             "       e.Total," + System.Environment.NewLine +
                                             "       e.Tax," + System.Environment.NewLine +
                                             "       e.Date," + System.Environment.NewLine +
                                             "       e.DueDate," + System.Environment.NewLine +
                                             "       e.Due," + System.Environment.NewLine +
                                             "       e.VOID," + System.Environment.NewLine +
                                             "       e.TransactionTypeID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.CreatorID" + System.Environment.NewLine +
                                             "FROM       ARInvoices e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.ardInvoices a ON e.InvoiceID = a.InvoiceID" + System.Environment.NewLine +
                                             "WHERE a.InvoiceID IS NULL" + System.Environment.NewLine +
                                             "AND   e.CreateDate>  " + oldestFormattedCutoff + System.Environment.NewLine +
                                             "AND   e.CreateDate <= " + latestFormattedCutoff
                                           , _Connection);
                // Invoices must be copied before the aging rebuild. That query left-joins
                // ardInvoices to decide which invoice-type aging rows to keep.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Location holds the CustomerNumber of the location customer, or of the owning
                // customer when LocationID is NULL. For example, equipment with CustomerID 7 and
                // no LocationID gets customer 7's number. LeaseNumber is NULL when LeaseID matches
                // no SCContractLeases row.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdEquipments (EquipmentID," + System.Environment.NewLine +
                                                         "                                                    EquipmentNumber," + System.Environment.NewLine +
                                                         "                                                    ModelID," + System.Environment.NewLine +
                                                         "                                                    ItemID," + System.Environment.NewLine +
                                                         "                                                    SerialNumber," + System.Environment.NewLine +
                                                         "                                                    CustomerID," + System.Environment.NewLine +
                                                         "                                                    BillToID," + System.Environment.NewLine +
                                                         "                                                    BillCodeID," + System.Environment.NewLine +
                                                         "                                                    LocationID," + System.Environment.NewLine +
                                                         "                                                    Location," + System.Environment.NewLine +
                                                         "                                                    TechnicianID," + System.Environment.NewLine +
                                                         "                                                    BranchID," + System.Environment.NewLine +
                                                         "                                                    BinID," + System.Environment.NewLine +
                                                         "                                                    LeaseNumber," + System.Environment.NewLine +
                                                         "                                                    InstallDate," + System.Environment.NewLine +
                                                         "                                                    CreatorID," + System.Environment.NewLine +
                                                         "                                                    CreateDate," + System.Environment.NewLine +
                                                         "                                                    LastUpdate)" + System.Environment.NewLine +
                                             "SELECT e.EquipmentID," + System.Environment.NewLine +
                                             "       e.EquipmentNumber," + System.Environment.NewLine +
                                             "       e.ModelID," + System.Environment.NewLine +
                                             "       e.ItemID," + System.Environment.NewLine +
                                             "       e.SerialNumber," + System.Environment.NewLine +
                                             "       e.CustomerID," + System.Environment.NewLine +
                                             "       e.BillToID," + System.Environment.NewLine +
                                             "       e.BillCodeID," + System.Environment.NewLine +
                                             "       ISNULL(e.LocationID, e.CustomerID)," + System.Environment.NewLine +
                                             "       c.CustomerNumber," + System.Environment.NewLine +
                                             "       e.TechnicianID," + System.Environment.NewLine +
                                             "       e.BranchID," + System.Environment.NewLine +
                                             "       e.BinID," + System.Environment.NewLine +
                                             "       l.LeaseNumber," + System.Environment.NewLine +
                                             "       e.InstallDate," + System.Environment.NewLine +
                                             "       e.CreatorID," + System.Environment.NewLine +
                                             "       e.CreateDate," + System.Environment.NewLine +
                                             "       e.LastUpdate" + System.Environment.NewLine +
                                             "FROM       SCEquipments     e" + System.Environment.NewLine +
                                             "LEFT JOIN  SCContractLeases l ON e.LeaseID=l.ContractLeaseID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdEquipments     i ON e.EquipmentID=i.EquipmentID" + System.Environment.NewLine +
                                             "LEFT JOIN ARCustomers       c ON c.CustomerID = ISNULL(e.LocationID, e.CustomerID)" + System.Environment.NewLine +
                                             "WHERE  i.EquipmentID IS NULL"
                                           , _Connection);
                // Equipment is copied after models, bill codes, branches and bins, and before
                // contract details, which store EquipmentID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies contract detail lines keyed on ContractDetailID, carrying ContractID and
                // EquipmentID from the two inserts above.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdContractDetails(ContractDetailID," + System.Environment.NewLine +
                                                         "                                       ContractID," + System.Environment.NewLine +
                                                         "                                       EquipmentID," + System.Environment.NewLine +
                                                         "                                       DetailInstance," + System.Environment.NewLine +
                                                         "                                       ItemID," + System.Environment.NewLine +
                                                         "                                       LocationID," + System.Environment.NewLine +
                                                         "                                       Quantity," + System.Environment.NewLine +
                                                         "                                       Description," + System.Environment.NewLine +
                                                         "                                       StartDate," + System.Environment.NewLine +
                                                         "                                       EndDate)" + System.Environment.NewLine +
                                             "SELECT e.ContractDetailID," + System.Environment.NewLine +
                                             "       e.ContractID," + System.Environment.NewLine +
                                             "       e.EquipmentID," + System.Environment.NewLine +
                                             "       e.DetailInstance," + System.Environment.NewLine +
                                             "       e.ItemID," + System.Environment.NewLine +
                                             "       e.LocationID," + System.Environment.NewLine +
                                             "       e.Quantity," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.StartDate," + System.Environment.NewLine +
                                             "       e.EndDate" + System.Environment.NewLine +
                                             "FROM      SCContractDetails e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdContractDetails i ON e.ContractDetailID=i.ContractDetailID" + System.Environment.NewLine +
                                             "WHERE  i.ContractDetailID IS NULL"
                                           , _Connection);
                // Contract details are the last contract-related insert before the service call
                // lookups.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies call types keyed on CallTypeID, ahead of the calls that carry it.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdCallTypes (CallTypeID, CallType, Description, Category)" + System.Environment.NewLine +
                                             "SELECT e.CallTypeID," + System.Environment.NewLine +
                                             "       e.CallType," + System.Environment.NewLine +
                                             "       e.Description," + System.Environment.NewLine +
                                             "       e.Category" + System.Environment.NewLine +
                                             "FROM      SCCallTypes e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdCallTypes a ON a.CallTypeID=e.CallTypeID" + System.Environment.NewLine +
                                             "WHERE  a.CallTypeID IS NULL"
                                           , _Connection);
                // Call types must be present before calls, since each call row stores its
                // CallTypeID.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The source column Date is stored as OpenDate. OnHoldDescription is the matching
                // on-hold code's description, or NULL when OnHoldCodeID is NULL or unmatched.
                // RescheduledCallID may name a call that is only inserted in this same statement.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdCalls (CallID, CallNumber, CallTypeID, OpenDate, CloseDate, Status, OnHoldCodeID, OnHoldDescription, RescheduledCallID, ContractID)" + System.Environment.NewLine +
                                             "SELECT e.CallID," + System.Environment.NewLine +
                                             "       e.CallNumber," + System.Environment.NewLine +
                                             "       e.CallTypeID," + System.Environment.NewLine +
                                             "       e.Date," + System.Environment.NewLine +
                                             "       e.CloseDate," + System.Environment.NewLine +
                                             "       e.Status," + System.Environment.NewLine +
                                             "       e.OnHoldCodeID," + System.Environment.NewLine +
                                             "       c.Description," + System.Environment.NewLine +
                                             "       e.RescheduledCallID," + System.Environment.NewLine +
                                             "       e.ContractID" + System.Environment.NewLine +
                                             "FROM      SCCalls       e" + System.Environment.NewLine +
                                             "LEFT JOIN ShOnHoldCodes c ON e.OnHoldCodeID=c.OnHoldCodeID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.scdCalls i ON e.CallID=i.CallID" + System.Environment.NewLine +
                                             "WHERE  i.CallID IS NULL"
                                           , _Connection);
                // Calls are the last service-side insert before the meter lookups.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies meters keyed on MeterID, keeping the MeterTypeID inserted earlier with
                // the meter types.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.mtdMeters (MeterID, MeterTypeID)" + System.Environment.NewLine +
                                             "SELECT e.MeterID," + System.Environment.NewLine +
                                             "       e.MeterTypeID" + System.Environment.NewLine +
                                             "FROM      MTMeters e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.mtdMeters a ON e.MeterID = a.MeterID" + System.Environment.NewLine +
                                             "WHERE  a.MeterID IS NULL"
                                           , _Connection);
                // Meters are followed by meter sources, the last keyed lookup before the full
                // rebuilds.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Copies meter sources keyed on MeterSourceID. The mixed-case column name in the
                // join is resolved according to the database collation.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.mtdMeterSources (MeterSourceID, MeterSource, Description)" + System.Environment.NewLine +
                                             "SELECT e.MeterSourceID," + System.Environment.NewLine +
                                             "       e.MeterSource," + System.Environment.NewLine +
                                             "       e.Description" + System.Environment.NewLine +
                                             "FROM      MTMeterSources e" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.mtdMeterSources a ON e.MeterSourceID=a.MeterSOurceID" + System.Environment.NewLine +
                                             "WHERE  a.MeterSourceID IS NULL"
                                           , _Connection);
                // From here on, tables are emptied and reloaded instead of being topped up by key.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Service hours are replaced wholesale on each run, so any change in the source
                // table shows up in the next run.
                cmdTmp = new System.Data.SqlClient.SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.shdServiceHours", _Connection);
                // The delete must run before the copy, because the insert below has no existence
                // check and would otherwise duplicate every row.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // SELECT * without a column list maps columns by position. Both tables must keep
                // the same column count, order and compatible types, or the statement fails or
                // stores values in the wrong columns.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.shdServiceHours" + System.Environment.NewLine +
                                             "SELECT * FROM ShServiceHours"
                                           , _Connection);
                // Service hours are now a full copy of the source table.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // Aging details are rebuilt from scratch on each run, because open amounts change
                // as payments are applied.
                cmdTmp = new System.Data.SqlClient.SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.ardAgingDetails", _Connection);
                // The delete runs before the reload so that rows whose OpenAmount has since
                // dropped to zero disappear from the analytics copy.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);

                // The inner JOIN to SHTransactionTypes drops rows whose type has no entry there.
                // For types 1 to 13, the last filter keeps a row only if it has no ARInvoices
                // match or if its invoice is already in ardInvoices. For example, a type 5 row
                // whose invoice falls outside the copied window is dropped, while a type 14 row is
                // always kept, with InvoiceID NULL and ReceiptNumber and EFTReference taken from
                // ARReceipts. Types outside 1 to 21 get InvoiceID -1. Only rows dated at or before
                // latestFormattedCutoff, with a customer and a non-zero OpenAmount, are included.
                cmdTmp = new System.Data.SqlClient.SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.ardAgingDetails (RecordID," + System.Environment.NewLine +
                                                         "                                                   MasterRecordID," + System.Environment.NewLine +
                                                         "                                                   TransactionTypeID," + System.Environment.NewLine +
                                                         "                                                   Date," + System.Environment.NewLine +
                                                         "                                                   DueDate," + System.Environment.NewLine +
                                                         "                                                   CustomerID," + System.Environment.NewLine +
                                                         "                                                   InvoiceID," + System.Environment.NewLine +
                                                         "                                                   ReceiptNumber," + System.Environment.NewLine +
                                                         "                                                   EFTReference," + System.Environment.NewLine +
                                                         "                                                   OpenAmount)" + System.Environment.NewLine +
                                             "SELECT p.ReceivablePayableID," + System.Environment.NewLine +
                                             "       p.MasterReceivablePayableID," + System.Environment.NewLine +
                                             "       p.TransactionTypeID," + System.Environment.NewLine +
                                             "       p.Date," + System.Environment.NewLine +
                                             "       p.DueDate," + System.Environment.NewLine +
                                             "       p.CustomerID," + System.Environment.NewLine +
                                             "       CASE WHEN p.TransactionTypeID BETWEEN 1 AND 11  THEN i.InvoiceID  -- Invoice, Credit/Debit Memo" + System.Environment.NewLine +
                                             "            WHEN p.TransactionTypeID BETWEEN 12 AND 13 THEN i.InvoiceID  -- Sales Receipt, Credit Meo" + System.Environment.NewLine +
                                             "            WHEN p.TransactionTypeID BETWEEN 14 AND 15 THEN NULL         -- Unapplied Payment & Reversal" + System.Environment.NewLine +
                                             "            WHEN p.TransactionTypeID BETWEEN 16 AND 17 THEN NULL         -- Applied Payment & Reversal (OpenAmount always == zero)" + System.Environment.NewLine +
                                             "            WHEN p.TransactionTypeID BETWEEN 18 AND 21 THEN NULL         -- Refunds, Unapplied & Applied & Reversals (OpenAmount always == zero)" + System.Environment.NewLine +
                                             "            ELSE                                            -1           -- A/P,PO,SO,IC,SC,C/B,G/L, etc.; should never see" + System.Environment.NewLine +
                                             "       END AS InvoiceID," + System.Environment.NewLine +
                                             "       CASE WHEN p.TransactionTypeID=14 THEN r.ReceiptNumber ELSE NULL END AS ReceiptNumber," + System.Environment.NewLine +
                                             "       CASE WHEN p.TransactionTypeID=14 THEN r.EFTReference  ELSE NULL END AS EFTreference," + System.Environment.NewLine +
                                             "       p.OpenAmount" + System.Environment.NewLine +
                                             "FROM      ARAPReceivablePayables p" + System.Environment.NewLine +
                                             "JOIN      SHTransactionTypes     t ON p.TransactionTypeID=t.TransactionTypeID" + System.Environment.NewLine +
                                             "LEFT JOIN ARInvoices             i ON p.ReceivablePayableID=i.ReceivablePayableID" + System.Environment.NewLine +
                                             "LEFT JOIN " + AnalyticsReference + ".dbo.ardInvoices x ON i.InvoiceID=x.InvoiceID" + System.Environment.NewLine +
                                             "LEFT JOIN ARReceipts             r ON p.ReceivablePayableID=r.ReceivablePayableID" + System.Environment.NewLine +
                                             "WHERE  p.CustomerID IS NOT NULL" + System.Environment.NewLine +
                                             "AND    p.OpenAmount != 0.0" + System.Environment.NewLine +
                                             "AND    p.Date <= " + latestFormattedCutoff + System.Environment.NewLine +
                                             "AND    (p.TransactionTypeID NOT BETWEEN 1 AND 13 OR i.InvoiceID IS NULL OR x.InvoiceID IS NOT NULL)"
                                           , _Connection);
                // This is the last statement in the sequence. Once it returns, every table in this
                // method has been rebuilt or topped up for the cutoff window.
                ExecuteNonQuery(cmd: cmdTmp, timeoutValue: _regularTimeoutInSeconds);
            }
            catch (System.Exception X)
            {
                // The wrapper keeps the original exception as InnerException and adds the SQL text
                // of cmdTmp. That text is the last command assigned, which for failures in
                // PushNewUpdateMergeItems or the raw-SQL overload calls is the one built before
                // them, not the statement that failed.
                throw new System.ApplicationException("Add new backing records failed!" + System.Environment.NewLine + X.Message + System.Environment.NewLine + cmdTmp.CommandText, X);
            }
        }
    }
}
