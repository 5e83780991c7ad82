/*
 * Posts lease-billing charges into the analytics database's gldSubDetails table by staging them
 * through three scratch tables in the current database. PopulateGLSubDetails_ContractLeaseBilling
 * drives the run: it calls SetupContractLeaseBillingTables to drop and recreate the scratch
 * tables, runs five INSERT statements in a fixed order, and calls
 * BreakdownContractLeaseBillingTables in a finally block. Each statement reads what an earlier one
 * wrote: distribution percentages and per-equipment totals come first, then they are multiplied
 * into per-equipment distributions, which are joined to invoice data and written out with the sign
 * reversed. All commands share the _Connection field, and dropping is governed by the flags
 * _sqlExceptionThrown, _keepIntermediateTablesIfExceptionThrown and _keepIntermediateTablesAlways.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// Splits each lease equipment charge across GL accounts by the percentages already present
        /// on the billed lease lines, then writes one gldSubDetails row per resulting split. The
        /// statements must run in this order because each later one joins against a scratch table
        /// filled by an earlier one.
        /// </summary>
        private void PopulateGLSubDetails_ContractLeaseBilling()
        {
            // Called outside the try, so if table creation throws, the finally below is not
            // reached and this method does no cleanup.
            SetupContractLeaseBillingTables();

            try
            {
                // Rebuilds one percentage row per distinct key combination from SCBillingLeases,
                // limited to contracts whose ExtendedTypeID is 5. MIN collapses lease lines that
                // repeat the same key into a single Distribution value, so a key appearing on
                // three lines still yields one percentage row and the later join does not count
                // the amount three times.
                SqlCommand sqlCommand = new SqlCommand(
                    "-- Leasing: Recreate the original distribution percentages" + Environment.NewLine +
                    "INSERT INTO AI_LeaseBillingDistributionPercentages(InvoiceID, ContractDetailID, DistCodeID, DistCodeDetailTypeID, BranchID, DivisionID, BalanceSheetGroupID, GLID, DeptID, TaxCodeID, Distribution)" + Environment.NewLine +
                    "SELECT bl.InvoiceID," + Environment.NewLine +
                    "       bl.ContractDetailID," + Environment.NewLine +
                    "       bl.DistCodeID," + Environment.NewLine +
                    "       bl.DistCodeDetailTypeID," + Environment.NewLine +
                    "       bl.BranchID," + Environment.NewLine +
                    "       bl.DivisionID," + Environment.NewLine +
                    "       bl.BalanceSheetGroupID," + Environment.NewLine +
                    "       bl.GLID," + Environment.NewLine +
                    "       bl.DeptID," + Environment.NewLine +
                    "       bl.TaxCodeID," + Environment.NewLine +
                    "       MIN(bl.Distribution)" + Environment.NewLine +
                    "FROM   SCBillingLeases    bl" + Environment.NewLine +
                    "JOIN   SCBillingContracts bc ON bl.InvoiceID=bc.InvoiceID" + Environment.NewLine +
                    "                            AND bl.ContractDetailID=bc.ContractDetailID" + Environment.NewLine +
                    "WHERE  bc.ExtendedTypeID = 5 " + Environment.NewLine +
                    "GROUP BY bl.InvoiceID, bl.ContractDetailID, bl.DistCodeID, bl.DistCodeDetailTypeID, bl.BranchID, bl.DivisionID, bl.BalanceSheetGroupID, bl.GLID, bl.DeptID, bl.TaxCodeID", _Connection);
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

                // Sums each lease equipment's base cycle charges by type, reading LeaseAmount for
                // types 2 and 6 and PrincipalAmount for type 3, and stores type 3 under the number
                // 4. For example, two type 3 charges with principal 60 and 40 on one equipment
                // give a single row with DistCodeDetailTypeID 4 and Amount 100. The CASE is
                // repeated in GROUP BY because SQL Server cannot group by a SELECT alias.
                sqlCommand = new SqlCommand(
                    "-- Leasing: Get totals by equipment for lease-preterm/principal and postterm" + Environment.NewLine +
                    "INSERT INTO AI_LeaseBillingTotalsByEquipment(BillingEquipmentID, DistCodeDetailTypeID, Amount)" + Environment.NewLine +
                    "SELECT be.BillingEquipmentID," + Environment.NewLine +
                    "       CASE becc.DistCodeDetailTypeID WHEN 2 THEN 2" + Environment.NewLine +
                    "                                      WHEN 3 THEN 4" + Environment.NewLine +
                    "                                      WHEN 6 THEN 6" + Environment.NewLine +
                    "       END AS DistCodeDetailTypeID," + Environment.NewLine +
                    "       SUM( CASE becc.DistCodeDetailTypeID WHEN 2 THEN becc.LeaseAmount --Lease/Pre-term" + Environment.NewLine +
                    "                                           WHEN 3 THEN becc.PrincipalAmount --Principal" + Environment.NewLine +
                    "                                           WHEN 6 THEN becc.LeaseAmount --Post-term" + Environment.NewLine +
                    "            END ) AS Amount" + Environment.NewLine +
                    "FROM   SCBillingEquipments                be" + Environment.NewLine +
                    "JOIN   SCBillingEquipmentBaseCycleCharges becc ON becc.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
                    "WHERE  DistCodeDetailTypeID IN (2,3,6)" + Environment.NewLine +
                    "AND    ContractDetailTypeID = 2" + Environment.NewLine +
                    "GROUP BY be.BillingEquipmentID, CASE becc.DistCodeDetailTypeID WHEN 2 THEN 2 WHEN 3 THEN 4 WHEN 6 THEN 6 END", _Connection);
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

                // Adds one more row per equipment holding the InterestAmount of its type 3
                // charges, stored under type 5, so each type 3 charge contributes twice: its
                // principal as type 4 above and its interest as type 5 here.
                sqlCommand = new SqlCommand(
                    "-- Leasing: Get totals by equipment for interest" + Environment.NewLine +
                    "INSERT INTO AI_LeaseBillingTotalsByEquipment(BillingEquipmentID, DistCodeDetailTypeID, Amount)" + Environment.NewLine +
                    "SELECT be.BillingEquipmentID," + Environment.NewLine +
                    "       5," + Environment.NewLine +
                    "       SUM(becc.InterestAmount)" + Environment.NewLine +
                    "FROM   SCBillingEquipments                be" + Environment.NewLine +
                    "JOIN   SCBillingEquipmentBaseCycleCharges becc ON becc.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
                    "WHERE  DistCodeDetailTypeID IN (3) --Interest from principal/interest" + Environment.NewLine +
                    "AND    ContractDetailTypeID = 2" + Environment.NewLine +
                    "GROUP BY be.BillingEquipmentID", _Connection);
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

                // Multiplies each equipment total by every matching percentage row and rounds to
                // cents; a total of 100.00 with a Distribution of 0.333333 gives 33.33.
                // Percentages are matched on invoice, contract detail, distribution code, the
                // mapped type, branch, division and balance sheet group. Tax codes must also
                // match, with NULL treated as 0 on both sides, unless the contract has both
                // UseIndividualTaxCodes and LeaseUseIndividualTaxCodes at 0, in which case tax
                // code is ignored. Equipment with no matching percentage row produces no
                // distribution.
                sqlCommand = new SqlCommand(
                    "-- Leasing: produce the actual distributions" + Environment.NewLine +
                    "INSERT INTO AI_LeaseBillingDistributions(InvoiceID, ContractDetailID, BillingEquipmentID, EquipmentID, DistCodeID, DistCodeDetailTypeID, BranchID, DivisionID, BalanceSheetGroupID, GLID, DeptID, TaxCodeID, Amount)" + Environment.NewLine +
                    "SELECT be.InvoiceID," + Environment.NewLine +
                    "       be.ContractDetailID," + Environment.NewLine +
                    "       be.BillingEquipmentID," + Environment.NewLine +
                    "       be.EquipmentID," + Environment.NewLine +
                    "       be.DistCodeID," + Environment.NewLine +
                    "       becc.DistCodeDetailTypeID," + Environment.NewLine +
                    "       d.BranchID," + Environment.NewLine +
                    "       d.DivisionID," + Environment.NewLine +
                    "       d.BalanceSheetGroupID," + Environment.NewLine +
                    "       d.GLID," + Environment.NewLine +
                    "       d.DeptID," + Environment.NewLine +
                    "       d.TaxCodeID," + Environment.NewLine +
                    "       ROUND(becc.Amount * d.Distribution, 2) AS Amount" + Environment.NewLine +
                    "FROM   SCBillingEquipments                    be" + Environment.NewLine +
                    "JOIN   AI_LeaseBillingTotalsByEquipment       becc ON becc.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
                    "JOIN   SCBillingContracts                     bc   ON bc.InvoiceID = be.InvoiceID" + Environment.NewLine +
                    "                                                  AND bc.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                    "JOIN   AI_LeaseBillingDistributionPercentages d    ON d.InvoiceID = be.InvoiceID" + Environment.NewLine +
                    "                                                  AND d.ContractDetailID = be.ContractDetailID" + Environment.NewLine +
                    "                                                  AND d.DistCodeID = be.DistCodeID" + Environment.NewLine +
                    "                                                  AND d.DistCodeDetailTypeID = becc.DistCodeDetailTypeID" + Environment.NewLine +
                    "                                                  AND ( (ISNULL(d.TaxCodeID,0) = ISNULL(be.TaxCodeID,0)) OR (bc.UseIndividualTaxCodes = 0 AND bc.LeaseUseIndividualTaxCodes = 0) )" + Environment.NewLine +
                    "                                                  AND d.BranchID = be.BranchID" + Environment.NewLine +
                    "                                                  AND d.DivisionID = be.DivisionID" + Environment.NewLine +
                    "                                                  AND d.BalanceSheetGroupID = be.BalanceSheetGroupID" + Environment.NewLine +
                    "WHERE  be.ContractDetailTypeID = 2", _Connection);
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);

                // Writes one row per distribution into gldSubDetails in the database named by
                // AnalyticsReference, with the sign reversed, so a 33.33 distribution is posted as
                // -33.33. Reference, date, period and customer come from the ARInvoices row,
                // ShipToID reuses CustomerID, both period columns reuse the invoice period, and
                // FromDate and ToDate come from the contract's base dates. The description joins
                // the transaction type name and the detail type description with a space and is
                // cut to 255 characters. A distribution is left out if any of the four joins finds
                // no match.
                sqlCommand = new SqlCommand(
                    "-- Leasing: billed amounts" + Environment.NewLine +
                    "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                    "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
                    "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                    "                                     Description, ContractID, BillToID," + Environment.NewLine +
                    "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                    "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                    "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                    "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                    "SELECT ld.GLID," + Environment.NewLine +
                    "       ld.DeptID," + Environment.NewLine +
                    "       NULL AS ItemID," + Environment.NewLine +
                    "       NULL AS ModelID," + Environment.NewLine +
                    "       NULL AS ParentModelID," + Environment.NewLine +
                    "       NULL AS EquipmentID," + Environment.NewLine +
                    "       NULL AS MeterID," + Environment.NewLine +
                    "       -ld.Amount," + Environment.NewLine +
                    "       i.TransactionTypeID," + Environment.NewLine +
                    "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                    "       i.Date," + Environment.NewLine +
                    "       i.Period," + Environment.NewLine +
                    "       ld.BranchID," + Environment.NewLine +
                    "       LEFT(tt.TransactionType + ' ' + dt.Description, 255) AS Description," + Environment.NewLine +
                    "       bc.ContractID," + Environment.NewLine +
                    "       i.BillToID," + Environment.NewLine +
                    "       i.CustomerID," + Environment.NewLine +
                    "       ld.DivisionID," + Environment.NewLine +
                    "       ld.BalanceSheetGroupID," + Environment.NewLine +
                    "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                    "       i.CustomerID AS ShipToID," + Environment.NewLine +
                    "       NULL AS VendorID," + Environment.NewLine +
                    "       NULL AS SalesRepID," + Environment.NewLine +
                    "       NULL AS TechnicianID," + Environment.NewLine +
                    "       NULL AS CountedCopies," + Environment.NewLine +
                    "       NULL AS CoveredCopies," + Environment.NewLine +
                    "       NULL AS BillableCopies," + Environment.NewLine +
                    "       bc.BaseFromDate," + Environment.NewLine +
                    "       bc.BaseToDate," + Environment.NewLine +
                    "       i.Period AS FromPeriod," + Environment.NewLine +
                    "       i.Period AS ToPeriod," + Environment.NewLine +
                    "       i.CreatorID," + Environment.NewLine +
                    "       i.CreateDate" + Environment.NewLine +
                    "FROM   AI_LeaseBillingDistributions      ld" + Environment.NewLine +
                    "JOIN   ARInvoices                        i  ON ld.InvoiceID=i.InvoiceID" + Environment.NewLine +
                    "JOIN   SCBillingContracts                bc ON ld.InvoiceID=bc.InvoiceID" + Environment.NewLine +
                    "                                           AND ld.ContractDetailID=bc.ContractDetailID" + Environment.NewLine +
                    "JOIN   SHTransactionTypes                tt ON i.TransactionTypeID=tt.TransactionTypeID" + Environment.NewLine +
                    "JOIN   SCContractBaseDistCodeDetailTypes dt ON ld.DistCodeDetailTypeID=dt.BaseDistCodeDetailTypeID", _Connection);
                ExecuteNonQuery(sqlCommand, _regularTimeoutInSeconds);
            }
            finally
            {
                // Runs whether or not an earlier statement throws; whether the tables are actually
                // dropped is decided inside by the keep flags.
                BreakdownContractLeaseBillingTables();
            }
        }

        /// <summary>
        /// Creates the three empty scratch tables that the lease billing run fills, after clearing
        /// any leftovers. Distribution is DECIMAL(18,6), so percentages keep six decimal places,
        /// while the two amount columns are MONEY. These CREATE statements use the ExecuteNonQuery
        /// overload without an explicit timeout, unlike the data statements.
        /// </summary>
        private void SetupContractLeaseBillingTables()
        {
            //Get rid of them in case the process terminated unexpectedly 
            BreakdownContractLeaseBillingTables();

            //Now recreate the tables
            SqlCommand sqlCommand = new SqlCommand(
                "---- Leasing: creating the intermediate tables" + Environment.NewLine +
                "CREATE TABLE dbo.AI_LeaseBillingDistributionPercentages (" + Environment.NewLine +
                "    InvoiceID            INT," + Environment.NewLine +
                "    ContractDetailID     INT," + Environment.NewLine +
                "    BillingEquipmentID   INT," + Environment.NewLine +
                "    DistCodeID           INT," + Environment.NewLine +
                "    DistCodeDetailTypeID INT," + Environment.NewLine +
                "    BranchID             INT," + Environment.NewLine +
                "    DivisionID           INT," + Environment.NewLine +
                "    BalanceSheetGroupID  INT," + Environment.NewLine +
                "    GLID                 INT," + Environment.NewLine +
                "    DeptID               INT," + Environment.NewLine +
                "    TaxCodeID            INT," + Environment.NewLine +
                "    Distribution         DECIMAL(18,6)" + Environment.NewLine +
                ")", _Connection);
            ExecuteNonQuery(sqlCommand);

            // Holds one rounded amount per equipment, mapped type and GL split; the fourth
            // statement fills it and the final insert reads it.
            sqlCommand = new SqlCommand(
                "CREATE TABLE dbo.AI_LeaseBillingDistributions (" + Environment.NewLine +
                "    InvoiceID            INT," + Environment.NewLine +
                "    ContractDetailID     INT," + Environment.NewLine +
                "    BillingEquipmentID   INT," + Environment.NewLine +
                "    EquipmentID          INT," + Environment.NewLine +
                "    ParentItemID         INT," + Environment.NewLine +
                "    LocationID           INT," + Environment.NewLine +
                "    DistCodeID           INT," + Environment.NewLine +
                "    DistCodeDetailTypeID INT," + Environment.NewLine +
                "    BranchID             INT," + Environment.NewLine +
                "    DivisionID           INT," + Environment.NewLine +
                "    BalanceSheetGroupID  INT," + Environment.NewLine +
                "    GLID                 INT," + Environment.NewLine +
                "    DeptID               INT," + Environment.NewLine +
                "    TaxCodeID            INT," + Environment.NewLine +
                "    Amount               MONEY" + Environment.NewLine +
                ")", _Connection);
            ExecuteNonQuery(sqlCommand);

            // Holds per-equipment sums keyed by the mapped type: 2, 4 and 6 from the first totals
            // statement and 5 from the second, so one equipment has at most four rows here.
            sqlCommand = new SqlCommand(
                "CREATE TABLE dbo.AI_LeaseBillingTotalsByEquipment (" + Environment.NewLine +
                "    BillingEquipmentID   INT," + Environment.NewLine +
                "    DistCodeDetailTypeID INT," + Environment.NewLine +
                "    Amount               MONEY" + Environment.NewLine +
                ")", _Connection);
            ExecuteNonQuery(sqlCommand);
        }

        /// <summary>
        /// Drops the three scratch tables unless a keep setting applies. Each DROP is guarded by an
        /// existence check, so calling this when the tables are absent, as at the start of a clean
        /// run, does nothing.
        /// </summary>
        private void BreakdownContractLeaseBillingTables()
        {
            // Tables are kept for inspection only when an SQL exception was recorded and keeping
            // on exception is enabled; this check comes first, so its message is the one logged
            // when both keep rules would apply.
            if (_sqlExceptionThrown && _keepIntermediateTablesIfExceptionThrown)
            {
                RecordInformationalText("Contract Leasing Billing Temp Tables not removed because an exception was thrown");
                return;
            }

            // With this setting no drop runs at all, including the one at the start of
            // SetupContractLeaseBillingTables.
            if (_keepIntermediateTablesAlways)
            {
                RecordInformationalText("GL Transaction Subdetail Temp Tables not removed by explicit setting.");
                return;
            }

            // type=N'U' limits the check to user tables, so the drop only runs when a user table
            // of that name exists.
            SqlCommand sqlCommand = new SqlCommand(
                "---- Leasing: remove intermediate tables" + Environment.NewLine +
                "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseBillingDistributionPercentages]') AND type=N'U') DROP TABLE dbo.AI_LeaseBillingDistributionPercentages", _Connection);
            ExecuteNonQuery(sqlCommand);

            sqlCommand = new SqlCommand(
                "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseBillingDistributions]') AND type=N'U')           DROP TABLE dbo.AI_LeaseBillingDistributions", _Connection);
            ExecuteNonQuery(sqlCommand);

            sqlCommand = new SqlCommand(
                "IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_LeaseBillingTotalsByEquipment]') AND type=N'U')       DROP TABLE dbo.AI_LeaseBillingTotalsByEquipment", _Connection);
            ExecuteNonQuery(sqlCommand);
        }
    }
}
