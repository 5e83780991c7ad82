/*
 * Copies contract-billing invoice amounts into the gldSubDetails table of the database named by
 * AnalyticsReference, one INSERT ... SELECT at a time. Each statement reads ARInvoices joined to
 * the contract billing tables over _Connection, so unqualified source tables resolve in that
 * connection's database while the target is qualified by AnalyticsReference. Every row carries the
 * invoice's transaction type, number, date, period, bill-to, customer, creator and create date.
 * Adjustment and lease amounts are written either at contract level or spread over equipment or
 * meters, with paired filters choosing one side per contract detail. The method ends by calling
 * the lease billing step.
 */
using System;
using System.Data.SqlClient;

namespace da_DataProcessAPP
{
    public partial class AnalyticsDataProcess
    {
	    /// <summary>
	    /// Runs twelve INSERT ... SELECT statements in a fixed sequence, then calls
	    /// PopulateGLSubDetails_ContractLeaseBilling. The order is base fee, base discount,
	    /// equipment overage, contract, equipment and meter group misc charges, then base and
	    /// overage adjustments and lease charges, each at contract level followed by equipment or
	    /// meter level. No statement reads gldSubDetails, so none depends on an earlier one's
	    /// output. Each reuses populateCommand and runs on _Connection with
	    /// _regularTimeoutInSeconds. Most statements negate the source amount. The base discount
	    /// does not, so a fee of 100 becomes -100 while a discount of 10 stays 10.
	    /// </summary>
	    private void PopulateGLSubDetails_ContractBaseBilling()
	    {

		    // Records a progress message through RecordInformationalText before any insert runs.
		    // If an insert later fails, this text shows which step was running. The message goes
		    // out once for the whole group of statements below, not once per statement. So a
		    // failure in any of the twelve inserts, or in the lease billing call at the end, will
		    // point back to this same message.
		    RecordInformationalText("Populate GL SubDetails for Contract Base Billing");

		    //Contract level base fee
		    SqlCommand populateCommand = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
													    "                              ParentModelID, EquipmentID, MeterID, Amount," + Environment.NewLine +
													    "                              TransactionTypeID, Reference, Date, Period," + Environment.NewLine +
													    "                              BranchID, Description, ContractID, BillToID," + Environment.NewLine +
													    "                              CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
													    "                              ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
													    "                              CoveredCopies, FromDate, ToDate, FromPeriod," + Environment.NewLine +
													    "                              ToPeriod, [CreatorID], [CreateDate])" + Environment.NewLine +
		                                                "SELECT	ii.GLID," + Environment.NewLine +
		                                                "       ii.DeptID," + Environment.NewLine +
		                                                "       ISNULL(e.ItemID, be.ItemID) AS ItemID," + Environment.NewLine +
		                                                "       ISNULL(e.ItemID, be.ItemID) AS ParentItemID," + Environment.NewLine +
		                                                "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + Environment.NewLine +
		                                                "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + Environment.NewLine +
		                                                "       e.EquipmentID," + Environment.NewLine +
		                                                "       bm.MeterID," + Environment.NewLine +
		                                                "       -ii.AllocatedAmount," + Environment.NewLine +
		                                                "       j.TransactionTypeID," + Environment.NewLine +
		                                                "       j.InvoiceNumber," + Environment.NewLine +
		                                                "       j.Date," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       ii.BranchID," + Environment.NewLine +
		                                                "       LEFT(tt.TransactionType + ' Base', 255) AS Description," + Environment.NewLine +
		                                                "       ii.ContractID," + Environment.NewLine +
		                                                "       j.BillToID," + Environment.NewLine +
		                                                "       j.CustomerID," + Environment.NewLine +
		                                                "       ii.DivisionID," + Environment.NewLine +
		                                                "       ii.BalanceSheetGroupID," + Environment.NewLine +
		                                                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                                "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       ii.AllocatedCovCopies," + Environment.NewLine +
		                                                "       c.BaseFromDate," + Environment.NewLine +
		                                                "       c.BaseToDate," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.CreatorID," + Environment.NewLine +
		                                                "       j.CreateDate" + Environment.NewLine +
		                                                "FROM      ARInvoices          j" + Environment.NewLine +
		                                                "JOIN      AI_ContractBases    ii ON ii.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                                "JOIN      SCBillingContracts  c  ON c.InvoiceID = ii.InvoiceID" + Environment.NewLine +
		                                                "                                AND c.ContractDetailID = ii.ContractDetailID" + Environment.NewLine +
		                                                "JOIN      SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                                "LEFT JOIN SCBillingEquipments be ON be.BillingEquipmentID = ii.BillingEquipmentID" + Environment.NewLine +
		                                                "LEFT JOIN SCEquipments        e  ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                                "                                AND be.ContractDetailTypeID = 1" + Environment.NewLine +
		                                                "LEFT JOIN ICItems             ic ON be.ItemID=ic.ItemID" + Environment.NewLine +
		                                                "LEFT JOIN SCBillingMeters     bm ON bm.BillingMeterID = ii.BillingMeterID" + Environment.NewLine +
		                                                "WHERE ii.AllocatedAmount <> 0", _Connection);

