/*
 * Builds daily meter-collection metrics for the month of a report date by running a fixed sequence
 * of SQL statements. Each statement is built from date literals and tolerance values computed once
 * at the top. The report date is today, or yesterday when the run comes before the earliest
 * service opening time. The current path moves meter rows into AI_MeterReadings, then one
 * prioritised status per equipment into AI_EquipmentReadings, then per-branch and per-location
 * counts into mtdMeterReadingMetrics. A second path snapshots mtdMeterCollectionMetrics into
 * history when the report date is newer than its stored dates, empties it, and refills it from
 * per-contract rows in AI_Readings; later statements read the work tables that earlier ones fill,
 * so the order matters.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Writes rows only and returns nothing. currentTimestamp decides the report date and all
        /// month windows, and it is also stamped with its clock time as ProcessDate on every
        /// metrics row inserted here.
        /// </summary>
        private void MeterCollectionMetricsProcess(DateTime currentTimestamp)
        {
            // Every local below is assigned before it is used, and sqlCommand is reassigned for
            // each statement in turn.
            SqlCommand sqlCommand = null;
            string reportDate = null;
            string processDate = null;
            string thisMonth = null;
            string startOfNextMonth = null;
            string startOfMonthAfterNext = null;
            string strLowerBound = null;
            string strUpperBound = null;
            // Day counts taken from configuration further down; both widen the reading window
            // around each contract's next billing date.
            int toleranceBefore = 0;
            int toleranceAfter = 0;

            RecordProcessStep("**** Process Meter Collection Metrics ****");

            // full reporting metrics for current month
            DateTime reportDateT = new DateTime(currentTimestamp.Year, currentTimestamp.Month, currentTimestamp.Day);
            DateTime openingTime;
            try
            {
                // MIN over every row gives the earliest opening time; only its hour and minute are
                // used below.
                openingTime = (DateTime)ExecuteScalar("SELECT MIN(OpeningTime) FROM shdServiceHours", true);
            }
            catch
            {
                // A failed query lands here, and so does a NULL MIN result, because the cast to
                // DateTime throws. Falling back to currentTimestamp makes the comparison below
                // false, so the report date stays today.
                openingTime = currentTimestamp;
            }
            // Example: with an earliest opening time of 07:30, a run at 06:45 reports on
            // yesterday, while a run at 07:30 or later reports on today. Near a month boundary
            // this also moves every month window back, so an early run on the 1st covers the
            // previous month.
            if (currentTimestamp.Hour < openingTime.Hour || (currentTimestamp.Hour == openingTime.Hour && currentTimestamp.Minute < openingTime.Minute))
            {
                reportDateT = reportDateT.AddDays(-1);
            }

            // Every month filter below uses a half-open window from thisMonth up to, but not
            // including, startOfNextMonth. All of these windows follow the adjusted report date, not the
            // clock.
            DateTime thisMonthT = new DateTime(reportDateT.Year, reportDateT.Month, 1);
            // Each date is wrapped in single quotes so it can be concatenated straight into the
            // SQL text as a literal. reportDate has no time part, while processDate keeps the
            // clock time of this run.
            reportDate = "'" + reportDateT.ToString("yyyy-MM-dd") + "'";
            processDate = "'" + currentTimestamp.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            thisMonth = "'" + thisMonthT.ToString("yyyy-MM-dd") + "'";
            // startOfNextMonth is always compared with "<". For a report date on the 20th, the
            // window runs from the 1st of this month to the 1st of next month.
            startOfNextMonth = "'" + thisMonthT.AddMonths(1).ToString("yyyy-MM-dd") + "'";
            // startOfMonthAfterNext only stands in for a missing end date. It is always later than
            // startOfNextMonth, so a contract with neither ExpDate nor EndDate fails the "ends before
            // month end" test.
            startOfMonthAfterNext = "'" + thisMonthT.AddMonths(2).ToString("yyyy-MM-dd") + "'";

            // One day is added to the configured lower tolerance only. Example: settings of 3 and
            // 5 with a next billing date on the 15th give DATEADD(d, -4, ...) and DATEADD(d, 5,
            // ...), so readings dated the 11th through the 20th fall inside the inclusive BETWEEN.
            toleranceBefore = CoGetRegValueInt(0, "Config\\S/C", "BillingMeterToleranceBefore") + 1;
            toleranceAfter = CoGetRegValueInt(0, "Config\\S/C", "BillingMeterToleranceAfter");
            // These are SQL expressions, not values. They refer to the alias c and only work
            // inside the first meter query below, where c is the eligible-contract subquery that
            // carries OverageNextBillingDate.
            strLowerBound = "DATEADD(d, -" + toleranceBefore.ToString("N0") + ", c.OverageNextBillingDate)";
            strUpperBound = "DATEADD(d, " + toleranceAfter.ToString("N0") + ", c.OverageNextBillingDate)";

            // clear reading metrics for the day
            sqlCommand = new SqlCommand("DELETE FROM " + this.AnalyticsReference + ".dbo.mtdMeterReadingMetrics WHERE CollectionDate=" + reportDate, _Connection);
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Lists eligible meters, each with exactly one of IsPastDue, IsOutstanding or
            // IsCollected set. A contract qualifies when it is active, was not terminated before
            // this month, has an overage cycle and next billing date, is due before next month or
            // ends before it, has an end date minus one day (1/1/2999 when both dates are missing)
            // later than its last billing date, and has a meter group on the detail meter.
            sqlCommand = new SqlCommand(
                "INSERT INTO AI_MeterReadings ( MeterID," + System.Environment.NewLine +
                "                               IsPastDue," + System.Environment.NewLine +
                "                               IsOutstanding," + System.Environment.NewLine +
                "                               IsCollected," + System.Environment.NewLine +
                "                               IsBilled)" + System.Environment.NewLine +
                "SELECT DISTINCT" + System.Environment.NewLine +
                "       s.MeterID," + System.Environment.NewLine +
                "       CASE WHEN s.ReadingDate IS NULL THEN CASE WHEN s.OverageNextBillingDate <= " + reportDate + " THEN 1 ELSE 0 END ELSE 0 END AS IsPastDue," + System.Environment.NewLine +
                "       CASE WHEN s.ReadingDate IS NULL THEN CASE WHEN s.OverageNextBillingDate <= " + reportDate + " THEN 0 ELSE 1 END ELSE 0 END AS IsOutstanding," + System.Environment.NewLine +
                "       CASE WHEN s.ReadingDate IS NULL THEN 0 ELSE 1 END AS IsCollected," + System.Environment.NewLine +
                "       0 AS IsBilled" + System.Environment.NewLine +
                "FROM      ( SELECT c.MeterID," + System.Environment.NewLine +
                "                   c.OverageNextBillingDate," + System.Environment.NewLine +
                "                   MAX(r.ReadingDate) AS ReadingDate" + System.Environment.NewLine +
                "            FROM      ( SELECT cdm.MeterID," + System.Environment.NewLine +
                "                               c.OverageNextBillingDate" + System.Environment.NewLine +
                "                        FROM   SCContracts            c" + System.Environment.NewLine +
                "                        JOIN   SCContractDetails      d   ON c.ContractID=d.ContractID" + System.Environment.NewLine +
                "                        JOIN   SCContractDetailMeters cdm ON d.ContractDetailID=cdm.ContractDetailID" + System.Environment.NewLine +
                "                        WHERE  c.Active = 1" + System.Environment.NewLine +
                "                        AND    ( c.Terminated IS NULL OR c.Terminated >= " + thisMonth + " )" + System.Environment.NewLine +
                "                        AND    c.OverageBillingCycleID IS NOT NULL" + System.Environment.NewLine +
                "                        AND    c.OverageNextBillingDate IS NOT NULL" + System.Environment.NewLine +
                "                        AND    (   c.OverageNextBillingDate < " + startOfNextMonth + System.Environment.NewLine +
                "                                OR (    c.OverageNextBillingDate >= " + startOfNextMonth + System.Environment.NewLine +
                "                                    AND COALESCE(c.ExpDate, d.EndDate, " + startOfMonthAfterNext + ") < " + startOfNextMonth + System.Environment.NewLine +
                "                                   )" + System.Environment.NewLine +
                "                               )" + System.Environment.NewLine +
                "                        AND    DATEADD(d, -1, COALESCE(d.EndDate, c.ExpDate, '1/1/2999')) > c.OverageLastBillingDate" + System.Environment.NewLine +
                "                        AND    cdm.ContractMeterGroupID IS NOT NULL " + System.Environment.NewLine +
                "                      ) c" + System.Environment.NewLine +
                "            LEFT JOIN ( SELECT m.MeterID," + System.Environment.NewLine +
                "                               rg.ReadingDate" + System.Environment.NewLine +
                "                        FROM      MTMeters             m" + System.Environment.NewLine +
                "                        LEFT JOIN MTMeterReadings      mr ON m.MeterID=mr.MeterID" + System.Environment.NewLine +
                "                        LEFT JOIN MTMeterReadingGroups rg ON mr.MeterReadingGroupID=rg.MeterReadingGroupID" + System.Environment.NewLine +
                "                        WHERE  mr.IsValid=1" + System.Environment.NewLine +
                "                        AND    mr.IsValidForBilling=1" + System.Environment.NewLine +
                "                        AND    mr.WasUsedForBilling=0" + System.Environment.NewLine +
                "                        AND    LEN(LTRIM(RTRIM(m.MeterFormula))) = 0" + System.Environment.NewLine +
                "                      ) r ON c.MeterID=r.MeterID" + System.Environment.NewLine +
                "                         AND r.ReadingDate BETWEEN " + strLowerBound + " AND " + strUpperBound + System.Environment.NewLine +
                "            GROUP BY c.MeterID, c.OverageNextBillingDate" + System.Environment.NewLine +
                "          ) s", this._Connection);
            // The left join keeps meters without a matching reading, so MAX(ReadingDate) is NULL
            // for them. Example with a report date on the 20th: with no reading, a next billing
            // date on the 18th or the 20th gives past due (the test is <=), while one on the 25th
            // gives outstanding. Any valid, billable, not yet billed reading inside the tolerance
            // window gives collected. Only meters whose MeterFormula is blank after trimming can
            // supply a reading; a NULL formula makes LEN return NULL and fails the test.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Adds billed rows, one per billing meter line on a non-void invoice dated this month
            // that has an end meter reading. Rows are limited to meters on a contract passing the
            // same eligibility test as above. A meter can therefore appear here and in the
            // previous insert, and more than once here; the equipment step below sums these rows.
            sqlCommand = new SqlCommand(
                "INSERT INTO AI_MeterReadings ( MeterID," + System.Environment.NewLine +
                "                               IsPastDue," + System.Environment.NewLine +
                "                               IsOutstanding," + System.Environment.NewLine +
                "                               IsCollected," + System.Environment.NewLine +
                "                               IsBilled)" + System.Environment.NewLine +
                "SELECT bm.MeterID," + System.Environment.NewLine +
                "       0 AS IsPastDue," + System.Environment.NewLine +
                "       0 AS IsOutstanding," + System.Environment.NewLine +
                "       0 AS IsCollected," + System.Environment.NewLine +
                "       1 AS IsBilled" + System.Environment.NewLine +
                "FROM   SCBillingContracts   bc" + System.Environment.NewLine +
                "JOIN   SCBillingEquipments  be ON bc.InvoiceID=be.InvoiceID" + System.Environment.NewLine +
                "                              AND bc.ContractDetailID=be.ContractDetailID" + System.Environment.NewLine +
                "JOIN   ARInvoices           i  ON bc.InvoiceID=i.InvoiceID" + System.Environment.NewLine +
                "JOIN   SCBillingMeters      bm ON be.BillingEquipmentID=bm.BillingEquipmentID" + System.Environment.NewLine +
                "JOIN   MTMeterReadings      r  ON bm.EndMeterReadingID=r.MeterReadingID" + System.Environment.NewLine +
                "JOIN   MTMeterReadingGroups g  ON r.MeterReadingGroupID=g.MeterReadingGroupID" + System.Environment.NewLine +
                "JOIN   MTMeters             m  ON bm.MeterID=m.MeterID" + System.Environment.NewLine +
                "JOIN   ( SELECT DISTINCT c.OverageNextBillingDate, cdm.MeterID, cdm.EquipmentID" + System.Environment.NewLine +
                "         FROM   SCContracts            c" + System.Environment.NewLine +
                "         JOIN   SCContractDetails      d   ON c.ContractID=d.ContractID" + System.Environment.NewLine +
                "         JOIN   SCContractDetailMeters cdm ON d.ContractDetailID=cdm.ContractDetailID" + System.Environment.NewLine +
                "         WHERE  c.Active = 1" + System.Environment.NewLine +
                "         AND    ( c.Terminated IS NULL OR c.Terminated >= " + thisMonth + " )" + System.Environment.NewLine +
                "         AND    c.OverageBillingCycleID IS NOT NULL" + System.Environment.NewLine +
                "         AND    c.OverageNextBillingDate IS NOT NULL" + System.Environment.NewLine +
                "         AND    (   c.OverageNextBillingDate < " + startOfNextMonth + System.Environment.NewLine +
                "                 OR (    c.OverageNextBillingDate >= " + startOfNextMonth + System.Environment.NewLine +
                "                     AND COALESCE(c.ExpDate, d.EndDate, " + startOfMonthAfterNext + ") < " + startOfNextMonth + System.Environment.NewLine +
                "                    )" + System.Environment.NewLine +
                "                )" + System.Environment.NewLine +
                "         AND    DATEADD(d, -1, COALESCE(d.EndDate, c.ExpDate, '1/1/2999')) > c.OverageLastBillingDate" + System.Environment.NewLine +
                "         AND    cdm.ContractMeterGroupID IS NOT NULL" + System.Environment.NewLine +
                "       )                    a  ON m.MeterID=a.MeterID" + System.Environment.NewLine +
                "WHERE  bc.Void = 0" + System.Environment.NewLine +
                "AND    i.Date >= " + thisMonth + System.Environment.NewLine +
                "AND    i.Date <  " + startOfNextMonth + System.Environment.NewLine +
                "AND    bm.EndMeterReadingID IS NOT NULL", this._Connection);
            // Both meter inserts must finish first, because the next statement reads every row of
            // AI_MeterReadings, whatever it holds.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Collapses meter rows to one status per equipment by summing the flags and then
            // keeping only the highest-priority one: past due, then outstanding, then collected,
            // then billed. Example: an equipment with one past-due meter row and two billed meter
            // rows sums to 1, 0, 0, 2 and is stored as past due only.
            sqlCommand = new SqlCommand(
                "INSERT INTO dbo.AI_EquipmentReadings ( EquipmentID," + System.Environment.NewLine +
                "                                       IsPastDue," + System.Environment.NewLine +
                "                                       IsOutstanding," + System.Environment.NewLine +
                "                                       IsCollected," + System.Environment.NewLine +
                "                                       IsBilled)" + System.Environment.NewLine +
                "SELECT x.EquipmentID," + System.Environment.NewLine +
                "       CASE WHEN x.IsPastDue > 0 THEN 1 ELSE 0 END AS IsPastDue," + System.Environment.NewLine +
                "       CASE WHEN x.IsPastDue = 0 AND x.IsOutstanding > 0 THEN 1 ELSE 0 END AS IsOutstanding," + System.Environment.NewLine +
                "       CASE WHEN x.IsPastDue = 0 AND x.IsOutstanding = 0 AND x.IsCollected > 0 THEN 1 ELSE 0 END AS IsCollected," + System.Environment.NewLine +
                "       CASE WHEN x.IsPastDue = 0 AND x.IsOutstanding = 0 AND x.IsCollected = 0 AND x.IsBilled > 0 THEN 1 ELSE 0 END AS IsBilled" + System.Environment.NewLine +
                "FROM   ( SELECT m.EquipmentID," + System.Environment.NewLine +
                "                SUM(IsPastDue) AS IsPastDue," + System.Environment.NewLine +
                "                SUM(IsOutstanding) AS IsOutstanding," + System.Environment.NewLine +
                "                SUM(IsCollected) AS IsCollected," + System.Environment.NewLine +
                "                SUM(IsBilled) AS IsBilled" + System.Environment.NewLine +
                "         FROM   AI_MeterReadings r" + System.Environment.NewLine +
                "         JOIN   MTMeters         m ON r.MeterID=m.MeterID" + System.Environment.NewLine +
                "         GROUP BY m.EquipmentID" + System.Environment.NewLine +
                "       ) x", this._Connection);
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Counts equipment per branch, location and the fixed DivisionID 1, with LocationID
            // falling back to the equipment's CustomerID when it is NULL. The CASE repeats the
            // priority of the previous step, so each equipment adds to at most one of the four
            // counts. Equipment missing from SCEquipments drops out of the inner join.
            sqlCommand = new SqlCommand(
                "INSERT INTO " + this.AnalyticsReference + ".dbo.mtdMeterReadingMetrics (CollectionDate," + System.Environment.NewLine +
                "                                                          BranchID," + System.Environment.NewLine +
                "                                                          DivisionID," + System.Environment.NewLine +
                "                                                          LocationID," + System.Environment.NewLine +
                "                                                          PastDueEquipmentCount," + System.Environment.NewLine +
                "                                                          OutstandingEquipmentCount," + System.Environment.NewLine +
                "                                                          CollectedEquipmentCount," + System.Environment.NewLine +
                "                                                          BilledEquipmentCount," + System.Environment.NewLine +
                "                                                          ProcessDate)" + System.Environment.NewLine +
                "SELECT " + reportDate + " AS CollectionDate," + System.Environment.NewLine +
                "       g.BranchID," + System.Environment.NewLine +
                "       g.DivisionID," + System.Environment.NewLine +
                "       g.LocationID," + System.Environment.NewLine +
                "       SUM(g.IsPastDue) AS PastDueEquipmentCount," + System.Environment.NewLine +
                "       SUM(g.IsOutstanding) AS OutstandingEquipmentCount," + System.Environment.NewLine +
                "       SUM(g.IsCollected) AS CollectedEquipmentCount," + System.Environment.NewLine +
                "       SUM(g.IsBilled) AS BilledEquipmentCount," + System.Environment.NewLine +
                "       " + processDate + " AS ProcessDate" + System.Environment.NewLine +
                "FROM   ( SELECT e.BranchID," + System.Environment.NewLine +
                "                1 AS DivisionID," + System.Environment.NewLine +
                "                ISNULL(e.LocationID, e.CustomerID) AS LocationID," + System.Environment.NewLine +
                "                CASE WHEN r.IsPastDue > 0 THEN r.IsPastDue ELSE 0 END AS IsPastDue," + System.Environment.NewLine +
                "                CASE WHEN r.IsPastDue = 0 AND r.IsOutstanding > 0 THEN r.IsOutstanding ELSE 0 END AS IsOutstanding," + System.Environment.NewLine +
                "                CASE WHEN r.IsPastDue = 0 AND r.IsOutstanding = 0 AND r.IsCollected > 0 THEN r.IsCollected ELSE 0 END AS IsCollected," + System.Environment.NewLine +
                "                CASE WHEN r.IsPastDue = 0 AND r.IsOutstanding = 0 AND r.IsCollected = 0 AND r.IsBilled > 0 THEN r.IsBilled ELSE 0 END AS IsBilled" + System.Environment.NewLine +
                "         FROM   AI_EquipmentReadings r" + System.Environment.NewLine +
                "         JOIN   SCEquipments         e ON r.EquipmentID=e.EquipmentID" + System.Environment.NewLine +
                "       ) g" + System.Environment.NewLine +
                "GROUP BY g.BranchID, g.DivisionID, g.LocationID", this._Connection);
            // CollectionDate is the quoted report date and ProcessDate is the run's timestamp;
            // together with the delete at the top, this keeps one set of rows per report date.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Rollup the meter collection metrics unless it has already been rolled up today
            if ("YES" == (string)ExecuteScalar(
                "SELECT CASE WHEN " + reportDate + " > ISNULL(MAX(CollectionDate), CONVERT(DATETIME, CONVERT(VARCHAR, CURRENT_TIMESTAMP, 101))) THEN 'YES' ELSE 'NO' END AS NeedsRollup " +
                "FROM mtdMeterCollectionMetrics", true))
            {
                // Reached only when reportDate is later than the newest stored CollectionDate.
                // With an empty table the fallback is today's midnight (style 101 drops the time),
                // which a report date of today or yesterday does not exceed, so nothing is copied.
                // Example: stored rows dated yesterday and a report date of today copy yesterday's
                // rows into history, summed per date, source, branch, division and process date.
                // The leading line of this and later statements is a SQL comment and does not
                // change what runs.
                sqlCommand = new SqlCommand(
                    "---- deprecated" + System.Environment.NewLine +
                    "INSERT INTO mtdMeterCollectionHistory(CollectionDate," + System.Environment.NewLine +
                    "                                      MeterSourceID," + System.Environment.NewLine +
                    "                                      BranchID," + System.Environment.NewLine +
                    "                                      DivisionID," + System.Environment.NewLine +
                    "                                      ProcessDate," + System.Environment.NewLine +
                    "                                      OutstandingMeterCount," + System.Environment.NewLine +
                    "                                      PastDueMeterCount," + System.Environment.NewLine +
                    "                                      CollectedMeterCount," + System.Environment.NewLine +
                    "                                      BilledMeterCount," + System.Environment.NewLine +
                    "                                      OutstandingContractCount," + System.Environment.NewLine +
                    "                                      PastDueContractCount," + System.Environment.NewLine +
                    "                                      CollectedContractCount," + System.Environment.NewLine +
                    "                                      BilledContractCount)" + System.Environment.NewLine +
                    "SELECT CollectionDate," + System.Environment.NewLine +
                    "       MeterSourceID," + System.Environment.NewLine +
                    "       BranchID," + System.Environment.NewLine +
                    "       DivisionID," + System.Environment.NewLine +
                    "       ProcessDate," + System.Environment.NewLine +
                    "       SUM(OutstandingMeterCount)," + System.Environment.NewLine +
                    "       SUM(PastDueMeterCount)," + System.Environment.NewLine +
                    "       SUM(CollectedMeterCount)," + System.Environment.NewLine +
                    "       SUM(BilledMeterCount)," + System.Environment.NewLine +
                    "       SUM(OutstandingContractCount)," + System.Environment.NewLine +
                    "       SUM(PastDueContractCount)," + System.Environment.NewLine +
                    "       SUM(CollectedContractCount)," + System.Environment.NewLine +
                    "       SUM(BilledContractCount)" + System.Environment.NewLine +
                    "FROM   mtdMeterCollectionMetrics" + System.Environment.NewLine +
                    "GROUP BY CollectionDate, MeterSourceID, BranchID, DivisionID, ProcessDate",
                    this._ConnectionDA);
                // Runs on _ConnectionDA with unqualified table names, while the metrics tables
                // elsewhere in this method are prefixed with AnalyticsReference.
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            }

            // clear collection metrics
            sqlCommand = new SqlCommand(
                "---- deprecated" + System.Environment.NewLine +
                "DELETE FROM " + this.AnalyticsReference + ".dbo.mtdMeterCollectionMetrics", this._ConnectionDA);
            // This delete must follow the history copy above, which reads the same table. It
            // removes every row, not just the report date's, and uses a fixed 300-second timeout
            // instead of the regular one.
            ExecuteNonQuery(sqlCommand, 300);

            // Builds per-contract, per-meter rows for the month. Each meter is paired with its
            // highest MeterReadingID among valid, billable readings dated in this month.
            // MeterSourceID falls back to 1 when there is no such reading or it lies outside a
            // fixed window of 10 days either side of the next billing date. Contracts must not
            // expire before the month start, must start before next month, and must end on or
            // after the month start; a missing end date defaults to the 2nd.
            sqlCommand = new SqlCommand(
                "---- deprecated" + System.Environment.NewLine +
                "INSERT INTO AI_Readings(ContractID," + System.Environment.NewLine +
                "                        MeterID," + System.Environment.NewLine +
                "                        BranchID," + System.Environment.NewLine +
                "                        DivisionID," + System.Environment.NewLine +
                "                        MeterSourceID," + System.Environment.NewLine +
                "                        CustomerID," + System.Environment.NewLine +
                "                        LocationID," + System.Environment.NewLine +
                "                        ContractCodeID," + System.Environment.NewLine +
                "                        MeterTypeID," + System.Environment.NewLine +
                "                        IsOutstanding," + System.Environment.NewLine +
                "                        IsPastDue," + System.Environment.NewLine +
                "                        IsCollected," + System.Environment.NewLine +
                "                        IsBilled)" + System.Environment.NewLine +
                "SELECT c.ContractID," + System.Environment.NewLine +
                "       m.MeterID," + System.Environment.NewLine +
                "       e.BranchID," + System.Environment.NewLine +
                "       1 AS DivisionID," + System.Environment.NewLine +
                "       CASE WHEN rg.ReadingDate IS NULL THEN 1" + System.Environment.NewLine +
                "            WHEN rg.ReadingDate BETWEEN DATEADD(d, -10, c.OverageNextBillingDate) AND DATEADD(d, 10, c.OverageNextBillingDate) THEN rg.MeterSourceID" + System.Environment.NewLine +
                "            ELSE 1" + System.Environment.NewLine +
                "       END AS MeterSourceID," + System.Environment.NewLine +
                "       c.CustomerID," + System.Environment.NewLine +
                "       ISNULL(e.LocationID,c.CustomerID)," + System.Environment.NewLine +
                "       c.ContractCodeID," + System.Environment.NewLine +
                "       m.MeterTypeID," + System.Environment.NewLine +
                "       CASE WHEN rg.ReadingDate IS NULL THEN CASE WHEN c.OverageNextBillingDate < " + reportDate + " THEN 0" + System.Environment.NewLine +
                "                                                 ELSE 1" + System.Environment.NewLine +
                "                                            END" + System.Environment.NewLine +
                "            WHEN rg.ReadingDate BETWEEN DATEADD(d, -10, c.OverageNextBillingDate) AND DATEADD(d, 10, c.OverageNextBillingDate) THEN 0" + System.Environment.NewLine +
                "            ELSE CASE WHEN c.OverageNextBillingDate < " + reportDate + " THEN 0" + System.Environment.NewLine +
                "                      ELSE 1" + System.Environment.NewLine +
                "                 END" + System.Environment.NewLine +
                "       END AS IsOutstanding," + System.Environment.NewLine +
                "       CASE WHEN rg.ReadingDate IS NULL THEN CASE WHEN c.OverageNextBillingDate < " + reportDate + " THEN 1" + System.Environment.NewLine +
                "                                                 ELSE 0" + System.Environment.NewLine +
                "                                            END" + System.Environment.NewLine +
                "            WHEN rg.ReadingDate BETWEEN DATEADD(d, -10, c.OverageNextBillingDate) AND DATEADD(d, 10, c.OverageNextBillingDate) THEN 0" + System.Environment.NewLine +
                "            ELSE CASE WHEN OverageNextBillingDate < " + reportDate + " THEN 1" + System.Environment.NewLine +
                "                      ELSE 0" + System.Environment.NewLine +
                "                 END" + System.Environment.NewLine +
                "       END AS IsPastDue," + System.Environment.NewLine +
                "       CASE WHEN rg.ReadingDate IS NULL THEN 0" + System.Environment.NewLine +
                "            WHEN rg.ReadingDate BETWEEN DATEADD(d, -10, c.OverageNextBillingDate) AND DATEADD(d, 10, c.OverageNextBillingDate) THEN 1" + System.Environment.NewLine +
                "            ELSE 0" + System.Environment.NewLine +
                "       END AS IsCollected," + System.Environment.NewLine +
                "       0 AS IsBilled" + System.Environment.NewLine +
                "FROM            SCContracts            c" + System.Environment.NewLine +
                "JOIN            SCContractDetails      d   ON c.ContractID=d.ContractID" + System.Environment.NewLine +
                "JOIN            SCContractDetailMeters cdm ON d.ContractDetailID=cdm.ContractDetailID" + System.Environment.NewLine +
                "JOIN            MTMeters               m   ON cdm.MeterID=m.MeterID" + System.Environment.NewLine +
                "JOIN            SCEquipments           e   ON m.EquipmentID=e.EquipmentID" + System.Environment.NewLine +
                "JOIN            MTMeterTypes           t   ON m.MeterTypeID = t.MeterTypeID" + System.Environment.NewLine +
                "LEFT OUTER JOIN ( SELECT m.MeterID," + System.Environment.NewLine +
                "                         MAX(m.MeterReadingID) AS MeterReadingID" + System.Environment.NewLine +
                "                  FROM   MTMeterReadings      m" + System.Environment.NewLine +
                "                  JOIN   MTMeterReadingGroups g ON m.MeterReadingGroupID=g.MeterReadingGroupID" + System.Environment.NewLine +
                "                  WHERE  m.IsValid=1" + System.Environment.NewLine +
                "                  AND    m.IsValidForBilling=1" + System.Environment.NewLine +
                "                  AND    g.ReadingDate >= " + thisMonth + System.Environment.NewLine +
                "                  AND    g.ReadingDate <  " + startOfNextMonth + System.Environment.NewLine +
                "                  GROUP BY m.MeterID" + System.Environment.NewLine +
                "                )                    r  ON cdm.MeterID=r.MeterID" + System.Environment.NewLine +
                "LEFT OUTER JOIN MTMeterReadings      rr ON rr.MeterReadingID = r.MeterReadingID" + System.Environment.NewLine +
                "LEFT OUTER JOIN MTMeterReadingGroups rg ON rg.MeterReadingGroupID = rr.MeterReadingGroupID" + System.Environment.NewLine +
                "WHERE  ( c.ExpDate IS NULL OR c.ExpDate > " + thisMonth + " )" + System.Environment.NewLine +
                "AND    ( c.Terminated IS NULL OR c.Terminated >= " + thisMonth + " )" + System.Environment.NewLine +
                "AND    ISNULL(d.StartDate, c.StartDate) < " + startOfNextMonth + System.Environment.NewLine +
                "AND    COALESCE(d.EndDate, c.expDate, DateAdd(d, 1, " + thisMonth + ")) >= " + thisMonth + System.Environment.NewLine +
                "AND    c.OverageNextBillingDate IS NOT NULL" + System.Environment.NewLine +
                "AND    c.OverageBillingCycleID IS NOT NULL" + System.Environment.NewLine +
                "AND    c.OverageNextBillingDate < " + startOfNextMonth + System.Environment.NewLine +
                "AND    ( rg.ReadingDate IS NULL OR rr.WasUsedForBilling = 0 OR NOT(rg.ReadingDate BETWEEN DATEADD(d, -" + toleranceBefore.ToString() + ", c.OverageNextBillingDate) AND DATEADD(d, " + toleranceAfter.ToString() + ", c.OverageNextBillingDate)) )" + System.Environment.NewLine +
                "AND    LEN(LTRIM(RTRIM(m.MeterFormula))) = 0",
                this._Connection);
            // Here a missing or out-of-window reading counts as past due only when the next
            // billing date is strictly before the report date, so a date equal to the report date
            // counts as outstanding. The first query uses <= for the same case. The final filters
            // drop rows whose reading lies inside the configured tolerance window and was already
            // used for billing, leaving those to the billed insert that follows. They also accept
            // only meters with a blank formula.
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

            // Adds one billed row per billing meter line on a non-void invoice dated this month
            // that has an end reading, taking MeterSourceID from that reading's group. Unlike the
            // billed insert into AI_MeterReadings, no contract eligibility test applies here
            // beyond the join to SCContracts. The --> text after ContractCodeID is a SQL line
            // comment that ends at the line break.
            sqlCommand = new SqlCommand(
                "---- deprecated" + System.Environment.NewLine +
                "INSERT INTO AI_Readings(ContractID," + System.Environment.NewLine +
                "                        MeterID," + System.Environment.NewLine +
                "                        BranchID," + System.Environment.NewLine +
                "                        DivisionID," + System.Environment.NewLine +
                "                        MeterSourceID," + System.Environment.NewLine +
                "                        CustomerID," + System.Environment.NewLine +
                "                        LocationID," + System.Environment.NewLine +
                "                        ContractCodeID," + System.Environment.NewLine +
                "                        MeterTypeID," + System.Environment.NewLine +
                "                        IsOutstanding," + System.Environment.NewLine +
                "                        IsPastDue," + System.Environment.NewLine +
                "                        IsCollected," + System.Environment.NewLine +
                "                        IsBilled)" + System.Environment.NewLine +
                "SELECT bc.ContractID," + System.Environment.NewLine +
                "       bm.MeterID," + System.Environment.NewLine +
                "       e.BranchID," + System.Environment.NewLine +
                "       1 AS DivisionID," + System.Environment.NewLine +
                "       g.MeterSourceID," + System.Environment.NewLine +
                "       c.CustomerID," + System.Environment.NewLine +
                "       ISNULL(e.LocationID,c.CustomerID) AS LocationID," + System.Environment.NewLine +
                "       c.ContractCodeID, --> \"this is Contract Type ID\"" + System.Environment.NewLine +
                "       m.MeterTypeID," + System.Environment.NewLine +
                "       0 AS IsOutstanding," + System.Environment.NewLine +
                "       0 AS IsPastDue," + System.Environment.NewLine +
                "       0 AS IsCollected," + System.Environment.NewLine +
                "       1 AS IsBilled" + System.Environment.NewLine +
                "FROM   SCBillingContracts   bc" + System.Environment.NewLine +
                "JOIN   SCBillingEquipments  be ON bc.InvoiceID=be.InvoiceID" + System.Environment.NewLine +
                "                              AND bc.ContractDetailID=be.ContractDetailID" + System.Environment.NewLine +
                "JOIN   ARInvoices           i  ON bc.InvoiceID=i.InvoiceID" + System.Environment.NewLine +
                "JOIN   SCBillingMeters      bm ON be.BillingEquipmentID=bm.BillingEquipmentID" + System.Environment.NewLine +
                "JOIN   MTMeterReadings      r  ON bm.EndMeterReadingID=r.MeterReadingID" + System.Environment.NewLine +
                "JOIN   MTMeterReadingGroups g  ON r.MeterReadingGroupID=g.MeterReadingGroupID" + System.Environment.NewLine +
                "JOIN   SCEquipments         e  ON be.EquipmentID=e.EquipmentID" + System.Environment.NewLine +
                "JOIN   SCContracts          c  ON c.ContractID=bc.ContractID" + System.Environment.NewLine +
                "JOIN   MTMeters             m  ON m.MeterID=bm.MeterID" + System.Environment.NewLine +
                "WHERE  bc.Void = 0" + System.Environment.NewLine +
                "AND    i.Date >= " + thisMonth + System.Environment.NewLine +
                "AND    i.Date <  " + startOfNextMonth + System.Environment.NewLine +
                "AND    bm.EndMeterReadingID IS NOT NULL",
                this._Connection);
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);


            // The summary insert below is built only when AI_Readings holds rows.
            if ((int)ExecuteScalar("SELECT COUNT(*) FROM AI_Readings") > 0)
            {
                // Meter counts in A sum the flags per group of seven columns. Contract counts in B
                // first reduce each contract within a group to 0 or 1 per flag. Example: a
                // contract with three meters, two of them outstanding, adds 2 to
                // OutstandingMeterCount and 1 to OutstandingContractCount. The join uses plain
                // equality on all seven columns, so a group with NULL in any of them is left out.
                sqlCommand = new SqlCommand(
                    "---- deprecated" + System.Environment.NewLine +
                    "INSERT INTO " + this.AnalyticsReference + ".dbo.mtdMeterCollectionMetrics (CollectionDate," + System.Environment.NewLine +
                    "                                                                  MeterSourceID," + System.Environment.NewLine +
                    "                                                                  BranchID," + System.Environment.NewLine +
                    "                                                                  DivisionID," + System.Environment.NewLine +
                    "                                                                  CustomerID," + System.Environment.NewLine +
                    "                                                                  LocationID," + System.Environment.NewLine +
                    "                                                                  ContractCodeID," + System.Environment.NewLine +
                    "                                                                  MeterTypeID," + System.Environment.NewLine +
                    "                                                                  ProcessDate," + System.Environment.NewLine +
                    "                                                                  OutstandingMeterCount," + System.Environment.NewLine +
                    "                                                                  PastDueMeterCount," + System.Environment.NewLine +
                    "                                                                  CollectedMeterCount," + System.Environment.NewLine +
                    "                                                                  BilledMeterCount," + System.Environment.NewLine +
                    "                                                                  OutstandingContractCount," + System.Environment.NewLine +
                    "                                                                  PastDueContractCount," + System.Environment.NewLine +
                    "                                                                  CollectedContractCount," + System.Environment.NewLine +
                    "                                                                  BilledContractCount)" + System.Environment.NewLine +
                    "SELECT " + reportDate + " AS CollectionDate," + System.Environment.NewLine +
                    "       A.MeterSourceID," + System.Environment.NewLine +
                    "       A.BranchID," + System.Environment.NewLine +
                    "       A.DivisionID," + System.Environment.NewLine +
                    "       A.CustomerID," + System.Environment.NewLine +
                    "       A.LocationID," + System.Environment.NewLine +
                    "       A.ContractCodeID," + System.Environment.NewLine +
                    "       A.MeterTypeID," + System.Environment.NewLine +
                    "       " + processDate + " AS ProcessDate," + System.Environment.NewLine +
                    "       A.OutstandingMeterCount," + System.Environment.NewLine +
                    "       A.PastDueMeterCount," + System.Environment.NewLine +
                    "       A.CollectedMeterCount," + System.Environment.NewLine +
                    "       A.BilledMeterCount," + System.Environment.NewLine +
                    "       B.OutstandingContractCount," + System.Environment.NewLine +
                    "       B.PastDueContractCount," + System.Environment.NewLine +
                    "       B.CollectedContractCount," + System.Environment.NewLine +
                    "       B.BilledContractCount" + System.Environment.NewLine +
                    "FROM   ( SELECT MeterSourceID," + System.Environment.NewLine +
                    "                BranchID," + System.Environment.NewLine +
                    "                DivisionID," + System.Environment.NewLine +
                    "                CustomerID," + System.Environment.NewLine +
                    "                LocationID," + System.Environment.NewLine +
                    "                ContractCodeID," + System.Environment.NewLine +
                    "                MeterTypeID," + System.Environment.NewLine +
                    "                SUM(IsOutstanding) AS OutstandingMeterCount," + System.Environment.NewLine +
                    "                SUM(IsPastDue)     AS PastDueMeterCount," + System.Environment.NewLine +
                    "                SUM(IsCollected)   AS CollectedMeterCount," + System.Environment.NewLine +
                    "                SUM(IsBilled)      AS BilledMeterCount" + System.Environment.NewLine +
                    "         FROM   AI_Readings" + System.Environment.NewLine +
                    "         GROUP BY MeterSourceID, BranchID, DivisionID, CustomerID, LocationID, ContractCodeID, MeterTypeID" + System.Environment.NewLine +
                    "       ) A" + System.Environment.NewLine +
                    "JOIN   ( SELECT a.MeterSourceID," + System.Environment.NewLine +
                    "                a.BranchID," + System.Environment.NewLine +
                    "                a.DivisionID," + System.Environment.NewLine +
                    "                a.CustomerID," + System.Environment.NewLine +
                    "                a.LocationID," + System.Environment.NewLine +
                    "                a.ContractCodeID," + System.Environment.NewLine +
                    "                a.MeterTypeID," + System.Environment.NewLine +
                    "                SUM(HasOutstandingMeters) AS OutstandingContractCount," + System.Environment.NewLine +
                    "                SUM(HasPastDueMeters)     AS PastDueContractCount," + System.Environment.NewLine +
                    "                SUM(HasCollectedMeters)   AS CollectedContractCount," + System.Environment.NewLine +
                    "                SUM(HasBilledMeters)      AS BilledContractCount" + System.Environment.NewLine +
                    "         FROM   ( SELECT MeterSourceID," + System.Environment.NewLine +
                    "                         BranchID," + System.Environment.NewLine +
                    "                         DivisionID," + System.Environment.NewLine +
                    "                         CustomerID," + System.Environment.NewLine +
                    "                         LocationID," + System.Environment.NewLine +
                    "                         ContractCodeID," + System.Environment.NewLine +
                    "                         MeterTypeID," + System.Environment.NewLine +
                    "                         ContractID," + System.Environment.NewLine +
                    "                         CASE WHEN SUM(IsOutstanding) > 0 THEN 1 ELSE 0 END AS HasOutstandingMeters," + System.Environment.NewLine +
                    "                         CASE WHEN SUM(IsPastDue)     > 0 THEN 1 ELSE 0 END AS HasPastDueMeters," + System.Environment.NewLine +
                    "                         CASE WHEN SUM(IsCollected)   > 0 THEN 1 ELSE 0 END AS HasCollectedMeters," + System.Environment.NewLine +
                    "                         CASE WHEN SUM(IsBilled)      > 0 THEN 1 ELSE 0 END AS HasBilledMeters" + System.Environment.NewLine +
                    "                  FROM   AI_Readings" + System.Environment.NewLine +
                    "                  GROUP BY MeterSourceID, BranchID, DivisionID, CustomerID, LocationID, ContractCodeID, MeterTypeID, ContractID" + System.Environment.NewLine +
                    "               ) a" + System.Environment.NewLine +
                    "         GROUP BY a.MeterSourceID, a.BranchID, a.DivisionID, a.CustomerID, a.LocationID, a.ContractCodeID, a.MeterTypeID" + System.Environment.NewLine +
                    "       ) B ON A.MeterSourceID=B.MeterSourceID" + System.Environment.NewLine +
                    "          AND A.BranchID= B.BranchID" + System.Environment.NewLine +
                    "          AND A.DivisionID=B.DivisionID" + System.Environment.NewLine +
                    "          AND A.CustomerID=B.CustomerID" + System.Environment.NewLine +
                    "          AND A.LocationID=B.LocationID" + System.Environment.NewLine +
                    "          AND A.ContractCodeID=B.ContractCodeID" + System.Environment.NewLine +
                    "          AND A.MeterTypeID=B.MeterTypeID",
                    this._Connection);
            }
            ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
        }

    }
}
