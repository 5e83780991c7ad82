/*
 * Rebuilds the service call metrics table, links its rows into reschedule, equipment and
 * per-category chains, and manages the helper objects used around it. ServiceCallMetricsProcess
 * clears open rows and copies new calls from the operational database through _Connection. It then
 * refreshes their dates and, on _ConnectionDA, computes chain links, down hours and meter deltas
 * from those links. Each UPDATE reads columns written by an earlier one, so the statements must
 * run in the order shown. ServiceCallMetricsTeardown drops helper objects only when they exist, so
 * it can be repeated. ProcessMeterCollectionMetrics wraps setup and processing so that its
 * teardown runs in a finally block.
 */
using System.Data.SqlClient;


namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Closed rows survive between runs and are skipped by the insert, so only open calls and
        /// calls new since the last run are reloaded, while the chain columns are recomputed over
        /// the whole table each time.
        /// </summary>
        private void ServiceCallMetricsProcess()
        {
            SqlCommand cmd = null;
            RecordProcessStep("**** Process Service Call Metrics ****");

            // Only open rows are removed; the insert below re-adds them with current values
            // because its anti-join then finds no existing row for them.
            cmd = new SqlCommand("DELETE FROM scdServiceCallMetrics WHERE IsClosed=0", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Runs on the source connection, so the metrics table is reached through the
            // AnalyticsReference prefix. The LEFT JOIN with x.CallID IS NULL inserts only calls
            // that have no row yet, which keeps closed rows from being duplicated. Status 'I' maps
            // to IsClosed 1, calls with status 'X' or without equipment are not copied, and
            // RescheduledCallID feeds both IsRescheduledCall and PrevRCCallID.
            cmd = new SqlCommand(
@"INSERT INTO " + AnalyticsReference + @".dbo.scdServiceCallMetrics (CallID,
                                   IsClosed,
                                   CallTypeID,
                                   EquipmentID,
                                   ServiceHourCodeID,
                                   MetricCreated,
                                   IsCallBack,
                                   CallBackCallID,
                                   IsRescheduledCall,
                                   CallTypeCategory,
                                   InitialRCCallID,
                                   PrevRCCallID)
SELECT c.CallID,
       CASE c.Status WHEN 'I' THEN 1 ELSE 0 END,					--IsClosed,
       c.CallTypeID,
       ISNULL(c.EquipmentID, 0),
       c.ServiceHourCodeID,
       GetDate() AS MetricCreated,
       c.callBack AS IsCallBack,
       c.CallBackCallID,
       CASE WHEN c.RescheduledCallID IS NULL THEN 0 ELSE 1 END,	--IsRescheduledCall,
       ct.Category,												--CallTypeCategory,
       c.MasterCallID,												--InitialRCCallID,
       c.RescheduledCallID											--PrevRCCallID
FROM            SCCalls	   c
JOIN            SCCallTypes ct ON ct.CallTypeID = c.CallTypeID
LEFT OUTER JOIN " + AnalyticsReference + @".dbo.scdServiceCallMetrics      x  ON c.CallID=x.CallID
WHERE  c.Status <> 'X'
AND    x.CallID IS  NULL
AND    c.EquipmentID IS NOT NULL --**** for now ****", _Connection);

            ExecuteNonQuery(cmd, 300);        // 5 min

            // Applies to every row with a non-void report, closed rows included. Rescheduled calls
            // get 0.0 DownHours here, and chain heads are recomputed later. Style 101 writes
            // MeterDate as mm/dd/yyyy text, dropping the time.
            cmd = new SqlCommand(
@"UPDATE x
SET    OpenDate = r.OpenDate,
       CloseDate = r.CloseDate,
       IncidentCloseDate = r.CloseDate,
       DownHours = CASE WHEN x.IsRescheduledCall = 0 THEN r.DownHours ELSE 0.0 END,
       MeterReadingGroupID = r.MeterReadingGroupID,
       MeterReadingDate = CONVERT(VARCHAR,r.MeterDate,101)
FROM   " + AnalyticsReference + @".dbo.scdServiceCallMetrics       x
JOIN   SCReports r ON r.CallID = x.CallID
WHERE  r.VoidID IS NULL", _Connection);

            ExecuteNonQuery(cmd, 300);        // 5 min

            // Runs after the report update so that, for open calls, the call's own dates replace
            // the report dates; ResponseCalcOverrideDate is used instead of Date when it is not
            // null.
            cmd = new SqlCommand(
@"UPDATE x
SET    OpenDate = ISNULL(c.ResponseCalcOverrideDate, c.Date),
       CloseDate = c.CloseDate,
       IncidentCloseDate = c.CloseDate
FROM   " + AnalyticsReference + @".dbo.scdServiceCallMetrics     x
JOIN   SCCalls c ON c.CallID = x.CallID
WHERE  c.Status <> 'X'
AND    x.IsClosed = 0", _Connection);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Sets InitialRCCallID to the row's own CallID on every row whose CallID is some row's
            // InitialRCCallID, so the head joins its chain's group. Example: if 15 and 22 hold 10,
            // row 10 also gets 10.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.InitialRCCallID = d.InitialRCCallID
FROM   scdServiceCallMetrics c
JOIN   ( SELECT DISTINCT InitialRCCallID
         FROM   scdServiceCallMetrics
         WHERE  InitialRCCallID IS NOT NULL
       )                     d ON c.CallID=d.InitialRCCallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // FinalRCCallID is the highest CallID sharing this row's InitialRCCallID, so for the
            // chain 10, 15, 22 every member gets 22. Rows with null InitialRCCallID match nothing
            // in the self-join and keep their current value.
            cmd = new SqlCommand(
@"UPDATE x
SET    x.FinalRCCallID = f.FinalCallID
FROM   scdServiceCallMetrics x
JOIN  ( SELECT a.CallID,
               MAX(b.CallID) AS FinalCallID
        FROM   scdServiceCallMetrics a
        JOIN   scdServiceCallMetrics b ON a.InitialRCCallID = b.InitialRCCallID
        GROUP BY a.CallID
      )                      f ON f.CallID = x.CallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Only the chain head takes the close date of the chain's last call, so its incident
            // spans from the first open to the final close; other members keep their own close
            // date.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.IncidentCloseDate=f.CloseDate
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics f ON c.FinalRCCallID=f.CallID
WHERE  c.CallID=c.InitialRCCallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Numbers each reschedule chain 1, 2, 3 by CallID, so 10, 15, 22 get 1, 2, 3; rows
            // outside any chain are left unchanged.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.RCChainOrdinal = d.Ordinal
FROM   scdServiceCallMetrics c
JOIN   ( SELECT CallID,
                ROW_NUMBER() OVER (PARTITION BY InitialRCCallID ORDER BY CallID) AS Ordinal
         FROM   scdServiceCallMetrics
         WHERE  InitialRCCallID IS NOT NULL
       )                     d ON c.CallID=d.CallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Links each member to the one whose ordinal is one higher; the last member finds no
            // match and keeps its previous NextRCCallID.
            cmd = new SqlCommand(
@"UPDATE c
SET    NextRCCallID=d.CallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics d ON c.InitialRCCallID=d.InitialRCCallID
                              AND c.RCChainOrdinal=(d.RCChainOrdinal-1)", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Equipment chains group all rows by EquipmentID, taking the lowest and highest CallID
            // as the first and last call.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.InitialEqCallID=d.Initial,
       c.FinalEqCallID=d.Final
FROM   scdServiceCallMetrics c
JOIN   ( SELECT EquipmentID, MIN(CallID) AS Initial, MAX(CallID) AS Final
         FROM   scdServiceCallMetrics
         GROUP BY EquipmentID
       )              d ON c.EquipmentID=d.EquipmentID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"UPDATE c
SET    c.EQChainOrdinal = d.Ordinal
FROM   scdServiceCallMetrics c
JOIN   ( SELECT CallID,
                ROW_NUMBER() OVER (PARTITION BY EquipmentID ORDER BY CallID) AS Ordinal
         FROM   scdServiceCallMetrics
       )                     d ON c.CallID=d.CallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Prev and Next links join ordinals one apart on the same equipment: with calls 5, 9,
            // 14 on one machine, 9 gets PrevEqCallID 5 and NextEqCallID 14, while the two ends
            // find no match and are left unchanged.
            cmd = new SqlCommand(
@"UPDATE c
SET    PrevEqCallID=d.CallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics d ON c.EquipmentID=d.EquipmentID
                              AND c.EQChainOrdinal=(d.EQChainOrdinal+1)", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"UPDATE c
SET    NextEqCallID=d.CallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics d ON c.EquipmentID=d.EquipmentID
                              AND c.EQChainOrdinal=(d.EQChainOrdinal-1)", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Category chains repeat the equipment steps with CallTypeCategory added to the
            // grouping, so calls of different categories on the same equipment form separate
            // chains.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.InitialCatCallID=d.Initial,
       c.FinalCatCallID=d.Final
FROM   scdServiceCallMetrics c
JOIN   ( SELECT EquipmentID, CallTypeCategory, MIN(CallID) AS Initial, MAX(CallID) AS Final
         FROM   scdServiceCallMetrics
         GROUP BY EquipmentID, CallTypeCategory
       )              d ON c.EquipmentID=d.EquipmentID
                       and c.CallTypeCategory=d.CallTypeCategory", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"UPDATE c
SET    c.CatChainOrdinal = d.Ordinal
FROM   scdServiceCallMetrics c
JOIN   ( SELECT CallID,
                ROW_NUMBER() OVER (PARTITION BY EquipmentID,CallTypeCategory ORDER BY CallID) AS Ordinal
         FROM   scdServiceCallMetrics
       )                     d ON c.CallID=d.CallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"UPDATE c
SET    PrevCatCallID=d.CallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics d ON c.EquipmentID=d.EquipmentID
                              AND c.CallTypeCategory=d.CallTypeCategory
                              AND c.CatChainOrdinal=(d.CatChainOrdinal+1)", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"UPDATE c
SET    NextCatCallID=d.CallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics d ON c.EquipmentID=d.EquipmentID
                              AND c.CallTypeCategory=d.CallTypeCategory
                              AND c.CatChainOrdinal=(d.CatChainOrdinal-1)", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // A reschedule chain head takes its next category call from the chain's final member,
            // so it skips over its own rescheduled calls. Example: head 10 with final 22, whose
            // NextCatCallID is 30, gets 30.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.NextCatCallID=l.NextCatCallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics l ON c.FinalRCCallID=l.CallID
WHERE  c.CallID = c.InitialRCCallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // A previous category call that ends a reschedule chain is replaced by that chain's
            // head, so category links point head to head. Rows whose FinalRCCallID is null never
            // equal their CallID and are not rewritten.
            cmd = new SqlCommand(
@"UPDATE c
SET    c.PrevCatCallID=l.InitialRCCallID
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics l ON c.PrevCatCallID=l.CallID
WHERE  l.CallID = l.FinalRCCallID", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Overwrites DownHours for chain heads with a known incident close, using the lABOR
            // column of fn_DA_ElapsedBusinessHours for the row's ServiceHourCodeID; the close date
            // is passed before the open date.
            cmd = new SqlCommand(
@"UPDATE scdServiceCallMetrics
SET    DownHours =  ( SELECT lABOR FROM fn_DA_ElapsedBusinessHours(ServiceHourCodeID, IncidentCloseDate, OpenDate) )
WHERE  CallID = InitialRCCallID
AND    IncidentCloseDate IS NOT NULL", _ConnectionDA);
            ExecuteNonQuery(cmd, 300);        // 5 min

            // Runs after all chain columns are final and before the meter delta updates, which
            // read the Meter columns of the metrics table.
            cmd = new SqlCommand("EXEC AI_MeterReadingGroups_GetExInfo", _Connection);
            ExecuteNonQuery(cmd, 600);        // 10 min

            //Calculate Delta Meter values
            cmd = new SqlCommand(
@"UPDATE c
SET    DeltaMeterTotal   = (ISNULL(c.MeterTotal, 0.0)   - ISNULL(p.MeterTotal, 0.0)),
       DeltaMeterBW      = (ISNULL(c.MeterBW, 0.0)      - ISNULL(p.MeterBW, 0.0)),
       DeltaMeterColor   = (ISNULL(c.MeterColor, 0.0)   - ISNULL(p.MeterColor, 0.0)),
       DeltaMeterScanner = (ISNULL(c.MeterScanner, 0.0) - ISNULL(p.MeterScanner, 0.0)),
       DeltaMeterOther   = (ISNULL(c.MeterOther, 0.0)   - ISNULL(p.MeterOther, 0.0))
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics p ON c.InitialEQCallID=p.InitialEQCallID
                              AND c.PrevEqCallID=p.CallID", _ConnectionDA);
            // Each delta is this call's reading minus the previous equipment call's reading, with
            // a null counted as 0.0: current 1500 and previous 1200 give 300, and a null previous
            // gives 1500. The first call on each equipment has no previous row and keeps its old
            // deltas.
            ExecuteNonQuery(cmd, 300);        // 5 min

            //Calculate Delta Meter values based on cat calls
            cmd = new SqlCommand(
@"UPDATE c
SET    DeltaCatMeterTotal   = (ISNULL(c.MeterTotal, 0.0)   - ISNULL(p.MeterTotal, 0.0)),
       DeltaCatMeterBW      = (ISNULL(c.MeterBW, 0.0)      - ISNULL(p.MeterBW, 0.0)),
       DeltaCatMeterColor   = (ISNULL(c.MeterColor, 0.0)   - ISNULL(p.MeterColor, 0.0)),
       DeltaCatMeterScanner = (ISNULL(c.MeterScanner, 0.0) - ISNULL(p.MeterScanner, 0.0)),
       DeltaCatMeterOther   = (ISNULL(c.MeterOther, 0.0)   - ISNULL(p.MeterOther, 0.0))
FROM   scdServiceCallMetrics c
JOIN   scdServiceCallMetrics p ON c.InitialCatCallID=p.InitialCatCallID
                              AND c.PrevCatCallID=p.CallID", _ConnectionDA);
            // Same subtraction along category links; after the PrevCatCallID rewrite, the previous
            // row is a reschedule chain head rather than its last member.
            ExecuteNonQuery(cmd, 300);        // 5 min

        }

        /// <summary>
        /// Skips all drops when a SQL exception was thrown and intermediate tables are to be kept.
        /// Each drop is guarded by an existence check, so the method also works on a partly built
        /// database or one where the objects are already gone.
        /// </summary>
        private void ServiceCallMetricsTeardown(bool recordStep)
        {
            if (_sqlExceptionThrown && _keepIntermediateTablesIfExceptionThrown)
            {
                RecordInformationalText("Teardown Service Call Metrics skipped because an exception was thrown");
                return;
            }
            SqlCommand cmd = null;

            // With recordStep false the drops still run, but no start or end step is logged.
            if (recordStep)
                RecordProcessStep("**** Teardown Service Call Metrics ****");

            cmd = new SqlCommand(
@"IF EXISTS ( SELECT 1
            FROM INFORMATION_SCHEMA.ROUTINES
            WHERE  ROUTINE_NAME = 'fn_AI_GetMeterActualtotal'
            AND    ROUTINE_SCHEMA = 'dbo'
            AND    ROUTINE_TYPE = 'FUNCTION')
    DROP FUNCTION dbo.fn_AI_GetMeterActualtotal", _Connection);

            ExecuteNonQuery(cmd, 30);

            cmd = new SqlCommand(
@"IF EXISTS( SELECT * from dbo.sysobjects where id=OBJECT_ID(N'[dbo].[AI_MeterReadingGroups_GetExInfo_Detail]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1 )
    DROP PROCEDURE dbo.AI_MeterReadingGroups_GetExInfo_Detail", _Connection);
            ExecuteNonQuery(cmd, 30);

            cmd = new SqlCommand(
@"IF EXISTS( SELECT * from dbo.sysobjects where id = object_id(N'[dbo].[AI_MeterReadingGroups_GetExInfo]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1 )
    DROP PROCEDURE dbo.AI_MeterReadingGroups_GetExInfo", _Connection);
            ExecuteNonQuery(cmd, 30);

            cmd = new SqlCommand(
@"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_MissingMeters')
    DROP TABLE dbo.AI_MissingMeters", _Connection);
            ExecuteNonQuery(cmd, 30);

            cmd = new SqlCommand(
@"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_MeterReadings')
    DROP TABLE dbo.AI_MeterReadings", _Connection);
            ExecuteNonQuery(cmd, 30);

            cmd = new SqlCommand(
@"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_MeterReadingGroupExDetail')
    DROP TABLE dbo.AI_MeterReadingGroupExDetail", _Connection);
            ExecuteNonQuery(cmd, 30);


            cmd = new SqlCommand(
@"IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='AI_SCMTemp')
    DROP TABLE dbo.AI_SCMTemp", _Connection);
            ExecuteNonQuery(cmd, 30);


            if (recordStep)
                RecordProcessStep("**** End Teardown Service Call Metrics ****");
        }

        /// <summary>
        /// Does nothing but log a line unless the license enables meter collection metrics;
        /// progress may be null and is then skipped.
        /// </summary>
        private void ProcessMeterCollectionMetrics(DG.Utils.IProgressIndicator progress, System.DateTime currentTimestamp)
        {
            if (DigitalAnalyticsLicense.MeterCollectionMetricsEnabled)
            {
                if (progress != null)
                    progress.InitStage(0, "Module: MeterCollection Metrics");
                RecordProcessStep("Module: Meter Collection Metrics");

                // The finally block runs the logged teardown whether setup or processing throws,
                // and any exception still propagates afterwards.
                try
                {
                    MeterCollectionMetricsSetup();
                    MeterCollectionMetricsProcess(currentTimestamp);
                }
                finally
                {
                    MeterCollectionMetricsTeardown(true);
                }
            }
            else
                RecordProcessStep("Meter Collection Metrics not enabled.");
        }

        private void MeterCollectionMetricsSetup()
        {
            SqlCommand cmd = null;

            RecordProcessStep("**** Setup Meter Collection Metrics ****");

            // Called first, without logging, before any table is created; CREATE TABLE fails when
            // a table of the same name already exists.
            MeterCollectionMetricsTeardown(false);

            // Each reading table is keyed by an identity RowID and carries flag columns defaulting
            // to 0, so inserts may omit the flags.
            cmd = new SqlCommand(
@"CREATE TABLE dbo.AI_MeterReadings(
	RowID                         INTEGER IDENTITY(1,1) NOT NULL,
	MeterID                       INTEGER               NOT NULL,
	IsPastDue                     INTEGER               NOT NULL DEFAULT 0,
	IsOutstanding                 INTEGER               NOT NULL DEFAULT 0,
	IsCollected                   INTEGER               NOT NULL DEFAULT 0,
	IsBilled                      INTEGER               NOT NULL DEFAULT 0,
	CONSTRAINT PK_MeterReadings PRIMARY KEY(RowID)
)", _Connection);

            ExecuteNonQuery(cmd, 300);        // 5 min

            cmd = new SqlCommand(
@"CREATE TABLE dbo.AI_EquipmentReadings (
	RowID                         INTEGER IDENTITY(1,1) NOT NULL,
	EquipmentID                   INTEGER               NOT NULL,
	IsPastDue                     INTEGER               NOT NULL DEFAULT 0,
	IsOutstanding                 INTEGER               NOT NULL DEFAULT 0,
	IsCollected                   INTEGER               NOT NULL DEFAULT 0,
	IsBilled                      INTEGER               NOT NULL DEFAULT 0,
	CONSTRAINT PK_EquipmentReadings PRIMARY KEY(RowID)
)", _Connection);

            ExecuteNonQuery(cmd, 300);        // 5 min


            // DivisionID and MeterSourceID default to 1 when an insert omits them; every other NOT
            // NULL column without a default must be supplied.
            cmd = new SqlCommand(
@"CREATE TABLE dbo.AI_Readings(
	RowID                         INTEGER IDENTITY(1,1) NOT NULL,
	ContractID                    INTEGER       NOT NULL,
	MeterID                       INTEGER       NOT NULL,
	BranchID                      INTEGER       NOT NULL,
	DivisionID                    INTEGER       NOT NULL DEFAULT 1,
	MeterSourceID                 INTEGER       NOT NULL DEFAULT 1,
	CustomerID                    INTEGER       NOT NULL,
	LocationID                    INTEGER       NOT NULL,
	ContractCodeID                INTEGER       NOT NULL, --> this is ""Contract Type ID""
	MeterTypeID                   INTEGER       NOT NULL,
	IsOutstanding                 INTEGER       NOT NULL DEFAULT 0,
	IsPastDue                     INTEGER       NOT NULL DEFAULT 0,
	IsCollected                   INTEGER       NOT NULL DEFAULT 0,
	IsBilled                      INTEGER       NOT NULL DEFAULT 0,
	CONSTRAINT PK_Readings PRIMARY KEY(RowID)
)", _Connection);

            ExecuteNonQuery(cmd, 300);        // 5 min
        }
    }
}
