/*
 * Rebuilds derived analytics data in a SQL Server database by running a fixed sequence of SQL
 * statements built as strings over two connections, _Connection and _ConnectionDA.
 * RefreshAnalyticsData drives the rebuild: it empties the period tables, calls the period,
 * backing-record, GL and customer-transaction steps in a set order, then runs the three refresh
 * methods defined here and stamps aidControl. Statements on _Connection that touch tables such as
 * ardCustTransDetails or icdItemValues qualify them with AnalyticsReference, while statements on
 * _ConnectionDA name them unqualified. Two cleanup methods drop AI_ work tables, one from a fixed
 * list that honours keep settings and one by name pattern.
 */
using DG.Utils;
using System;
using System.Data;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Drops a fixed list of AI_ work tables unless one of three guards applies. Each guard
        /// logs its reason and returns before any DROP runs, so every table in the list is left in
        /// place.
        /// </summary>
        private void DropCustomerTransactionTempTables()
        {

            // The timeout check comes first and ignores both keep settings, so after a timeout
            // these tables are never dropped here.
            if (_timedOutOnSQLExecution)
            {
                RecordInformationalText("Customer Transaction Temp Tables not cleared on timeout");
                return;
            }

            // An exception alone is not enough; the tables are kept only when
            // _keepIntermediateTablesIfExceptionThrown is also true.
            if (_sqlExceptionThrown && _keepIntermediateTablesIfExceptionThrown)
            {
                RecordInformationalText("Customer Transaction Temp Tables not removed because an exception was thrown");
                return;
            }

            // Checked last, so with this setting true the tables survive even a run that had no
            // timeout or exception.
            if (_keepIntermediateTablesAlways == true)
            {
                RecordInformationalText("Customer Transaction Temp Tables not removed by explicit setting.");
                return;
            }

            string strSQL;
            SqlCommand sqlCOM;

            // Each statement checks INFORMATION_SCHEMA before dropping, so the method runs without
            // error when some or all of these tables were never created.
            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_BillingsEx' ) DROP TABLE dbo.AI_BillingsEx;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_BillingsExDistUO' ) DROP TABLE dbo.AI_BillingsExDistUO;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);


            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_BillingsExDist' ) DROP TABLE dbo.AI_BillingsExDist;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_BillingsExDist2' ) DROP TABLE dbo.AI_BillingsExDist2;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_PostingPeriodsHistory' ) DROP TABLE dbo.AI_PostingPeriodsHistory;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ContractBases' ) DROP TABLE dbo.AI_ContractBases;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ContractOverages' ) DROP TABLE dbo.AI_ContractOverages;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ContractOveragesForecasted' ) DROP TABLE dbo.AI_ContractOveragesForecasted;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_VoucherIDs' ) DROP TABLE dbo.AI_VoucherIDs;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_InvoicedDistributions' ) DROP TABLE dbo.AI_InvoicedDistributions;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_InvoicedDetails' ) DROP TABLE dbo.AI_InvoicedDetails;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ReportDetailBins' ) DROP TABLE dbo.AI_ReportDetailBins;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_FulfillDetailBins' ) DROP TABLE dbo.AI_FulfillDetailBins;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_ReportLabors' ) DROP TABLE dbo.AI_ReportLabors;";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM);

            // Only this last drop passes _regularTimeoutInSeconds; the earlier drops use whatever
            // the one-argument ExecuteNonQuery applies.
            strSQL = "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_GLJournalIDs' ) DROP TABLE dbo.AI_GLJournalIDs";
            sqlCOM = new SqlCommand(strSQL, this._Connection);
            ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);
        }

        /// <summary>
        /// Drops every table in any schema whose name starts with AI_, as listed by
        /// INFORMATION_SCHEMA. It covers the fixed list above and any other AI_ table, and it
        /// checks none of the keep settings.
        /// </summary>
        private void DropAnalyticsTempTables()
        {
            string strSQL;

            // In LIKE an underscore is a single-character wildcard; writing it as [_] makes it
            // literal, so only names that begin with the three characters AI_ match, and a name
            // such as AIX1 does not.
            SqlDataAdapter sdaADO = new SqlDataAdapter("SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'AI[_]%'", this._Connection);
            DataTable dt = new DataTable("TableNames");

            try
            {
                // Fill reads the whole name list into the DataTable before any DROP runs, so the
                // drops do not run against an open reader on the same connection.
                sdaADO.Fill(dt);
                foreach (DataRow r in dt.Rows)
                {
                    // Schema and table names are bracket-quoted with every ] doubled, so a name
                    // such as a]b becomes [a]]b] and still parses as one identifier.
                    strSQL = "DROP TABLE [" + r[0].ToString().Replace("]", "]]") + "].[" + r[1].ToString().Replace("]", "]]") + "]";
                    SqlCommand sqlCOM = new SqlCommand(strSQL, this._Connection);
                    ExecuteNonQuery(sqlCOM);
                }
            }
            catch (Exception e)
            {
                // A failure partway through the loop stops the remaining drops. The original
                // exception is kept as InnerException.
                throw new ApplicationException("Failed to remove old temp tables: " + e.Message, e);
            }
        }

        /// <summary>
        /// Brings ardCustTransDetails into line with source data in a fixed order: copy void flags,
        /// copy out-cost fields from fulfilment details and service report materials, assign
        /// FinancialClassID by rule, then replace missing ItemIDs with negative placeholders.
        /// </summary>
        private void RefreshCustomerTransactionInfo(IProgressIndicator progress)
        {
            // progress may be null; the stage is then skipped, but the step is still recorded.
            if (progress != null)
                progress.InitStage(0, "Refresh customer transaction info");
            RecordProcessStep("Refresh customer transaction info");

            try
            {
                string strSQL;
                SqlCommand sqlCOM;

                // Only rows whose Void differs from ARInvoices are written. A row where either
                // side is NULL does not satisfy <> and is left unchanged.
                strSQL = ""
                    + "UPDATE td" + Environment.NewLine
                    + "SET    Void = ari.Void" + Environment.NewLine
                    + "FROM   " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "JOIN   ARInvoices ari ON ari.InvoiceID = td.InvoiceID" + Environment.NewLine
                    + "WHERE  ari.Void <> td.Void";
                sqlCOM = new SqlCommand(strSQL, this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Fulfilment costs: the LEFT JOIN finds a bin row only when its FulFillDetailBinID
                // equals td.DetailID3. When a bin row is found, ISNULL takes the bin's value,
                // otherwise the detail's. UseBaseOutCost and OutCostRate always come from the
                // detail row. Rows with no matching SOFulfillDetails row are not touched.
                strSQL = ""
                    + "UPDATE td" + Environment.NewLine
                    + "SET    CalculatedOutCost = ISNULL(fdb.CalculatedOutCost, fd.CalculatedOutCost)," + Environment.NewLine
                    + "       OutCost = ISNULL(fdb.OutCost, fd.OutCost)," + Environment.NewLine
                    + "       OutCostExtended = ISNULL(fdb.OutCostExtended, fd.OutCostExtended)," + Environment.NewLine
                    + "       UseBaseOutCost = fd.UseBaseOutCost," + Environment.NewLine
                    + "       OverrideOutCost = ISNULL(fdb.OverrideOutCost, fd.OverrideOutCost)," + Environment.NewLine
                    + "       OutCostRate = fd.OutCostRate" + Environment.NewLine
                    + "FROM       " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "JOIN       SOFulfillDetails fd ON fd.FulfillID = td.FulfillID AND fd.DetailID = td.DetailID1" + Environment.NewLine
                    + "LEFT OUTER JOIN SOFulfillDetailBins fdb ON fdb.FulfillID = fd.FulfillID" + Environment.NewLine
                    + "                                       AND fdb.DetailID = fd.DetailID AND fdb.FulFillDetailBinID = td.DetailID3";
                sqlCOM = new SqlCommand(strSQL, this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Service report materials on invoices with TransactionTypeID 7 and DetailTypeID 1
                // to 3, matched by report, detail and item. As above, bin values take precedence
                // over material values through ISNULL.
                strSQL = ""
                    + "UPDATE td" + Environment.NewLine
                    + "SET    CalculatedOutCost = ISNULL(rmb.CalculatedOutCost, rm.CalculatedOutCost)," + Environment.NewLine
                    + "       OutCost = ISNULL(rmb.OutCost, rm.OutCost)," + Environment.NewLine
                    + "       OutCostExtended = ISNULL(rmb.OutCostExtended, rm.OutCostExtended)," + Environment.NewLine
                    + "       UseBaseOutCost = rm.UseBaseOutCost," + Environment.NewLine
                    + "       OverrideOutCost = ISNULL(rmb.OverrideOutCost, rm.OverrideOutCost)," + Environment.NewLine
                    + "       OutCostRate = rm.OutCostRate" + Environment.NewLine
                    + "FROM            " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "JOIN            ARInvoices ari ON ari.InvoiceID = td.InvoiceID" + Environment.NewLine
                    + "                              AND ari.TransactionTypeID = 7" + Environment.NewLine
                    + "JOIN            SCReportMaterials rm ON rm.ReportID = td.DetailID1" + Environment.NewLine
                    + "                                    AND rm.DetailID = td.DetailID2" + Environment.NewLine
                    + "                                    AND rm.ItemID = td.ItemID" + Environment.NewLine
                    + "LEFT OUTER JOIN SCReportMaterialBins rmb ON rmb.ReportID = rm.ReportID" + Environment.NewLine
                    + "                                        AND rmb.DetailID = rm.DetailID" + Environment.NewLine
                    + "                                        AND rmb.ReportMaterialBinID = td.DetailID3" + Environment.NewLine
                    + "WHERE  td.DetailTypeID IN (1,2,3)";
                sqlCOM = new SqlCommand(strSQL, this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Same join as the statement above, but for TransactionTypeID 8, with the three
                // cost fields and OutCostRate negated. For example, a material OutCost of 12.50 is
                // stored as -12.50. OverrideOutCost and UseBaseOutCost keep their sign.
                strSQL = ""
                    + "UPDATE td" + Environment.NewLine
                    + "SET    CalculatedOutCost = -ISNULL(rmb.CalculatedOutCost, rm.CalculatedOutCost)," + Environment.NewLine
                    + "       OutCost = -ISNULL(rmb.OutCost, rm.OutCost)," + Environment.NewLine
                    + "       OutCostExtended = -ISNULL(rmb.OutCostExtended, rm.OutCostExtended)," + Environment.NewLine
                    + "       UseBaseOutCost = rm.UseBaseOutCost," + Environment.NewLine
                    + "       OverrideOutCost = ISNULL(rmb.OverrideOutCost, rm.OverrideOutCost)," + Environment.NewLine
                    + "       OutCostRate = -rm.OutCostRate" + Environment.NewLine
                    + "FROM            " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine
                    + "JOIN            ARInvoices ari ON ari.InvoiceID = td.InvoiceID" + Environment.NewLine
                    + "                              AND ari.TransactionTypeID = 8" + Environment.NewLine
                    + "JOIN            SCReportMaterials rm ON rm.ReportID = td.DetailID1" + Environment.NewLine
                    + "                                    AND rm.DetailID = td.DetailID2" + Environment.NewLine
                    + "                                    AND rm.ItemID = td.ItemID" + Environment.NewLine
                    + "LEFT OUTER JOIN SCReportMaterialBins rmb ON rmb.ReportID = rm.ReportID" + Environment.NewLine
                    + "                                        AND rmb.DetailID = rm.DetailID" + Environment.NewLine
                    + "                                        AND rmb.ReportMaterialBinID = td.DetailID3" + Environment.NewLine
                    + "WHERE  td.DetailTypeID IN (1,2,3)";
                sqlCOM = new SqlCommand(strSQL, this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);


                // From here on, statements run on _ConnectionDA. Every class rule is limited to
                // FinancialClassID IS NULL, so the first rule that matches a row decides its
                // class, and a class already set, whether by an earlier rule or an earlier run, is
                // never overwritten.
                strSQL = ""
                    + "--Contract Invoice Details" + Environment.NewLine
                    + "UPDATE d" + Environment.NewLine
                    + "SET    FinancialClassID = 2" + Environment.NewLine
                    + "FROM   ardCustTransDetails d" + Environment.NewLine
                    + "WHERE  d.TransactionTypeID IN (9,10,11)" + Environment.NewLine
                    + "AND    d.FinancialClassID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                strSQL = ""
                    + "-- Misc Invoice Details" + Environment.NewLine
                    + "UPDATE d" + Environment.NewLine
                    + "SET    FinancialClassID = 4" + Environment.NewLine
                    + "FROM   ardCustTransDetails d" + Environment.NewLine
                    + "WHERE  d.TransactionTypeID IN (4,5,6)" + Environment.NewLine
                    + "AND    d.FinancialClassID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // This rule depends on missing ItemIDs still being NULL. The placeholder step at
                // the end fills them in, and after that this filter would match nothing.
                strSQL = ""
                    + "-- Service Invoice Details with no ItemID" + Environment.NewLine
                    + "UPDATE d" + Environment.NewLine
                    + "SET    FinancialClassID = 2" + Environment.NewLine
                    + "FROM   ardCustTransDetails d" + Environment.NewLine
                    + "WHERE  d.TransactionTypeID IN (7,8)" + Environment.NewLine
                    + "AND    d.ItemID IS NULL" + Environment.NewLine
                    + "AND    d.FinancialClassID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // The class comes from the item's Type in icdItems. A Type not listed yields NULL,
                // which leaves the row for the catch-all rule below. Rows whose ItemID has no
                // icdItems row are not joined and also fall through.
                strSQL = ""
                    + "-- Sales and Service Invoice Details with ItemID" + Environment.NewLine
                    + "UPDATE d" + Environment.NewLine
                    + "SET    FinancialClassID = CASE i.Type WHEN 'O' THEN 4" + Environment.NewLine
                    + "                                      WHEN 'E' THEN 1" + Environment.NewLine
                    + "                                      WHEN 'S' THEN 3" + Environment.NewLine
                    + "                                      WHEN 'P' THEN 4" + Environment.NewLine
                    + "                                      ELSE NULL" + Environment.NewLine
                    + "                          END" + Environment.NewLine
                    + "FROM   ardCustTransDetails d" + Environment.NewLine
                    + "JOIN   icdItems            i ON i.ItemID = d.ItemID" + Environment.NewLine
                    + "WHERE  d.TransactionTypeID IN (1,2,3,7,8)" + Environment.NewLine
                    + "AND    d.FinancialClassID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Catch-all: any row still NULL after the rules above gets 6, so after this
                // statement no row has a NULL FinancialClassID.
                strSQL = ""
                    + "-- Set everything else to 'N.A.'" + Environment.NewLine
                    + "UPDATE d" + Environment.NewLine
                    + "SET    FinancialClassID = 6" + Environment.NewLine
                    + "FROM   ardCustTransDetails d" + Environment.NewLine
                    + "WHERE  d.FinancialClassID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // Runs last so the class rules above still see NULL ItemIDs. Each missing ItemID
                // becomes the negated DetailTypeID; for example, DetailTypeID 3 gives ItemID -3.
                // If DetailTypeID is also NULL, the result stays NULL.
                strSQL = ""
                    + "UPDATE ardCustTransDetails" + Environment.NewLine
                    + "SET    ItemID = -1*DetailTypeID" + Environment.NewLine
                    + "WHERE  ItemID IS NULL";
                sqlCOM = new SqlCommand(strSQL, this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);
            }
            catch (Exception e)
            {
                // The message prefix names the step; the original exception is kept as
                // InnerException.
                throw new ApplicationException("Refresh invoiced details: " + e.Message, e);
            }

        }

        /// <summary>
        /// Rebuilds aidDiagnosticIssues from scratch. It clears the table, resets its identity,
        /// reads each constraint with its source-table metadata, then runs one INSERT ... SELECT
        /// per constraint, adding one row for each source record that constraint matches.
        /// </summary>
        private void RefreshDiagnosticIssues(IProgressIndicator progress)
        {
            SqlCommand sqlCOM = null;
            DataTable dtCons = new DataTable("ConstraintList");

            if (progress != null)
                progress.InitStage(0, "Refreshing diagnostics issues");
            RecordProcessStep("Refresh diagnostics issues");

            try
            {
                sqlCOM = new SqlCommand("DELETE FROM aidDiagnosticIssues", this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // A DELETE leaves the identity counter where it was, so RESEED is what restarts
                // the numbering.
                sqlCOM = new SqlCommand("DBCC CHECKIDENT(aidDiagnosticIssues, RESEED , 1)", this._ConnectionDA);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

                // The inner joins also filter: a constraint whose PrognosisID or SourceID has no
                // matching row is skipped.
                sqlCOM = new SqlCommand(""
                    + "SELECT c.ConstraintID," + Environment.NewLine
                    + "       c.PrognosisID," + Environment.NewLine
                    + "       c.SourceID," + Environment.NewLine
                    + "       s.Name AS TableName," + Environment.NewLine
                    + "       s.KeyColumnName," + Environment.NewLine
                    + "       s.DisplayColumnName," + Environment.NewLine
                    + "       c.JoinClause," + Environment.NewLine
                    + "       c.WHEREClause" + Environment.NewLine
                    + "FROM   aidDiagnosticContraints  c" + Environment.NewLine
                    + "JOIN   aidDiagnosticPrognoses d ON c.PrognosisID=d.PrognosisID" + Environment.NewLine
                    + "JOIN   aidDiagnosticSources      s ON c.SourceID=s.SourceID", this._ConnectionDA);
                SqlDataAdapter sdaCons = new SqlDataAdapter(sqlCOM);
                RecordSQLTrace(sqlCOM.CommandText, false);
                // Fill loads every constraint before the first insert runs, so the inserts on
                // _Connection never interleave with reading this list.
                sdaCons.Fill(dtCons);

                // Each constraint row supplies the SQL fragments for one statement. With SourceID
                // 3, PrognosisID 5, TableName T, KeyColumnName K and DisplayColumnName N, the text
                // is INSERT ... SELECT 3, s.K, 5, s.N FROM T s, then the JoinClause line, then
                // WHERE followed by WHEREClause. The JoinClause and WHEREClause fragments must
                // therefore refer to the source table through alias s.
                foreach (DataRow dr in dtCons.Rows)
                {
                    // The (int) and (string) casts throw InvalidCastException when a column holds
                    // DBNull. The catch below then reports a Diagnostics failure, and the
                    // remaining constraints are not processed.
                    sqlCOM = new SqlCommand(""
                        + "INSERT INTO " + AnalyticsReference + ".dbo.aidDiagnosticIssues(SourceID, RecordID, PrognosisID, DisplayColumnValue) " + Environment.NewLine
                        + "SELECT " + ((int)dr["SourceID"]).ToString() + ", " + Environment.NewLine
                        + "       s." + (string)dr["KeyColumnName"] + "," + Environment.NewLine
                        + "       " + ((int)dr["PrognosisID"]).ToString() + "," + Environment.NewLine
                        + "       s." + (string)dr["DisplayColumnName"] + Environment.NewLine
                        + "FROM   " + (string)dr["TableName"] + " s" + Environment.NewLine
                        + (string)dr["JoinClause"] + Environment.NewLine
                        + "WHERE  " + (string)dr["WHEREClause"], this._Connection);
                    // The 120-second timeout is set on the command object itself; ExecuteNonQuery
                    // is called here without a timeout argument.
                    sqlCOM.CommandTimeout = 120;
                    ExecuteNonQuery(sqlCOM);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Diagnostics: " + e.Message, e);
            }
        }

        /// <summary>
        /// Replaces icdItemValues with inventory snapshots per item. A DaysAgo 0 row holds the
        /// current ledger position and all-time cost of goods sold. Rows at 90, 180 and 365 days
        /// hold the position as of that many days ago, the COGS posted since then, and a turnover
        /// ratio. The later snapshots read the DaysAgo 0 rows back from the same table, so the
        /// DELETE and the 0-day insert must come first.
        /// </summary>
        private void RefreshItemValues(IProgressIndicator progress)
        {

            if (progress != null)
                progress.InitStage(0, "Refresh item values");
            RecordProcessStep("Refresh item values");

            try
            {
                SqlCommand sqlCOM = new SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.icdItemValues", this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);


                // Current position: Quantity and EndCost sum every ICLedger row per item. COGS
                // sums gldSubDetails amounts on accounts whose type is Cost of Goods Sold, and
                // ISNULL makes it 0 for items with none. Turnover is fixed at 0 for this snapshot.
                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.icdItemValues (ItemID, DaysAgo, Quantity, EndCost, COGS, Turnover)" + Environment.NewLine
                    + "SELECT i.ItemID," + Environment.NewLine
                    + "       0 AS DaysAgo," + Environment.NewLine
                    + "       i.Quantity," + Environment.NewLine
                    + "       i.EndCost," + Environment.NewLine
                    + "       ISNULL(c.COGS, 0) AS COGS," + Environment.NewLine
                    + "       0 AS TurnOver" + Environment.NewLine
                    + "FROM            ( SELECT ItemID," + Environment.NewLine
                    + "                         SUM(Quantity) AS Quantity," + Environment.NewLine
                    + "                         SUM(Amount) AS EndCost" + Environment.NewLine
                    + "                  FROM   ICLedger" + Environment.NewLine
                    + "                  GROUP BY ItemID" + Environment.NewLine
                    + "                ) i" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT d.ItemID," + Environment.NewLine
                    + "                  SUM(d.Amount) AS COGS" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.gldSubDetails d" + Environment.NewLine
                    + "                  JOIN   GLAccounts                              g ON d.AccountID=g.AccountID" + Environment.NewLine
                    + "                  JOIN   GLAccountTypes                          t ON g.AccountTypeID=t.AccountTypeID" + Environment.NewLine
                    + "                  WHERE  d.ItemID IS NOT NULL" + Environment.NewLine
                    + "                  AND    t.AccountType = 'Cost of Goods Sold'" + Environment.NewLine
                    + "                  GROUP BY d.ItemID" + Environment.NewLine
                    + "                ) c ON i.ItemID = c.ItemID", this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);


                // The position 90 days ago comes from ledger rows more than 90 days old, so an
                // item with no such rows gets no 90-day row. COGS covers 0 to 90 days back
                // inclusive. Turnover is COGS over the average of the earlier and current EndCost:
                // with 400 then, 600 now and COGS 250, the average is 500 and turnover is 0.5. A
                // zero sum gives 0 instead of a division by zero. The v join always finds the
                // item, because every ItemID in ICLedger received a DaysAgo 0 row above.
                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.icdItemValues (ItemID, DaysAgo, Quantity, EndCost, COGS, Turnover)" + Environment.NewLine
                    + "SELECT i.ItemID," + Environment.NewLine
                    + "       90 AS DaysAgo," + Environment.NewLine
                    + "       i.Quantity," + Environment.NewLine
                    + "       i.EndCost," + Environment.NewLine
                    + "       ISNULL(c.COGS, 0) AS COGS," + Environment.NewLine
                    + "       CASE WHEN (i.EndCost + v.EndCost) = 0 THEN 0 ELSE ((ISNULL(c.COGS, 0)) / (CONVERT(DECIMAL(18,6), (i.EndCost + v.EndCost)) / 2)) END AS Turnover" + Environment.NewLine
                    + "FROM            ( SELECT ItemID," + Environment.NewLine
                    + "                         SUM(Quantity) AS Quantity," + Environment.NewLine
                    + "                         SUM(Amount) AS EndCost" + Environment.NewLine
                    + "                  FROM   ICLedger" + Environment.NewLine
                    + "                  WHERE  DATEDIFF(DAY, Date, GetDate()) > 90" + Environment.NewLine
                    + "                  GROUP BY ItemID" + Environment.NewLine
                    + "                ) i" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT ItemID," + Environment.NewLine
                    + "                         EndCost" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.icdItemValues" + Environment.NewLine
                    + "                  WHERE  DaysAgo=0" + Environment.NewLine
                    + "                ) v ON v.ItemID=i.ItemID" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT d.ItemID," + Environment.NewLine
                    + "                  SUM(d.Amount) AS COGS" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.gldSubDetails d" + Environment.NewLine
                    + "                  JOIN   GLAccounts                              g ON d.AccountID=g.AccountID" + Environment.NewLine
                    + "                  JOIN   GLAccountTypes                          t ON g.AccountTypeID=t.AccountTypeID" + Environment.NewLine
                    + "                  WHERE  d.ItemID IS NOT NULL" + Environment.NewLine
                    + "                  AND    DATEDIFF(DAY, d.Date, GetDate()) BETWEEN 0 AND 90" + Environment.NewLine
                    + "                  AND    t.AccountType = 'Cost of Goods Sold'" + Environment.NewLine
                    + "                  GROUP BY d.ItemID" + Environment.NewLine
                    + "                ) c ON i.ItemID = c.ItemID", this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);


                // Same calculation for 180 days: ledger rows older than 180 days give the earlier
                // position, and COGS covers 0 to 180 days back.
                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.icdItemValues (ItemID, DaysAgo, Quantity, EndCost, COGS, Turnover)" + Environment.NewLine
                    + "SELECT i.ItemID," + Environment.NewLine
                    + "       180 AS DaysAgo," + Environment.NewLine
                    + "       i.Quantity," + Environment.NewLine
                    + "       i.EndCost," + Environment.NewLine
                    + "       ISNULL(c.COGS, 0) AS COGS," + Environment.NewLine
                    + "       CASE WHEN (i.EndCost + v.EndCost) = 0 THEN 0 ELSE ((ISNULL(c.COGS, 0)) / (CONVERT(DECIMAL(18,6),(i.EndCost + v.EndCost)) / 2)) END AS Turnover" + Environment.NewLine
                    + "FROM            ( SELECT ItemID," + Environment.NewLine
                    + "                         SUM(Quantity) AS Quantity," + Environment.NewLine
                    + "                         SUM(Amount) AS EndCost" + Environment.NewLine
                    + "                  FROM   ICLedger" + Environment.NewLine
                    + "                  WHERE  DATEDIFF(DAY, Date, GetDate()) > 180" + Environment.NewLine
                    + "                  GROUP BY ItemID" + Environment.NewLine
                    + "                ) i" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT ItemID," + Environment.NewLine
                    + "                         EndCost" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.icdItemValues" + Environment.NewLine
                    + "                  WHERE  DaysAgo=0" + Environment.NewLine
                    + "                ) v ON v.ItemID=i.ItemID" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT d.ItemID," + Environment.NewLine
                    + "                  SUM(d.Amount) AS COGS" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.gldSubDetails d" + Environment.NewLine
                    + "                  JOIN   GLAccounts                              g ON d.AccountID=g.AccountID" + Environment.NewLine
                    + "                  JOIN   GLAccountTypes                          t ON g.AccountTypeID=t.AccountTypeID" + Environment.NewLine
                    + "                  WHERE  d.ItemID IS NOT NULL" + Environment.NewLine
                    + "                  AND    DATEDIFF(DAY, d.Date, GetDate()) BETWEEN 0 AND 180" + Environment.NewLine
                    + "                  AND    t.AccountType = 'Cost of Goods Sold'" + Environment.NewLine
                    + "                  GROUP BY d.ItemID" + Environment.NewLine
                    + "                ) c ON i.ItemID = c.ItemID", this._Connection);
                ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);


                // Same calculation for 365 days. The ledger filter is strictly greater than the
                // window while the COGS range includes its end, so a ledger row dated exactly 365
                // days back is left out of the earlier position, while a gldSubDetails row of that
                // age counts toward COGS.
                sqlCOM = new SqlCommand(""
                    + "INSERT INTO " + AnalyticsReference + ".dbo.icdItemValues (ItemID, DaysAgo, Quantity, EndCost, COGS, Turnover)" + Environment.NewLine
                    + "SELECT i.ItemID," + Environment.NewLine
                    + "       365 AS DaysAgo," + Environment.NewLine
                    + "       i.Quantity," + Environment.NewLine
                    + "       i.EndCost," + Environment.NewLine
                    + "       ISNULL(c.COGS, 0) AS COGS," + Environment.NewLine
                    + "       CASE WHEN (i.EndCost + v.EndCost) = 0 THEN 0 ELSE ((ISNULL(c.COGS, 0)) / (CONVERT(DECIMAL(18,6),(i.EndCost + v.EndCost)) / 2)) END AS Turnover" + Environment.NewLine
                    + "FROM            ( SELECT ItemID," + Environment.NewLine
                    + "                         SUM(Quantity) AS Quantity," + Environment.NewLine
                    + "                         SUM(Amount) AS EndCost" + Environment.NewLine
                    + "                  FROM   ICLedger" + Environment.NewLine
                    + "                  WHERE  DATEDIFF(DAY, Date, GetDate()) > 365" + Environment.NewLine
                    + "                  GROUP BY ItemID" + Environment.NewLine
                    + "                ) i" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT ItemID," + Environment.NewLine
                    + "                         EndCost" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.icdItemValues" + Environment.NewLine
                    + "                  WHERE  DaysAgo=0" + Environment.NewLine
                    + "                ) v ON v.ItemID=i.ItemID" + Environment.NewLine
                    + "LEFT OUTER JOIN ( SELECT d.ItemID," + Environment.NewLine
                    + "                  SUM(d.Amount) AS COGS" + Environment.NewLine
                    + "                  FROM   " + AnalyticsReference + ".dbo.gldSubDetails d" + Environment.NewLine
                    + "                  JOIN   GLAccounts                              g ON d.AccountID=g.AccountID" + Environment.NewLine
                    + "                  JOIN   GLAccountTypes                          t ON g.AccountTypeID=t.AccountTypeID" + Environment.NewLine
                    + "                  WHERE  d.ItemID IS NOT NULL" + Environment.NewLine
                    + "                  AND    DATEDIFF(DAY, d.Date, GetDate()) BETWEEN 0 AND 365" + Environment.NewLine
                    + "                  AND    t.AccountType = 'Cost of Goods Sold'" + Environment.NewLine
                    + "                  GROUP BY d.ItemID" + Environment.NewLine
                    + "                ) c ON i.ItemID = c.ItemID", this._Connection);
            ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Refresh item values: " + e.Message, e);
            }
        }


        /// <summary>
        /// Runs the full analytics rebuild for the window between oldestCutOff and latestCutOff, in
        /// a fixed order. The period tables are emptied and regenerated first, then backing records
        /// and merged customers are handled, then GL sub-detail work tables are built and filled,
        /// then customer transactions are added. Only after all of that do the three refresh
        /// methods above run. Nothing here catches exceptions, so a failure in any step skips all
        /// later steps, including the aidControl stamp, and reaches the caller.
        /// </summary>
        private void RefreshAnalyticsData(IProgressIndicator progress, DateTime oldestCutOff, DateTime latestCutOff)
        {
            // The cutoffs are formatted with _DatabaseDatetimeFormat and wrapped in single quotes,
            // ready to embed as literals in SQL text. Helpers that take DateTime parameters
            // receive the unformatted values instead.
            string oldestFormattedCutoff = "'" + oldestCutOff.ToString(_DatabaseDatetimeFormat) + "'";
            string latestFormattedCutoff = "'" + latestCutOff.ToString(_DatabaseDatetimeFormat) + "'";

            RecordProcessStep("Refresh Analytics Data");

            if (progress != null)
                progress.InitStage(0, "Clearing out old time period info");

            // Both period tables are emptied before GetFiscalPeriodContexts and GetIntervalPeriods
            // are called.
            SqlCommand sqlCOM = new SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.gldIntervalPeriods", this._Connection);
            ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

            sqlCOM = new SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.gldFiscalPeriodContexts", this._Connection);
            ExecuteNonQuery(sqlCOM, _regularTimeoutInSeconds);

            GetFiscalPeriodContexts(progress, latestCutOff, false);

            GetIntervalPeriods(progress);

            PushNewBackingRecords(progress, oldestFormattedCutoff, latestFormattedCutoff);
            PushBackingRecordUpdates(progress);

            HandleMergedCustomers(progress, oldestFormattedCutoff, latestFormattedCutoff);

            CreateGLTransactionSubDetailTempTables(oldestFormattedCutoff, latestFormattedCutoff);

            GetContractBaseBillingDetails(progress, oldestCutOff, latestCutOff);
            PopulateGLTransactionSubDetails(progress, oldestFormattedCutoff, latestFormattedCutoff);

            AddNewCustomerTransactions(progress, oldestCutOff, latestCutOff);
            RefreshCustomerTransactionInfo(progress);
            RefreshDiagnosticIssues(progress);
            RefreshItemValues(progress);

            // Stamps aidControl with the newest CreateDate in gldSubDetails. If gldSubDetails is
            // empty, MAX returns NULL and the column is set to NULL. This update passes a
            // 100-second timeout rather than _regularTimeoutInSeconds.
            sqlCOM = new SqlCommand(""
                + "UPDATE " + AnalyticsReference + ".dbo.aidControl" + Environment.NewLine
                + "SET    LastGLTransDetailsDate =  ( SELECT MAX(CreateDate) FROM " + AnalyticsReference + ".dbo.gldSubDetails )", this._Connection);
            ExecuteNonQuery(sqlCOM, 100);
        }
    }
}
