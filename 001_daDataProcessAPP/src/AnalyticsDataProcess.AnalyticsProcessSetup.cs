/*
 * Builds the working set for an analytics pass over one date window. It adds helper indexes to the
 * source AR, inventory, meter, service-contract and sales-order tables, then creates permanent AI_
 * tables in dbo and fills them. Invoice IDs come first; the fulfillment and contract-billing keys
 * are then selected by joining to them. Two allocation tables are created empty, with their
 * indexes. The steps must run in this order because each insert joins to a table filled by an
 * earlier step, and the teardown flag is set before any step so that partial work is still marked
 * for removal.
 */
using System;
using System.Data.SqlClient;
using DG.Utils;

namespace da_DataProcessAPP
    {
    public partial class AnalyticsDataProcess 
        {
        /// <summary>
        /// Takes an optional progress sink and the two window bounds. Rows count as in the window
        /// when oldestCutoffDate &lt; CreateDate &lt;= latestCutoffDate. The method returns
        /// nothing; its result is the set of indexes and AI_ tables left in the database on the
        /// shared _Connection.
        /// </summary>
        public void AnalyticsProcessSetup           (IProgressIndicator progress
                                                    ,DateTime oldestCutoffDate
                                                    ,DateTime latestCutoffDate)
            {
            // A single command variable is reused for every statement, and each statement is run
            // as soon as it is built, so no command outlives the next assignment.
            SqlCommand      cmd;
            string          oldestCutoffDateString;
            string          latestCutoffDateString;

            // Each bound is formatted with _DatabaseDatetimeFormat and wrapped in single quotes so
            // it can be pasted straight into the WHERE clauses below as a SQL literal. Both the
            // invoice and fulfillment filters reuse these two strings, so both sets use one
            // identical window.
            oldestCutoffDateString    = "'" + oldestCutoffDate.ToString(_DatabaseDatetimeFormat) + "'";
            latestCutoffDateString = "'" + latestCutoffDate.ToString(_DatabaseDatetimeFormat) + "'";

            // Set before the first CREATE. Any exception thrown by a later step, including the
            // timeout exception at the end, still leaves the flag true for the objects that were
            // created before the failure.
            _analyticsTeardownRequired = true;

            // Progress reporting is optional; with a null sink the step is only recorded through
            // RecordProcessStep.
            if (progress != null)
                {
                progress.InitStage(0, "Setup for Analytics Processing...");
                }
            RecordProcessStep("**** Setup for Analytics Processing ****");

            
            //--Create indexes to optimize process
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_ARAPReceivablePayableDistribution_DA2 ON dbo.ARAPReceivablePayableDistributions (Freight ASC, ReceivablePayableID ASC) INCLUDE (BranchID, DivisionID, BalanceSheetGroupID)", _Connection);
            // Every helper index on a source table is run with 300 as its second argument, the
            // position that the data steps fill with _regularTimeoutInSeconds, and with false as a
            // third argument that the AI_ table statements do not pass. CREATE INDEX raises an
            // error when an index of that name already exists on the table, so a second setup run
            // without dropping these indexes hits that error on each of them.
            ExecuteNonQuery(cmd, 300, false);

            // Three indexes go on ARInvoices. This one has only TransactionTypeID as its key. The
            // next two cover lookups keyed by ReceivablePayableID/InvoiceID and by InvoiceID
            // alone, with the invoice header columns included so reads can be served from the
            // index.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_ARInvoices_DA2a            ON dbo.ARInvoices             (TransactionTypeID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_ARInvoices_DA2b            ON dbo.ARInvoices             (ReceivablePayableID ASC, InvoiceID ASC, TransactionTypeID ASC) INCLUDE(InvoiceNumber, CustomerID, BillToID, LocationID, [Date], Period, SalesRepID, FreightGLID, FreightDeptID, CreatorID, CreateDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_ARInvoices_DA2c            ON dbo.ARInvoices             (InvoiceID ASC) INCLUDE (InvoiceNumber, Type, CustomerID, BillToID, [Date], DatePeriod, Period, Description, SalesRepID, TransactionTypeID, BranchID, CreatorID, CreateDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Keyed by ItemID, and it includes Quantity and Amount, so per-item sums over ICLedger
            // can be read from the index alone.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_ICLedger_DA2               ON dbo.ICLedger               (ItemID ASC) INCLUDE (Quantity, Amount)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Four indexes on MTMeterReadingGroups pair ReadingDate and MeterReadingGroupID in
            // both key orders, and one more stands on ReadingDate alone, so a query can seek by
            // either column.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadingGroups_DA_1  ON dbo.MTMeterReadingGroups   (ReadingDate ASC, MeterReadingGroupID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadingGroups_DA_2  ON dbo.MTMeterReadingGroups   (MeterReadingGroupID ASC) INCLUDE (MeterSourceID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadingGroups_DA_3 ON dbo.MTMeterReadingGroups (ReadingDate ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadingGroups_DA_4 ON dbo.MTMeterReadingGroups (MeterReadingGroupID ASC, ReadingDate ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Three indexes on MTMeterReadings combine the group, the meter and the IsValid /
            // IsValidForBilling / WasUsedForBilling flags in different key orders.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadings_DA_1       ON dbo.MTMeterReadings        (MeterReadingGroupID ASC, IsValidForBilling ASC, IsValid ASC, MeterID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadings_DA_2       ON dbo.MTMeterReadings        (MeterReadingID ASC, MeterReadingGroupID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeterReadings_DA_3 ON dbo.MTMeterReadings (IsValid ASC, MeterID ASC, IsValidForBilling ASC, WasUsedForBilling ASC, MeterReadingGroupID ASC, MeterReadingID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeters_DA_1              ON dbo.MTMeters               (MeterID ASC, EquipmentID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_MTMeters_DA_2              ON dbo.MTMeters (MeterID ASC, EquipmentID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // SumIndividualBaseRates leads this key, ahead of the accrual, contract-detail and
            // contract IDs, and the base date range is included.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCAccrualContracts_DA2     ON dbo.SCAccrualContracts     (SumIndividualBaseRates ASC, AccrualID ASC, ContractDetailID ASC, ContractID ASC) INCLUDE (BaseFromDate, BaseToDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCAccrualEquipments_DA2    ON dbo.SCAccrualEquipments    (AccrualID ASC, EquipmentID ASC, SCContractDetailInstance ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // The two SCBillingBases indexes both start with (InvoiceID, ContractDetailID,
            // BaseLevel), the same pair that keys AI_ContractBillings below. The second index
            // extends the key with branch, division, balance-sheet group, distribution code and
            // DetailID, and includes the GL, tax and discount columns.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingBases_DA2a        ON dbo.SCBillingBases         (InvoiceID ASC, ContractDetailID ASC, BaseLevel ASC) INCLUDE (Amount, DiscAmount, DistCodeID, BranchID, DivisionID, BalanceSheetGroupID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingBases_DA2b        ON dbo.SCBillingBases         (InvoiceID ASC, ContractDetailID ASC, BaseLevel ASC, BranchID ASC, DivisionID ASC, BalanceSheetGroupID ASC, DistCodeID ASC, DetailID ASC) INCLUDE (GLID, DeptID, Amount, TaxFlag, TaxCodeID, DiscAmount, DiscGLID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingContracts_DA2a    ON dbo.SCBillingContracts     (Void ASC, InvoiceID ASC, ContractDetailID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingContracts_DA2b    ON dbo.SCBillingContracts     (InvoiceID ASC, ContractDetailID ASC) INCLUDE (ContractID,OverageFromDate,OverageToDate,BaseFromDate, BaseToDate, SalesRepID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Four indexes on SCBillingEquipments: one led by BaseAmount, one by invoice and
            // contract detail, one by billing equipment that includes the date ranges and
            // location, and one led by BranchID, ContractDetailTypeID, DivisionID and
            // BalanceSheetGroupID.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingEquipments_DA2a   ON dbo.SCBillingEquipments    (BaseAmount ASC, BillingEquipmentID ASC, EquipmentID ASC, SCContractDetailInstance ASC, InvoiceID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingEquipments_DA2b   ON dbo.SCBillingEquipments    (InvoiceID ASC, ContractDetailID ASC, BillingEquipmentID ASC, EquipmentID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingEquipments_DA2c   ON dbo.SCBillingEquipments    (BillingEquipmentID ASC, EquipmentID ASC) INCLUDE (InvoiceID,LocationID,SCContractDetailInstance,OverageFromDate,OverageToDate,BaseFromDate,BaseToDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingEquipments_DA2d   ON dbo.SCBillingEquipments    (BranchID ASC, ContractDetailTypeID ASC, DivisionID ASC, BalanceSheetGroupID ASC, BillingEquipmentID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // The meter-group indexes cover lookup by group and invoice, which returns covered
            // copies and the average rate, and lookup by invoice and contract detail, which
            // returns the total charge and overage method.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeterGroups_DA_1  ON dbo.SCBillingMeterGroups   (BillingMeterGroupID ASC, InvoiceID ASC) INCLUDE (CoveredCopies, AvgGroupRate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeterGroups_DA_2  ON dbo.SCBillingMeterGroups   (InvoiceID ASC, ContractDetailID ASC) INCLUDE (BillingMeterGroupID, TotalChargeAmount, OverageMethodID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Five SCBillingMeters indexes order BillingEquipmentID, BillingMeterGroupID and
            // BillingMeterID in different sequences. Two of them include MeterID, and one includes
            // the counted-copy and distributed overage and billable-copy columns.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeters_DA_1       ON dbo.SCBillingMeters        (BillingEquipmentID ASC, BillingMeterGroupID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeters_DA_2       ON dbo.SCBillingMeters        (BillingEquipmentID ASC, BillingMeterID ASC, EndMeterReadingID ASC) INCLUDE (MeterID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeters_DA_3       ON dbo.SCBillingMeters        (BillingMeterGroupID ASC, BillingEquipmentID ASC, BillingMeterID ASC) INCLUDE (CountedCopies, DistOverageAmount, DistBillableCopies)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeters_DA_4       ON dbo.SCBillingMeters        (BillingMeterID ASC) INCLUDE (MeterID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingMeters_DA_5       ON dbo.SCBillingMeters        (BillingMeterGroupID ASC, BillingMeterID ASC, BillingEquipmentID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // The first overage index is keyed to the invoice, contract detail, meter group,
            // DetailID, GL, department and tax flag and code, with Amount included. The second
            // leads with OverageLevel and the branch, division and balance-sheet columns.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingOverages_DA_1     ON dbo.SCBillingOverages      (InvoiceID ASC, ContractDetailID ASC, BillingMeterGroupID ASC, DetailID ASC, GLID ASC, DeptID ASC, TaxFlag ASC, TaxCodeID ASC) INCLUDE (Amount)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCBillingOverages_DA_2     ON dbo.SCBillingOverages      (OverageLevel ASC, BalanceSheetGroupID ASC, BillingMeterGroupID ASC, BranchID ASC, DivisionID ASC, InvoiceID ASC, ContractDetailID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // CallID is the key, and TechnicianID is included so the technician can be read by
            // call without touching the base table.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCCalls_DA2                ON dbo.SCCalls                (CallID ASC) INCLUDE (TechnicianID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCContractDetailMeters_DA2 ON dbo.SCContractDetailMeters (ContractDetailID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Both SCContractDetails indexes key on (ContractID, ContractDetailID). The first
            // includes StartDate and EndDate, while the second puts EndDate in the key.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCContractDetails_DA_1     ON dbo.SCContractDetails      (ContractID ASC, ContractDetailID ASC) INCLUDE(StartDate, EndDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCContractDetails_DA_2     ON dbo.SCContractDetails (ContractID ASC, ContractDetailID ASC, EndDate ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Active, OverageNextBillingDate, ExpDate and Terminated lead this key, with StartDate
            // included.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCContracts_DA_1           ON dbo.SCContracts (Active ASC, OverageNextBillingDate ASC, ExpDate ASC, Terminated ASC, ContractID ASC) INCLUDE (StartDate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // Equipment is indexed by EquipmentID, with branch, model and item included, and by
            // (EquipmentID, BranchID), with customer and location included.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCEquipments_DA_1          ON dbo.SCEquipments           (EquipmentID ASC) INCLUDE(BranchID, ModelID, ItemID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCEquipments_DA_2          ON dbo.SCEquipments (EquipmentID ASC, BranchID ASC) INCLUDE (CustomerID, LocationID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // The service-report material indexes, and the sales-order fulfillment bin and detail
            // indexes after them, all include the out-cost columns (calculated, override,
            // extended), so cost reads can be served from the index.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCReportMaterialBins_DA2   ON dbo.SCReportMaterialBins   (DetailID ASC, ReportID ASC, ReportMaterialBinID ASC) INCLUDE (CalculatedOutCost, OutCost, OverrideOutCost, OutCostExtended)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCReportMaterials_DA2      ON dbo.SCReportMaterials      (ReportID ASC, DetailID ASC, ItemID ASC) INCLUDE (OutCostRate, CalculatedOutCost, OutCost, UseBaseOutCost, OverrideOutCost, OutCostExtended)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SCReports_DA2              ON dbo.SCReports              (CallID ASC, TravelCost ASC, EquipmentID ASC) INCLUDE (ContractID, TravelCostGLID, TravelCostDeptID, PostID, VoidID, DivisionID, BalanceSheetGroupID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SOFulfillDetailBins_DA2a   ON dbo.SOFulfillDetailBins    (FulFillDetailBinID ASC, FulfillID ASC, DetailID ASC) INCLUDE (CalculatedOutCost, OutCost, OverrideOutCost, OutCostExtended)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SOFulfillDetailBins_DA2b   ON dbo.SOFulfillDetailBins    (FulfillID ASC, DetailID ASC) INCLUDE (WarehouseID, BinID, Quantity, FulFillDetailBinID, Cost, StockTypeID)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SOFulfillDetails_DA2       ON dbo.SOFulfillDetails       (FulfillID ASC) INCLUDE (DetailID, CalculatedOutCost, OutCost, UseBaseOutCost, OverrideOutCost, OutCostExtended, OutCostRate)", _Connection);
            ExecuteNonQuery(cmd, 300, false);

            // The last source-table index, on SOFulfills by SOID; the AI_ tables are built after
            // it.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_SOFulfills_DA2             ON dbo.SOFulfills             (SOID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300, false);


            // InvoiceID is the primary key, so a SELECT that returned the same invoice ID twice
            // would make the insert below fail as a whole rather than store a duplicate.
            cmd = new SqlCommand("CREATE TABLE dbo.AI_InvoiceIDs (" + Environment.NewLine
                                 + "    InvoiceID INT" + Environment.NewLine
                                 + "    CONSTRAINT PK_InvoiceIDs_InvoiceID PRIMARY KEY(InvoiceID)" + Environment.NewLine
                                 + ")", _Connection);
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Selects ARInvoices created inside the window that have no row in ardInvoices in the
            // database named by AnalyticsReference. The LEFT JOIN with d.InvoiceID IS NULL keeps
            // only unmatched invoices. So an invoice created exactly at the oldest cutoff is left
            // out, one created exactly at the latest cutoff is kept, and one already in
            // ardInvoices is skipped wherever its date falls.
            cmd = new SqlCommand("INSERT INTO AI_InvoiceIDs" + Environment.NewLine
                                 + "SELECT a.InvoiceID" + Environment.NewLine
                                 + "FROM      ARInvoices a" + Environment.NewLine
                                 + "LEFT JOIN " + AnalyticsReference + ".dbo.ardInvoices d ON a.InvoiceID=d.InvoiceID" + Environment.NewLine
                                 + "WHERE  a.CreateDate >  " + oldestCutoffDateString + Environment.NewLine
                                 + "AND    a.CreateDate <= " + latestCutoffDateString + Environment.NewLine
                                 + "AND    d.InvoiceID IS NULL", _Connection);
            // Must finish before the fulfillment and contract-billing inserts, because both of
            // them join to AI_InvoiceIDs.
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            cmd = new SqlCommand("CREATE TABLE dbo.AI_FulfillIDs (" + Environment.NewLine
                                 + "    FulfillID INT," + Environment.NewLine
                                 + "    CONSTRAINT PK_AI_FulfillIDs PRIMARY KEY(FulfillID)" + Environment.NewLine
                                 + ")", _Connection);
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // First source of fulfillments: those created in the window whose InvoiceID is in
            // AI_InvoiceIDs. A fulfillment tied to an invoice that was excluded above is therefore
            // excluded too, even when its own CreateDate is inside the window.
            cmd = new SqlCommand("INSERT INTO AI_FulfillIDs" + Environment.NewLine
                                 + "SELECT f.FulfillID" + Environment.NewLine
                                 + "FROM   SOFulfills    f" + Environment.NewLine
                                 + "JOIN   AI_InvoiceIDS a ON f.InvoiceID=a.InvoiceID" + Environment.NewLine
                                 + "WHERE  f.CreateDate  > " + oldestCutoffDateString + Environment.NewLine
                                 + "AND    f.CreateDate <= " + latestCutoffDateString, _Connection);
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

            // Second source: fulfillments in the window with no invoice at all. Because the join
            // above needs a non-null InvoiceID to equal a key, and this filter needs it to be
            // NULL, the two inserts cannot return the same FulfillID, so this insert cannot clash
            // with the primary key on the rows already added.
            cmd = new SqlCommand("INSERT INTO AI_FulfillIDs" + Environment.NewLine
                                 + "SELECT f.FulfillID" + Environment.NewLine
                                 + "FROM   SOFulfills    f" + Environment.NewLine
                                 + "WHERE  f.InvoiceID IS NULL" + Environment.NewLine
                                 + "AND    f.CreateDate  > " + oldestCutoffDateString + Environment.NewLine
                                 + "AND    f.CreateDate <= " + latestCutoffDateString, _Connection);
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);



            // The composite key (InvoiceID, ContractDetailID) allows one row per contract detail
            // per invoice. The statement is run without a timeout argument, like the other AI_
            // CREATE TABLE statements after it.
            cmd = new SqlCommand("CREATE TABLE dbo.AI_ContractBillings (" + Environment.NewLine + 
                                 "	InvoiceID			INTEGER," + Environment.NewLine + 
                                 "	ContractDetailID	INTEGER," + Environment.NewLine
                                 + "    CONSTRAINT PK_AI_ContractBillings PRIMARY KEY(InvoiceID, ContractDetailID)" + Environment.NewLine
                                 + ")", _Connection);
            ExecuteNonQuery(cmd);

            // This step uses no date filter; the window reaches it only through AI_InvoiceIDs. If
            // SCBillingContracts held the same invoice and contract-detail pair twice, the primary
            // key would make this insert fail.
            cmd = new SqlCommand("INSERT INTO AI_ContractBillings (InvoiceID, ContractDetailID)" + Environment.NewLine
                                 + "SELECT bc.InvoiceID," + Environment.NewLine 
                                 + "       bc.ContractDetailID" + Environment.NewLine
                                 + "FROM   SCBillingContracts bc" + Environment.NewLine
                                 + "JOIN   AI_InvoiceIDs        i  ON i.InvoiceID=bc.InvoiceID", _Connection);
            ExecuteNonQuery(cmd, _regularTimeoutInSeconds);


            // Created empty here; nothing in this method inserts into it. RowID is an identity
            // primary key, so several rows may share an invoice, contract detail, meter and
            // equipment. DetailID is NOT NULL with a default of 0, and any insert must supply
            // BranchID, DivisionID, BalanceSheetGroupID and BaseDistCodeID because they are NOT
            // NULL with no default.
            cmd = new SqlCommand("CREATE TABLE dbo.AI_ContractBases (" + Environment.NewLine + 
                                 "	RowID					INTEGER				 IDENTITY," + Environment.NewLine + 
                                 "	DetailID				INTEGER		NOT NULL DEFAULT 0, " + Environment.NewLine +
                                 "	InvoiceID				INTEGER," + Environment.NewLine + 
                                 "	ContractDetailID		INTEGER," + Environment.NewLine + 
                                 "	DetailBaseID			INTEGER," + Environment.NewLine + 
                                 "	BaseLevel				INTEGER," + Environment.NewLine + 
                                 "	OrigBaseAmount			MONEY," + Environment.NewLine + 
                                 "	OrigBaseDiscAmount		MONEY," + Environment.NewLine + 
                                 "	ContractID				INTEGER," + Environment.NewLine + 
                                 "	BillingMeterGroupID		INTEGER," + Environment.NewLine + 
                                 "	ContractMeterGroupID	INTEGER, " + Environment.NewLine +
                                 "	BillingEquipmentID		INTEGER," + Environment.NewLine + 
                                 "	BillingMeterID			INTEGER," + Environment.NewLine + 
                                 "	BranchID				INTEGER NOT NULL," + Environment.NewLine + 
                                 "	DivisionID				INTEGER NOT NULL," + Environment.NewLine + 
                                 "	BalanceSheetGroupID		INTEGER NOT NULL," + Environment.NewLine + 
                                 "	BaseDistCodeID			INTEGER NOT NULL,  " + Environment.NewLine +
                                 "	AllocatedAmount			MONEY," + Environment.NewLine + 
                                 "	AllocatedDiscAmount		MONEY," + Environment.NewLine + 
                                 "	OrigAmount				MONEY," + Environment.NewLine + 
                                 "	OrigDiscAmount			MONEY," + Environment.NewLine + 
                                 "	OrigCovCopies			INTEGER," + Environment.NewLine + 
                                 "	AllocatedCovCopies		INTEGER," + Environment.NewLine + 
                                 "	GLID					INTEGER," + Environment.NewLine + 
                                 "	DeptID					INTEGER," + Environment.NewLine + 
                                 "	DiscGLID				INTEGER," + Environment.NewLine +
                                 "	TaxFlag					INTEGER, " + Environment.NewLine +
                                 "	TaxCodeID				INTEGER," + Environment.NewLine
                                 + "    CONSTRAINT PK_AI_ContractBases PRIMARY KEY(RowID)" + Environment.NewLine
                                 + ")", _Connection);
        // Runs with the single-argument overload, like the other AI_ table creations; the two
        // index statements after it pass 300 but not the false argument used on the source-table
        // indexes.
        ExecuteNonQuery(cmd);

            // A single-column index on AllocatedDiscAmount.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_ContractBases_1 ON dbo.AI_ContractBases ( AllocatedDiscAmount ASC )", _Connection);
            ExecuteNonQuery(cmd, 300);

            // The key runs from InvoiceID through BillingEquipmentID, the same grain at which
            // AI_ContractBases rows are identified, and the ContractID, organisation, amount, GL,
            // department and tax flag columns are included.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_ContractBases_2 ON dbo.AI_ContractBases (InvoiceID ASC, ContractDetailID ASC, BillingMeterID ASC, BillingEquipmentID ASC) INCLUDE (ContractID, BranchID, DivisionID, BalanceSheetGroupID, AllocatedAmount, GLID, DeptID, TaxFlag)", _Connection);
            ExecuteNonQuery(cmd, 300);


            // Also created empty, with the same RowID identity key and DetailID default as
            // AI_ContractBases. It holds overage rows that carry allocated and original amounts
            // and copies, the copies split into covered and counted copies. OrigCopies is declared
            // MONEY while the other copy columns are INTEGER.
            cmd = new SqlCommand("CREATE TABLE dbo.AI_ContractOverages (" + Environment.NewLine + 
                                 "	RowID					INTEGER				IDENTITY," + Environment.NewLine + 
                                 "	DetailID				INTEGER		NOT NULL DEFAULT 0, " + Environment.NewLine +
                                 "	InvoiceID				INTEGER," + Environment.NewLine + 
                                 "	ContractDetailID		INTEGER," + Environment.NewLine + 
                                 "	DetailOverageID			INTEGER," + Environment.NewLine + 
                                 "	OrigOverageAmount		MONEY," + Environment.NewLine + 
                                 "	BillingMeterGroupID		INTEGER," + Environment.NewLine + 
                                 "	BillingEquipmentID		INTEGER," + Environment.NewLine + 
                                 "	BillingMeterID			INTEGER," + Environment.NewLine + 
                                 "	BranchID				INTEGER NOT NULL," + Environment.NewLine + 
                                 "	DivisionID				INTEGER NOT NULL," + Environment.NewLine + 
                                 "	BalanceSheetGroupID		INTEGER NOT NULL," + Environment.NewLine + 
                                 "	AllocatedAmount			MONEY," + Environment.NewLine + 
                                 "	OrigAmount				MONEY," + Environment.NewLine + 
                                 "	GLID					INTEGER," + Environment.NewLine + 
                                 "	DeptID					INTEGER," + Environment.NewLine + 
                                 "	TaxFlag					INTEGER, " + Environment.NewLine +
                                 "	TaxCodeID				INTEGER," + Environment.NewLine + 
                                 "	AllocatedCopies			INTEGER," + Environment.NewLine + 
                                 "	OrigCopies				MONEY," + Environment.NewLine + 
                                 "	AllocatedCoveredCopies	INTEGER," + Environment.NewLine + 
                                 "	OrigCoveredCopies		INTEGER," + Environment.NewLine + 
                                 "	AllocatedCountedCopies	INTEGER," + Environment.NewLine + 
                                 "	OrigCountedCopies		INTEGER," + Environment.NewLine
                                 + "    CONSTRAINT PK_AI_ContractOverages PRIMARY KEY(RowID)" + Environment.NewLine
                                 + ")", _Connection);
            // Runs before its two indexes below, because CREATE INDEX needs the table to exist.
            ExecuteNonQuery(cmd);

            // The first overage index is keyed by invoice, contract detail, DetailOverageID and
            // meter group.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_ContractOverages_1 ON dbo.AI_ContractOverages (InvoiceID ASC, ContractDetailID ASC, DetailOverageID ASC, BillingMeterGroupID ASC)", _Connection);
            ExecuteNonQuery(cmd, 300);

            // Leads with equipment and meter, then invoice, contract detail and meter group, and
            // includes the organisation, amount, GL, tax and all three allocated-copy columns.
            cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_ContractOverages_2 ON dbo.AI_ContractOverages (BillingEquipmentID ASC, BillingMeterID ASC, InvoiceID ASC, ContractDetailID ASC, BillingMeterGroupID ASC) INCLUDE (BranchID,DivisionID,BalanceSheetGroupID,AllocatedAmount,GLID,DeptID,TaxFlag,AllocatedCopies,AllocatedCoveredCopies,AllocatedCountedCopies)", _Connection);
            ExecuteNonQuery(cmd, 300);

            // The timeout flag is checked only after every command has been attempted. A timeout
            // on any earlier step therefore still fails the whole setup here, with
            // _analyticsTeardownRequired already set.
            if (_timedOutOnSQLExecution)
                {
                // The caller receives an ApplicationException here rather than a SQL exception.
                // Every table and index created before the timeout remains in the database, and
                // _analyticsTeardownRequired is still true.
                throw new System.ApplicationException("Analytics process setup encountered a timeout on one of the SQL commands!");
                }
            }
        }
    }
