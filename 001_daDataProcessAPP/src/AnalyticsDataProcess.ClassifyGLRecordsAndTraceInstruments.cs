/*
 * Rewrites classification columns on general ledger detail rows and runs other preparatory steps
 * of an analytics load against SQL Server. ClassifyGLRecords sends a fixed sequence of UPDATE
 * statements over gldSubDetails through _ConnectionDA. Each statement pairs one group of
 * transaction types with either the income-side or the expense-side account types, sets
 * FinancialClassID and a revenue or cost flag, and a last sweep puts any still-unclassified row in
 * class 5. DeleteAnalyticsData empties three ard tables on the same connection.
 * PrepareTraceInstruments drops AI_Trace tables through _Connection and resets the shared
 * _tracePassNumber counter, while ProcessServiceCallMetrics runs a licence-gated setup, process
 * and teardown sequence.
 */
namespace da_DataProcessAPP
{
    using DG.Utils;
    using System;
    using System.Data.SqlClient;

    public partial class AnalyticsDataProcess
    {
        #region Transform Methods
        /// <summary>
        /// Classifies gldSubDetails rows in place and returns nothing, reporting only through
        /// progress and RecordProcessStep. The seven targeted statements match disjoint
        /// transaction-type lists, and each pairs its list with one of two disjoint account-type
        /// sets, so any row is updated by at most one of them and their relative order does not
        /// change the result. Only the closing NULL sweep depends on running last. The flags are
        /// only ever set to 1 here and never cleared, so flag values already in the table are kept.
        /// </summary>
        private void ClassifyGLRecords(IProgressIndicator progress)
        {
            //Populate FinancialClasses and Populate Records
            SqlCommand cmdPopulate = null;

            // progress is optional; when it is null the stage is not announced, but classification
            // still runs.
            if (progress != null)
                progress.InitStage(0, "Classify GL records");

            // The step is recorded before any SQL runs, so the log shows this stage even if the
            // first update fails.
            RecordProcessStep("Classify GL records");

            // Compare the transaction type dependent on the Account type.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = 2,{Environment.NewLine}" +
                $"       IsRevenue = 1{Environment.NewLine}" +
                $"FROM   gldSubDetails       g{Environment.NewLine}" +
                $"JOIN   shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN   gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Contract Accrual', 'Contract Credit Memo', 'Contract Invoice'){Environment.NewLine}" +
                $"AND    a.AccountType IN ('Other Income', 'Revenue', 'Retained Earnings')", _ConnectionDA);

            // Contract transactions on income-side accounts get class 2 and IsRevenue = 1 whatever
            // their item, since this statement does not join icdItems. Rows of these types on
            // expense-side accounts are not touched here and fall to the closing sweep if they are
            // still NULL.
            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Service transactions on income-side accounts take their class from the item's Type.
            // The LEFT OUTER JOIN keeps lines with no ItemID or an unmatched one, and ISNULL turns
            // their missing Type into 'SVC'. For example, a Service Invoice line without an item,
            // posted to a Revenue account, gets FinancialClassID 2 and IsRevenue 1. A Type outside
            // the five listed codes yields NULL through ELSE NULL.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = CASE ISNULL(i.Type, 'SVC') WHEN 'SVC' THEN 2{Environment.NewLine}" +
                $"                                                     WHEN 'O'   THEN 4{Environment.NewLine}" +
                $"                                                     WHEN 'E'   THEN 1{Environment.NewLine}" +
                $"                                                     WHEN 'S'   THEN 3{Environment.NewLine}" +
                $"                                                     WHEN 'P'   THEN 4{Environment.NewLine}" +
                $"                                                     ELSE NULL{Environment.NewLine}" +
                $"                          END,{Environment.NewLine}" +
                $"        IsRevenue = 1{Environment.NewLine}" +
                $"FROM            gldSubDetails       g{Environment.NewLine}" +
                $"JOIN            shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN            gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"LEFT OUTER JOIN icdItems            i ON i.ItemID = g.ItemID{Environment.NewLine}" +
                $"WHERE   t.TransactionType IN ('Service Credit Memo', 'Service Invoice'){Environment.NewLine}" +
                $"AND     a.AccountType     IN ('Other Income', 'Revenue', 'Retained Earnings')", _ConnectionDA);

