/*
 * Posts ledger sub-detail lines for contract base accruals whose CreateDate is after the
 * from-value and no later than the to-value. It first spreads each accrual's base and discount
 * over meters, equipment or the contract itself, and then over the accrual's base lines. A fixed
 * chain of SQL statements runs on this._Connection, and most of them read AI_ work tables that
 * earlier statements built, so their order matters. Contract-level and equipment-level amounts
 * each get a weighting pass and then a rounding pass, which moves any remainder onto the first row
 * of its group. Work tables are cleared in finally, after the lease accrual step.
 */
using System.Data.SqlClient;
using DG.Utils;

namespace da_DataProcessAPP
{
  public partial class AnalyticsDataProcess
  {
    /// <summary>
    /// Takes the accrual window as two strings that are spliced into the SQL text with no quoting
    /// added, so each must already be a valid SQL expression, such as a quoted date literal. A row
    /// qualifies when CreateDate is greater than the first value and no greater than the second. A
    /// row created exactly at the from-value is therefore excluded, and one created at the to-value
    /// is included. progress may be null. Nothing is returned: the effects are the rows written to
    /// gldSubDetails, plus whatever GetContractLeaseAccrualDetails adds. Any SQL failure reaches
    /// the caller after the cleanup in finally has run.
    /// </summary>
    private void GetContractAccrualDetails(IProgressIndicator progress, string fromDateFormatted, string toDateFormatted)
    {
      // A null progress just skips stage reporting. No other statement in the method touches
      // progress, so passing null runs the whole chain without a progress display.
      if (progress != null)
      {
        // The stage caption repeats both window strings exactly as the caller formatted them, so
        // the text shown matches what the SQL below filters on.
        progress.InitStage(0, "Collect contract accrual details [" + fromDateFormatted + " to " + toDateFormatted + "]");
      }

      // Called before table setup and before any SQL statement, so this call has already happened
      // even when a later statement fails.
      this.RecordProcessStep("Collect contract accrual details (SC_PostAccruals) [" + fromDateFormatted + " to " + toDateFormatted + "]");
      // Runs outside the try block, so if it throws, the finally cleanup below does not run.
      // Nothing inside the try creates AI_ContBaseAccrualToDistribute or AI_AccrualIDs, yet
      // statements below INSERT into the first and join the second. Both tables must therefore
      // exist by the time those statements run. AI_ContBaseAccrualToDistribute must also have its
      // columns in the order of the SELECT list that fills it, because that INSERT names no
      // columns.
      this.SetupContractAccrualDetailTempTables();

      // This is try/finally with no catch. An exception from any statement stops the chain at that
      // point, the work tables are still cleared, and the exception then reaches the caller.
      try
      {
        // One variable holds each statement in turn, and every command is built on
        // this._Connection. This matters for the #TempAI_MeterBase2MinDetailID batch further down,
        // because a # table lives only in the session that created it, and that batch creates,
        // uses and drops it within one command.
        SqlCommand sqlCmd;

        // Creates AI_BasesOverageInvoice with SELECT INTO, so the statement fails if a table of
        // that name already exists. For each accrual detail in the window, it picks the lowest
        // InvoiceID among non-void billing contracts of the same contract whose overage period
        // overlaps the base period. Overlap holds when BaseFromDate < OverageToDate and BaseToDate
        // >= OverageFromDate. Example: base days 1–30 and overage days 20–50 overlap, since 1 < 50
        // and 30 >= 20. Base days 51–80 fail the first test. Accruals without an overlapping
        // overage invoice get no row here, and later steps use that absence to separate the
        // overage and non-overage paths.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT DISTINCT bc.AccrualID," +
          System.Environment.NewLine + "                bc.ContractDetailID," +
          System.Environment.NewLine + "                bc.ContractID," +
          System.Environment.NewLine + "                OvgInvoiceID = MIN(d.InvoiceID)" +
          System.Environment.NewLine + "INTO   dbo.AI_BasesOverageInvoice" +
          System.Environment.NewLine + "FROM   SCAccrualContracts bc" +
          System.Environment.NewLine + "JOIN   ( SELECT bc.ContractID,bc.InvoiceID,bc.OverageFromDate,bc.OverageToDate" +
          System.Environment.NewLine + "         FROM   SCBillingContracts bc" +
          System.Environment.NewLine + "         WHERE  Void = 0" +
          System.Environment.NewLine + "         AND    bc.OverageFromDate IS NOT NULL" +
          System.Environment.NewLine + "       ) d ON d.ContractID = bc.ContractID" +
          System.Environment.NewLine + "          AND (    bc.BaseFromDate < d.OverageToDate" +
          System.Environment.NewLine + "              AND bc.BaseToDate  >= d.OverageFromDate )" +
          System.Environment.NewLine + "WHERE  bc.BaseFromDate IS NOT NULL" +
          System.Environment.NewLine + "AND    bc.Void = 0" +
          System.Environment.NewLine + "AND    bc.CreateDate > " + fromDateFormatted +  
          System.Environment.NewLine + "AND    bc.CreateDate <= " + toDateFormatted +  
          System.Environment.NewLine + "GROUP BY bc.AccrualID,bc.ContractDetailID,bc.ContractID", this._Connection);
        // The second argument goes in the timeout position. Every statement in the chain passes
        // the shared _regularTimeoutInSeconds value except three table creations: two pass a
        // literal 100 and one passes nothing.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Fills AI_ContBaseAccrualToDistribute for overage-linked contract-level bases
        // (SumIndividualbaseRates = 0). It writes one row per accrual detail and per billing
        // contract row of the same contract on the overage invoice. WeightedTotalCoveredCopies
        // sums AvgGroupRate times CoveredCopies over that billing detail's meter groups, leaving
        // out groups that carry their own base amount. For example, products of 600 and 400 give
        // 1000. BMGCnt counts an ISNULL expression, which is never NULL, so a detail with no
        // qualifying group still counts 1 rather than 0. ExpectedVolume, MeterCount and
        // AvgMeterRate start at zero and HasExpValues at 1, as placeholders for the next UPDATE.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Start to distribute contract base to equipment/meters" +
          System.Environment.NewLine + "INSERT INTO AI_ContBaseAccrualToDistribute" +
          System.Environment.NewLine + "SELECT ac.AccrualID," +
          System.Environment.NewLine + "       ac.ContractDetailID," +
          System.Environment.NewLine + "       ac.ContractID," +
          System.Environment.NewLine + "       ISNULL(bb.DistCodeID, 0)," +
          System.Environment.NewLine + "       ac.BaseFromDate," +
          System.Environment.NewLine + "       ac.BaseToDate," +
          System.Environment.NewLine + "       ac.BaseAmount," +
          System.Environment.NewLine + "       bc.InvoiceID," +
          System.Environment.NewLine + "       BillingCD = bc.ContractDetailID," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = SUM(ISNULL(mg.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," +
          System.Environment.NewLine + "       AvgRate = AVG(ISNULL(mg.AvgGroupRate,0))," +
          System.Environment.NewLine + "       BMGCnt = COUNT(ISNULL(BillingMeterGroupID,0))," +
          System.Environment.NewLine + "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," +
          System.Environment.NewLine + "       MeterCount = 0," +
          System.Environment.NewLine + "       HasExpValues = 1," +
          System.Environment.NewLine + "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))" +
          System.Environment.NewLine + "FROM   SCAccrualContracts     ac" +
          System.Environment.NewLine + "JOIN      AI_BasesOverageInvoice o  ON o.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "                                   AND o.ContractDetailID = ac.ContractDetailID" +
          System.Environment.NewLine + "JOIN      SCBillingContracts     bc ON bc.InvoiceID = o.OvgInvoiceID" +
          System.Environment.NewLine + "                                   AND bc.ContractID = ac.ContractID" +
          System.Environment.NewLine + "LEFT JOIN SCBillingMeterGroups   mg ON mg.InvoiceID = bc.InvoiceID" +
          System.Environment.NewLine + "                                   AND mg.ContractDetailID = bc.ContractDetailID" +
          System.Environment.NewLine + "                                   AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT AccrualID," +
          System.Environment.NewLine + "                   ContractDetailID," +
          System.Environment.NewLine + "                   MIN(DistCodeID) [DistCodeID]  --Get DistCodeID from AccrualBases" +
          System.Environment.NewLine + "            FROM   SCAccrualBases" +
          System.Environment.NewLine + "            WHERE BaseLevel = 1" +
          System.Environment.NewLine + "            GROUP BY AccrualID, ContractDetailID" +
          System.Environment.NewLine + "          )                      bb ON bb.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "                                   AND bb.ContractDetailID = ac.ContractDetailID" +
          System.Environment.NewLine + "WHERE ac.SumIndividualbaseRates = 0" +
          System.Environment.NewLine + "AND   ac.CreateDate >  " + fromDateFormatted +  
          System.Environment.NewLine + "AND   ac.CreateDate <= " + toDateFormatted +  
          System.Environment.NewLine + "GROUP BY ac.AccrualID, ac.ContractDetailID, ac.ContractID,  ISNULL(bb.DistCodeID, 0), ac.BaseFromDate, ac.BaseToDate, ac.BaseAmount,bc.InvoiceID,bc.ContractDetailID", this._Connection);
        // BaseDistCodeID in these rows is the lowest level-1 DistCodeID for the accrual detail in
        // SCAccrualBases, or 0 when the detail has none; the final base-line split matches base
        // lines on this value. BillingCD holds the billing contract's own ContractDetailID, and
        // the meter and equipment inserts below join billing groups and equipment on BillingCD
        // rather than on the accrual's ContractDetailID.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Replaces the zero placeholders with totals per overage invoice and contract, not per
        // contract detail, so every row of one contract on one invoice receives the same
        // MeterCount and ExpectedVolume. MeterCount counts billing meters in groups without their
        // own base amount. HasExpValues is the MIN of a 0/1 flag, so a single meter expecting 0
        // makes it 0. A NULL volume fails the = 0 test and counts as 1. Rows with no matching
        // meters keep MeterCount 0, ExpectedVolume 0 and HasExpValues 1.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Set the summary information so that we can use this to distribute base to equipment/meters" +
          System.Environment.NewLine + "UPDATE d" +
          System.Environment.NewLine + "SET    ExpectedVolume = v.ExpectedVolume," +
          System.Environment.NewLine + "       MeterCount = v.Cnt," +
          System.Environment.NewLine + "       HasExpValues = v.HasExpValues," +
          System.Environment.NewLine + "       AvgMeterRate = v.AvgMeterRate" +
          System.Environment.NewLine + "FROM   AI_ContBaseAccrualToDistribute d" +
          System.Environment.NewLine + "JOIN   ( SELECT g.InvoiceID," +
          System.Environment.NewLine + "                c.ContractID," +
          System.Environment.NewLine + "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)," +
          System.Environment.NewLine + "                AvgMeterRate = AVG(g.AvgGroupRate)," +
          System.Environment.NewLine + "                Cnt = COUNT(m.BillingMeterID)," +
          System.Environment.NewLine + "                HasExpValues = MIN(CASE WHEN ExpectedMonthlyVolume = 0 THEN 0 ELSE 1 END)" +
          System.Environment.NewLine + "         FROM   SCBillingMeters      m " +
          System.Environment.NewLine + "         JOIN   SCBillingMeterGroups g ON g.BillingMeterGroupID = m.BillingMeterGroupID" +
          System.Environment.NewLine + "                                      AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "         JOIN   SCBillingContracts   c ON c.InvoiceID = g.InvoiceID" +
          System.Environment.NewLine + "                                      AND g.ContractDetailID = c.ContractDetailID" +
          System.Environment.NewLine + "       GROUP BY g.InvoiceID,c.ContractID" +
          System.Environment.NewLine + "     )                               v ON v.InvoiceID = d.InvoiceID" +
          System.Environment.NewLine + "                                      AND  d.ContractID = v.ContractID", this._Connection);
        // MeterCount decides the first branch of the allocation formula below. A value of exactly
        // 1 gives every matching meter row a share of 1, the whole BaseAmount. Any other value,
        // including 0 for a contract without qualifying meters, goes through the weighted group
        // and meter shares. Example: an invoice whose contract has a single qualifying meter gets
        // MeterCount 1, and that meter takes the full base without any division.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_ContMeterGroupVolume holds, per billing meter group and accrual, the total expected
        // monthly volume of the group's meters. The meter insert divides each meter's volume by
        // this figure to get the meter's share within its group.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE dbo.AI_ContMeterGroupVolume (" +
          System.Environment.NewLine + "\tBillingMeterGroupID INT," +
          System.Environment.NewLine + "\tAccrualID           INT," +
          System.Environment.NewLine + "   MeterGroupVolume    DECIMAL(18, 4)" +
          System.Environment.NewLine + ")", this._Connection);
        // Called without the timeout argument, unlike the statements around it, so whatever
        // default that ExecuteNonQuery overload applies is used here.
        this.ExecuteNonQuery(sqlCmd);