		    // Inserts one row per AI_ContractBases row with a nonzero AllocatedAmount. The row is
		    // stored negated and labelled with the transaction type plus " Base", cut to 255
		    // characters. The billing equipment, equipment, item and meter joins are LEFT joins,
		    // so a base row without equipment is still inserted, with null item, model, equipment
		    // and meter. SCEquipments matches only when the billing equipment has
		    // ContractDetailTypeID 1. For any other type, ItemID falls back to be.ItemID and
		    // ModelID falls back to that item's ICItems.ModelID. CoveredCopies comes from
		    // AllocatedCovCopies.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    //Contract level base discount
		    populateCommand = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
													    "                              ParentModelID, EquipmentID, MeterID, Amount," + Environment.NewLine +
													    "                              TransactionTypeID, Reference, Date, Period," + Environment.NewLine +
													    "                              BranchID, Description, ContractID, BillToID," + Environment.NewLine +
													    "                              CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
													    "                              ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
													    "                              CoveredCopies, FromDate, ToDate, FromPeriod," + Environment.NewLine +
													    "                              ToPeriod, [CreatorID], [CreateDate])" + Environment.NewLine +
		                                                "SELECT	ii.DiscGLID," + Environment.NewLine +
		                                                "       ii.DeptID," + Environment.NewLine +
		                                                "       ISNULL(e.ItemID, be.ItemID) AS ItemID," + Environment.NewLine +
		                                                "       ISNULL(e.ItemID, be.ItemID) AS ParentItemID," + Environment.NewLine +
		                                                "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + Environment.NewLine +
		                                                "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + Environment.NewLine +
		                                                "       e.EquipmentID," + Environment.NewLine +
		                                                "       bm.MeterID," + Environment.NewLine +
		                                                "       ii.AllocatedDiscAmount," + Environment.NewLine +
		                                                "       j.TransactionTypeID," + Environment.NewLine +
		                                                "       j.InvoiceNumber," + Environment.NewLine +
		                                                "       j.Date," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       ii.BranchID," + Environment.NewLine +
		                                                "       LEFT(tt.TransactionType + ' Base', 255) AS Description," + Environment.NewLine +
		                                                "       ii.ContractID," + Environment.NewLine +
		                                                "       j.BillToID," + Environment.NewLine +
		                                                "       j.CustomerID," + Environment.NewLine +
		                                                "       ii.DivisionID," + Environment.NewLine +
		                                                "       ii.BalanceSheetGroupID," + Environment.NewLine +
		                                                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                                "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       0 AS CoveredCopies," + Environment.NewLine +
		                                                "       c.BaseFromDate," + Environment.NewLine +
		                                                "       c.BaseToDate," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.CreatorID," + Environment.NewLine +
		                                                "       j.CreateDate" + Environment.NewLine +
		                                                "FROM      ARInvoices           j" + Environment.NewLine +
		                                                "JOIN      AI_ContractBases    ii ON ii.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                                "JOIN      SCBillingContracts  c  ON c.InvoiceID = ii.InvoiceID" + Environment.NewLine +
		                                                "                                AND c.ContractDetailID = ii.ContractDetailID" + Environment.NewLine +
		                                                "JOIN      SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                                "LEFT JOIN SCBillingEquipments be ON be.BillingEquipmentID = ii.BillingEquipmentID" + Environment.NewLine +
		                                                "LEFT JOIN SCEquipments        e  ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                                "LEFT JOIN ICItems             ic ON be.ItemID=ic.ItemID" + Environment.NewLine +
		                                                "LEFT JOIN SCBillingMeters     bm ON bm.BillingMeterID = ii.BillingMeterID" + Environment.NewLine +
		                                                "WHERE ii.AllocatedDiscAmount <> 0" + Environment.NewLine +
		                                                "AND   be.ContractDetailTypeID = 1", _Connection);

