/*
 * Copies service-call report amounts into gldSubDetails with nineteen INSERT ... SELECT
 * statements, one per amount kind, run in sequence through the class's ExecuteNonQuery helper on
 * _Connection. Travel, mileage, labor, materials and misc rows come from SCReports and its child
 * tables, and deposit-based contract rows come from SCReportAccrualBases. Every statement takes
 * its invoices from ARInvoices, limited to those listed in AI_InvoiceIDs. Most statements come in
 * matched pairs whose amounts cancel, such as cost against cost applied, so those rows for one
 * invoice sum to zero. The target database name comes from AnalyticsReference, while the
 * unqualified source tables resolve in the connection's current database.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
        /// <summary>
        /// The method only appends and deletes nothing from gldSubDetails, so running it twice over
        /// the same source data inserts every row twice; any clearing has to happen before it is
        /// called. No statement reads gldSubDetails or anything an earlier statement wrote, so the
        /// order of the nineteen inserts decides only the order in which rows arrive. Nothing here
        /// catches exceptions, so a call that throws skips every statement after it. The variable
        /// cm is reassigned to a new SqlCommand on _Connection before each call. Each statement
        /// keeps the same column list, apart from SubReference and OutCost, which only the
        /// materials statements add.
        /// </summary>
        private void PopulateGLSubDetails_ServiceCalls()
        {
            // Logs a progress marker through the class's RecordInformationalText before any
            // statement runs. The text names the whole group, not the amount kind being inserted
            // at the moment, so a failure in any of the nineteen inserts below appears in the log
            // after this one message and gives no clue to which statement it was. Each SQL text
            // starts with its own "-- Type ..." comment line. That line is sent to the server with
            // the batch, so statement-level tracing on the server side is where the individual
            // kinds can be told apart.
            RecordInformationalText("Populate GL SubDetails for Service Calls");

            // Travel revenue gets one row per report and matching invoice. The join accepts an
            // invoice whose ID equals either the report's PostID or its VoidID, so a report with
            // both yields two rows. The sign is the multiplier (-1 for invoice Type 'CM', else 1)
            // times -TravelAmount. With TravelAmount 120, a non-CM invoice gives -120 and a CM
            // invoice gives +120, so a posted row and a CM void row cancel. SCCalls,
            // SHTransactionTypes and AI_InvoiceIDs are inner joins, so a report without a call,
            // type or listed invoice adds nothing. ModelID is NULL when no equipment row matches.
            SqlCommand cm = new SqlCommand(
                                        "-- Type Travel Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.TravelGLID," + Environment.NewLine +
                                        "       r.TravelDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -r.TravelAmount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Travel Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.TravelAmount <> 0"
                                        , _Connection);
            // Runs the travel revenue insert with _regularTimeoutInSeconds, the same timeout every
            // statement in the method uses. Revenue rows have no opposite row in this method.
            // Travel cost, by contrast, is written twice below, once at TravelCost and once at the
            // negated value, so the cost and cost-applied rows balance each other while revenue
            // stands alone. The Description for every row here is the invoice's transaction type
            // name followed by " Travel Revenue", cut to 255 characters by LEFT; a TransactionType
            // of ABC gives "ABC Travel Revenue".
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Travel cost uses the report's TravelCostGLID and TravelCostDeptID as account and
            // department. The amount takes the opposite sign to revenue: the CM multiplier times
            // +TravelCost. With TravelCost 40, a non-CM invoice gives +40 and a CM invoice gives
            // -40. The filter TravelCost <> 0 drops both zero and NULL costs, because a NULL
            // comparison is not true. This statement and the cost-applied statement below use
            // identical joins and the identical filter, so they select exactly the same report and
            // invoice rows. That shared selection is what lets the pair cancel. The equipment join
            // is written with its operands swapped, which does not change the match.
            cm = new SqlCommand(
                                        "-- Type Travel Cost" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.TravelCostGLID," + Environment.NewLine +
                                        "       r.TravelCostDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * r.TravelCost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Travel Cost', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON r.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                        "WHERE r.TravelCost <> 0"
                                        , _Connection);
            // Runs the travel cost insert. It belongs together with the cost-applied insert that
            // follows: between them they post +TravelCost and -TravelCost against the same report
            // and invoice rows, differing only in AccountID, DeptID, sign and Description. If one
            // of the two statements is removed, or its filter or joins are changed without the
            // other, travel cost rows in gldSubDetails no longer sum to zero per invoice. The same
            // coupling holds for the mileage, labor and materials cost pairs further down, which
            // follow this pattern column for column.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Travel cost applied posts the offset to travel cost in the report's
            // TravelCostAppliedGLID and TravelCostAppliedDeptID. The amount is the CM multiplier
            // times -TravelCost. With TravelCost 40 that gives -40 on a non-CM invoice, matching
            // the +40 cost row, and +40 on a CM invoice, matching its -40. Reference, Date, Period
            // and the other invoice columns are taken from the same invoice as in the cost row, so
            // a paired cost row and applied row share every value except the account fields, the
            // sign and the Description suffix " Travel Cost Applied".
            cm = new SqlCommand(
                                        "-- Type Travel Cost Applied" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.TravelCostAppliedGLID," + Environment.NewLine +
                                        "       r.TravelCostAppliedDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -r.TravelCost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Travel Cost Applied', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.TravelCost <> 0"
                                        , _Connection);
            // Runs the travel cost applied insert, the last of the three travel statements. After
            // this call, each report and invoice pair with a nonzero travel amount or cost has one
            // revenue row, one cost row and one applied row, or just the rows whose source column
            // is nonzero. Revenue is filtered on TravelAmount and the cost pair on TravelCost. For
            // example, a report with TravelAmount 0 and TravelCost 40 contributes only the two
            // cost rows, and one with TravelAmount 120 and TravelCost 0 contributes only the
            // revenue row.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Mileage revenue follows the travel revenue statement exactly, but reads MileageGLID,
            // MileageDeptID and MileageAmount. The sign is the CM multiplier times -MileageAmount.
            // With MileageAmount 75, a non-CM invoice yields -75 and a CM invoice yields +75. The
            // result is one row per report and matching invoice, where an invoice matches through
            // either PostID or VoidID. A report linked to both a posting invoice and a CM void
            // invoice therefore gets one row of each sign. Rows with MileageAmount zero or NULL
            // are skipped, as is any report whose call, transaction type or AI_InvoiceIDs entry
            // has no match.
            cm = new SqlCommand(
                                        "-- Type Mileage Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.MileageGLID," + Environment.NewLine +
                                        "       r.MileageDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -r.MileageAmount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Mileage Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.MileageAmount <> 0"
                                        , _Connection);
            // Runs the mileage revenue insert with the regular timeout. Like travel revenue, this
            // row has no offsetting row in this method, while mileage cost and mileage cost
            // applied, inserted next, balance each other. Equipment is left-joined on the report's
            // EquipmentID, and EquipmentID itself is taken from the report. So when the report has
            // an EquipmentID with no SCEquipments row, the row still carries that EquipmentID but
            // gets a NULL ModelID. When the report has no EquipmentID at all, both columns are
            // NULL.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Mileage cost is written to the report's MileageCostGLID and MileageCostDeptID as the
            // CM multiplier times +MileageCost. With MileageCost 30, a non-CM invoice gives +30
            // and a CM invoice gives -30. The filter MileageCost <> 0 is the same one the mileage
            // cost applied statement uses, and the joins are identical. That means both statements
            // pick up exactly the same report and invoice rows, one row each, and the pair
            // cancels. Mileage revenue is filtered on a different column, MileageAmount, so a
            // report can have mileage cost rows without a revenue row, or the reverse.
            cm = new SqlCommand(
                                        "-- Type Mileage Cost" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.MileageCostGLID," + Environment.NewLine +
                                        "       r.MileageCostDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * r.MileageCost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Mileage Cost', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.MileageCost <> 0"
                                        , _Connection);
            // Runs the mileage cost insert. Keep it paired with the cost-applied insert that
            // follows: they post +MileageCost and -MileageCost for identical rows. ParentModelID
            // and ItemID are NULL in every travel, mileage and labor row, because these statements
            // do not join items. ModelID comes from the report's equipment. The materials
            // statements further down are the ones that fill ItemID and put the equipment model
            // into ParentModelID instead, which is why the ModelID column means different things
            // depending on the Description suffix.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Mileage cost applied offsets mileage cost in MileageCostAppliedGLID and
            // MileageCostAppliedDeptID with the CM multiplier times -MileageCost. With MileageCost
            // 30, the non-CM result is -30 against the cost row's +30, and the CM result is +30
            // against its -30. Invoice-derived columns such as Reference (the InvoiceNumber), Date
            // and Period, and the FromDate, ToDate, FromPeriod and ToPeriod copies of them, match
            // the cost row. So for each invoice the two rows sum to zero within the same period.
            cm = new SqlCommand(
                                        "-- Type Mileage Cost Applied" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.MileageCostAppliedGLID," + Environment.NewLine +
                                        "       r.MileageCostAppliedDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -r.MileageCost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Mileage Cost Applied', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.MileageCost <> 0"
                                        , _Connection);
            // Runs the mileage cost applied insert, which ends the mileage group. Each of the six
            // travel and mileage statements reads only columns of SCReports for amounts and
            // accounts. Contract, division and balance sheet group come from the report, while
            // BillToID, CustomerID, SalesRepID, CreatorID and CreateDate come from the matched
            // invoice and TechnicianID from the call. The labor statements that follow keep that
            // split but take account, department and amount from each labor line rather than from
            // the report.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Labor revenue adds an inner join to SCReportLabors, so it produces one row per labor
            // line per matching invoice, and a report with no labor lines contributes nothing. For
            // example, a report with three labor lines that has both a posting invoice and a void
            // invoice yields six rows. Account and department come from the labor line's GLID and
            // DeptID, and the amount is the CM multiplier times -d.Amount. A line Amount of 200
            // gives -200 on a non-CM invoice and +200 on a CM one. Lines with Amount zero or NULL
            // are skipped.
            cm = new SqlCommand(
                                        "-- Type Labor Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT d.GLID," + Environment.NewLine +
                                        "       d.DeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -d.Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Labor Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      SCReportLabors     d  ON r.ReportID=d.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE d.Amount <> 0"
                                        , _Connection);
            // Runs the labor revenue insert. Its filter is on d.Amount, while the two labor cost
            // statements below filter on d.Cost. A labor line therefore contributes revenue and
            // cost rows independently: a line with Amount 0 and Cost 50 gets only the cost pair,
            // and a line with Amount 200 and Cost 0 gets only this revenue row. Contract, division
            // and balance sheet group still come from the report, not the labor line, so every
            // labor row of one report carries the same values for those columns.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Labor cost posts each labor line's Cost to its CostGLID and CostDeptID as the CM
            // multiplier times +d.Cost. A Cost of 50 gives +50 on a non-CM invoice and -50 on a CM
            // invoice. The joins and the d.Cost <> 0 filter are identical to the labor cost
            // applied statement below. So every labor line picked here gets exactly one matching
            // applied row with the opposite sign on the same invoice, and the two labor cost
            // statements together sum to zero per line and invoice.
            cm = new SqlCommand(
                                        "-- Type Labor Cost" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT d.CostGLID," + Environment.NewLine +
                                        "       d.CostDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * d.Cost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Labor Cost', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      SCReportLabors     d  ON r.ReportID=d.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE d.Cost <> 0"
                                        , _Connection);
            // Runs the labor cost insert. The labor join is on ReportID alone, and the statement
            // distinguishes nothing further within a report. Two labor lines with the same account
            // and cost therefore produce two identical rows apart from their amounts, and none of
            // the labor columns written here identifies which line a row came from, since
            // Reference is the invoice number and SubReference is not filled. The materials
            // statements below are the ones that add a per-line SubReference.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Labor cost applied offsets labor cost on the labor line's CostAppliedGLID and
            // CostAppliedDeptID with the CM multiplier times -d.Cost. Continuing the Cost 50
            // example, a non-CM invoice gives -50 against the cost row's +50, and a CM invoice
            // gives +50 against its -50. The Description ends in " Labor Cost Applied". Because
            // the transaction type name is prepended and the result is cut to 255 characters by
            // LEFT, a very long type name can cut off the suffix that tells cost and applied rows
            // apart.
            cm = new SqlCommand(
                                        "-- Type Labor Cost Applied" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT d.CostAppliedGLID," + Environment.NewLine +
                                        "       d.CostAppliedDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       e.ModelID," + Environment.NewLine +
                                        "       NULL AS ParentModelID," + Environment.NewLine +
                                        "       r.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -d.Cost," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Labor Cost Applied', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      SCReportLabors     d  ON r.ReportID=d.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE d.Cost <> 0"
                                        , _Connection);
            // Runs the labor cost applied insert, the last of the nine travel, mileage and labor
            // statements. All nine write the same twenty-seven columns. The INSERT column list and
            // the SELECT list are matched by position, not by the aliases in the SELECT, so adding
            // or reordering a column in one list without the other shifts values into the wrong
            // columns. The materials statements next widen both lists with SubReference after
            // Reference and OutCost after TechnicianID.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Materials revenue inner-joins SCReportMaterials for one row per material line and
            // ICItems, which must hold the line's item. ItemID comes from the line, ModelID is the
            // item's model, ParentModelID is the report equipment's model and EquipmentID comes
            // from the call, not the report. SubReference joins the report number and line
            // DetailID: ReportNumber 1001 with DetailID 7 gives "SCR: 1001-7". The amount is the
            // CM multiplier times -f.Amount, so 80 becomes -80 on a non-CM invoice. OutCost copies
            // f.OutCostExtended with no CM sign applied.
            cm = new SqlCommand(
                                        "-- Type Materials Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, SubReference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID, OutCost," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.GLID," + Environment.NewLine +
                                        "       f.DeptID," + Environment.NewLine +
                                        "       f.ItemID," + Environment.NewLine +
                                        "       it.ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -f.Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       'SCR: ' + r.ReportNumber + '-' + CONVERT(VARCHAR, f.DetailID) AS SubReference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Materials Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       f.OutCostExtended AS OutCost," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SCReportMaterials  f  ON f.ReportID = r.ReportID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "JOIN      ICItems            it ON it.ItemID = f.ItemID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE f.Amount <> 0"
                                        , _Connection);
            // Runs the materials revenue insert. Each materials row is tied to one material line
            // through SubReference, unlike the labor rows, so rows from the same invoice and
            // account can still be told apart. A line whose ItemID has no ICItems row is dropped
            // from all materials statements, because ICItems is an inner join in each of them.
            // Equipment, in contrast, is a left join, so a missing equipment record only leaves
            // ParentModelID NULL and does not drop the row.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Materials cost picks a column by invoice type instead of multiplying by a sign:
            // -f.VoidCost for a CM invoice, otherwise f.Cost. With Cost 25 and VoidCost 22, a
            // non-CM invoice gives +25 and a CM invoice gives -22, so a posting and its void need
            // not cancel exactly. The WHERE clause repeats the same CASE, so rows where the chosen
            // column is zero or NULL are skipped. Changing the CASE in only one of the two places
            // would let zero rows through or drop rows whose amount is not zero.
            cm = new SqlCommand(
                                        "-- Type Materials Cost" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, SubReference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID, OutCost," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.CostGLID," + Environment.NewLine +
                                        "       f.CostDeptID," + Environment.NewLine +
                                        "       f.ItemID," + Environment.NewLine +
                                        "       it.ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -f.VoidCost ELSE f.Cost END AS Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       'SCR: ' + r.ReportNumber + '-' + CONVERT(VARCHAR, f.DetailID) AS SubReference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Materials Cost', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       f.OutCostExtended AS OutCost," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SCReportMaterials  f  ON f.ReportID = r.ReportID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "JOIN      ICItems            it ON it.ItemID = f.ItemID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE (CASE WHEN i.Type = 'CM' THEN -f.VoidCost ELSE f.Cost END) <> 0"
                                        , _Connection);
            // Runs the materials cost insert. It must stay matched with the applied insert that
            // follows, which negates each branch of the CASE: +f.VoidCost for CM and -f.Cost
            // otherwise. Because both the amount and the filter are negated together, the two
            // statements select the same lines. Each cost row then has an applied row of exactly
            // the opposite amount, whichever column the invoice type chose. OutCost is the same
            // unsigned f.OutCostExtended in both rows, so adding OutCost across a pair doubles it
            // rather than cancelling.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Materials cost applied posts to the line's CostAppliedGLID and CostAppliedDeptID
            // using +f.VoidCost for a CM invoice and -f.Cost otherwise. Continuing the example
            // with Cost 25 and VoidCost 22, a non-CM invoice gives -25 against the cost row's +25,
            // and a CM invoice gives +22 against its -22. The OutCost value is selected as
            // f.OutCostExtended with no alias. That still lands in OutCost because INSERT ...
            // SELECT fills columns by position, and it sits in the same place as in the two
            // statements above.
            cm = new SqlCommand(
                                        "-- Type Materials Cost Applied" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, SubReference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID, OutCost," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.CostAppliedGLID," + Environment.NewLine +
                                        "       f.CostAppliedDeptID," + Environment.NewLine +
                                        "       f.ItemID," + Environment.NewLine +
                                        "       it.ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN  f.VoidCost ELSE -f.Cost END AS Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       'SCR: ' + r.ReportNumber + '-' + CONVERT(VARCHAR, f.DetailID) AS SubReference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Materials Cost Applied', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       f.OutCostExtended," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SCReportMaterials  f  ON f.ReportID = r.ReportID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "JOIN      ICItems            it ON it.ItemID = f.ItemID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE (CASE WHEN i.Type = 'CM' THEN  f.VoidCost ELSE -f.Cost END) <> 0"
                                        , _Connection);
            // Runs the materials cost applied insert. Every materials statement so far produces
            // one row per material line and invoice. The two intercompany statements that follow
            // also join SCReportMaterialBins on both ReportID and DetailID. A line spread over
            // several bins therefore gives one intercompany row per bin, using each bin's own
            // Cost, VoidCost and BalanceSheetGroupID, rather than one row for the whole line. A
            // line with no bin rows adds no intercompany rows.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // The first intercompany row goes to the material line's IntercompanyGLID, with no
            // department. It uses the bin's figures: +fmb.VoidCost for a CM invoice, otherwise
            // -fmb.Cost. BalanceSheetGroupID is the line's group and
            // InterCompanyBalanceSheetGroupID is the bin's group. DivisionID comes from the line
            // rather than the report. Rows appear only when the line's and bin's groups differ; if
            // either group is NULL the comparison is not true and the row is skipped. With bin
            // Cost 30 on a non-CM invoice, the line group gets -30 here.
            cm = new SqlCommand(
                                        "-- Type Materials Intercompany" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, SubReference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID, OutCost," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.IntercompanyGLID," + Environment.NewLine +
                                        "       NULL AS DeptID," + Environment.NewLine +
                                        "       f.ItemID," + Environment.NewLine +
                                        "       it.ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN fmb.VoidCost ELSE -fmb.Cost END AS Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       'SCR: ' + r.ReportNumber + '-' + CONVERT(VARCHAR, f.DetailID) AS SubReference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Materials Intercompany', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID," + Environment.NewLine +
                                        "       fmb.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       f.OutCostExtended," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SCReportMaterials  f  ON f.ReportID = r.ReportID" + Environment.NewLine +
                                        "JOIN      SCReportMaterialBins  fmb  ON fmb.ReportID = f.ReportID AND fmb.DetailID = f.DetailID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "JOIN      ICItems            it ON it.ItemID = f.ItemID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE (CASE WHEN i.Type = 'CM' THEN fmb.VoidCost ELSE -fmb.Cost END) <> 0" + Environment.NewLine +
                                        "AND   f.BalanceSheetGroupID <> fmb.BalanceSheetGroupID"
                                        , _Connection);
            // Runs the first intercompany insert. The statement that follows is the other side of
            // each bin. It posts to the bin's IntercompanyGLID with the opposite amount and swaps
            // the two balance sheet group columns. Both statements carry the same "-- Type
            // Materials Intercompany" comment line and the same " Materials Intercompany"
            // Description. The two sides in gldSubDetails can therefore be distinguished only by
            // AccountID, by the sign of Amount and by which group sits in BalanceSheetGroupID.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // The second intercompany row posts to the bin's IntercompanyGLID with -fmb.VoidCost
            // for a CM invoice and +fmb.Cost otherwise. BalanceSheetGroupID holds the bin's group
            // and InterCompanyBalanceSheetGroupID the line's group. Continuing the example, a bin
            // cost of 30 on a non-CM invoice, with the line in group G1 and the bin in G2, gives
            // -30 in G1 from the first statement and +30 in G2 here. Each group records the other
            // as its counterpart. The same group-difference filter and CASE as the first statement
            // make the pair select identical bins.
            cm = new SqlCommand(
                                        "-- Type Materials Intercompany" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, SubReference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID, OutCost," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT fmb.IntercompanyGLID," + Environment.NewLine +
                                        "       NULL AS DeptID," + Environment.NewLine +
                                        "       f.ItemID," + Environment.NewLine +
                                        "       it.ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -fmb.VoidCost ELSE fmb.Cost END AS Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       'SCR: ' + r.ReportNumber + '-' + CONVERT(VARCHAR, f.DetailID) AS SubReference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Materials Intercompany', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       fmb.BalanceSheetGroupID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       f.OutCostExtended," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SCReportMaterials  f  ON f.ReportID = r.ReportID" + Environment.NewLine +
                                        "JOIN      SCReportMaterialBins  fmb  ON fmb.ReportID = f.ReportID AND fmb.DetailID = f.DetailID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "JOIN      ICItems            it ON it.ItemID = f.ItemID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE (CASE WHEN i.Type = 'CM' THEN -fmb.VoidCost ELSE fmb.Cost END) <> 0" + Environment.NewLine +
                                        "AND   f.BalanceSheetGroupID <> fmb.BalanceSheetGroupID"
                                        , _Connection);
            // Runs the second intercompany insert, after which each material line with bins in
            // another balance sheet group carries a balanced pair per such bin. DeptID is NULL in
            // both intercompany rows, unlike every other materials row, which takes its department
            // from the material line. ItemID, ModelID, ParentModelID, EquipmentID and SubReference
            // are filled the same way as in the other materials rows, so intercompany rows line up
            // with the line's revenue and cost rows by SubReference.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Misc revenue posts the report's MiscAmount to MiscGLID and MiscDeptID as the CM
            // multiplier times -r.MiscAmount, so 15 becomes -15 on a non-CM invoice and +15 on a
            // CM one. Unlike travel, mileage and labor, ModelID is left NULL and the equipment
            // model goes into ParentModelID, the same placement the materials rows use.
            // EquipmentID is taken from the call while the equipment model is found through the
            // report's EquipmentID, so the two columns can refer to different equipment when the
            // call and report disagree.
            cm = new SqlCommand(
                                        "-- Type Misc Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT r.MiscGLID," + Environment.NewLine +
                                        "       r.MiscDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       NULL AS ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -r.MiscAmount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       i.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Misc Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       r.DivisionID," + Environment.NewLine +
                                        "       r.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReports          r" + Environment.NewLine +
                                        "JOIN      ARInvoices         i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs      ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls            c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments       e  ON e.EquipmentID = r.EquipmentID" + Environment.NewLine +
                                        "WHERE r.MiscAmount <> 0"
                                        , _Connection);
            // Runs the misc revenue insert. Misc, like every revenue kind here, has no cost or
            // applied counterpart, so its rows are not offset by anything in this method. This is
            // the last statement driven from SCReports. The four deposit-based contract statements
            // below start from SCReportAccrualBases instead and join the report from there. That
            // changes where branch, division and balance sheet group come from: they are read from
            // the accrual row rather than from the invoice or the report.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Type A of deposit-based contract revenue gives one row per SCReportAccrualBases row
            // per matching invoice, posted to BillingGLID and BillingDeptID as the CM multiplier
            // times -f.Amount. With Amount 500, a non-CM invoice gives -500. BranchID, DivisionID
            // and BalanceSheetGroupID come from the accrual row, and equipment is looked up by the
            // call's EquipmentID. Rows appear only when BillingGLID differs from AccrualGLID and
            // Amount is nonzero. If either account is NULL the comparison is not true, so the row
            // is skipped. The same filter governs Type B.
            cm = new SqlCommand(
                                        "-- Type A: Deposit Based Contract Service Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.BillingGLID," + Environment.NewLine +
                                        "       f.BillingDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       NULL AS ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -f.Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       f.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Deposit Based Contract Service Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReportAccrualBases f" + Environment.NewLine +
                                        "JOIN      SCReports            r  ON f.ReportID=r.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices           i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs        ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls              c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes   tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments         e  ON c.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                        "WHERE f.BillingGLID <> f.AccrualGLID" + Environment.NewLine +
                                        "AND   f.Amount <> 0"
                                        , _Connection);
            // Runs the Type A contract revenue insert. Type B, which follows, writes the accrual
            // side with the opposite sign under identical joins and filters. Both types use the
            // same Description text, " Deposit Based Contract Service Revenue", so in
            // gldSubDetails the A and B rows are distinguished only by AccountID, DeptID and the
            // sign of Amount. When BillingGLID equals AccrualGLID, neither type writes anything,
            // since the two rows would post to one account and cancel.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Type B of deposit-based contract revenue posts to AccrualGLID and AccrualDeptID as
            // the CM multiplier times +f.Amount. Continuing Amount 500 on a non-CM invoice, Type A
            // put -500 on the billing account and Type B puts +500 on the accrual account; on a CM
            // invoice the signs swap to +500 and -500. The WHERE clause matches Type A's exactly,
            // so each accrual row and invoice gets exactly one row of each type, and the two
            // always sum to zero.
            cm = new SqlCommand(
                                        "-- Type B: Deposit Based Contract Service Revenue" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.AccrualGLID," + Environment.NewLine +
                                        "       f.AccrualDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       NULL AS ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * f.Amount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       f.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Deposit Based Contract Service Revenue', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReportAccrualBases f" + Environment.NewLine +
                                        "JOIN      SCReports            r  ON f.ReportID=r.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices           i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs        ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls              c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes   tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments         e  ON c.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                        "WHERE f.BillingGLID <> f.AccrualGLID" + Environment.NewLine +
                                        "AND   f.Amount <> 0"
                                        , _Connection);
            // Runs the Type B contract revenue insert. The two discount statements that follow
            // read DiscAmount from the same accrual rows and keep the BillingGLID and AccrualGLID
            // difference check. Each also needs its own discount account to be set. Their
            // department pairing crosses over: Type A discount uses AccrualDiscGLID with
            // AccrualDeptID, and Type B uses BillingDiscGLID with BillingDeptID, the same
            // departments the revenue types used for the accrual and billing sides.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Type A of the deposit-based contract discount posts to AccrualDiscGLID and
            // AccrualDeptID as the CM multiplier times -f.DiscAmount. A DiscAmount of 50 gives -50
            // on a non-CM invoice and +50 on a CM one. Besides the account-difference and
            // nonzero-amount checks, AccrualDiscGLID must not be NULL. That check looks only at
            // the accrual discount account, so this row can be written whether or not
            // BillingDiscGLID is set. BranchID, DivisionID and BalanceSheetGroupID again come from
            // the accrual row.
            cm = new SqlCommand(
                                        "-- Type A: Deposit Based Contract Discount Expense" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.AccrualDiscGLID," + Environment.NewLine +
                                        "       f.AccrualDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       NULL AS ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * -f.DiscAmount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       f.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Deposit Based Contract Discount Expense', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReportAccrualBases f" + Environment.NewLine +
                                        "JOIN      SCReports            r  ON f.ReportID=r.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices           i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs        ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls              c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes   tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments         e  ON c.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                        "WHERE f.BillingGLID <> f.AccrualGLID" + Environment.NewLine +
                                        "AND   f.AccrualDiscGLID IS NOT NULL" + Environment.NewLine +
                                        "AND   f.DiscAmount <> 0"
                                        , _Connection);
            // Runs the Type A discount insert. The Type B statement after it tests BillingDiscGLID
            // IS NOT NULL instead of AccrualDiscGLID. So for a given accrual row, both discount
            // rows appear only when both discount accounts are present. With DiscAmount 50 and
            // only AccrualDiscGLID set, gldSubDetails gets the -50 Type A row and no +50 Type B
            // row. With only BillingDiscGLID set, it gets the +50 Type B row alone.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

            // Type B of the deposit-based contract discount posts to BillingDiscGLID and
            // BillingDeptID as the CM multiplier times +f.DiscAmount. With DiscAmount 50 on a
            // non-CM invoice this gives +50, which, when Type A also ran, offsets its -50 on the
            // accrual discount account. Description matches Type A, " Deposit Based Contract
            // Discount Expense", so the sides are told apart by account and sign. The join chain
            // is the same as the other accrual statements: accrual row, then report, then invoice
            // by PostID or VoidID, then the AI_InvoiceIDs list, the call and the transaction type.
            cm = new SqlCommand(
                                        "-- Type B: Deposit Based Contract Discount Expense" + Environment.NewLine +
                                        "INSERT INTO " + AnalyticsReference + $".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
                                        "                                     ParentModelID, EquipmentID, Amount, TransactionTypeID," + Environment.NewLine +
                                        "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
                                        "                                     Description, ContractID, BillToID," + Environment.NewLine +
                                        "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
                                        "                                     FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
                                        "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
                                        "SELECT f.BillingDiscGLID," + Environment.NewLine +
                                        "       f.BillingDeptID," + Environment.NewLine +
                                        "       NULL AS ItemID," + Environment.NewLine +
                                        "       NULL AS ModelID," + Environment.NewLine +
                                        "       e.ModelID AS ParentModelID," + Environment.NewLine +
                                        "       c.EquipmentID," + Environment.NewLine +
                                        "       CASE WHEN i.Type = 'CM' THEN -1 ELSE 1 END * f.DiscAmount," + Environment.NewLine +
                                        "       i.TransactionTypeID," + Environment.NewLine +
                                        "       i.InvoiceNumber AS Reference," + Environment.NewLine +
                                        "       i.Date," + Environment.NewLine +
                                        "       i.Period," + Environment.NewLine +
                                        "       f.BranchID," + Environment.NewLine +
                                        "       LEFT(tt.TransactionType + ' Deposit Based Contract Discount Expense', 255) AS Description," + Environment.NewLine +
                                        "       r.ContractID," + Environment.NewLine +
                                        "       i.BillToID," + Environment.NewLine +
                                        "       i.CustomerID," + Environment.NewLine +
                                        "       f.DivisionID," + Environment.NewLine +
                                        "       f.BalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
                                        "       NULL AS ShipToID," + Environment.NewLine +
                                        "       NULL AS VendorID," + Environment.NewLine +
                                        "       i.SalesRepID," + Environment.NewLine +
                                        "       c.TechnicianID," + Environment.NewLine +
                                        "       i.Date AS FromDate," + Environment.NewLine +
                                        "       i.Date AS ToDate," + Environment.NewLine +
                                        "       i.Period AS FromPeriod," + Environment.NewLine +
                                        "       i.Period AS ToPeriod," + Environment.NewLine +
                                        "       i.CreatorID," + Environment.NewLine +
                                        "       i.CreateDate" + Environment.NewLine +
                                        "FROM      SCReportAccrualBases f" + Environment.NewLine +
                                        "JOIN      SCReports            r  ON f.ReportID=r.ReportID" + Environment.NewLine +
                                        "JOIN      ARInvoices           i  ON (r.PostID=i.InvoiceID OR r.VoidID=i.InvoiceID)" + Environment.NewLine +
                                        "JOIN      AI_InvoiceIDs        ii ON i.InvoiceID = ii.InvoiceID" + Environment.NewLine +
                                        "JOIN      SCCalls              c  ON r.CallID = c.CallID" + Environment.NewLine +
                                        "JOIN      SHTransactionTypes   tt ON i.TransactionTypeID = tt.TransactionTypeID" + Environment.NewLine +
                                        "LEFT JOIN SCEquipments         e  ON c.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                        "WHERE f.BillingGLID <> f.AccrualGLID" + Environment.NewLine +
                                        "AND   f.BillingDiscGLID IS NOT NULL" + Environment.NewLine +
                                        "AND   f.DiscAmount <> 0"
                                        , _Connection);
            // Runs the last insert with the regular timeout. When it returns, gldSubDetails has
            // received all nineteen kinds of service-call rows for every invoice listed in
            // AI_InvoiceIDs that passed the joins. Invoices not listed there, reports without a
            // call, and invoices whose transaction type has no SHTransactionTypes row add nothing
            // in any statement, because those joins are inner joins everywhere in the method.
            ExecuteNonQuery(cm, this._regularTimeoutInSeconds);

        }
    }
}
