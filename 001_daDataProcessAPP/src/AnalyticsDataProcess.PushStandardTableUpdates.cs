/*
 * Rebuilds the contract-by-equipment summary table scdContractEquipments and fills in its revenue,
 * cost, margin and meter-click figures from customer transaction details. PushStandardTableUpdates
 * runs a fixed series of SQL statements one after another through the ExecuteNonQuery helper, each
 * with the regular timeout. The order matters: rows are deleted, re-inserted from contract
 * details, topped up from transaction details, cleared, and only then given totals. The early
 * statements go through _Connection and qualify each table with the AnalyticsReference prefix,
 * while the later ones go through _ConnectionDA and use unprefixed names. Any failure stops the
 * series and is rethrown with the text of the statement that failed.
 */
using System;
using System.Data.SqlClient;
using DG.Utils;

namespace da_DataProcessAPP {
    public partial class AnalyticsDataProcess  {
        /// <summary>
        /// Takes an optional progress sink; when it is null the progress call is skipped and only
        /// the process step is recorded. Nothing is returned, and failure is reported only by
        /// throwing an ApplicationException. This method does not undo statements that ran before a
        /// failure. A failure after the DELETE leaves scdContractEquipments holding whatever the
        /// completed inserts and updates wrote.
        /// </summary>
        private void PushStandardTableUpdates(IProgressIndicator progress)
        {
            // Declared outside the try and set to null so the catch block can read its command
            // text. Each statement is assigned just before it is executed, so this holds the
            // statement that was running when the exception was raised.
            SqlCommand scmd = null;
            // The step name is recorded before any SQL runs, so a failure can be tied to this
            // stage even when no progress sink is given.
            RecordProcessStep("Push Standard Table Updates...");
            if (progress != null)
               progress.InitStage(0, "Push standard table updates...");

            try
            {
                // Copies each customer's ParentCustomerID onto its transaction detail rows, and
                // only rows that differ are written. Wrapping both sides in ISNULL(..., 0) makes a
                // NULL on one side and a value on the other count as a difference, which a plain
                // <> would treat as unknown and skip. As a result, NULL and 0 are treated as
                // equal, so a detail row with NULL is left alone when the customer has 0.
                scmd = new SqlCommand("UPDATE td" + Environment.NewLine +
                                        "SET    ParentCustomerID = c.ParentCustomerID" + Environment.NewLine +
                                        "FROM   " + AnalyticsReference + ".dbo.ardCustTransDetails td" + Environment.NewLine +
                                        "JOIN   " + AnalyticsReference + ".dbo.ardCustomers         c ON c.CustomerID = td.CustomerID" + Environment.NewLine +
                                        "WHERE  ISNULL(td.ParentCustomerID, 0) <> ISNULL(c.ParentCustomerID, 0)", _Connection);
                // Every statement in this method is given _regularTimeoutInSeconds, so each step
                // must finish within that same limit however large the source tables grow.
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Empties scdContractEquipments so the two inserts below rebuild it from scratch.
                // Without this, the contract-detail insert would add another copy of every row on
                // each run.
                scmd = new SqlCommand("DELETE FROM " + AnalyticsReference + ".dbo.scdContractEquipments", _Connection);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // First source: one row per contract and per distinct equipment, item and location
                // combination in SCContractDetails. Only detail lines that name an equipment or an
                // item are kept. Missing IDs are stored as 0 so later joins can match them with =.
                // Quantity is summed over the grouped lines, and Description takes the largest
                // value among them. The LEFT JOINs keep a row whose equipment or item is not found
                // and store an empty string as its number. Example: lines for contract 5,
                // equipment 12, no item, location 3 with quantities 2 and 1 become one row (5, 12,
                // 0, 3) with Quantity 3.
                scmd = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdContractEquipments(ContractID," + Environment.NewLine +
                                    "                                       ContractNumber," + Environment.NewLine +
                                    "                                       EquipmentID," + Environment.NewLine +
                                    "                                       ItemID," + Environment.NewLine +
                                    "                                       LocationID," + Environment.NewLine +
                                    "                                       EquipmentNumber," + Environment.NewLine +
                                    "                                       ItemNumber," + Environment.NewLine +
                                    "                                       ContractMajor," + Environment.NewLine +
                                    "                                       CustomerID," + Environment.NewLine +
                                    "                                       Description," + Environment.NewLine +
                                    "                                       Quantity)" + Environment.NewLine +
                                    "SELECT ct.ContractID," + Environment.NewLine +
                                    "       ct.ContractNumber," + Environment.NewLine +
                                    "       ct.EquipmentID," + Environment.NewLine +
                                    "       ct.ItemID," + Environment.NewLine +
                                    "       ct.LocationID," + Environment.NewLine +
                                    "       ISNULL(eq.EquipmentNumber,'') AS EquipmentNumber," + Environment.NewLine +
                                    "       ISNULL(ic.Item, '') AS ItemNumber," + Environment.NewLine +
                                    "       ct.ContractMajor," + Environment.NewLine +
                                    "       ct.CustomerID," + Environment.NewLine +
                                    "       ct.Description," + Environment.NewLine +
                                    "       ct.Quantity" + Environment.NewLine +
                                    "FROM      ( SELECT src.ContractID," + Environment.NewLine +
                                    "                   src.ContractNumber," + Environment.NewLine +
                                    "                   src.ContractMajor," + Environment.NewLine +
                                    "                   src.CustomerID," + Environment.NewLine +
                                    "                   ISNULL(scd.EquipmentID, 0) AS EquipmentID," + Environment.NewLine +
                                    "                   ISNULL(scd.ItemID, 0) AS ItemID," + Environment.NewLine +
                                    "                   ISNULL(scd.LocationID, 0) AS LocationID," + Environment.NewLine +
                                    "                   MAX(scd.Description) AS Description," + Environment.NewLine +
                                    "                   SUM(scd.Quantity) AS Quantity" + Environment.NewLine +
                                    "            FROM   SCContracts  src" + Environment.NewLine +
                                    "            JOIN            SCContractDetails scd ON scd.ContractID = src.ContractID" + Environment.NewLine +
                                    "                         AND ( scd.EquipmentID IS NOT NULL OR scd.ItemID IS NOT NULL )" + Environment.NewLine +
                                    "            GROUP BY src.ContractID, src.ContractNumber, src.ContractMajor, src.CustomerID, scd.EquipmentID, scd.ItemID, scd.LocationID" + Environment.NewLine +
                                    "          )            ct" + Environment.NewLine +
                                    "LEFT JOIN SCEquipments eq ON eq.EquipmentID = ct.EquipmentID" + Environment.NewLine +
                                    "LEFT JOIN ICItems      ic ON ic.ItemID = ct.ItemID", _Connection);
                // Must finish before the next insert, because its anti-join reads the rows written
                // here to decide what to skip.
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Second source: the same grouping over ardCustTransDetails, where ParentItemID
                // fills ItemID, ShipToID fills LocationID and NULL IDs become 0. The LEFT JOIN to
                // scdContractEquipments with WHERE dest.ContractID IS NULL adds only combinations
                // the first insert did not write. A key present in both sources therefore keeps
                // the contract-detail Quantity and Description. The column list is in a different
                // order from the first insert, but the SELECT follows this list, so values land in
                // the right columns.
                scmd = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.scdContractEquipments(ContractID," + Environment.NewLine +
                                         "                                       ContractNumber," + Environment.NewLine +
                                         "                                       EquipmentID," + Environment.NewLine +
                                         "                                       EquipmentNumber," + Environment.NewLine +
                                         "                                       ItemID," + Environment.NewLine +
                                         "                                       ItemNumber," + Environment.NewLine +
                                         "                                       LocationID," + Environment.NewLine +
                                         "                                       ContractMajor," + Environment.NewLine +
                                         "                                       CustomerID," + Environment.NewLine +
                                         "                                       Description," + Environment.NewLine +
                                         "                                       Quantity)" + Environment.NewLine +
                                         "SELECT ct.ContractID," + Environment.NewLine +
                                         "       ct.ContractNumber," + Environment.NewLine +
                                         "       ct.EquipmentID," + Environment.NewLine +
                                         "       ISNULL(eq.EquipmentNumber,'') AS EquipmentNumber," + Environment.NewLine +
                                         "       ct.ItemID," + Environment.NewLine +
                                         "       ISNULL(ic.Item, '') AS ItemNumber," + Environment.NewLine +
                                         "       ct.LocationID," + Environment.NewLine +
                                         "       ct.ContractMajor," + Environment.NewLine +
                                         "       ct.CustomerID," + Environment.NewLine +
                                         "       ct.Description," + Environment.NewLine +
                                         "       ct.Quantity" + Environment.NewLine +
                                         "FROM      ( SELECT src.ContractID," + Environment.NewLine +
                                         "                   src.ContractNumber," + Environment.NewLine +
                                         "                   src.ContractMajor," + Environment.NewLine +
                                         "                   src.CustomerID," + Environment.NewLine +
                                         "                   ISNULL(td.EquipmentID, 0) AS EquipmentID," + Environment.NewLine +
                                         "                   ISNULL(td.ParentItemID, 0) AS ItemID," + Environment.NewLine +
                                         "                   ISNULL(td.ShipToID, 0) AS LocationID," + Environment.NewLine +
                                         "                   MAX(td.Description) AS Description," + Environment.NewLine +
                                         "                   SUM(td.Quantity) AS Quantity" + Environment.NewLine +
                                         "            FROM   SCContracts  src" + Environment.NewLine +
                                         "            JOIN   " + AnalyticsReference + ".dbo.ardCustTransDetails td ON td.ContractID = src.ContractID" + Environment.NewLine +
                                         "                         AND ( td.EquipmentID IS NOT NULL OR td.ParentItemID IS NOT NULL )" + Environment.NewLine +
                                         "            GROUP BY src.ContractID, src.ContractNumber, src.ContractMajor, src.CustomerID, td.EquipmentID, td.ParentItemID, td.ShipToID" + Environment.NewLine +
                                         "          )            ct" + Environment.NewLine +
                                         "LEFT JOIN SCEquipments eq ON eq.EquipmentID = ct.EquipmentID" + Environment.NewLine +
                                         "LEFT JOIN ICItems      ic ON ic.ItemID = ct.ItemID" + Environment.NewLine +
                                         "LEFT JOIN " + AnalyticsReference + ".dbo.scdContractEquipments dest ON dest.ContractID = ct.ContractID" + Environment.NewLine +
                                         "                         AND dest.EquipmentID = ct.EquipmentID" + Environment.NewLine +
                                         "                         AND dest.ItemID = ct.ItemID" + Environment.NewLine +
                                         "                         AND dest.LocationID = ct.LocationID" + Environment.NewLine +
                                         "WHERE  dest.ContractID IS NULL", _Connection);
                // Runs after both inserts and before the figures are cleared, so rows added from
                // either source are reset and totalled together.
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Clears each row's money and meter-click figures before the totals are applied.
                // The updates below only touch rows that have matching transaction details. This
                // reset is what leaves 0 costs and NULL clicks on combinations with no activity;
                // without it, figures written earlier would stay. It runs on _ConnectionDA with an
                // unprefixed table name, so the name is resolved in that connection's current
                // database.
                scmd = new SqlCommand("UPDATE dest" + Environment.NewLine +
                                        "SET    Revenue = 0," + Environment.NewLine +
                                        "       Cost = 0," + Environment.NewLine +
                                        "       CostSupplies = 0," + Environment.NewLine +
                                        "       CostParts = 0," + Environment.NewLine +
                                        "       CostLabor = 0," + Environment.NewLine +
                                        "       CostOther = 0," + Environment.NewLine +
                                        "       Margin = 0," + Environment.NewLine +
                                        "       ActualMeterClicks = NULL," + Environment.NewLine +
                                        "       BaseAndOverageMeterClicks = NULL," + Environment.NewLine +
                                        "       BaseMeterClicks = NULL," + Environment.NewLine +
                                        "       OverageMeterClicks = NULL," + Environment.NewLine +
                                        "       UnderageMeterClicks = NULL" + Environment.NewLine +
                                        "FROM   scdContractEquipments dest", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // SELECT INTO creates AI_DetailsRollup. The statement fails if that table already
                // exists, so a copy left behind by an earlier failed run is dropped first. It is
                // dropped again after the update below succeeds.
                scmd = new SqlCommand("IF OBJECT_ID('AI_DetailsRollup', 'U') IS NOT NULL DROP TABLE AI_DetailsRollup;" + Environment.NewLine +
                                        "SELECT ContractID," + Environment.NewLine +
                                        "\t   ISNULL(EquipmentID, 0) AS EquipmentID," + Environment.NewLine +
                                        "\t   ISNULL(ParentItemID, 0) AS ParentItemID," + Environment.NewLine +
                                        "\t   ISNULL(ShipToID, 0) AS LocationID," + Environment.NewLine +
                                        "\t   SUM(Amount) AS Revenue," + Environment.NewLine +
                                        "\t   SUM(Cost) AS Cost," + Environment.NewLine +
                                        "\t   SUM(ActualMeterClicks)[ActualMeterClicks]," + Environment.NewLine +
                                        "\t   SUM(BaseAndOverageMeterClicks) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                                        "\t   SUM(BaseMeterClicks) AS BaseMeterClicks," + Environment.NewLine +
                                        "\t   SUM(OverageMeterClicks) AS OverageMeterClicks," + Environment.NewLine +
                                        "\t   SUM(UnderageMeterClicks) AS UnderageMeterClicks" + Environment.NewLine +
                                        "INTO   AI_DetailsRollup" + Environment.NewLine +
                                        "FROM   ardCustTransDetails" + Environment.NewLine +
                                        "GROUP BY ContractID, EquipmentID, ParentItemID, ShipToID", _ConnectionDA);
                // Sums Amount as Revenue, and sums Cost and the meter clicks, per contract,
                // equipment, parent item and ship-to location. NULL keys are turned into 0 to
                // match the 0s stored in scdContractEquipments; a NULL key would never satisfy the
                // equality joins in the next update. A group whose click values are all NULL gets
                // NULL for that sum.
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Copies the rollup onto matching rows and derives the margin. Example: Revenue
                // 200 and Cost 150 give Margin 50 and MarginPercent (200 - 150) / 200 = 0.25. When
                // Revenue is 0, the CASE sets MarginPercent to 0 instead of dividing by zero. Rows
                // with no matching rollup group keep the cleared values from the reset.
                scmd = new SqlCommand("UPDATE c" + Environment.NewLine +
                                        "SET    Revenue = der.Revenue," + Environment.NewLine +
                                        "       Cost = der.Cost," + Environment.NewLine +
                                        "       Margin = der.Revenue - der.Cost," + Environment.NewLine +
                                        "       MarginPercent = CASE WHEN der.Revenue <> 0 THEN (der.Revenue - der.Cost)/der.Revenue ELSE 0 END," + Environment.NewLine +
                                        "       ActualMeterClicks = der.ActualMeterClicks," + Environment.NewLine +
                                        "       BaseAndOverageMeterClicks = der.BaseAndOverageMeterClicks," + Environment.NewLine +
                                        "       BaseMeterClicks = der.BaseMeterClicks," + Environment.NewLine +
                                        "       OverageMeterClicks = der.OverageMeterClicks," + Environment.NewLine +
                                        "       UnderageMeterClicks = der.UnderageMeterClicks" + Environment.NewLine +
                                        "FROM   scdContractEquipments c" + Environment.NewLine +
                                        "JOIN   AI_DetailsRollup      der ON der.ContractID = c.ContractID" + Environment.NewLine +
                                        "                                AND der.EquipmentID = c.EquipmentID" + Environment.NewLine +
                                        "                                AND der.ParentItemID = c.ItemID" + Environment.NewLine +
                                        "                                AND der.LocationID = c.LocationID", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Removes the work table once the update has used it. If an earlier step throws,
                // this line is skipped and the table stays until the drop at the start of the
                // rollup statement on the next run.
                scmd = new SqlCommand("DROP TABLE AI_DetailsRollup", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // The next four updates split Cost into categories by DetailTypeID over the same
                // four-part key as the rollup. Type 3 goes to CostSupplies, 2 to CostParts, 4, 8
                // and 9 to CostLabor, and 1, 7 and 10 to CostOther. Other types count toward Cost
                // but toward none of these columns. Example: lines of type 2 costing 40, type 4
                // costing 60 and type 5 costing 10 give Cost 110, CostParts 40 and CostLabor 60.
                // ISNULL stores 0 when every matched Cost is NULL.
                scmd = new SqlCommand("UPDATE c" + Environment.NewLine +
                                        "SET    CostSupplies = ISNULL(der1.SuppliesCost,0)" + Environment.NewLine +
                                        "FROM   scdContractEquipments c" + Environment.NewLine +
                                        "JOIN   ( SELECT ContractID," + Environment.NewLine +
                                        "                ISNULL(EquipmentID, 0) AS EquipmentID," + Environment.NewLine +
                                        "                ISNULL(ParentItemID, 0) AS ParentItemID," + Environment.NewLine +
                                        "                ISNULL(ShipToID, 0) AS LocationID," + Environment.NewLine +
                                        "                SUM(Cost) AS SuppliesCost" + Environment.NewLine +
                                        "         FROM   ardCustTransDetails" + Environment.NewLine +
                                        "         WHERE DetailTypeID = 3" + Environment.NewLine +
                                        "         GROUP BY ContractID, EquipmentID, ParentItemID, ShipToID" + Environment.NewLine +
                                        "       )                     der1 ON der1.ContractID = c.ContractID" + Environment.NewLine +
                                        "                                 AND der1.EquipmentID = c.EquipmentID" + Environment.NewLine +
                                        "                                 AND der1.ParentItemID = c.ItemID" + Environment.NewLine +
                                        "                                 AND der1.LocationID = c.LocationID", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Same pattern as the supplies update, for DetailTypeID 2 into CostParts. Each
                // category update writes only its own column, so their order among themselves does
                // not change the result.
                scmd = new SqlCommand("UPDATE c" + Environment.NewLine +
                                        "SET    CostParts = ISNULL(der2.PartsCost,0)" + Environment.NewLine +
                                        "FROM   scdContractEquipments c" + Environment.NewLine +
                                        "JOIN   ( SELECT ContractID," + Environment.NewLine +
                                        "                ISNULL(EquipmentID, 0) AS EquipmentID, " + Environment.NewLine +
                                        "                ISNULL(ParentItemID, 0) AS ParentItemID," + Environment.NewLine +
                                        "                ISNULL(ShipToID, 0) AS LocationID," + Environment.NewLine +
                                        "                SUM(Cost) AS PartsCost" + Environment.NewLine +
                                        "         FROM   ardCustTransDetails" + Environment.NewLine +
                                        "         WHERE  DetailTypeID = 2" + Environment.NewLine +
                                        "         GROUP BY ContractID, EquipmentID, ParentItemID, ShipToID" + Environment.NewLine +
                                        "      )                      der2 ON der2.ContractID = c.ContractID" + Environment.NewLine +
                                        "                                 AND der2.EquipmentID = c.EquipmentID" + Environment.NewLine +
                                        "                                 AND der2.ParentItemID = c.ItemID" + Environment.NewLine +
                                        "                                 AND der2.LocationID = c.LocationID", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Three detail types feed CostLabor, so a group adds the cost of all of them. For
                // example, labor lines of types 4 and 8 costing 30 and 20 give CostLabor 50.
                scmd = new SqlCommand("UPDATE c" + Environment.NewLine +
                                        "SET    CostLabor = ISNULL(der3.LaborCost,0)" + Environment.NewLine +
                                        "FROM   scdContractEquipments c" + Environment.NewLine +
                                        "JOIN   ( SELECT ContractID," + Environment.NewLine +
                                        "                ISNULL(EquipmentID, 0) AS EquipmentID, " + Environment.NewLine +
                                        "                ISNULL(ParentItemID, 0) AS ParentItemID," + Environment.NewLine +
                                        "                ISNULL(ShipToID, 0) AS LocationID," + Environment.NewLine +
                                        "                SUM(Cost) AS LaborCost" + Environment.NewLine +
                                        "         FROM   ardCustTransDetails" + Environment.NewLine +
                                        "         WHERE  DetailTypeID IN (4,8,9)" + Environment.NewLine +
                                        "         GROUP BY ContractID, EquipmentID, ParentItemID, ShipToID" + Environment.NewLine +
                                        "       )                     der3 ON der3.ContractID = c.ContractID" + Environment.NewLine +
                                        "                                 AND der3.EquipmentID = c.EquipmentID" + Environment.NewLine +
                                        "                                 AND der3.ParentItemID = c.ItemID" + Environment.NewLine +
                                        "                                 AND der3.LocationID = c.LocationID", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);

                // Last step of the series. Rows with no detail of types 1, 7 or 10 keep the 0
                // CostOther set by the reset.
                scmd = new SqlCommand("UPDATE c" + Environment.NewLine +
                                        "SET    CostOther = ISNULL(der4.OtherCost,0)" + Environment.NewLine +
                                        "FROM   scdContractEquipments c" + Environment.NewLine +
                                        "JOIN   ( SELECT ContractID," + Environment.NewLine +
                                        "                ISNULL(EquipmentID, 0) AS EquipmentID, " + Environment.NewLine +
                                        "                ISNULL(ParentItemID, 0) AS ParentItemID," + Environment.NewLine +
                                        "                ISNULL(ShipToID, 0) AS LocationID," + Environment.NewLine +
                                        "                SUM(Cost) AS OtherCost" + Environment.NewLine +
                                        "         FROM   ardCustTransDetails" + Environment.NewLine +
                                        "         WHERE DetailTypeID IN (1,7,10)" + Environment.NewLine +
                                        "         GROUP BY ContractID, EquipmentID, ParentItemID, ShipToID" + Environment.NewLine +
                                        "       )                     der4 ON der4.ContractID = c.ContractID" + Environment.NewLine +
                                        "                                 AND der4.EquipmentID = c.EquipmentID" + Environment.NewLine +
                                        "                                 AND der4.ParentItemID = c.ItemID" + Environment.NewLine +
                                        "                                 AND der4.LocationID = c.LocationID", _ConnectionDA);
                ExecuteNonQuery(scmd, _regularTimeoutInSeconds);
            }
            catch (Exception ex)
            {
                // Wraps the failure with the SQL Server message and the text of the failing
                // statement. The original exception is kept as the inner exception, so its stack
                // trace and error details stay available to the caller.
                throw new ApplicationException("Push standard table updates failed!" + System.Environment.NewLine
                                                + ex.Message + System.Environment.NewLine + scmd.CommandText, ex);
            }

        }
    }
}