		    // Posts the allocated base discount to DiscGLID with its sign kept, so
		    // AllocatedDiscAmount -15 is inserted as -15. The ContractDetailTypeID 1 test sits in
		    // WHERE rather than in the SCEquipments join. A row therefore needs a billing
		    // equipment of type 1, and discount rows with no billing equipment are not inserted.
		    // CoveredCopies is fixed at 0 so that the discount adds no copies next to the base fee
		    // row. The description reuses the " Base" suffix, so fee and discount rows differ only
		    // by account and sign.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    //Equipment level overage
		    populateCommand = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
													    "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
			                                            "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
													    "                                     Description, ContractID, BillToID," + Environment.NewLine +
													    "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
													    "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
			                                            "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
													    "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                                "SELECT ii.GLID," + Environment.NewLine +
		                                                "       ii.DeptID," + Environment.NewLine +
		                                                "       e.ItemID," + Environment.NewLine +
		                                                "       e.ItemID," + Environment.NewLine +
		                                                "       e.ModelID," + Environment.NewLine +
		                                                "       e.ModelID, " + Environment.NewLine +
		                                                "       e.EquipmentID," + Environment.NewLine +
		                                                "       bm.MeterID," + Environment.NewLine +
		                                                "       -ii.AllocatedAmount," + Environment.NewLine +
		                                                "       j.TransactionTypeID," + Environment.NewLine +
		                                                "       j.InvoiceNumber," + Environment.NewLine +
		                                                "       j.Date," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       ii.BranchID," + Environment.NewLine +
		                                                "       LEFT(tt.TransactionType + ' Overage', 255) AS Description," + Environment.NewLine +
		                                                "       c.ContractID," + Environment.NewLine +
		                                                "       j.BillToID," + Environment.NewLine +
		                                                "       j.CustomerID," + Environment.NewLine +
		                                                "       ii.DivisionID," + Environment.NewLine +
		                                                "       ii.BalanceSheetGroupID," + Environment.NewLine +
		                                                "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                                "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       ii.AllocatedCountedCopies," + Environment.NewLine +
		                                                "       NULL," + Environment.NewLine +
		                                                "       ii.AllocatedCopies," + Environment.NewLine +
		                                                "       c.OverageFromDate," + Environment.NewLine +
		                                                "       c.OverageToDate," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.Period," + Environment.NewLine +
		                                                "       j.CreatorID," + Environment.NewLine +
		                                                "       j.CreateDate" + Environment.NewLine +
		                                                "FROM ARInvoices          j" + Environment.NewLine +
		                                                "JOIN AI_ContractOverages ii ON ii.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                                "JOIN SCBillingContracts  c  ON c.InvoiceID = ii.InvoiceID" + Environment.NewLine +
		                                                "                           AND c.ContractDetailID = ii.ContractDetailID" + Environment.NewLine +
		                                                "JOIN SCBillingEquipments be ON be.BillingEquipmentID = ii.BillingEquipmentID" + Environment.NewLine +
		                                                "JOIN SCEquipments        e  ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                                "JOIN SCBillingMeters     bm ON bm.BillingMeterID = ii.BillingMeterID" + Environment.NewLine +
		                                                "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                                "WHERE ii.AllocatedAmount <> 0" + Environment.NewLine +
		                                                "AND   be.ContractDetailTypeID = 1", _Connection);

		    // Inserts equipment overage rows from AI_ContractOverages. Each row is negated and
		    // labelled " Overage". Every join here is inner, so a row is written only when its
		    // billing equipment, equipment, billing meter and transaction type all exist and the
		    // equipment's ContractDetailTypeID is 1. Item and model come straight from
		    // SCEquipments, with no item fallback. CountedCopies comes from
		    // AllocatedCountedCopies, BillableCopies from AllocatedCopies, and CoveredCopies is
		    // left null. The dates come from the contract's overage range instead of its base
		    // range.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);


		    //Contract level misc charges
		    populateCommand = new SqlCommand("--Insert contract level misc charges" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT  bcm.GLID," + Environment.NewLine +
		                                     "       bcm.DeptID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -bcm.Amount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       bcm.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Misc Charge : ' + bcm.Description, 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       bcm.DivisionID," + Environment.NewLine +
		                                     "       bcm.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "       j.CustomerID AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       ISNULL(bcm.BaseFromDate, bcm.OverageFromDate)," + Environment.NewLine +
		                                     "       ISNULL(bcm.BaseToDate, bcm.OverageToDate)," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM   ARInvoices                   j" + Environment.NewLine +
		                                     "JOIN   SCBillingContracts           c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN   AI_ContractBillings          ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                       AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN   SCBillingContractMiscCharges bcm ON bcm.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                       AND bcm.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN   SHTransactionTypes           tt  ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "WHERE  bcm.Amount <> 0", _Connection);

		    // Inserts contract-level misc charges, one per SCBillingContractMiscCharges row with a
		    // nonzero Amount. The column list has no ParentItemID, and item, model, equipment and
		    // meter are all null. ShipToID is the invoice customer because no equipment location
		    // is involved. The description appends " Misc Charge : " and the charge's own
		    // description. Under SQL Server's default null-concatenation setting, a null charge
		    // description makes the whole description null. The dates take the base range when
		    // BaseFromDate or BaseToDate is set, and the overage range otherwise; each end is
		    // chosen separately.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    //Equipment level misc charges
		    populateCommand = new SqlCommand("--Insert equipment level misc charges" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT bem.GLID," + Environment.NewLine +
		                                     "       bem.DeptID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ParentItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + Environment.NewLine +
		                                     "       e.EquipmentID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -bem.Amount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       bem.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Misc Charge : ' + bem.Description, 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       bem.DivisionID," + Environment.NewLine +
		                                     "       bem.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       ISNULL(bem.BaseFromDate, bem.OverageFromDate)," + Environment.NewLine +
		                                     "       ISNULL(bem.BaseToDate, bem.OverageToDate)," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM ARInvoices                    j" + Environment.NewLine +
		                                     "JOIN SCBillingContracts            c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN AI_ContractBillings           ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                      AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SCBillingEquipments           be  ON be.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                      AND be.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SCBillingEquipmentMiscCharges bem ON bem.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
		                                     "JOIN SHTransactionTypes            tt  ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "LEFT JOIN SCEquipments             e   ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                     "LEFT JOIN ICItems                  ic  ON be.ItemID=ic.ItemID" + Environment.NewLine +
		                                     "WHERE bem.Amount <> 0" + Environment.NewLine +
		                                     "AND   be.ContractDetailTypeID = 1", _Connection);

		    // Inserts misc charges attached to individual billing equipment. SCBillingEquipments
		    // is joined on invoice and contract detail, and only equipment of ContractDetailTypeID
		    // 1 is kept. Charges are joined by BillingEquipmentID. MeterID stays null because
		    // these charges belong to equipment, not to a meter. Item and model follow the same
		    // fallback as the base fee rows: the equipment's values when SCEquipments matches,
		    // otherwise the billing equipment's item and that item's model. ShipToID is the
		    // equipment location, or the invoice customer when the location is null.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    //Meter Group Misc charges
		    populateCommand = new SqlCommand(@"--Insert meter group level misc charges
									INSERT INTO " + AnalyticsReference + @".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID,
										ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID,
										Reference, Date, Period, BranchID,
										Description, ContractID, BillToID,
										CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID,
										ShipToID, VendorID, SalesRepID, TechnicianID,
										CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod,
										[CreatorID], [CreateDate])
									SELECT	bmgmc.GLID,
											bmgmc.DeptID,
											ISNULL(e.ItemID, be.ItemID) AS ItemID,
											ISNULL(e.ItemID, be.ItemID) AS ParentItemID,
											ISNULL(e.ModelID, ic.ModelID) AS ModelID,
											ISNULL(e.ModelID, ic.ModelID) AS ParentModelID,
											e.EquipmentID,
											bm.MeterID,
											-(CAST(bm.DistBillableCopies * bmgmc.Rate AS MONEY)),
											j.TransactionTypeID,
											j.InvoiceNumber,
											j.Date,
											j.Period,
											bmgmc.BranchID,
											LEFT(tt.TransactionType + ' Meter Group Misc Charge : ' + bmgmc.Description, 255) AS Description,
											c.ContractID,
											j.BillToID,
											j.CustomerID,
											bmgmc.DivisionID,
											bmgmc.BalanceSheetGroupID,
											NULL AS InterCompanyBalanceSheetGroupID,
											ISNULL(be.LocationID, j.CustomerID) AS ShipToID,
											NULL,
											NULL,
											NULL,
											NULL,
											NULL,
											NULL,
											bmgmc.OverageFromDate,
											bmgmc.OverageToDate,
											j.Period,
											j.Period,
											j.CreatorID,
											j.CreateDate
									FROM ARInvoices                     j
									JOIN SCBillingContracts             c   ON c.InvoiceID = j.InvoiceID
									JOIN AI_ContractBillings            ii  ON ii.InvoiceID = c.InvoiceID
																				AND ii.ContractDetailID = c.ContractDetailID
									JOIN SCBillingEquipments            be  ON be.InvoiceID = c.InvoiceID
																				AND be.ContractDetailID = c.ContractDetailID
									JOIN SCBillingMeters                bm  ON bm.BillingEquipmentID = be.BillingEquipmentID
									JOIN SCBillingMeterGroupMiscCharges bmgmc   ON bmgmc.BillingMeterGroupID = bm.BillingMeterGroupID
									JOIN SHTransactionTypes				tt  ON tt.transactionTypeID = j.TransactionTypeID
									LEFT JOIN SCEquipments				e   ON e.EquipmentID = be.EquipmentID
									LEFT JOIN ICItems					ic  ON be.ItemID = ic.ItemID
									WHERE bm.DistBillableCopies <> 0
										AND bmgmc.Rate <> 0
										AND be.ContractDetailTypeID = 1", _Connection);

		    // Builds each meter group charge amount from copies times rate, then negates it. For
		    // example, 1200 distributed billable copies at rate 0.015 gives 18.00, inserted as
		    // -18.00. CAST to MONEY keeps four decimal places, so longer products are rounded to
		    // four places. One row is written per billing meter in the group, joined through
		    // BillingMeterGroupID. A group with several meters therefore produces several rows,
		    // each priced on that meter's own copies. Rows with zero copies or a zero rate are
		    // skipped. The dates always use the charge's overage range.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    #region Contract Bases

		    //Contract level base adjustment
		    populateCommand = new SqlCommand("--Insert contract base adjustments or not-distributed equipment base adjustments" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.ContractAdjBaseGLID," + Environment.NewLine +
		                                     "       c.ContractAdjBaseDeptID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -c.ContractAdjBaseAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       c.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Base Contract Adjustment', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       c.DivisionID," + Environment.NewLine +
		                                     "       c.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "       j.CustomerID AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM       ARInvoices          j" + Environment.NewLine +
		                                     "JOIN       SCBillingContracts  c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN       AI_ContractBillings ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                 AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN       SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "                   ContractDetailID," + Environment.NewLine +
		                                     "                   SUM(DistContractAdjBaseAmount) AS DistContractAdjBaseAmount" + Environment.NewLine +
		                                     "            FROM   SCBillingEquipments" + Environment.NewLine +
		                                     "            WHERE  ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "          )                    der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "WHERE c.ContractAdjBaseAmount <> 0" + Environment.NewLine +
		                                     "AND   (  c.SumIndividualBaseRates = 0" + Environment.NewLine +
		                                     "       OR" + Environment.NewLine +
		                                     "         c.ContractAdjBaseAmount <> ISNULL(der.DistContractAdjBaseAmount, 0)  --Pre 80...the adj amount was not distributed to the equipment" + Environment.NewLine +
		                                     "      )", _Connection);

		    // Writes the base adjustment at contract level, without equipment detail. This happens
		    // when the contract does not sum individual base rates, or when the per-equipment
		    // DistContractAdjBaseAmount values for type 1 equipment do not add up to the contract
		    // amount. No distributed rows counts as 0. For example, with a contract adjustment of
		    // 50 and distributed 20 + 20, the sum 40 differs, so one row of -50 is inserted here.
		    // The equipment statement below skips that contract detail, because it needs the
		    // amounts to match.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);


		    //Equipment level base adjustment
		    populateCommand = new SqlCommand("--Insert contract equipment base adjustments" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.ContractAdjBaseGLID," + Environment.NewLine +
		                                     "       c.ContractAdjBaseDeptID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ParentItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + Environment.NewLine +
		                                     "       e.EquipmentID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -be.DistContractAdjBaseAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       be.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Base Contract Adjustment', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       be.DivisionID," + Environment.NewLine +
		                                     "       be.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS [InterCompanyBalanceSheetGroupID]," + Environment.NewLine +
		                                     "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM ARInvoices          j" + Environment.NewLine +
		                                     "JOIN SCBillingContracts  c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN AI_ContractBillings ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SCBillingEquipments be  ON be.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND be.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "              ContractDetailID," + Environment.NewLine +
		                                     "              SUM(DistContractAdjBaseAmount) AS DistContractAdjBaseAmount" + Environment.NewLine +
		                                     "       FROM SCBillingEquipments" + Environment.NewLine +
		                                     "       WHERE DistContractAdjBaseAmount <> 0" + Environment.NewLine +
		                                     "       GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "     )                   der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "LEFT JOIN SCEquipments   e   ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                     "LEFT JOIN ICItems        ic  ON be.ItemID=ic.ItemID" + Environment.NewLine +
		                                     "WHERE be.DistContractAdjBaseAmount <> 0" + Environment.NewLine +
		                                     "AND   be.ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "AND   c.ContractAdjBaseAmount = der.DistContractAdjBaseAmount" + Environment.NewLine +
		                                     "AND   c.SumIndividualBaseRates = 1", _Connection);

		    // Writes the base adjustment per equipment, and only in the case the previous
		    // statement excludes. SumIndividualBaseRates must be 1, and the nonzero distributed
		    // amounts for the invoice and contract detail must sum to exactly the contract amount.
		    // For example, 50 split 20 + 30 inserts -20 and -30 here, and no contract-level row.
		    // Equipment with a zero share is dropped by the WHERE clause. Only type 1 equipment
		    // rows are inserted, though the der subquery sums without a type filter. Account and
		    // department still come from the contract, while branch, division and balance sheet
		    // group come from the billing equipment.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);
		    #endregion

		    #region Contract Overages

		    //Contract level overage adjustment
		    populateCommand = new SqlCommand("--Insert contract overage adjustments that are not distibuted to the meters (Pre-80)" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.ContractAdjOverageGLID," + Environment.NewLine +
		                                     "       c.ContractAdjOverageDeptID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -c.ContractAdjOverageAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       c.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Overage Contract Adjustment', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       c.DivisionID," + Environment.NewLine +
		                                     "       c.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "       j.CustomerID AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM       ARInvoices          j" + Environment.NewLine +
		                                     "JOIN       SCBillingContracts  c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN       AI_ContractBillings ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "                   ContractDetailID," + Environment.NewLine +
		                                     "                   SUM(DistContractAdjOverageAmount) AS DistContractAdjOverageAmount" + Environment.NewLine +
		                                     "            FROM   SCBillingEquipments be" + Environment.NewLine +
		                                     "            JOIN   SCBillingMeters     bm ON bm.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
		                                     "            WHERE  bm.DistContractAdjOverageAmount <> 0" + Environment.NewLine +
		                                     "            AND    be.ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "          )                    der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN      SHTransactionTypes   tt  ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "WHERE c.ContractAdjOverageAmount <> 0 " + Environment.NewLine +
		                                     "AND   c.ContractAdjOverageAmount <> ISNULL(der.DistContractAdjOverageAmount, 0)", _Connection);

		    // Writes the overage adjustment at contract level when its amount differs from the sum
		    // of DistContractAdjOverageAmount over the meters of type 1 equipment. Meters with no
		    // distribution count as 0. Unlike the base adjustment, no sum-individual flag is
		    // tested. For example, an adjustment of 40 with nothing distributed inserts one row of
		    // -40. The dates use the contract's base range, not its overage range. Item, model,
		    // equipment and meter are null, and ShipToID is the invoice customer.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);


		    //Equipment level overage adjustment
		    populateCommand = new SqlCommand("--Insert contract overage adjustments that are distibuted to the meters" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.ContractAdjOverageGLID," + Environment.NewLine +
		                                     "       c.ContractAdjOverageDeptID," + Environment.NewLine +
		                                     "       e.ItemID," + Environment.NewLine +
		                                     "       e.ItemID," + Environment.NewLine +
		                                     "       e.ModelID," + Environment.NewLine +
		                                     "       e.ModelID," + Environment.NewLine +
		                                     "       e.EquipmentID," + Environment.NewLine +
		                                     "       bm.MeterID," + Environment.NewLine +
		                                     "       -bm.DistContractAdjOverageAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       be.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Overage Contract Adjustment', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       be.DivisionID," + Environment.NewLine +
		                                     "       be.BalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS [InterCompanyBalanceSheetGroupID]," + Environment.NewLine +
		                                     "       ISNULL(be.LocationID, j.CustomerID) AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM ARInvoices          j" + Environment.NewLine +
		                                     "JOIN SCBillingContracts  c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "JOIN AI_ContractBillings ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SCBillingEquipments be  ON be.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND be.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN SCEquipments        e   ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                     "JOIN SCBillingMeters     bm  ON bm.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
		                                     "JOIN SHTransactionTypes  tt  ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "              ContractDetailID," + Environment.NewLine +
		                                     "              SUM(DistContractAdjOverageAmount) AS DistContractAdjOverageAmount" + Environment.NewLine +
		                                     "       FROM   SCBillingEquipments be" + Environment.NewLine +
		                                     "       JOIN   SCBillingMeters     bm ON bm.BillingEquipmentID = be.BillingEquipmentID" + Environment.NewLine +
		                                     "       WHERE  bm.DistContractAdjOverageAmount <> 0" + Environment.NewLine +
		                                     "       GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "     )                   der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                            AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "WHERE bm.DistContractAdjOverageAmount <> 0" + Environment.NewLine +
		                                     "AND   be.ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "AND   c.ContractAdjOverageAmount = der.DistContractAdjOverageAmount", _Connection);

		    // Writes the overage adjustment per meter when the meters' nonzero distributed amounts
		    // sum exactly to the contract amount. This is the complement of the contract-level
		    // statement above. For example, 40 split 25 + 15 over two meters inserts -25 and -15,
		    // each with its equipment's item, model and meter. SCEquipments is an inner join here,
		    // so a meter whose billing equipment has no equipment row is not inserted. The dates
		    // again use the contract's base range.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    #endregion

		    #region Contract Leases
		    //Contract level lease charge
		    populateCommand = new SqlCommand("--Insert contract lease charges" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.LeaseGLID," + Environment.NewLine +
		                                     "       c.LeaseDeptID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -c.LeaseAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       c.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Lease Charge', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       c.LeaseDivisionID," + Environment.NewLine +
		                                     "       c.LeaseBalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS [InterCompanyBalanceSheetGroupID]," + Environment.NewLine +
		                                     "       j.CustomerID AS ShipToID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM       ARInvoices          j" + Environment.NewLine +
		                                     "JOIN       SCBillingContracts  c   ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "                                  AND c.BaseCyclesBilled > 0" + Environment.NewLine +
		                                     "JOIN       AI_ContractBillings ii  ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN       SHTransactionTypes  tt  ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "                   ContractDetailID," + Environment.NewLine +
		                                     "                   SUM(LeaseAmount) AS Amt" + Environment.NewLine +
		                                     "            FROM   SCBillingEquipments" + Environment.NewLine +
		                                     "            WHERE  ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "          )                    der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "WHERE c.LeaseAmount <> 0" + Environment.NewLine +
		                                     "AND   ( c.ExtendedTypeID IS NULL OR c.ExtendedTypeID <> 5 )" + Environment.NewLine +
		                                     "AND   ( c.LeaseSumIndividualAmounts = 0 OR c.LeaseAmount <> ISNULL(der.Amt,0) )", _Connection);

		    // Writes the lease charge at contract level. Only contracts with at least one base
		    // cycle billed are included, and ExtendedTypeID must be null or other than 5. The
		    // contract must also not sum individual lease amounts, or its LeaseAmount must differ
		    // from the summed type 1 equipment LeaseAmount. For example, a lease of 300 with
		    // equipment amounts 100 + 150 sums to 250 and mismatches, so one row of -300 is
		    // written. Division and balance sheet group come from the contract's lease-specific
		    // columns.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    //Equipment level lease charge
		    populateCommand = new SqlCommand("--Insert contract equipment lease charges" + Environment.NewLine +
		                                     "-- Lease contract billing (contract is of type 2/3/4: Lease Info/Lease Amortization/Lease)" + Environment.NewLine +
		                                     "INSERT INTO " + AnalyticsReference + ".dbo.gldSubDetails (AccountID, DeptID, ItemID, ParentItemID, ModelID," + Environment.NewLine +
		                                     "                                     ParentModelID, EquipmentID, MeterID, Amount, TransactionTypeID," + Environment.NewLine +
		                                     "                                     Reference, Date, Period, BranchID," + Environment.NewLine +
		                                     "                                     Description, ContractID, BillToID," + Environment.NewLine +
		                                     "                                     CustomerID, DivisionID, BalanceSheetGroupID, InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "                                     ShipToID, VendorID, SalesRepID, TechnicianID," + Environment.NewLine +
		                                     "                                     CountedCopies, CoveredCopies, BillableCopies, FromDate, ToDate, FromPeriod, ToPeriod," + Environment.NewLine +
		                                     "                                     [CreatorID], [CreateDate])" + Environment.NewLine +
		                                     "SELECT c.LeaseGLID," + Environment.NewLine +
		                                     "       c.LeaseDeptID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ItemID, be.ItemID) AS ParentItemID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ModelID," + Environment.NewLine +
		                                     "       ISNULL(e.ModelID, ic.ModelID) AS ParentModelID," + Environment.NewLine +
		                                     "       e.EquipmentID," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       -be.LeaseAmount," + Environment.NewLine +
		                                     "       j.TransactionTypeID," + Environment.NewLine +
		                                     "       j.InvoiceNumber," + Environment.NewLine +
		                                     "       j.Date," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       be.BranchID," + Environment.NewLine +
		                                     "       LEFT(tt.TransactionType + ' Lease Charge', 255) AS Description," + Environment.NewLine +
		                                     "       c.ContractID," + Environment.NewLine +
		                                     "       j.BillToID," + Environment.NewLine +
		                                     "       j.CustomerID," + Environment.NewLine +
		                                     "       be.LeaseDivisionID," + Environment.NewLine +
		                                     "       be.LeaseBalanceSheetGroupID," + Environment.NewLine +
		                                     "       NULL AS InterCompanyBalanceSheetGroupID," + Environment.NewLine +
		                                     "       ISNULL(be.LocationID, j.CustomerID) AS ShipToIDg," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       NULL," + Environment.NewLine +
		                                     "       c.BaseFromDate," + Environment.NewLine +
		                                     "       c.BaseToDate," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.Period," + Environment.NewLine +
		                                     "       j.CreatorID," + Environment.NewLine +
		                                     "       j.CreateDate" + Environment.NewLine +
		                                     "FROM       ARInvoices          j" + Environment.NewLine +
		                                     "JOIN       SCBillingContracts  c  ON c.InvoiceID = j.InvoiceID" + Environment.NewLine +
		                                     "                                 AND c.BaseCyclesBilled > 0" + Environment.NewLine +
		                                     "JOIN       AI_ContractBillings ii ON ii.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                 AND ii.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN       SCBillingEquipments be ON be.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                 AND be.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "JOIN       SCContracts         ch ON c.ContractID=ch.ContractID" + Environment.NewLine +
		                                     "JOIN       SHTransactionTypes  tt ON tt.transactionTypeID = j.TransactionTypeID" + Environment.NewLine +
		                                     "LEFT JOIN ( SELECT InvoiceID," + Environment.NewLine +
		                                     "                   ContractDetailID," + Environment.NewLine +
		                                     "                   SUM(LeaseAmount) AS Amt" + Environment.NewLine +
		                                     "            FROM   SCBillingEquipments" + Environment.NewLine +
		                                     "            WHERE  ContractDetailTypeID = 1" + Environment.NewLine +
		                                     "            GROUP BY InvoiceID, ContractDetailID" + Environment.NewLine +
		                                     "          )                    der ON der.InvoiceID = c.InvoiceID" + Environment.NewLine +
		                                     "                                  AND der.ContractDetailID = c.ContractDetailID" + Environment.NewLine +
		                                     "LEFT JOIN SCEquipments         e  ON e.EquipmentID = be.EquipmentID" + Environment.NewLine +
		                                     "LEFT JOIN ICItems              ic ON be.ItemID=ic.ItemID" + Environment.NewLine +
		                                     "WHERE be.LeaseAmount <> 0" + Environment.NewLine +
		                                     "AND   c.LeaseSumIndividualAmounts = 1" + Environment.NewLine +
		                                     "AND   c.LeaseAmount = ISNULL(der.Amt,0)" + Environment.NewLine +
		                                     "AND   ( c.ExtendedTypeID IS NULL OR c.ExtendedTypeID <> 5 )", _Connection);

		    // Writes lease charges per equipment, the complement of the contract-level statement.
		    // Both statements use the same BaseCyclesBilled and ExtendedTypeID filters. Here
		    // LeaseSumIndividualAmounts must be 1 and the type 1 equipment amounts must total the
		    // contract LeaseAmount. For example, 300 split 100 + 200 inserts -100 and -200.
		    // Equipment with a zero lease amount is skipped. The inner join to SCContracts drops
		    // rows whose ContractID has no SCContracts row, although no column from it is
		    // selected. Division and balance sheet group come from the equipment's lease columns.
		    ExecuteNonQuery(populateCommand, _regularTimeoutInSeconds);

		    // Runs the remaining lease billing step only after all twelve inserts above have been
		    // executed. It is the last call in this method.
		    PopulateGLSubDetails_ContractLeaseBilling();
		    #endregion
	    }
    }
}
