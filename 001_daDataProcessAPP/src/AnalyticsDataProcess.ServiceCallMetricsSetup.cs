/*
 * Creates the SQL Server work tables, function and procedures that derive meter totals for each
 * service call, sending each CREATE as its own command on _Connection. The four tables come first.
 * Next comes a scalar function that formats one call's meter sum and type list, then a
 * per-category procedure that calls that function. Last is a main procedure that fills the tables,
 * estimates missing readings and runs the per-category procedure for categories 1 to 4. The
 * creation order follows that chain of use, both procedures have the AnalyticsReference value
 * written into their text at creation, and nothing created here is executed by this code.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Takes no input and returns nothing, and runs the calls below strictly in order. Nothing
        /// here catches an exception, so if an ExecuteNonQuery call throws, the objects after the
        /// failing one are not created and the exception leaves this method. AnalyticsReference is
        /// read when each procedure string is built, so the stored procedures keep the database
        /// name current at setup time. Pointing them at another database means running this setup
        /// again.
        /// </summary>
        private void ServiceCallMetricsSetup()
        {
            // One variable is reused for all seven commands, and each block assigns a new
            // SqlCommand bound to _Connection, so every CREATE reaches the server as a separate
            // batch. That split is required, because SQL Server accepts CREATE FUNCTION and CREATE
            // PROCEDURE only as the first statement of a batch. The Environment.NewLine pieces
            // matter inside the procedure texts: a T-SQL "--" comment runs to the end of its line,
            // so the line break after each such comment is what keeps the next statement from
            // being commented out.
            SqlCommand SQL = null;

            // Called first, ahead of the teardown and every CREATE, so whatever it records comes
            // before anything produced by the calls below.
            RecordProcessStep("**** Setup Service Call Metrics ****");

            // Must run before the creates. SQL Server rejects CREATE TABLE, CREATE FUNCTION and
            // CREATE PROCEDURE for a name that already exists, so the commands below succeed only
            // when none of the seven objects is present at this point. A second run of this setup
            // therefore depends on what this call leaves behind.
            ServiceCallMetricsTeardown(false);

            //-----------------------
            // CREATE AI_MissingMeters
            //-----------------------
            SQL = new SqlCommand("CREATE TABLE dbo.AI_MissingMeters (" + Environment.NewLine +
                                 "    CallID      INT             NOT NULL," + Environment.NewLine +
                                 "    Date        DATETIME        NOT NULL," + Environment.NewLine +
                                 "    MeterID     INT             NOT NULL," + Environment.NewLine +
                                 "    PrevID      INT                 NULL," + Environment.NewLine +
                                 "    PrevDisplay DECIMAL(14,4)       NULL," + Environment.NewLine +
                                 "    PrevActual  DECIMAL(14,4)       NULL," + Environment.NewLine +
                                 "    PrevDate    DATETIME            NULL," + Environment.NewLine +
                                 "    NextID      INT                 NULL," + Environment.NewLine +
                                 "    NextDisplay DECIMAL(14,4)       NULL," + Environment.NewLine +
                                 "    NextActual  DECIMAL(14,4)       NULL," + Environment.NewLine +
                                 "    NextDate    DATETIME            NULL," + Environment.NewLine +
                                 "    EstDisplay  DECIMAL(14,4)       NULL," + Environment.NewLine +
                                 "    EstActual   DECIMAL(14,4)       NULL" + Environment.NewLine +
                                 ")", _Connection);
            // Holds one row for each closed call and equipment meter that has no reading for that
            // call. Date gets the close date as a style 101 string, which is converted back to
            // DATETIME on insert and so carries no time of day. Prev and Next columns hold the
            // nearest reading at or before and at or after that date, and Est columns hold the
            // interpolated values. Only CallID, Date and MeterID are filled by the insert, so the
            // rest is nullable. Rows that end without both neighbours keep NULL estimates and are
            // never copied into AI_MeterReadings.
            ExecuteNonQuery(SQL, 30);

            //-------------------------
            // CREATE AI_MeterReadings
            //-------------------------
            SQL = new SqlCommand("CREATE TABLE dbo.AI_MeterReadings (" + Environment.NewLine +
                                 "    CallID       INT            NOT NULL," + Environment.NewLine +
                                 "    MeterID      INT            NOT NULL," + Environment.NewLine +
                                 "    Display      DECIMAL(14, 4) NOT NULL," + Environment.NewLine +
                                 "    Actual       DECIMAL(14, 4)     NULL," + Environment.NewLine +
                                 "    Credits      DECIMAL(14, 4)     NULL," + Environment.NewLine +
                                 "    IsEstimate   BIT            NOT NULL" + Environment.NewLine +
                                 ")", _Connection);
            // Holds readings for each call and meter. Real readings are copied from
            // MTMeterReadings with their own IsEstimate flag, and estimated rows follow with
            // IsEstimate = 1 and Credits 0. Display is NOT NULL, so an estimate row can only be
            // inserted once EstDisplay is set, which the main procedure checks. The function and
            // the per-category procedure read only this table, joining MTMeters and MTMeterTypes
            // to find a reading's category, so real and estimated readings count alike. A reading
            // whose meter or meter type has no match in those tables falls out of every category.
            ExecuteNonQuery(SQL, 30);

            //--------------------------------
            // CREATE
            // AI_MeterReadingGroupExDetail
            //--------------------------------
            SQL = new SqlCommand("CREATE TABLE dbo.AI_MeterReadingGroupExDetail (" + Environment.NewLine +
                                 "    CallID            INT            NOT NULL," + Environment.NewLine +
                                 "    MeterActual       DECIMAL(18,4)      NULL," + Environment.NewLine +
                                 "    MeterActualMeters VARCHAR(255)       NULL" + Environment.NewLine +
                                 ")", _Connection);
            // Scratch result for one meter category at a time, with one row for each distinct
            // CallID from scdServiceCallMetrics. The per-category procedure clears and refills
            // both value columns on every run, so the main procedure must copy them out before the
            // next run. MeterActual is DECIMAL(18,4), wider than the DECIMAL(14,4) readings it
            // sums, which leaves headroom when several readings are added together.
            ExecuteNonQuery(SQL, 30);

            //------------------
            // CREATE AI_SCMTemp
            //------------------
            SQL = new SqlCommand("CREATE TABLE dbo.AI_SCMTemp (" + Environment.NewLine +
                                 "    CallID            INT            NOT NULL," + Environment.NewLine +
                                 "    MeterActualString VARCHAR(255)       NULL" + Environment.NewLine +
                                 ")", _Connection);
            // Holds the raw "total:types" string from fn_AI_GetMeterActualtotal for calls with
            // more than one reading in the current category. The per-category procedure empties
            // it, fills it and then splits each string at the colon into
            // AI_MeterReadingGroupExDetail. The column is VARCHAR(255), the same width as the
            // function's return type.
            ExecuteNonQuery(SQL, 30);

            // Called after the four table creates and again after each later CREATE. By this point
            // the tables exist, including AI_MeterReadings, which the function created next reads
            // from.
            InsertGoInTrace();

            //--------------------------
            // CREATE FUNCTION
            // fn_AI_GetMeterActualtotal
            //--------------------------
            SQL = new SqlCommand("CREATE FUNCTION dbo.fn_AI_GetMeterActualtotal(@CallID INT, @MeterTypeCategoryID INT)" + Environment.NewLine +
                                 "RETURNS VARCHAR(255)" + Environment.NewLine +
                                 "AS " + Environment.NewLine +
                                 "BEGIN" + Environment.NewLine +
                                 "    DECLARE @MeterActualMeters VARCHAR(255);" + Environment.NewLine +
                                 "    DECLARE @MeterActual DECIMAL(18,4);" + Environment.NewLine + Environment.NewLine +
                                 "    SELECT @MeterActualMeters = COALESCE(@MeterActualMeters + ', ', '') + mt.MeterType," + Environment.NewLine +
                                 "           @MeterActual = ISNULL(@MeterActual,0) + mr.Actual" + Environment.NewLine +
                                 "    FROM   AI_MeterReadings                                 mr" + Environment.NewLine +
                                 "    JOIN   MTMeters                                         m   ON m.MeterID = mr.MeterID" + Environment.NewLine +
                                 "    JOIN   MTMeterTypes                                     mt ON mt.MeterTypeID = m.MeterTypeID" + Environment.NewLine +
                                 "    WHERE  mr.CallID = @CallID" + Environment.NewLine +
                                 "    AND    mt.MeterTypeCategoryID = @MeterTypeCategoryID" + Environment.NewLine +
                                 "    AND    mr.Actual IS NOT NULL;" + Environment.NewLine + Environment.NewLine +
                                 "    RETURN CONVERT(VARCHAR(20), @MeterActual) + ':'+@MeterActualMeters;" + Environment.NewLine +
                                 "END", _Connection);
            // Returns "total:types" for one call and one meter category. It sums Actual over
            // the call's non-null real and estimated readings in AI_MeterReadings and lists their
            // meter types with ", ". For example, readings 120 and 30 on types A and B give
            // "150.0000:A, B". With no matching
            // rows, @MeterActual stays NULL and the concatenated result is NULL.
            ExecuteNonQuery(SQL, 30);

            // The per-category procedure created next calls the function as
            // dbo.fn_AI_GetMeterActualtotal. SQL Server requires a scalar user function to be
            // called with at least its schema-qualified name, and here the function must already
            // exist when the procedure uses it.
            InsertGoInTrace();

            //---------------
            // CREATE PROCEDURE
            // AI_MeterReadingGroups_GetExInfo_Detail
            //---------------
            SQL = new SqlCommand("CREATE PROCEDURE dbo.AI_MeterReadingGroups_GetExInfo_Detail" + Environment.NewLine +
                                 "	@vi_MeterTypeCategoryID INT" + Environment.NewLine +
                                 "AS" + Environment.NewLine +
                                 "BEGIN" + Environment.NewLine +
                                 "	UPDATE AI_MeterReadingGroupExDetail" + Environment.NewLine +
                                 "	SET    MeterActual = NULL," + Environment.NewLine +
                                 "	       MeterActualMeters = NULL;" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE ex" + Environment.NewLine +
                                 "	SET    MeterActual = mr.Actual," + Environment.NewLine +
                                 "	       MeterActualMeters = mt.MeterType" + Environment.NewLine +
                                 "	FROM   AI_MeterReadingGroupExDetail                       ex" + Environment.NewLine +
                                 "	JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u  ON u.CallID = ex.CallID" + Environment.NewLine +
                                 "	JOIN   AI_MeterReadings                                 mr ON mr.CallID = ex.CallID" + Environment.NewLine +
                                 "	JOIN   MTMeters                                         m  ON m.MeterID = mr.MeterID" + Environment.NewLine +
                                 "	JOIN   MTMeterTypes                                     mt ON mt.MeterTypeID = m.MeterTypeID" + Environment.NewLine +
                                 "	                                                          AND mt.MeterTypeCategoryID = @vi_MeterTypeCategoryID" + Environment.NewLine +
                                 "    JOIN   ( SELECT mr.CallID" + Environment.NewLine +
                                 "             FROM   AI_MeterReadings mr" + Environment.NewLine +
                                 "             JOIN   MTMeters       m  ON m.MeterID = mr.MeterID" + Environment.NewLine +
                                 "             JOIN   MTMeterTypes   mt ON mt.MeterTypeID = m.MeterTypeID" + Environment.NewLine +
                                 "                                     AND mt.MeterTypeCategoryID = @vi_MeterTypeCategoryID" + Environment.NewLine +
                                 "             GROUP By mr.CallID" + Environment.NewLine +
                                 "             HAVING COUNT(mr.CallID) = 1" + Environment.NewLine +
                                 "           )                                                 der ON der.CallID = mr.CallID;" + Environment.NewLine + Environment.NewLine +
                                 "	DELETE FROM AI_SCMTemp;" + Environment.NewLine + Environment.NewLine +
                                 "	INSERT INTO AI_SCMTemp" + Environment.NewLine +
                                 "	SELECT mr.CallID," + Environment.NewLine +
                                 "	       MeterActualString = dbo.fn_AI_GetMeterActualtotal(mr.CallID,mt.MeterTypeCategoryID)" + Environment.NewLine +
                                 "	FROM   AI_MeterReadingGroupExDetail                       ex" + Environment.NewLine +
                                 "	JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u  ON u.CallID = ex.CallID" + Environment.NewLine +
                                 "	JOIN   AI_MeterReadings                                   mr ON mr.CallID = ex.CallID" + Environment.NewLine +
                                 "	JOIN   MTMeters                                         m  ON m.MeterID = mr.MeterID" + Environment.NewLine +
                                 "	JOIN   MTMeterTypes                                     mt ON mt.MeterTypeID = m.MeterTypeID" + Environment.NewLine +
                                 "	                                                          AND mt.MeterTypeCategoryID = @vi_MeterTypeCategoryID" + Environment.NewLine +
                                 "	GROUP BY mr.CallID, mt.MeterTypeCategoryID" + Environment.NewLine +
                                 "	HAVING COUNT(mr.MeterID) > 1;" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE ex" + Environment.NewLine +
                                 "	SET    MeterActual = CAST(SUBSTRING(t.MeterActualString, 1, PATINDEX('%:%',t.MeterActualString)-1) AS DECIMAL(18,4))," + Environment.NewLine +
                                 "	       MeterActualMeters = LEFT(SUBSTRING(t.MeterActualString, PATINDEX('%:%',t.MeterActualString)+1, LEN(t.MeterActualString)), 255)" + Environment.NewLine +
                                 "	FROM   AI_MeterReadingGroupExDetail                       ex" + Environment.NewLine +
                                 "	JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID" + Environment.NewLine +
                                 "	JOIN   AI_SCMTemp                                            t ON t.CallID = ex.CallID;" + Environment.NewLine +
                                 "END", _Connection);
            // Fills AI_MeterReadingGroupExDetail for one category. First it nulls both value
            // columns for every row, so a call with no reading in this category does not keep the
            // last category's values. Calls with exactly one reading of the category take that
            // reading's Actual and type directly. Calls with more than one go through the function
            // into AI_SCMTemp and are split at the first colon. For "150.0000:A, B", PATINDEX
            // gives 9, the first 8 characters cast to 150.0000, and the text after the colon, "A,
            // B", is cut to 255 characters.
            ExecuteNonQuery(SQL, 30);

            // The main procedure created next runs the per-category procedure by name four times,
            // for categories 1 to 4, after it has filled AI_MeterReadings and
            // AI_MeterReadingGroupExDetail. Each run empties AI_SCMTemp before its multi-reading
            // step, so strings from one category never reach the next.
            InsertGoInTrace();

            //---------------
            // CREATE PROCEDURE
            // AI_MeterReadingGroups_GetExInfo
            //---------------
            SQL = new SqlCommand("CREATE PROCEDURE dbo.AI_MeterReadingGroups_GetExInfo" + Environment.NewLine +
                                 "AS" + Environment.NewLine +
                                 "BEGIN" + Environment.NewLine +
                                 "	DECLARE @SQL VARCHAR(8000);" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL = 'INSERT INTO AI_MeterReadings(CallID,MeterID,Display,Actual,Credits,IsEstimate)' + CHAR(10) +" + Environment.NewLine +
                                 "	              'SELECT cex.CallID,' + CHAR(10) +" + Environment.NewLine +
                                 "	              '       MeterID,Display,' + CHAR(10) +" + Environment.NewLine +
                                 "	              '       Actual,' + CHAR(10) +" + Environment.NewLine +
                                 "	              '       Credits,' + CHAR(10) +" + Environment.NewLine +
                                 "	              '       IsEstimate' + CHAR(10) +" + Environment.NewLine +
                                 "	              'FROM   MTMeterReadings mr' + CHAR(10) +" + Environment.NewLine +
                                 "	              'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics cex ON cex.MeterReadingGroupID = mr.MeterReadingGroupID' + CHAR(10) +" + Environment.NewLine +
                                 "	              'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u   ON u.CallID = cex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "	              'WHERE  mr.IsValid = 1' + CHAR(10) +" + Environment.NewLine +
                                 "	              'AND    mr.Actual IS NOT NULL' + CHAR(10) +" + Environment.NewLine +
                                 "	              'AND    mr.WasRequired = 1';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Estimate meter readings for calls that don't have them" + Environment.NewLine +
                                 "	SELECT @SQL =	'INSERT INTO AI_MissingMeters(CallID,Date,MeterID)' + CHAR(10) +" + Environment.NewLine +
                                 "					'SELECT c.CallID,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       CONVERT(VARCHAR,c.CloseDate,101),' + CHAR(10) +" + Environment.NewLine +
                                 "					'       m.MeterID' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM            " + AnalyticsReference + ".dbo.scdServiceCallMetrics c' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN            " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = c.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN            SCEquipments e ON e.EquipmentID = c.EquipmentID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN            MTMeters m ON m.EquipmentID = c.EquipmentID' + CHAR(10) +" + Environment.NewLine +
                                 "					'LEFT OUTER JOIN AI_MeterReadings mr ON mr.CallID = c.CallID AND mr.MeterID = m.MeterID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  mr.CallID IS NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    c.CloseDate IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE m" + Environment.NewLine +
                                 "	SET    PrevID = ( SELECT TOP 1 MeterReadingID" + Environment.NewLine +
                                 "	                  FROM   MTMeterReadings      mr" + Environment.NewLine +
                                 "	                  JOIN   MTMeterReadingGroups mrg ON mr.MeterReadingGroupID = mrg.MEterReadingGroupID" + Environment.NewLine +
                                 "	                  WHERE  mrg.ReadingDate <= m.Date" + Environment.NewLine +
                                 "	                  AND    mr.MeterID = m.MeterID" + Environment.NewLine +
                                 "	                  AND    mr.Actual IS NOT NULL" + Environment.NewLine +
                                 "	                  AND    mr.WasRequired = 1" + Environment.NewLine +
                                 "	                  ORDER BY mrg.ReadingDate DESC, mr.MeterReadingID DESC" + Environment.NewLine +
                                 "	                )" + Environment.NewLine +
                                 "	FROM  AI_MissingMeters m;" + Environment.NewLine +
                                 "	" + Environment.NewLine +
                                 "	UPDATE m" + Environment.NewLine +
                                 "	SET    NextID = ( SELECT TOP 1 MeterReadingID" + Environment.NewLine +
                                 "	                  FROM   MTMeterReadings      mr" + Environment.NewLine +
                                 "	                  JOIN   MTMeterReadingGroups mrg ON mr.MeterReadingGroupID = mrg.MeterReadingGroupID" + Environment.NewLine +
                                 "	                  WHERE  mrg.ReadingDate >= m.Date" + Environment.NewLine +
                                 "	                  AND    mr.MeterID = m.MeterID" + Environment.NewLine +
                                 "	                  AND    mr.Actual IS NOT NULL" + Environment.NewLine +
                                 "	                  AND    mr.WasRequired = 1" + Environment.NewLine +
                                 "	                  ORDER BY mrg.ReadingDate ASC, mr.MeterReadingID ASC" + Environment.NewLine +
                                 "	                )" + Environment.NewLine +
                                 "	FROM   AI_MissingMeters m;" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE m" + Environment.NewLine +
                                 "	SET    PrevDate = mrg.ReadingDate," + Environment.NewLine +
                                 "	       PrevDisplay = mr.Display," + Environment.NewLine +
                                 "	       PrevActual = mr.Actual" + Environment.NewLine +
                                 "	FROM   AI_MissingMeters       m" + Environment.NewLine +
                                 "	JOIN   MTMeterReadings      mr  ON mr.MeterReadingID = m.PrevID" + Environment.NewLine +
                                 "	JOIN   MTMeterReadingGroups mrg ON mr.MeterReadingGroupID = mrg.MeterReadingGroupID;" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE m" + Environment.NewLine +
                                 "	SET    NextDate = mrg.ReadingDate," + Environment.NewLine +
                                 "	       NextDisplay = mr.Display," + Environment.NewLine +
                                 "	       NextActual = mr.Actual" + Environment.NewLine +
                                 "	FROM   AI_MissingMeters       m" + Environment.NewLine +
                                 "	JOIN   MTMeterReadings      mr  ON mr.MeterReadingID = m.NextID" + Environment.NewLine +
                                 "	JOIN   MTMeterReadingGroups mrg ON mr.MeterReadingGroupID = mrg.MeterReadingGroupID;" + Environment.NewLine + Environment.NewLine +
                                 "	-- If there is not a prev meter but the next meter is within five days use it" + Environment.NewLine +
                                 "	UPDATE m" + Environment.NewLine +
                                 "	SET    PrevID = NextID,"+ Environment.NewLine +
                                 "	       PrevDate = NextDate,"+ Environment.NewLine +
                                 "	       PrevDisplay = NextDisplay,"+ Environment.NewLine +
                                 "	       PrevActual = NextActual"+ Environment.NewLine +
                                 "	FROM   AI_MissingMeters m"+ Environment.NewLine +
                                 "	WHERE  PrevID IS NULL"+ Environment.NewLine +
                                 "	AND    DATEDIFF(d,Date,NextDate) < 5;" +Environment.NewLine+
                                 " \t"+ Environment.NewLine +
                                 "	-- If there is not a next meter but the prev meter is within five days use it"+ Environment.NewLine +
                                 "	UPDATE m"+ Environment.NewLine +
                                 "	SET    NextID = PrevID,"+ Environment.NewLine +
                                 "	       NextDate = PrevDate,"+ Environment.NewLine +
                                 "	       NextDisplay = PrevDisplay,"+ Environment.NewLine +
                                 "	       NextActual = PrevActual"+ Environment.NewLine +
                                 "	FROM   AI_MissingMeters m"+ Environment.NewLine +
                                 "	WHERE  NextID IS NULL"+ Environment.NewLine +
                                 "	AND    ABS(DATEDIFF(d,Date,PrevDate)) < 5;" + Environment.NewLine + Environment.NewLine +
                                 "	UPDATE m"+ Environment.NewLine +
                                 "	SET    EstDisplay = PrevDisplay + CASE WHEN DATEDIFF(d,PrevDate,NextDate) <> 0 THEN ROUND((NextDisplay - PrevDisplay) * (DATEDIFF(d,PrevDate,Date)/CONVERT(DECIMAL(14,4),DATEDIFF(d,PrevDate,NextDate))),0) ELSE 0 END,"+ Environment.NewLine +
                                 "	       EstActual = PrevActual + CASE WHEN DATEDIFF(d,PrevDate,NextDate) <> 0 THEN ROUND((NextActual - PrevActual) * (DATEDIFF(d,PrevDate,Date)/CONVERT(DECIMAL(14,4),DATEDIFF(d,PrevDate,NextDate))),0) ELSE 0 END"+ Environment.NewLine +
                                 "	FROM   AI_MissingMeters m"+ Environment.NewLine +
                                 "	WHERE  PrevID IS NOT NULL"+ Environment.NewLine +
                                 "	AND    NextID IS NOT NULL;" + Environment.NewLine + Environment.NewLine +
                                 "	INSERT INTO AI_MeterReadings(CallID,MeterID,Display,Actual,Credits,IsEstimate)"+ Environment.NewLine +
                                 "	SELECT mm.CallID,"+ Environment.NewLine +
                                 "	       mm.MeterID,"+ Environment.NewLine +
                                 "	       mm.EstDisplay,"+ Environment.NewLine +
                                 "	       mm.EstActual,"+ Environment.NewLine +
                                 "	       0 AS Credits,"+ Environment.NewLine +
                                 "	       1 AS IsEstimate"+ Environment.NewLine +
                                 "	FROM            AI_MissingMeters                                       mm"+ Environment.NewLine +
                                 "	JOIN            " + AnalyticsReference + ".dbo.scdServiceCallMetrics u  ON u.CallID = mm.CallID" + Environment.NewLine +
                                 "	LEFT OUTER JOIN AI_MeterReadings                                       mr ON mr.CallID = mm.CallID AND mr.MeterID = mm.MeterID" + Environment.NewLine +
                                 "	WHERE  mr.MeterID IS NULL" + Environment.NewLine +
                                 "	AND    EstDisplay IS NOT NULL"+ Environment.NewLine +
                                 "	AND    EstActual IS NOT NULL;" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'INSERT INTO AI_MeterReadingGroupExDetail(CallID)' + CHAR(10) +" + Environment.NewLine +
                                 "					'SELECT DISTINCT c.CallID' + CHAR(10) +"+ Environment.NewLine +
                                 "					'FROM   "+AnalyticsReference+".dbo.scdServiceCallMetrics c' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   "+AnalyticsReference+".dbo.scdServiceCallMetrics u ON u.CallID = c.CallID';" + Environment.NewLine +
                                 "	EXEC(@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Color)"+ Environment.NewLine +
                                 "	EXEC AI_MeterReadingGroups_GetExInfo_Detail 1;" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterColor = exd.MeterActual,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesColor = exd.MeterActualMeters' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   "+AnalyticsReference+".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   "+AnalyticsReference+".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN AI_MeterReadingGroupExDetail exd ON ex.CallID = exd.CallID';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (BW)" + Environment.NewLine +
                                 "	EXEC AI_MeterReadingGroups_GetExInfo_Detail 2" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterBW = exd.MeterActual,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesBW = exd.MeterActualMeters' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   AI_MeterReadingGroupExDetail exd ON ex.CallID = exd.CallID';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Scanner)" + Environment.NewLine +
                                 "	EXEC AI_MeterReadingGroups_GetExInfo_Detail 3" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterScanner = exd.MeterActual,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesScanner = exd.MeterActualMeters' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   AI_MeterReadingGroupExDetail exd ON ex.CallID = exd.CallID';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Other)" + Environment.NewLine +
                                 "	EXEC AI_MeterReadingGroups_GetExInfo_Detail 4" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterOther = exd.MeterActual,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesOther = exd.MeterActualMeters' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   AI_MeterReadingGroupExDetail exd ON ex.CallID = exd.CallID';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Aggregate BW)" + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterTotal = ex.MeterBW,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesTotal = ex.MeterTypesBW ' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  ex.MeterBW IS NOT NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    ex.MeterTypesBW IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Aggregate Color)" + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterTotal = ISNULL(ex.MeterTotal,0) +  ex.MeterColor,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesTotal = LEFT(CASE WHEN ex.MeterTotal IS NOT NULL THEN ex.MeterTypesTotal + '','' ELSE '''' END + ex.MeterTypesColor, 255)' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  ex.MeterColor IS NOT NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    ex.MeterTypesColor IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Aggregate Scanner)" + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterTotal = ISNULL(ex.MeterTotal,0) +  ex.MeterScanner,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesTotal = LEFT(CASE WHEN ex.MeterTotal IS NOT NULL THEN ex.MeterTypesTotal + '','' ELSE '''' END + ex.MeterTypesScanner, 255)' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  ex.MeterScanner IS NOT NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    ex.MeterTypesScanner IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	-- Get meter information (Aggregate Other)" + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterTotal = ISNULL(ex.MeterTotal,0) +  ex.MeterOther,' + CHAR(10) +" + Environment.NewLine +
                                 "					'       MeterTypesTotal = LEFT(CASE WHEN ex.MeterTotal IS NOT NULL THEN ex.MeterTypesTotal + '','' ELSE '''' END + ex.MeterTypesOther, 255)' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics ex' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = ex.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  ex.MeterOther IS NOT NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    ex.MeterTypesOther IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine + Environment.NewLine +
                                 "	SELECT @SQL =	'UPDATE c' + CHAR(10) +" + Environment.NewLine +
                                 "					'SET    MeterReadingDate = CONVERT(VARCHAR,c.CloseDate,101)' + CHAR(10) +" + Environment.NewLine +
                                 "					'FROM   " + AnalyticsReference + ".dbo.scdServiceCallMetrics c' + CHAR(10) +" + Environment.NewLine +
                                 "					'JOIN   " + AnalyticsReference + ".dbo.scdServiceCallMetrics u ON u.CallID = c.CallID' + CHAR(10) +" + Environment.NewLine +
                                 "					'WHERE  c.MeterReadingDate IS NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    c.MeterReadingGroupID IS NULL' + CHAR(10) +" + Environment.NewLine +
                                 "					'AND    c.MeterTotal IS NOT NULL';" + Environment.NewLine +
                                 "	EXEC (@SQL)" + Environment.NewLine +
                                 "END", _Connection);
            // Creating the procedure runs none of it. When run, it copies valid, required,
            // non-null readings of each call's reading group into AI_MeterReadings. It then lists
            // each closed call's equipment meters still without a reading and finds each one's
            // nearest required reading at or before and at or after the close date. A missing side
            // is taken from the other when that reading is under five days away. With both sides
            // present it estimates linearly: display 1000 on day 0, 1500 on day 10 and a close on
            // day 4 give 1000 + ROUND(500 × 4/10) = 1200, and equal dates add 0.
            ExecuteNonQuery(SQL, 30);

            // After inserting estimates, the procedure created above seeds
            // AI_MeterReadingGroupExDetail with the distinct calls. For categories 1 to 4 it runs
            // the detail procedure and at once copies the result into the Color, BW, Scanner or
            // Other columns before the next run clears it. Totals start from BW and add Color,
            // Scanner and Other, joining type lists with ','. Because UPDATE reads pre-update
            // values, BW 100 "A" plus Color 50 "C, D" gives 150 and "A,C, D". Calls without a
            // reading group get their close date as MeterReadingDate when a total exists.
            InsertGoInTrace();
        }
    }
}
