/*
 * Builds lease-accrual ledger detail rows for the analytics database by passing data through a
 * chain of intermediate SQL tables on the shared _Connection. SetupContractAccrualDetailTempTables
 * first asks ClearContractAccrualDetailTempTables to drop leftover intermediate tables. It then
 * creates the three lease tables and AI_ContBaseAccrualToDistribute, so it has to run before
 * GetContractLeaseAccrualDetails. That method fills the lease tables in a fixed order:
 * distribution percentages, per-equipment totals, per-equipment distributions, and finally two
 * inserts into gldSubDetails in the database named by AnalyticsReference. Each statement reads
 * what the earlier ones wrote, so the steps cannot be reordered. The clear routine obeys timeout
 * and keep-tables flags, so intermediate tables can outlive a failed or configured run.
 */
using System;
using System.Data.SqlClient;


namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Runs six INSERT ... SELECT statements in sequence, each one a separate ExecuteNonQuery
        /// call with the regular timeout. The first four fill
        /// AI_LeaseAccrualDistributionPercentages, AI_LeaseAccrualTotalsByEquipment (twice) and
        /// AI_LeaseAccrualDistributions. The last two turn those distributions into paired ledger
        /// lines in gldSubDetails. The AI_ tables must already exist, which
        /// SetupContractAccrualDetailTempTables arranges. Nothing here clears the tables first, so
        /// running the method twice without a fresh setup would insert every row again.
        /// </summary>
        private void GetContractLeaseAccrualDetails()
        {
            // Lease accrual: recreate the original distribution percentages
            SqlCommand cmdLeaseAccrDistPercent = new SqlCommand("-- Lease accrual: recreate the original distribution percentages" + Environment.NewLine +
                                                                "INSERT INTO AI_LeaseAccrualDistributionPercentages(AccrualID, ContractDetailID, DistCodeID, DistCodeDetailTypeID, BranchID, DivisionID, BalanceSheetGroupID, BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID, Distribution)" + Environment.NewLine +
                                                                "SELECT AccrualID," + Environment.NewLine +
                                                                "       ContractDetailID," + Environment.NewLine +
                                                                "       DistCodeID," + Environment.NewLine +
                                                                "       DistCodeDetailTypeID," + Environment.NewLine +
                                                                "       BranchID," + Environment.NewLine +
                                                                "       DivisionID," + Environment.NewLine +
                                                                "       BalanceSheetGroupID," + Environment.NewLine +
                                                                "       BillingGLID," + Environment.NewLine +
                                                                "       BillingDeptID," + Environment.NewLine +
                                                                "       AccrualGLID," + Environment.NewLine +
                                                                "       AccrualDeptID," + Environment.NewLine +
                                                                "       MIN(Distribution)" + Environment.NewLine +
                                                                "FROM   SCAccrualLeases" + Environment.NewLine +
                                                                "GROUP BY AccrualID, ContractDetailID, DistCodeID, DistCodeDetailTypeID, BranchID, DivisionID, BalanceSheetGroupID, BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID",
                                                                _Connection);
            // GROUP BY on every column except Distribution collapses duplicate SCAccrualLeases
            // rows into one percentage row per key. MIN picks the smallest value when duplicates
            // disagree. For example, two rows with the same keys and Distribution 0.5 give one row
            // of 0.5, while rows of 0.4 and 0.6 give 0.4. This table must be filled before the
            // distribution insert, which joins to it.
            this.ExecuteNonQuery(cmdLeaseAccrDistPercent, this._regularTimeoutInSeconds);

            // Lease accrual: get totals by equipment for lease-preterm/principal and postterm
            SqlCommand cmdLeaseAccrTotalsByEquip = new SqlCommand("-- Lease accrual: get totals by equipment for lease-preterm/principal and postterm" + Environment.NewLine +
                                                                    "INSERT INTO AI_LeaseAccrualTotalsByEquipment(AccrualID, ContractDetailID, EquipmentDetailID, DistCodeDetailTypeID, Amount)" + Environment.NewLine +
                                                                    "SELECT be.AccrualID," + Environment.NewLine +
                                                                    "       be.ContractDetailID," + Environment.NewLine +
                                                                    "       be.EquipmentDetailID," + Environment.NewLine +
                                                                    "       CASE becc.DistCodeDetailTypeID WHEN 2 THEN 2" + Environment.NewLine +
                                                                    "                                      WHEN 3 THEN 4" + Environment.NewLine +
                                                                    "                                      WHEN 6 THEN 6" + Environment.NewLine +
                                                                    "       END AS DistCodeDetailTypeID," + Environment.NewLine +
                                                                    "       SUM( CASE becc.DistCodeDetailTypeID WHEN 2 THEN becc.LeaseAmount --Lease/Pre-term" + Environment.NewLine +
                                                                    "                                           WHEN 3 THEN becc.PrincipalAmount --Principal" + Environment.NewLine +
                                                                    "                                           WHEN 6 THEN becc.LeaseAmount --Post-term" + Environment.NewLine +
                                                                    "            END ) AS Amount" + Environment.NewLine +
                                                                    "FROM   SCAccrualEquipments                be" + Environment.NewLine +
                                                                    "JOIN   SCAccrualEquipmentBaseCycleCharges becc ON becc.AccrualID=be.AccrualID" + Environment.NewLine +
                                                                    "                                              AND becc.ContractDetailID=be.ContractDetailID" + Environment.NewLine +
                                                                    "                                              AND becc.EquipmentDetailID = be.EquipmentDetailID" + Environment.NewLine +
                                                                    "WHERE  DistCodeDetailTypeID IN (2,3,6)" + Environment.NewLine +
                                                                    "GROUP BY be.AccrualID, be.ContractDetailID, be.EquipmentDetailID, CASE becc.DistCodeDetailTypeID WHEN 2 THEN 2 WHEN 3 THEN 4 WHEN 6 THEN 6 END",
                    _Connection);
            // Turns each equipment's base-cycle charges into one total per charge kind. Type 2
            // keeps LeaseAmount, type 6 keeps LeaseAmount, and type 3 keeps PrincipalAmount but is
            // relabelled as type 4. Rows of any other type are filtered out by the WHERE clause.
            // The same CASE appears in GROUP BY so the relabelled type is the grouping key. For
            // example, two type 3 charges with principal 50 and 30 give one row of type 4 with
            // Amount 80.
            this.ExecuteNonQuery(cmdLeaseAccrTotalsByEquip, this._regularTimeoutInSeconds);

            // Lease accrual: get totals by equipment for interest
            SqlCommand cmdLeaseAccrInt = new SqlCommand("--  Lease accrual: get totals by equipment for interest" + Environment.NewLine +
                                                        "INSERT INTO AI_LeaseAccrualTotalsByEquipment(AccrualID, ContractDetailID, EquipmentDetailID, DistCodeDetailTypeID, Amount)" + Environment.NewLine +
                                                        "SELECT be.AccrualID," + Environment.NewLine +
                                                        "       be.ContractDetailID," + Environment.NewLine +
                                                        "       be.EquipmentDetailID," + Environment.NewLine +
                                                        "       5," + Environment.NewLine +
                                                        "       SUM(becc.InterestAmount)" + Environment.NewLine +
                                                        "FROM   SCAccrualEquipments                be" + Environment.NewLine +
                                                        "JOIN   SCAccrualEquipmentBaseCycleCharges becc ON becc.AccrualID=be.AccrualID" + Environment.NewLine +
                                                        "                                              AND becc.ContractDetailID=be.ContractDetailID" + Environment.NewLine +
                                                        "                                              AND becc.EquipmentDetailID = be.EquipmentDetailID" + Environment.NewLine +
                                                        "WHERE  DistCodeDetailTypeID IN (3) --Interest from principal/interest" + Environment.NewLine +
                                                        "GROUP BY be.AccrualID, be.ContractDetailID, be.EquipmentDetailID",
                    _Connection);
            // Adds the interest half of the type 3 charges as a second row per equipment with the
            // fixed type 5, summing InterestAmount. Continuing the example, type 3 charges with
            // interest 15 and 5 add a type 5 row of 20 beside the type 4 principal row of 80. This
            // must run after the previous insert only in the sense that both feed the same totals
            // table; both must finish before the distribution step reads it.
            this.ExecuteNonQuery(cmdLeaseAccrInt, this._regularTimeoutInSeconds);

            // Splits each equipment total across the GL, department, branch, division and
            // balance-sheet group targets by multiplying it by the matching percentage. The
            // percentage row is matched on accrual, contract detail, dist code and the totals'
            // detail type. This means the relabelled types 4 and 5 only produce output when
            // AI_LeaseAccrualDistributionPercentages holds rows with those types. The
            // SCAccrualContracts join adds no columns; as an inner join it keeps only equipment
            // with a matching accrual-contract row. Only equipment rows whose ContractDetailTypeID
            // is 2 take part.
            SqlCommand cmdLeaseAccrDist = new SqlCommand("INSERT INTO AI_LeaseAccrualDistributions(AccrualID, ContractDetailID, EquipmentDetailID, EquipmentID, ParentItemID, LocationID, DistCodeID, DistCodeDetailTypeID, BranchID, DivisionID, BalanceSheetGroupID, BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID, Amount)" + Environment.NewLine +
                                                      "SELECT be.AccrualID," + Environment.NewLine +
                                                      "       be.ContractDetailID," + Environment.NewLine +
                                                      "       be.EquipmentDetailID," + Environment.NewLine +
                                                      "       be.EquipmentID," + Environment.NewLine +
                                                      "       be.ItemID," + Environment.NewLine +
                                                      "       be.LocationID," + Environment.NewLine +
                                                      "       be.DistCodeID," + Environment.NewLine +
                                                      "       becc.DistCodeDetailTypeID," + Environment.NewLine +
                                                      "       d.BranchID," + Environment.NewLine +
                                                      "       d.DivisionID," + Environment.NewLine +
                                                      "       d.BalanceSheetGroupID," + Environment.NewLine +
                                                      "       d.BillingGLID," + Environment.NewLine +
                                                      "       d.BillingDeptID," + Environment.NewLine +
                                                      "       d.AccrualGLID," + Environment.NewLine +
                                                      "       d.AccrualDeptID," + Environment.NewLine +
                                                      "       ROUND(becc.Amount * d.Distribution, 2) AS Amount" + Environment.NewLine +
                                                      "FROM   SCAccrualEquipments                    be" + Environment.NewLine +
                                                      "JOIN   AI_LeaseAccrualTotalsByEquipment       becc ON becc.AccrualID=be.AccrualID" + Environment.NewLine +
                                                      "                                                  AND becc.ContractDetailID=be.ContractDetailID" + Environment.NewLine +
                                                      "                                                  AND becc.EquipmentDetailID = be.EquipmentDetailID" + Environment.NewLine +
                                                      "JOIN   SCAccrualContracts                     bc   ON bc.AccrualID = be.AccrualID" + Environment.NewLine +
                                                      "                                                  AND bc.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                                                      "JOIN   AI_LeaseAccrualDistributionPercentages d    ON d.AccrualID = be.AccrualID" + Environment.NewLine +
                                                      "                                                  AND d.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                                                      "                                                  AND d.DistCodeID = be.DistCodeID" + Environment.NewLine +
                                                      "                                                  AND d.DistCodeDetailTypeID = becc.DistCodeDetailTypeID" + Environment.NewLine +
                                                      "WHERE  be.ContractDetailTypeID = 2", _Connection);
            // ROUND(..., 2) is applied per target row, so the split pieces are rounded
            // independently. For example, a total of 1000.00 with three targets at 0.333333 each
            // gives 333.33 three times, which sums to 999.99. The per-equipment total and the sum
            // of its distribution rows can therefore differ by a few cents.
            this.ExecuteNonQuery(cmdLeaseAccrDist, this._regularTimeoutInSeconds);


            // Compose the expenses by inserting into the gldSubDetails table
            SqlCommand subDetLeaseAccrual = new SqlCommand("-- 3. Lease accrual" + Environment.NewLine +
                                                             "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + System.Environment.NewLine +
                                                             "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + System.Environment.NewLine +
                                                             "                                     Reference, Date, Period, BranchID," + System.Environment.NewLine +
                                                             "                                     Description, ContractID, BillToID," + System.Environment.NewLine +
                                                             "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + System.Environment.NewLine +
                                                             "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + System.Environment.NewLine +
                                                             "                                     FromDate, ToDate, FromPeriod, ToPeriod," + System.Environment.NewLine +
                                                             "                                     [CreatorID], [CreateDate])" + System.Environment.NewLine +
                                                             "SELECT ld.AccrualGLID," + System.Environment.NewLine +
                                                             "       ld.AccrualDeptID," + System.Environment.NewLine +
                                                             "       NULL AS ItemID," + System.Environment.NewLine +
                                                             "       NULL AS ModelID," + System.Environment.NewLine +
                                                             "       NULL AS ParentModelID," + System.Environment.NewLine +
                                                             "       ld.EquipmentID," + System.Environment.NewLine +
                                                             "       NULL AS MeterID," + System.Environment.NewLine +
                                                             "       ld.Amount," + System.Environment.NewLine +
                                                             "       a.TransactionTypeID," + System.Environment.NewLine +
                                                             "       a.AccrualNumber AS Reference," + System.Environment.NewLine +
                                                             "       a.Date," + System.Environment.NewLine +
                                                             "       a.Period," + System.Environment.NewLine +
                                                             "       ld.BranchID," + System.Environment.NewLine +
                                                             "       LEFT(tt.TransactionType + ' ' + dt.Description, 255) AS Description," + System.Environment.NewLine +
                                                             "       c.ContractID," + System.Environment.NewLine +
                                                             "       a.BillToID," + System.Environment.NewLine +
                                                             "       a.CustomerID," + System.Environment.NewLine +
                                                             "       ld.DivisionID," + System.Environment.NewLine +
                                                             "       ld.BalanceSheetGroupID," + System.Environment.NewLine +
                                                             "       NULL AS InterCompanyBalanceSheetGroupID," + System.Environment.NewLine +
                                                             "       NULL AS ShipToID," +  System.Environment.NewLine +
                                                             "       NULL AS VendorID," + System.Environment.NewLine +
                                                             "       NULL AS SalesRepID," + System.Environment.NewLine +
                                                             "       NULL AS TechnicianID," + System.Environment.NewLine +
                                                             "       c.BaseFromDate," + System.Environment.NewLine +
                                                             "       c.BaseToDate," + System.Environment.NewLine +
                                                             "       a.Period AS FromPeriod," + System.Environment.NewLine +
                                                             "       a.Period AS ToPeriod," + System.Environment.NewLine +
                                                             "       a.CreatorID," + System.Environment.NewLine +
                                                             "       a.CreateDate" + System.Environment.NewLine +
                                                             "FROM   AI_LeaseAccrualDistributions     ld" + System.Environment.NewLine +
                                                             "JOIN   SCAccruals                        a  ON ld.AccrualID=a.AccrualID" + System.Environment.NewLine +
                                                             "JOIN   SCAccrualContracts                c  ON a.AccrualID=c.AccrualID" + System.Environment.NewLine +
                                                             "                                           AND ld.ContractDetailID=c.ContractDetailID" + System.Environment.NewLine +
                                                             "JOIN   SHTransactionTypes                tt ON a.TransactionTypeID=tt.TransactionTypeID" + System.Environment.NewLine +
                                                             "JOIN   SCContractBaseDistCodeDetailTypes dt ON ld.DistCodeDetailTypeID=dt.BaseDistCodeDetailTypeID" + System.Environment.NewLine +
                                                             "WHERE  ld.Amount <> 0.0",
                                                             _Connection);
            // Writes each distribution row as a positive amount against the accrual GL account and
            // department. Rows whose amount rounded to zero are left out by the WHERE clause. The
            // reference comes from the accrual number, and the description is the transaction type
            // name and the detail-type description joined by a space, cut to 255 characters.
            // FromPeriod and ToPeriod are both the accrual's Period, while the dates come from the
            // contract's base range. The target database name is concatenated from
            // AnalyticsReference rather than passed as a parameter. Item, model and ship-to
            // columns stay NULL here.
            this.ExecuteNonQuery(subDetLeaseAccrual, this._regularTimeoutInSeconds);

            // Compose the accruals as negative of the revenues by inserting into the gldSubDetails table
            SqlCommand subDetLeaseAccrualNegativeRev = new SqlCommand("-- 4. Lease Accrual" + Environment.NewLine +
                                                                    "INSERT INTO " + this.AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + System.Environment.NewLine +
                                                                    "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + System.Environment.NewLine +
                                                                    "                                     Reference, Date, Period, BranchID," + System.Environment.NewLine +
                                                                    "                                     Description, ContractID, BillToID," + System.Environment.NewLine +
                                                                    "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + System.Environment.NewLine +
                                                                    "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + System.Environment.NewLine +
                                                                    "                                     FromDate, ToDate, FromPeriod, ToPeriod," + System.Environment.NewLine +
                                                                    "                                     [CreatorID], [CreateDate])" + System.Environment.NewLine +
                                                                    "SELECT ld.BillingGLID," + System.Environment.NewLine +
                                                                    "       ld.BillingDeptID," + System.Environment.NewLine +
                                                                    "       ISNULL(e.ItemID, ic.ItemID) AS ItemID," + System.Environment.NewLine +
                                                                    "       ISNULL(e.ItemID, ic.ItemID) AS ParentItemID," + System.Environment.NewLine +
                                                                    "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + System.Environment.NewLine +
                                                                    "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + System.Environment.NewLine +
                                                                    "       ld.EquipmentID," + System.Environment.NewLine +
                                                                    "       NULL AS MeterID," + System.Environment.NewLine +
                                                                    "       -ld.Amount," + System.Environment.NewLine +
                                                                    "       a.TransactionTypeID," + System.Environment.NewLine +
                                                                    "       a.AccrualNumber AS Reference," + System.Environment.NewLine +
                                                                    "       a.Date," + System.Environment.NewLine +
                                                                    "       a.Period," + System.Environment.NewLine +
                                                                    "       ld.BranchID," + System.Environment.NewLine +
                                                                    "       LEFT(tt.TransactionType + ' ' + dt.Description, 255) AS Description," + System.Environment.NewLine +
                                                                    "       c.ContractID," + System.Environment.NewLine +
                                                                    "       a.BillToID," + System.Environment.NewLine +
                                                                    "       a.CustomerID," + System.Environment.NewLine +
                                                                    "       ld.DivisionID," + System.Environment.NewLine +
                                                                    "       ld.BalanceSheetGroupID," + System.Environment.NewLine +
                                                                    "       NULL AS InterCompanyBalanceSheetGroupID," + System.Environment.NewLine +
                                                                    "       ISNULL(ld.LocationID, a.CustomerID) AS ShipToID," + System.Environment.NewLine +
                                                                    "       NULL AS VendorID," + System.Environment.NewLine +
                                                                    "       NULL AS SalesRepID," + System.Environment.NewLine +
                                                                    "       NULL AS TechnicianID," + System.Environment.NewLine +
                                                                    "       c.BaseFromDate," + System.Environment.NewLine +
                                                                    "       c.BaseToDate," + System.Environment.NewLine +
                                                                    "       a.Period AS FromPeriod," + System.Environment.NewLine +
                                                                    "       a.Period AS ToPeriod," + System.Environment.NewLine +
                                                                    "       a.CreatorID," + System.Environment.NewLine +
                                                                    "       a.CreateDate" + System.Environment.NewLine +
                                                                    "FROM      AI_LeaseAccrualDistributions     ld" + System.Environment.NewLine +
                                                                    "JOIN      SCAccruals                        a  ON ld.AccrualID=a.AccrualID" + System.Environment.NewLine +
                                                                    "JOIN      SCAccrualContracts                c  ON a.AccrualID=c.AccrualID" + System.Environment.NewLine +
                                                                    "                                              AND ld.ContractDetailID=c.ContractDetailID" + System.Environment.NewLine +
                                                                    "JOIN      SHTransactionTypes                tt ON a.TransactionTypeID=tt.TransactionTypeID" + System.Environment.NewLine +
                                                                    "JOIN      SCContractBaseDistCodeDetailTypes dt ON ld.DistCodeDetailTypeID=dt.BaseDistCodeDetailTypeID" + System.Environment.NewLine +
                                                                    "LEFT JOIN SCEquipments                      e  ON e.EquipmentID = ld.EquipmentID" + System.Environment.NewLine +
                                                                    "LEFT JOIN ICItems                           ic ON ic.ItemID = ld.ParentItemID" + System.Environment.NewLine +
                                                                    "WHERE  ld.Amount <> 0",
                                                                    _Connection);
            // Writes the offsetting line for every row of the previous insert, using the billing
            // GL account and department with the amount negated. Together the two inserts make
            // each distribution a balanced pair; for example, 333.33 becomes +333.33 on
            // AccrualGLID and -333.33 on BillingGLID. Item and model come from the equipment when
            // it has them, and otherwise from the ICItems row of ParentItemID. The same value
            // fills both ItemID and ParentItemID, and likewise ModelID and ParentModelID. ShipToID
            // falls back to the accrual's CustomerID when the row has no LocationID. Both joins
            // are LEFT, so missing equipment or item rows leave those columns NULL rather than
            // dropping the line.
            this.ExecuteNonQuery(subDetLeaseAccrualNegativeRev, this._regularTimeoutInSeconds);
        }

        /// <summary>
        /// Prepares the working tables that GetContractLeaseAccrualDetails and other accrual steps
        /// write into. It calls the clear routine first and then issues one CREATE TABLE or CREATE
        /// INDEX statement per call. The table definitions here fix the column sets the later
        /// INSERT statements name, so a column added to an insert needs a matching column here.
        /// </summary>
        private void SetupContractAccrualDetailTempTables()
        {
            // Drops leftovers from an earlier run so the CREATE TABLE statements below do not hit
            // existing names. The clear routine returns early, without dropping anything, when a
            // timeout or a keep-tables flag is set.
            this.ClearContractAccrualDetailTempTables();
            
            // The percentages table stores Distribution as DECIMAL(18,6), so values are kept to
            // six decimal places when copied from SCAccrualLeases. The EquipmentDetailID column is
            // declared here but is not in the percentages insert's column list, so it stays NULL.
            SqlCommand cmdCreateLeaseAccrDistPercent = new SqlCommand("---- Create the intermdiate tables required" + System.Environment.NewLine +
                                                                    "CREATE TABLE dbo.AI_LeaseAccrualDistributionPercentages (" + System.Environment.NewLine +
                                                                    "    AccrualID            INT," + System.Environment.NewLine +
                                                                    "    ContractDetailID     INT," + System.Environment.NewLine +
                                                                    "    EquipmentDetailID    INT," + System.Environment.NewLine +
                                                                    "    DistCodeID           INT," + System.Environment.NewLine +
                                                                    "    DistCodeDetailTypeID INT," + System.Environment.NewLine +
                                                                    "    BranchID             INT," + System.Environment.NewLine +
                                                                    "    DivisionID           INT," + System.Environment.NewLine +
                                                                    "    BalanceSheetGroupID  INT," + System.Environment.NewLine +
                                                                    "    BillingGLID          INT," + System.Environment.NewLine +
                                                                    "    BillingDeptID        INT," + System.Environment.NewLine +
                                                                    "    AccrualGLID          INT," + System.Environment.NewLine +
                                                                    "    AccrualDeptID        INT," + System.Environment.NewLine +
                                                                    "    Distribution DECIMAL(18,6)" + System.Environment.NewLine +
                                                                    ")", _Connection);
            // Called without a timeout argument, unlike the inserts, so it runs with whatever that
            // overload of ExecuteNonQuery applies.
            this.ExecuteNonQuery(cmdCreateLeaseAccrDistPercent);

            // Holds one row per equipment, charge kind and GL target. Amount is MONEY, and the two
            // gldSubDetails inserts read it back for the positive and negated lines.
            SqlCommand cmdCreateLeaseAccrDist = new SqlCommand("CREATE TABLE dbo.AI_LeaseAccrualDistributions (" + System.Environment.NewLine +
                                                                "    AccrualID            INT," + System.Environment.NewLine +
                                                                "    ContractDetailID     INT," + System.Environment.NewLine +
                                                                "    EquipmentDetailID    INT," + System.Environment.NewLine +
                                                                "    EquipmentID          INT," + System.Environment.NewLine +
                                                                "    ParentItemID         INT," + System.Environment.NewLine +
                                                                "    LocationID           INT," + System.Environment.NewLine +
                                                                "    DistCodeID           INT," + System.Environment.NewLine +
                                                                "    DistCodeDetailTypeID INT," + System.Environment.NewLine +
                                                                "    BranchID             INT," + System.Environment.NewLine +
                                                                "    DivisionID           INT," + System.Environment.NewLine +
                                                                "    BalanceSheetGroupID  INT," + System.Environment.NewLine +
                                                                "    BillingGLID          INT," + System.Environment.NewLine +
                                                                "    BillingDeptID        INT," + System.Environment.NewLine +
                                                                "    AccrualGLID          INT," + System.Environment.NewLine +
                                                                "    AccrualDeptID        INT," + System.Environment.NewLine +
                                                                "    Amount               MONEY" + System.Environment.NewLine +
                                                                ")", _Connection);
            // Must exist before the fourth insert in GetContractLeaseAccrualDetails, which fills
            // it, and before the two ledger inserts, which read it.
            this.ExecuteNonQuery(cmdCreateLeaseAccrDist);

            // Receives rows from two inserts: types 2, 4 and 6 from the lease/principal statement,
            // and type 5 from the interest statement. There is no key, so each equipment can have
            // up to four rows, one per type.
            SqlCommand cmdCreateLeaseAccrTotalsByEquipment = new SqlCommand("CREATE TABLE dbo.AI_LeaseAccrualTotalsByEquipment (" + System.Environment.NewLine +
                                                                            "    AccrualID            INT," + System.Environment.NewLine +
                                                                            "    ContractDetailID     INT," + System.Environment.NewLine +
                                                                            "    EquipmentDetailID    INT," + System.Environment.NewLine +
                                                                            "    DistCodeDetailTypeID INT," + System.Environment.NewLine +
                                                                            "    Amount               MONEY" + System.Environment.NewLine +
                                                                            ")", _Connection);
            // Created last of the three lease tables; the order among them does not matter, since
            // none of them is read until GetContractLeaseAccrualDetails runs.
            this.ExecuteNonQuery(cmdCreateLeaseAccrTotalsByEquipment);

            // Creates a further intermediate table that this file neither fills nor reads. Its NOT
            // NULL columns (identifiers, BaseAmount, InvoiceID, BillingCD, MeterCount,
            // HasExpValues) reject inserts that leave them empty. The clear routine drops this
            // table along with the lease tables.
            SqlCommand cmdCreateContBaseAccrualToDistribute = new SqlCommand("CREATE TABLE dbo.AI_ContBaseAccrualToDistribute(" + System.Environment.NewLine +
                                                                       "    AccrualID int NOT NULL," + System.Environment.NewLine +
                                                                       "    ContractDetailID int NOT NULL," + System.Environment.NewLine +
                                                                       "    ContractID int NOT NULL," + System.Environment.NewLine +
                                                                       "    BaseDistCodeID INT NOT NULL," + System.Environment.NewLine +
                                                                       "    BaseFromDate datetime NULL," + System.Environment.NewLine +
                                                                       "    BaseToDate datetime NULL," + System.Environment.NewLine +
                                                                       "    BaseAmount money NOT NULL," + System.Environment.NewLine +
                                                                       "    InvoiceID int NOT NULL," + System.Environment.NewLine +
                                                                       "    BillingCD int NOT NULL," + System.Environment.NewLine +
                                                                       "    WeightedTotalCoveredCopies decimal(38, 12) NULL," + System.Environment.NewLine +
                                                                       "    AvgRate decimal(38, 6) NULL," + System.Environment.NewLine +
                                                                       "    BMGCnt int NULL," + System.Environment.NewLine +
                                                                       "    ExpectedVolume decimal(18, 4) NULL," + System.Environment.NewLine +
                                                                       "    MeterCount int NOT NULL," + System.Environment.NewLine +
                                                                       "    HasExpValues int NOT NULL," + System.Environment.NewLine +
                                                                       "    AvgMeterRate decimal(18, 6) NULL)",
                this._Connection);
            // Passes the regular timeout explicitly, unlike the three lease-table creates above.
            this.ExecuteNonQuery(cmdCreateContBaseAccrualToDistribute, this._regularTimeoutInSeconds);

            // The nonclustered index shares its name with the table. It orders rows by AccrualID,
            // ContractDetailID, ContractID and then BaseAmount, so lookups filtered on the leading
            // columns can use it.
            SqlCommand cmdCreateContBaseAccrualToDistributeIndex = new SqlCommand("CREATE NONCLUSTERED INDEX AI_ContBaseAccrualToDistribute ON dbo.AI_ContBaseAccrualToDistribute ( AccrualID ASC, ContractDetailID ASC, ContractID ASC, BaseAmount ASC )",
                                                                                this._Connection);
            // Must run after the table exists; dropping the table in the clear routine removes the
            // index with it.
            this.ExecuteNonQuery(cmdCreateContBaseAccrualToDistributeIndex, this._regularTimeoutInSeconds);
        }

        /// <summary>
        /// Drops every intermediate table used by the contract-accrual steps, each through its own
        /// IF EXISTS check so that a missing table is skipped rather than raising an error. Before
        /// dropping, it checks three conditions in turn and logs a message and returns on the first
        /// that holds. The conditions are a recorded SQL timeout, an exception together with the
        /// keep-on-exception flag, and the keep-always flag. It is called at the start of setup, so
        /// these flags also decide whether setup starts from empty tables.
        /// </summary>
        private void ClearContractAccrualDetailTempTables()
        {
            // A single command variable is reassigned for each DROP statement below; each new
            // SqlCommand replaces the previous reference.
            SqlCommand sqlCommand = null;

            // Checked first, so after a timeout the tables are kept whatever the keep flags say,
            // and the run leaves its intermediate data in place.
            if (this._timedOutOnSQLExecution)
            {
                // Logs the reason through RecordInformationalText before leaving, so the run's log
                // shows why the tables are still present.
                this.RecordInformationalText("Contract Accrual Detail Temp Tables not cleared on timeout");
                // Nothing below runs, so no DROP statement is sent after a timeout.
                return;
            }
            // Both static flags must be true: an exception alone still lets the tables be dropped,
            // and the keep flag alone has no effect unless an exception was recorded. Because the
            // flags are static, their values are shared by every AnalyticsDataProcess instance in
            // the process.
            if (AnalyticsDataProcess._sqlExceptionThrown
                 &&
                AnalyticsDataProcess._keepIntermediateTablesIfExceptionThrown)
            {
                // Records why the drop was skipped, so the kept tables can be traced to the
                // earlier exception.
                this.RecordInformationalText("Contract Accrual Detail Temp Tables not removed because an exception was thrown");
                // Returns before any drop, keeping the tables' contents as they stood when the
                // exception was recorded.
                return;
            }
            else if (AnalyticsDataProcess._keepIntermediateTablesAlways)
            {
                // The keep-always flag is only reached when the exception condition above is
                // false; when both hold, the exception message is the one logged.
                this.RecordInformationalText("GL Transaction Subdetail Temp Tables not removed by explicit setting.");
                // Returns with all intermediate tables left in place, so a following setup call
                // meets tables that already exist.
                return;
            }

            // sys.objects with type N'U' limits the match to user tables, so an object of another
            // kind with the same name is not dropped. OBJECT_ID resolves the bracketed dbo name,
            // and the DROP runs only when a row is found.
            string sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_ContMeterGroupVolume]') AND type=N'U') DROP TABLE dbo.AI_ContMeterGroupVolume";
            // The command is bound to the same _Connection as every other statement in this class,
            // so all drops run on that one connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Passes 100 in the position where the other calls in this file pass
            // _regularTimeoutInSeconds. The same value is used for every drop below.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Same guarded-drop pattern for the second meter-group volume table; each table has
            // its own statement so one missing table does not stop the rest.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_ContMeterGroupVolume2]') AND type=N'U') DROP TABLE dbo.AI_ContMeterGroupVolume2";
            // A fresh SqlCommand is built for each statement rather than changing the text of the
            // previous one.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed immediately, so each drop is sent before the next statement is built.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the equipment meter-group count table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_EquipMGMeterCount]') AND type=N'U') DROP TABLE dbo.AI_EquipMGMeterCount";
            // Bound to the shared connection like the others.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Uses the same 100 argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the second equipment meter-group count table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_EquipMGMeterCount2]') AND type=N'U') DROP TABLE dbo.AI_EquipMGMeterCount2";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Sent with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the bases overage invoice table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_BasesOverageInvoice]') AND type=N'U') DROP TABLE dbo.AI_BasesOverageInvoice";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Drops the table created in SetupContractAccrualDetailTempTables; its index goes with
            // it, so the index need not be dropped separately before setup recreates both.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_ContBaseAccrualToDistribute]') AND type=N'U') DROP TABLE dbo.AI_ContBaseAccrualToDistribute";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Must succeed before setup's CREATE TABLE for the same name, or that create would
            // find the table already present.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual base distribution table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_AccrualBaseToDistribute]') AND type=N'U') DROP TABLE dbo.AI_AccrualBaseToDistribute";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual equipment distribution table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_AccrualEquipToDistribute]') AND type=N'U') DROP TABLE dbo.AI_AccrualEquipToDistribute";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Sent with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual equipment base distribution table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_AccrualEquipBaseToDistribute]') AND type=N'U') DROP TABLE dbo.AI_AccrualEquipBaseToDistribute";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the second meter base table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_MeterBase2]') AND type=N'U') DROP TABLE dbo.AI_MeterBase2";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Sent with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual contract bases table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_AccrualContractBases]') AND type=N'U') DROP TABLE dbo.AI_AccrualContractBases";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual meter base table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_AccrualMeterBase]') AND type=N'U') DROP TABLE dbo.AI_AccrualMeterBase";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Sent with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Guarded drop for the accrual bases by meter group table.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_ContAccrualBasesForMeterGroups]') AND type=N'U') DROP TABLE dbo.AI_ContAccrualBasesForMeterGroups";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Drops the percentages table that the first lease insert fills; setup recreates it
            // right after this routine returns.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseAccrualDistributionPercentages]') AND type=N'U') DROP TABLE dbo.AI_LeaseAccrualDistributionPercentages";
            // New command for this drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Removing it also discards any rows left from an earlier run, which would otherwise
            // be matched again by the distribution join.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Drops the per-target distribution table read by both gldSubDetails inserts; leftover
            // rows here would otherwise be written to the ledger a second time.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseAccrualDistributions]') AND type=N'U') DROP TABLE dbo.AI_LeaseAccrualDistributions";
            // New command on the shared connection.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // Executed with the same argument as the other drops.
            this.ExecuteNonQuery(sqlCommand, 100);

            // Drops the per-equipment totals table last; since none of these tables references
            // another, the order of the drops does not matter.
            sqlClearTable = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseAccrualTotalsByEquipment]') AND type=N'U') DROP TABLE dbo.AI_LeaseAccrualTotalsByEquipment";
            // New command for the final drop.
            sqlCommand = new SqlCommand(sqlClearTable, this._Connection);
            // After this call every listed intermediate table is gone, leaving setup free to
            // create the lease tables and AI_ContBaseAccrualToDistribute from scratch.
            this.ExecuteNonQuery(sqlCommand, 100);
        }
    }
}
