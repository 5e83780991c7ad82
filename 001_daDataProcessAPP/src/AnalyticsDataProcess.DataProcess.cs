/*
 * Runs the analytics load as one sequence: PerformDataProcess settles the time window, has setup
 * fill the work tables, refreshes and summarizes the analytics data, and in a finally block tears
 * down whatever the keep settings allow. AddNewCustomerTransactions stages the lines of the
 * window's invoices (sales fulfilments, service materials and labor, invoice details, contract
 * base and overage billing) into AI_ work tables. It merges them into one detail shape and copies
 * into ardCustTransDetails and ardCustTransDistributions only the rows not already there.
 * ClearContractBaseBillingTempTables drops the contract billing staging tables unless a timeout,
 * an exception with keep-on-exception, or keep-always says to keep them. The methods share state
 * through fields: the cutoff dates, the timeouts, the teardown flag and the timeout and exception
 * flags that decide what is dropped.
 */
using System;
using System.Data.SqlClient;
using DG.Utils;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// The whole data process: options and trace first, then schema and linked server, the
        /// setup of the work tables, the refresh of the analytics data, the summaries and the
        /// licensed metric modules. The work tables are cleared and the trace closed whatever
        /// happens.
        /// </summary>
        public void PerformDataProcess(ref string elapsedTime, IProgressIndicator progress)
        {
            // Taken before the options and trace are set up, so the elapsed time reported in the
            // finally block covers the whole call, failures included.
            DateTime started = DateTime.Now;

            // Both calls sit before the try block: if either throws, none of the teardown in
            // finally runs, and the exception reaches the caller with elapsedTime unchanged.
            InitializeDataProcessOptions();
            InitiateTrace();

            try
            {
                RecordProcessStep("Digital Analytics Data Process");

                ProcessAnalyticsSchemaUpdates(progress);

                ValidateLinkedServerDefinition();

                PerformPreAnalyticsUpdates();

                if (_IncludeTraceInstrumentation)
                {
                    PrepareTraceInstruments();
                }

                // Work tables left by an earlier run (kept by the options) are removed before
                // setup creates them again.
                DropAnalyticsTempTables();

                // Without an oldest cutoff in the options the run continues from the last GL
                // transaction detail loaded; with none loaded yet, everything is loaded afresh.
                if (_oldestDateTimeValue == DateTime.MinValue)
                {
                    object lastLoaded = ExecuteScalar("SELECT LastGLTransDetailsDate FROM aidControl", true);

                    // A null result means aidControl returned no row, and DBNull means a row with
                    // no date; both are treated as nothing loaded yet.
                    if (lastLoaded != null && lastLoaded != DBNull.Value)
                    {
                        // The stored date becomes the lower bound that setup and refresh receive;
                        // _latestDateTimeValue stays as the options set it.
                        _oldestDateTimeValue = (DateTime)lastLoaded;
                    }
                    else
                    {
                        // Reached only on this path, so data already loaded is kept whenever a
                        // stored date or an explicit oldest cutoff exists.
                        DeleteAnalyticsData();
                        // SQL Server's DATETIME holds nothing older than this.
                        _oldestDateTimeValue = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    }
                }

                // Setup must come before the refresh: it fills AI_InvoiceIDs, which
                // AddNewCustomerTransactions reads but never fills itself.
                AnalyticsProcessSetup(progress, _oldestDateTimeValue, _latestDateTimeValue);

                // The interval names are regenerated in full, like the interval periods.
                ExecuteNonQuery("DELETE FROM gldIntervalNames", true, _regularTimeoutInSeconds);
                // The delete before it leaves gldIntervalNames holding only the names this call
                // generates.
                GetIntervalNames(progress);

                // Receives the same window as setup, and that window does not change for the rest
                // of the call.
                RefreshAnalyticsData(progress, _oldestDateTimeValue, _latestDateTimeValue);

                ClassifyGLRecords(progress);

                RefreshLinkagesInAnalytics(progress);
                // Built from the customer transactions that RefreshAnalyticsData adds.
                PushStandardTableUpdates(progress);
                RefreshAnalyticsSummaryData(progress);
                RefreshAnalyticsDistributionSummaries(progress);

                // Each module checks its own license flag.
                ProcessServiceCallMetrics(progress);
                // Unlike the service call module, the meter collection and machines-in-field
                // modules also receive the latest cutoff.
                ProcessMeterCollectionMetrics(progress, _latestDateTimeValue);
                ProcessMachinesInFieldMetrics(progress, _latestDateTimeValue);

                // Reached only when every step above succeeded; a throw anywhere skips it.
                StoreAnalyticsVersion();
            }
            finally
            {
                // progress may be null, and every call on it in this document is guarded the same
                // way.
                if (progress != null)
                    progress.InitStage(0, "Removing work tables");

                // The flag is cleared after the drops, so this block runs at most once each time
                // the flag is set.
                if (_analyticsTeardownRequired)
                {
                    // Called whatever the keep settings are; only the drop below tests them here.
                    DropCustomerTransactionTempTables();

                    // The remaining work tables follow the same keep rules.
                    if (!_timedOutOnSQLExecution && !(_sqlExceptionThrown && _keepIntermediateTablesIfExceptionThrown) && !_keepIntermediateTablesAlways)
                    {
                        DropAnalyticsTempTables();
                    }
                    _analyticsTeardownRequired = false;
                }

                // Runs whether or not the block above did, since it does not depend on the
                // teardown flag.
                RemoveLinkedServerIfAdded();

                TerminateTrace();

                // elapsedTime is a ref parameter, so the caller's variable is set here even while
                // an exception is leaving the method.
                elapsedTime = ElapsedTimeSince(started);
            }
        }

        /// <summary>
        /// Adds the invoice details of the invoices in this window (AI_InvoiceIDs, filled by
        /// AnalyticsProcessSetup) that are not yet in ardCustTransDetails, with one distribution
        /// per detail in the invoice period. RefreshCustomerTransactionInfo then sets their out
        /// costs and financial classes.
        /// </summary>
        private void AddNewCustomerTransactions(IProgressIndicator progress, DateTime oldestCutOff, DateTime latestCutOff)
        {
            if (progress != null)
                progress.InitStage(0, "Add new customer transactions");
            // The window is already in AI_InvoiceIDs; the dates are only logged, as in
            // GetContractBaseBillingDetails.
            RecordProcessStep("Add new customer transactions [" + oldestCutOff.ToString("yyyy-MM-dd HH:mm") + " to " + latestCutOff.ToString("yyyy-MM-dd HH:mm") + "]");

            // Declared outside the try so the catch can add the text of the last command built to
            // its message.
            SqlCommand sqlCOM = null;

            // Each SELECT ... INTO below creates its work table. SQL Server raises an error if
            // AI_FulfillDetailBins, AI_ReportDetailBins, AI_ReportLabors, AI_InvoicedDetails or
            // AI_InvoicedDistributions already exists when this runs.
            try
            {
                // Sales lines, one row per fulfilment bin where there are bins.
                sqlCOM = new SqlCommand(""
                    + "SELECT fd.FulfillID," + Environment.NewLine
                    + "       fd.DetailID," + Environment.NewLine
                    + "       fdb.FulFillDetailBinID," + Environment.NewLine
                    + "       ff.InvoiceID," + Environment.NewLine
                    + "       fd.ItemID," + Environment.NewLine
                    + "       fd.EquipmentID," + Environment.NewLine
                    + "       fd.ContractID," + Environment.NewLine
                    + "       fd.BillAmount * CASE WHEN fdb.FulFillDetailBinID IS NULL OR fd.BillQuantity = 0 THEN 1.0 ELSE fdb.Quantity / fd.BillQuantity END AS Amount," + Environment.NewLine
                    + "       ISNULL(fdb.Cost, fd.Cost) AS Cost," + Environment.NewLine
                    + "       ISNULL(fdb.Quantity, fd.BillQuantity) AS Quantity" + Environment.NewLine
                    + "INTO   dbo.AI_FulfillDetailBins" + Environment.NewLine
                    + "FROM            SOFulfillDetails    fd" + Environment.NewLine
                    + "JOIN            SOFulfills          ff  ON ff.FulfillID = fd.FulfillID" + Environment.NewLine
                    + "JOIN            AI_InvoiceIDs       ii  ON ii.InvoiceID = ff.InvoiceID" + Environment.NewLine
                    + "LEFT OUTER JOIN SOFulfillDetailBins fdb ON fdb.FulfillID = fd.FulfillID" + Environment.NewLine
                    + "                                       AND fdb.DetailID = fd.DetailID" + Environment.NewLine
                    + "WHERE  fd.BillQuantity <> 0", this._Connection);
                // Where a line has bins, its bill amount is split in proportion to bin quantity:
                // BillAmount 100 over BillQuantity 4 with a bin of 1 gives 25. A line without bins
                // keeps 100 with its own cost and quantity. Lines with BillQuantity 0 are left
                // out.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Service materials, one row per report material bin where there are bins. Service
                // lines carry the opposite sign on a credit memo, and their cost is the Cost, or
                // the VoidCost on a credit memo, as in the materials cost of the GL sub details.
                sqlCOM = new SqlCommand(""
                    + "SELECT rm.ReportID," + Environment.NewLine
                    + "       rm.DetailID," + Environment.NewLine
                    + "       rmb.ReportMaterialBinID," + Environment.NewLine
                    + "       i.InvoiceID," + Environment.NewLine
                    + "       rm.ItemID," + Environment.NewLine
                    + "       r.EquipmentID," + Environment.NewLine
                    + "       r.ContractID," + Environment.NewLine
                    + "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * rm.Amount * CASE WHEN rmb.ReportMaterialBinID IS NULL OR rm.Quantity = 0 THEN 1.0 ELSE rmb.Quantity / rm.Quantity END AS Amount," + Environment.NewLine
                    + "       CASE WHEN i.Type = 'CM' THEN -ISNULL(rmb.VoidCost, rm.VoidCost) ELSE ISNULL(rmb.Cost, rm.Cost) END AS Cost," + Environment.NewLine
                    + "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * ISNULL(rmb.Quantity, rm.Quantity) AS Quantity" + Environment.NewLine
                    + "INTO   dbo.AI_ReportDetailBins" + Environment.NewLine
                    + "FROM            SCReports            r" + Environment.NewLine
                    + "JOIN            SCReportMaterials    rm  ON rm.ReportID = r.ReportID" + Environment.NewLine
                    + "JOIN            ARInvoices           i   ON (r.PostID = i.InvoiceID OR r.VoidID = i.InvoiceID)" + Environment.NewLine
                    + "JOIN            AI_InvoiceIDs        ii  ON ii.InvoiceID = i.InvoiceID" + Environment.NewLine
                    + "LEFT OUTER JOIN SCReportMaterialBins rmb ON rmb.ReportID = rm.ReportID" + Environment.NewLine
                    + "                                        AND rmb.DetailID = rm.DetailID", this._Connection);
                // A report joins both the invoice it was posted on and the one that voided it, so
                // it yields a row for each of those invoices found in AI_InvoiceIDs. On a CM
                // invoice, Amount 50 with a bin of 2 out of Quantity 5 gives -1 * 50 * 0.4 = -20,
                // with quantity -2. A material Quantity of 0 keeps the whole amount.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Service labor.
                sqlCOM = new SqlCommand(""
                    + "SELECT d.ReportID," + Environment.NewLine
                    + "       d.DetailID," + Environment.NewLine
                    + "       i.InvoiceID," + Environment.NewLine
                    + "       r.EquipmentID," + Environment.NewLine
                    + "       r.ContractID," + Environment.NewLine
                    + "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * d.Amount AS Amount," + Environment.NewLine
                    + "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * d.Cost AS Cost" + Environment.NewLine
                    + "INTO   dbo.AI_ReportLabors" + Environment.NewLine
                    + "FROM   SCReports      r" + Environment.NewLine
                    + "JOIN   SCReportLabors d  ON d.ReportID = r.ReportID" + Environment.NewLine
                    + "JOIN   ARInvoices     i  ON (r.PostID = i.InvoiceID OR r.VoidID = i.InvoiceID)" + Environment.NewLine
                    + "JOIN   AI_InvoiceIDs  ii ON ii.InvoiceID = i.InvoiceID", this._Connection);
                // Labor rows have no bins and no quantity; amount and cost are negated together on
                // a CM invoice.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // All details of the window's invoices: 1-3 items (other, parts, supplies), 4 labor,
                // 7 miscellaneous, 8 contract base and 9 contract overage billing, with the signs
                // as the lines store them.
                sqlCOM = new SqlCommand(""
                    + "SELECT i.InvoiceID, i.TransactionTypeID, i.Void, i.CustomerID, i.BillToID, ISNULL(i.LocationID, i.CustomerID) AS ShipToID," + Environment.NewLine
                    + "       i.Period, i.Date, x.DetailTypeID, x.FulfillID, x.DetailID1, x.DetailID2, x.DetailID3," + Environment.NewLine
                    + "       x.ItemID, x.EquipmentID, x.ContractID, x.MeterID," + Environment.NewLine
                    + "       ISNULL(x.Amount, 0) AS Amount, ISNULL(x.Cost, 0) AS Cost, x.Quantity, x.Description," + Environment.NewLine
                    + "       x.ActualMeterClicks, x.BaseAndOverageMeterClicks, x.BaseMeterClicks, x.OverageMeterClicks, x.UnderageMeterClicks" + Environment.NewLine
                    + "INTO   dbo.AI_InvoicedDetails" + Environment.NewLine
                    + "FROM   ( SELECT f.InvoiceID, CASE ic.Type WHEN 'P' THEN 2 WHEN 'S' THEN 3 ELSE 1 END AS DetailTypeID," + Environment.NewLine
                    + "                f.FulfillID, f.DetailID AS DetailID1, NULL AS DetailID2, f.FulFillDetailBinID AS DetailID3," + Environment.NewLine
                    + "                f.ItemID, f.EquipmentID, f.ContractID, NULL AS MeterID, f.Amount, f.Cost, f.Quantity, ic.Description," + Environment.NewLine
                    + "                0 AS ActualMeterClicks, 0 AS BaseAndOverageMeterClicks, 0 AS BaseMeterClicks, 0 AS OverageMeterClicks, 0 AS UnderageMeterClicks" + Environment.NewLine
                    + "         FROM   AI_FulfillDetailBins f" + Environment.NewLine
                    + "         JOIN   ICItems ic ON ic.ItemID = f.ItemID" + Environment.NewLine
                    + "         UNION ALL" + Environment.NewLine
                    + "         SELECT m.InvoiceID, CASE ic.Type WHEN 'P' THEN 2 WHEN 'S' THEN 3 ELSE 1 END," + Environment.NewLine
                    + "                NULL, m.ReportID, m.DetailID, m.ReportMaterialBinID," + Environment.NewLine
                    + "                m.ItemID, m.EquipmentID, m.ContractID, NULL, m.Amount, m.Cost, m.Quantity, ic.Description, 0, 0, 0, 0, 0" + Environment.NewLine
                    + "         FROM   AI_ReportDetailBins m" + Environment.NewLine
                    + "         JOIN   ICItems ic ON ic.ItemID = m.ItemID" + Environment.NewLine
                    + "         UNION ALL" + Environment.NewLine
                    + "         SELECT l.InvoiceID, 4, NULL, l.ReportID, l.DetailID, NULL," + Environment.NewLine
                    + "                NULL, l.EquipmentID, l.ContractID, NULL, l.Amount, l.Cost, NULL, NULL, 0, 0, 0, 0, 0" + Environment.NewLine
                    + "         FROM   AI_ReportLabors l" + Environment.NewLine
                    + "         UNION ALL" + Environment.NewLine
                    + "         SELECT d.InvoiceID, 7, NULL, d.InvoiceID, d.DetailID, NULL," + Environment.NewLine
                    + "                NULL, NULL, NULL, NULL, d.Amount, d.Cost, NULL, NULL, 0, 0, 0, 0, 0" + Environment.NewLine
                    + "         FROM   ARInvoiceDetails d" + Environment.NewLine
                    + "         JOIN   AI_InvoiceIDs    ii ON ii.InvoiceID = d.InvoiceID" + Environment.NewLine
                    + "         UNION ALL" + Environment.NewLine
                    + "         SELECT b.InvoiceID, 8, NULL, b.ContractDetailID, b.RowID, NULL," + Environment.NewLine
                    + "                be.ItemID, be.EquipmentID, b.ContractID, bm.MeterID, b.AllocatedAmount, 0, NULL, cd.Description," + Environment.NewLine
                    + "                0, ISNULL(b.AllocatedCovCopies, 0), ISNULL(b.AllocatedCovCopies, 0), 0, 0" + Environment.NewLine
                    + "         FROM      AI_ContractBases    b" + Environment.NewLine
                    + "         LEFT JOIN SCContractDetails   cd ON cd.ContractDetailID = b.ContractDetailID" + Environment.NewLine
                    + "         LEFT JOIN SCBillingEquipments be ON be.BillingEquipmentID = b.BillingEquipmentID" + Environment.NewLine
                    + "         LEFT JOIN SCBillingMeters     bm ON bm.BillingMeterID = b.BillingMeterID" + Environment.NewLine
                    + "         WHERE  b.AllocatedAmount <> 0" + Environment.NewLine
                    + "         UNION ALL" + Environment.NewLine
                    + "         SELECT o.InvoiceID, 9, NULL, o.ContractDetailID, o.RowID, NULL," + Environment.NewLine
                    + "                be.ItemID, be.EquipmentID, cd.ContractID, bm.MeterID, o.AllocatedAmount, 0, NULL, cd.Description," + Environment.NewLine
                    + "                ISNULL(o.AllocatedCountedCopies, 0), ISNULL(o.AllocatedCoveredCopies, 0) + ISNULL(o.AllocatedCopies, 0), 0, ISNULL(o.AllocatedCopies, 0)," + Environment.NewLine
                    + "                CASE WHEN o.AllocatedCopies < 0 THEN -o.AllocatedCopies ELSE 0 END" + Environment.NewLine
                    + "         FROM      AI_ContractOverages o" + Environment.NewLine
                    + "         JOIN      SCContractDetails   cd ON cd.ContractDetailID = o.ContractDetailID" + Environment.NewLine
                    + "         LEFT JOIN SCBillingEquipments be ON be.BillingEquipmentID = o.BillingEquipmentID" + Environment.NewLine
                    + "         LEFT JOIN SCBillingMeters     bm ON bm.BillingMeterID = o.BillingMeterID" + Environment.NewLine
                    + "       )           x" + Environment.NewLine
                    + "JOIN   ARInvoices  i ON i.InvoiceID = x.InvoiceID", this._Connection);
                // Contract rows carry no cost. Base rows put the covered copies into both
                // BaseAndOverage and Base clicks. Overage rows put counted copies into Actual,
                // covered plus allocated copies into BaseAndOverage, allocated copies into Overage
                // and, when negative, their size into Underage: AllocatedCopies -30 with 100
                // covered gives BaseAndOverage 70, Overage -30, Underage 30. Dropped rows: items
                // missing from ICItems, base rows with a zero amount, overage rows without a
                // contract detail, and rows whose invoice is not in ARInvoices. A missing location
                // makes ShipToID the customer.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Runs once AI_InvoicedDetails is filled and before anything is written to the
                // analytics tables.
                TraceInstrumentInvoicedDetails(latestCutOff);

                // Only details not loaded by an earlier run are added; ParentCustomerID, ModelID
                // and MakeID come from the analytics tables as RefreshLinkagesInAnalytics keeps them.
                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.ardCustTransDetails (InvoiceID, TransactionTypeID, Void, CustomerID, ParentCustomerID, BillToID, ShipToID," + Environment.NewLine
                    + "                                             Period, Date, DetailTypeID, FulfillID, DetailID1, DetailID2, DetailID3," + Environment.NewLine
                    + "                                             ItemID, ParentItemID, EquipmentID, ModelID, MakeID, ContractID, MeterID, Amount, Cost, Quantity, Description," + Environment.NewLine
                    + "                                             ActualMeterClicks, BaseAndOverageMeterClicks, BaseMeterClicks, OverageMeterClicks, UnderageMeterClicks)" + Environment.NewLine
                    + "SELECT d.InvoiceID, d.TransactionTypeID, d.Void, d.CustomerID, c.ParentCustomerID, d.BillToID, d.ShipToID," + Environment.NewLine
                    + "       d.Period, d.Date, d.DetailTypeID, d.FulfillID, d.DetailID1, d.DetailID2, d.DetailID3," + Environment.NewLine
                    + "       d.ItemID, ISNULL(e.ItemID, d.ItemID), d.EquipmentID, e.ModelID, m.MakeID, d.ContractID, d.MeterID, d.Amount, d.Cost, d.Quantity, LEFT(d.Description, 255)," + Environment.NewLine
                    + "       d.ActualMeterClicks, d.BaseAndOverageMeterClicks, d.BaseMeterClicks, d.OverageMeterClicks, d.UnderageMeterClicks" + Environment.NewLine
                    + "FROM            AI_InvoicedDetails d" + Environment.NewLine
                    + "LEFT OUTER JOIN " + AnalyticsReference + ".dbo.ardCustomers  c ON c.CustomerID = d.CustomerID" + Environment.NewLine
                    + "LEFT OUTER JOIN " + AnalyticsReference + ".dbo.scdEquipments e ON e.EquipmentID = d.EquipmentID" + Environment.NewLine
                    + "LEFT OUTER JOIN " + AnalyticsReference + ".dbo.icdModels     m ON m.ModelID = e.ModelID" + Environment.NewLine
                    + "WHERE NOT EXISTS ( SELECT 1" + Environment.NewLine
                    + "                   FROM   " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "                   WHERE  td.InvoiceID = d.InvoiceID" + Environment.NewLine
                    + "                   AND    td.DetailTypeID = d.DetailTypeID" + Environment.NewLine
                    + "                   AND    ISNULL(td.DetailID1, 0) = ISNULL(d.DetailID1, 0)" + Environment.NewLine
                    + "                   AND    ISNULL(td.DetailID2, 0) = ISNULL(d.DetailID2, 0)" + Environment.NewLine
                    + "                   AND    ISNULL(td.DetailID3, 0) = ISNULL(d.DetailID3, 0) )", this._Connection);
                // A detail counts as loaded when InvoiceID, DetailTypeID and the three detail IDs
                // match, with NULL IDs compared as 0, so repeating a window adds nothing twice.
                // The IDs differ per source: sales use DetailID1 = line and DetailID3 = bin;
                // service rows use DetailID1 = report, DetailID2 = line, DetailID3 = bin; invoice
                // details use DetailID1 = invoice, DetailID2 = line; contract rows use DetailID1 =
                // contract detail, DetailID2 = staged row. ParentItemID falls back to the line's
                // item when the equipment is unknown.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // One distribution per new detail, covering the invoice period.
                sqlCOM = new SqlCommand(""
                    + "SELECT td.RowID AS ParentRowID," + Environment.NewLine
                    + "       td.Period AS CoveragePeriod," + Environment.NewLine
                    + "       td.Amount, td.Cost," + Environment.NewLine
                    + "       td.ActualMeterClicks, td.BaseAndOverageMeterClicks, td.BaseMeterClicks, td.OverageMeterClicks, td.UnderageMeterClicks" + Environment.NewLine
                    + "INTO   dbo.AI_InvoicedDistributions" + Environment.NewLine
                    + "FROM   " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "JOIN   ( SELECT DISTINCT InvoiceID FROM AI_InvoicedDetails ) n ON n.InvoiceID = td.InvoiceID" + Environment.NewLine
                    + "WHERE  NOT EXISTS ( SELECT 1 FROM " + AnalyticsReference + ".dbo.ardCustTransDistributions d WHERE d.ParentRowID = td.RowID )", this._Connection);
                // Picks every detail of the invoices staged in this call that has no distribution
                // yet, including details inserted by an earlier run without one. ParentRowID is
                // the detail's RowID in ardCustTransDetails.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.ardCustTransDistributions (ParentRowID, CoveragePeriod, Amount, Cost," + Environment.NewLine
                    + "                                             ActualMeterClicks, BaseAndOverageMeterClicks, BaseMeterClicks, OverageMeterClicks, UnderageMeterClicks)" + Environment.NewLine
                    + "SELECT ParentRowID, CoveragePeriod, Amount, Cost," + Environment.NewLine
                    + "       ActualMeterClicks, BaseAndOverageMeterClicks, BaseMeterClicks, OverageMeterClicks, UnderageMeterClicks" + Environment.NewLine
                    + "FROM   AI_InvoicedDistributions", this._Connection);
                // Staging the selection in AI_InvoicedDistributions first keeps the read of
                // ardCustTransDistributions in a separate statement from the insert into it.
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException; sqlCOM holds the last command
                // built, normally the one that failed.
                throw new ApplicationException("Add new customer transactions: " + e.Message + (sqlCOM != null ? Environment.NewLine + sqlCOM.CommandText : ""), e);
            }
        }

        /// <summary>
        /// Drops the staging tables of GetContractBaseBillingDetails, under the same keep rules as
        /// the other Clear...TempTables methods.
        /// </summary>
        private void ClearContractBaseBillingTempTables()
        {
            // The checks run in order and each logs its own reason; a timeout keeps the tables
            // whatever the other settings are.
            if (this._timedOutOnSQLExecution)
            {
                this.RecordInformationalText("Contract Base Billing Temp Tables not cleared on timeout");
                return;
            }
            // These settings are static, so every AnalyticsDataProcess shares them.
            if (AnalyticsDataProcess._sqlExceptionThrown && AnalyticsDataProcess._keepIntermediateTablesIfExceptionThrown)
            {
                this.RecordInformationalText("Contract Base Billing Temp Tables not removed because an exception was thrown");
                return;
            }
            else if (AnalyticsDataProcess._keepIntermediateTablesAlways)
            {
                this.RecordInformationalText("Contract Base Billing Temp Tables not removed by explicit setting.");
                return;
            }

            // A name that matches no table is skipped by the IF EXISTS test, so the list can hold
            // tables a given run never created.
            string[] tables = { "AI_MeterBase", "AI_ContBaseBillingToDistribute", "AI_TempCoveredCopies", "AI_TempBillingMetersX", "AI_TempBillingMeters",
                                "AI_ContractBilllingMeterGroupVolume", "AI_EquipBaseToDistribute", "AI_EquipBillingMGMeterCount", "AI_ContBillingBasesForMeterGroups",
                                "AI_TempSCBillingOverages", "AI_TempSCBillingEquiments" };

            foreach (string table in tables)
            {
                SqlCommand sqlCommand = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[" + table + "]') AND type=N'U') DROP TABLE dbo." + table, this._Connection);
                // Each drop gets its own command, with a fixed timeout of 100 instead of
                // _regularTimeoutInSeconds.
                this.ExecuteNonQuery(sqlCommand, 100);
            }
        }
    }
}
