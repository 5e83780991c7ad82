/*
 * Spreads contract base billing amounts, discounts and covered copies from each contract billing
 * down to its equipment and meters, then spreads level 1 overage charges across the meters of each
 * meter group, writing the results to AI_ContractBases and AI_ContractOverages. One method issues
 * a fixed chain of SQL Server statements over the shared _Connection, and each statement reads
 * tables filled by earlier ones, so the order of the commands matters. The working tables are
 * cleared before the run and again in a finally block. A recurring pattern rounds each share to
 * two places, then moves the remainder onto the lowest-numbered row of each group so that group
 * totals match their source amounts.
 */
using System;
using System.Data.SqlClient;
using DGUtils = DG.Utils;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {

        /// <summary>
        /// Runs the whole base and overage distribution as one ordered chain of statements on
        /// _Connection. The billings processed come from the joins to AI_ContractBillings inside
        /// the SQL; in this method FromDate and ToDate only shape the logged step text. Every
        /// statement passes _regularTimeoutInSeconds except three. The index on AI_MeterBase and
        /// the creation of the meter-group base table pass a fixed 300 seconds, and the creation of
        /// the volume table uses the one-argument ExecuteNonQuery overload. Any failure is rethrown
        /// as an ApplicationException, and the working tables are cleared whether the run succeeds
        /// or fails.
        /// </summary>
        private void GetContractBaseBillingDetails(DGUtils.IProgressIndicator progress, DateTime FromDate, DateTime ToDate)
        {
            // Both bounds are rendered to minute precision and wrapped in single quotes, so
            // seconds never appear in the logged text. The strings are used only to build the step
            // description below and never inside any SQL statement.
            string strFromDate = "'" + FromDate.ToString("yyyy-MM-dd HH:mm") + "'";
            string strToDate = "'" + ToDate.ToString("yyyy-MM-dd HH:mm") + "'";
            // The "(all dates)" wording appears only when FromDate is DateTime.MinValue and ToDate
            // equals it, which means both are MinValue. Any other pair logs the quoted range,
            // including a MinValue start with a real end. The step is recorded before the try
            // block, so it is logged even if creating the first table fails.
            RecordProcessStep("Get Contract Base Billing Details " +
                (FromDate == DateTime.MinValue && FromDate == ToDate
                             ? "(all dates)" // all dates
                             : " [" + strFromDate + " to " + strToDate + "]"));  // specific dates

            // Every statement from here to the trace call runs inside this try. The catch wraps
            // any exception with the method name, and the finally clears the working tables on
            // both the success and the failure path.
            try
            {
                // Clears the working tables before any of them is created. SQL Server rejects
                // CREATE TABLE and SELECT ... INTO when the target name already exists, and the
                // statements below use both forms, so the tables have to be absent once this call
                // returns. The same call in the finally block runs again after the work is done.
                ClearContractBaseBillingTempTables();

                //Create tables

                SqlCommand cmd = new SqlCommand("CREATE TABLE dbo.AI_MeterBase (" + Environment.NewLine +
                                                "\tRowID\t\t\t\tINTEGER\t\tNOT NULL IDENTITY," + Environment.NewLine +
                                                "\tDetailID\t\t\tINTEGER\t\tNOT NULL DEFAULT 0," + Environment.NewLine +
                                                "\tInvoiceID\t\t\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tContractDetailID\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tContractID\t\t\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tBillingMeterGroupID\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tContractMeterGroupID INTEGER\t\tNULL," + Environment.NewLine +
                                                "\tBillingEquipmentID\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tBillingMeterID\t\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tBaseDistCodeID\t\tINTEGER\t\tNOT\tNULL," + Environment.NewLine +
                                                "\tAllocatedAmount\t\tMONEY\t\t\tNULL," + Environment.NewLine +
                                                "\tOrigBaseAmount\t\tMONEY\t\t\tNULL," + Environment.NewLine +
                                                "\tAllocatedDiscAmount\tMONEY\t\t\tNULL," + Environment.NewLine + 
                                                "\tOrigDiscAmount\t\tMONEY\t\t\tNULL," + Environment.NewLine + 
                                                "\tIsContractLevel\t\tBIT\t\t\t\tNULL," + Environment.NewLine +
                                                "\tOrigCovCopies\t\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tAllocatedCovCopies\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "   BaseLevel\t\t\tINTEGER\t\t\tNULL," + Environment.NewLine +
                                                "\tCONSTRAINT PK_AI_MeterBase PRIMARY KEY(RowID)" + Environment.NewLine +
                                                ")", _Connection);
                // AI_MeterBase holds one row per allocated share of a base amount. RowID is an
                // IDENTITY, and SQL Server assigns identity values to an INSERT ... SELECT in the
                // order given by its ORDER BY. The inserts below therefore sort first the rows
                // that should absorb rounding remainders. DetailID starts at 0 and is later
                // rewritten from RowID as a 1-based position within each group. Only the
                // equipment-to-meter shares are written with IsContractLevel 0, and they get their
                // own numbering and rounding pass.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // The covering index leads with InvoiceID and ContractDetailID. Every later LEFT
                // JOIN against AI_MeterBase uses that pair to test whether a billing already has
                // shares. The index also includes the allocated columns that the rounding steps
                // sum.
                cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_MeterBase_DA2 ON dbo.AI_MeterBase (InvoiceID ASC, ContractDetailID ASC, ContractID ASC, BaseDistCodeID ASC, BillingMeterGroupID ASC, ContractMeterGroupID ASC, BillingEquipmentID ASC, BillingMeterID ASC) INCLUDE(AllocatedAmount, AllocatedDiscAmount, AllocatedCovCopies)", _Connection);
                // Index creation gets a fixed 300-second timeout instead of
                // _regularTimeoutInSeconds.
                ExecuteNonQuery(cmd, 300);
                // AI_ContBaseBillingToDistribute gets one row per contract billing and base level
                // (1, 6 or 7), holding the base and discount amounts to spread. The summary
                // columns feed the allocation formula of the contract-level AI_MeterBase inserts:
                // weighted covered copies, group count, expected volume, meter count and average
                // meter rate. BaseFromDate and BaseToDate are nullable because a billing without
                // base dates selects a wider equipment filter in the even-split insert.
                cmd = new SqlCommand("CREATE TABLE dbo.AI_ContBaseBillingToDistribute (" + Environment.NewLine +
                                "    InvoiceID                  INTEGER         NOT NULL," + Environment.NewLine +
                                "    ContractDetailID           INTEGER         NOT NULL," + Environment.NewLine +
                                "    ContractID                 INTEGER         NOT NULL," + Environment.NewLine +
                                "    BaseDistCodeID             INTEGER         NOT NULL," + Environment.NewLine +
                                "    BaseFromDate               DATETIME            NULL," + Environment.NewLine +
                                "    BaseToDate                 DATETIME            NULL," + Environment.NewLine +
                                "    BaseAmount                 MONEY           NOT NULL," + Environment.NewLine +
                                "    DiscAmount                 MONEY           NOT NULL," + Environment.NewLine +
                                "    WeightedTotalCoveredCopies DECIMAL(38, 12)     NULL," + Environment.NewLine +
                                "    AvgRate                    DECIMAL(38, 6)      NULL," + Environment.NewLine +
                                "    BMGCnt                     INTEGER             NULL," + Environment.NewLine +
                                "    ExpectedVolume             DECIMAL(18, 4)      NULL," + Environment.NewLine +
                                "    MeterCount                 INTEGER         NOT NULL," + Environment.NewLine +
                                "    HasExpValues               INTEGER         NOT NULL," + Environment.NewLine +
                                "    AvgMeterRate               DECIMAL(18, 6)      NULL," + Environment.NewLine +
                                "    BaseLevel\t\t\t\t\tINTEGER\t\t\t\tNULL," + Environment.NewLine +
                                ")", _Connection);
                // Creates the contract distribution table. The three inserts for levels 1, 6 and 7
                // fill it. It is read by every contract-level AI_MeterBase insert and by both
                // rounding steps that compare shares with BaseAmount and DiscAmount.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // AI_TempCoveredCopies holds each meter's whole-copy share of its meter group's
                // covered copies, for billings that have an overage period. RowID is not an
                // identity. ROW_NUMBER fills it in the insert, and the lowest RowID of each meter
                // group is the row that absorbs the truncation remainder.
                cmd = new SqlCommand("CREATE TABLE dbo.AI_TempCoveredCopies (" + Environment.NewLine +
                                "    RowID               int               NOT NULL," + Environment.NewLine +
                                "    InvoiceID           int               NOT NULL," + Environment.NewLine +
                                "    ContractDetailID    int               NOT NULL," + Environment.NewLine +
                                "    BillingMeterGroupID int               NOT NULL," + Environment.NewLine +
                                "    BillingEquipmentID  int               NOT NULL," + Environment.NewLine +
                                "    BillingMeterID      int               NOT NULL," + Environment.NewLine +
                                "    OrigCoveredCopies   decimal(14, 4)        NULL," + Environment.NewLine +
                                "    DistCoveredCopies   int                   NULL," + Environment.NewLine +
                                "    CONSTRAINT PK_AI_TempCoveredCopies PRIMARY KEY(RowID)" + Environment.NewLine +
                                ")", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Supports the overage build near the end, which matches covered-copy rows on
                // BillingMeterGroupID and BillingMeterID and reads DistCoveredCopies from the
                // included column, without touching the base table.
                cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_TempCoveredCopies_1 ON dbo.AI_TempCoveredCopies (BillingMeterID ASC, BillingMeterGroupID ASC) INCLUDE (DistCoveredCopies)", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // A second index ordered by group first. It matches the GROUP BY
                // BillingMeterGroupID used when the truncation remainder is pushed onto the first
                // row of each group.
                cmd = new SqlCommand("CREATE NONCLUSTERED INDEX IDX_AI_TempCoveredCopies_2 ON dbo.AI_TempCoveredCopies(BillingMeterGroupID ASC, BillingMeterID ASC)", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // AI_TempBillingMetersX is the staging form of the meter overage rows and has no
                // row number. It lets AI_TempBillingMeters be filled from it in one INSERT ...
                // SELECT that assigns RowID with ROW_NUMBER over the finished set.
                cmd = new SqlCommand("CREATE TABLE dbo.AI_TempBillingMetersX (" + Environment.NewLine +
                                "    InvoiceID           int               NOT NULL," + Environment.NewLine +
                                "    ContractDetailID    int               NOT NULL," + Environment.NewLine +
                                "    DetailID            int               NOT NULL," + Environment.NewLine +
                                "    Amount              money             NOT NULL," + Environment.NewLine +
                                "    BillingMeterGroupID int               NOT NULL," + Environment.NewLine +
                                "    BillingEquipmentID  int               NOT NULL," + Environment.NewLine +
                                "    BillingMeterID      int               NOT NULL," + Environment.NewLine +
                                "    BranchID            INT               NOT NULL," + Environment.NewLine +
                                "    DivisionID          INT               NOT NULL," + Environment.NewLine +
                                "    BalanceSheetGroupID INT               NOT NULL," + Environment.NewLine +
                                "    DistOverageAmount   money             NOT NULL," + Environment.NewLine +
                                "    DistBillableCopies  decimal(15, 4)        NULL," + Environment.NewLine +
                                "    CountedCopies       decimal(14, 4)        NULL," + Environment.NewLine +
                                "    GLID                int               NOT NULL," + Environment.NewLine +
                                "    DeptID              int                   NULL," + Environment.NewLine +
                                "    TaxFlag             int               NOT NULL," + Environment.NewLine +
                                "    TaxCodeID           int                   NULL," + Environment.NewLine +
                                "    DistCoveredCopies   int                   NULL," + Environment.NewLine +
                                "    DistPercent         numeric(38, 14)       NULL" + Environment.NewLine +
                                ")", _Connection);
                // Creates the staging table. It is filled once, by the overage INSERT built near
                // the end, and read once, when AI_TempBillingMeters is numbered from it.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // AI_TempBillingMeters has the same columns as AI_TempBillingMetersX plus a RowID
                // primary key. The AI_ContractOverages insert reads only this table, so both
                // tables must be filled, in that order, before that insert runs.
                cmd = new SqlCommand("CREATE TABLE dbo.AI_TempBillingMeters (" + Environment.NewLine +
                                "    RowID               int               NOT NULL," + Environment.NewLine +
                                "    InvoiceID           int               NOT NULL," + Environment.NewLine +
                                "    ContractDetailID    int               NOT NULL," + Environment.NewLine +
                                "    DetailID            int               NOT NULL," + Environment.NewLine +
                                "    Amount              money             NOT NULL," + Environment.NewLine +
                                "    BillingMeterGroupID int               NOT NULL," + Environment.NewLine +
                                "    BillingEquipmentID  int               NOT NULL," + Environment.NewLine +
                                "    BillingMeterID      int               NOT NULL," + Environment.NewLine +
                                "    BranchID            INT               NOT NULL," + Environment.NewLine +
                                "    DivisionID          INT               NOT NULL," + Environment.NewLine +
                                "    BalanceSheetGroupID INT               NOT NULL," + Environment.NewLine +
                                "    DistOverageAmount   money             NOT NULL," + Environment.NewLine +
                                "    DistBillableCopies  decimal(15, 4)        NULL," + Environment.NewLine +
                                "    CountedCopies       decimal(14, 4)        NULL," + Environment.NewLine +
                                "    GLID                int               NOT NULL," + Environment.NewLine +
                                "    DeptID              int                   NULL," + Environment.NewLine +
                                "    TaxFlag             int               NOT NULL," + Environment.NewLine +
                                "    TaxCodeID           int                   NULL," + Environment.NewLine +
                                "    DistCoveredCopies   int                   NULL," + Environment.NewLine +
                                "    DistPercent         numeric(38, 14)       NULL," + Environment.NewLine +
                                "    CONSTRAINT PK_AI_TempBillingMeters PRIMARY KEY(RowID)" + Environment.NewLine +
                                ")", _Connection);
                // This is the last table created up front. AI_EquipBaseToDistribute and
                // AI_EquipBillingMGMeterCount are created later by SELECT ... INTO. The volume,
                // meter-group base and overage helper tables are each created just before they are
                // filled.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);


                //Start distributing contract base info to equipment and meters

                //First distribute contract level base to equipment and meters that belong to meter groups that are not fixed rate
                cmd = new SqlCommand("--Start to distribute contract base to equipment/meters" + Environment.NewLine +
                                        "INSERT INTO dbo.AI_ContBaseBillingToDistribute" + Environment.NewLine +
                                        "SELECT bc.InvoiceID," + Environment.NewLine +
                                        "       bc.ContractDetailID," + Environment.NewLine +
                                        "       bc.ContractID," + Environment.NewLine +
                                        "       ISNULL(bb.DistCodeID, 0)," + Environment.NewLine +
                                        "       bc.BaseFromDate," + Environment.NewLine +
                                        "       bc.BaseToDate," + Environment.NewLine +
                                        "       bc.BaseAmount," + Environment.NewLine +
                                        "       bc.DiscAmount," + Environment.NewLine +
                                        "       WeightedTotalCoveredCopies = SUM(ISNULL(mg.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," + Environment.NewLine +
                                        "       AvgRate = AVG(ISNULL(mg.AvgGroupRate,0))," + Environment.NewLine +
                                        "       BMGCnt = COUNT(ISNULL(BillingMeterGroupID,0))," + Environment.NewLine +
                                        "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," + Environment.NewLine +
                                        "       MeterCount = 0," + Environment.NewLine +
                                        "       HasExpValues = 1," + Environment.NewLine +
                                        "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))," + Environment.NewLine +
                                        "       BaseLevel = 1" + Environment.NewLine +
                                        "FROM       SCBillingContracts  bc" + Environment.NewLine +
                                        "JOIN       AI_ContractBillings cb ON cb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                        "                                 AND cb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                        "LEFT JOIN SCBillingMeterGroups mg ON mg.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                        "                                 AND mg.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                        "                                 AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                        "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
                                        "                   ContractDetailID," + Environment.NewLine +
                                        "                   MIN(DistCodeID) AS DistCodeID  --Get DistCodeID from AccrualBases" + Environment.NewLine +
                                        "            FROM   SCBillingBases" + Environment.NewLine + 
                                        "            WHERE BaseLevel = 1" + Environment.NewLine + 
                                        "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
                                        "          )                    bb ON bb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                        "                                 AND bb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                        "WHERE  bc.SumIndividualbaseRates = 0" + Environment.NewLine +
                                        "GROUP BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID,  ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate, bc.BaseAmount,bc.DiscAmount" + Environment.NewLine +
                                        "ORDER BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID,  ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate", _Connection);
                // Runs the level 1 insert built above, limited to billings with
                // SumIndividualbaseRates = 0. Grouping on the billing's own columns collapses the
                // meter-group join back to one row per SCBillingContracts row. A billing without a
                // qualifying group still yields one joined row, and ISNULL turns its missing group
                // ID into 0 before COUNT, so BMGCnt is 1. Example: groups with rate 0.01 and 1000
                // covered copies and rate 0.02 and 500 give WeightedTotalCoveredCopies 20, AvgRate
                // 0.015 and BMGCnt 2. DistCodeID is the smallest level 1 code in SCBillingBases,
                // or 0.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Adds a level 6 row for each accrual billing with a nonzero earned amount,
                // carrying the negated BaseEarnedAmount and DiscountEarnedAmount. The level 7
                // insert that follows adds the same amounts with a positive sign, so the pair nets
                // to zero for each billing. Both levels take their DistCodeID from the
                // SCBillingBases rows of their own level. WeightedTotalCoveredCopies and BMGCnt
                // stay 0, because the summary UPDATE never sets them. So unless the billing has
                // exactly one meter, the group weight in the meter allocation is 1 and only the
                // within-group volume share applies.
                cmd = new SqlCommand("--Start to distribute contract BaseEarnedAmount to equipment" + Environment.NewLine +
                                    "INSERT INTO dbo.AI_ContBaseBillingToDistribute" + Environment.NewLine +
                                    "SELECT bc.InvoiceID," + Environment.NewLine +
                                    "      	 bc.ContractDetailID," + Environment.NewLine +
                                    "      	 bc.ContractID," + Environment.NewLine +
                                    "      	 ISNULL(bb.DistCodeID, 0)," + Environment.NewLine +
                                    "      	 bc.BaseFromDate," + Environment.NewLine +
                                    "      	 bc.BaseToDate," + Environment.NewLine +
                                    "      	 -bc.BaseEarnedAmount," + Environment.NewLine +
                                    "      	 -bc.DiscountEarnedAmount," + Environment.NewLine +
                                    "      	 WeightedTotalCoveredCopies = 0," + Environment.NewLine +
                                    "      	 AvgRate = 0," + Environment.NewLine +
                                    "      	 BMGCnt = 0," + Environment.NewLine +
                                    "      	 ExpectedVolume = 0," + Environment.NewLine +
                                    "      	 MeterCount = 0," + Environment.NewLine +
                                    "      	 HasExpValues = 0," + Environment.NewLine +
                                    "      	 AvgMeterRate = CAST(0 AS DECIMAL(18,6))," + Environment.NewLine +
                                    "        BaseLevel = 6" + Environment.NewLine +
                                    "FROM      SCBillingContracts  bc" + Environment.NewLine +
                                    "JOIN      AI_ContractBillings cb ON cb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                    "                                AND cb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                    "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
                                    "                   ContractDetailID," + Environment.NewLine +
                                    "                   MIN(DistCodeID) AS DistCodeID  --Get DistCodeID from AccrualBases" + Environment.NewLine +
                                    "            FROM   SCBillingBases" + Environment.NewLine +
                                    "            WHERE BaseLevel = 6" + Environment.NewLine +
                                    "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
                                    "          )                    bb ON bb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                    "                                 AND bb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                    "WHERE bc.SumIndividualbaseRates = 0" + Environment.NewLine +
                                    "AND   bc.Accrual = 1" + Environment.NewLine +
                                    "AND   bc.BaseEarnedAmount <> 0" + Environment.NewLine +
                                    "GROUP BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID, ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate, bc.BaseEarnedAmount, bc.DiscountEarnedAmount" + Environment.NewLine +
                                    "ORDER BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID, ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Level 7 counterpart of the insert above, with positive amounts. Its WHERE clause
                // is identical, so a billing gets a level 7 row whenever it gets a level 6 row.
                // The two rows differ only in sign, in DistCodeID and in BaseLevel.
                cmd = new SqlCommand("--Start to distribute contract BaseEarnedAmount to equipment" + Environment.NewLine +
                                    "INSERT INTO dbo.AI_ContBaseBillingToDistribute" + Environment.NewLine +
                                    "SELECT bc.InvoiceID," + Environment.NewLine +
                                    "      	 bc.ContractDetailID," + Environment.NewLine +
                                    "      	 bc.ContractID," + Environment.NewLine +
                                    "      	 ISNULL(bb.DistCodeID, 0)," + Environment.NewLine +
                                    "      	 bc.BaseFromDate," + Environment.NewLine +
                                    "      	 bc.BaseToDate," + Environment.NewLine +
                                    "      	 bc.BaseEarnedAmount," + Environment.NewLine +
                                    "      	 bc.DiscountEarnedAmount," + Environment.NewLine +
                                    "      	 WeightedTotalCoveredCopies = 0," + Environment.NewLine +
                                    "      	 AvgRate = 0," + Environment.NewLine +
                                    "      	 BMGCnt = 0," + Environment.NewLine +
                                    "      	 ExpectedVolume = 0," + Environment.NewLine +
                                    "      	 MeterCount = 0," + Environment.NewLine +
                                    "      	 HasExpValues = 0," + Environment.NewLine +
                                    "      	 AvgMeterRate = CAST(0 AS DECIMAL(18,6))," + Environment.NewLine +
                                    "         Baselevel = 7" + Environment.NewLine +
                                    "FROM      SCBillingContracts  bc" + Environment.NewLine +
                                    "JOIN      AI_ContractBillings cb ON cb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                    "                                AND cb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                    "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
                                    "                   ContractDetailID," + Environment.NewLine +
                                    "                   MIN(DistCodeID) AS DistCodeID  --Get DistCodeID from AccrualBases" + Environment.NewLine +
                                    "            FROM   SCBillingBases" + Environment.NewLine +
                                    "            WHERE BaseLevel = 7" + Environment.NewLine +
                                    "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
                                    "         )                    bb ON bb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                    "                                 AND bb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                    "WHERE bc.SumIndividualbaseRates = 0" + Environment.NewLine +
                                    "AND   bc.Accrual = 1" + Environment.NewLine +
                                    "AND   bc.BaseEarnedAmount <> 0" + Environment.NewLine +
                                    "GROUP BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID, ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate, bc.BaseEarnedAmount, bc.DiscountEarnedAmount" + Environment.NewLine +
                                    "ORDER BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID, ISNULL(bb.DistCodeID, 0), bc.BaseFromDate, bc.BaseToDate", _Connection);
                // After this statement AI_ContBaseBillingToDistribute is complete in rows.
                // Afterwards only its summary columns change, in the UPDATE that follows.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Fills the placeholders of every AI_ContBaseBillingToDistribute row from the
                // meters of its billing. The join uses only InvoiceID and ContractDetailID, so the
                // level 1, 6 and 7 rows of one billing receive the same figures. Cnt counts meter
                // rows, so MeterCount is the number of meters, not of groups. HasExpValues uses
                // MIN, so a single meter with zero expected volume sets it to 0. Example: meters
                // with volumes 100, 0 and 50 give ExpectedVolume 150, MeterCount 3 and
                // HasExpValues 0. Billings without qualifying meters keep the MeterCount of 0 from
                // the inserts.
                cmd = new SqlCommand("--Set the summary information so that we can use this to distribute base to equipment/meters" + Environment.NewLine +
                                     "UPDATE d" + Environment.NewLine +
                                     "SET    ExpectedVolume = v.ExpectedVolume," + Environment.NewLine +
                                     "       MeterCount = v.Cnt," + Environment.NewLine +
                                     "       HasExpValues = v.HasExpValues," + Environment.NewLine +
                                     "       AvgMeterRate = v.AvgMeterRate" + Environment.NewLine +
                                     "FROM  AI_ContBaseBillingToDistribute d" + Environment.NewLine +
                                     "JOIN  ( SELECT g.InvoiceID," + Environment.NewLine +
                                     "               g.ContractDetailID," + Environment.NewLine +
                                     "               ExpectedVolume = SUM(m.ExpectedMonthlyVolume)," + Environment.NewLine +
                                     "               AvgMeterRate = AVG(g.AvgGroupRate)," + Environment.NewLine +
                                     "               Cnt = COUNT(g.BillingMeterGroupID)," + Environment.NewLine +
                                     "               HasExpValues = MIN(CASE WHEN ExpectedMonthlyVolume = 0 THEN 0 ELSE 1 END)" + Environment.NewLine +
                                     "        FROM SCBillingMeters        m " + Environment.NewLine +
                                     "        JOIN SCBillingMeterGroups   g  ON g.BillingMeterGroupID = m.BillingMeterGroupID" + Environment.NewLine + 
                                     "                                      AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "        JOIN AI_ContractBillings    cb ON cb.InvoiceID = g.InvoiceID" + Environment.NewLine + 
                                     "                                      AND cb.ContractDetailID = g.ContractDetailID" + Environment.NewLine +
                                     "        GROUP BY g.InvoiceID,g.ContractDetailID" + Environment.NewLine +
                                     "      )                     v ON v.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                             AND v.ContractDetailID = d.ContractDetailID", _Connection);
                // The summary UPDATE has to run before any AI_MeterBase insert. The allocation
                // formula branches on MeterCount, which holds the inserted 0 until this point.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Holds the expected volume of each meter group, which is the denominator of the
                // within-group meter share in the contract-level inserts. The columns are nullable
                // and there is no key. Creation uses the ExecuteNonQuery overload without a
                // timeout argument.
                cmd = new SqlCommand("CREATE TABLE dbo.AI_ContractBilllingMeterGroupVolume (" + Environment.NewLine +
                                     "\tBillingMeterGroupID INT," + Environment.NewLine +
                                     "   MeterGroupVolume    DECIMAL(18, 4)" + Environment.NewLine +
                                     ")", _Connection);
                ExecuteNonQuery(cmd);
                // Sums ExpectedMonthlyVolume per meter group for the groups of billings present in
                // AI_ContBaseBillingToDistribute, again skipping groups that carry their own base
                // amount. A group without meters gets no row here. The following inserts join this
                // table with an inner join, so such a group receives no share.
                cmd = new SqlCommand("INSERT INTO dbo.AI_ContractBilllingMeterGroupVolume(BillingMeterGroupID, MeterGroupVolume)" + Environment.NewLine +
                                     "SELECT g.BillingMeterGroupID," + Environment.NewLine +
                                     "       MeterGroupVolume = SUM(ExpectedMonthlyVolume)" + Environment.NewLine +
                                     "FROM   AI_ContBaseBillingToDistribute d" + Environment.NewLine +
                                     "JOIN   SCBillingMeterGroups           g ON g.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                       AND g.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "                                       AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "JOIN SCBillingMeters                  m ON m.BillingMeterGroupID = g.BillingMeterGroupID" + Environment.NewLine +
                                     "GROUP BY g.BillingMeterGroupID", _Connection);
                // The volume table must be filled before the weighted inserts run. They join it
                // with an inner join, so a group without a row here would drop all of its meters
                // from the allocation.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Insert records that distribute contract base to equipment/meters based on the weighted expected volume of the meters
                cmd = new SqlCommand("--Insert records that distribute contract base to equipment/meters based on the weighted expected volume of the meters" + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       g.BillingMeterGroupID," + Environment.NewLine +
                                     "       g.ContractMeterGroupID," + Environment.NewLine +
                                     "       bm.BillingEquipmentID," + Environment.NewLine +
                                     "       bm.BillingMeterID," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(CASE WHEN d.MeterCount = 1 THEN 1 " + Environment.NewLine +
                                     "                                    ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * g.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" + Environment.NewLine +
                                     "                                              ELSE (CASE WHEN ISNULL(d.BMGCnt,0) = 0 THEN 1" + Environment.NewLine +
                                     "                                                         ELSE (1/CAST(d.BMGCnt AS DECIMAL(18,6)))" + Environment.NewLine +
                                     "                                                    END)" + Environment.NewLine +
                                     "                                         END * (CASE WHEN cg.MeterGroupVolume = 0 THEN (CASE WHEN ISNULL(g.MeterCount,0) = 0 THEN 1 ELSE 1.000000/CAST(g.MeterCount AS DECIMAL(16,6)) END) -- WARNING may overallocate with multiple meter groups with covered copies" + Environment.NewLine +
                                     "                                                                                  ELSE ((bm.ExpectedMonthlyVolume)/(cg.MeterGroupVolume))" + Environment.NewLine +
                                     "                                                END)" + Environment.NewLine +
                                     "                               END * d.BaseAmount," + Environment.NewLine +
                                     "                              2)," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       1," + Environment.NewLine +
                                     "       g.CoveredCopies," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       BaseLevel = d.BaseLevel" + Environment.NewLine +
                                     "FROM   AI_ContBaseBillingToDistribute      d" + Environment.NewLine +
                                     "JOIN   SCBillingMeterGroups                g  ON g.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                             AND g.ContractDetailID = d.ContractDetailID" + Environment.NewLine + 
                                     "                                             AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "JOIN   AI_ContractBilllingMeterGroupVolume cg ON cg.BillingMeterGroupID = g.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN   SCBillingMeters                     bm ON bm.BillingMeterGroupID = g.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN   SCBillingEquipments                 be ON be.BillingEquipmentID = bm.BillingEquipmentID" + Environment.NewLine +
                                     "                                             AND be.BaseFromDate IS NOT NULL" + Environment.NewLine +
                                     "                                             AND be.BaseToDate IS NOT NULL" + Environment.NewLine +
                                     "WHERE  be.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "ORDER BY d.InvoiceID, d.ContractDetailID, bm.ExpectedMonthlyVolume DESC, g.CoveredCopies DESC, be.BillingEquipmentID  --Sort the meters with the largest expected volume first so they get rounding adjustments", _Connection);
                // Runs the first weighted allocation above. The share is 1 when the billing has
                // one meter. Otherwise it is the group weight times the meter's volume share. The
                // group weight is rate × covered copies over WeightedTotalCoveredCopies, or
                // 1/BMGCnt when that total is 0; the volume share falls back to 1/MeterCount when
                // the group volume is 0. Example: base 300, group weights 10 and 20, group B
                // meters of volume 300 and 100 give 20/30 × 300/400 × 300 = 150.00 and 50.00, and
                // group A's single meter 100.00. Only type-1 equipment with both base dates
                // qualifies.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // A second pass with the same formula for billings the first pass left without
                // rows; it drops the requirement that the equipment has base dates. The test is
                // made per InvoiceID and ContractDetailID, so a billing with any row already in
                // AI_MeterBase is skipped at every base level.
                cmd = new SqlCommand("--Insert records that distribute contract base to equipment/meters based on the weighted expected volume of the meters with no base dates" + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       g.BillingMeterGroupID," + Environment.NewLine +
                                     "       g.ContractMeterGroupID," + Environment.NewLine +
                                     "       bm.BillingEquipmentID," + Environment.NewLine +
                                     "       bm.BillingMeterID," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(CASE WHEN d.MeterCount = 1 THEN 1 " + Environment.NewLine +
                                     "                                    ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * g.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" + Environment.NewLine +
                                     "                                              ELSE (CASE WHEN ISNULL(d.BMGCnt,0) = 0 THEN 1" + Environment.NewLine +
                                     "                                                         ELSE (1/CAST(d.BMGCnt AS DECIMAL(18,6)))" + Environment.NewLine +
                                     "                                                    END)" + Environment.NewLine +
                                     "                                         END * (CASE WHEN cg.MeterGroupVolume = 0 THEN (CASE WHEN ISNULL(g.MeterCount,0) = 0 THEN 1 ELSE 1.000000/CAST(g.MeterCount AS DECIMAL(16,6)) END)" + Environment.NewLine +
                                     "                                                                                  ELSE ((bm.ExpectedMonthlyVolume)/(cg.MeterGroupVolume))" + Environment.NewLine +
                                     "                                                END)" + Environment.NewLine +
                                     "                               END * d.BaseAmount," + Environment.NewLine +
                                     "                              2)," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       1," + Environment.NewLine +
                                     "       g.CoveredCopies," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       BaseLevel = d.BaseLevel" + Environment.NewLine +
                                     "FROM      AI_ContBaseBillingToDistribute      d" + Environment.NewLine +
                                     "JOIN      SCBillingMeterGroups                g  ON g.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                                AND g.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "                                                AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "JOIN      AI_ContractBilllingMeterGroupVolume cg ON cg.BillingMeterGroupID = g.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN      SCBillingMeters                     bm ON bm.BillingMeterGroupID = g.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN      SCBillingEquipments                 be ON be.BillingEquipmentID = bm.BillingEquipmentID" + Environment.NewLine +
                                     "LEFT JOIN AI_MeterBase                        b  ON b.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                                AND b.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "WHERE  b.InvoiceID IS NULL" + Environment.NewLine +
                                     "AND    be.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "ORDER BY d.InvoiceID, d.ContractDetailID, bm.ExpectedMonthlyVolume DESC, g.CoveredCopies DESC, be.BillingEquipmentID  --Sort the meters with the largest expected volume first so they get rounding adjustments", _Connection);
                // Only billings that still have no AI_MeterBase row after this statement reach the
                // two fallbacks below. Because every later insert excludes billings that already
                // have rows, all of a billing's contract-level shares come from a single one of
                // the four methods.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Insert records that distribute contract base to equipment/items when no meters on contract.  Equally distribute to equipment/items.
                cmd = new SqlCommand("--Insert records that distribute contract base to equipment/items when there are no meters and meter groups on the contract.  Distribute evenly among equipment/items." + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       BillingMeterGroupID = NULL," + Environment.NewLine +
                                     "       ContractMeterGroupID = NULL," + Environment.NewLine +
                                     "       e.BillingEquipmentID," + Environment.NewLine +
                                     "       BillingMeterID = NULL," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(d.BaseAmount/ee.DetailCount, 2)," + Environment.NewLine +
                                     "       OrigBaseAmount = d.BaseAmount," + Environment.NewLine +
                                     "       AllocatedDiscAmount = ROUND(d.DiscAmount/ee.DetailCount, 2)," + Environment.NewLine +
                                     "       OrigDiscAmount = d.DiscAmount," + Environment.NewLine +
                                     "       IsContractLevel = 1," + Environment.NewLine +
                                     "       OrigCovCopies = 0," + Environment.NewLine +
                                     "       AllocatedCovCopies = 0," + Environment.NewLine +
                                     "       BaseLevel = d.BaseLevel" + Environment.NewLine +
                                     "FROM      AI_ContBaseBillingToDistribute d" + Environment.NewLine +
                                     "LEFT JOIN AI_MeterBase                   b  ON b.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                           AND b.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "JOIN      SCBillingEquipments            e  ON e.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                           AND e.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "                                           AND ((e.BaseFromDate IS NOT NULL AND e.BaseToDate IS NOT NULL) OR (d.BaseFromDate IS NULL AND d.BaseToDate IS NULL))" + Environment.NewLine +
                                     "JOIN      ( SELECT be.InvoiceID," + Environment.NewLine +
                                     "                   be.ContractDetailID," + Environment.NewLine +
                                     "                   DetailCount = COUNT(be.BillingEquipmentID)" + Environment.NewLine +
                                     "            FROM   SCBillingEquipments be" + Environment.NewLine +
                                     "            JOIN  AI_ContractBillings  cb ON cb.InvoiceID = be.InvoiceID" + Environment.NewLine +
                                     "                                         AND cb.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                                     "            JOIN  SCBillingContracts   bc ON bc.InvoiceID = be.InvoiceID" + Environment.NewLine +
                                     "                                         AND bc.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                                     "            WHERE ( be.BaseFromDate IS NOT NULL AND be.BaseToDate IS NOT NULL )" + Environment.NewLine +
                                     "            OR    bc.BillForServices = 1" + Environment.NewLine +
                                     "            GROUP BY be.InvoiceID,be.ContractDetailID" + Environment.NewLine +
                                     "          )                              ee ON ee.InvoiceID = e.InvoiceID" + Environment.NewLine +
                                     "                                           AND ee.ContractDetailID = e.ContractDetailID" + Environment.NewLine +
                                     "WHERE  b.InvoiceID IS NULL" + Environment.NewLine +
                                     "AND    e.InvoiceID IS NOT NULL" + Environment.NewLine +
                                     "AND    e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "ORDER BY e.BillingEquipmentID -- to avoid random contention order", _Connection);
                // Runs the even split above for billings still without rows. Each qualifying
                // equipment gets ROUND(amount / DetailCount, 2) of both the base and the discount.
                // Equipment qualifies when it has both base dates, or when the billing itself has
                // none. DetailCount counts equipment with base dates, or every equipment when the
                // billing has BillForServices = 1. Example: 100.00 over three equipment gives
                // 33.33 each, and the rounding step below adds 0.01 to the first. ORDER BY
                // BillingEquipmentID makes the lowest equipment ID the first row.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Last fallback. Each remaining distribution row whose billing has no rows and no
                // type-1 equipment gets a single row carrying the full base and discount, with no
                // equipment or meter IDs, so the amount still reaches AI_MeterBase. These rows
                // already equal their totals, and the rounding steps find nothing to change.
                cmd = new SqlCommand("--Insert records for contracts with no equipment/items" + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS BaseDistCodeID," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       d.DiscAmount," + Environment.NewLine +
                                     "       d.DiscAmount," + Environment.NewLine +
                                     "       1," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       BaseLevel = d.BaseLevel" + Environment.NewLine +
                                     "FROM      AI_ContBaseBillingToDistribute d" + Environment.NewLine +
                                     "LEFT JOIN AI_MeterBase                   b ON b.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                          AND b.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "LEFT JOIN SCBillingEquipments            e ON e.InvoiceID = d.InvoiceID" + Environment.NewLine +
                                     "                                          AND e.ContractDetailID = d.ContractDetailID" + Environment.NewLine +
                                     "                                          AND e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "WHERE b.InvoiceID IS NULL" + Environment.NewLine +
                                     "AND   e.InvoiceID IS NULL", _Connection);
                // Contract-level inserts are complete. The rounding steps below treat each billing
                // and base level as one group, whichever of the four methods produced its shares.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                 


                //Make rounding adjustments for the records just inserted
                cmd = new SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" + Environment.NewLine +
                                     "UPDATE mb" + Environment.NewLine +
                                     "SET    DetailID = (RowID + 1) - MinRowID" + Environment.NewLine +
                                     "FROM   AI_MeterBase mb" + Environment.NewLine +
                                     "JOIN   ( SELECT InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                BaseLevel," + Environment.NewLine +
                                     "                MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "         FROM   AI_MeterBase" + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,BaseLevel" + Environment.NewLine +
                                     "       )            dmb ON dmb.InvoiceID = mb.InvoiceID" + Environment.NewLine +
                                     "                       AND dmb.ContractDetailID = mb.ContractDetailID" + Environment.NewLine +
                                     "                       AND dmb.BaseLevel = mb.BaseLevel", _Connection);
                // Runs the numbering above. DetailID becomes RowID + 1 minus the smallest RowID
                // with the same InvoiceID, ContractDetailID and BaseLevel, so the first row
                // inserted for each group gets 1. Example: RowIDs 41, 42 and 43 become DetailIDs
                // 1, 2 and 3. The weighted inserts sorted by descending expected volume, so
                // DetailID 1 is the largest-volume meter there; for the even split it is the
                // lowest equipment ID.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Moves the rounding remainder of each billing and base level onto its DetailID 1
                // row, so that the shares add up exactly to the base amount. Example: three shares
                // of 33.33 sum to 99.99 against 100.00, so the first becomes 33.33 − (99.99 −
                // 100.00) = 33.34. Groups whose sum already matches are excluded by the inequality
                // test and left as they are.
                cmd = new SqlCommand("--Make rounding adjustments for the base to the first equipment/item in each billing" + Environment.NewLine +
                                     "UPDATE bo" + Environment.NewLine +
                                     "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" + Environment.NewLine +
                                     "FROM   AI_MeterBase                   bo" + Environment.NewLine +
                                     "JOIN   AI_ContBaseBillingToDistribute d  ON d.InvoiceID = bo.InvoiceID" + Environment.NewLine +
                                     "                                        AND d.ContractDetailID = bo.ContractDetailID" + Environment.NewLine +
                                     "                                        AND d.BaseLevel = bo.BaseLevel" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAmount = SUM(AllocatedAmount)," + Environment.NewLine +
                                     "                InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                BaseLevel," + Environment.NewLine +
                                     "                MinDetailID = MIN(DetailID)" + Environment.NewLine +
                                     "         FROM AI_MeterBase" + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,BaseLevel" + Environment.NewLine +
                                     "       )                              sm ON sm.InvoiceID = bo.InvoiceID" + Environment.NewLine +
                                     "                                        AND sm.ContractDetailID = bo.ContractDetailID" + Environment.NewLine +
                                     "                                        AND sm.BaseLevel = bo.BaseLevel" + Environment.NewLine +
                                     "WHERE  sm.SUMAmount <> d.BaseAmount" + Environment.NewLine +
                                     "AND    sm.MinDetailID = bo.DetailID", _Connection);
                // The adjusted row is the one with the smallest DetailID in the group. The join to
                // AI_ContBaseBillingToDistribute includes BaseLevel, so each level's shares are
                // compared only with that level's own amount.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Same adjustment for discounts. The weighted meter inserts write 0 into every
                // AllocatedDiscAmount, so for those billings the summed discount is 0 and the
                // first row receives the whole DiscAmount. Only the even split and the
                // no-equipment fallback spread the discount across rows themselves.
                cmd = new SqlCommand("--Make rounding adjustments for the disc to the first equipment in each billing" + Environment.NewLine +
                                     "UPDATE bo" + Environment.NewLine +
                                     "SET    AllocatedDiscAmount = bo.AllocatedDiscAmount - (sm.SUMAmount - d.DiscAmount)" + Environment.NewLine +
                                     "FROM   AI_MeterBase                   bo" + Environment.NewLine +
                                     "JOIN   AI_ContBaseBillingToDistribute d  ON d.InvoiceID = bo.InvoiceID" + Environment.NewLine +
                                     "                                        AND d.ContractDetailID = bo.ContractDetailID" + Environment.NewLine +
                                     "                                        AND d.BaseLevel = bo.BaseLevel" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAmount = SUM(AllocatedDiscAmount)," + Environment.NewLine +
                                     "                InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                BaseLevel," + Environment.NewLine +
                                     "                MinDetailID = MIN(DetailID)" + Environment.NewLine +
                                     "         FROM   AI_MeterBase" + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,BaseLevel" + Environment.NewLine +
                                     "       )                              sm ON sm.InvoiceID = bo.InvoiceID" + Environment.NewLine +
                                     "                                        AND sm.ContractDetailID = bo.ContractDetailID" + Environment.NewLine +
                                     "                                        AND sm.BaseLevel = bo.BaseLevel" + Environment.NewLine +
                                     "WHERE  sm.SUMAmount <> d.DiscAmount" + Environment.NewLine +
                                     "AND    sm.MinDetailID = bo.DetailID", _Connection);
                // Contract-level rounding finishes before any level 2 row exists, so the equipment
                // rows added below never join these groups.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);


                //Start distributing contract base to equipment level bases.  Need to first distribute to meters to determine how the base should be distributed on the equipment.
                cmd = new SqlCommand("--Start to distribute equipment base to meters" + Environment.NewLine +
                                     "SELECT bc.InvoiceID," + Environment.NewLine +
                                     "       bc.ContractDetailID," + Environment.NewLine +
                                     "       bc.ContractID," + Environment.NewLine +
                                     "       bc.BaseFromDate," + Environment.NewLine +
                                     "       bc.BaseToDate," + Environment.NewLine +
                                     "       e.BaseAmount," + Environment.NewLine +
                                     "       e.BillingEquipmentID," + Environment.NewLine +
                                     "       ISNULL(e.DistCodeID,0) AS BaseDistCodeID," + Environment.NewLine +
                                     "       EquipMeterGroupCount = 0," + Environment.NewLine +
                                     "       EquipTotalMGCoveredCopies = 0," + Environment.NewLine +
                                     "       WeightedTotalCoveredCopies = SUM(ISNULL(mg.AvgGroupRate,0) * ISNULL(mg.CoveredCopies,0))," + Environment.NewLine +
                                     "       AvgRate = AVG(ISNULL(mg.AvgGroupRate,0))," + Environment.NewLine +
                                     "       EquipCount = COUNT(e.InvoiceID)," + Environment.NewLine +
                                     "       ExpectedVolume = CAST(0 AS DECIMAL(18,4))," + Environment.NewLine +
                                     "       MeterCount = 0," + Environment.NewLine +
                                     "       HasExpValues = 1," + Environment.NewLine +
                                     "       AvgMeterRate = CAST(0 AS DECIMAL(18,6))," + Environment.NewLine +
                                     "       BaseLevel = 2" + Environment.NewLine +
                                     "INTO   dbo.AI_EquipBaseToDistribute" + Environment.NewLine +
                                     "FROM      SCBillingContracts   bc" + Environment.NewLine +
                                     "JOIN      AI_ContractBillings  cb ON cb.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                     "                                 AND cb.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                     "JOIN      SCBillingEquipments  e  ON e.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                     "                                 AND e.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                     "LEFT JOIN SCBillingMeters      m  ON m.BillingEquipmentID = e.BillingEquipmentID" + Environment.NewLine +
                                     "LEFT JOIN SCBillingMeterGroups mg ON mg.InvoiceID = bc.InvoiceID" + Environment.NewLine +
                                     "                                 AND mg.ContractDetailID = bc.ContractDetailID" + Environment.NewLine +
                                     "                                 AND mg.BillingMeterGroupID = m.BillingMeterGroupID" + Environment.NewLine +
                                     "                                 AND mg.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "WHERE   e.BaseAmount <> 0" + Environment.NewLine +
                                     "AND     e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "AND     bc.SumIndividualbaseRates = 1" + Environment.NewLine +
                                     "GROUP BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID,  e.DistCodeID, bc.BaseFromDate, bc.BaseToDate, e.BaseAmount,e.BillingEquipmentID" + Environment.NewLine +
                                     "ORDER BY bc.InvoiceID, bc.ContractDetailID, bc.ContractID,  e.DistCodeID, bc.BaseFromDate, bc.BaseToDate", _Connection);
                // Runs the SELECT ... INTO above, which creates AI_EquipBaseToDistribute as level
                // 2 work. It holds one row per type-1 equipment with a nonzero BaseAmount on
                // billings with SumIndividualbaseRates = 1, each carrying the equipment's own
                // amount and its DistCodeID, or 0 when that is null. Column types come from the
                // select list, so EquipMeterGroupCount, EquipTotalMGCoveredCopies and MeterCount,
                // written as the literal 0, are integers. There is no discount column, so
                // equipment-level shares carry no discount.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Replaces each equipment's summary with figures taken from distinct combinations
                // of equipment, meter group, rate and covered copies. A group therefore counts
                // once per equipment, however many of its meters sit on that equipment. Example:
                // two meters in group A and one in group B give EquipMeterGroupCount 2, and the
                // weighted covered copies add rate × copies once for A and once for B. Equipment
                // without qualifying meters keeps the values from the insert.
                cmd = new SqlCommand("--Set summary info for each equipment" + Environment.NewLine +
                                     "UPDATE d" + Environment.NewLine +
                                     "SET    EquipMeterGroupCount = v.EquipMeterGroupCount," + Environment.NewLine +
                                     "       AvgRate = v.EquipAvgGroupRate," + Environment.NewLine +
                                     "       WeightedTotalCoveredCopies = v.EquipWeightedCoveredCopies," + Environment.NewLine +
                                     "       EquipTotalMGCoveredCopies = v.EquipTotalMGCoveredCopies" + Environment.NewLine +
                                     "FROM   AI_EquipBaseToDistribute d" + Environment.NewLine +
                                     "JOIN   ( SELECT j.BillingEquipmentID," + Environment.NewLine +
                                     "                EquipMeterGroupCount = COUNT(j.BillingMeterGroupID)," + Environment.NewLine +
                                     "                EquipAvgGroupRate = AVG(j.AvgGroupRate)," + Environment.NewLine +
                                     "                EquipTotalMGCoveredCopies = SUM(j.CoveredCopies)," + Environment.NewLine +
                                     "                EquipWeightedCoveredCopies = SUM((j.AvgGroupRate * j.CoveredCopies))" + Environment.NewLine +
                                     "         FROM  ( SELECT DISTINCT" + Environment.NewLine +
                                     "                        m.BillingEquipmentID," + Environment.NewLine +
                                     "                        g.BillingMeterGroupID," + Environment.NewLine +
                                     "                        g.AvgGroupRate," + Environment.NewLine +
                                     "                        g.CoveredCopies" + Environment.NewLine +
                                     "                 FROM   SCBillingMeters      m" + Environment.NewLine +
                                     "                 JOIN   SCBillingEquipments  e  ON e.BillingEquipmentID = m.BillingEquipmentID" + Environment.NewLine +
                                     "                 JOIN   SCBillingMeterGroups g  ON g.BillingMeterGroupID = m.BillingMeterGroupID" + Environment.NewLine +
                                     "                                               AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "                 JOIN   AI_ContractBillings  cb ON cb.InvoiceID = g.InvoiceID" + Environment.NewLine +
                                     "                                               AND cb.ContractDetailID = g.ContractDetailID" + Environment.NewLine +
                                     "                 WHERE  e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "               ) j GROUP BY j.BillingEquipmentID" + Environment.NewLine +
                                     "       )                       v ON v.BillingEquipmentID = d.BillingEquipmentID", _Connection);
                // Runs the per-equipment group summary. Its weighted total becomes the denominator
                // of the group weight in the equipment-to-meter insert.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Creates AI_EquipBillingMGMeterCount with one row per equipment and meter group,
                // holding that pair's meter count and summed expected volume. The allocation
                // insert uses these as the within-group denominator, so a meter's volume share is
                // taken over the group's meters on the same equipment only. AllocatedAmount is
                // typed as a decimal by the 0.000000 literal.
                cmd = new SqlCommand("SELECT d.BillingEquipmentID," + Environment.NewLine +
                                     "       v.BillingMeterGroupID," + Environment.NewLine +
                                     "       v.MeterCount," + Environment.NewLine +
                                     "       v.ExpectedVolume," + Environment.NewLine +
                                     "       HasExpValues = (CASE WHEN v.ExpectedVolume = 0 THEN 0 ELSE 1 END)," + Environment.NewLine +
                                     "       AllocatedAmount = 0.000000" + Environment.NewLine +
                                     "INTO   dbo.AI_EquipBillingMGMeterCount" + Environment.NewLine +
                                     "FROM   AI_EquipBaseToDistribute d" + Environment.NewLine +
                                     "JOIN   ( SELECT e.BillingEquipmentID," + Environment.NewLine +
                                     "                g.BillingMeterGroupID," + Environment.NewLine +
                                     "                MeterCount = COUNT(m.BillingMeterID)," + Environment.NewLine +
                                     "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)" + Environment.NewLine +
                                     "         FROM   SCBillingMeters      m" + Environment.NewLine +
                                     "         JOIN   SCBillingEquipments  e ON e.BillingEquipmentID = m.BillingEquipmentID" + Environment.NewLine +
                                     "         JOIN   SCBillingMeterGroups g  ON g.BillingMeterGroupID = m.BillingMeterGroupID" + Environment.NewLine +
                                     "                                       AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "         JOIN   AI_ContractBillings  cb ON cb.InvoiceID = g.InvoiceID" + Environment.NewLine +
                                     "                                       AND cb.ContractDetailID = g.ContractDetailID" + Environment.NewLine +
                                     "         WHERE  e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "         GROUP BY e.BillingEquipmentID,g.BillingMeterGroupID" + Environment.NewLine +
                                     "       )                        v ON v.BillingEquipmentID = d.BillingEquipmentID", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Sets each equipment's ExpectedVolume, MeterCount, AvgMeterRate and HasExpValues.
                // MeterCount counts meters through their group ID. Unlike the contract-level
                // summary, HasExpValues here is 0 only when the average volume is 0, so one
                // zero-volume meter beside nonzero ones still leaves it at 1. Equipment without
                // qualifying meters keeps MeterCount 0, which the allocation below turns into a
                // share of 1.
                cmd = new SqlCommand("UPDATE d" + Environment.NewLine +
                                     "SET    ExpectedVolume = v.ExpectedVolume," + Environment.NewLine +
                                     "       MeterCount = v.Cnt," + Environment.NewLine +
                                     "       HasExpValues = v.HasExpValues," + Environment.NewLine +
                                     "       AvgMeterRate = v.AvgMeterRate" + Environment.NewLine +
                                     "FROM   AI_EquipBaseToDistribute d" + Environment.NewLine +
                                     "JOIN   ( SELECT m.BillingEquipmentID," + Environment.NewLine +
                                     "                ExpectedVolume = SUM(m.ExpectedMonthlyVolume)," + Environment.NewLine +
                                     "                AvgMeterRate = AVG(g.AvgGroupRate)," + Environment.NewLine +
                                     "                Cnt = COUNT(g.BillingMeterGroupID)," + Environment.NewLine +
                                     "                HasExpValues = (CASE WHEN AVG(m.ExpectedMonthlyVolume) = 0 THEN 0 ELSE 1 END)" + Environment.NewLine +
                                     "         FROM   SCBillingMeters      m" + Environment.NewLine +
                                     "         JOIN   SCBillingEquipments  e  ON e.BillingEquipmentID = m.BillingEquipmentID" + Environment.NewLine +
                                     "         JOIN   SCBillingMeterGroups g  ON g.BillingMeterGroupID = m.BillingMeterGroupID" + Environment.NewLine +
                                     "                                       AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter group" + Environment.NewLine +
                                     "         JOIN   AI_ContractBillings  cb ON cb.InvoiceID = g.InvoiceID" + Environment.NewLine +
                                     "                                        AND cb.ContractDetailID = g.ContractDetailID" + Environment.NewLine +
                                     "         WHERE  e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "         GROUP BY m.BillingEquipmentID" + Environment.NewLine +
                                     "       )                        v ON v.BillingEquipmentID = d.BillingEquipmentID;", _Connection);
                // Both equipment summaries must be in place before the insert below. It reads
                // MeterCount, WeightedTotalCoveredCopies and EquipMeterGroupCount from
                // AI_EquipBaseToDistribute, and the per-group volume and meter count from
                // AI_EquipBillingMGMeterCount.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Insert records that distribute equipment base to meters based on the weighted expected volume of the meters
                cmd = new SqlCommand("--Insert records that distribute equipment base to meters based on the weighted expected volume of the meters" + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       g.BillingMeterGroupID," + Environment.NewLine +
                                     "       g.ContractMeterGroupID," + Environment.NewLine +
                                     "       bm.BillingEquipmentID," + Environment.NewLine +
                                     "       bm.BillingMeterID," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS DistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(CASE WHEN d.MeterCount = 0 THEN 1" + Environment.NewLine +
                                     "                                    ELSE CASE WHEN d.MeterCount = 1 THEN 1" + Environment.NewLine +
                                     "                                              ELSE CASE WHEN d.WeightedTotalCoveredCopies <> 0 THEN ((g.CoveredCopies * g.AvgGroupRate)/(d.WeightedTotalCoveredCopies))" + Environment.NewLine +
                                     "                                                        ELSE (CASE WHEN ISNULL(d.EquipMeterGroupCount,0) = 0 THEN 1" + Environment.NewLine +
                                     "                                                                   ELSE (1/d.EquipMeterGroupCount)" + Environment.NewLine +
                                     "                                                              END)" + Environment.NewLine +
                                     "                                                   END * (CASE WHEN cn.ExpectedVolume = 0 THEN (CASE WHEN ISNULL(cn.MeterCount,0) = 0 THEN 1" + Environment.NewLine +
                                     "                                                                                                     ELSE 1.000000/CAST(cn.MeterCount AS DECIMAL(16,6))" + Environment.NewLine +
                                     "                                                                                                END)" + Environment.NewLine +
                                     "                                                               ELSE ((bm.ExpectedMonthlyVolume)/(cn.ExpectedVolume))" + Environment.NewLine +
                                     "                                                          END)" + Environment.NewLine +
                                     "                                         END" + Environment.NewLine +
                                     "                               END * d.BaseAmount," + Environment.NewLine +
                                     "                              2)," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       g.CoveredCopies," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       d.BaseLevel" + Environment.NewLine +
                                     "FROM      AI_EquipBaseToDistribute    d" + Environment.NewLine +
                                     "JOIN      SCBillingMeters             bm ON bm.BillingEquipmentID = d.BillingEquipmentID" + Environment.NewLine +
                                     "LEFT JOIN SCBillingMeterGroups        g  ON g.BillingMeterGroupID = bm.BillingMeterGroupID" + Environment.NewLine +
                                     "                                        AND g.BillMeterGroupBaseAmount = 0  --Exclude meter group base rate meter groups" + Environment.NewLine +
                                     "LEFT JOIN AI_EquipBillingMGMeterCount cn ON cn.BillingEquipmentID = d.BillingEquipmentID" + Environment.NewLine +
                                     "                                        AND g.BillingMeterGroupID = cn.BillingMeterGroupID" + Environment.NewLine +
                                     "ORDER BY d.InvoiceID, d.ContractDetailID, d.BaseDistCodeID, bm.ExpectedMonthlyVolume DESC", _Connection);
                // Runs the equipment-to-meter allocation above and writes rows with
                // IsContractLevel 0. A MeterCount of 0 or 1 gives a share of 1. Otherwise the
                // group weight (rate × covered copies over the equipment's weighted total)
                // multiplies the meter's share of its group volume on that equipment. Example:
                // equipment base 90.00, group weights 30 and 60, and the second group's meters at
                // volumes 100 and 200 give 60/90 × 1/3 × 90 = 20.00 and 40.00, with 30.00 for the
                // first group's single meter. Sorting by descending volume puts the largest meter
                // first for rounding.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Equipment in AI_EquipBaseToDistribute that received no IsContractLevel 0 share
                // gets one row with its full base amount. These rows are written with
                // IsContractLevel 1, so the per-equipment numbering and rounding below, which
                // filter on IsContractLevel 0, pass over them; each already equals its equipment
                // total.
                cmd = new SqlCommand("--Insert records for equipment/items with no meters on meter groups" + Environment.NewLine +
                                     "INSERT INTO AI_MeterBase" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       d.InvoiceID," + Environment.NewLine +
                                     "       d.ContractDetailID," + Environment.NewLine +
                                     "       d.ContractID," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       e.BillingEquipmentID," + Environment.NewLine +
                                     "       NULL," + Environment.NewLine +
                                     "       ISNULL(d.BaseDistCodeID,0) AS DistCodeID," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       d.BaseAmount," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       1," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       0," + Environment.NewLine +
                                     "       d.BaseLevel" + Environment.NewLine +
                                     "FROM      AI_EquipBaseToDistribute d" + Environment.NewLine +
                                     "JOIN      SCBillingEquipments      e ON e.BillingEquipmentID = d.BillingEquipmentID" + Environment.NewLine +
                                     "LEFT JOIN AI_MeterBase             b ON b.BillingEquipmentID = d.BillingEquipmentID" + Environment.NewLine +
                                     "                                    AND b.IsContractLevel = 0" + Environment.NewLine +
                                     "WHERE  b.BillingEquipmentID IS NULL" + Environment.NewLine +
                                     "AND    e.InvoiceID IS NOT NULL" + Environment.NewLine +
                                     "AND    e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "ORDER BY d.InvoiceID, d.ContractDetailID, d.BaseDistCodeID, e.BillingEquipmentID", _Connection);
                // From here AI_MeterBase holds every base share for levels 1, 2, 6 and 7. The
                // level 3 meter-group bases never pass through it and go straight into
                // AI_ContractBases below.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Level 3 lines are summed into one row per billing, accrual flag, branch,
                // division, balance sheet group, DistCodeID, GL, department, tax flag and tax
                // code. The identity RowID later becomes the DetailBaseID of the level 3 rows in
                // AI_ContractBases, and it keys their rounding groups. Creation gets a fixed
                // 300-second timeout.
                cmd = new SqlCommand("--Aggregate billing bases for meter group base rate billings since they are broken out by meter group and we don't retain the meter group reference." + Environment.NewLine +
                                     "CREATE TABLE dbo.AI_ContBillingBasesForMeterGroups(" + Environment.NewLine +
                                     "\tRowID INT IDENTITY(1,1) NOT NULL," + Environment.NewLine +
                                     "\tInvoiceID INT NOT NULL," + Environment.NewLine +
                                     "\tContractDetailID INT NOT NULL," + Environment.NewLine +
                                     "\tAccrual BIT NOT NULL," + Environment.NewLine +
                                     "\tBranchID INT NOT NULL," + Environment.NewLine +
                                     "\tDivisionID INT NOT NULL," + Environment.NewLine +
                                     "\tBalanceSheetGroupID INT NOT NULL," + Environment.NewLine +
                                     "\tDistCodeID INT NOT NULL," + Environment.NewLine +
                                     "\tBillingGLID INT NOT NULL," + Environment.NewLine +
                                     "\tBillingDeptID INT NULL," + Environment.NewLine +
                                     "\tTaxFlag INT NOT NULL," + Environment.NewLine +
                                     "\tTaxCodeID INT NULL," + Environment.NewLine +
                                     "\tDistribution DECIMAL(18,6) NOT NULL," + Environment.NewLine +
                                     "\tAmount MONEY NOT NULL" + Environment.NewLine +
                                     ")", _Connection);
                ExecuteNonQuery(cmd, 300);
                // GROUP BY puts NULL DeptID or TaxCodeID values into one group each, and
                // DistCodeID and TaxFlag are folded to 0 first. Amount is summed across the merged
                // lines, while Distribution keeps the smallest value. Example: lines of 40.00 and
                // 60.00 that both have Distribution 0.5 become one row of 100.00 with Distribution
                // 0.5.
                cmd = new SqlCommand("INSERT INTO AI_ContBillingBasesForMeterGroups" + Environment.NewLine +
                                     "SELECT bb.InvoiceID," + Environment.NewLine +
                                     "       bb.ContractDetailID," + Environment.NewLine +
                                     "       bb.Accrual," + Environment.NewLine +
                                     "       bb.BranchID," + Environment.NewLine +
                                     "       bb.DivisionID," + Environment.NewLine +
                                     "       bb.BalanceSheetGroupID," + Environment.NewLine +
                                     "       ISNULL(bb.DistCodeID,0)," + Environment.NewLine +
                                     "       bb.GLID," + Environment.NewLine +
                                     "       bb.DeptID," + Environment.NewLine +
                                     "       ISNULL(bb.TaxFlag,0)," + Environment.NewLine +
                                     "       bb.TaxCodeID," + Environment.NewLine +
                                     "       MIN(bb.Distribution)," + Environment.NewLine +
                                     "       Amt = SUM(bb.Amount)" + Environment.NewLine +
                                     "FROM   SCBillingBases      bb" + Environment.NewLine +
                                     "JOIN   AI_ContractBillings cb ON cb.InvoiceID = bb.InvoiceID" + Environment.NewLine +
                                     "                             AND cb.ContractDetailID = bb.ContractDetailID" + Environment.NewLine +
                                     "WHERE  BaseLevel = 3" + Environment.NewLine +
                                     "GROUP BY bb.InvoiceID,bb.ContractDetailID,bb.Accrual,bb.BranchID,bb.DivisionID,bb.BalanceSheetGroupID,ISNULL(bb.DistCodeID,0),bb.GLID, bb.DeptID, ISNULL(bb.TaxFlag,0), bb.TaxCodeID", _Connection);
                // The aggregate must exist before the level 3 insert, which takes its RowID as
                // DetailBaseID, its Amount as OrigBaseAmount and its Distribution as the
                // multiplier.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                

                //Insert into AI_ContractBases to keep track of contract level bases
                //Insert the bases for the records just inserted from the new tax rules
                //First insert records for meter group base rate
                cmd = new SqlCommand("--Populate AI_ContractBases with meter group base rate records" + Environment.NewLine +
                                     "INSERT INTO AI_ContractBases (DetailID, InvoiceID, ContractDetailID, DetailBaseID, BaseLevel," + Environment.NewLine +
                                     "                              OrigBaseAmount, OrigBaseDiscAmount, ContractID, BillingMeterGroupID," + Environment.NewLine +
                                     "                              ContractMeterGroupID, BillingEquipmentID, BillingMeterID, BranchID," + Environment.NewLine +
                                     "                              DivisionID, BalanceSheetGroupID, BaseDistCodeID, AllocatedAmount," + Environment.NewLine +
                                     "                              AllocatedDiscAmount, OrigAmount, OrigDiscAmount, OrigCovCopies," + Environment.NewLine +
                                     "                              AllocatedCovCopies, GLID, DeptID, DiscGLID, TaxFlag, TaxCodeID)" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       mg.InvoiceID," + Environment.NewLine +
                                     "       mg.ContractDetailID," + Environment.NewLine +
                                     "       bb.RowID," + Environment.NewLine +
                                     "       3 AS BaseLevel," + Environment.NewLine +
                                     "       bb.Amount," + Environment.NewLine +
                                     "       DiscAmount = 0," + Environment.NewLine +
                                     "       c.ContractID," + Environment.NewLine +
                                     "       b.BillingMeterGroupID," + Environment.NewLine +
                                     "       mg.ContractMeterGroupID," + Environment.NewLine +
                                     "       b.BillingEquipmentID," + Environment.NewLine +
                                     "       b.BillingMeterID, " + Environment.NewLine +
                                     "       bb.BranchID," + Environment.NewLine +
                                     "       bb.DivisionID," + Environment.NewLine +
                                     "       bb.BalanceSheetGroupID," + Environment.NewLine +
                                     "       mg.DistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(bb.Distribution * der.DistBaseAmount,2)," + Environment.NewLine +
                                     "       AllocatedDiscAmount = 0," + Environment.NewLine +
                                     "       der.DistBaseAmount," + Environment.NewLine +
                                     "       AllocatedDiscAmount = 0," + Environment.NewLine +
                                     "       OrigCovCopies = der.DistBilledCoveredCopies," + Environment.NewLine +
                                     "       AllocatedCovCopies = ROUND(bb.Distribution * der.DistBilledCoveredCopies,2)," + Environment.NewLine +
                                     "       bb.BillingGLID," + Environment.NewLine +
                                     "       bb.BillingDeptID," + Environment.NewLine +
                                     "       DiscGLID = NULL," + Environment.NewLine +
                                     "       bb.TaxFlag," + Environment.NewLine +
                                     "       bb.TaxCodeID" + Environment.NewLine +
                                     "FROM   SCBillingMeters                   b" + Environment.NewLine +
                                     "JOIN   SCBillingMeterGroups              mg ON mg.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN   SCBillingEquipments               e  ON e.InvoiceID = mg.InvoiceID" + Environment.NewLine +
                                     "                                           AND e.ContractDetailID = mg.ContractDetailID" + Environment.NewLine +
                                     "                                           AND e.BillingEquipmentID = b.BillingEquipmentID" + Environment.NewLine +
                                     "JOIN   SCBillingContracts                c  ON c.InvoiceID = mg.InvoiceID" + Environment.NewLine +
                                     "                                           AND c.ContractDetailID = mg.ContractDetailID" + Environment.NewLine +
                                     "JOIN   ( SELECT BillingMeterID," + Environment.NewLine +
                                     "                Accrual," + Environment.NewLine +
                                     "                SUM(DistBaseAmount) AS DistBaseAmount," + Environment.NewLine +
                                     "                SUM(DistBilledCoveredCopies) AS DistBilledCoveredCopies" + Environment.NewLine +
                                     "         FROM   SCBillingMeterBaseCycleCharges" + Environment.NewLine +
                                     "         GROUP BY BillingMeterID, Accrual" + Environment.NewLine +
                                     "       )                                 der ON der.BillingMeterID = b.BillingMeterID" + Environment.NewLine +
                                     "JOIN   AI_ContBillingBasesForMeterGroups bb ON bb.InvoiceID = mg.InvoiceID" + Environment.NewLine +
                                     "                                           AND bb.ContractDetailID = mg.ContractDetailID" + Environment.NewLine +
                                     "                                           AND bb.DistCodeID = mg.DistCodeID" + Environment.NewLine +
                                     "                                           AND ISNULL(bb.TaxCodeID,0) = ISNULL(CASE WHEN c.UseIndividualTaxCodes = 1 THEN e.TaxCodeID ELSE c.TaxCodeID END,0)" + Environment.NewLine +
                                     "WHERE  e.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "AND    ( der.DistBaseAmount <> 0 OR der.DistBilledCoveredCopies <> 0 )" + Environment.NewLine +
                                     "ORDER BY mg.InvoiceID,mg.ContractDetailID,c.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID, bb.RowID,b.BillingMeterGroupID,mg.ContractMeterGroupID,b.DistBaseAmount DESC, b.BillingEquipmentID,b.BillingMeterID", _Connection);
                // Runs the level 3 insert above. Each meter whose summed DistBaseAmount or
                // DistBilledCoveredCopies in SCBillingMeterBaseCycleCharges is nonzero is matched
                // to aggregated base rows of its billing with the same DistCodeID and tax code.
                // The tax code is the equipment's when the contract has UseIndividualTaxCodes = 1
                // and the contract's otherwise, with NULL compared as 0. AllocatedAmount is
                // ROUND(Distribution × DistBaseAmount, 2); for example 0.5 × 25.01 = 12.505 rounds
                // to 12.51. Values land by position in the column list, so the second
                // AllocatedDiscAmount alias fills OrigDiscAmount with 0.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Make rounding adjustments for the records just inserted
                cmd = new SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" + Environment.NewLine +
                                     "UPDATE mb" + Environment.NewLine +
                                     "SET   DetailID = (RowID + 1) - MinRowID" + Environment.NewLine +
                                     "FROM  AI_MeterBase mb" + Environment.NewLine +
                                     "JOIN  ( SELECT BillingEquipmentID," + Environment.NewLine +
                                     "               MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "        FROM AI_MeterBase" + Environment.NewLine +
                                     "        WHERE IsContractLevel = 0" + Environment.NewLine +
                                     "        GROUP BY BillingEquipmentID" + Environment.NewLine +
                                     "      )            dmb ON dmb.BillingEquipmentID = mb.BillingEquipmentID" + Environment.NewLine +
                                     "WHERE mb.IsContractLevel = 0", _Connection);
                // Runs the per-equipment numbering above. Among IsContractLevel 0 rows, DetailID
                // restarts at 1 for each BillingEquipmentID, following the RowID order of the
                // descending-volume insert, and replaces the 0 these rows were inserted with.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Makes each equipment's meter shares add up to its own base amount by moving the
                // difference onto the DetailID 1 row. Example: a first share of 60.00 and a second
                // of 29.99 against 90.00 raise the first to 60.01. Rows that carry a full
                // equipment amount are IsContractLevel 1 and stay out of this step.
                cmd = new SqlCommand("--Make rounding adjustments for the base to the first equipment/meter in each billing" + Environment.NewLine +
                                     "UPDATE bo" + Environment.NewLine +
                                     "SET    AllocatedAmount = bo.AllocatedAmount - (sm.SUMAmount - d.BaseAmount)" + Environment.NewLine +
                                     "FROM   AI_MeterBase             bo" + Environment.NewLine +
                                     "JOIN   AI_EquipBaseToDistribute d  ON d.BillingEquipmentID = bo.BillingEquipmentID" + Environment.NewLine +
                                     "JOIN ( SELECT SUMAmount = SUM(AllocatedAmount)," + Environment.NewLine +
                                     "              BillingEquipmentID," + Environment.NewLine +
                                     "              MinDetailID = MIN(DetailID)" + Environment.NewLine +
                                     "       FROM   AI_MeterBase" + Environment.NewLine +
                                     "       WHERE IsContractLevel = 0" + Environment.NewLine +
                                     "       GROUP BY BillingEquipmentID" + Environment.NewLine +
                                     "     )                          sm ON sm.BillingEquipmentID = bo.BillingEquipmentID" + Environment.NewLine +
                                     "WHERE  bo.IsContractLevel = 0" + Environment.NewLine +
                                     "AND    sm.SUMAmount <> d.BaseAmount" + Environment.NewLine +
                                     "AND    sm.MinDetailID = bo.DetailID", _Connection);
                // Equipment rounding has to run here. The renumbering by meter group two steps
                // later overwrites DetailID, and this step finds its target row by DetailID.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Spreads each meter group's covered copies over its meters, for every
                // AI_MeterBase row that has a meter. SumAmount is the expected volume of all
                // meters in the group, not only of those present in AI_MeterBase, and a zero total
                // falls back to an even split by meter count. The target column is INTEGER, so the
                // decimal result is truncated on assignment. Example: 1000 copies over three
                // meters of equal volume give 333 each, and the step after next adds the lost copy
                // back to the first row.
                cmd = new SqlCommand("--Set Allocated covered copies for each meter" + Environment.NewLine +
                                     "UPDATE bo" + Environment.NewLine +
                                     "SET    AllocatedCovCopies = CASE WHEN d.SumAmount = 0 THEN (CASE WHEN d.MeterCount <> 0 THEN (1.000000/CAST(d.MeterCount AS DECIMAL(16,6))) * bo.OrigCovCopies" + Environment.NewLine +
                                     "                                                                 ELSE bo.OrigCovCopies" + Environment.NewLine +
                                     "                                                            END)" + Environment.NewLine +
                                     "                                 ELSE bo.OrigCovCopies * (Case WHEN d.SumAmount = 0 THEN 1 ELSE g.ExpectedMonthlyVolume/d.SumAmount END)" + Environment.NewLine +
                                     "                            END" + Environment.NewLine +
                                     "FROM AI_MeterBase bo" + Environment.NewLine +
                                     "JOIN SCBillingMeters g ON g.BillingMeterID = bo.BillingMeterID" + Environment.NewLine +
                                     "JOIN ( SELECT bm.BillingMeterGroupID," + Environment.NewLine +
                                     "              SumAmount = SUM(bm.ExpectedMonthlyVolume)," + Environment.NewLine +
                                     "              MeterCount = COUNT(MeterID)" + Environment.NewLine +
                                     "       FROM   SCBillingMeters bm" + Environment.NewLine +
                                     "       JOIN   ( SELECT DISTINCT BillingMeterGroupID" + Environment.NewLine +
                                     "                FROM   AI_MeterBase" + Environment.NewLine +
                                     "                WHERE BillingMeterGroupID IS NOT NULL" + Environment.NewLine +
                                     "              )               b  ON b.BillingMeterGroupID = bm.BillingMeterGroupID" + Environment.NewLine +
                                     "             GROUP BY bm.BillingMeterGroupID" + Environment.NewLine +
                                     "     )                        d ON d.BillingMeterGroupID = bo.BillingMeterGroupID", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Renumbers DetailID per BillingMeterGroupID across every AI_MeterBase row that
                // has a group. The lowest RowID in each group becomes 1. The earlier billing-level
                // and equipment-level numbering has already been consumed by its rounding steps.
                cmd = new SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" + Environment.NewLine +
                                     "UPDATE mb" + Environment.NewLine +
                                     "SET    DetailID = (RowID + 1) - MinRowID" + Environment.NewLine +
                                     "FROM   AI_MeterBase mb" + Environment.NewLine +
                                     "JOIN   ( SELECT BillingMeterGroupID," + Environment.NewLine +
                                     "                MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "         FROM AI_MeterBase" + Environment.NewLine +
                                     "         GROUP BY BillingMeterGroupID" + Environment.NewLine +
                                     "       )            dmb ON dmb.BillingMeterGroupID = mb.BillingMeterGroupID" + Environment.NewLine +
                                     "WHERE mb.BillingMeterGroupID IS NOT NULL", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Gives the covered-copy truncation remainder to the DetailID 1 row of each meter
                // group. It measures against OrigCovCopies, the group's CoveredCopies copied onto
                // every row. Example: 333 + 333 + 333 = 999 against 1000 makes the first row 334.
                cmd = new SqlCommand("--Make rounding adjustments for the covered copies to the first meter in each billing meter group" + Environment.NewLine +
                                     "UPDATE bo" + Environment.NewLine +
                                     "SET    AllocatedCovCopies = bo.AllocatedCovCopies - (sm.SUMAmount - bo.OrigCovCopies)" + Environment.NewLine +
                                     "FROM   AI_MeterBase bo" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAmount = SUM(AllocatedCovCopies)," + Environment.NewLine +
                                     "                BillingMeterGroupID," + Environment.NewLine +
                                     "                MinDetailID = MIN(DetailID)" + Environment.NewLine +
                                     "         FROM   AI_MeterBase " + Environment.NewLine +
                                     "         WHERE BillingMeterGroupID IS NOT NULL" + Environment.NewLine +
                                     "         GROUP BY BillingMeterGroupID" + Environment.NewLine +
                                     "       )            sm ON sm.BillingMeterGroupID = bo.BillingMeterGroupID" + Environment.NewLine +
                                     "WHERE bo.BillingMeterGroupID IS NOT NULL" + Environment.NewLine +
                                     "AND   sm.SUMAmount <> bo.OrigCovCopies" + Environment.NewLine +
                                     "AND   sm.MinDetailID = bo.DetailID", _Connection);
                // Covered copies in AI_MeterBase are final after this step. Both merges below copy
                // them into OrigCovCopies of AI_ContractBases and split them by each base line's
                // share.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Insert records for non-zero distribution
                cmd = new SqlCommand("--Merge meter base info with SCBillingBases (non-Avalara)" + Environment.NewLine +
                                     "INSERT INTO AI_ContractBases (DetailID, InvoiceID, ContractDetailID, DetailBaseID, BaseLevel," + Environment.NewLine +
                                     "                              OrigBaseAmount, OrigBaseDiscAmount, ContractID, BillingMeterGroupID," + Environment.NewLine +
                                     "                              ContractMeterGroupID, BillingEquipmentID, BillingMeterID, BranchID," + Environment.NewLine +
                                     "                              DivisionID, BalanceSheetGroupID, BaseDistCodeID, AllocatedAmount," + Environment.NewLine +
                                     "                              AllocatedDiscAmount, OrigAmount, OrigDiscAmount, OrigCovCopies," + Environment.NewLine +
                                     "                              AllocatedCovCopies, GLID, DeptID, DiscGLID, TaxFlag, TaxCodeID)" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       b.InvoiceID," + Environment.NewLine +
                                     "       b.ContractDetailID," + Environment.NewLine +
                                     "       bb.DetailID," + Environment.NewLine +
                                     "       bb.BaseLevel," + Environment.NewLine +
                                     "       bb.Amount," + Environment.NewLine +
                                     "       bb.DiscAmount," + Environment.NewLine +
                                     "       b.ContractID," + Environment.NewLine +
                                     "       b.BillingMeterGroupID," + Environment.NewLine +
                                     "       b.ContractMeterGroupID," + Environment.NewLine +
                                     "       b.BillingEquipmentID," + Environment.NewLine +
                                     "       b.BillingMeterID, " + Environment.NewLine +
                                     "       bb.BranchID," + Environment.NewLine +
                                     "       bb.DivisionID," + Environment.NewLine +
                                     "       bb.BalanceSheetGroupID," + Environment.NewLine +
                                     "       b.BaseDistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(Case When d.Amt = 0 THEN 0 ELSE (bb.Amount/d.Amt) END * b.AllocatedAmount, 2)," + Environment.NewLine +
                                     "       AllocatedDiscAmount = CASE WHEN d.DiscAmt = 0 THEN 0 ELSE ROUND((bb.DiscAmount/d.DiscAmt) * b.AllocatedDiscAmount, 2) END," + Environment.NewLine +
                                     "       b.AllocatedAmount," + Environment.NewLine +
                                     "       b.AllocatedDiscAmount," + Environment.NewLine +
                                     "       OrigCovCopies = b.AllocatedCovCopies," + Environment.NewLine +
                                     "       AllocatedCovCopies = ROUND(Case When d.Amt = 0 THEN 0 ELSE (bb.Amount/d.Amt) END * b.AllocatedCovCopies, 0)," + Environment.NewLine +
                                     "       bb.GLID," + Environment.NewLine +
                                     "       bb.DeptID," + Environment.NewLine +
                                     "       bb.DiscGLID," + Environment.NewLine +
                                     "       bb.TaxFlag," + Environment.NewLine +
                                     "       bb.TaxCodeID" + Environment.NewLine +
                                     "FROM   AI_MeterBase   b" + Environment.NewLine +
                                     "JOIN   SCBillingBases bb ON bb.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                        AND bb.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                        AND bb.DistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                        AND bb.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "                        AND bb.BaseLevel IN (1,2,6,7)" + Environment.NewLine +
                                     "JOIN   ( SELECT b.InvoiceID," + Environment.NewLine +
                                     "                b.ContractDetailID," + Environment.NewLine +
                                     "                b.DistCodeID," + Environment.NewLine +
                                     "                b.BaseLevel," + Environment.NewLine +
                                     "                Amt = SUM(b.Amount)," + Environment.NewLine +
                                     "                DiscAmt = SUM(b.DiscAmount)" + Environment.NewLine +
                                     "          FROM SCBillingBases b" + Environment.NewLine +
                                     "          JOIN AI_ContractBillings cb ON cb.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                                     AND cb.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "          WHERE b.BaseLevel IN (1,2,6,7)" + Environment.NewLine +
                                     "          GROUP BY b.InvoiceID, b.ContractDetailID, b.DistCodeID, b.BaseLevel" + Environment.NewLine +
                                     "       )              d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                       AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                       AND d.DistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                       AND d.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "WHERE  ISNULL(bb.TaxCodeID, 0) <> (SELECT TaxCodeID From SHTaxCodes WHERE TaxCode='Avalara')" + Environment.NewLine +
                                     "OR     bb.BaseLevel = 1" + Environment.NewLine +
                                     "ORDER BY b.InvoiceID,b.ContractDetailID,b.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID, bb.DetailID,b.BillingMeterGroupID,b.ContractMeterGroupID,b.BillingEquipmentID,b.BillingMeterID", _Connection);
                // Runs the first merge above. It splits each AI_MeterBase share across the
                // SCBillingBases lines of levels 1, 2, 6 and 7 that have the same billing,
                // DistCodeID and level. Each line gets its fraction of the lines' total for that
                // key: a 60.00 share with lines of 30.00 and 70.00 yields 18.00 and 42.00. Covered
                // copies split the same way, rounded to whole copies, and a zero total yields 0.
                // Level 1 lines always pass, and other lines pass unless their tax code is the one
                // looked up by name in SHTaxCodes; if that lookup finds no row, the comparison is
                // never true and only level 1 passes.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Second merge, for lines carrying the tax code looked up by name. It covers only
                // levels 2, 6 and 7, because the first merge already took every level 1 line. It
                // also needs the share's equipment: through ISNULL, a line with a LocationID
                // matches only equipment at that location, a line without one matches any
                // equipment, and equipment without a LocationID never matches. Shares without a
                // BillingEquipmentID drop out at the equipment join.
                cmd = new SqlCommand("--Merge meter base info with SCBillingBases (Avalara)" + Environment.NewLine +
                                     "INSERT INTO AI_ContractBases (DetailID, InvoiceID, ContractDetailID, DetailBaseID, BaseLevel," + Environment.NewLine +
                                     "                              OrigBaseAmount, OrigBaseDiscAmount, ContractID, BillingMeterGroupID," + Environment.NewLine +
                                     "                              ContractMeterGroupID, BillingEquipmentID, BillingMeterID, BranchID," + Environment.NewLine +
                                     "                              DivisionID, BalanceSheetGroupID, BaseDistCodeID, AllocatedAmount," + Environment.NewLine +
                                     "                              AllocatedDiscAmount, OrigAmount, OrigDiscAmount, OrigCovCopies," + Environment.NewLine +
                                     "                              AllocatedCovCopies, GLID, DeptID, DiscGLID, TaxFlag, TaxCodeID)" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       b.InvoiceID," + Environment.NewLine +
                                     "       b.ContractDetailID," + Environment.NewLine +
                                     "       bb.DetailID," + Environment.NewLine +
                                     "       bb.BaseLevel," + Environment.NewLine +
                                     "       bb.Amount," + Environment.NewLine +
                                     "       bb.DiscAmount," + Environment.NewLine +
                                     "       b.ContractID," + Environment.NewLine +
                                     "       b.BillingMeterGroupID," + Environment.NewLine +
                                     "       b.ContractMeterGroupID," + Environment.NewLine +
                                     "       b.BillingEquipmentID," + Environment.NewLine +
                                     "       b.BillingMeterID, " + Environment.NewLine +
                                     "       bb.BranchID," + Environment.NewLine +
                                     "       bb.DivisionID," + Environment.NewLine +
                                     "       bb.BalanceSheetGroupID," + Environment.NewLine +
                                     "       b.BaseDistCodeID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(Case When d.Amt = 0 THEN 0 ELSE (bb.Amount/d.Amt) END * b.AllocatedAmount, 2)," + Environment.NewLine +
                                     "       AllocatedDiscAmount = CASE WHEN d.DiscAmt = 0 THEN 0 ELSE ROUND((bb.DiscAmount/d.DiscAmt) * b.AllocatedDiscAmount, 2) END," + Environment.NewLine +
                                     "       b.AllocatedAmount," + Environment.NewLine +
                                     "       b.AllocatedDiscAmount," + Environment.NewLine +
                                     "       OrigCovCopies = b.AllocatedCovCopies," + Environment.NewLine +
                                     "       AllocatedCovCopies = ROUND(Case When d.Amt = 0 THEN 0 ELSE (bb.Amount/d.Amt) END * b.AllocatedCovCopies, 0)," + Environment.NewLine +
                                     "       bb.GLID," + Environment.NewLine +
                                     "       bb.DeptID," + Environment.NewLine +
                                     "       bb.DiscGLID," + Environment.NewLine +
                                     "       bb.TaxFlag," + Environment.NewLine +
                                     "       bb.TaxCodeID" + Environment.NewLine +
                                     "FROM   AI_MeterBase   b" + Environment.NewLine +
                                     "JOIN   SCBillingEquipments be ON b.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
                                     "JOIN   SCBillingBases bb ON bb.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                        AND bb.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                        AND bb.DistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                        AND ISNULL(bb.LocationID, be.LocationID) = be.LocationID" + Environment.NewLine +
                                     "                        AND bb.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "                        AND bb.BaseLevel IN (2,6,7)" + Environment.NewLine +
                                     "JOIN   ( SELECT b.InvoiceID," + Environment.NewLine +
                                     "                b.ContractDetailID," + Environment.NewLine +
                                     "                b.DistCodeID," + Environment.NewLine +
                                     "                b.BaseLevel," + Environment.NewLine +
                                     "                Amt = SUM(b.Amount)," + Environment.NewLine +
                                     "                DiscAmt = SUM(b.DiscAmount)" + Environment.NewLine +
                                     "          FROM SCBillingBases b" + Environment.NewLine +
                                     "          JOIN AI_ContractBillings cb ON cb.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                                     AND cb.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "          WHERE b.BaseLevel IN (2,6,7)" + Environment.NewLine +
                                     "          GROUP BY b.InvoiceID, b.ContractDetailID, b.DistCodeID, b.BaseLevel" + Environment.NewLine +
                                     "       )              d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                       AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                       AND d.DistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                       AND d.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "WHERE  ISNULL(bb.TaxCodeID, 0) = (SELECT TaxCodeID From SHTaxCodes WHERE TaxCode='Avalara')" + Environment.NewLine +
                                     "ORDER BY b.InvoiceID,b.ContractDetailID,b.ContractID, bb.BranchID, bb.DivisionID, bb.BalanceSheetGroupID, bb.DistCodeID, bb.DetailID,b.BillingMeterGroupID,b.ContractMeterGroupID,b.BillingEquipmentID,b.BillingMeterID", _Connection);
                // Both merges must finish before the numbering below, because DetailID is assigned
                // over all AI_ContractBases rows of a group together, including the level 3 rows
                // inserted earlier.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Make rounding adjustments for the records just inserted
                cmd = new SqlCommand("--Populate the DetailID for each record so we can do rounding adjustments below" + Environment.NewLine +
                                     "UPDATE b" + Environment.NewLine +
                                     "SET    DetailID = (RowID + 1) - MinRowID" + Environment.NewLine +
                                     "FROM   AI_ContractBases b" + Environment.NewLine +
                                     "JOIN   ( SELECT InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                BranchID," + Environment.NewLine +
                                     "                DivisionID," + Environment.NewLine +
                                     "                BalanceSheetGroupID," + Environment.NewLine +
                                     "                BaseDistCodeID," + Environment.NewLine +
                                     "                DetailBaseID," + Environment.NewLine +
                                     "                BaseLevel," + Environment.NewLine +
                                     "                MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "         FROM AI_ContractBases " + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,BranchID,DivisionID,BalanceSheetGroupID,BaseDistCodeID,DetailBaseID,BaseLevel" + Environment.NewLine +
                                     "       )               d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                        AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                        AND d.BranchID = b.BranchID" + Environment.NewLine +
                                     "                        AND d.DivisionID = b.DivisionID" + Environment.NewLine +
                                     "                        AND d.BalanceSheetGroupID = b.BalanceSheetGroupID" + Environment.NewLine +
                                     "                        AND d.BaseDistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                        AND d.DetailBaseID = b.DetailBaseID" + Environment.NewLine +
                                     "                        AND d.BaseLevel = b.BaseLevel", _Connection);
                // Runs the numbering above on AI_ContractBases. DetailID restarts at 1 within each
                // combination of billing, branch, division, balance sheet group, DistCodeID,
                // DetailBaseID and base level, counted from the smallest RowID. The two rounding
                // steps that follow use that DetailID 1 row as their target.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Corrects each base line so that its shares sum to OrigBaseAmount, the line's own
                // amount, by adjusting the DetailID 1 row. Example: a 100.00 line spread as three
                // shares of 33.33 gains 0.01 on the first. For level 3 rows OrigBaseAmount is the
                // aggregated base amount, so their meter shares are forced to that total as well.
                cmd = new SqlCommand("--Adjust for rounding for base amount" + Environment.NewLine +
                                     "UPDATE b" + Environment.NewLine +
                                     "SET    AllocatedAmount = b.AllocatedAmount - (d.SUMAmount - b.OrigBaseAmount)" + Environment.NewLine +
                                     "FROM   AI_ContractBases b" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAmount = SUM(AllocatedAmount)," + Environment.NewLine +
                                     "                InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                BranchID," + Environment.NewLine +
                                     "                DivisionID," + Environment.NewLine +
                                     "                BalanceSheetGroupID," + Environment.NewLine +
                                     "                BaseDistCodeID," + Environment.NewLine +
                                     "                DetailBaseID," + Environment.NewLine +
                                     "                BaseLevel," + Environment.NewLine +
                                     "                MinDetailID = MIN(DetailID)" + Environment.NewLine +
                                     "         FROM AI_ContractBases " + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,BranchID,DivisionID,BalanceSheetGroupID,BaseDistCodeID,DetailBaseID,BaseLevel" + Environment.NewLine +
                                     "       )                d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                         AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                         AND d.BranchID = b.BranchID" + Environment.NewLine +
                                     "                         AND d.DivisionID = b.DivisionID" + Environment.NewLine +
                                     "                         AND d.BalanceSheetGroupID = b.BalanceSheetGroupID" + Environment.NewLine +
                                     "                         AND d.BaseDistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "                         AND d.DetailBaseID = b.DetailBaseID" + Environment.NewLine +
                                     "                         AND d.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "WHERE d.SUMAmount <> b.OrigBaseAmount" + Environment.NewLine +
                                     "AND   d.MinDetailID = b.DetailID", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Same correction for discounts. It skips rows whose OrigBaseDiscAmount is 0, and
                // the level 3 rows are written with 0 there, so this step never changes them.
                cmd = new SqlCommand("--Adjust for rounding for dist amount" + Environment.NewLine +
                                     "UPDATE b" + Environment.NewLine +
                                     "SET    AllocatedDiscAmount = b.AllocatedDiscAmount - (d.SUMAmount - b.OrigBaseDiscAmount)" + Environment.NewLine +
                                     "FROM AI_ContractBases b" + Environment.NewLine +
                                     "JOIN ( SELECT SUMAmount = SUM(AllocatedDiscAmount)," + Environment.NewLine +
                                     "              InvoiceID," + Environment.NewLine +
                                     "              ContractDetailID," + Environment.NewLine +
                                     "              BranchID," + Environment.NewLine +
                                     "              DivisionID," + Environment.NewLine +
                                     "              BalanceSheetGroupID," + Environment.NewLine +
                                     "              BaseDistCodeID," + Environment.NewLine +
                                     "              DetailBaseID," + Environment.NewLine +
                                     "              BaseLevel," + Environment.NewLine +
                                     "              MinDetailID = MIN(DetailID) " + Environment.NewLine +
                                     "       FROM AI_ContractBases " + Environment.NewLine +
                                     "       GROUP BY InvoiceID,ContractDetailID,BranchID,DivisionID,BalanceSheetGroupID,BaseDistCodeID,DetailBaseID,BaseLevel" + Environment.NewLine +
                                     "     ) d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "        AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "        AND d.BranchID = b.BranchID" + Environment.NewLine +
                                     "        AND d.DivisionID = b.DivisionID" + Environment.NewLine +
                                     "        AND d.BalanceSheetGroupID = b.BalanceSheetGroupID" + Environment.NewLine +
                                     "        AND d.BaseDistCodeID = b.BaseDistCodeID" + Environment.NewLine +
                                     "        AND d.DetailBaseID = b.DetailBaseID" + Environment.NewLine +
                                     "        AND d.BaseLevel = b.BaseLevel" + Environment.NewLine +
                                     "WHERE b.OrigBaseDiscAmount <> 0" + Environment.NewLine +
                                     "AND   d.SUMAmount <> b.OrigBaseDiscAmount" + Environment.NewLine +
                                     "AND   d.MinDetailID = b.DetailID", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Covered-copy correction for AI_ContractBases, grouped by billing, meter group
                // and DetailID, so each set holds the rows at the same position in different
                // base-line groups of one meter group. In each set the row with the lowest RowID
                // absorbs the difference between the summed AllocatedCovCopies and its own
                // OrigCovCopies. Rows whose OrigCovCopies is 0 are not changed.
                cmd = new SqlCommand("UPDATE b" + Environment.NewLine +
                                     "SET    AllocatedCovCopies = b.AllocatedCovCopies - (d.SUMAmount - b.OrigCovCopies)" + Environment.NewLine +
                                     "FROM AI_ContractBases b" + Environment.NewLine +
                                     "JOIN ( SELECT InvoiceID,ContractDetailID,BillingMeterGroupID,DetailID, SUMAmount = SUM(AllocatedCovCopies),  MinRowID = MIN(RowID) " + Environment.NewLine +
                                     "       FROM AI_ContractBases " + Environment.NewLine +
                                     "       WHERE BillingMeterGroupID IS NOT NULL" + Environment.NewLine +
                                     "       GROUP BY InvoiceID,ContractDetailID,BillingMeterGroupID,DetailID" + Environment.NewLine +
                                     "     ) d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "        AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "        AND d.DetailID = b.DetailID" + Environment.NewLine +
                                     "        AND d.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                                     "WHERE b.OrigCovCopies <> 0" + Environment.NewLine +
                                     "AND   d.SUMAmount <> b.OrigCovCopies" + Environment.NewLine +
                                     "AND   d.MinRowID = b.RowID", _Connection);
                // The three corrections run before the proration below, and nothing re-balances
                // covered copies after it.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Prorate overage cycle covered copies into base cycle overage cycles.  For base cycles beyond the 
                //first overage cycle we can end up with more covered copies than what is actually in the overage cycle.
                cmd = new SqlCommand("--Prorate overage cycle covered copies into base cycle overage cycles" + Environment.NewLine +
                                     "UPDATE cb " + Environment.NewLine +
                                     "SET    AllocatedCovCopies = AllocatedCovCopies * CAST((CAST(DATEDIFF(m," + Environment.NewLine +
                                     "                                                                     bc.BaseFromDate," + Environment.NewLine +
                                     "                                                                     DATEADD(d," + Environment.NewLine +
                                     "                                                                             1," + Environment.NewLine +
                                     "                                                                             bc.BaseToDate)" + Environment.NewLine +
                                     "                                                                    ) AS DECIMAL(16,6)" + Environment.NewLine +
                                     "                                                           )" + Environment.NewLine +
                                     "                                                       /" + Environment.NewLine +
                                     "                                                       CAST((CASE WHEN bc.OverageFromDate IS NOT NULL THEN DATEDIFF(m," + Environment.NewLine +
                                     "                                                                                                                    bc.OverageFromDate," + Environment.NewLine +
                                     "                                                                                                                    DATEADD(d, 1, bc.OverageToDate))" + Environment.NewLine +
                                     "                                                                  ELSE DATEDIFF(m, c.OverageLastBillingDate, c.OverageNextBillingDate)" + Environment.NewLine +
                                     "                                                             END) AS DECIMAL(16,6)" + Environment.NewLine +
                                     "                                                           )" + Environment.NewLine +
                                     "                                                      ) AS DECIMAL(16,6)" + Environment.NewLine +
                                     "                                                     )" + Environment.NewLine +
                                     "FROM AI_ContractBases   cb" + Environment.NewLine +
                                     "JOIN SCBillingContracts bc ON bc.InvoiceID = cb.InvoiceID" + Environment.NewLine +
                                     "                          AND bc.ContractDetailID = cb.ContractDetailID" + Environment.NewLine +
                                     "JOIN SCContracts        c  ON c.ContractID = bc.ContractID" + Environment.NewLine +
                                     "WHERE AllocatedCovCopies <> 0" + Environment.NewLine +
                                     "AND   0 <> (CASE WHEN bc.OverageFromDate IS NOT NULL THEN DATEDIFF(m,bc.OverageFromDate, bc.OverageToDate)" + Environment.NewLine +
                                     "                 ELSE DATEDIFF(m,c.OverageLastBillingDate, c.OverageNextBillingDate)" + Environment.NewLine +
                                     "            END)", _Connection);
                // Runs the proration above. AllocatedCovCopies is multiplied by the base period's
                // month count divided by the overage period's, cast to DECIMAL(16,6). Each count
                // is a DATEDIFF in months taken after adding one day to the end, so a period from
                // the first to the last day of one month counts as 1. The overage period uses the
                // billing's overage dates when OverageFromDate is set, and otherwise the
                // contract's last and next overage billing dates. Example: a 1-month base over a
                // 3-month overage gives 0.333333. Rows whose overage month difference, taken
                // without the added day, is 0 are left unchanged.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);


                //Insert data into overages table
                cmd = new SqlCommand("INSERT INTO dbo.AI_TempCoveredCopies (RowID," + Environment.NewLine +
                                     "                                      InvoiceID," + Environment.NewLine +
                                     "                                      ContractDetailID," + Environment.NewLine +
                                     "                                      BillingMeterGroupID," + Environment.NewLine +
                                     "                                      BillingEquipmentID," + Environment.NewLine +
                                     "                                      BillingMeterID," + Environment.NewLine +
                                     "                                      OrigCoveredCopies," + Environment.NewLine +
                                     "                                      DistCoveredCopies)" + Environment.NewLine +
                                     "SELECT ROW_NUMBER() OVER ( ORDER BY bmg.InvoiceID, bmg.ContractDetailID, b.BillingMeterGroupID, b.BillingEquipmentID, b.BillingMeterID )," + Environment.NewLine +
                                     "       bmg.InvoiceID," + Environment.NewLine +
                                     "       bmg.ContractDetailID," + Environment.NewLine +
                                     "       b.BillingMeterGroupID," + Environment.NewLine +
                                     "       b.BillingEquipmentID," + Environment.NewLine +
                                     "       b.BillingMeterID," + Environment.NewLine +
                                     "       OrigCoveredCopies = bmg.CoveredCopies," + Environment.NewLine +
                                     "       DistCoveredCopies = CAST(b.DistPercent * bmg.CoveredCopies AS INTEGER)" + Environment.NewLine +
                                     "FROM SCBillingMeters      b" + Environment.NewLine +
                                     "JOIN SCBillingMeterGroups bmg ON bmg.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                                     "JOIN SCBillingEquipments  be ON be.BillingEquipmentID = b.BillingEquipmentID" + Environment.NewLine +
                                     "JOIN AI_ContractBillings  cb  ON cb.InvoiceID = bmg.InvoiceID" + Environment.NewLine +
                                     "                             AND cb.ContractDetailID = bmg.ContractDetailID" + Environment.NewLine +
                                     "JOIN SCBillingContracts   bc  ON bc.InvoiceID = bmg.InvoiceID" + Environment.NewLine +
                                     "                             AND bc.ContractDetailID = bmg.ContractDetailID" + Environment.NewLine +
                                     "WHERE bc.OverageFromDate IS NOT NULL" + Environment.NewLine +
                                     "AND   bc.OverageToDate IS NOT NULL" + Environment.NewLine +
                                     "AND   be.ContractDetailTypeID = 1" + Environment.NewLine +
                                     "ORDER BY bmg.InvoiceID,bmg.ContractDetailID,b.BillingMeterGroupID,b.DistPercent DESC", _Connection);
                // Runs the insert above for type-1 equipment on billings with both overage dates.
                // RowID follows the ROW_NUMBER ordering by billing, meter group, equipment and
                // meter, so the lowest RowID of each group belongs to its lowest equipment and
                // meter IDs. DistCoveredCopies truncates DistPercent × CoveredCopies to an
                // integer: 0.3333 × 1000 = 333.3 becomes 333.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Gives each meter group's truncation remainder to its lowest-RowID row, so that
                // DistCoveredCopies sums to OrigCoveredCopies. Example: three shares of 333
                // against 1000 make that row 334. NULL shares count as 0 in the sum.
                cmd = new SqlCommand("UPDATE b" + Environment.NewLine +
                                     "SET    DistCoveredCopies = b.DistCoveredCopies - (d.SUMDistCoveredCopies - b.OrigCoveredCopies)" + Environment.NewLine +
                                     "FROM AI_TempCoveredCopies b" + Environment.NewLine +
                                     "JOIN ( SELECT SUMDistCoveredCopies = SUM(ISNULL(DistCoveredCopies,0))," + Environment.NewLine +
                                     "              BillingMeterGroupID," + Environment.NewLine +
                                     "              MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "       FROM   AI_TempCoveredCopies" + Environment.NewLine +
                                     "       GROUP BY BillingMeterGroupID" + Environment.NewLine +
                                     "     ) d ON d.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                                     "WHERE  d.MinRowID = b.RowID" + Environment.NewLine +
                                     "AND    d.SUMDistCoveredCopies <> b.OrigCoveredCopies", _Connection);
                // After this step each meter group's DistCoveredCopies sum to its CoveredCopies.
                // The overage build reads this column both for the billable-copy reduction and as
                // the covered copies it stores.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Holds the aggregated level 1 overage lines. The CREATE TABLE and the INSERT
                // appended below go to the server as one batch; SQL Server allows a batch to
                // create a table and then insert into it.
                var sql =
                    "CREATE TABLE dbo.AI_TempSCBillingOverages(" + Environment.NewLine +
                    "    BillingMeterGroupID INT, " + Environment.NewLine +
                    "    BranchID INT, " + Environment.NewLine +
                    "    DivisionID INT, " + Environment.NewLine +
                    "    BalanceSheetGroupID INT, " + Environment.NewLine +
                    "    GLID INT, " + Environment.NewLine +
                    "    DeptID INT, " + Environment.NewLine +
                    "    TaxFlag INT, " + Environment.NewLine +
                    "    TaxCodeID INT, " + Environment.NewLine +
                    "    InvoiceID INT, " + Environment.NewLine +
                    "    ContractDetailID INT, " + Environment.NewLine +
                    "    DetailID INT, " + Environment.NewLine +
                    "    Amount MONEY)" + Environment.NewLine + Environment.NewLine;

                // Merges the level 1 overage lines of billings in AI_ContractBillings that share
                // meter group, branch, division, balance sheet group, GL, department, tax flag,
                // tax code and billing into one row. The row keeps the smallest DetailID and the
                // summed Amount. NULLs in the grouping columns fall into one group. Example: lines
                // with DetailIDs 4 and 7 and amounts 10.00 and 15.00 become DetailID 4 with 25.00.
                sql +=
                "INSERT INTO dbo.AI_TempSCBillingOverages" + Environment.NewLine +
                "SELECT o.BillingMeterGroupID," + Environment.NewLine +
                "       o.BranchID," + Environment.NewLine +
                "       o.DivisionID," + Environment.NewLine +
                "       o.BalanceSheetGroupID," + Environment.NewLine +
                "       o.GLID," + Environment.NewLine +
                "       o.DeptID," + Environment.NewLine +
                "       o.TaxFlag," + Environment.NewLine +
                "       o.TaxCodeID," + Environment.NewLine +
                "       o.InvoiceID," + Environment.NewLine +
                "       o.ContractDetailID," + Environment.NewLine +
                "       MIN(o.DetailID)[DetailID]," + Environment.NewLine +
                "       SUM(o.Amount)[Amount]" + Environment.NewLine +
                "FROM   SCBillingOverages   o" + Environment.NewLine +
                "JOIN   AI_ContractBillings cb  ON cb.InvoiceID = o.InvoiceID AND cb.ContractDetailID = o.ContractDetailID" + Environment.NewLine +
                "WHERE  o.OverageLevel = 1" + Environment.NewLine +
                "GROUP BY o.BillingMeterGroupID, o.BranchID, o.DivisionID, o.BalanceSheetGroupID, o.GLID, o.DeptID, o.TaxFlag, o.TaxCodeID, o.InvoiceID, o.ContractDetailID";

                cmd = new SqlCommand(sql, _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Builds one row per type-1 equipment with its effective tax code: the equipment's
                // own TaxCodeID, or the contract billing's when the equipment has none. The
                // overage build below matches overage lines to meters through this tax code.
                sql = "CREATE TABLE dbo.AI_TempSCBillingEquiments (" + Environment.NewLine +
                "    BillingEquipmentID INT," + Environment.NewLine +
                "    BranchID int," + Environment.NewLine +
                "    DivisionID INT," + Environment.NewLine +
                "    BalanceSheetGroupID INT," + Environment.NewLine +
                "    TaxCodeID INT" + Environment.NewLine +
                ")" + Environment.NewLine + Environment.NewLine +

                "INSERT INTO dbo.AI_TempSCBillingEquiments" + Environment.NewLine +
                "SELECT e.BillingEquipmentID," + Environment.NewLine +
                "       e.BranchID," + Environment.NewLine +
                "       e.DivisionID," + Environment.NewLine +
                "       e.BalanceSheetGroupID," + Environment.NewLine + 
                "       ISNULL(e.TaxCodeID, c.TaxCodeID)[TaxCodeID]" + Environment.NewLine +
                "FROM   SCBillingEquipments e" + Environment.NewLine +
                "JOIN   SCBillingContracts  c ON c.InvoiceID = e.InvoiceID" + Environment.NewLine +
                "                            AND e.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
                "WHERE  ContractDetailTypeID = 1";
                cmd = new SqlCommand(sql, _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Build the new table with new entries where needed
                sql =
                    "INSERT INTO dbo.AI_TempBillingMetersX(InvoiceID," + Environment.NewLine +
                    "                                      ContractDetailID," + Environment.NewLine +
                    "                                      DetailID," + Environment.NewLine +
                    "                                      Amount," + Environment.NewLine +
                    "                                      BillingMeterGroupID," + Environment.NewLine +
                    "                                      BillingEquipmentID," + Environment.NewLine +
                    "                                      BillingMeterID," + Environment.NewLine +
                    "                                      BranchID," + Environment.NewLine +
                    "                                      DivisionID," + Environment.NewLine +
                    "                                      BalanceSheetGroupID," + Environment.NewLine +
                    "                                      DistOverageAmount," + Environment.NewLine +
                    "                                      DistBillableCopies," + Environment.NewLine +
                    "                                      CountedCopies," + Environment.NewLine +
                    "                                      GLID," + Environment.NewLine +
                    "                                      DeptID," + Environment.NewLine +
                    "                                      TaxFlag," + Environment.NewLine +
                    "                                      TaxCodeID," + Environment.NewLine +
                    "                                      DistCoveredCopies," + Environment.NewLine +
                    "                                      DistPercent)" + Environment.NewLine +
                    "SELECT bb.InvoiceID," + Environment.NewLine +
                    "       bb.ContractDetailID," + Environment.NewLine +
                    "       bb.DetailID," + Environment.NewLine +
                    "       bb.Amount," + Environment.NewLine +
                    "       b.BillingMeterGroupID," + Environment.NewLine +
                    "       b.BillingEquipmentID," + Environment.NewLine +
                    "       b.BillingMeterID," + Environment.NewLine +
                    "       bb.BranchID," + Environment.NewLine +
                    "       bb.DivisionID," + Environment.NewLine +
                    "       bb.BalanceSheetGroupID," + Environment.NewLine +
                    "       b.DistOverageAmount," + Environment.NewLine +
                    "       CASE WHEN bmg.OverageMethodID = 2 THEN CASE WHEN (b.DistBillableCopies - cc.DistCoveredCopies) > 0 THEN b.DistBillableCopies - cc.DistCoveredCopies ELSE 0 END" + Environment.NewLine +
                    "            ELSE b.DistBillableCopies" + Environment.NewLine +
                    "       END AS DistBillableCopies," + Environment.NewLine +
                    "       b.CountedCopies," + Environment.NewLine +
                    "       bb.GLID," + Environment.NewLine +
                    "       bb.DeptID," + Environment.NewLine +
                    "       bb.TaxFlag," + Environment.NewLine +
                    "       bb.TaxCodeID," + Environment.NewLine +
                    "       cc.DistCoveredCopies," + Environment.NewLine +
                    "       CASE WHEN ISNULL(bmg.TotalChargeAmount,0) = 0 THEN CASE WHEN bb.DetailID = 1 THEN 1.00 ELSE 0 END" + Environment.NewLine +
                    "            ELSE ROUND((CAST(bb.Amount AS DECIMAL(24,2))/CAST(bmg.TotalChargeAmount AS DECIMAL(24,2))),2)" + Environment.NewLine +
                    "       END AS DistPercent" + Environment.NewLine +
                    "FROM SCBillingMeters           b" + Environment.NewLine +
                    "JOIN SCBillingMeterGroups      bmg ON bmg.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                    "JOIN AI_TempSCBillingEquiments be  ON be.BillingEquipmentID = b.BillingEquipmentID" + Environment.NewLine +
                    "JOIN AI_TempSCBillingOverages  bb  ON bb.BillingMeterGroupID = b.BillingMeterGroupID" + Environment.NewLine +
                    "                                  AND bb.TaxCodeID = be.TaxCodeID" + Environment.NewLine +
                    "JOIN AI_ContractBillings       cb  ON cb.InvoiceID = bb.InvoiceID" + Environment.NewLine +
                    "                                  AND cb.ContractDetailID = bb.ContractDetailID" + Environment.NewLine +
                    "JOIN AI_TempCoveredCopies      cc  ON cc.BillingMeterGroupID = bb.BillingMeterGroupID" + Environment.NewLine +
                    "                                  AND cc.BillingMeterID = b.BillingMeterID";
                // Builds one row for each meter and each aggregated overage line of its meter
                // group. The tax-code join uses plain equality, so a NULL tax code on either side
                // finds no partner. The inner join to AI_TempCoveredCopies keeps only billings
                // with both overage dates. For OverageMethodID 2, billable copies drop by the
                // meter's distributed covered copies but never below 0: 500 − 334 = 166, while 200
                // − 334 gives 0. DistPercent is the line's share of TotalChargeAmount rounded to
                // two places (25.00 / 100.00 = 0.25). When that total is 0 or NULL, the DetailID 1
                // line takes 1.00 and the others take 0.
                cmd = new SqlCommand(sql, _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Copies the staged rows into AI_TempBillingMeters and numbers them with
                // ROW_NUMBER by InvoiceID, ContractDetailID and DetailID. Rows that tie on all
                // three columns, such as the meters of one overage line, get RowIDs in no
                // guaranteed order.
                sql =
                           "INSERT INTO dbo.AI_TempBillingMeters (RowID," + Environment.NewLine +
                           "                                      InvoiceID," + Environment.NewLine +
                           "                                      ContractDetailID," + Environment.NewLine +
                           "                                      DetailID," + Environment.NewLine +
                           "                                      Amount," + Environment.NewLine +
                           "                                      BillingMeterGroupID," + Environment.NewLine +
                           "                                      BillingEquipmentID," + Environment.NewLine +
                           "                                      BillingMeterID," + Environment.NewLine +
                           "                                      BranchID," + Environment.NewLine +
                           "                                      DivisionID," + Environment.NewLine +
                           "                                      BalanceSheetGroupID," + Environment.NewLine +
                           "                                      DistOverageAmount," + Environment.NewLine +
                           "                                      DistBillableCopies," + Environment.NewLine +
                           "                                      CountedCopies," + Environment.NewLine +
                           "                                      GLID," + Environment.NewLine +
                           "                                      DeptID," + Environment.NewLine +
                           "                                      TaxFlag," + Environment.NewLine +
                           "                                      TaxCodeID," + Environment.NewLine +
                           "                                      DistCoveredCopies," + Environment.NewLine +
                           "                                      DistPercent)" + Environment.NewLine +
                           "SELECT ROW_NUMBER() OVER ( ORDER BY InvoiceID, ContractDetailID, DetailID ) AS RowID," + Environment.NewLine +
                           "       InvoiceID," + Environment.NewLine +
                           "       ContractDetailID," + Environment.NewLine +
                           "       DetailID," + Environment.NewLine +
                           "       Amount," + Environment.NewLine +
                           "       BillingMeterGroupID," + Environment.NewLine +
                           "       BillingEquipmentID," + Environment.NewLine +
                           "       BillingMeterID," + Environment.NewLine +
                           "       BranchID," + Environment.NewLine +
                           "       DivisionID," + Environment.NewLine +
                           "       BalanceSheetGroupID," + Environment.NewLine +
                           "       DistOverageAmount," + Environment.NewLine +
                           "       DistBillableCopies," + Environment.NewLine +
                           "       CountedCopies," + Environment.NewLine +
                           "       GLID," + Environment.NewLine +
                           "       DeptID," + Environment.NewLine +
                           "       TaxFlag," + Environment.NewLine +
                           "       TaxCodeID," + Environment.NewLine +
                           "       DistCoveredCopies," + Environment.NewLine +
                           "       DistPercent" + Environment.NewLine +
                           "FROM   AI_TempBillingMetersX";
                cmd = new SqlCommand(sql, _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                //Insert records into the AI_ContractOverages table.  We can't do custdistributions or jobDistributions at this time.  They will be updated in the AP & AR DA's.
                cmd = new SqlCommand("INSERT INTO AI_ContractOverages (DetailID, InvoiceID, ContractDetailID, DetailOverageID," + Environment.NewLine +
                                     "                                 OrigOverageAmount, BillingMeterGroupID, BillingEquipmentID, BillingMeterID," + Environment.NewLine +
                                     "                                 BranchID, DivisionID, BalanceSheetGroupID," + Environment.NewLine +
                                     "                                 AllocatedAmount, OrigAmount, GLID, DeptID," + Environment.NewLine +
                                     "                                 TaxFlag, TaxCodeID, AllocatedCopies, OrigCopies," + Environment.NewLine +
                                     "                                 AllocatedCoveredCopies, OrigCoveredCopies, AllocatedCountedCopies, OrigCountedCopies)" + Environment.NewLine +
                                     "SELECT 0," + Environment.NewLine +
                                     "       b.InvoiceID," + Environment.NewLine +
                                     "       b.ContractDetailID," + Environment.NewLine +
                                     "       b.DetailID," + Environment.NewLine +
                                     "       b.Amount," + Environment.NewLine +
                                     "       b.BillingMeterGroupID," + Environment.NewLine +
                                     "       b.BillingEquipmentID," + Environment.NewLine +
                                     "       b.BillingMeterID," + Environment.NewLine +
                                     "       b.BranchID," + Environment.NewLine +
                                     "       b.DivisionID," + Environment.NewLine +
                                     "       b.BalanceSheetGroupID," + Environment.NewLine +
                                     "       AllocatedAmount = ROUND(b.DistPercent * b.DistOverageAmount,2)," + Environment.NewLine +
                                     "       b.DistOverageAmount," + Environment.NewLine +
                                     "       b.GLID," + Environment.NewLine +
                                     "       b.DeptID," + Environment.NewLine +
                                     "       b.TaxFlag," + Environment.NewLine +
                                     "       b.TaxCodeID," + Environment.NewLine +
                                     "       AllocatedCopies = ROUND(b.DistPercent * b.DistBillableCopies,2)," + Environment.NewLine +
                                     "       OrigCopies = b.DistBillableCopies," + Environment.NewLine +
                                     "       AllocatedCoveredCopies = ROUND(b.DistPercent * b.DistCoveredCopies,2)," + Environment.NewLine +
                                     "       OrigCoveredCopies = b.DistCoveredCopies," + Environment.NewLine +
                                     "       AllocatedCountedCopies = ROUND(b.DistPercent * b.CountedCopies,2)," + Environment.NewLine +
                                     "       OrigCountedCopies = b.CountedCopies" + Environment.NewLine +
                                     "FROM   AI_TempBillingMeters b" + Environment.NewLine +
                                     "ORDER BY b.InvoiceID,b.ContractDetailID,b.DetailID,b.GLID,b.DeptID,b.TaxFlag,b.TaxCodeID,b.BillingMeterGroupID,b.BillingEquipmentID,b.BillingMeterID", _Connection);
                // Runs the insert above, one AI_ContractOverages row for each meter and overage
                // line. The amount and each copy count are DistPercent times the meter's figure,
                // rounded to two places: 0.25 × 40.10 = 10.025 becomes 10.03. DetailOverageID
                // keeps the overage line's DetailID and OrigOverageAmount its summed amount.
                // DetailID stays 0 until the numbering below.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Numbers AI_ContractOverages rows from 1 within each combination of billing,
                // overage line, GL, department, tax flag and tax code, counted from the smallest
                // RowID. The join compares DeptID, TaxFlag and TaxCodeID through ISNULL(…, 0), so
                // rows with NULL in those columns still find their group; GLID is compared
                // directly.
                cmd = new SqlCommand("UPDATE b" + Environment.NewLine +
                                     "SET    DetailID = (RowID + 1) - MinRowID" + Environment.NewLine +
                                     "FROM AI_ContractOverages b" + Environment.NewLine +
                                     "JOIN ( SELECT InvoiceID," + Environment.NewLine +
                                     "              ContractDetailID," + Environment.NewLine +
                                     "              DetailOverageID," + Environment.NewLine +
                                     "              GLID," + Environment.NewLine +
                                     "              DeptID," + Environment.NewLine +
                                     "              TaxFlag," + Environment.NewLine +
                                     "              TaxCodeID," + Environment.NewLine +
                                     "              MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "       FROM AI_ContractOverages " + Environment.NewLine +
                                     "       GROUP BY InvoiceID,ContractDetailID,DetailOverageID,GLID,DeptID,TaxFlag,TaxCodeID" + Environment.NewLine +
                                     "     ) d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "        AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "        AND d.DetailOverageID = b.DetailOverageID" + Environment.NewLine +
                                     "        AND d.GLID = b.GLID" + Environment.NewLine +
                                     "        AND ISNULL(d.DeptID,0) = ISNULL(b.DeptID,0)" + Environment.NewLine +
                                     "        AND ISNULL(d.TaxFlag,0) = ISNULL(b.TaxFlag,0)" + Environment.NewLine +
                                     "        AND ISNULL(d.TaxCodeID,0) = ISNULL(b.TaxCodeID,0)", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Adjusts the lowest-RowID row of each billing, overage line and meter group so
                // that the allocated amounts sum to OrigOverageAmount. Example: three shares of
                // 33.33 against 100.00 lift that row to 33.34.
                cmd = new SqlCommand("UPDATE b" + Environment.NewLine +
                                     "SET    AllocatedAmount = b.AllocatedAmount - (d.SUMAmount - b.OrigOverageAmount)" + Environment.NewLine +
                                     "FROM   AI_ContractOverages b" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAmount = SUM(AllocatedAmount),InvoiceID,ContractDetailID,DetailOverageID,BillingMeterGroupID, MinRowID = MIN(RowID)" + Environment.NewLine +
                                     "         FROM   AI_ContractOverages " + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,DetailOverageID,BillingMeterGroupID" + Environment.NewLine +
                                     "       )                   d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                            AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                            AND d.DetailOverageID = b.DetailOverageID" + Environment.NewLine +
                                     "                            AND d.BillingMeterGroupID = b.BillingMeterGroupID " + Environment.NewLine +
                                     "WHERE  d.MinRowID = b.RowID" + Environment.NewLine +
                                     "AND    d.SUMAmount <> b.OrigOverageAmount", _Connection);
                // The amount correction works from RowID directly. The copy correction below
                // groups by the DetailID assigned two steps earlier, so that numbering has to stay
                // ahead of it.
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);
                // Same remainder handling for billable, covered and counted copies, grouped by
                // billing, the newly assigned DetailID and meter group. There is no inequality
                // filter, so every first row is updated, and its value is unchanged when the sums
                // already match. NULL covered and counted allocations count as 0 in the
                // adjustment.
                cmd = new SqlCommand("UPDATE b" + Environment.NewLine +
                                     "SET    AllocatedCopies = b.AllocatedCopies - (d.SUMAllocatedCopies - b.OrigCopies)," + Environment.NewLine +
                                     "       AllocatedCoveredCopies = ISNULL(b.AllocatedCoveredCopies,0) - (ISNULL(d.SUMAllocatedCoveredCopies,0) - b.OrigCoveredCopies)," + Environment.NewLine +
                                     "       AllocatedCountedCopies = ISNULL(b.AllocatedCountedCopies,0) - (ISNULL(d.SUMAllocatedCountedCopies,0) - b.OrigCountedCopies)" + Environment.NewLine +
                                     "FROM   AI_ContractOverages b" + Environment.NewLine +
                                     "JOIN   ( SELECT SUMAllocatedCopies = SUM(ISNULL(AllocatedCopies,0))," + Environment.NewLine +
                                     "                SUMAllocatedCoveredCopies = SUM(ISNULL(AllocatedCoveredCopies,0))," + Environment.NewLine +
                                     "                SUMAllocatedCountedCopies = SUM(ISNULL(AllocatedCountedCopies,0))," + Environment.NewLine +
                                     "                InvoiceID," + Environment.NewLine +
                                     "                ContractDetailID," + Environment.NewLine +
                                     "                DetailID," + Environment.NewLine +
                                     "                BillingMeterGroupID," + Environment.NewLine +
                                     "                MinRowID = MIN(RowID) " + Environment.NewLine +
                                     "         FROM   AI_ContractOverages " + Environment.NewLine +
                                     "         GROUP BY InvoiceID,ContractDetailID,DetailID,BillingMeterGroupID" + Environment.NewLine +
                                     "       )                   d ON d.InvoiceID = b.InvoiceID" + Environment.NewLine +
                                     "                            AND d.ContractDetailID = b.ContractDetailID" + Environment.NewLine +
                                     "                            AND d.DetailID = b.DetailID" + Environment.NewLine +
                                     "                            AND d.BillingMeterGroupID = b.BillingMeterGroupID " + Environment.NewLine +
                                     "WHERE  d.MinRowID = b.RowID", _Connection);
                ExecuteNonQuery(cmd, _regularTimeoutInSeconds);

                // Runs after every allocation and rounding step and before the finally block,
                // while the working tables still exist.
                TraceInstrumentContractBaseBilling();
            }
            catch (Exception ex)
            {
                // Keeps the caught exception as InnerException and prefixes its message with the
                // method name. The finally block still runs before the new exception leaves the
                // method.
                throw new ApplicationException("GetContractBaseBillingDetails: " + ex.Message, ex);
            }

            finally
            {
                // Runs on success and on failure alike. If this call throws while an exception is
                // already propagating, the new exception replaces the ApplicationException from
                // the catch block, as C# does for any exception thrown in a finally block.
                ClearContractBaseBillingTempTables();
            }
        }
    }
}
