/*
 * Builds daily Machines-In-Field counts, drops leftover meter-collection work tables, and rewrites
 * customer IDs after customer merges. ProcessMachinesInFieldMetrics checks a license flag and then
 * runs setup, the processing step and teardown, with teardown in a finally block. The processing
 * step works out a collection date from the current timestamp and the earliest service-hours
 * opening time. It then deletes that date's rows from two metric tables and refills them with
 * grouped INSERT…SELECT statements on _ConnectionDA. HandleMergedCustomers reads merge history
 * inside a cutoff window and, in one SQL transaction, moves each old customer ID to its new ID in
 * every CustomerID, LocationID, BillToID or MailToID column outside two excluded tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DG.Utils;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        #region Meter Collection Metrics 20171031
        /// <summary>
        /// Drops three work tables through _Connection, each with a 30-second timeout. recordStep
        /// only controls whether begin and end markers are logged; the drops run either way.
        /// </summary>
        private void MeterCollectionMetricsTeardown( bool recordStep )
        {
            // Both flags must be true to skip. If an exception was flagged but keeping tables is
            // off, the tables are still dropped.
            if( ( _sqlExceptionThrown == true ) && ( _keepIntermediateTablesIfExceptionThrown == true ) )
            {
                RecordInformationalText( "Teardown Meter Collection Metrics skipped because an exception was thrown" );
                return;
            }

            SqlCommand command;

            if( recordStep )
            {
                RecordProcessStep( "**** Teardown Meter Collection Metrics ****" );
            }

            // The IF EXISTS guard lets teardown run even when the table was never created, or was
            // already dropped by an earlier call, without raising an error.
            command = new SqlCommand( "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_EquipmentReadings')" + Environment.NewLine +
                                       "    DROP TABLE dbo.AI_EquipmentReadings", _Connection );
            ExecuteNonQuery( command, 30 );

            command = new SqlCommand( "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_MeterReadings')" + Environment.NewLine +
                                       "    DROP TABLE dbo.AI_MeterReadings", _Connection );
            ExecuteNonQuery( command, 30 );

            // The leading "---- deprecated" line is a T-SQL comment. The server ignores it and
            // still runs the DROP, so it only labels the statement text.
            command = new SqlCommand( "---- deprecated" + Environment.NewLine +
                                       "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_Readings')" + Environment.NewLine +
                                       "    DROP TABLE dbo.AI_Readings", _Connection );
            ExecuteNonQuery( command, 30 );

            if( recordStep )
            {
                RecordProcessStep( "**** End Teardown Meter Collection Metrics ****" );
            }

            return;
        }
        #endregion // Meter Collection Metrics

        #region Machines-In-Field Metrics
        /// <summary>
        /// progress may be null; the stage is only started when one is passed. The step is still
        /// recorded either way.
        /// </summary>
        private void ProcessMachinesInFieldMetrics( IProgressIndicator progress, DateTime currentTimestamp )
        {
            // When the flag is off, only a log entry is written and no database work is done.
            if( DigitalAnalyticsLicense.MIFMetricsEnabled )
            {
                if( progress != null ) 
                { 
                    progress.InitStage( 0, "Module: Machines-In-Field Metrics" ); 
                }
                RecordProcessStep( "Module: Machines-In-Field Metrics" );

                try
                {
                    MachinesInFieldMetricsSetup();
                    MachinesInFieldMetricsProcess( currentTimestamp );
                }
                finally
                {
                    // Being in finally, teardown runs even if setup or processing throws, and the
                    // exception still propagates to the caller.
                    MachinesInFieldMetricsTeardown( true );
                }
            }
            else
            {
                RecordProcessStep( "Machines-In-Field Metrics not enabled." );
            }

            return;
        }

        private void MachinesInFieldMetricsSetup()
        {
            return;
        }
        /// <summary>
        /// Recomputes one day of metrics: it picks a collection date, deletes that date's rows from
        /// both metric tables and inserts fresh counts. This makes a rerun on the same collection
        /// date replace rows rather than add duplicates.
        /// </summary>
        private void MachinesInFieldMetricsProcess( DateTime currentTimestamp )
        {
            SqlCommand command;
            string collectionDateWrapped;
            DateTime collectionDate;
            string processDateWrapped;

            RecordProcessStep( "**** Process Machines-In-Field Metrics ****" );

            /* 
             * Tables:
             * Contracts and ContractEquipments hold current values.
             * Contracts and ContractEquipments do not include history logging.
             * Collection Date (midnight) must be earlier than the opening time.
             */

            collectionDate = new DateTime( currentTimestamp.Year, currentTimestamp.Month, currentTimestamp.Day );
            // collectionDate starts as midnight of currentTimestamp's day and is moved back one
            // day when the run happens before the earliest opening time. Example: opening time
            // 07:30 and a run at 06:45 on day D give hour 6 < 7, so the collection date is D-1. A
            // run at 07:45 has an equal hour and 45 ≥ 30 minutes, so it stays D.
            DateTime openingTime;
            try
            {
                // Only the hour and minute of this MIN value are used later; its date part is
                // ignored.
                openingTime = (DateTime)ExecuteScalar( "SELECT MIN(OpeningTime) FROM shdServiceHours", true );
            }
            catch
            {
                // If the query or the cast throws, openingTime becomes currentTimestamp. Its hour
                // and minute equal the run's own, so the test below is false and the collection
                // date stays the same day.
                openingTime = currentTimestamp;
            }
            // Compares hour first, then minute only on an equal hour; seconds are not considered,
            // so a run at exactly the opening minute counts as not earlier.
            if( ( currentTimestamp.Hour < openingTime.Hour ) ||
                ( ( currentTimestamp.Hour == openingTime.Hour ) && ( currentTimestamp.Minute < openingTime.Minute ) ) )
            {
                collectionDate = collectionDate.AddDays( -1 );
            }
            // Both values are spliced into the SQL text as quoted literals. The collection date is
            // date-only, while the process date keeps the time to the second.
            collectionDateWrapped = "'" + collectionDate.ToString( "yyyy-MM-dd" ) + "'";
            processDateWrapped = "'" + currentTimestamp.ToString( "yyyy-MM-dd HH:mm:ss" ) + "'";


            // curious that the new procedure is scdMIFMetrics, while the old script uses scdMachinesInFieldMetrics
            command = new SqlCommand( "DELETE FROM scdMIFMetrics WHERE CollectionDate=" + collectionDateWrapped, _ConnectionDA );
            // Clears this collection date from the current table before the insert below, with a
            // 300-second timeout.
            ExecuteNonQuery( command, 300 );

            // The comment line is ignored by the server, so this delete still runs against the
            // older table.
            command = new SqlCommand( "---- deprecated" + Environment.NewLine +
                                       "DELETE FROM scdMachinesInFieldMetrics WHERE CollectionDate=" + collectionDateWrapped, _ConnectionDA );
            ExecuteNonQuery( command, 300 );


            // Original SQL		- please keep this code
            command = new SqlCommand( "INSERT INTO scdMIFMetrics (CollectionDate," + Environment.NewLine +
                                       "                           BranchID," + Environment.NewLine +
                                       "                           DivisionID," + Environment.NewLine +
                                       "                           MakeID," + Environment.NewLine +
                                       "                           ModelCategoryID," + Environment.NewLine +
                                       "                           ModelID," + Environment.NewLine +
                                       "                           ProcessDate," + Environment.NewLine +
                                       "                           AgeMonths_NA," + Environment.NewLine +
                                       "                           AgeMonths_1_12," + Environment.NewLine +
                                       "                           AgeMonths_13_24," + Environment.NewLine +
                                       "                           AgeMonths_25_36," + Environment.NewLine +
                                       "                           AgeMonths_37_48," + Environment.NewLine +
                                       "                           AgeMonths_49_60," + Environment.NewLine +
                                       "                           AgeMonths_60Plus)" + Environment.NewLine +
                                       "SELECT	" + collectionDateWrapped + " AS CollectionDate," + Environment.NewLine +
                                       "       e.BranchID," + Environment.NewLine +
                                       "       1 AS DivisionID," + Environment.NewLine +
                                       "       m.MakeID," + Environment.NewLine +
                                       "       m.ModelCategoryID," + Environment.NewLine +
                                       "       e.ModelID," + Environment.NewLine +
                                       "       " + processDateWrapped + " AS ProcessDate," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) < 0               THEN 1 ELSE 0 END) AS AgeMonths_NA," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 0  AND 12 THEN 1 ELSE 0 END) AS AgeMonths_1_12," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 13 AND 24 THEN 1 ELSE 0 END) AS AgeMonths_13_24," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 25 AND 36 THEN 1 ELSE 0 END) AS AgeMonths_25_36," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 37 AND 48 THEN 1 ELSE 0 END) AS AgeMonths_37_48," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 49 AND 60 THEN 1 ELSE 0 END) AS AgeMonths_49_60," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) > 60 THEN 1 ELSE 0 END)\t\t\t  AS AgeMonths_60Plus" + Environment.NewLine +
                                       "FROM   ( SELECT DISTINCT d.EquipmentID" + Environment.NewLine +
                                       "         FROM   scdContracts       c" + Environment.NewLine +
                                       "         JOIN   scdContractDetails d ON c.ContractID = d.ContractID" + Environment.NewLine +
                                       "         WHERE  c.Active = 1" + Environment.NewLine +
                                       "         AND    c.Terminated IS NULL" + Environment.NewLine +
                                       "         AND    ( d.StartDate IS NULL OR d.StartDate <= " + collectionDateWrapped + " )" + Environment.NewLine +
                                       "         AND    ( d.EndDate   IS NULL OR d.EndDate   >= " + collectionDateWrapped + " )" + Environment.NewLine +
                                       "       )                  l" + Environment.NewLine +
                                       "JOIN   scdEquipments      e   ON l.EquipmentID = e.EquipmentID " + Environment.NewLine +
                                       "JOIN   icdModels          m   ON m.ModelID = e.ModelID" + Environment.NewLine +
                                       "GROUP BY e.BranchID, m.MakeID, m.ModelCategoryID, e.ModelID",  // 20180418 changed to MakeID and Age In Months (was SplitEquipmentCategory)
                                     _ConnectionDA );
            // Counts distinct equipment under active, non-terminated contracts whose detail rows
            // cover the collection date, with a NULL start or end date treated as open-ended.
            // DISTINCT makes equipment on several qualifying details count once. Groups are
            // branch, make, model category and model, with DivisionID fixed at 1. The age buckets
            // (<0, 0–12, 13–24, 25–36, 37–48, 49–60, >60) do not overlap and leave no gaps, so
            // each machine lands in exactly one bucket. DATEDIFF(MONTH) counts month boundaries up
            // to the server's current date. A NULL InstallDate becomes -1 and lands in
            // AgeMonths_NA, and so does an install date later than now.
            ExecuteNonQuery( command, _regularTimeoutInSeconds );


            // Join back to scdContracts and scdContractDetails is expensive.

            // original
            command = new SqlCommand( "---- deprecated" + Environment.NewLine +
                                       "INSERT INTO scdMachinesInFieldMetrics (CollectionDate," + Environment.NewLine +
                                       "                                       BranchID," + Environment.NewLine +
                                       "                                       DivisionID," + Environment.NewLine +
                                       "                                       ContractCodeID," + Environment.NewLine +
                                       "                                       MakeID," + Environment.NewLine +
                                       "                                       ModelCategoryID," + Environment.NewLine +
                                       "                                       ModelID," + Environment.NewLine +
                                       "                                       CustomerID," + Environment.NewLine +
                                       "                                       ProcessDate," + Environment.NewLine +
                                       "                                       AgeMonths_NA," + Environment.NewLine +
                                       "                                       AgeMonths_1_12," + Environment.NewLine +
                                       "                                       AgeMonths_13_24," + Environment.NewLine +
                                       "                                       AgeMonths_25_36," + Environment.NewLine +
                                       "                                       AgeMonths_37_48," + Environment.NewLine +
                                       "                                       AgeMonths_49_60," + Environment.NewLine +
                                       "                                       AgeMonths_60Plus)" + Environment.NewLine +
                                       "SELECT	" + collectionDateWrapped + "," + Environment.NewLine +
                                       "       e.BranchID," + Environment.NewLine +
                                       "       1 AS DivisionID," + Environment.NewLine +
                                       "       c.ContractCodeID AS ContractType," + Environment.NewLine +
                                       "       m.MakeID," + Environment.NewLine +
                                       "       m.ModelCategoryID," + Environment.NewLine +
                                       "       e.ModelID," + Environment.NewLine +
                                       "       c.CustomerID," + Environment.NewLine +
                                       "       " + processDateWrapped + " AS ProcessDate," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) < 0               THEN 1 ELSE 0 END) AS AgeMonths_NA," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 0  AND 12 THEN 1 ELSE 0 END) AS Installed_1_12," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 13 AND 24 THEN 1 ELSE 0 END) AS Installed_13_24," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 25 AND 36 THEN 1 ELSE 0 END) AS Installed_25_36," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 37 AND 48 THEN 1 ELSE 0 END) AS Installed_37_48," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) BETWEEN 49 AND 60 THEN 1 ELSE 0 END) AS Installed_49_60," + Environment.NewLine +
                                       "       SUM(CASE WHEN  ISNULL(DATEDIFF(MONTH,e.InstallDate,GetDate()),-1) > 60 THEN 1 ELSE 0 END)\t\t\t   AS Installed_60Plus" + Environment.NewLine +
                                       "FROM   scdContracts       c" + Environment.NewLine +
                                       "JOIN   scdContractDetails cd  ON cd.ContractID = c.ContractID" + Environment.NewLine +
                                       "JOIN   scdEquipments      e   ON e.EquipmentID = cd.EquipmentID " + Environment.NewLine +
                                       "JOIN   ( SELECT c.ContractID," + Environment.NewLine +
                                       "                cd.EquipmentID," + Environment.NewLine +
                                       "                MAX(cd.DetailInstance) AS MaxDetailInstance" + Environment.NewLine +
                                       "         FROM   scdContracts c" + Environment.NewLine +
                                       "         JOIN   scdContractDetails cd ON cd.ContractID = c.ContractID" + Environment.NewLine +
                                       "         WHERE  c.Active = 1" + Environment.NewLine +
                                       "         AND    c.Terminated IS NULL" + Environment.NewLine +
                                       "         GROUP BY c.ContractID, cd.EquipmentID" + Environment.NewLine +
                                       "       )                  cde ON cde.ContractID = c.ContractID" + Environment.NewLine +
                                       "                             AND cde.EquipmentID = cd.EquipmentID" + Environment.NewLine +
                                       "                             AND cde.MaxDetailInstance = cd.DetailInstance" + Environment.NewLine +
                                       "JOIN   icdModels          m   ON m.ModelID = e.ModelID" + Environment.NewLine +
                                       "WHERE  c.Active = 1" + Environment.NewLine +
                                       "AND    c.Terminated IS NULL" + Environment.NewLine +
                                       "GROUP BY e.BranchID, c.ContractCodeID, m.MakeID, m.ModelCategoryID, e.ModelID, c.CustomerID", 
                                     _ConnectionDA );
            // Fills the older table at a finer grain that also includes contract code and
            // customer. For each contract and equipment pair, it keeps only the detail row with
            // the highest DetailInstance and applies no start or end date filter. A machine on two
            // active contracts is counted under each. INSERT maps columns by position, so the
            // Installed_* aliases still land in the AgeMonths_* columns.
            ExecuteNonQuery( command, _regularTimeoutInSeconds );
            return;
        }
        private void MachinesInFieldMetricsTeardown( bool recordStep )
        {
            return;
        }
        #endregion // processMachinesInFieldMetrics

        // 20180724 added for Global Dealer services
        private void HandleMergedCustomers( IProgressIndicator progress,
                                            string oldestFormattedCutoff, string latestFormattedCutoff )
        {
            // progress may be null; the stage is only started when one is passed.
            if( null != progress ) { progress.InitStage( 0, "Handle merged customer records" ); }
            RecordProcessStep( "Handle merged customer records" );

            // An empty ardCustTransDetails skips merge handling entirely and no queries beyond the
            // count are run.
            if( 0 < (int)ExecuteScalar( "SELECT COUNT(*) FROM ardCustTransDetails", true ) )
            {
                // Reads merge rows for ARCustomers from the EA database, limited to merged-away
                // IDs that still exist in ardCustomers and created in the window after the oldest
                // cutoff up to and including the latest one. Both cutoffs are inserted verbatim,
                // so the caller must pass them as ready-made SQL literals.
                string qMerged = "SELECT m.*" + Environment.NewLine +
                                // was coserver instead of EA database name
                                "FROM   " + _databaseNameEA + "..CoMergeHistory m" + Environment.NewLine +
                                "JOIN   ardCustomers c ON m.MergeID=c.CustomerID" + Environment.NewLine +
                                "WHERE  TableName = 'ARCustomers'" + Environment.NewLine +
                                "AND    m.CreateDate > " + oldestFormattedCutoff + Environment.NewLine +
                                "AND    m.CreateDate <= " + latestFormattedCutoff;

                // All columns are returned, but only MergeID and MergeIntoID are read below.
                DataTable dMerged = ExecuteSelectQuery( qMerged, true );

                if( 0 < dMerged.Rows.Count )
                {
                    // Declared outside the try block so the catch can report the last table and
                    // column reached.
                    string columnTable = null;
                    string columnName = null;
                    // Finds every table and column in the current database with one of the four
                    // customer-reference names. The ordering makes updates run in a stable table
                    // and column sequence.
                    string qColumns = "SELECT TABLE_NAME, COLUMN_NAME" + Environment.NewLine +
                                      "FROM   INFORMATION_SCHEMA.COLUMNS" + Environment.NewLine +
                                      "WHERE  COLUMN_NAME IN ('CustomerID', 'LocationID', 'BillToID', 'MailToID')" + Environment.NewLine +
                                      "ORDER BY TABLE_NAME, COLUMN_NAME";
                    DataTable dColumns = ExecuteSelectQuery( qColumns, true );

                    // The transaction starts after both read-only queries, so all updates for all
                    // merges commit together or are rolled back together.
                    BeginSQLTransaction( true );

                    try
                    {
                        foreach( DataRow rMerged in dMerged.Rows )
                        {
                            string oldIDText, newIDText;
                            // Both fields must hold ints. A DBNull or other type throws
                            // InvalidCastException inside the try block, which rolls back
                            // everything done so far.
                            oldIDText = ((int)rMerged["MergeID"]).ToString();
                            newIDText = ((int)rMerged["MergeIntoID"]).ToString();
                            foreach( DataRow rColumns in dColumns.Rows )
                            {
                                columnTable = rColumns["TABLE_NAME"].ToString();
                                columnName = rColumns["COLUMN_NAME"].ToString();
                                // ardCustomers and scdContractEquipments are excluded, so the
                                // customer rows themselves and that table keep the old IDs.
                                if( ( columnTable != "ardCustomers" ) && ( columnTable != "scdContractEquipments" ) )
                                {
                                    // update tables columns from old to new customer id
                                    string qUpdate = "UPDATE " + columnTable + " SET " + columnName + "=" + newIDText + " WHERE " + columnName + "=" + oldIDText;
                                    // Example: a merge of 105 into 42 runs UPDATE T SET
                                    // CustomerID=42 WHERE CustomerID=105, repeated for each listed
                                    // table and column pair.
                                    ExecuteNonQuery( qUpdate, true );
                                }
                            }
                        }
                        // Commits only after every merge row has been applied to every listed
                        // column.
                        TerminateSQLTransaction( true );
                    }
                    catch( Exception e )
                    {
                        // Rolls back before rethrowing. The wrapped message names the table and
                        // column last reached, which shows as "table[.]" if the failure came
                        // before the first column, and the original exception is kept as the inner
                        // exception.
                        TerminateSQLTransaction( false );
                        throw new ApplicationException( "Failed to process customer merge(s), table[" + columnTable + "." + columnName + "]: " + e.Message, e );
                    }
                }
            }
            return;
        }
    }
}