        // Sums ExpectedMonthlyVolume over the meters of each billing meter group on the overage
        // invoice, per accrual. Groups are matched on the accrual row's ContractDetailID, and
        // groups with their own base amount are skipped. A group with no meters gets no row here,
        // and because the allocation insert inner-joins this table, such a group receives no
        // allocation. A group whose meters all expect 0 gets a total of 0, which switches the
        // meter share to an even split by the group's MeterCount. Example: meters expecting 300
        // and 100 store 400.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO dbo.AI_ContMeterGroupVolume (BillingMeterGroupID, AccrualID, MeterGroupVolume)" +
          System.Environment.NewLine + "SELECT g.BillingMeterGroupID," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       MeterGroupVolume = SUM(ExpectedMonthlyVolume)" +
          System.Environment.NewLine + "FROM   AI_ContBaseAccrualToDistribute d" +
          System.Environment.NewLine + "JOIN   SCBillingMeterGroups           g ON g.InvoiceID = d.InvoiceID" +
          System.Environment.NewLine + "                                       AND g.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "                                       AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "JOIN   SCBillingMeters                m ON m.BillingMeterGroupID = g.BillingMeterGroupID" +
          System.Environment.NewLine + "GROUP BY g.BillingMeterGroupID,d.AccrualID", this._Connection);
        // Must finish before the allocation insert, which reads MeterGroupVolume for every group
        // it distributes to. A group missing here is silently skipped there rather than causing an
        // error, so a change to the join above changes which groups take part.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_AccrualMeterBase gathers every contract-level distribution row. Overage-linked rows
        // carry IsContractLevel 1 and non-overage rows carry 2. RowID is an IDENTITY, so it
        // records insertion order. DetailID stays 0 until the numbering UPDATE turns RowID into a
        // 1-based position within each AccrualID and ContractDetailID. OrigBaseAmount repeats the
        // full accrual base on every row. BaseDistCodeID is NOT NULL, and every insert feeds it
        // from d.BaseDistCodeID, which was already wrapped in ISNULL when the distribute tables
        // were built.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE dbo.AI_AccrualMeterBase (" +
          System.Environment.NewLine + "    RowID                INT IDENTITY," +
          System.Environment.NewLine + "    DetailID             INT NOT NULL DEFAULT 0, " +
          System.Environment.NewLine + "    AccrualID            INT," +
          System.Environment.NewLine + "    ContractDetailID     INT," +
          System.Environment.NewLine + "    InvoiceID            INT," +
          System.Environment.NewLine + "    BillingCD            INT," +
          System.Environment.NewLine + "    ContractID           INT," +
          System.Environment.NewLine + "    BillingMeterGroupID  INT," +
          System.Environment.NewLine + "    ContractMeterGroupID INT, " +
          System.Environment.NewLine + "    BillingEquipmentID   INT," +
          System.Environment.NewLine + "    BillingMeterID       INT," +
          System.Environment.NewLine + "    MeterID              INT," +
          System.Environment.NewLine + "    EquipmentID          INT," +
          System.Environment.NewLine + "    EquipmentDetailID    INT," +
          System.Environment.NewLine + "    LocationID           INT," +
          System.Environment.NewLine + "    ParentItemID         INT," +
          System.Environment.NewLine + "    SCContractDetailID   INT," +
          System.Environment.NewLine + "    BaseDistCodeID       INT NOT NULL," +
          System.Environment.NewLine + "    AllocatedAmount      MONEY," +
          System.Environment.NewLine + "    OrigBaseAmount       MONEY," +
          System.Environment.NewLine + "    AllocatedDiscAmount  MONEY," +
          System.Environment.NewLine + "    OrigDiscAmount       MONEY," +
          System.Environment.NewLine + "    IsContractLevel      INT" +
          System.Environment.NewLine + ")", this._Connection);
        // The table has to exist before the two indexes below and before the six inserts into it
        // that follow.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Keyed on AccrualID and ContractDetailID, the pair that later statements use to find a
        // detail's existing rows, sum them and number DetailID. DetailID and AllocatedAmount are
        // included, so the rounding pass can read them from the index without touching the table
        // rows.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_AccrualMeterBase_DA2a ON dbo.AI_AccrualMeterBase ( AccrualID ASC, ContractDetailID ASC ) INCLUDE ( DetailID, AllocatedAmount)", this._Connection);
        // Both indexes are in place before the first insert, so the inserts maintain them row by
        // row. The LEFT JOIN … IS NULL existence tests in the fallback inserts and the GROUP BY in
        // the numbering and rounding steps all lead with AccrualID and ContractDetailID, the
        // leading columns of both indexes.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Adds ContractID and DetailID to the key. This matches the rounding UPDATEs, which join
        // on AccrualID, ContractDetailID and ContractID and then pick the row whose DetailID
        // equals the group's lowest.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_AccrualMeterBase_DA2b ON dbo.AI_AccrualMeterBase (AccrualID ASC, ContractDetailID ASC, ContractID ASC, DetailID ASC) INCLUDE (AllocatedAmount)", this._Connection);
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Distributes each overage-linked contract base across billing meters. AllocatedAmount is
        // ROUND(share times BaseAmount, 2). The share is 1 when MeterCount = 1, and otherwise
        // group share times meter share. Group share is CoveredCopies times AvgGroupRate over
        // WeightedTotalCoveredCopies, or 1/BMGCnt when that total is 0. Meter share is
        // ExpectedMonthlyVolume over the group's volume, or 1/the group's MeterCount when that
        // volume is 0. Example: base 100, group products 600 and 400, and group A meters expecting
        // 300 and 100. The two meters get 0.6 times 0.75 times 100 = 45.00 and 0.6 times 0.25
        // times 100 = 15.00.
        sqlCmd = new System.Data.SqlClient.SqlCommand("----Insert records that distribute contract base to equipment/meters based on the weighted expected volume of the meters" +
          System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
          System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID," +
          System.Environment.NewLine + "                                 EquipmentID, EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID," +
          System.Environment.NewLine + "                                 BaseDistCodeID, AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
          System.Environment.NewLine + "SELECT DetailID = 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       d.InvoiceID," +
          System.Environment.NewLine + "       d.BillingCD," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       g.BillingMeterGroupID," +
          System.Environment.NewLine + "       g.ContractMeterGroupID," +
          System.Environment.NewLine + "       bm.BillingEquipmentID," +
          System.Environment.NewLine + "       bm.BillingMeterID," +
          System.Environment.NewLine + "       bm.MeterID," +
          System.Environment.NewLine + "       bm.EquipmentID," +
          System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
          System.Environment.NewLine + "       be.LocationID," +
          System.Environment.NewLine + "       be.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       be.SCContractDetailID," +
          System.Environment.NewLine + "       d.BaseDistCodeID," +
          System.Environment.NewLine + "       AllocatedAmount = ROUND(CASE WHEN d.MeterCount = 1 THEN 1" +
          System.Environment.NewLine + "                                    ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * g.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" +
          System.Environment.NewLine + "                                              ELSE (CASE WHEN ISNULL(d.BMGCnt,0) = 0 THEN 1 ELSE (1/CAST(d.BMGCnt AS DECIMAL(18,6))) END)" +
          System.Environment.NewLine + "                                         END * (CASE WHEN cg.MeterGroupVolume = 0 THEN (CASE WHEN ISNULL(g.MeterCount,0) = 0 THEN 1 ELSE (1.000000/CAST(g.MeterCount AS DECIMAL(16,6))) END)" +
          System.Environment.NewLine + "                                                     ELSE ((bm.ExpectedMonthlyVolume)/(cg.MeterGroupVolume))" +
          System.Environment.NewLine + "                                                END)" +
          System.Environment.NewLine + "                               END * d.BaseAmount, 2)," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0.0 AS AllocatedDiscAmount," +
          System.Environment.NewLine + "       0.0 AS OrigDiscAmount," +
          System.Environment.NewLine + "       IsContractLevel = 1" +
          System.Environment.NewLine + "FROM   AI_ContBaseAccrualToDistribute d" +
          System.Environment.NewLine + "JOIN   SCBillingMeterGroups           g  ON g.InvoiceID = d.InvoiceID" +
          System.Environment.NewLine + "                                        AND g.ContractDetailID = d.BillingCD" +
          System.Environment.NewLine + "                                        AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "JOIN   AI_ContMeterGroupVolume        cg ON cg.BillingMeterGroupID = g.BillingMeterGroupID" +
          System.Environment.NewLine + "                                        AND cg.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "JOIN   SCBillingMeters                bm ON bm.BillingMeterGroupID = g.BillingMeterGroupID" +
          System.Environment.NewLine + "JOIN   SCBillingEquipments            be ON be.BillingEquipmentID=bm.BillingEquipmentID" +
          System.Environment.NewLine + "JOIN   SCContractDetails              cd ON bm.SCContractDetailID = cd.ContractDetailID" +
          System.Environment.NewLine + "ORDER BY d.AccrualID, d.ContractDetailID, bm.ExpectedMonthlyVolume DESC  --Sort the meters with the largest expected volume first so they get rounding adjustments", this._Connection);
        // The ORDER BY puts the largest expected volume first within each AccrualID and
        // ContractDetailID. SQL Server assigns the IDENTITY values of an INSERT … SELECT in ORDER
        // BY order, so that meter gets the lowest RowID, later DetailID 1, and therefore absorbs
        // any rounding difference. Details that matched no meter group or no meter produce no rows
        // here. The equipment and no-equipment fallbacks that follow pick them up.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Fallback for overage-linked details that the meter insert left without rows; the LEFT
        // JOIN on AI_AccrualMeterBase with b.AccrualID IS NULL keeps only those. The base is split
        // evenly over the invoice's billing equipment for BillingCD with ContractDetailTypeID 1,
        // at ROUND(BaseAmount / DetailCount, 2) each. DetailCount counts every billing equipment
        // row of that invoice and detail, without the ContractDetailTypeID filter that the outer
        // WHERE applies. Example: a base of 100 over 3 equipment gives 33.33 each, summing to
        // 99.99. The rounding pass later moves the missing 0.01 onto the first row.
        sqlCmd = new System.Data.SqlClient.SqlCommand("----Insert records that distribute contract base to equipment/items when there are no meters and meter groups on the contract.  Distribute evenly among equipment/items" +
          System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
          System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID, EquipmentID," +
          System.Environment.NewLine + "                                 EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BaseDistCodeID," +
          System.Environment.NewLine + "                                 AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       d.InvoiceID," +
          System.Environment.NewLine + "       d.BillingCD," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       NULL, NULL," +
          System.Environment.NewLine + "       e.BillingEquipmentID," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       e.EquipmentID," +
          System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
          System.Environment.NewLine + "       e.LocationID," +
          System.Environment.NewLine + "       e.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       e.SCContractDetailID," +
          System.Environment.NewLine + "       d.BaseDistCodeID," +
          System.Environment.NewLine + "       ROUND(d.BaseAmount/ee.DetailCount, 2)," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0.0 AS AllocatedDiscAmount," +
          System.Environment.NewLine + "       0.0 AS OrigDiscAmount," +
          System.Environment.NewLine + "       1" +
          System.Environment.NewLine + "FROM      AI_ContBaseAccrualToDistribute d" +
          System.Environment.NewLine + "LEFT JOIN AI_AccrualMeterBase            b ON b.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "                                          AND b.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "JOIN      SCBillingEquipments            e  ON e.InvoiceID = d.InvoiceID" +
          System.Environment.NewLine + "                                           AND e.ContractDetailID = d.BillingCD" +
          System.Environment.NewLine + "JOIN      ( SELECT be.InvoiceID," +
          System.Environment.NewLine + "                   be.ContractDetailID," +
          System.Environment.NewLine + "                   DetailCount = COUNT(be.BillingEquipmentID)" +
          System.Environment.NewLine + "            FROM   SCBillingEquipments be" +
          System.Environment.NewLine + "            GROUP BY be.InvoiceID, be.ContractDetailID" +
          System.Environment.NewLine + "          )                              ee ON ee.InvoiceID = e.InvoiceID" +
          System.Environment.NewLine + "                                           AND ee.ContractDetailID = e.ContractDetailID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   e.InvoiceID IS NOT NULL" +
          System.Environment.NewLine + "AND   e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "ORDER BY d.AccrualID", this._Connection);
        // Runs after the meter insert because its absent-row test only excludes details that the
        // meter insert has already covered. If it ran earlier, it would add even-split equipment
        // rows for details that then also receive meter rows, since the meter insert has no such
        // test of its own.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Last fallback for overage-linked details. A detail still without rows, and with no
        // ContractDetailTypeID 1 billing equipment for BillingCD on the invoice, gets one row
        // carrying the whole BaseAmount, with every meter and equipment reference NULL. The type
        // filter sits in the LEFT JOIN's ON clause, so equipment of other types does not count as
        // present. This insert's column list omits EquipmentDetailID, LocationID, ParentItemID and
        // SCContractDetailID, so those columns get NULL.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Insert records for contracts with no equipment" +
          System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
          System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID, EquipmentID," +
          System.Environment.NewLine + "                                 BaseDistCodeID, AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       d.InvoiceID," +
          System.Environment.NewLine + "       d.BillingCD," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL AS EquipmentID," +
          System.Environment.NewLine + "       d.BaseDistCodeID," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0.0 AS AllocatedDiscAmount," +
          System.Environment.NewLine + "       0.0 AS OrigDiscAmount," +
          System.Environment.NewLine + "       1" +
          System.Environment.NewLine + "FROM      AI_ContBaseAccrualToDistribute d" +
          System.Environment.NewLine + "LEFT JOIN AI_AccrualMeterBase            b ON b.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "                                          AND b.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN SCBillingEquipments            e ON e.InvoiceID = d.InvoiceID" +
          System.Environment.NewLine + "                                          AND e.ContractDetailID = d.BillingCD" +
          System.Environment.NewLine + "                                          AND e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   e.InvoiceID IS NULL" +
          System.Environment.NewLine + "ORDER BY d.AccrualID", this._Connection);
        // By this point every row of AI_ContBaseAccrualToDistribute has at least one row in
        // AI_AccrualMeterBase: meter rows, even-split equipment rows, or the single contract row.
        // The two fallbacks test for type-1 billing equipment in opposite ways, so they never both
        // fire for one detail.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Starts the non-overage contract path. AI_AccrualBaseToDistribute, created by SELECT
        // INTO, takes contract-level details in the window that have no row in
        // AI_BasesOverageInvoice. It therefore never shares an AccrualID and ContractDetailID pair
        // with AI_ContBaseAccrualToDistribute. Weights come from the contract's meter groups,
        // joined on ContractID alone, with AvgGroupRate averaged from
        // SCContractMeterGroupOverages. A group with no overage rates adds 0 to
        // WeightedTotalCoveredCopies. CMGCnt counts an ISNULL expression, so a contract without
        // groups still counts 1. DiscAmount is carried along because this path spreads the
        // discount too.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT ac.AccrualID," +
          System.Environment.NewLine + "       ac.ContractDetailID," +
          System.Environment.NewLine + "       ac.ContractID," +
          System.Environment.NewLine + "       ISNULL(bb.DistCodeID, 0) AS BaseDistCodeID," +
          System.Environment.NewLine + "       ac.BaseFromDate," +
          System.Environment.NewLine + "       ac.BaseToDate," +
          System.Environment.NewLine + "       ac.BaseAmount," +
          System.Environment.NewLine + "       ac.DiscAmount," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = SUM(ISNULL(av.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," +
          System.Environment.NewLine + "       AvgRate = AVG(ISNULL(av.AvgGroupRate,0))," +
          System.Environment.NewLine + "       CMGCnt = COUNT(ISNULL(mg.ContractMeterGroupID,0))," +
          System.Environment.NewLine + "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," +
          System.Environment.NewLine + "       MeterCount = 0," +
          System.Environment.NewLine + "       HasExpValues = 1," +
          System.Environment.NewLine + "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))" +
          System.Environment.NewLine + "INTO   dbo.AI_AccrualBaseToDistribute" +
          System.Environment.NewLine + "FROM      SCAccrualContracts     ac" +
          System.Environment.NewLine + "LEFT JOIN AI_BasesOverageInvoice o  ON o.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "                                   AND o.ContractDetailID = ac.ContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN SCContractMeterGroups  mg ON mg.ContractID = ac.ContractID" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                   AvgGroupRate = AVG(Rate)" +
          System.Environment.NewLine + "            FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "            GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "          )                      av ON av.ContractMeterGroupID = mg.ContractMeterGroupID" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT AccrualID," +
          System.Environment.NewLine + "                   ContractDetailID," +
          System.Environment.NewLine + "                   MIN(DistCodeID) AS DistCodeID" +
          System.Environment.NewLine + "            FROM   SCAccrualBases" +
          System.Environment.NewLine + "            WHERE BaseLevel = 1" +
          System.Environment.NewLine + "            GROUP BY AccrualID, ContractDetailID" +
          System.Environment.NewLine + "          )                      bb ON bb.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "                                   AND bb.ContractDetailID = ac.ContractDetailID" +
          System.Environment.NewLine + "WHERE o.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   ac.SumIndividualbaseRates = 0" +
          System.Environment.NewLine + "AND   ac.CreateDate > " + fromDateFormatted +  
          System.Environment.NewLine + "AND   ac.CreateDate <= " + toDateFormatted +  
          System.Environment.NewLine + "GROUP BY ac.AccrualID, ac.ContractDetailID, ac.ContractID, ISNULL(bb.DistCodeID, 0), ac.BaseFromDate, ac.BaseToDate, ac.BaseAmount, ac.DiscAmount", this._Connection);
        // BaseDistCodeID follows the same rule as on the overage path: the lowest level-1
        // DistCodeID, or 0 when the detail has none. The final base-line split only pairs these
        // rows with SCAccrualBases lines of that same DistCodeID, so a detail whose level-1 lines
        // span several codes is matched on the lowest one only.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Sets per-contract totals from SCContractDetailMeters in groups without their own base
        // amount. Cnt counts meters, ExpectedVolume treats a NULL volume as 0, and AvgMeterRate
        // falls back to 0 when no group has overage rates. The join is on ContractID only, so
        // every accrual detail of one contract gets the same totals. Contracts without such meters
        // keep MeterCount 0, which sends the allocation formula into its weighted branch rather
        // than the MeterCount = 1 shortcut.
        sqlCmd = new System.Data.SqlClient.SqlCommand("UPDATE d" +
          System.Environment.NewLine + "SET    ExpectedVolume = v.ExpectedVolume," +
          System.Environment.NewLine + "       MeterCount = v.Cnt," +
          System.Environment.NewLine + "       HasExpValues = v.HasExpValues," +
          System.Environment.NewLine + "       AvgMeterRate = ISNULL(v.AvgMeterRate, 0)" +
          System.Environment.NewLine + "FROM            AI_AccrualBaseToDistribute d" +
          System.Environment.NewLine + "JOIN            ( SELECT mg.ContractID," +
          System.Environment.NewLine + "                         ExpectedVolume = SUM(ISNULL(m.ExpectedMonthlyVolume,0.0))," +
          System.Environment.NewLine + "                         AvgMeterRate   = AVG(ISNULL(av.AvgGroupRate,0.0))," +
          System.Environment.NewLine + "                         Cnt            = COUNT(mg.ContractMeterGroupID)," +
          System.Environment.NewLine + "                         HasExpValues   = MIN(CASE WHEN ExpectedMonthlyVolume = 0 THEN 0 ELSE 1 END)" +
          System.Environment.NewLine + "                  FROM      SCContractDetailMeters m" +
          System.Environment.NewLine + "                  JOIN      SCContractMeterGroups  mg ON mg.ContractMeterGroupID = m.ContractMeterGroupID" +
          System.Environment.NewLine + "                                                     AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "                  LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                                     AvgGroupRate = AVG(Rate)" +
          System.Environment.NewLine + "                              FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "                              GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "                            )                      av ON av.ContractMeterGroupID = mg.ContractMeterGroupID" +
          System.Environment.NewLine + "                  GROUP BY mg.ContractID" +
          System.Environment.NewLine + "                )                          v  ON v.ContractID = d.ContractID", this._Connection);
        // Example: a contract with qualifying meters expecting 100, 0 and 50 ends up with
        // ExpectedVolume 150, MeterCount 3 and HasExpValues 0, because the zero-volume meter pulls
        // the MIN down. AvgMeterRate is the mean, over those meter rows, of each row's group
        // average rate.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);
        
        // AI_ContMeterGroupVolume2 is keyed by ContractMeterGroupID alone, with no AccrualID
        // column. One volume per contract meter group therefore serves every accrual detail that
        // distributes over that group.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE dbo.AI_ContMeterGroupVolume2 (" +
          System.Environment.NewLine + "    ContractMeterGroupID\tINTEGER NOT NULL," +
          System.Environment.NewLine + "    MeterGroupVolume\t\tINTEGER     NULL" +
          System.Environment.NewLine + ")", this._Connection);
        // Passes a literal 100 in the timeout position rather than _regularTimeoutInSeconds.
        this.ExecuteNonQuery(sqlCmd, 100);

        // Totals ExpectedMonthlyVolume over the SCContractDetailMeters of each contract meter
        // group, for groups without their own base amount on contracts present in
        // AI_AccrualBaseToDistribute. Groups with no meters get no row, and through the inner join
        // in the allocation insert they receive nothing. Example: a group whose meters expect 120
        // and 80 stores 200. A meter expecting 50 in it then takes 50/200 = 0.25 of the group's
        // share.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_ContMeterGroupVolume2(ContractMeterGroupID, MeterGroupVolume)" +
          System.Environment.NewLine + "SELECT g.ContractMeterGroupID," +
          System.Environment.NewLine + "       MeterGroupVolume = SUM(ExpectedMonthlyVolume)" +
          System.Environment.NewLine + "FROM   AI_AccrualBaseToDistribute d" +
          System.Environment.NewLine + "JOIN   SCContractMeterGroups      g  ON g.ContractID = d.ContractID" +
          System.Environment.NewLine + "                                    AND g.BillMeterGroupBaseAmount = 0 --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "JOIN   SCContractDetailMeters     bm ON bm.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "GROUP BY g.ContractMeterGroupID", this._Connection);
        // Must precede the allocation insert, which divides each meter's expected volume by this
        // total. When the total is 0, that insert uses an even split by the group's MeterCount
        // instead.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Distributes non-overage contract bases over contract detail meters, writing
        // IsContractLevel 2 and leaving InvoiceID and BillingCD NULL. Base and discount use the
        // same share expression as the overage path, with CMGCnt in place of BMGCnt and
        // AvgGroupRate taken from the overage-rate averages. Example: base 200, discount 20, a
        // group product of 300 out of a weighted total of 600, and a meter expecting 50 of its
        // group's 200. The share is 0.5 times 0.25 = 0.125, giving 25.00 and 2.50. The
        // BillingEquipmentID column is filled from bm.ContractDetailID. Equipment, location and
        // item come from SCContractDetails.
        sqlCmd = new System.Data.SqlClient.SqlCommand("----Insert records that distribute contract base to equipment/meters based on the weighted expected volume of the meters...AND not associated overage billing" +
          System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
          System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID, EquipmentID," +
          System.Environment.NewLine + "                                 EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BaseDistCodeID," +
          System.Environment.NewLine + "                                 AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       g.ContractMeterGroupID," +
          System.Environment.NewLine + "       bm.ContractDetailID," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       bm.MeterID," +
          System.Environment.NewLine + "       dd.EquipmentID," +
          System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
          System.Environment.NewLine + "       dd.LocationID," +
          System.Environment.NewLine + "       dd.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       dd.ContractDetailID AS SCContractDetailID," +
          System.Environment.NewLine + "       d.BaseDistCodeID," +
          System.Environment.NewLine + "       AllocatedAmount = ROUND(CASE WHEN d.MeterCount = 1 THEN 1" +
          System.Environment.NewLine + "                                    ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * av.AvgGroupRate)/(d.WeightedTotalCoveredCopies)) " +
          System.Environment.NewLine + "                                              ELSE (CASE WHEN ISNULL(d.CMGCnt,0) = 0 THEN 1 ELSE (1/d.CMGCnt) END)" +
          System.Environment.NewLine + "                                         END * (CASE WHEN cg.MeterGroupVolume = 0 THEN (CASE WHEN ISNULL(g.MeterCount,0) = 0 THEN 1 ELSE (1.000000/CAST(g.MeterCount AS DECIMAL(16,6))) END)" +
          System.Environment.NewLine + "                                                     ELSE ((bm.ExpectedMonthlyVolume)/(cg.MeterGroupVolume))" +
          System.Environment.NewLine + "                                                END)" +
          System.Environment.NewLine + "                               END * d.BaseAmount, 2)," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       AllocatedDiscAmount = ROUND(CASE WHEN d.MeterCount = 1 THEN 1" +
          System.Environment.NewLine + "                                        ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * av.AvgGroupRate)/(d.WeightedTotalCoveredCopies)) " +
          System.Environment.NewLine + "                                                  ELSE (CASE WHEN ISNULL(d.CMGCnt,0) = 0 THEN 1 ELSE (1/d.CMGCnt) END)" +
          System.Environment.NewLine + "                                             END * (CASE WHEN cg.MeterGroupVolume = 0 THEN (CASE WHEN ISNULL(g.MeterCount,0) = 0 THEN 1 ELSE (1.000000/CAST(g.MeterCount AS DECIMAL(16,6))) END)" +
          System.Environment.NewLine + "                                                         ELSE ((bm.ExpectedMonthlyVolume)/(cg.MeterGroupVolume))" +
          System.Environment.NewLine + "                                                    END)" +
          System.Environment.NewLine + "                                   END * d.DiscAmount, 2)," +
          System.Environment.NewLine + "       d.DiscAmount AS OrigDiscAmount," +
          System.Environment.NewLine + "       2" +
          System.Environment.NewLine + "FROM      AI_AccrualBaseToDistribute d" +
          System.Environment.NewLine + "JOIN      SCContractMeterGroups      g  ON g.ContractID = d.ContractID" +
          System.Environment.NewLine + "                                       AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                   AvgGroupRate = AVG(Rate)" +
          System.Environment.NewLine + "            FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "            GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "          )                          av ON av.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "JOIN      AI_ContMeterGroupVolume2   cg ON cg.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "JOIN      SCContractDetailMeters     bm ON bm.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "JOIN      SCContractDetails          dd ON dd.ContractDetailID = bm.ContractdetailID" +
          System.Environment.NewLine + "LEFT JOIN AI_AccrualMeterBase        b  ON b.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "                                       AND b.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "ORDER BY d.AccrualID,d.ContractDetailID, bm.ExpectedMonthlyVolume DESC  --Sort the meters with the largest expected volume first so they get rounding adjustments", this._Connection);
        // The LEFT JOIN on AI_AccrualMeterBase with b.AccrualID IS NULL keeps out details that
        // already hold rows. The ORDER BY again gives the meter with the largest expected volume
        // the lowest RowID within each detail, so that meter takes the rounding difference from
        // the pass below.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Non-overage fallback for details still without rows. It splits base and discount evenly
        // over the accrual's SCAccrualEquipments rows. ae matches on AccrualID alone, while the
        // divisor e.Cnt counts equipment per AccrualID and ContractDetailID. The division is not
        // wrapped in ROUND, so each row keeps whatever precision the MONEY column stores, and the
        // rounding pass closes any gap against BaseAmount. Example: a base of 90 over 3 rows gives
        // 30 each, with nothing left to adjust. A base of 100 over 3 leaves a small remainder for
        // the first row to absorb.
        sqlCmd = new System.Data.SqlClient.SqlCommand("----Insert records that distribute contract base to equipment when there are no meters and meter groups on the contract.  Distribute evenly amount equipment...AND not associated overage billing" +
            System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
            System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID, EquipmentID," +
            System.Environment.NewLine + "                                 EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BaseDistCodeID," +
            System.Environment.NewLine + "                                 AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
            System.Environment.NewLine + "SELECT 0," +
            System.Environment.NewLine + "       d.AccrualID," +
            System.Environment.NewLine + "       d.ContractDetailID," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       d.ContractID," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       ContractMeterGroupID = NULL," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       NULL," +
            System.Environment.NewLine + "       ae.EquipmentID," +
            System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
            System.Environment.NewLine + "       ae.LocationID," +
            System.Environment.NewLine + "       ae.ItemID AS ParentItemID," +
            System.Environment.NewLine + "       ae.SCContractDetailID," +
            System.Environment.NewLine + "       d.BaseDistCodeID," +
            System.Environment.NewLine + "       CASE WHEN e.Cnt > 0 THEN d.BaseAmount/e.Cnt ELSE d.BaseAmount END," +
            System.Environment.NewLine + "       d.BaseAmount," +
            System.Environment.NewLine + "       CASE WHEN e.Cnt > 0 THEN d.DiscAmount/e.Cnt ELSE d.DiscAmount END AS AllocatedDiscAmount," +
            System.Environment.NewLine + "       d.DiscAmount AS OrigDiscAmount," +
            System.Environment.NewLine + "       2" +
            System.Environment.NewLine + "FROM      AI_AccrualBaseToDistribute d" +
            System.Environment.NewLine + "JOIN      SCAccrualEquipments       ae ON ae.AccrualID = d.AccrualID" +
            System.Environment.NewLine + "JOIN      ( SELECT AccrualID," +
            System.Environment.NewLine + "                   ContractDetailID," +
            System.Environment.NewLine + "                   Cnt = Count(*)" +
            System.Environment.NewLine + "            FROM   SCAccrualEquipments" +
            System.Environment.NewLine + "            GROUP BY AccrualID, ContractDetailID" +
            System.Environment.NewLine + "          )                          e  ON e.AccrualID = d.AccrualID" +
            System.Environment.NewLine + "                                       AND e.ContractDetailID = d.ContractDetailID" +
            System.Environment.NewLine + "LEFT JOIN AI_AccrualMeterBase        b  ON b.AccrualID = d.AccrualID" +
            System.Environment.NewLine + "                                       AND b.ContractDetailID = d.ContractDetailID" +
            System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
            System.Environment.NewLine + "ORDER BY d.AccrualID", this._Connection);
        // Each of these three inserts skips details that already have rows, so running them in the
        // order meter, equipment, no-equipment sets their precedence. A detail that qualifies for
        // meter distribution never also receives even-split equipment rows.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Final non-overage fallback. A detail with no rows yet, and no SCAccrualEquipments row
        // for its AccrualID and ContractDetailID, gets one row carrying the whole BaseAmount and
        // DiscAmount. Every reference column is NULL and IsContractLevel is 2.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Insert records for contracts with no equipment...AND not associated overage billing" +
            System.Environment.NewLine + "INSERT INTO AI_AccrualMeterBase (DetailID, AccrualID, ContractDetailID, InvoiceID, BillingCD, ContractID, BillingMeterGroupID," +
            System.Environment.NewLine + "                                 ContractMeterGroupID, BillingEquipmentID, BillingMeterID, MeterID, EquipmentID," +
            System.Environment.NewLine + "                                 EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BaseDistCodeID," +
            System.Environment.NewLine + "                                 AllocatedAmount, OrigBaseAmount, AllocatedDiscAmount, OrigDiscAmount, IsContractLevel)" +
            System.Environment.NewLine + "SELECT 0," +
            System.Environment.NewLine + "       d.AccrualID," +
            System.Environment.NewLine + "       d.ContractDetailID," +
            System.Environment.NewLine + "       InvoiceID = NULL," +
            System.Environment.NewLine + "       BillingCD = NULL," +
            System.Environment.NewLine + "       d.ContractID," +
            System.Environment.NewLine + "       BillingMeterGroupID = NULL," +
            System.Environment.NewLine + "       ContractMeterGroupID = NULL," +
            System.Environment.NewLine + "       BillingEquipmentID = NULL," +
            System.Environment.NewLine + "       BillingMeterID = NULL," +
            System.Environment.NewLine + "       MeterID = NULL," +
            System.Environment.NewLine + "       EquipmentID = NULL," +
            System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
            System.Environment.NewLine + "       NULL AS LocationID," +
            System.Environment.NewLine + "       NULL AS ParentItemID," +
            System.Environment.NewLine + "       NULL AS SCContractDetailID," +
            System.Environment.NewLine + "       d.BaseDistCodeID," +
            System.Environment.NewLine + "       d.BaseAmount," +
            System.Environment.NewLine + "       d.BaseAmount," +
            System.Environment.NewLine + "       d.DiscAmount AS AllocatedDiscAmount," +
            System.Environment.NewLine + "       d.DiscAmount AS origDiscAmount," +
            System.Environment.NewLine + "       2" +
            System.Environment.NewLine + "FROM      AI_AccrualBaseToDistribute d" +
            System.Environment.NewLine + "LEFT JOIN AI_AccrualMeterBase        b ON b.AccrualID = d.AccrualID" +
            System.Environment.NewLine + "                                      AND b.ContractDetailID = d.ContractDetailID" +
            System.Environment.NewLine + "LEFT JOIN SCAccrualEquipments        e ON e.AccrualID = d.AccrualID" +
            System.Environment.NewLine + "                                      AND e.ContractDetailID = d.ContractDetailID" +
            System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
            System.Environment.NewLine + "AND   e.AccrualID IS NULL" +
            System.Environment.NewLine + "ORDER BY d.AccrualID", this._Connection);
        // Every row of AI_AccrualBaseToDistribute now has at least one row in AI_AccrualMeterBase.
        // A detail not reached by the meter insert either has accrual equipment, and takes the
        // equipment split, or has none, and takes the single contract row.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Turns RowID into a 1-based position within each AccrualID and ContractDetailID: DetailID
        // = RowID + 1 − MIN(RowID). Example: RowIDs 7, 8 and 9 become 1, 2 and 3. Even if a
        // detail's RowIDs had gaps, its lowest RowID would still map to 1, and the rounding pass
        // only needs that first row.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" +
          System.Environment.NewLine + "UPDATE mb" +
          System.Environment.NewLine + "SET    DetailID = (RowID + 1) - MinRowID" +
          System.Environment.NewLine + "FROM   AI_AccrualMeterBase mb" +
          System.Environment.NewLine + "JOIN   ( SELECT AccrualID," +
          System.Environment.NewLine + "                ContractDetailID," +
          System.Environment.NewLine + "                MinRowID = MIN(RowID)" +
          System.Environment.NewLine + "         FROM   AI_AccrualMeterBase " +
          System.Environment.NewLine + "         GROUP BY AccrualID,ContractDetailID" +
          System.Environment.NewLine + "       )            dmb ON dmb.AccrualID = mb.AccrualID" +
          System.Environment.NewLine + "                       AND dmb.ContractDetailID = mb.ContractDetailID", this._Connection);
        // The numbering covers overage rows (IsContractLevel 1) and non-overage rows
        // (IsContractLevel 2) in one statement, which is why it waits until all six inserts into
        // AI_AccrualMeterBase have run.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Rounding pass for the overage path. sm sums AllocatedAmount per detail, treating NULL as
        // 0. Where that sum differs from the accrual's BaseAmount, the row with the lowest
        // DetailID absorbs the difference. Example: three rows of 33.33 sum to 99.99 against a
        // base of 100, so the first becomes 33.33 − (99.99 − 100) = 33.34. Only AllocatedAmount
        // changes, and discount amounts on this path are 0. Joining d also on ContractID limits
        // the update to rows belonging to this distribute table.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Make rounding adjustments for the base to the first equipment in each accrual (1)" +
          System.Environment.NewLine + "UPDATE bo" +
          System.Environment.NewLine + "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" +
          System.Environment.NewLine + "FROM   AI_AccrualMeterBase            bo" +
          System.Environment.NewLine + "JOIN   AI_ContBaseAccrualToDistribute d  ON d.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                        AND d.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                        AND bo.ContractID = d.ContractID" +
          System.Environment.NewLine + "JOIN   ( SELECT SUMAmount = SUM(ISNULL(AllocatedAmount, 0.0))," +
          System.Environment.NewLine + "                AccrualID," +
          System.Environment.NewLine + "                ContractDetailID," +
          System.Environment.NewLine + "                MinDetailID = MIN(DetailID)" +
          System.Environment.NewLine + "         FROM   AI_AccrualMeterBase" +
          System.Environment.NewLine + "         GROUP BY AccrualID,ContractDetailID" +
          System.Environment.NewLine + "       )                              sm ON sm.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                        AND sm.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "WHERE sm.SUMAmount <> d.BaseAmount" +
          System.Environment.NewLine + "AND   sm.MinDetailID = bo.DetailID", this._Connection);
        // Must come after the DetailID numbering. Before it, every DetailID is 0, so the
        // MIN(DetailID) test would match every row of a detail and the whole surplus would be
        // subtracted from each of them.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // The same rounding rule for the non-overage path, joining AI_AccrualBaseToDistribute
        // instead. The two distribute tables never share an AccrualID and ContractDetailID pair,
        // so no row is adjusted by both statements. AllocatedDiscAmount is not corrected here. Any
        // rounding gap in the discount split on this path stays until the base-line pass, which
        // corrects discounts against each base line's DiscAmount.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Make rounding adjustments for the base to the first equipment in each accrual (2)" +
          System.Environment.NewLine + "UPDATE bo" +
          System.Environment.NewLine + "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" +
          System.Environment.NewLine + "FROM   AI_AccrualMeterBase        bo" +
          System.Environment.NewLine + "JOIN   AI_AccrualBaseToDistribute d  ON d.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                    AND d.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                    AND bo.ContractID = d.ContractID" +
          System.Environment.NewLine + "JOIN ( SELECT SUMAmount = SUM(ISNULL(AllocatedAmount, 0.0))," +
          System.Environment.NewLine + "              AccrualID," +
          System.Environment.NewLine + "              ContractDetailID," +
          System.Environment.NewLine + "              MinDetailID = MIN(DetailID)" +
          System.Environment.NewLine + "       FROM   AI_AccrualMeterBase " +
          System.Environment.NewLine + "       GROUP BY AccrualID,ContractDetailID" +
          System.Environment.NewLine + "     )                            sm ON sm.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                    AND sm.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "WHERE sm.SUMAmount <> d.BaseAmount" +
          System.Environment.NewLine + "AND   sm.MinDetailID = bo.DetailID", this._Connection);
        // After both passes, the AllocatedAmount values of a detail add up exactly to its
        // BaseAmount whenever its first row is not NULL. The correction sets that row to its value
        // minus the whole surplus. The later base-line split takes these corrected amounts as its
        // input.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Starts the equipment-level path for overage-linked accruals with SumIndividualbaseRates
        // = 1. AI_AccrualEquipToDistribute, created by SELECT INTO, gets one row per accrual
        // equipment and matching billing equipment on the overage invoice. Both sides must have
        // ContractDetailTypeID 1 and the same EquipmentID and SCContractDetailID. BaseAmount is
        // the equipment's own base, not the contract's. The output wraps SCContractDetailID in
        // ISNULL(...,0), but the join requires equality, so NULL values on either side never
        // match. The next UPDATE overwrites the weights computed here wherever the equipment has
        // qualifying meters.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Start to distribute equipment base to meters" +
          System.Environment.NewLine + "SELECT ac.AccrualID," +
          System.Environment.NewLine + "       ac.ContractDetailID," +
          System.Environment.NewLine + "       ae.EquipmentID," +
          System.Environment.NewLine + "       ISNULL(ae.SCContractDetailID,0) AS SCContractDetailID," +
          System.Environment.NewLine + "       ae.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       ae.LocationID," +
          System.Environment.NewLine + "       ac.ContractID," +
          System.Environment.NewLine + "       ac.BaseFromDate," +
          System.Environment.NewLine + "       ac.BaseToDate," +
          System.Environment.NewLine + "       ae.BaseAmount," +
          System.Environment.NewLine + "       e.BillingEquipmentID," +
          System.Environment.NewLine + "       ae.DistCodeID AS BaseDistCodeID," +
          System.Environment.NewLine + "       EquipMeterGroupCount = 0," +
          System.Environment.NewLine + "       EquipTotalMGCoveredCopies = 0," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = SUM(ISNULL(mg.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," +
          System.Environment.NewLine + "       AvgRate = AVG(ISNULL(mg.AvgGroupRate,0))," +
          System.Environment.NewLine + "       EquipCount = COUNT(e.InvoiceID)," +
          System.Environment.NewLine + "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," +
          System.Environment.NewLine + "       MeterCount = 0," +
          System.Environment.NewLine + "       HasExpValues = 1," +
          System.Environment.NewLine + "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))" +
          System.Environment.NewLine + "INTO   dbo.AI_AccrualEquipToDistribute" +
          System.Environment.NewLine + "FROM   SCAccrualContracts      ac" +
          System.Environment.NewLine + "JOIN   SCAccrualEquipments     ae ON ae.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "JOIN   AI_BasesOverageInvoice  o  ON o.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "                                 AND o.ContractDetailID = ac.ContractDetailID" +
          System.Environment.NewLine + "JOIN   SCBillingContracts      bc ON bc.InvoiceID = o.OvgInvoiceID" +
          System.Environment.NewLine + "                                 AND bc.ContractID = ac.ContractID" +
          System.Environment.NewLine + "                                 AND bc.OverageFromDate IS NOT NULL" +
          System.Environment.NewLine + "JOIN   SCBillingEquipments     e  ON e.InvoiceID = bc.InvoiceID" +
          System.Environment.NewLine + "                                 AND e.EquipmentID = ae.EquipmentID" +
          System.Environment.NewLine + "                                 AND e.SCContractDetailID = ae.SCContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN SCBillingMeters      m  ON m.BillingEquipmentID = e.BillingEquipmentID" +
          System.Environment.NewLine + "LEFT JOIN SCBillingMeterGroups mg ON mg.InvoiceID = bc.InvoiceID" +
          System.Environment.NewLine + "                                 AND mg.BillingMeterGroupID = m.BillingMeterGroupID" +
          System.Environment.NewLine + "                                 AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "WHERE ac.SumIndividualbaseRates = 1" +
          System.Environment.NewLine + "AND   ae.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "AND   e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "AND   ac.CreateDate > " + fromDateFormatted +  
          System.Environment.NewLine + "AND   ac.CreateDate <= " + toDateFormatted +  
          System.Environment.NewLine + "GROUP BY ac.AccrualID, ac.ContractDetailID, ae.EquipmentID, ae.SCContractDetailID, ae.ItemID, ae.LocationID, ac.ContractID, ae.DistCodeID, ac.BaseFromDate, ac.BaseToDate, ae.BaseAmount, e.BillingEquipmentID", this._Connection);
        // EquipMeterGroupCount and EquipTotalMGCoveredCopies are 0 placeholders here, and
        // BaseDistCodeID may still be NULL, since ae.DistCodeID is not wrapped. The meter insert
        // applies ISNULL(...,0) before writing it.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Replaces the weight columns with totals per billing equipment. These are computed over
        // distinct combinations of equipment, meter group, rate and copies, so a group reached
        // through several meters of one equipment contributes once. Example: an equipment whose
        // meters sit in groups with products 300 and 200 gets EquipWeightedCoveredCopies 500 and
        // EquipMeterGroupCount 2. Equipment without qualifying meters keeps the values from the
        // insert above, with EquipMeterGroupCount 0.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Set summary info for each equipment " +
          System.Environment.NewLine + "UPDATE d" +
          System.Environment.NewLine + "SET    EquipMeterGroupCount       = v.EquipMeterGroupCount," +
          System.Environment.NewLine + "       AvgRate                    = v.EquipAvgGroupRate," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = v.EquipWeightedCoveredCopies," +
          System.Environment.NewLine + "       EquipTotalMGCoveredCopies  = v.EquipTotalMGCoveredCopies" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipToDistribute d" +
          System.Environment.NewLine + "JOIN   ( SELECT j.BillingEquipmentID," +
          System.Environment.NewLine + "                EquipMeterGroupCount       = COUNT(j.BillingMeterGroupID)," +
          System.Environment.NewLine + "                EquipAvgGroupRate          = AVG(j.AvgGroupRate)," +
          System.Environment.NewLine + "                EquipTotalMGCoveredCopies  = SUM(j.CoveredCopies)," +
          System.Environment.NewLine + "                EquipWeightedCoveredCopies = SUM((j.AvgGroupRate * j.CoveredCopies))" +
          System.Environment.NewLine + "         FROM ( SELECT DISTINCT m.BillingEquipmentID," +
          System.Environment.NewLine + "                                g.BillingMeterGroupID," +
          System.Environment.NewLine + "                                g.AvgGroupRate," +
          System.Environment.NewLine + "                                g.CoveredCopies" +
          System.Environment.NewLine + "                FROM   SCBillingMeters      m " +
          System.Environment.NewLine + "                JOIN   SCBillingEquipments  e ON e.BillingEquipmentID = m.BillingEquipmentID" +
          System.Environment.NewLine + "                JOIN   SCBillingMeterGroups g ON g.BillingMeterGroupID = m.BillingMeterGroupID" +
          System.Environment.NewLine + "                                             AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "                WHERE  e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "              ) j" +
          System.Environment.NewLine + "         GROUP BY j.BillingEquipmentID" +
          System.Environment.NewLine + "       )                           v ON v.BillingEquipmentID = d.BillingEquipmentID", this._Connection);
        // v is computed over all type-1 billing equipment and only then joined to d. Its totals
        // therefore do not depend on how many accrual rows in d share a BillingEquipmentID, and
        // each such row receives the same values.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_EquipMGMeterCount holds, per billing equipment and meter group, how many meters the
        // equipment has in that group and their total expected volume. It is the denominator table
        // for each meter's share within its group. DISTINCT collapses the repeats that arise when
        // several accrual rows in d point at the same billing equipment.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT DISTINCT d.BillingEquipmentID," +
          System.Environment.NewLine + "                v.BillingMeterGroupID," +
          System.Environment.NewLine + "                v.MeterCount," +
          System.Environment.NewLine + "                v.ExpectedVolume," +
          System.Environment.NewLine + "                HasExpValues = (CASE WHEN v.ExpectedVolume = 0 THEN 0 ELSE 1 END)," +
          System.Environment.NewLine + "                AllocatedAmount = 0.000000" +
          System.Environment.NewLine + "INTO   dbo.AI_EquipMGMeterCount" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipToDistribute d" +
          System.Environment.NewLine + "JOIN   ( SELECT e.BillingEquipmentID," +
          System.Environment.NewLine + "                g.BillingMeterGroupID," +
          System.Environment.NewLine + "                MeterCount = COUNT(m.BillingMeterID)," +
          System.Environment.NewLine + "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)" +
          System.Environment.NewLine + "         FROM  SCBillingMeters m" +
          System.Environment.NewLine + "         JOIN  SCBillingEquipments e ON e.BillingEquipmentID = m.BillingEquipmentID" +
          System.Environment.NewLine + "         JOIN  SCBillingMeterGroups g ON g.BillingMeterGroupID = m.BillingMeterGroupID" +
          System.Environment.NewLine + "                                     AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "         WHERE e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "         GROUP BY e.BillingEquipmentID,g.BillingMeterGroupID" +
          System.Environment.NewLine + "       )                           v ON v.BillingEquipmentID = d.BillingEquipmentID", this._Connection);
        // Example: an equipment with meters expecting 60 and 40 in group A and one meter expecting
        // 0 in group B yields two rows. Group A has 2 meters, volume 100 and HasExpValues 1. Group
        // B has 1 meter, volume 0 and HasExpValues 0. In the allocation, the group B meter then
        // takes 1/1 of its group's share.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Sets per-equipment totals. MeterCount is the number of meters in qualifying groups and
        // ExpectedVolume their summed volume. HasExpValues is 0 only when the average volume is 0,
        // unlike the MIN test used on the contract paths. Equipment with no qualifying meters
        // keeps MeterCount 0, which the allocation formula treats as a whole share of 1.
        sqlCmd = new System.Data.SqlClient.SqlCommand("UPDATE d" +
          System.Environment.NewLine + "SET    ExpectedVolume = v.ExpectedVolume," +
          System.Environment.NewLine + "       MeterCount = v.Cnt," +
          System.Environment.NewLine + "       HasExpValues = v.HasExpValues," +
          System.Environment.NewLine + "       AvgMeterRate = v.AvgMeterRate" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipToDistribute   d" +
          System.Environment.NewLine + "JOIN   ( SELECT m.BillingEquipmentID," +
          System.Environment.NewLine + "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)," +
          System.Environment.NewLine + "                AvgMeterRate = AVG(g.AvgGroupRate)," +
          System.Environment.NewLine + "                Cnt = COUNT(g.BillingMeterGroupID)," +
          System.Environment.NewLine + "                HasExpValues = (CASE WHEN AVG(m.ExpectedMonthlyVolume) = 0 THEN 0 ELSE 1 END)" +
          System.Environment.NewLine + "         FROM   SCBillingMeters      m " +
          System.Environment.NewLine + "         JOIN   SCBillingEquipments  e ON e.BillingEquipmentID = m.BillingEquipmentID" +
          System.Environment.NewLine + "         JOIN   SCBillingMeterGroups g ON g.BillingMeterGroupID = m.BillingMeterGroupID" +
          System.Environment.NewLine + "                                      AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "         WHERE  e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "         GROUP BY m.BillingEquipmentID" +
          System.Environment.NewLine + "       )                             v ON v.BillingEquipmentID = d.BillingEquipmentID", this._Connection);
        // Example: the equipment described above gets MeterCount 3 and ExpectedVolume 100. Its
        // average volume of about 33.33 is non-zero, so HasExpValues is 1 even though one of its
        // meters expects 0.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_MeterBase2 collects the equipment-level distribution rows. The inserts into it name
        // no columns, so each SELECT list must follow this column order exactly, with RowID
        // skipped as an IDENTITY. IsContractLevel is a BIT: the billing-equipment fallback writes
        // 1 and the other three inserts write 0. OrigCovCopies records the group's covered copies
        // on meter rows and is 0 elsewhere. AllocatedDiscAmount and OrigDiscAmount are written as
        // 0 by every insert into this table.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE dbo.AI_MeterBase2(" +
          System.Environment.NewLine + "    RowID                INT IDENTITY," +
          System.Environment.NewLine + "    DetailID             INT NOT NULL DEFAULT 0, " +
          System.Environment.NewLine + "    AccrualID            INT," +
          System.Environment.NewLine + "    ContractID           INT," +
          System.Environment.NewLine + "    ContractDetailID     INT," +
          System.Environment.NewLine + "    BillingMeterGroupID  INT," +
          System.Environment.NewLine + "    ContractMeterGroupID INT, " +
          System.Environment.NewLine + "    BillingEquipmentID   INT," +
          System.Environment.NewLine + "    BillingMeterID       INT," +
          System.Environment.NewLine + "    MeterID              INT," +
          System.Environment.NewLine + "    BaseDistCodeID       INT NOT NULL," +
          System.Environment.NewLine + "    AllocatedAmount      MONEY," +
          System.Environment.NewLine + "    OrigBaseAmount       MONEY," +
          System.Environment.NewLine + "    AllocatedDiscAmount  MONEY," +
          System.Environment.NewLine + "    OrigDiscAmount       MONEY," +
          System.Environment.NewLine + "    IsContractLevel      BIT," +
          System.Environment.NewLine + "    OrigCovCopies        INT," +
          System.Environment.NewLine + "    AllocatedCovCopies   INT," +
          System.Environment.NewLine + "    EquipmentID          INT," +
          System.Environment.NewLine + "    SCContractDetailID   INT NOT NULL," +
          System.Environment.NewLine + "    ParentItemID         INT," +
          System.Environment.NewLine + "    LocationID           INT" +
          System.Environment.NewLine + ")", this._Connection);
        // DetailID, BaseDistCodeID and SCContractDetailID are NOT NULL. Every insert therefore
        // supplies a non-NULL distribution code and contract detail, which is why the SELECT lists
        // wrap the code in ISNULL and take SCContractDetailID from columns already wrapped when
        // the source tables were built.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Distributes each overage-linked equipment base over that equipment's billing meters. The
        // share is 1 when MeterCount is 0 or 1. Otherwise it is group share times meter share.
        // Group share is CoveredCopies times AvgGroupRate over WeightedTotalCoveredCopies, or the
        // 1/EquipMeterGroupCount expression when that total is 0. Meter share is
        // ExpectedMonthlyVolume over the group volume from AI_EquipMGMeterCount, or 1/its meter
        // count when that volume is 0. Example: equipment base 50, group products 300 and 200, and
        // a meter expecting 80 of its group's 100. That meter gets 0.6 times 0.8 times 50 = 24.00.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_MeterBase2" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       g.BillingMeterGroupID," +
          System.Environment.NewLine + "       g.ContractMeterGroupID," +
          System.Environment.NewLine + "       bm.BillingEquipmentID," +
          System.Environment.NewLine + "       bm.BillingMeterID," +
          System.Environment.NewLine + "       bm.MeterID," +
          System.Environment.NewLine + "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," +
          System.Environment.NewLine + "       AllocatedAmount = ROUND((CASE WHEN ISNULL(d.MeterCount,0) = 0 THEN 1" +
          System.Environment.NewLine + "                                     ELSE CASE WHEN d.MeterCount = 1 THEN 1" +
          System.Environment.NewLine + "                                               ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * g.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" +
          System.Environment.NewLine + "                                                         ELSE (CASE WHEN ISNULL(d.EquipMeterGroupCount,0) = 0 THEN 1 ELSE (1/d.EquipMeterGroupCount) END) " +
          System.Environment.NewLine + "                                                    END * (CASE WHEN cn.ExpectedVolume = 0 THEN (CASE WHEN ISNULL(cn.MeterCount,0) = 0 THEN 1 ELSE (1.000000/CAST(cn.MeterCount AS DECIMAL(16,6))) END)" +
          System.Environment.NewLine + "                                                                ELSE ((bm.ExpectedMonthlyVolume)/(cn.ExpectedVolume))" +
          System.Environment.NewLine + "                                                           END)" +
          System.Environment.NewLine + "                                          END" +
          System.Environment.NewLine + "                                END) * d.BaseAmount,2)," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       g.CoveredCopies," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       bm.EquipmentID," +
          System.Environment.NewLine + "       d.SCContractDetailID," +
          System.Environment.NewLine + "       d.ParentItemID," +
          System.Environment.NewLine + "       d.LocationID" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipToDistribute d" +
          System.Environment.NewLine + "JOIN   SCBillingMeters             bm ON bm.BillingEquipmentID = d.BillingEquipmentID" +
          System.Environment.NewLine + "JOIN   SCContractDetails           cd ON bm.SCContractDetailID = cd.ContractDetailID" +
          System.Environment.NewLine + "JOIN   SCBillingMeterGroups        g  ON g.BillingMeterGroupID = bm.BillingMeterGroupID" +
          System.Environment.NewLine + "JOIN   AI_EquipMGMeterCount        cn ON cn.BillingEquipmentID = d.BillingEquipmentID" +
          System.Environment.NewLine + "                                     AND g.BillingMeterGroupID = cn.BillingMeterGroupID" +
          System.Environment.NewLine + "ORDER BY bm.BillingEquipmentID", this._Connection);
        // Only equipment with at least one billing meter whose group appears in
        // AI_EquipMGMeterCount gets rows here. The join to SCBillingMeterGroups has no
        // BillMeterGroupBaseAmount filter, but cn holds only qualifying groups, so base-rate
        // groups drop out through that join. The ORDER BY sorts by BillingEquipmentID only and
        // sets no particular meter first within one equipment.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Overage-linked equipment that received no meter rows, meaning no IsContractLevel 0 row
        // for its BillingEquipmentID, gets one row with the whole equipment BaseAmount and
        // IsContractLevel 1. The LEFT JOIN to SCBillingEquipments, combined with e.InvoiceID IS
        // NOT NULL, behaves as an inner join that keeps only ContractDetailTypeID 1 equipment.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_MeterBase2" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       NULL AS BillingMeterGroupID," +
          System.Environment.NewLine + "       NULL AS ContractMeterGroupID," +
          System.Environment.NewLine + "       e.BillingEquipmentID," +
          System.Environment.NewLine + "       NULL AS BillingMeterID," +
          System.Environment.NewLine + "       NULL AS MeterID," +
          System.Environment.NewLine + "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       1," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       e.EquipmentID," +
          System.Environment.NewLine + "       d.SCContractDetailID," +
          System.Environment.NewLine + "\t    d.ParentItemID," +
          System.Environment.NewLine + "       d.LocationID" +
          System.Environment.NewLine + "FROM      AI_AccrualEquipToDistribute d" +
          System.Environment.NewLine + "LEFT JOIN AI_MeterBase2               b ON b.BillingEquipmentID = d.BillingEquipmentID" +
          System.Environment.NewLine + "                                       AND b.IsContractLevel = 0" +
          System.Environment.NewLine + "LEFT JOIN SCBillingEquipments         e ON e.BillingEquipmentID = d.BillingEquipmentID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   e.InvoiceID IS NOT NULL" +
          System.Environment.NewLine + "AND   e.ContractDetailTypeID = 1", this._Connection);
        // After this, every row of AI_AccrualEquipToDistribute is represented in AI_MeterBase2,
        // either by meter rows or by a single equipment row. The next SELECT INTO skips any
        // accrual equipment that already has rows here.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Starts the equipment path for SumIndividualbaseRates = 1 accruals that the overage path
        // did not cover. AI_AccrualEquipBaseToDistribute, created by SELECT INTO, takes each
        // ContractDetailTypeID 1 accrual equipment in the window that has no AI_MeterBase2 row for
        // the same accrual, detail, equipment and SCContractDetailID. Weights come from the
        // contract detail's meters and contract meter groups, with AvgGroupRate averaged from
        // SCContractMeterGroupOverages. The existence test compares SCContractDetailID by
        // equality, so an accrual equipment with NULL there never finds a match and is always
        // taken here. DetailInstance is kept for the last fallback's match.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT ac.AccrualID," +
          System.Environment.NewLine + "       ac.ContractDetailID," +
          System.Environment.NewLine + "       ac.ContractID," +
          System.Environment.NewLine + "       e.EquipmentID," +
          System.Environment.NewLine + "       e.EquipmentDetailID," +
          System.Environment.NewLine + "       e.LocationID," +
          System.Environment.NewLine + "       e.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       ISNULL(e.SCContractDetailID, 0) AS SCContractDetailID," +
          System.Environment.NewLine + "       e.SCContractDetailInstance AS DetailInstance," +
          System.Environment.NewLine + "       e.DistCodeID," +
          System.Environment.NewLine + "       ac.BaseFromDate," +
          System.Environment.NewLine + "       ac.BaseToDate," +
          System.Environment.NewLine + "       e.BaseAmount," +
          System.Environment.NewLine + "       EquipMeterGroupCount = 0," +
          System.Environment.NewLine + "       EquipTotalMGCoveredCopies = 0," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = SUM(ISNULL(av.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," +
          System.Environment.NewLine + "       AvgRate = AVG(ISNULL(av.AvgGroupRate,0))," +
          System.Environment.NewLine + "       EquipCount = COUNT(e.AccrualID)," +
          System.Environment.NewLine + "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," +
          System.Environment.NewLine + "       MeterCount = 0," +
          System.Environment.NewLine + "       HasExpValues = 1," +
          System.Environment.NewLine + "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))" +
          System.Environment.NewLine + "INTO   dbo.AI_AccrualEquipBaseToDistribute" +
          System.Environment.NewLine + "FROM      SCAccrualContracts     ac" +
          System.Environment.NewLine + "JOIN      SCAccrualEquipments    e  ON e.AccrualID = ac.AccrualID" +
          System.Environment.NewLine + "LEFT JOIN SCContractDetails      d  ON d.ContractDetailID = e.ContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN SCContractDetailMeters dm ON dm.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN SCContractMeterGroups  mg ON mg.ContractMeterGroupID = dm.ContractMeterGroupID" +
          System.Environment.NewLine + "                                   AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                   AvgGroupRate = AVG(Rate)" +
          System.Environment.NewLine + "            FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "            GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "          )                      av ON av.ContractMeterGroupID = mg.ContractMeterGroupID" +
          System.Environment.NewLine + "LEFT JOIN AI_MeterBase2          b  ON b.AccrualID = e.AccrualID" +
          System.Environment.NewLine + "                                   AND b.ContractDetailID = e.ContractDetailID" +
          System.Environment.NewLine + "                                   AND b.EquipmentID = e.EquipmentID" +
          System.Environment.NewLine + "                                   AND b.SCContractDetailID = e.SCContractDetailID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "AND   ac.SumIndividualbaseRates = 1" +
          System.Environment.NewLine + "AND   ac.CreateDate >  " + fromDateFormatted +  
          System.Environment.NewLine + "AND   ac.CreateDate <= " + toDateFormatted +  
          System.Environment.NewLine + "GROUP BY ac.AccrualID, ac.ContractDetailID, ac.ContractID, e.EquipmentID, e.EquipmentDetailID, e.LocationID, e.ItemID, e.SCContractDetailID, e.SCContractDetailInstance, e.DistCodeID, ac.BaseFromDate, ac.BaseToDate, e.BaseAmount", this._Connection);
        // Rows are grouped per accrual, detail, equipment, equipment detail, location, item,
        // SCContractDetailID, detail instance and DistCodeID. EquipCount therefore counts joined
        // meter rows rather than distinct equipment: an equipment whose detail has four meters
        // counts 4, and one with none counts 1.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Overwrites the weights per contract detail and contract. It uses distinct combinations
        // of detail, group, rate and copies, treating missing rates and copies as 0. It matches d
        // on SCContractDetailID, the detail the equipment belongs to, not on the accrual's
        // ContractDetailID. Example: a detail whose meters use groups with products 150 and 50
        // gets EquipWeightedCoveredCopies 200 and EquipMeterGroupCount 2.
        sqlCmd = new System.Data.SqlClient.SqlCommand("UPDATE d" +
          System.Environment.NewLine + "SET    EquipMeterGroupCount = v.EquipMeterGroupCount," +
          System.Environment.NewLine + "       AvgRate = v.EquipAvgGroupRate," +
          System.Environment.NewLine + "       WeightedTotalCoveredCopies = v.EquipWeightedCoveredCopies," +
          System.Environment.NewLine + "       EquipTotalMGCoveredCopies = v.EquipTotalMGCoveredCopies" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipBaseToDistribute d" +
          System.Environment.NewLine + "JOIN   ( SELECT j.ContractDetailID," +
          System.Environment.NewLine + "                j.ContractID," +
          System.Environment.NewLine + "                EquipMeterGroupCount       = COUNT(j.ContractMeterGroupID)," +
          System.Environment.NewLine + "                EquipAvgGroupRate          = AVG(ISNULL(j.AvgGroupRate,0.0))," +
          System.Environment.NewLine + "                EquipTotalMGCoveredCopies  = SUM(ISNULL(j.CoveredCopies,0))," +
          System.Environment.NewLine + "                EquipWeightedCoveredCopies = SUM(ISNULL((j.AvgGroupRate * j.CoveredCopies),0.0))" +
          System.Environment.NewLine + "         FROM   ( SELECT DISTINCT e.ContractDetailID," +
          System.Environment.NewLine + "                                  e.ContractID," +
          System.Environment.NewLine + "                                  g.ContractMeterGroupID," +
          System.Environment.NewLine + "                                  av.AvgGroupRate," +
          System.Environment.NewLine + "                                  g.CoveredCopies" +
          System.Environment.NewLine + "                  FROM      SCContractDetailMeters m" +
          System.Environment.NewLine + "                  JOIN      SCContractDetails      e ON e.ContractDetailID = m.ContractDetailID" +
          System.Environment.NewLine + "                  JOIN      SCContractMeterGroups  g ON g.ContractMeterGroupID = m.ContractMeterGroupID" +
          System.Environment.NewLine + "                                                    AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "                  LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                                     AVG(ISNULL(Rate,0.0)) AS AvgGroupRate" +
          System.Environment.NewLine + "                              FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "                              GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "                            ) av ON av.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "                ) j GROUP BY j.ContractDetailID,j.ContractID" +
          System.Environment.NewLine + "       )                               v ON v.ContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "                                        AND v.ContractID = d.ContractID", this._Connection);
        // Rows whose SCContractDetailID has no qualifying meters are not matched. They keep
        // EquipMeterGroupCount 0 and the insert's weights, and because that insert's LEFT JOINs
        // gave them NULL groups, their WeightedTotalCoveredCopies is 0.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_EquipMGMeterCount2 is the contract-side counterpart of AI_EquipMGMeterCount. Per
        // contract detail, contract and contract meter group, it stores the meter count and summed
        // expected volume that serve as the denominator of each meter's share. COUNT(*) counts
        // meter rows. DISTINCT collapses repeats from several d rows on the same detail.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT DISTINCT d.SCContractDetailID," +
          System.Environment.NewLine + "                d.ContractID," +
          System.Environment.NewLine + "                v.ContractMeterGroupID," +
          System.Environment.NewLine + "                v.MeterCount," +
          System.Environment.NewLine + "                v.ExpectedVolume," +
          System.Environment.NewLine + "                HasExpValues = (CASE WHEN v.ExpectedVolume = 0 THEN 0 ELSE 1 END)," +
          System.Environment.NewLine + "                AllocatedAmount = 0.000000" +
          System.Environment.NewLine + "INTO   dbo.AI_EquipMGMeterCount2" +
          System.Environment.NewLine + "FROM   AI_AccrualEquipBaseToDistribute d" +
          System.Environment.NewLine + "JOIN   ( SELECT e.ContractDetailID," +
          System.Environment.NewLine + "                e.ContractID," +
          System.Environment.NewLine + "                g.ContractMeterGroupID," +
          System.Environment.NewLine + "                MeterCount = COUNT(*)," +
          System.Environment.NewLine + "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)" +
          System.Environment.NewLine + "         FROM   SCContractDetailMeters m" +
          System.Environment.NewLine + "         JOIN   SCContractDetails      e ON e.ContractDetailID = m.ContractDetailID" +
          System.Environment.NewLine + "         JOIN   SCContractMeterGroups  g ON g.ContractMeterGroupID = m.ContractMeterGroupID" +
          System.Environment.NewLine + "                                        AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "         GROUP BY e.ContractDetailID, e.ContractID,g.ContractMeterGroupID" +
          System.Environment.NewLine + "       ) v ON v.ContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "          AND v.ContractID = d.ContractID", this._Connection);
        // Example: a contract detail with meters expecting 70 and 30 in one group yields a row
        // with MeterCount 2 and ExpectedVolume 100. In the allocation insert those meters then get
        // 0.7 and 0.3 of the group's share.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Sets MeterCount to the number of meters in qualifying groups on the equipment's contract
        // detail, and ExpectedVolume to their volume, with NULL treated as 0. HasExpValues follows
        // the MIN rule, so one zero-volume meter makes it 0. Unmatched rows keep MeterCount 0.
        sqlCmd = new System.Data.SqlClient.SqlCommand("UPDATE d" +
          System.Environment.NewLine + "SET    ExpectedVolume = v.ExpectedVolume," +
          System.Environment.NewLine + "       MeterCount = v.Cnt," +
          System.Environment.NewLine + "       HasExpValues = v.HasExpValues," +
          System.Environment.NewLine + "       AvgMeterRate = v.AvgMeterRate" +
          System.Environment.NewLine + "FROM            AI_AccrualEquipBaseToDistribute d" +
          System.Environment.NewLine + "JOIN            ( SELECT mg.ContractID," +
          System.Environment.NewLine + "                         d.ContractDetailID," +
          System.Environment.NewLine + "                         ExpectedVolume = SUM(ISNULL(m.ExpectedMonthlyVolume,0.0))," +
          System.Environment.NewLine + "                         AvgMeterRate   = AVG(ISNULL(av.AvgGroupRate,0.0))," +
          System.Environment.NewLine + "                         Cnt            = COUNT(mg.ContractMeterGroupID)," +
          System.Environment.NewLine + "                         HasExpValues   = MIN(CASE WHEN ExpectedMonthlyVolume = 0 THEN 0 ELSE 1 END)" +
          System.Environment.NewLine + "                  FROM      SCContractDetailMeters m" +
          System.Environment.NewLine + "                  JOIN      SCContractDetails      d  ON d.ContractDetailID = m.ContractDetailID" +
          System.Environment.NewLine + "                  JOIN      SCContractMeterGroups  mg ON mg.ContractMeterGroupID = m.ContractMeterGroupID" +
          System.Environment.NewLine + "                                                     AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "                  LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                                     AvgGroupRate = AVG(ISNULL(Rate,0.0))" +
          System.Environment.NewLine + "                              FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "                              GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "                            )                      av ON av.ContractMeterGroupID = mg.ContractMeterGroupID" +
          System.Environment.NewLine + "                  GROUP BY mg.ContractID, d.ContractDetailID" +
          System.Environment.NewLine + "                ) v ON v.ContractID = d.ContractID" +
          System.Environment.NewLine + "                   AND v.ContractDetailID = d.SCContractDetailID", this._Connection);
        // The join uses both ContractID and SCContractDetailID, so two accrual equipment rows on
        // the same contract detail get identical totals. Each then splits its own BaseAmount by
        // the same shares.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Distributes non-overage equipment bases over contract detail meters, using the same
        // share rules as the billing-side insert. It writes g.ContractMeterGroupID into both meter
        // group columns and cd.ContractDetailID into the BillingEquipmentID column. g, bm and cn
        // are LEFT JOINs, so a detail with no qualifying group still yields one row. With
        // MeterCount 0, that row's share is 1 and it takes the full equipment base. g lists groups
        // only for contracts in d, through the join to f. Rows already in AI_MeterBase2 for the
        // same accrual, detail, SCContractDetailID and contract are skipped.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_MeterBase2" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       g.ContractMeterGroupID," +
          System.Environment.NewLine + "       g.ContractMeterGroupID," +
          System.Environment.NewLine + "       cd.ContractDetailID," +
          System.Environment.NewLine + "       BillingMeterID = NULL," +
          System.Environment.NewLine + "       bm.MeterID," +
          System.Environment.NewLine + "       ISNULL(d.DistCodeID,0) AS BaseDistCodeID," +
          System.Environment.NewLine + "       AllocatedAmount = ROUND(CASE WHEN ISNULL(d.MeterCount,0) = 0 THEN 1" +
          System.Environment.NewLine + "                                    ELSE CASE WHEN d.MeterCount = 1 THEN 1" +
          System.Environment.NewLine + "                                              ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * av.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" +
          System.Environment.NewLine + "                                                        ELSE (CASE WHEN ISNULL(d.EquipMeterGroupCount,0) = 0 THEN 1" +
          System.Environment.NewLine + "                                                                   ELSE (1/d.EquipMeterGroupCount)" +
          System.Environment.NewLine + "                                                              END)" +
          System.Environment.NewLine + "                                                   END * (CASE WHEN ISNULL(cn.ExpectedVolume,0) = 0 THEN (CASE WHEN ISNULL(cn.MeterCount,0) = 0 THEN 1" +
          System.Environment.NewLine + "                                                                                                               ELSE (1.000000/CAST(cn.MeterCount AS DECIMAL(16,6)))" +
          System.Environment.NewLine + "                                                                                                          END)" +
          System.Environment.NewLine + "                                                               ELSE ((bm.ExpectedMonthlyVolume)/(cn.ExpectedVolume))" +
          System.Environment.NewLine + "                                                          END)" +
          System.Environment.NewLine + "                                         END" +
          System.Environment.NewLine + "                               END * d.BaseAmount, 2)," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       g.CoveredCopies," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       cd.EquipmentID," +
          System.Environment.NewLine + "       d.SCContractDetailID," +
          System.Environment.NewLine + "       d.ParentItemID," +
          System.Environment.NewLine + "       d.LocationID" +
          System.Environment.NewLine + "FROM      AI_AccrualEquipBaseToDistribute d" +
          System.Environment.NewLine + "JOIN      SCContractDetails               cd ON cd.ContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT DISTINCT mg.ContractID," +
          System.Environment.NewLine + "                            dm.ContractMeterGroupID," +
          System.Environment.NewLine + "                            dm.ContractDetailID," +
          System.Environment.NewLine + "                            mg.CoveredCopies" +
          System.Environment.NewLine + "            FROM   SCContractDetailMeters          dm" +
          System.Environment.NewLine + "            JOIN   SCContractDetails               d  ON d.ContractDetailID = dm.ContractDetailID" +
          System.Environment.NewLine + "            JOIN   SCContractMeterGroups           mg ON mg.ContractMeterGroupID = dm.ContractMeterGroupID" +
          System.Environment.NewLine + "                                                     AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" +
          System.Environment.NewLine + "            JOIN   AI_AccrualEquipBaseToDistribute f  ON f.ContractID = mg.ContractID" +
          System.Environment.NewLine + "          )                               g  ON g.ContractID= d.ContractID" +
          System.Environment.NewLine + "                                            AND g.ContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN ( SELECT ContractMeterGroupID," +
          System.Environment.NewLine + "                   AvgGroupRate = AVG(Rate)" +
          System.Environment.NewLine + "            FROM   SCContractMeterGroupOverages" +
          System.Environment.NewLine + "            GROUP BY ContractMeterGroupID" +
          System.Environment.NewLine + "          )                               av ON av.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "LEFT JOIN SCContractDetailMeters          bm ON bm.ContractMeterGroupID = g.ContractMeterGroupID" +
          System.Environment.NewLine + "                                            AND g.ContractDetailID = bm.ContractDetailID" +
          System.Environment.NewLine + "LEFT JOIN AI_EquipMGMeterCount2           cn ON cn.SCContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "                                            AND cn.ContractID = d.ContractID" +
          System.Environment.NewLine + "                                            AND g.ContractMeterGroupID = cn.ContractMeterGroupID" +
          System.Environment.NewLine + "LEFT JOIN AI_MeterBase2                   b  ON b.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "                                            AND b.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "                                            AND b.SCContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "                                            AND b.ContractID = d.ContractID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "ORDER BY d.AccrualID,d.ContractDetailID", this._Connection);
        // The ORDER BY sorts only by accrual and detail, so it puts no particular meter first
        // within an equipment for the rounding step.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Last equipment fallback. A row of AI_AccrualEquipBaseToDistribute whose
        // SCContractDetailID matches no SCContractDetails row (e.ContractID IS NULL), and which
        // has no AI_MeterBase2 row, gets the whole equipment base. In the existence test, a NULL
        // EquipmentID or SCContractDetailID on b counts as a match through ISNULL. b's
        // SCContractDetailID is compared with d.DetailInstance rather than with
        // d.SCContractDetailID.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_MeterBase2" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       d.AccrualID," +
          System.Environment.NewLine + "       d.ContractID," +
          System.Environment.NewLine + "       d.ContractDetailID," +
          System.Environment.NewLine + "       BillingMeterGroupID = NULL," +
          System.Environment.NewLine + "       ContractMeterGroupID = NULL," +
          System.Environment.NewLine + "       BillingEquipmentID = NULL," +
          System.Environment.NewLine + "       BillingMeterID = NULL," +
          System.Environment.NewLine + "       MeterID = NULL," +
          System.Environment.NewLine + "       ISNULL(d.DistCodeID,0) AS BaseDistCodeID, " +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       d.BaseAmount," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       0," +
          System.Environment.NewLine + "       d.EquipmentID," +
          System.Environment.NewLine + "       d.SCContractDetailID," +
          System.Environment.NewLine + "       d.ParentItemID," +
          System.Environment.NewLine + "       d.LocationID" +
          System.Environment.NewLine + "FROM      AI_AccrualEquipBaseToDistribute d" +
          System.Environment.NewLine + "LEFT JOIN AI_MeterBase2                   b ON b.AccrualID = d.AccrualID" +
          System.Environment.NewLine + "                                           AND b.ContractDetailID = d.ContractDetailID" +
          System.Environment.NewLine + "                                           AND ISNULL(b.EquipmentID,d.EquipmentID) = d.EquipmentID" +
          System.Environment.NewLine + "                                           AND ISNULL(b.SCContractDetailID,d.SCContractDetailID) = d.DetailInstance" +
          System.Environment.NewLine + "LEFT JOIN SCContractDetails               e ON e.ContractDetailID = d.SCContractDetailID" +
          System.Environment.NewLine + "WHERE b.AccrualID IS NULL" +
          System.Environment.NewLine + "AND   e.ContractID IS NULL", this._Connection);
        // These two inserts split AI_AccrualEquipBaseToDistribute by whether SCContractDetailID
        // exists in SCContractDetails. Rows that are found go through the contract-meter insert,
        // whose LEFT JOINs yield at least one row each. Rows that are not found come here.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Numbers AI_MeterBase2 rows 1, 2, 3 and so on within each accrual, detail, equipment and
        // SCContractDetailID, by the same RowID + 1 − MIN(RowID) rule as before. The join compares
        // EquipmentID by equality, so rows with a NULL EquipmentID match nothing and keep DetailID
        // 0.
        sqlCmd = new System.Data.SqlClient.SqlCommand("UPDATE mb" +
          System.Environment.NewLine + "SET    DetailID = (RowID + 1) - MinRowID" +
          System.Environment.NewLine + "FROM   AI_MeterBase2 mb" +
          System.Environment.NewLine + "JOIN   ( SELECT d.AccrualID," +
          System.Environment.NewLine + "                d.ContractDetailID," +
          System.Environment.NewLine + "                d.EquipmentID," +
          System.Environment.NewLine + "                d.SCContractDetailID," +
          System.Environment.NewLine + "                MinRowID = MIN(RowID)" +
          System.Environment.NewLine + "         FROM   AI_MeterBase2 d " +
          System.Environment.NewLine + "         GROUP BY d.AccrualID,d.ContractDetailID,d.EquipmentID,d.SCContractDetailID" +
          System.Environment.NewLine + "       ) dmb ON dmb.AccrualID = mb.AccrualID" +
          System.Environment.NewLine + "            AND dmb.ContractDetailID = mb.ContractDetailID" +
          System.Environment.NewLine + "            AND dmb.EquipmentID = mb.EquipmentID" +
          System.Environment.NewLine + "            AND dmb.SCContractDetailID = mb.SCContractDetailID", this._Connection);
        // Example: rows at RowIDs 40 and 41 for one equipment become DetailID 1 and 2, while a row
        // at RowID 42 for another equipment becomes DetailID 1 within its own group.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // This command is one batch. #TempAI_MeterBase2MinDetailID first stores the summed
        // AllocatedAmount and lowest DetailID per accrual, detail, equipment and
        // SCContractDetailID. The first row of each group then absorbs the difference from the
        // equipment BaseAmount, once against AI_AccrualEquipToDistribute and once against
        // AI_AccrualEquipBaseToDistribute, and the # table is dropped. Example: three rows of
        // 16.67 against a base of 50 sum to 50.01, so the first becomes 16.66. Groups whose
        // EquipmentID is NULL cannot satisfy the equality joins and are not adjusted.
        sqlCmd = new System.Data.SqlClient.SqlCommand("SELECT SUMAmount = SUM(AllocatedAmount)," +
          System.Environment.NewLine + "                d.AccrualID," +
          System.Environment.NewLine + "                d.ContractDetailID," +
          System.Environment.NewLine + "                d.EquipmentID," +
          System.Environment.NewLine + "                d.SCContractDetailID," +
          System.Environment.NewLine + "                MinDetailID = MIN(DetailID)" +
          System.Environment.NewLine + "         INTO #TempAI_MeterBase2MinDetailID" +
          System.Environment.NewLine + "         FROM   AI_MeterBase2 d " +
          System.Environment.NewLine + "         GROUP BY d.AccrualID,d.ContractDetailID,d.EquipmentID,d.SCContractDetailID" +
          System.Environment.NewLine + "UPDATE bo" +
          System.Environment.NewLine + "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" +
          System.Environment.NewLine + "FROM   AI_MeterBase2 bo" +
          System.Environment.NewLine + "JOIN   AI_AccrualEquipToDistribute d  ON d.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                     AND d.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                     AND d.EquipmentID = bo.EquipmentID" +
          System.Environment.NewLine + "                                     AND d.SCContractDetailID = bo.SCContractDetailID" +
          System.Environment.NewLine + "JOIN   #TempAI_MeterBase2MinDetailID sm ON sm.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                     AND sm.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                     AND sm.EquipmentID = bo.EquipmentID" +
          System.Environment.NewLine + "                                     AND sm.SCContractDetailID = bo.SCContractDetailID" +
          System.Environment.NewLine + "WHERE sm.SUMAmount <> d.BaseAmount" +
          System.Environment.NewLine + "AND   sm.MinDetailID = bo.DetailID" +
          System.Environment.NewLine + "UPDATE bo" +
          System.Environment.NewLine + "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" +
          System.Environment.NewLine + "FROM AI_MeterBase2                   bo" +
          System.Environment.NewLine + "JOIN AI_AccrualEquipBaseToDistribute d  ON d.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                       AND d.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                       AND d.EquipmentID = bo.EquipmentID" +
          System.Environment.NewLine + "                                       AND d.SCContractDetailID = bo.SCContractDetailID" +
          System.Environment.NewLine + "JOIN #TempAI_MeterBase2MinDetailID sm ON sm.AccrualID = bo.AccrualID" +
          System.Environment.NewLine + "                                       AND sm.ContractDetailID = bo.ContractDetailID" +
          System.Environment.NewLine + "                                       AND sm.EquipmentID = bo.EquipmentID" +
          System.Environment.NewLine + "                                      AND sm.SCContractDetailID = bo.SCContractDetailID" +
          System.Environment.NewLine + "WHERE sm.SUMAmount <> d.BaseAmount" +
          System.Environment.NewLine + "AND   sm.MinDetailID = bo.DetailID" +
          System.Environment.NewLine + "DROP TABLE #TempAI_MeterBase2MinDetailID", this._Connection);
        // After this batch, a group's AllocatedAmount values add up to its equipment BaseAmount
        // whenever the group matched a distribute table on all four keys. The base-line split
        // below works from these amounts.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_AccrualContractBases is the final breakdown that the ledger inserts read. Each
        // distributed amount is split over the accrual's base lines and carries branch, division,
        // balance sheet group, GLID and DeptID. OrigBases and OrigDiscBases hold the base line's
        // own amounts and serve as rounding targets. OrigAmount and OrigDiscAmount hold the meter
        // or equipment amount that was split. DetailBasesID names the base line: the
        // SCAccrualBases DetailID for levels 1 and 2, or the AI_ContAccrualBasesForMeterGroups
        // RowID for level 3.
        sqlCmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE dbo.AI_AccrualContractBases(" +
          System.Environment.NewLine + "    RowID               INT IDENTITY," +
          System.Environment.NewLine + "    DetailID            INT NOT NULL DEFAULT 0, " +
          System.Environment.NewLine + "    AccrualID           INT NULL," +
          System.Environment.NewLine + "    ContractDetailID    INT NULL," +
          System.Environment.NewLine + "    DetailBasesID       INT NULL," +
          System.Environment.NewLine + "    BaseLevel           INT NULL," +
          System.Environment.NewLine + "    OrigBases           MONEY NULL," +
          System.Environment.NewLine + "    ContractID          INT NULL, " +
          System.Environment.NewLine + "    EquipmentID         INT NULL," +
          System.Environment.NewLine + "    EquipmentDetailID   INT NULL," +
          System.Environment.NewLine + "    LocationID          INT NULL," +
          System.Environment.NewLine + "    ParentItemID        INT NULL," +
          System.Environment.NewLine + "    SCContractDetailID  INT NULL," +
          System.Environment.NewLine + "    BillingMeterID      INT NULL," +
          System.Environment.NewLine + "    MeterID             INT NULL," +
          System.Environment.NewLine + "    BranchID            INT NOT NULL," +
          System.Environment.NewLine + "    DivisionID          INT NOT NULL," +
          System.Environment.NewLine + "    BalanceSheetGroupID INT NOT NULL," +
          System.Environment.NewLine + "    BaseDistCodeID      INT NOT NULL, " +
          System.Environment.NewLine + "    AllocatedAmount     MONEY NULL," +
          System.Environment.NewLine + "    OrigAmount          MONEY NULL," +
          System.Environment.NewLine + "    GLID                INT NULL," +
          System.Environment.NewLine + "    AllocatedDiscAmount MONEY NULL," +
          System.Environment.NewLine + "    OrigDiscAmount      MONEY NULL," +
          System.Environment.NewLine + "    OrigDiscBases       MONEY NULL," +
          System.Environment.NewLine + "    DiscGLID            INT NULL," +
          System.Environment.NewLine + "    DeptID              INT NULL" +
          System.Environment.NewLine + ")", this._Connection);
        // BranchID, DivisionID, BalanceSheetGroupID and BaseDistCodeID are NOT NULL, so every base
        // line feeding this table has to carry them. The ledger inserts copy branch, division and
        // balance sheet group straight from here.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Splits each equipment-level row of AI_MeterBase2 over the level 1 and 2 base lines of
        // its accrual detail that have the same DistCodeID. Each line gets a share proportional to
        // its Amount: ROUND(bb.Amount / d.Amt times AllocatedAmount, 2). Example: a meter row of
        // 24 against lines of 300 and 100 (Amt 400) gives 18.00 and 6.00. When the lines total 0,
        // each line receives the full AllocatedAmount instead. Discount columns are 0.
        // BaseDistCodeID is written as 0, whatever the source code was.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_AccrualContractBases (DetailID, AccrualID, ContractDetailID, DetailBasesID, BaseLevel," +
          System.Environment.NewLine + "                                     OrigBases, ContractID, EquipmentID, EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BillingMeterID," +
          System.Environment.NewLine + "                                     MeterID, BranchID, DivisionID, BalanceSheetGroupID, BaseDistCodeID, " +
          System.Environment.NewLine + "                                     AllocatedAmount, OrigAmount, GLID, AllocatedDiscAmount, OrigDiscAmount, OrigDiscBases, DiscGLID, DeptID)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       b.AccrualID," +
          System.Environment.NewLine + "       b.ContractDetailID," +
          System.Environment.NewLine + "       bb.DetailID," +
          System.Environment.NewLine + "       bb.BaseLevel," +
          System.Environment.NewLine + "       bb.Amount," +
          System.Environment.NewLine + "       b.ContractID," +
          System.Environment.NewLine + "       b.EquipmentID," +
          System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
          System.Environment.NewLine + "       b.LocationID," +
          System.Environment.NewLine + "       b.ParentItemID," +
          System.Environment.NewLine + "       b.SCContractDetailID," +
          System.Environment.NewLine + "       b.BillingMeterID," +
          System.Environment.NewLine + "       b.MeterID," +
          System.Environment.NewLine + "       bb.BranchID," +
          System.Environment.NewLine + "       bb.DivisionID," +
          System.Environment.NewLine + "       bb.BalanceSheetGroupID," +
          System.Environment.NewLine + "       DistCodeID = 0," +
          System.Environment.NewLine + "       AllocatedAmount = CASE WHEN ISNULL(d.Amt,0) = 0 THEN b.AllocatedAmount ELSE ROUND((bb.Amount/d.Amt) * b.AllocatedAmount,2) END," +
          System.Environment.NewLine + "       b.AllocatedAmount," +
          System.Environment.NewLine + "       bb.BillingGLID," +
          System.Environment.NewLine + "       0.0 AS AllocatedDiscAmount," +
          System.Environment.NewLine + "       0.0 AS OrigDiscAmount," +
          System.Environment.NewLine + "       0.0 AS OrigDiscBases," +
          System.Environment.NewLine + "       NULL AS DiscGLID," +
          System.Environment.NewLine + "       bb.BillingDeptID" +
          System.Environment.NewLine + "FROM   AI_MeterBase2  b" +
          System.Environment.NewLine + "JOIN   SCAccrualBases bb ON bb.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                        AND bb.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                        AND bb.DistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "                        AND bb.BaseLevel IN (1,2)" +
          System.Environment.NewLine + "JOIN ( SELECT ab.AccrualID," +
          System.Environment.NewLine + "              ab.ContractDetailID," +
          System.Environment.NewLine + "              ab.DistCodeID," +
          System.Environment.NewLine + "              Amt = SUM(ab.Amount)" +
          System.Environment.NewLine + "       FROM   SCAccrualBases    ab" +
          System.Environment.NewLine + "       WHERE BaseLevel IN (1,2)" +
          System.Environment.NewLine + "       GROUP BY ab.AccrualID,ab.ContractDetailID,ab.DistCodeID" +
          System.Environment.NewLine + "     )                d ON d.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                       AND d.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                       AND d.DistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "ORDER BY b.AccrualID,b.ContractDetailID,bb.DetailID,bb.BillingGLID,bb.BillingDeptID,b.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID,b.AllocatedAmount DESC,b.EquipmentID,b.SCContractDetailID", this._Connection);
        // The ORDER BY puts the largest AllocatedAmount first within each base line and GL
        // combination. That row takes the lowest RowID and, later, the rounding difference.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // AI_ContAccrualBasesForMeterGroups holds level-3 base lines merged per accrual, detail,
        // branch, division, balance sheet group, DistCodeID, GL and department. Its RowID becomes
        // the DetailBasesID of the meter group rows below. Distribution is the smallest
        // Distribution among the merged lines, and Amount is their total.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Aggregate accrual bases for meter group base rate accruals since they are broken out by meter group and we don't retain the meter group reference" +
          System.Environment.NewLine + "CREATE TABLE dbo.AI_ContAccrualBasesForMeterGroups(" +
          System.Environment.NewLine + "\tRowID INT IDENTITY(1,1) NOT NULL," +
          System.Environment.NewLine + "\tAccrualID INT NOT NULL," +
          System.Environment.NewLine + "\tContractDetailID INT NOT NULL," +
          System.Environment.NewLine + "\tBranchID INT NOT NULL," +
          System.Environment.NewLine + "\tDivisionID INT NOT NULL," +
          System.Environment.NewLine + "\tBalanceSheetGroupID INT NOT NULL," +
          System.Environment.NewLine + "\tDistCodeID INT NOT NULL," +
          System.Environment.NewLine + "\tBillingGLID INT NOT NULL," +
          System.Environment.NewLine + "\tBillingDeptID INT NULL," +
          System.Environment.NewLine + "\tDistribution DECIMAL(18,6) NOT NULL," +
          System.Environment.NewLine + "\tAmount MONEY NOT NULL" +
          System.Environment.NewLine + ")", this._Connection);
        // Passes a literal 100 in the timeout position, like the earlier volume table.
        this.ExecuteNonQuery(sqlCmd, 100);

        // Only accruals listed in AI_AccrualIDs are merged, so that table has to be filled before
        // this statement runs. The INSERT names no columns, so the values follow the table's
        // column order after RowID.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_ContAccrualBasesForMeterGroups" +
          System.Environment.NewLine + "SELECT ab.AccrualID," +
          System.Environment.NewLine + "       ab.ContractDetailID," +
          System.Environment.NewLine + "       ab.BranchID," +
          System.Environment.NewLine + "       ab.DivisionID," +
          System.Environment.NewLine + "       ab.BalanceSheetGroupID," +
          System.Environment.NewLine + "       ab.DistCodeID," +
          System.Environment.NewLine + "       ab.BillingGLID," +
          System.Environment.NewLine + "       ab.BillingDeptID," +
          System.Environment.NewLine + "       MIN(ab.Distribution)," +
          System.Environment.NewLine + "       Amt = SUM(ab.Amount)" +
          System.Environment.NewLine + "FROM   SCAccrualBases ab" +
          System.Environment.NewLine + "JOIN   AI_AccrualIDs  ii ON ii.AccrualID = ab.AccrualID" +
          System.Environment.NewLine + "WHERE  ab.BaseLevel = 3" +
          System.Environment.NewLine + "GROUP BY ab.AccrualID,ab.ContractDetailID,ab.BranchID,ab.DivisionID,ab.BalanceSheetGroupID,ab.DistCodeID,ab.BillingGLID, ab.BillingDeptID", this._Connection);
        // Example: two level-3 lines that share accrual, detail, branch, division, group,
        // DistCodeID, GL and department, with Amounts 25 and 15 and Distributions 0.5 and 0.3,
        // merge into one row with Amount 40 and Distribution 0.3.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Adds one row per accrual meter and merged level-3 line whose DistCodeID matches the
        // meter's group, for ContractDetailTypeID 1 equipment matched on EquipmentDetailID.
        // AllocatedAmount = ROUND(Distribution times DistBaseAmount, 2): Distribution 0.25 on a
        // meter base of 40 gives 10.00. OrigBases is the merged line's Amount, so the rounding
        // pass makes the meter rows under one line add up to that Amount. BillingMeterID takes the
        // AccrualMeterID value. Discount columns are 0.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Populate AI_AccrualContractBases with meter group base rate records" +
          System.Environment.NewLine + "INSERT INTO AI_AccrualContractBases (DetailID, AccrualID, ContractDetailID, DetailBasesID, BaseLevel," +
          System.Environment.NewLine + "                                     OrigBases, ContractID, EquipmentID, EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BillingMeterID," +
          System.Environment.NewLine + "                                     MeterID, BranchID, DivisionID, BalanceSheetGroupID, BaseDistCodeID, " +
          System.Environment.NewLine + "                                     AllocatedAmount, OrigAmount, GLID,AllocatedDiscAmount, OrigDiscAmount, OrigDiscBases, DiscGLID,  DeptID)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       mg.AccrualID," +
          System.Environment.NewLine + "       mg.ContractDetailID," +
          System.Environment.NewLine + "       bb.RowID," +
          System.Environment.NewLine + "       3 AS BaseLevel," +
          System.Environment.NewLine + "       bb.Amount," +
          System.Environment.NewLine + "       c.ContractID," +
          System.Environment.NewLine + "       e.EquipmentID," +
          System.Environment.NewLine + "       e.EquipmentDetailID," +
          System.Environment.NewLine + "       e.LocationID," +
          System.Environment.NewLine + "       e.ItemID AS ParentItemID," +
          System.Environment.NewLine + "       e.SCContractDetailID," +
          System.Environment.NewLine + "       b.AccrualMeterID," +
          System.Environment.NewLine + "       b.MeterID," +
          System.Environment.NewLine + "       bb.BranchID," +
          System.Environment.NewLine + "       bb.DivisionID," +
          System.Environment.NewLine + "       bb.BalanceSheetGroupID," +
          System.Environment.NewLine + "       mg.DistCodeID," +
          System.Environment.NewLine + "       AllocatedAmount = ROUND(bb.Distribution * b.DistBaseAmount,2)," +
          System.Environment.NewLine + "       b.DistBaseAmount," +
          System.Environment.NewLine + "       bb.BillingGLID," +
          System.Environment.NewLine + "       0.0, 0.0, 0.0, NULL," +
          System.Environment.NewLine + "       bb.BillingDeptID" +
          System.Environment.NewLine + "FROM   SCAccrualMeters                   b" +
          System.Environment.NewLine + "JOIN   SCAccrualMeterGroups              mg ON mg.AccrualMeterGroupID = b.AccrualMeterGroupID" +
          System.Environment.NewLine + "JOIN   SCAccrualEquipments               e  ON e.AccrualID = mg.AccrualID" +
          System.Environment.NewLine + "                                           AND e.ContractDetailID = mg.ContractDetailID" +
          System.Environment.NewLine + "                                           AND e.EquipmentDetailID = b.EquipmentDetailID" +
          System.Environment.NewLine + "JOIN   SCAccrualContracts                c  ON c.AccrualID = mg.AccrualID" +
          System.Environment.NewLine + "                                           AND c.ContractDetailID = mg.ContractDetailID" +
          System.Environment.NewLine + "JOIN   AI_ContAccrualBasesForMeterGroups bb ON bb.AccrualID = mg.AccrualID" +
          System.Environment.NewLine + "                                           AND bb.ContractDetailID = mg.ContractDetailID" +
          System.Environment.NewLine + "                                           AND bb.DistCodeID = mg.DistCodeID" +
          System.Environment.NewLine + "WHERE  e.ContractDetailTypeID = 1" +
          System.Environment.NewLine + "ORDER BY mg.AccrualID,mg.ContractDetailID,bb.RowID,bb.BillingGLID,bb.BillingDeptID,c.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID, b.DistBaseAmount DESC, e.EquipmentID, e.EquipmentDetailID, b.AccrualMeterID", this._Connection);
        // Ordered by DistBaseAmount descending within each merged line, so the meter with the
        // largest base gets the lowest RowID and therefore the rounding difference.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Splits each contract-level row of AI_AccrualMeterBase over the level 1 and 2 base lines
        // that share its DistCodeID, the base by Amount and the discount by DiscAmount. Example: a
        // row with base 45 and discount 4.50, against lines of 30 and 70 with discounts 3 and 7,
        // gives 13.50/1.35 and 31.50/3.15. The divisor d sums SCAccrualBases for the accrual,
        // detail and DistCodeID with no BaseLevel filter. A zero divisor hands the full amount to
        // each line. Details whose lines total 0 for both base and discount are left out.
        sqlCmd = new System.Data.SqlClient.SqlCommand("INSERT INTO AI_AccrualContractBases (DetailID, AccrualID, ContractDetailID, DetailBasesID, BaseLevel," +
          System.Environment.NewLine + "                                     OrigBases, ContractID, EquipmentID, EquipmentDetailID, LocationID, ParentItemID, SCContractDetailID, BillingMeterID," +
          System.Environment.NewLine + "                                     MeterID, BranchID, DivisionID, BalanceSheetGroupID, BaseDistCodeID, " +
          System.Environment.NewLine + "                                     AllocatedAmount, OrigAmount, GLID,AllocatedDiscAmount, OrigDiscAmount, OrigDiscBases, DiscGLID,  DeptID)" +
          System.Environment.NewLine + "SELECT 0," +
          System.Environment.NewLine + "       b.AccrualID," +
          System.Environment.NewLine + "       b.ContractDetailID," +
          System.Environment.NewLine + "       bb.DetailID," +
          System.Environment.NewLine + "       bb.BaseLevel," +
          System.Environment.NewLine + "       bb.Amount," +
          System.Environment.NewLine + "       b.ContractID," +
          System.Environment.NewLine + "       b.EquipmentID," +
          System.Environment.NewLine + "       NULL AS EquipmentDetailID," +
          System.Environment.NewLine + "       b.LocationID," +
          System.Environment.NewLine + "       b.ParentItemID," +
          System.Environment.NewLine + "       ISNULL(b.SCContractDetailID,0) AS SCContractDetailID," +
          System.Environment.NewLine + "       b.BillingMeterID," +
          System.Environment.NewLine + "       b.MeterID," +
          System.Environment.NewLine + "       bb.BranchID," +
          System.Environment.NewLine + "       bb.DivisionID," +
          System.Environment.NewLine + "       bb.BalanceSheetGroupID," +
          System.Environment.NewLine + "       DistCodeID = 0," +
          System.Environment.NewLine + "       AllocatedAmount = CASE WHEN ISNULL(d.Amt,0) = 0 THEN b.AllocatedAmount ELSE ROUND((bb.Amount/d.Amt) * b.AllocatedAmount,2) END," +
          System.Environment.NewLine + "       b.AllocatedAmount," +
          System.Environment.NewLine + "       bb.BillingGLID," +
          System.Environment.NewLine + "       AllocatedDiscAmount = CASE WHEN ISNULL(d.DiscAmt,0) = 0 THEN b.AllocatedDiscAmount ELSE ROUND((bb.DiscAmount/d.DiscAmt) * b.AllocatedDiscAmount,2) END," +
          System.Environment.NewLine + "       b.AllocatedDiscAmount," +
          System.Environment.NewLine + "       bb.DiscAmount," +
          System.Environment.NewLine + "       bb.BillingDiscGLID," +
          System.Environment.NewLine + "       bb.BillingDeptID" +
          System.Environment.NewLine + "FROM   AI_AccrualMeterBase b" +
          System.Environment.NewLine + "JOIN   SCAccrualBases      bb ON bb.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                             AND bb.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                             AND bb.DistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "                             AND bb.BaseLevel IN (1,2)" +
          System.Environment.NewLine + "JOIN   ( SELECT AccrualID," +
          System.Environment.NewLine + "                ContractDetailID," +
          System.Environment.NewLine + "                DistCodeID," +
          System.Environment.NewLine + "                Amt = SUM(Amount)," +
          System.Environment.NewLine + "                DiscAmt = SUM(DiscAmount)" +
          System.Environment.NewLine + "         FROM   SCAccrualBases" +
          System.Environment.NewLine + "         GROUP BY AccrualID,ContractDetailID,DistCodeID" +
          System.Environment.NewLine + "       )                   d  ON d.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                             AND d.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                             AND d.DistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "WHERE  (d.Amt <> 0 OR d.DiscAmt <> 0.0)" +
          System.Environment.NewLine + "ORDER BY b.AccrualID,b.ContractDetailID,bb.DetailID,bb.BillingGLID,bb.BillingDeptID,b.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID, b.EquipmentID, b.EquipmentDetailID, b.BillingMeterID", this._Connection);
        // The WHERE is checked per joined row. A detail whose lines total 0 for base but not for
        // discount still gets rows, and each row's base allocation is the full AllocatedAmount
        // through the zero-divisor branch.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Numbers rows 1, 2, 3 and so on within each base line and GL combination. DeptID is
        // compared through ISNULL(...,0), so NULL departments group together. The other keys use
        // plain equality, so a row with a NULL AccrualID, ContractDetailID, DetailBasesID or GLID
        // keeps DetailID 0.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" +
          System.Environment.NewLine + "UPDATE b" +
          System.Environment.NewLine + "SET    DetailID = (RowID + 1) - MinRowID" +
          System.Environment.NewLine + "FROM AI_AccrualContractBases b" +
          System.Environment.NewLine + "JOIN ( SELECT AccrualID," +
          System.Environment.NewLine + "              ContractDetailID," +
          System.Environment.NewLine + "              BranchID," +
          System.Environment.NewLine + "              DivisionID," +
          System.Environment.NewLine + "              BalanceSheetGroupID," +
          System.Environment.NewLine + "              BaseDistCodeID," +
          System.Environment.NewLine + "              DetailBasesID," +
          System.Environment.NewLine + "              GLID," +
          System.Environment.NewLine + "              DeptID," +
          System.Environment.NewLine + "              MinRowID = MIN(RowID)" +
          System.Environment.NewLine + "       FROM AI_AccrualContractBases " +
          System.Environment.NewLine + "       GROUP BY AccrualID,ContractDetailID,DetailBasesID,BranchID,DivisionID,BalanceSheetGroupID,BaseDistCodeID,GLID,DeptID" +
          System.Environment.NewLine + "     )                       d ON d.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                              AND d.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                              AND d.BranchID = b.BranchID" +
          System.Environment.NewLine + "                              AND d.DivisionID = b.DivisionID" +
          System.Environment.NewLine + "                              AND d.BalanceSheetGroupID = b.BalanceSheetGroupID" +
          System.Environment.NewLine + "                              AND d.BaseDistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "                              AND d.DetailBasesID = b.DetailBasesID " +
          System.Environment.NewLine + "                              AND d.GLID = b.GLID" +
          System.Environment.NewLine + "                              AND ISNULL(d.DeptID,0) = ISNULL(b.DeptID,0)", this._Connection);
        // Example: rows at RowIDs 10, 11 and 12 under one base line and GL become DetailID 1, 2
        // and 3. The largest amount was inserted first, so it is DetailID 1.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Rounding pass over base lines. In each group, the row with the lowest DetailID absorbs
        // both differences: base against OrigBases and discount against OrigDiscBases. Example:
        // three rows of 33.33 under a line of 100 become 33.34, 33.33 and 33.33. With a discount
        // line of 10 split as 3.33 three times, the first discount becomes 3.34. A group whose
        // base already balances still gets its discount corrected, because either mismatch selects
        // the row, and the other correction is then zero.
        sqlCmd = new System.Data.SqlClient.SqlCommand("--Adjust for rounding for base amount" +
          System.Environment.NewLine + "UPDATE b" +
          System.Environment.NewLine + "SET    AllocatedAmount = b.AllocatedAmount - (d.SUMAmount - b.OrigBases)," +
          System.Environment.NewLine + "       AllocatedDiscAmount = b.AllocatedDiscAmount - (d.SUMDiscAmount - b.OrigDiscBases)" +
          System.Environment.NewLine + "FROM   AI_AccrualContractBases b" +
          System.Environment.NewLine + "JOIN   ( SELECT SUMAmount = SUM(ISNULL(AllocatedAmount, 0.0))," +
          System.Environment.NewLine + "                SUMDiscAmount = SUM(ISNULL(AllocatedDiscAmount, 0.0))," +
          System.Environment.NewLine + "                AccrualID," +
          System.Environment.NewLine + "                ContractDetailID," +
          System.Environment.NewLine + "                BranchID," +
          System.Environment.NewLine + "                DivisionID," +
          System.Environment.NewLine + "                BalanceSheetGroupID," +
          System.Environment.NewLine + "                BaseDistCodeID," +
          System.Environment.NewLine + "                DetailBasesID," +
          System.Environment.NewLine + "                GLID," +
          System.Environment.NewLine + "                DeptID," +
          System.Environment.NewLine + "                MinDetailID = MIN(DetailID)" +
          System.Environment.NewLine + "         FROM AI_AccrualContractBases " +
          System.Environment.NewLine + "         GROUP BY AccrualID,ContractDetailID,BranchID,DivisionID,BalanceSheetGroupID,BaseDistCodeID,DetailBasesID,GLID,DeptID" +
          System.Environment.NewLine + "       )                       d ON d.AccrualID = b.AccrualID" +
          System.Environment.NewLine + "                                AND d.ContractDetailID = b.ContractDetailID" +
          System.Environment.NewLine + "                                AND d.BranchID = b.BranchID" +
          System.Environment.NewLine + "                                AND d.DivisionID = b.DivisionID" +
          System.Environment.NewLine + "                                AND d.BalanceSheetGroupID = b.BalanceSheetGroupID" +
          System.Environment.NewLine + "                                AND d.BaseDistCodeID = b.BaseDistCodeID" +
          System.Environment.NewLine + "                                AND d.DetailBasesID = b.DetailBasesID" +
          System.Environment.NewLine + "                                AND d.GLID = b.GLID" +
          System.Environment.NewLine + "                                AND ISNULL(d.DeptID,0) = ISNULL(b.DeptID,0)" +
          System.Environment.NewLine + "WHERE  (d.SUMAmount <> b.OrigBases OR d.SUMDiscAmount <> b.OrigDiscBases)" +
          System.Environment.NewLine + "AND    d.MinDetailID = b.DetailID", this._Connection);
        // After this, the base allocations under each numbered group add up to OrigBases and the
        // discount allocations add up to OrigDiscBases. The ledger inserts below post these
        // figures unchanged.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Writes one revenue line per non-zero AllocatedAmount into gldSubDetails in the database
        // named by AnalyticsReference. The amount is negated, and the line carries the accrual's
        // number, date and period. Item and model come from the equipment when EquipmentID matches
        // SCEquipments, otherwise from ICItems through ParentItemID. ItemID and ParentItemID get
        // that same value, as do ModelID and ParentModelID. Description is the transaction type
        // plus a fixed suffix, cut to 255 characters. FromPeriod and ToPeriod are both the accrual
        // period.
        sqlCmd = new System.Data.SqlClient.SqlCommand("-- 1. Contract accrual base revenue" +
          System.Environment.NewLine + "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," +
          System.Environment.NewLine + "                                  ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," +
          System.Environment.NewLine + "                                  Reference, Date, Period, BranchID," +
          System.Environment.NewLine + "                                  Description, ContractID, BillToID," +
          System.Environment.NewLine + "                                  CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "                                  ShipToID, VendorID, SalesRepID, TechnicianID," +
          System.Environment.NewLine + "                                  FromDate, ToDate, FromPeriod, ToPeriod," +
          System.Environment.NewLine + "                                  [CreatorID], [CreateDate])" +
          System.Environment.NewLine + "SELECT ii.GLID," +
          System.Environment.NewLine + "       ii.DeptID," +
          System.Environment.NewLine + "       ISNULL(e.ItemID, ic.ItemID) AS ItemID," +
          System.Environment.NewLine + "       ISNULL(e.ItemID, ic.ItemID) AS ParentItemID," +
          System.Environment.NewLine + "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," +
          System.Environment.NewLine + "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," +
          System.Environment.NewLine + "       ii.EquipmentID," +
          System.Environment.NewLine + "       ii.MeterID," +
          System.Environment.NewLine + "       -ii.AllocatedAmount," +
          System.Environment.NewLine + "       j.TransactionTypeID," +
          System.Environment.NewLine + "       j.AccrualNumber," +
          System.Environment.NewLine + "       j.Date," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       ii.BranchID," +
          System.Environment.NewLine + "       LEFT(tt.TransactionType + ' Base Revenue', 255) AS Description," +
          System.Environment.NewLine + "       ii.ContractID," +
          System.Environment.NewLine + "       cn.BillToID," +
          System.Environment.NewLine + "       cn.CustomerID," +
          System.Environment.NewLine + "       ii.DivisionID," +
          System.Environment.NewLine + "       ii.BalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS [InterCompanyBalanceSheetGroupID]," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       c.BaseFromDate," +
          System.Environment.NewLine + "       c.BaseToDate," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       j.CreatorID," +
          System.Environment.NewLine + "       j.CreateDate" +
          System.Environment.NewLine + "FROM      SCAccruals              j" +
          System.Environment.NewLine + "JOIN      AI_AccrualContractBases ii ON ii.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN      SCAccrualContracts      c  ON c.AccrualID = ii.AccrualID" +
          System.Environment.NewLine + "                                    AND c.ContractDetailID = ii.ContractDetailID" +
          System.Environment.NewLine + "JOIN      SCContracts             cn ON cn.ContractID = c.ContractID" +
          System.Environment.NewLine + "JOIN      SHTransactionTypes      tt ON tt.transactionTypeID = j.TransactionTypeID" +
          System.Environment.NewLine + "LEFT JOIN SCEquipments            e  ON e.EquipmentID = ii.EquipmentID" +
          System.Environment.NewLine + "LEFT JOIN ICItems                 ic ON ic.ItemID = ii.ParentItemID" +
          System.Environment.NewLine + "WHERE ii.AllocatedAmount <> 0", this._Connection);
        // Rows are matched to SCAccruals and SCAccrualContracts through inner joins on accrual and
        // detail. A row whose accrual has no SCAccruals header, contract or transaction type entry
        // posts no revenue line.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Unearned revenue comes straight from SCAccrualBases rather than from the distributed
        // tables. It posts one line per base line with non-zero Amount, at its AccrualGLID and
        // AccrualDeptID, with the sign as stored, whereas revenue lines are negated. Only accruals
        // in AI_AccrualIDs are posted, and base lines of every BaseLevel are included.
        sqlCmd = new System.Data.SqlClient.SqlCommand("-- 2. Contract accrual base unearned revenue" +
          System.Environment.NewLine + "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," +
          System.Environment.NewLine + "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," +
          System.Environment.NewLine + "                                     Reference, Date, Period, BranchID," +
          System.Environment.NewLine + "                                     Description, ContractID, BillToID," +
          System.Environment.NewLine + "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "                                     ShipToID, VendorID, SalesRepID, TechnicianID," +
          System.Environment.NewLine + "                                     FromDate, ToDate, FromPeriod, ToPeriod," +
          System.Environment.NewLine + "                                     [CreatorID], [CreateDate])" +
          System.Environment.NewLine + "SELECT b.AccrualGLID AS AccountID," +
          System.Environment.NewLine + "       b.AccrualDeptID," +
          System.Environment.NewLine + "       NULL AS ItemID," +
          System.Environment.NewLine + "       NULL AS ModelID," +
          System.Environment.NewLine + "       NULL AS ParentModelID," +
          System.Environment.NewLine + "       NULL AS EquipmentID," +
          System.Environment.NewLine + "       b.Amount," +
          System.Environment.NewLine + "       j.TransactionTypeID," +
          System.Environment.NewLine + "       j.AccrualNumber AS Reference," +
          System.Environment.NewLine + "       j.Date," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       b.BranchID," +
          System.Environment.NewLine + "       LEFT(tt.TransactionType + ' Base Unearned Revenue', 255) AS Description," +
          System.Environment.NewLine + "       c.ContractID," +
          System.Environment.NewLine + "       ct.BillToID," +
          System.Environment.NewLine + "       ct.CustomerID," +
          System.Environment.NewLine + "       b.DivisionID," +
          System.Environment.NewLine + "       b.BalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS ShipToID," +
          System.Environment.NewLine + "       NULL AS VendorID," +
          System.Environment.NewLine + "       NULL AS SalesRepID," +
          System.Environment.NewLine + "       NULL AS TechnicianID," +
          System.Environment.NewLine + "       c.BaseFromDate," +
          System.Environment.NewLine + "       c.BaseToDate," +
          System.Environment.NewLine + "       j.Period AS FromPeriod," +
          System.Environment.NewLine + "       j.Period AS ToPeriod," +
          System.Environment.NewLine + "       j.CreatorID, j.CreateDate" +
          System.Environment.NewLine + "FROM SCAccruals         j" +
          System.Environment.NewLine + "JOIN AI_AccrualIDs      ii ON ii.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN SCAccrualContracts c  ON c.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN SCContracts        ct ON ct.ContractID = c.ContractID" +
          System.Environment.NewLine + "JOIN SHTransactionTypes tt ON tt.transactionTypeID = j.TransactionTypeID" +
          System.Environment.NewLine + "JOIN SCAccrualBases     b  ON b.AccrualID = c.AccrualID" +
          System.Environment.NewLine + "                          AND b.ContractDetailID = c.ContractDetailID" +
          System.Environment.NewLine + "WHERE  b.Amount <> 0.0", this._Connection);
        // This step reads SCAccrualBases directly, so its lines are posted even for details that
        // no distribution path above reached.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Unearned discount lines: one per base line with non-zero DiscAmount, negated and posted
        // at AccrualDiscGLID. Otherwise they are built like the unearned revenue lines.
        sqlCmd = new System.Data.SqlClient.SqlCommand("-- 5. Contract accrual base unearned discount" +
          System.Environment.NewLine + "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," +
          System.Environment.NewLine + "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," +
          System.Environment.NewLine + "                                     Reference, Date, Period, BranchID," +
          System.Environment.NewLine + "                                     Description, ContractID, BillToID," +
          System.Environment.NewLine + "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "                                     ShipToID, VendorID, SalesRepID, TechnicianID," +
          System.Environment.NewLine + "                                     FromDate, ToDate, FromPeriod, ToPeriod," +
          System.Environment.NewLine + "                                     [CreatorID], [CreateDate])" +
          System.Environment.NewLine + "SELECT b.AccrualDiscGLID AS AccountID," +
          System.Environment.NewLine + "       b.AccrualDeptID," +
          System.Environment.NewLine + "       NULL AS ItemID," +
          System.Environment.NewLine + "       NULL AS ModelID," +
          System.Environment.NewLine + "       NULL AS ParentModelID," +
          System.Environment.NewLine + "       NULL AS EquipmentID," +
          System.Environment.NewLine + "       -b.DiscAmount," +
          System.Environment.NewLine + "       j.TransactionTypeID," +
          System.Environment.NewLine + "       j.AccrualNumber AS Reference," +
          System.Environment.NewLine + "       j.Date," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       b.BranchID," +
          System.Environment.NewLine + "       LEFT(tt.TransactionType + ' Base Unearned Discount', 255) AS Description," +
          System.Environment.NewLine + "       c.ContractID," +
          System.Environment.NewLine + "       ct.BillToID," +
          System.Environment.NewLine + "       ct.CustomerID," +
          System.Environment.NewLine + "       b.DivisionID," +
          System.Environment.NewLine + "       b.BalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS ShipToID," +
          System.Environment.NewLine + "       NULL AS VendorID," +
          System.Environment.NewLine + "       NULL AS SalesRepID," +
          System.Environment.NewLine + "       NULL AS TechnicianID," +
          System.Environment.NewLine + "       c.BaseFromDate," +
          System.Environment.NewLine + "       c.BaseToDate," +
          System.Environment.NewLine + "       j.Period AS FromPeriod," +
          System.Environment.NewLine + "       j.Period AS ToPeriod," +
          System.Environment.NewLine + "       j.CreatorID, j.CreateDate" +
          System.Environment.NewLine + "FROM SCAccruals         j" +
          System.Environment.NewLine + "JOIN AI_AccrualIDs      ii ON ii.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN SCAccrualContracts c  ON c.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN SCContracts        ct ON ct.ContractID = c.ContractID" +
          System.Environment.NewLine + "JOIN SHTransactionTypes tt ON tt.transactionTypeID = j.TransactionTypeID" +
          System.Environment.NewLine + "JOIN SCAccrualBases     b  ON b.AccrualID = c.AccrualID" +
          System.Environment.NewLine + "                          AND b.ContractDetailID = c.ContractDetailID" +
          System.Environment.NewLine + "WHERE  b.DiscAmount <> 0.0", _Connection);
        // Uses _Connection without the this. prefix; it is the same field the other commands use.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Discount lines from AI_AccrualContractBases: one per row with non-zero
        // AllocatedDiscAmount, posted to DiscGLID with the sign as stored. Item, model, period and
        // description handling mirror the revenue insert. Rows from the equipment and meter group
        // inserts start with zero discount.
        sqlCmd = new System.Data.SqlClient.SqlCommand("-- 6. Contract accrual base discount" +
          System.Environment.NewLine + "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," +
          System.Environment.NewLine + "                                  ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," +
          System.Environment.NewLine + "                                  Reference, Date, Period, BranchID," +
          System.Environment.NewLine + "                                  Description, ContractID, BillToID," +
          System.Environment.NewLine + "                                  CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," +
          System.Environment.NewLine + "                                  ShipToID, VendorID, SalesRepID, TechnicianID," +
          System.Environment.NewLine + "                                  FromDate, ToDate, FromPeriod, ToPeriod," +
          System.Environment.NewLine + "                                  [CreatorID], [CreateDate])" +
          System.Environment.NewLine + "SELECT ii.DiscGLID," +
          System.Environment.NewLine + "       ii.DeptID," +
          System.Environment.NewLine + "       ISNULL(e.ItemID, ic.ItemID) AS ItemID," +
          System.Environment.NewLine + "       ISNULL(e.ItemID, ic.ItemID) AS ParentItemID," +
          System.Environment.NewLine + "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," +
          System.Environment.NewLine + "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," +
          System.Environment.NewLine + "       ii.EquipmentID," +
          System.Environment.NewLine + "       ii.MeterID," +
          System.Environment.NewLine + "       ii.AllocatedDiscAmount," +
          System.Environment.NewLine + "       j.TransactionTypeID," +
          System.Environment.NewLine + "       j.AccrualNumber," +
          System.Environment.NewLine + "       j.Date," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       ii.BranchID," +
          System.Environment.NewLine + "       LEFT(tt.TransactionType + ' Base Discount', 255) AS Description," +
          System.Environment.NewLine + "       ii.ContractID," +
          System.Environment.NewLine + "       cn.BillToID," +
          System.Environment.NewLine + "       cn.CustomerID," +
          System.Environment.NewLine + "       ii.DivisionID," +
          System.Environment.NewLine + "       ii.BalanceSheetGroupID," +
          System.Environment.NewLine + "       NULL AS [InterCompanyBalanceSheetGroupID]," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       NULL," +
          System.Environment.NewLine + "       c.BaseFromDate," +
          System.Environment.NewLine + "       c.BaseToDate," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       j.Period," +
          System.Environment.NewLine + "       j.CreatorID," +
          System.Environment.NewLine + "       j.CreateDate" +
          System.Environment.NewLine + "FROM      SCAccruals              j" +
          System.Environment.NewLine + "JOIN      AI_AccrualContractBases ii ON ii.AccrualID = j.AccrualID" +
          System.Environment.NewLine + "JOIN      SCAccrualContracts      c  ON c.AccrualID = ii.AccrualID" +
          System.Environment.NewLine + "                                    AND c.ContractDetailID = ii.ContractDetailID" +
          System.Environment.NewLine + "JOIN      SCContracts             cn ON cn.ContractID = c.ContractID" +
          System.Environment.NewLine + "JOIN      SHTransactionTypes      tt ON tt.transactionTypeID = j.TransactionTypeID" +
          System.Environment.NewLine + "LEFT JOIN SCEquipments            e  ON e.EquipmentID = ii.EquipmentID" +
          System.Environment.NewLine + "LEFT JOIN ICItems                 ic  ON ic.ItemID = ii.ParentItemID" +
          System.Environment.NewLine + "WHERE ii.AllocatedDiscAmount <> 0", this._Connection);
        // Each line takes ContractID, branch, division and balance sheet group from
        // AI_AccrualContractBases, and BillToID and CustomerID from SCContracts through the
        // accrual's contract.
        this.ExecuteNonQuery(sqlCmd, this._regularTimeoutInSeconds);

        // Runs inside the try, so the AI_ work tables built above still exist while it runs, and
        // they are cleared only after it returns or throws.
        GetContractLeaseAccrualDetails();
	  }
	  finally
	  {
        // Runs on success and on failure, before any exception reaches the caller. Several tables
        // above are created with SELECT INTO or CREATE TABLE, and such statements fail if the
        // table already exists, so a later run depends on these tables being gone.
        this.ClearContractAccrualDetailTempTables();
	  }
	}	
  }
}
