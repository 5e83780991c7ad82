/*
 * Recomputes analytics totals in the database from the customer transaction detail rows
 * (ardCustTransDetails) by running a fixed series of SQL statements through ExecuteNonQuery with
 * the regular timeout. RefreshLinkagesInAnalytics copies the parent customer, model and make from
 * master tables onto the detail rows. RefreshAnalyticsSummaryData resets and then re-aggregates
 * revenue, cost, margin and meter-click totals onto contracts, customers, equipment and models,
 * and also updates invoice due days and customer due amounts.
 * RefreshAnalyticsDistributionSummaries empties the per-coverage-period summary table and rebuilds
 * it from distribution rows joined to their parent details. Each method records a process step,
 * and the two summary methods open a progress stage when a progress indicator is given.
 */
#region using

using System;
using DG.Utils;
#endregion

namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Brings the denormalized link columns on each detail row in line with the current master
        /// data, so that grouping by parent customer, model or make reads current values. The two
        /// UPDATE statements are independent of each other, and each one only writes rows whose
        /// stored value differs.
        /// </summary>
        private void RefreshLinkagesInAnalytics(IProgressIndicator progress)
        {
            DateTime timestamp = DateTime.Now;

        // Linkages
        RecordProcessStep("Refresh Linkages in Analytics");
            // ISNULL(..., 0) on both sides makes two NULLs compare equal, so such rows are
            // skipped, while NULL against a value is a difference. For example, td NULL and c 5
            // gives 0 <> 5, and the row is set to 5. A stored 0 against a NULL also counts as
            // equal.
            string sql = "UPDATE td" + Environment.NewLine +
                         "SET    ParentCustomerID = c.ParentCustomerID" + Environment.NewLine +
                         "FROM   ardCustTransDetails td" + Environment.NewLine +
                         "JOIN   ardCustomers c ON c.CustomerID = td.CustomerID" + Environment.NewLine + 
                         "WHERE  ISNULL(td.ParentCustomerID, 0) <> ISNULL(c.ParentCustomerID, 0)";
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            // Model and make come from the detail's equipment and that equipment's model. Because
            // both joins are inner joins, details with no EquipmentID, with equipment that has no
            // model, or with a model missing from icdModels keep their current ModelID and MakeID.
            // The OR makes a mismatch in either column rewrite both.
            sql = "UPDATE td" + Environment.NewLine +
                  "SET    ModelID = e.ModelID," + Environment.NewLine +
                  "       MakeID  = m.MakeID" + Environment.NewLine +
                  "FROM   ardCustTransDetails td" + Environment.NewLine +
                  "JOIN   scdEquipments         e  ON e.EquipmentID = td.EquipmentID" + Environment.NewLine +
                  "JOIN   icdModels             m  ON e.ModelID = m.ModelID" + Environment.NewLine +
                  "WHERE  ( ISNULL(td.ModelID, 0) <> ISNULL(e.ModelID, 0) OR ISNULL(td.MakeID, 0) <> ISNULL(m.MakeID, 0) )";
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);
        }

        /// <summary>
        /// Works level by level: contracts, customers, invoices, equipment and models. For most
        /// levels, one statement first clears the totals and a second one fills them from a grouped
        /// subquery over the detail rows. The update uses an inner join, so it only reaches rows
        /// that have detail rows, and the earlier clear is what leaves every other row at zero or
        /// NULL instead of stale figures.
        /// </summary>
        private void RefreshAnalyticsSummaryData(IProgressIndicator progress)
        {
            // The progress indicator is optional, and a null one is simply skipped.
            if (progress != null)
                progress.InitStage(0, "Refresh analytics summary data");

            //Initialize Values
            RecordProcessStep("Refresh Analytics Summary Data");

            //Contracts
            string sql = "UPDATE dest " + Environment.NewLine +
                         "SET Revenue = 0," + Environment.NewLine +
                         "    Cost = 0," + Environment.NewLine +
                         "    CostSupplies = 0," + Environment.NewLine +
                         "    CostParts = 0," + Environment.NewLine +
                         "    CostLabor = 0," + Environment.NewLine +
                         "    CostOther = 0," + Environment.NewLine +
                         "    Margin = 0," + Environment.NewLine +
                         "    ActualMeterClicks = NULL," + Environment.NewLine +
                         "    BaseAndOverageMeterClicks = NULL," + Environment.NewLine +
                         "    BaseMeterClicks = NULL," + Environment.NewLine +
                         "    OverageMeterClicks = NULL," + Environment.NewLine +
                         "    UnderageMeterClicks = NULL" + Environment.NewLine +
                         "FROM scdContracts dest";
            // Money columns are cleared to 0 and click counts to NULL, so a contract with no
            // detail rows ends with zero revenue and cost and with no click data. The per-category
            // cost statements below rely on this 0, since they only update contracts that have
            // matching rows.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            object revSum = ExecuteScalar("SELECT SUM(Amount) FROM ardCustTransDetails WHERE ContractID IS NOT NULL", true);
            object costSum = ExecuteScalar("SELECT SUM(Cost) FROM ardCustTransDetails WHERE ContractID IS NOT NULL", true);
            object totalRevSum = ExecuteScalar("SELECT SUM(Amount) FROM ardCustTransDetails", true);
            object totalCostSum = ExecuteScalar("SELECT SUM(Cost) FROM ardCustTransDetails", true);

            //Revenue
            sql = "UPDATE c" + Environment.NewLine +
                  "SET Revenue = der.Revenue," + Environment.NewLine +
                  "    Cost = der.Cost," + Environment.NewLine +
                  "    Margin = der.Revenue - der.Cost," + Environment.NewLine +
                  "    MarginPercent = CASE WHEN der.Revenue <> 0 THEN (der.Revenue - der.Cost)/der.Revenue ELSE 0 END," + Environment.NewLine +
                  "    ActualMeterClicks = der.ActualMeterClicks," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = der.BaseAndOverageMeterClicks," + Environment.NewLine +
                  "    BaseMeterClicks = der.BaseMeterClicks," + Environment.NewLine +
                  "    OverageMeterClicks = der.OverageMeterClicks," + Environment.NewLine +
                  "    UnderageMeterClicks = der.UnderageMeterClicks" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT ContractID, " + Environment.NewLine +
                  "              SUM(Amount) AS Revenue," + Environment.NewLine +
                  "              SUM(Cost) AS Cost," + Environment.NewLine +
                  "              SUM(ActualMeterClicks) AS ActualMeterClicks," + Environment.NewLine +
                  "              SUM(BaseAndOverageMeterClicks) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                  "              SUM(BaseMeterClicks) AS BaseMeterClicks," + Environment.NewLine +
                  "              SUM(OverageMeterClicks) AS OverageMeterClicks," + Environment.NewLine +
                  "              SUM(UnderageMeterClicks) AS UnderageMeterClicks" + Environment.NewLine +
                  "       FROM ardCustTransDetails" + Environment.NewLine +
                  "       GROUP BY ContractID) der ON der.ContractID = c.ContractID";
            // SUM skips NULL values, so a contract whose details all have a NULL column gets NULL
            // for that column. The detail rows with a NULL ContractID form their own group, but it
            // never matches, because an equality join never matches NULL. MarginPercent is a
            // fraction, not a percentage: Revenue 200 and Cost 150 gives (200 - 150) / 200 = 0.25.
            // Zero revenue, or NULL, where the comparison is not true, falls to the ELSE branch
            // and gives 0, so there is no division by zero.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Supplies Cost
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostSupplies = ISNULL(der1.SuppliesCost,0)" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT ContractID, " + Environment.NewLine +
                  "              SUM(Cost) AS SuppliesCost" + Environment.NewLine +
                  "       FROM ardCustTransDetails" + Environment.NewLine +
                  "       WHERE DetailTypeID = 3" + Environment.NewLine +
                  "       GROUP BY ContractID) der1 ON der1.ContractID = c.ContractID";
            // Only detail rows with DetailTypeID 3 count toward CostSupplies. ISNULL turns a group
            // whose Cost values are all NULL into 0.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Parts Cost
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostParts = ISNULL(der2.PartsCost,0)" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT ContractID, " + Environment.NewLine +
                  "              SUM(Cost) AS PartsCost" + Environment.NewLine +
                  "       FROM   ardCustTransDetails" + Environment.NewLine +
                  "       WHERE  DetailTypeID = 2" + Environment.NewLine +
                  "       GROUP BY ContractID" + Environment.NewLine +
                  "     )          der2 ON der2.ContractID = c.ContractID";
            // Same pattern as supplies, limited to DetailTypeID 2 and written to CostParts.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Labor Cost
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostLabor = ISNULL(der3.LaborCost,0)" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT ContractID, " + Environment.NewLine +
                  "              SUM(Cost) AS LaborCost" + Environment.NewLine +
                  "       FROM ardCustTransDetails" + Environment.NewLine +
                  "       WHERE DetailTypeID IN (4,8,9)" + Environment.NewLine +
                  "       GROUP BY ContractID) der3 ON der3.ContractID = c.ContractID";
            // CostLabor sums Cost over DetailTypeID 4, 8 and 9.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Other Cost
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostOther = ISNULL(der4.OtherCost,0)" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT ContractID, " + Environment.NewLine +
                  "              SUM(Cost) AS OtherCost" + Environment.NewLine +
                  "       FROM ardCustTransDetails" + Environment.NewLine +
                  "       WHERE DetailTypeID IN (1,7,10)" + Environment.NewLine +
                  "       GROUP BY ContractID) der4 ON der4.ContractID = c.ContractID";
            // CostOther sums Cost over DetailTypeID 1, 7 and 10. The total Cost above includes
            // every detail type, so for a contract with details of a type not listed in any of the
            // four buckets, the four category columns add up to less than Cost.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Supply cost color updating
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostSuppliesColor = der.SumSupplyCostColor" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT d.ContractID, " + Environment.NewLine +
                  "              SUM(d.Cost) AS SumSupplyCostColor" + Environment.NewLine +
                  "       FROM ardCustTransDetails d" + Environment.NewLine +
                  "       JOIN icdItems ic ON ic.ItemID = d.ItemID " + Environment.NewLine +
                  "       JOIN mtdMeterTypes mt ON mt.MeterTypeID = ic.UsageLimitMeterTypeID" + Environment.NewLine +
                  "       WHERE mt.MeterTypeCategoryID = 1 " + Environment.NewLine +
                  "       GROUP BY d.ContractID) der ON der.ContractID = c.ContractID";
            // Unlike CostSupplies, this sum is not filtered by DetailTypeID. It counts every
            // detail row whose item has a usage-limit meter type in category 1. The inner joins
            // leave out details with no item, or with an item that has no UsageLimitMeterTypeID.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Supply cost black and white updating
            sql = "UPDATE c" + Environment.NewLine +
                  "SET CostSuppliesBW = der.SumSupplyCostBW" + Environment.NewLine +
                  "FROM scdContracts c" + Environment.NewLine +
                  "JOIN ( SELECT d.ContractID, " + Environment.NewLine +
                  "       SUM(d.Cost) AS SumSupplyCostBW" + Environment.NewLine +
                  "       FROM ardCustTransDetails d" + Environment.NewLine +
                  "       JOIN icdItems ic ON ic.ItemID = d.ItemID " + Environment.NewLine +
                  "       JOIN mtdMeterTypes mt ON mt.MeterTypeID = ic.UsageLimitMeterTypeID" + Environment.NewLine +
                  "       WHERE mt.MeterTypeCategoryID = 2 " + Environment.NewLine +
                  "       GROUP BY d.ContractID) der ON der.ContractID = c.ContractID";
            // Same joins as the color statement, filtered to category 2. A meter type has a single
            // MeterTypeCategoryID, so any given detail row adds to CostSuppliesColor or to
            // CostSuppliesBW, never to both.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Customers
            sql = "UPDATE dest " + Environment.NewLine +
                  "SET Revenue = 0," + Environment.NewLine +
                  "    Cost = 0," + Environment.NewLine +
                  "    CostSupplies = 0," + Environment.NewLine +
                  "    CostParts = 0," + Environment.NewLine +
                  "    CostLabor = 0," + Environment.NewLine +
                  "    CostOther = 0," + Environment.NewLine +
                  "    Margin = 0," + Environment.NewLine +
                  "    ActualMeterClicks = NULL," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = NULL," + Environment.NewLine +
                  "    BaseMeterClicks = NULL," + Environment.NewLine +
                  "    OverageMeterClicks = NULL," + Environment.NewLine +
                  "    UnderageMeterClicks = NULL" + Environment.NewLine +
                  "FROM ardCustomers dest";
            // The customer totals get the same clear as the contract totals, so customers with no
            // detail rows end at zero revenue and cost.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            sql = "UPDATE c" + Environment.NewLine +
                  "SET Revenue = der.Revenue," + Environment.NewLine +
                  "    Cost = der.Cost," + Environment.NewLine +
                  "    Margin = der.Revenue - der.Cost," + Environment.NewLine +
                  "    MarginPercent = CASE WHEN der.Revenue <> 0 THEN (der.Revenue - der.Cost)/der.Revenue ELSE 0 END," + Environment.NewLine +
                  "    ActualMeterClicks = der.ActualMeterClicks," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = der.BaseAndOverageMeterClicks," + Environment.NewLine +
                  "    BaseMeterClicks = der.BaseMeterClicks," + Environment.NewLine +
                  "    OverageMeterClicks = der.OverageMeterClicks," + Environment.NewLine +
                  "    UnderageMeterClicks = der.UnderageMeterClicks" + Environment.NewLine +
                  "FROM ardCustomers c" + Environment.NewLine +
                  "JOIN ( SELECT CustomerID, " + Environment.NewLine +
                  "              SUM(Amount) AS Revenue," + Environment.NewLine +
                  "              SUM(Cost) AS Cost," + Environment.NewLine +
                  "              SUM(ActualMeterClicks) AS ActualMeterClicks," + Environment.NewLine +
                  "              SUM(BaseAndOverageMeterClicks) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                  "              SUM(BaseMeterClicks) AS BaseMeterClicks," + Environment.NewLine +
                  "              SUM(OverageMeterClicks) AS OverageMeterClicks," + Environment.NewLine +
                  "              SUM(UnderageMeterClicks) AS UnderageMeterClicks" + Environment.NewLine +
                  "       FROM ardCustTransDetails" + Environment.NewLine +
                  "       GROUP BY CustomerID) der ON der.CustomerID = c.CustomerID";
            // Groups by the CustomerID stored on the detail row. Every detail counts here, with or
            // without a contract, so a customer's Revenue can exceed the sum over its contracts.
            // MarginPercent follows the same fraction and zero-revenue rule as for contracts.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Invoice DueDays
            sql = "UPDATE inv" + Environment.NewLine +
                  "SET    DueDays = CASE WHEN inv.Due = 0 THEN 0 ELSE DATEDIFF(D,inv.DueDate, GETDATE()) END" + Environment.NewLine +
                  "FROM   ardInvoices inv";
            // Days are counted from the due date to the current server time, as DATEDIFF day
            // boundaries. A due date 10 days ago gives 10, one 5 days ahead gives -5, and any
            // invoice whose Due is 0 gets 0 whatever its date. Every invoice row is rewritten on
            // each run.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Customer Due
            sql = "UPDATE c" + Environment.NewLine +
                  "SET    Due = der.Due" + Environment.NewLine +
                  "FROM   ardCustomers c" + Environment.NewLine +
                  "JOIN  ( SELECT CustomerID, " + Environment.NewLine +
                  "               SUM(Due) AS Due" + Environment.NewLine +
                  "        FROM    ardInvoices" + Environment.NewLine +
                  "        GROUP BY CustomerID" + Environment.NewLine +
                  "      )             der ON der.CustomerID = c.CustomerID";
            // Sums the Due of each customer's invoices. Due is not part of the customer clear
            // above, so only customers with at least one invoice row are written here.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Equipment
            sql = "UPDATE dest " + Environment.NewLine +
                  "SET Revenue = 0," + Environment.NewLine +
                  "    Cost = 0," + Environment.NewLine +
                  "    Margin = 0," + Environment.NewLine +
                  "    MarginPercent = 0," + Environment.NewLine +
                  "    ActualMeterClicks = NULL," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = NULL," + Environment.NewLine +
                  "    BaseMeterClicks = NULL," + Environment.NewLine +
                  "    OverageMeterClicks = NULL," + Environment.NewLine +
                  "    UnderageMeterClicks = NULL" + Environment.NewLine +
                  "FROM scdEquipments dest";
            // Unlike the contract and customer clears, this one also sets MarginPercent to 0.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            // Groups every detail row by EquipmentID. Rows with a NULL EquipmentID form a group
            // that matches no equipment.
            sql = "UPDATE c" + Environment.NewLine +
                  "SET Revenue = der.Revenue," + Environment.NewLine +
                  "    Cost = der.Cost," + Environment.NewLine +
                  "    Margin = der.Revenue - der.Cost," + Environment.NewLine +
                  "    MarginPercent = CASE WHEN der.Revenue <> 0 THEN (der.Revenue - der.Cost)/der.Revenue ELSE 0 END," + Environment.NewLine +
                  "    ActualMeterClicks = der.ActualMeterClicks," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = der.BaseAndOverageMeterClicks," + Environment.NewLine +
                  "    BaseMeterClicks = der.BaseMeterClicks," + Environment.NewLine +
                  "    OverageMeterClicks = der.OverageMeterClicks," + Environment.NewLine +
                  "    UnderageMeterClicks = der.UnderageMeterClicks" + Environment.NewLine +
                  "FROM scdEquipments c" + Environment.NewLine +
                  "JOIN ( SELECT d.EquipmentID, " + Environment.NewLine +
                  "              SUM(d.Amount) AS Revenue," + Environment.NewLine +
                  "              SUM(d.Cost) AS Cost," + Environment.NewLine +
                  "              SUM(d.ActualMeterClicks) ActualMeterClicks," + Environment.NewLine +
                  "              SUM(d.BaseAndOverageMeterClicks) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                  "              SUM(BaseMeterClicks) AS BaseMeterClicks," + Environment.NewLine +
                  "              SUM(d.OverageMeterClicks) AS OverageMeterClicks," + Environment.NewLine +
                  "              SUM(d.UnderageMeterClicks) AS UnderageMeterClicks" + Environment.NewLine +
                  "       FROM ardCustTransDetails d" + Environment.NewLine +
                  "       GROUP BY d.EquipmentID) der ON der.EquipmentID = c.EquipmentID";
            // Like contracts and customers, equipment totals are reset first. Equipment with
            // no detail rows is not matched by the join and keeps the reset values.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            //Models
            sql = "UPDATE dest " + Environment.NewLine +
                  "SET Revenue = 0," + Environment.NewLine +
                  "    Cost = 0," + Environment.NewLine +
                  "    Margin = 0," + Environment.NewLine +
                  "    MarginPercent = 0," + Environment.NewLine +
                  "    ActualMeterClicks = NULL," + Environment.NewLine +
                  "    BaseAndOverageMeterClicks = NULL," + Environment.NewLine +
                  "    BaseMeterClicks = NULL," + Environment.NewLine +
                  "    OverageMeterClicks = NULL," + Environment.NewLine +
                  "    UnderageMeterClicks = NULL" + Environment.NewLine +
                  "FROM icdModels dest";
            // Models are reset too: RefreshLinkagesInAnalytics can move every detail of a model to
            // another one.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            // Unlike the other levels, ISNULL is applied inside each SUM, so a model whose detail
            // rows all have NULL clicks gets 0 instead of NULL. For example, two details with
            // ActualMeterClicks NULL and NULL give 0 here, but NULL on equipment.
            sql = "UPDATE c" + Environment.NewLine +
                  "SET    Revenue = der.Revenue," + Environment.NewLine +
                  "       Cost = der.Cost," + Environment.NewLine +
                  "       Margin = der.Revenue - der.Cost," + Environment.NewLine +
                  "       MarginPercent = CASE WHEN der.Revenue <> 0 THEN (der.Revenue - der.Cost)/der.Revenue ELSE 0 END," + Environment.NewLine +
                  "       ActualMeterClicks = der.ActualMeterClicks," + Environment.NewLine +
                  "       BaseAndOverageMeterClicks = der.BaseAndOverageMeterClicks," + Environment.NewLine +
                  "       BaseMeterClicks = der.BaseMeterClicks," + Environment.NewLine +
                  "       OverageMeterClicks = der.OverageMeterClicks," + Environment.NewLine +
                  "       UnderageMeterClicks = der.UnderageMeterClicks" + Environment.NewLine +
                  "FROM   icdModels                     c" + Environment.NewLine +
                  "JOIN   ( SELECT d.ModelID, " + Environment.NewLine +
                  "                SUM(ISNULL(d.Amount,                    0.0)) AS Revenue," + Environment.NewLine +
                  "                SUM(ISNULL(d.Cost,                      0.0)) AS Cost," + Environment.NewLine +
                  "                SUM(ISNULL(d.ActualMeterClicks,         0  )) AS ActualMeterClicks," + Environment.NewLine +
                  "                SUM(ISNULL(d.BaseAndOverageMeterClicks, 0  )) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                  "                SUM(ISNULL(d.BaseMeterClicks,           0  )) AS BaseMeterClicks," + Environment.NewLine +
                  "                SUM(ISNULL(d.OverageMeterClicks,        0  )) AS OverageMeterClicks," + Environment.NewLine +
                  "                SUM(ISNULL(d.UnderageMeterClicks,       0  )) AS UnderageMeterClicks" + Environment.NewLine +
                  "         FROM   ardCustTransDetails d" + Environment.NewLine +
                  "         GROUP BY d.ModelID" + Environment.NewLine +
                  "       ) der ON der.ModelID = c.ModelID";
            // Groups by the ModelID stored on the detail rows, which RefreshLinkagesInAnalytics
            // writes from the equipment. Model totals therefore reflect the links as they were at
            // the last linkage refresh.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

        }

        /// <summary>
        /// Refreshes the summary records in the table ardCustTransDistSummary. They are used by the Analytics group set
        /// to minimize the load on the server tier when attempting to group information by Coverage Period.
        /// </summary>
        private void RefreshAnalyticsDistributionSummaries(IProgressIndicator progress)
        {
            string sql = null;

            // As in RefreshAnalyticsSummaryData, a null indicator skips the stage setup.
            if (progress != null)
                progress.InitStage(0, "Refresh analytics distribution summaries");

            // Runs as two steps, a full clear and then a single grouped insert, so the table holds
            // nothing between them and holds no rows from earlier runs afterward.
            RecordProcessStep("Refresh Analytics Distribution Summaries");

            // Clear summary data.
            sql = "TRUNCATE TABLE ardCustTransDistSummary";
            // TRUNCATE removes all rows at once, not row by row with a WHERE clause. Each run
            // rebuilds the summary entirely from the current distribution rows.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);

            // Refresh summary data.
            sql = "INSERT INTO ardCustTransDistSummary (CoveragePeriod," + Environment.NewLine +
                  "                                   CustomerID," + Environment.NewLine +
                  "                                   BillToID," + Environment.NewLine +
                  "                                   ShipToID," + Environment.NewLine +
                  "                                   ContractID," + Environment.NewLine +
                  "                                   ModelID," + Environment.NewLine +
                  "                                   EquipmentID," + Environment.NewLine +
                  "                                   ItemID," + Environment.NewLine +
                  "                                   MeterID," + Environment.NewLine +
                  "                                   Revenue," + Environment.NewLine +
                  "                                   Cost," + Environment.NewLine +
                  "                                   ActualMeterClicks," + Environment.NewLine +
                  "                                   BaseAndOverageMeterClicks," + Environment.NewLine +
                  "                                   BaseMeterClicks," + Environment.NewLine +
                  "                                   OverageMeterClicks," + Environment.NewLine +
                  "                                   UnderageMeterClicks," + Environment.NewLine +
                  "                                   CostSupplies," + Environment.NewLine +
                  "                                   CostSuppliesBW," + Environment.NewLine +
                  "                                   CostSuppliesColor," + Environment.NewLine +
                  "                                   CostParts," + Environment.NewLine +
                  "                                   CostLabor," + Environment.NewLine +
                  "                                   CostOther)" + Environment.NewLine +
                  "SELECT d.CoveragePeriod," + Environment.NewLine +
                  "       td.CustomerID," + Environment.NewLine +
                  "       td.BillToID," + Environment.NewLine +
                  "       td.ShipToID," + Environment.NewLine +
                  "       td.ContractID," + Environment.NewLine +
                  "       td.ModelID," + Environment.NewLine +
                  "       td.EquipmentID," + Environment.NewLine +
                  "       td.ItemID," + Environment.NewLine +
                  "       td.MeterID," + Environment.NewLine +
                  "       SUM(ISNULL(d.Amount, 0)) AS Revenue," + Environment.NewLine +
                  "       SUM(ISNULL(d.Cost, 0)) AS Cost," + Environment.NewLine +
                  "       SUM(ISNULL(d.ActualMeterClicks, 0)) AS ActualMeterClicks," + Environment.NewLine +
                  "       SUM(ISNULL(d.BaseAndOverageMeterClicks, 0)) AS BaseAndOverageMeterClicks," + Environment.NewLine +
                  "       SUM(ISNULL(d.BaseMeterClicks, 0)) AS BaseMeterClicks," + Environment.NewLine +
                  "       SUM(ISNULL(d.OverageMeterClicks, 0)) AS OverageMeterClicks," + Environment.NewLine +
                  "       SUM(ISNULL(d.UnderageMeterClicks, 0)) AS UnderageMeterClicks," + Environment.NewLine +
                  "       SUM(CASE WHEN td.DetailTypeID = 3 THEN d.Cost ELSE 0.00 END) AS CostSupplies," + Environment.NewLine +
                  "       SUM(CASE WHEN mt.MeterTypeCategoryID = 2 THEN d.Cost ELSE 0.00 END) AS CostSuppliesBW," + Environment.NewLine +
                  "       SUM(CASE WHEN mt.MeterTypeCategoryID = 1 THEN d.Cost ELSE 0.00 END) AS CostSuppliesColor," + Environment.NewLine +
                  "       SUM(CASE WHEN td.DetailTypeID = 2 THEN d.Cost ELSE 0.00 END) AS CostParts," + Environment.NewLine +
                  "       SUM(CASE WHEN td.DetailTypeID IN (4,8,9) THEN d.Cost ELSE 0.00 END) AS CostLabor," + Environment.NewLine +
                  "       SUM(CASE WHEN td.DetailTypeID IN (1,7,10) THEN d.Cost ELSE 0.00 END) AS CostOther" + Environment.NewLine +
                  "FROM            ardCustTransDistributions d" + Environment.NewLine +
                  "JOIN            ardCustTransDetails  td ON td.RowID = d.ParentRowID" + Environment.NewLine +
                  "JOIN            ( SELECT DISTINCT FiscalPeriod" + Environment.NewLine +
                  "                  FROM   gldIntervalPeriods" + Environment.NewLine +
                  "                )                      rp ON rp.FiscalPeriod = d.CoveragePeriod" + Environment.NewLine +
                  "LEFT OUTER JOIN icdItems                ic ON ic.ItemID = td.ItemID " + Environment.NewLine +
                  "LEFT OUTER JOIN mtdMeterTypes           mt ON mt.MeterTypeID = ic.UsageLimitMeterTypeID" + Environment.NewLine +
                  "GROUP BY d.CoveragePeriod, td.CustomerID, td.BillToID, td.ShipToID, td.ContractID, td.ModelID, td.EquipmentID, td.ItemID, td.MeterID";
            // Each row sums the distribution rows (d) for one coverage period and one combination
            // of the parent detail's nine dimension columns. Amounts come from the distribution,
            // and dimensions and DetailTypeID come from the parent detail. The DISTINCT subquery
            // keeps only periods found in gldIntervalPeriods, and returns each period once, so a
            // period listed several times does not multiply the sums. The left joins keep details
            // without an item or meter type, whose NULL category falls to the ELSE 0.00 branch.
            // For example, one detail spread as 30 in period P1 and 70 in P2 gives two rows, with
            // Cost 30 and 70.
            ExecuteNonQuery(sql, true, _regularTimeoutInSeconds);
        }
    }
}