            // Like the others, this statement runs on _ConnectionDA with _regularTimeoutInSeconds.
            // If it fails, the exception leaves ClassifyGLRecords, the later statements do not
            // run, and rows already classified keep their new values.
            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Uses the same item mapping as the service revenue statement, but for expense-side
            // accounts, so it sets IsCost instead of IsRevenue. A line whose item has Type 'P' on
            // an Expense account gets class 4, the same class as 'O'.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = CASE ISNULL(i.Type, 'SVC') WHEN 'SVC' THEN 2{Environment.NewLine}" +
                $"                                                     WHEN 'O'   THEN 4{Environment.NewLine}" +
                $"                                                     WHEN 'E'   THEN 1{Environment.NewLine}" +
                $"                                                     WHEN 'S'   THEN 3{Environment.NewLine}" +
                $"                                                     WHEN 'P'   THEN 4{Environment.NewLine}" +
                $"                                                     ELSE NULL{Environment.NewLine}" +
                $"                          END,{Environment.NewLine}" +
                $"       IsCost = 1{Environment.NewLine}" +
                $"FROM            gldSubDetails       g{Environment.NewLine}" +
                $"JOIN            shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN            gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"LEFT OUTER JOIN icdItems            i ON i.ItemID = g.ItemID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Service Credit Memo', 'Service Invoice'){Environment.NewLine}" +
                $"AND    a.AccountType     IN ('Cost of Goods Sold', 'Expense', 'Other Expense')", _ConnectionDA);

            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Covers inventory, purchase and sales transactions on income-side accounts. Here a
            // missing item Type defaults to 'O', not 'SVC', and 'SVC' has no WHEN branch. So a
            // line whose item has Type 'SVC' gets NULL here rather than the 2 the service
            // statements give it.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = CASE ISNULL(i.Type, 'O') WHEN 'O'   THEN 4{Environment.NewLine}" +
                $"                                                   WHEN 'E'   THEN 1{Environment.NewLine}" +
                $"                                                   WHEN 'S'   THEN 3{Environment.NewLine}" +
                $"                                                   WHEN 'P'   THEN 4{Environment.NewLine}" +
                $"                                                   ELSE NULL{Environment.NewLine}" +
                $"                          END,{Environment.NewLine}" +
                $"       IsRevenue = 1{Environment.NewLine}" +
                $"FROM            gldSubDetails       g{Environment.NewLine}" +
                $"JOIN            shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN            gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"LEFT OUTER JOIN icdItems            i ON i.ItemID = g.ItemID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Inventory Cost Adjustment',{Environment.NewLine}" +
                $"                             'Inventory Qty Adj Decrease',{Environment.NewLine}" +
                $"                             'Inventory Qty Adj Increase',{Environment.NewLine}" +
                $"                             'Inventory Refurbishment',{Environment.NewLine}" +
                $"                             'Purchase Order Credit Memo',{Environment.NewLine}" +
                $"                             'Purchase Order Debit Memo',{Environment.NewLine}" +
                $"                             'Purchase Order Invoice',{Environment.NewLine}" +
                $"                             'Purchase Order Receipt',{Environment.NewLine}" +
                $"                             'Purchase Return',{Environment.NewLine}" +
                $"                             'Purchase Return/Receipt',{Environment.NewLine}" +
                $"                             'Sales Credit Memo',{Environment.NewLine}" +
                $"                             'Sales Fulfillment',{Environment.NewLine}" +
                $"                             'Sales Invoice'){Environment.NewLine}" +
                $"AND    a.AccountType IN ('Other Income', 'Revenue', 'Retained Earnings')", _ConnectionDA);

            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Expense-side counterpart of the inventory statement, with the same 'O' default and
            // the same code mapping, setting IsCost.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = CASE ISNULL(i.Type, 'O') WHEN 'O'  THEN 4{Environment.NewLine}" +
                $"                                                   WHEN 'E'  THEN 1{Environment.NewLine}" +
                $"                                                   WHEN 'S'  THEN 3{Environment.NewLine}" +
                $"                                                   WHEN 'P'  THEN 4{Environment.NewLine}" +
                $"                                                   ELSE NULL{Environment.NewLine}" +
                $"                          END,{Environment.NewLine}" +
                $"       IsCost = 1{Environment.NewLine}" +
                $"FROM            gldSubDetails       g{Environment.NewLine}" +
                $"JOIN            shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN            gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"LEFT OUTER JOIN icdItems            i ON i.ItemID = g.ItemID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Inventory Cost Adjustment',{Environment.NewLine}" +
                $"                             'Inventory Qty Adj Decrease',{Environment.NewLine}" +
                $"                             'Inventory Qty Adj Increase',{Environment.NewLine}" +
                $"                             'Inventory Refurbishment',{Environment.NewLine}" +
                $"                             'Purchase Order Credit Memo',{Environment.NewLine}" +
                $"                             'Purchase Order Debit Memo',{Environment.NewLine}" +
                $"                             'Purchase Order Invoice',{Environment.NewLine}" +
                $"                             'Purchase Order Receipt',{Environment.NewLine}" +
                $"                             'Purchase Return',{Environment.NewLine}" +
                $"                             'Purchase Return/Receipt',{Environment.NewLine}" +
                $"                             'Sales Credit Memo',{Environment.NewLine}" +
                $"                             'Sales Fulfillment',{Environment.NewLine}" +
                $"                             'Sales Invoice'){Environment.NewLine}" +
                $"AND    a.AccountType IN ('Cost of Goods Sold', 'Expense', 'Other Expense')", _ConnectionDA);

            // Runs with a fixed timeout value of 1400 instead of _regularTimeoutInSeconds, so
            // changing the regular timeout does not affect this statement.
            this.ExecuteNonQuery(cmdPopulate, 1400);

            // Cash, customer and vendor payment, journal, misc. charge and vendor document
            // transactions on income-side accounts get the flat class 4 with no item lookup.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = 4,{Environment.NewLine}" +
                $"       IsRevenue = 1{Environment.NewLine}" +
                $"FROM   gldSubDetails       g{Environment.NewLine}" +
                $"JOIN   shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN   gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Cashbook Deposit',{Environment.NewLine}" +
                $"                             'Cashbook Instant Check',{Environment.NewLine}" +
                $"                             'Cashbook Receipt',{Environment.NewLine}" +
                $"                             'Cashbook Transaction',{Environment.NewLine}" +
                $"                             'Customer Applied Payment',{Environment.NewLine}" +
                $"                             'Customer Applied Payment Reversal',{Environment.NewLine}" +
                $"                             'Customer Payment',{Environment.NewLine}" +
                $"                             'Customer Payment Reversal',{Environment.NewLine}" +
                $"                             'General Journal',{Environment.NewLine}" +
                $"                             'Misc. Charge Credit Memo',{Environment.NewLine}" +
                $"                             'Misc. Charge Debit Memo',{Environment.NewLine}" +
                $"                             'Misc. Charge Invoice',{Environment.NewLine}" +
                $"                             'Vendor Applied Payment',{Environment.NewLine}" +
                $"                             'Vendor Applied Payment Reversal',{Environment.NewLine}" +
                $"                             'Vendor Credit Memo',{Environment.NewLine}" +
                $"                             'Vendor Debit Memo',{Environment.NewLine}" +
                $"                             'Vendor Invoice',{Environment.NewLine}" +
                $"                             'Vendor Payment',{Environment.NewLine}" +
                $"                             'Vendor Payment Reversal'){Environment.NewLine}" +
                $"AND    a.AccountType IN ('Other Income', 'Revenue', 'Retained Earnings')", _ConnectionDA);

            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Expense-side counterpart of the flat class 4 statement, setting IsCost instead of
            // IsRevenue.
            cmdPopulate = new SqlCommand($"UPDATE g{Environment.NewLine}" +
                $"SET    FinancialClassID = 4,{Environment.NewLine}" +
                $"       IsCost = 1{Environment.NewLine}" +
                $"FROM   gldSubDetails       g{Environment.NewLine}" +
                $"JOIN   shdTransactionTypes t ON t.TransactionTypeID = g.TransactionTypeID{Environment.NewLine}" +
                $"JOIN   gldAccounts         a ON g.AccountID = a.AccountID{Environment.NewLine}" +
                $"WHERE  t.TransactionType IN ('Cashbook Deposit',{Environment.NewLine}" +
                $"                             'Cashbook Instant Check',{Environment.NewLine}" +
                $"                             'Cashbook Receipt',{Environment.NewLine}" +
                $"                             'Cashbook Transaction',{Environment.NewLine}" +
                $"                             'Customer Applied Payment',{Environment.NewLine}" +
                $"                             'Customer Applied Payment Reversal',{Environment.NewLine}" +
                $"                             'Customer Payment',{Environment.NewLine}" +
                $"                             'Customer Payment Reversal',{Environment.NewLine}" +
                $"                             'General Journal',{Environment.NewLine}" +
                $"                             'Misc. Charge Credit Memo',{Environment.NewLine}" +
                $"                             'Misc. Charge Debit Memo',{Environment.NewLine}" +
                $"                             'Misc. Charge Invoice',{Environment.NewLine}" +
                $"                             'Vendor Applied Payment',{Environment.NewLine}" +
                $"                             'Vendor Applied Payment Reversal',{Environment.NewLine}" +
                $"                             'Vendor Credit Memo',{Environment.NewLine}" +
                $"                             'Vendor Debit Memo',{Environment.NewLine}" +
                $"                             'Vendor Invoice',{Environment.NewLine}" +
                $"                             'Vendor Payment',{Environment.NewLine}" +
                $"                             'Vendor Payment Reversal'){Environment.NewLine}" +
                $"AND    a.AccountType IN ('Cost of Goods Sold', 'Expense', 'Other Expense')", _ConnectionDA);

            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);

            // Sweeps the whole table, not only joined rows, and gives class 5 to any row still
            // NULL. That covers rows whose transaction type is in no list above, rows whose
            // account type is in neither set, and rows the CASE expressions left NULL. It sets
            // neither flag, so those rows keep their existing IsRevenue and IsCost values. Run
            // before the other statements, it would leave the NULLs those CASE expressions
            // produce.
            cmdPopulate = new SqlCommand($"UPDATE gldSubDetails{Environment.NewLine}" +
                $"SET    FinancialClassID = 5{Environment.NewLine}" +
                $"WHERE  FinancialClassID IS NULL", _ConnectionDA);

            this.ExecuteNonQuery(cmdPopulate, _regularTimeoutInSeconds);
        }

        /// <summary>
        /// Empties the three ard customer transaction tables on _ConnectionDA, each with a fixed
        /// timeout value of 1200. Each DELETE has no WHERE clause, so every row of the table is
        /// removed.
        /// </summary>
        private void DeleteAnalyticsData()
        {
            try
            {
                // The summary table is cleared first, then distributions, then details. The
                // statements run one at a time, so if one fails, the tables after it are not
                // cleared and the earlier deletes stay done.
                SqlCommand cmdDelete = new SqlCommand("DELETE FROM ardCustTransDistSummary", _ConnectionDA);
                this.ExecuteNonQuery(cmdDelete, 1200);

                cmdDelete = new SqlCommand("DELETE FROM ardCustTransDistributions", _ConnectionDA);
                this.ExecuteNonQuery(cmdDelete, 1200);

                cmdDelete = new SqlCommand("DELETE FROM ardCustTransDetails", _ConnectionDA);
                this.ExecuteNonQuery(cmdDelete, 1200);
            }
            catch (Exception ex)
            {
                // Any failure, including a command timeout, is rethrown as ApplicationException
                // with the prefixed message and the original exception as InnerException. Callers
                // therefore see one exception type for this step.
                throw new ApplicationException("Failed to clear analytics data: " + ex.Message, ex);
            }
        }
        #endregion TransformMethods

        #region Trace Instruments
        /// <summary>
        /// Drops each AI_Trace table in dbo through _Connection, a different field from the
        /// _ConnectionDA used for classification and deletes. Each statement first checks
        /// sys.objects for a user table (type 'U') with that name, so a table that does not exist
        /// is skipped without an error. The method can therefore run again on a database where some
        /// or none of the tables exist.
        /// </summary>
        private void PrepareTraceInstruments()
        {
            SqlCommand cmdDrop = null;

            // Each drop runs with a fixed timeout value of 100. A failure propagates at once and
            // leaves the remaining tables in place.
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TracePPH]') AND type=N'U') DROP TABLE dbo.AI_TracePPH", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceBillingsEx]') AND type=N'U') DROP TABLE dbo.AI_TraceBillingsEx", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceBillingsExDist]') AND type=N'U') DROP TABLE dbo.AI_TraceBillingsExDist", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceBillingsExDist2]') AND type=N'U') DROP TABLE dbo.AI_TraceBillingsExDist2", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContractBases]') AND type=N'U') DROP TABLE dbo.AI_TraceContractBases", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContractOverages]') AND type=N'U') DROP TABLE dbo.AI_TraceContractOverages", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContractOveragesForecasted]') AND type=N'U') DROP TABLE dbo.AI_TraceContractOveragesForecasted", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContractBillings]') AND type=N'U') DROP TABLE dbo.AI_TraceContractBillings", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceMeterBase]') AND type=N'U') DROP TABLE dbo.AI_TraceMeterBase", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContBaseToDistribute]') AND type=N'U') DROP TABLE dbo.AI_TraceContBaseToDistribute", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceEquipBaseToDistribute]') AND type=N'U') DROP TABLE dbo.AI_TraceEquipBaseToDistribute", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceContMeterGroupVolume]') AND type=N'U') DROP TABLE dbo.AI_TraceContMeterGroupVolume", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceEquipMGMeterCount]') AND type=N'U') DROP TABLE dbo.AI_TraceEquipMGMeterCount", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceInvoiceIDs]') AND type=N'U') DROP TABLE dbo.AI_TraceInvoiceIDs", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);
            cmdDrop = new SqlCommand($"IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_TraceVoucherIDs]') AND type=N'U') DROP TABLE dbo.AI_TraceVoucherIDs", _Connection);
            this.ExecuteNonQuery(cmdDrop, 100);

            // The counter is reset only after every drop has succeeded; if any drop throws,
            // _tracePassNumber keeps its previous value.
            _tracePassNumber = 0;
        }

        private void TraceInstrumentInvoicedDetails(DateTime cutoffDate)
        {
        }

        private void TraceInstrumentContractBaseBilling()
        {
        }
        #endregion Trace Instruments

        /// <summary>
        /// Runs the service call metrics module only when
        /// DigitalAnalyticsLicense.ServiceCallMetricsEnabled is true. Otherwise it only records a
        /// skip message and touches no data.
        /// </summary>
        private void ProcessServiceCallMetrics(IProgressIndicator progress)
        {
            if (DigitalAnalyticsLicense.ServiceCallMetricsEnabled)
            {
                // As in ClassifyGLRecords, a null progress skips only the stage announcement.
                if (progress != null)
                    progress.InitStage(0, "Module: Service Call Metrics");

                RecordProcessStep("Module: Service Call Metrics");

                // Setup runs before ServiceCallMetricsProcess. The finally block calls teardown
                // even when setup or processing throws, and the exception still propagates after
                // teardown. If teardown itself throws, its exception replaces the earlier one.
                try
                {
                    ServiceCallMetricsSetup();

                    ServiceCallMetricsProcess();
                }
                finally
                {
                    // Reached on both the success and the failure paths, including when setup
                    // stopped partway, and always passes true.
                    ServiceCallMetricsTeardown(true);
                }
            }
            else
            {
                RecordProcessStep("Service Call Metrics not enabled.");
            }
        }
    }
}
