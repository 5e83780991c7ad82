/*
 * Brings thirty-two reporting tables, held in the database named by AnalyticsReference, into line
 * with the operational tables they copy. PushBackingRecordUpdates logs its step and starts a
 * progress stage when an indicator is given. It then runs one UPDATE ... FROM ... JOIN statement
 * per target table, each over the shared _Connection. Each statement rewrites only target rows
 * whose key matches a source row and whose compared columns differ, so rows that already match are
 * left alone and no rows are inserted or deleted. The statements run one after another, and the
 * first failure ends the run and is rethrown with the failing SQL text attached.
 */
using System;
using System.Data.SqlClient;


using DG.Utils;

namespace da_DataProcessAPP {
    public partial class AnalyticsDataProcess {
        /// <summary>
        /// Runs for its side effects and returns nothing. The progress argument may be null; only
        /// the progress stage depends on it. Each statement writes a different target table and
        /// reads only that target and its own source tables, so no statement depends on another's
        /// result. The order matters only for which tables have already been refreshed when a
        /// failure stops the run.
        /// </summary>
        private void PushBackingRecordUpdates(IProgressIndicator progress) {

            // Declared outside the try and set to null so the catch block can read it; C# definite
            // assignment would reject a read of an unassigned local there. Each step reassigns it
            // just before executing, so at failure it holds the statement that was running.
            SqlCommand command = null;

            // Runs before the progress stage and before any SQL, so it happens even when the very
            // first statement fails.
            RecordProcessStep("Push Backing Record Updates...");

            // Progress reporting is optional. With a null indicator the stage set-up is skipped,
            // and every statement below still runs the same way.
            if (progress != null) {
                // This is the only progress call in the method. Nothing below reports through the
                // indicator again, so all thirty-two statements fall under this one stage.
                progress.InitStage(0, "Update backing data records...");
            }

            // Everything that touches the database is inside this try, so an exception from
            // building or executing any command reaches the single catch at the end.
            try {

                // Every statement below follows this shape. UPDATE a names an alias, and FROM
                // binds a to the reporting table in the AnalyticsReference database. The inner
                // JOIN to the unqualified source table, which resolves in the connection's current
                // database, limits the update to keys present on both sides. WHERE stops rows that
                // are already equal from being rewritten. AnalyticsReference is spliced into the
                // text because T-SQL cannot take a database name as a parameter, so it must hold a
                // valid database name. Here a transaction type renamed in the source is copied
                // across by TransactionTypeID.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.TransactionType = e.TransactionType" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.shdTransactionTypes a" + Environment.NewLine +
                                         "JOIN   SHTransactionTypes e ON a.TransactionTypeID=e.TransactionTypeID" + Environment.NewLine +
                                         "WHERE  (   a.TransactionType <> e.TransactionType )", _Connection);
                // The first four statements, the accounts statement and the makes statement use
                // the one-argument ExecuteNonQuery. The rest pass _regularTimeoutInSeconds
                // explicitly. The timeout the one-argument form applies is decided inside that
                // helper.
                ExecuteNonQuery(command);

                // Contract codes are compared on both the code and the description, and a
                // difference in either rewrites both columns. For example, ID 5 with an unchanged
                // code but a new description passes the OR branch, and both values are copied.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.ContractCode = e.ContractCode," + Environment.NewLine +
                                         "       a.Description = e.Description" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdContractCodes a" + Environment.NewLine +
                                         "JOIN   SCContractCodes e ON a.ContractCodeID=e.ContractCodeID" + Environment.NewLine +
                                         "WHERE  (   a.ContractCode <> e.ContractCode" + Environment.NewLine +
                                         "        OR a.Description <> e.Description )", _Connection);
                ExecuteNonQuery(command);

                // Same two-column shape as contract codes, keyed by ModelCategoryID. The reporting
                // row changes only when the category name or its description differs from the
                // source.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.ModelCategory = e.ModelCategory," + Environment.NewLine +
                                         "       a.Description = e.Description" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.icdModelCategories a" + Environment.NewLine +
                                         "JOIN   ICModelCategories e ON a.ModelCategoryID = e.ModelCategoryID" + Environment.NewLine +
                                         "WHERE  (   a.ModelCategory <> e.ModelCategory" + Environment.NewLine +
                                         "        OR a.Description <> e.Description )", _Connection);
                ExecuteNonQuery(command);

                // The source key ShAttributeID is stored in the reporting table as AttributeID.
                // Rows are matched on that same pair, so setting a.AttributeID to e.ShAttributeID
                // writes back the value the row already holds. In effect only AttributeName
                // changes, and only when it differs.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.AttributeID = e.ShAttributeID," + Environment.NewLine +
                                         "       a.AttributeName = e.AttributeName" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.shdAttributes a" + Environment.NewLine +
                                         "JOIN   shAttributes e ON a.AttributeID=e.ShAttributeID" + Environment.NewLine +
                                         "WHERE  (   a.AttributeName <> e.AttributeName )", _Connection);
                ExecuteNonQuery(command);

                // Custom property values are matched on three keys at once: property, equipment
                // and attribute. The WHERE spells out the NULL cases because <> against NULL
                // yields unknown and filters the row out. Traced: reporting NULL against source
                // 'Blue' passes the first branch, and 'Blue' against NULL passes the second.
                // 'Blue' against 'Red' passes the third. NULL against NULL passes no branch, so
                // the row is left as is.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.TextVal = e.TextVal" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdEquipmentCustomProperties a" + Environment.NewLine +
                                         "JOIN   SCEquipmentCustomProperties e ON a.PropertyID=e.EquipmentCustomPropertyID" + Environment.NewLine +
                                         "                                    AND a.EquipmentID=e.EquipmentID" + Environment.NewLine +
                                         "                                    AND a.AttributeID=e.ShAttributeID" + Environment.NewLine +
                                         "WHERE  (    ( a.TextVal IS     NULL AND e.TextVal IS NOT NULL)" + Environment.NewLine +
                                         "         OR ( a.TextVal IS NOT NULL AND e.TextVal IS     NULL)" + Environment.NewLine +
                                         "         OR ( a.TextVal IS NOT NULL AND e.TextVal IS NOT NULL AND a.TextVal <> e.TextVal)" + Environment.NewLine + 
                                         "       )", _Connection);
                // This is the first call that passes _regularTimeoutInSeconds. After it, only the
                // accounts and makes statements use the one-argument call again.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Accounts take AccountClass and AccountType from GLAccountTypes through the
                // source row's AccountTypeID. Renaming an account type therefore rewrites every
                // account of that type, even when the account row itself is unchanged. The join to
                // t is inner, so an account whose AccountTypeID has no GLAccountTypes row is not
                // updated at all.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.AccountNumber = e.AccountNumber," + Environment.NewLine +
                                         "       a.AccountName = e.AccountName," + Environment.NewLine +
                                         "       a.Active = e.Active," + Environment.NewLine +
                                         "       a.Balance=e.Balance," + Environment.NewLine +
                                         "       a.AccountClass=t.AccountClass," + Environment.NewLine +
                                         "       a.AccountTypeID=e.AccountTypeID," + Environment.NewLine +
                                         "       a.AccountType=t.AccountType" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.gldAccounts a" + Environment.NewLine +
                                         "JOIN   GLAccounts e ON a.AccountID=e.AccountID" + Environment.NewLine +
                                         "JOIN   GLAccountTypes t ON e.AccountTypeID=t.AccountTypeID" + Environment.NewLine +
                                         "WHERE  (   a.AccountNumber <> e.AccountNumber" + Environment.NewLine +
                                         "        OR a.AccountName <> e.AccountName" + Environment.NewLine +
                                         "        OR a.Active <> e.Active" + Environment.NewLine +
                                         "        OR a.Balance <> e.Balance" + Environment.NewLine +
                                         "        OR a.AccountClass <> t.AccountClass" + Environment.NewLine +
                                         "        OR a.AccountTypeID <> e.AccountTypeID" + Environment.NewLine +
                                         "        OR a.AccountType <> t.AccountType  )", _Connection);
                // One-argument call, like the first four statements.
                ExecuteNonQuery(command);

                // Balance sheet groups copy their receivable and payable account IDs as plain
                // values, with no lookup into gldAccounts. A group is rewritten when any of its
                // six compared columns differs from the source.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.BalanceSheetGroupNumber=e.BalanceSheetGroupNumber," + Environment.NewLine +
                                         "       a.BalanceSheetGroupName=e.BalanceSheetGroupName," + Environment.NewLine +
                                         "       a.GLReceivableAccountID=e.GLReceivableAccountID," + Environment.NewLine +
                                         "       a.GLPayableAccountID=e.GLPayableAccountID," + Environment.NewLine +
                                         "       a.IsMainBalanceSheetGroup=e.IsMainBalanceSheetGroup," + Environment.NewLine +
                                         "       a.Active=e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.gldBalanceSheetGroups a" + Environment.NewLine +
                                         "JOIN   GLBalanceSheetGroups e ON a.BalanceSheetgroupID=e.BalanceSheetgroupID" + Environment.NewLine +
                                         "WHERE  (   a.BalanceSheetGroupNumber <> e.BalanceSheetGroupNumber" + Environment.NewLine +
                                         "        OR a.BalanceSheetGroupName <> e.BalanceSheetGroupName" + Environment.NewLine +
                                         "        OR a.GLReceivableAccountID <> e.GLReceivableAccountID" + Environment.NewLine +
                                         "        OR a.GLPayableAccountID <> e.GLPayableAccountID" + Environment.NewLine +
                                         "        OR a.IsMainBalanceSheetGroup <> e.IsMainBalanceSheetGroup" + Environment.NewLine +
                                         "        OR a.Active <> e.Active" + Environment.NewLine +
                                         "       )", _Connection);
                // From here on every statement except makes passes _regularTimeoutInSeconds.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Makes are matched on MakeID, and LastUpdate is among the compared columns. A
                // source row whose only change is a newer LastUpdate still rewrites the reporting
                // row. In T-SQL, != and <> are the same operator.
                command = new SqlCommand("UPDATE  a" + Environment.NewLine +
                                         "SET     a.Make = e.Make," + Environment.NewLine +
                                         "        a.Description = e.Make," + Environment.NewLine +
                                         "        a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM    " + AnalyticsReference + ".dbo.icdMakes a" + Environment.NewLine +
                                         "JOIN    ICMakes e ON a.MakeID = e.MakeID" + Environment.NewLine +
                                         "WHERE  (   a.Make != e.Make" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate )", _Connection);
                // One-argument call, the last statement in the method to use it.
                ExecuteNonQuery(command);

                // Models carry MakeID and ModelCategoryID as plain keys, so a model moved to
                // another make or category is re-pointed here. The names of makes and categories
                // live in icdMakes and icdModelCategories, which are refreshed earlier in this
                // method.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.Model = e.Model," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.MakeID = e.MakeID," + Environment.NewLine +
                                         "       a.ModelCategoryID = e.ModelCategoryID," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.icdModels a" + Environment.NewLine +
                                         "JOIN   ICModels          e ON e.ModelID = a.ModelID" + Environment.NewLine +
                                         "WHERE  (   a.Model <> e.Model" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.MakeID <> e.MakeID" + Environment.NewLine +
                                         "        OR a.ModelCategoryID <> e.ModelCategoryID" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate" + Environment.NewLine +
                                         "       )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Vendors compare fourteen columns, LastUpdate included. The source column
                // UpdatorID is paired with the reporting column UpdaterID in both the SET list and
                // the WHERE, so an updater change alone qualifies the row.
                command = new SqlCommand("UPDATE a" + Environment.NewLine + 
                                         "SET    a.VendorNumber = e.VendorNumber," + Environment.NewLine +
                                         "       a.VendorName = e.VendorName," + Environment.NewLine +
                                         "       a.Address = e.Address," + Environment.NewLine +
                                         "       a.City = e.City," + Environment.NewLine +
                                         "       a.State = e.State," + Environment.NewLine +
                                         "       a.Zip = e.Zip," + Environment.NewLine +
                                         "       a.Phone = e.Phone," + Environment.NewLine +
                                         "       a.Fax = e.Fax," + Environment.NewLine +
                                         "       a.Contact = e.Contact," + Environment.NewLine +
                                         "       a.VendorAccountNumber = e.VendorAccountNumber," + Environment.NewLine +
                                         "       a.Invoices = e.Invoices," + Environment.NewLine +
                                         "       a.Orders = e.Orders," + Environment.NewLine +
                                         "       a.UpdaterID = e.UpdatorID," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.apdVendors a" + Environment.NewLine +
                                         "JOIN   APVendors e ON a.VendorID=e.VendorID" + Environment.NewLine +
                                         "WHERE  (   a.VendorNumber <> e.VendorNumber" + Environment.NewLine +
                                         "        OR a.VendorName <> e.VendorName" + Environment.NewLine +
                                         "        OR a.Address <> e.Address" + Environment.NewLine +
                                         "        OR a.City <> e.City" + Environment.NewLine +
                                         "        OR a.State <> e.State" + Environment.NewLine +
                                         "        OR a.Zip <> e.Zip" + Environment.NewLine +
                                         "        OR a.Phone <> e.Phone" + Environment.NewLine +
                                         "        OR a.Fax <> e.Fax" + Environment.NewLine +
                                         "        OR a.Contact <> e.Contact" + Environment.NewLine +
                                         "        OR a.VendorAccountNumber <> e.VendorAccountNumber" + Environment.NewLine +
                                         "        OR a.Invoices <> e.Invoices" + Environment.NewLine +
                                         "        OR a.Orders <> e.Orders" + Environment.NewLine +
                                         "        OR a.UpdaterID <> e.UpdatorID" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate )", _Connection);
                // Vendor rows can be wide, and this call passes the same explicit timeout as the
                // statements after it.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Meter types take their category name from MTMeterTypeCategories through the
                // source row's MeterTypeCategoryID. Renaming a category therefore rewrites
                // MeterTypeCategory on every meter type in it. The join to c is inner, so a meter
                // type whose category row is missing is not updated.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.MeterType = e.MeterType," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.MeterTypeCategoryID = e.MeterTypeCategoryID," + Environment.NewLine +
                                         "       a.MeterTypeCategory = c.MeterTypeCategory" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.mtdMeterTypes a" + Environment.NewLine +
                                         "JOIN   MTMeterTypes          e ON a.MeterTypeID=e.MeterTypeID" + Environment.NewLine +
                                         "JOIN   MTMeterTypeCategories c ON e.MeterTypeCategoryID=c.MeterTypeCategoryID" + Environment.NewLine +
                                         "WHERE  (   a.MeterType <> e.MeterType" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.MeterTypeCategoryID <> e.MeterTypeCategoryID" + Environment.NewLine +
                                         "        OR a.MeterTypeCategory <> c.MeterTypeCategory )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Bill codes copy travel and mileage rates along with the code and description. A
                // single rate change, such as TravelRate 45.00 becoming 50.00, qualifies the row,
                // and then all six SET columns are rewritten, not only the one that differed.
                command = new SqlCommand("UPDATE a"+ Environment.NewLine +
                                         "SET    a.BillCode = e.BillCode," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.TravelBase = e.TravelBase," + Environment.NewLine +
                                         "       a.TravelRate = e.TravelRate," + Environment.NewLine +
                                         "       a.MileageRate= e.MileageRate," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdBillCodes a" + Environment.NewLine +
                                         "JOIN   SCBillCodes e ON a.BilLCodeID=e.BillCodeID" + Environment.NewLine +
                                         "WHERE  (   a.BillCode <> e.BilLCode" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.TravelBase <> e.TravelBase" + Environment.NewLine +
                                         "        OR a.TravelRate <> e.TravelRate" + Environment.NewLine +
                                         "        OR a.MileageRate <> e.MileageRate" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Branch number, name and Active flag are copied by BranchID. Agents, customers,
                // contracts, equipment and invoices below carry a BranchID, but they store only
                // the ID, so a renamed branch touches only this table.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.BranchNumber = e.BranchNumber," + Environment.NewLine +
                                         "       a.BranchName = e.BranchName," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.gldBranches a" + Environment.NewLine +
                                         "JOIN   GLBranches e ON a.BranchID=e.BranchID" + Environment.NewLine +
                                         "WHERE  (   a.BranchNumber <> e.BranchNumber" + Environment.NewLine +
                                         "        OR a.BranchName <> e.BranchName" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Active is compared here and copied in the SET list.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.DivisionNumber=e.DivisionNumber," + Environment.NewLine +
                                         "       a.DivisionName=e.DivisionName," + Environment.NewLine +
                                         "       a.IsMainDivision=e.IsMainDivision," + Environment.NewLine +
                                         "       a.Active=e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.gldDivisions a" + Environment.NewLine +
                                         "JOIN   GLDivisions e ON e.DivisionID=a.DivisionID" + Environment.NewLine +
                                         "WHERE  (   a.DivisionNumber <> e.DivisionNumber" + Environment.NewLine +
                                         "        OR a.DivisionName <> e.DivisionName" + Environment.NewLine +
                                         "        OR a.IsMainDivision <> e.IsMainDivision" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                // The join is written source-first as e.DivisionID=a.DivisionID, which matches the
                // same rows as the other order. IsMainDivision is copied and compared as a plain
                // value, like the other columns.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Agents combine SHAgents, PREmployees and optional ARSalesReps and SCTechnicians
                // rows. Pay and burden rates come from PREmployees, joined inner on AgentID =
                // EmployeeID, so an agent with no employee row is never updated. ISNULL(sr.Active,
                // 0) and ISNULL(tc.Active, 0) make the role flags 0 when the role row is missing.
                // An active technician with no sales-rep row gets IsTechnician 1 and IsSalesRep 0.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.AgentNumber = e.AgentNumber," + Environment.NewLine +
                                         "       a.FirstName = e.FirstName," + Environment.NewLine +
                                         "       a.LastName = e.LastName," + Environment.NewLine +
                                         "       a.PrefFullName = e.PrefFullName," + Environment.NewLine +
                                         "       a.BranchID = e.BranchID," + Environment.NewLine +
                                         "       a.Active = e.Active," + Environment.NewLine +
                                         "       a.IsSalesRep = ISNULL(sr.Active, 0)," + Environment.NewLine +
                                         "       a.IsTechnician = ISNULL(tc.Active, 0)," + Environment.NewLine +
                                         "       a.IsManager = e.IsManager," + Environment.NewLine +
                                         "       a.ManagerID = e.ManagerID," + Environment.NewLine +
                                         "       a.PayRate = p.PayRate," + Environment.NewLine +
                                         "       a.BurdenRate = p.BurdenRate," + Environment.NewLine +
                                         "       a.UpdaterID = e.UpdatorID," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.shdAgents a" + Environment.NewLine +
                                         "JOIN   SHAgents e ON a.AgentID = e.AgentID" + Environment.NewLine +
                                         "JOIN   PREmployees p ON e.AgentID=p.EmployeeID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ( SELECT SalesRepID, Active FROM ARSalesReps ) sr ON e.AgentID=sr.SalesRepID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ( SELECT TechnicianID, Active FROM SCTechnicians ) tc ON e.AgentID=tc.TechnicianID" + Environment.NewLine +
                                         "WHERE  (   a.AgentNumber <> e.AgentNumber" + Environment.NewLine +
                                         "        OR a.FirstName <> e.FirstName" + Environment.NewLine +
                                         "        OR a.LastName <> e.LastName" + Environment.NewLine +
                                         "        OR a.PrefFullName <> e.PrefFullName" + Environment.NewLine +
                                         "        OR a.BranchID <> e.BranchID" + Environment.NewLine +
                                         "        OR a.Active <> e.Active" + Environment.NewLine +
                                         "        OR a.IsSalesRep <> ISNULL(sr.Active, 0)" + Environment.NewLine +
                                         "        OR a.IsTechnician <> ISNULL(tc.Active, 0)" + Environment.NewLine +
                                         "        OR a.IsManager <> e.IsManager" + Environment.NewLine +
                                         "        OR (a.ManagerID IS NULL AND e.ManagerID IS NOT NULL)" + Environment.NewLine +
                                         "        OR (a.ManagerID IS NOT NULL AND e.ManagerID IS NULL)" + Environment.NewLine +
                                         "        OR (a.ManagerID IS NOT NULL AND e.ManagerID IS NOT NULL AND a.ManagerID <> e.ManagerID)" + Environment.NewLine +
                                         "        OR a.PayRate <> p.PayRate" + Environment.NewLine +
                                         "        OR a.BurdenRate <> p.BurdenRate" + Environment.NewLine +
                                         "        OR a.UpdaterID <> e.UpdatorID" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate )", _Connection);
                // ManagerID in the statement just built has explicit NULL branches because it can
                // be absent on either side. Assigning a manager (NULL to 12), removing one (12 to
                // NULL) and changing one (12 to 15) each qualify the row. A bare <> would be
                // unknown in the first two cases and skip the row.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Contacts mirror CMContacts column for column, with UpdatorID named the same on
                // both sides. A difference in any of the fourteen compared columns rewrites all
                // fourteen.
                command = new SqlCommand("UPDATE a" + Environment.NewLine + 
                                         "SET    a.ContactNumber=e.ContactNumber," + Environment.NewLine +
                                         "       a.LastName=e.LastName," + Environment.NewLine +
                                         "       a.FirstName=e.FirstName," + Environment.NewLine +
                                         "       a.PrefFullName=e.PrefFullName," + Environment.NewLine +
                                         "       a.Address=e.Address," + Environment.NewLine +
                                         "       a.City=e.City," + Environment.NewLine +
                                         "       a.State=e.State," + Environment.NewLine +
                                         "       a.Zip=e.Zip," + Environment.NewLine +
                                         "       a.Country=e.Country," + Environment.NewLine +
                                         "       a.Phone1=e.Phone1," + Environment.NewLine +
                                         "       a.Fax=e.Fax,"  + Environment.NewLine +
                                         "       a.Email=e.Email," + Environment.NewLine +
                                         "       a.UpdatorID=e.UpdatorID," + Environment.NewLine +
                                         "       a.LastUpdate=e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.cmdContacts a" + Environment.NewLine +
                                         "JOIN   CMContacts e ON a.ContactID=e.ContactID" + Environment.NewLine +
                                         "WHERE  (   a.ContactNumber <> e.ContactNumber" + Environment.NewLine +
                                         "        OR a.LastName <> e.LastName" + Environment.NewLine +
                                         "        OR a.FirstName <> e.FirstName" + Environment.NewLine +
                                         "        OR a.PrefFullName <> e.PrefFullName" + Environment.NewLine +
                                         "        OR a.Address <> e.Address" + Environment.NewLine +
                                         "        OR a.City <> e.City" + Environment.NewLine +
                                         "        OR a.State <> e.State" + Environment.NewLine +
                                         "        OR a.Zip <> e.Zip" + Environment.NewLine +
                                         "        OR a.Country <> e.Country" + Environment.NewLine +
                                         "        OR a.Phone1 <> e.Phone1" + Environment.NewLine +
                                         "        OR a.Fax <> e.Fax" + Environment.NewLine +
                                         "        OR a.Email <> e.Email" + Environment.NewLine +
                                         "        OR a.UpdatorID <> e.UpdatorID" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate" + Environment.NewLine +
                                         "       )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Department number, name and Active flag are copied from GLDepts by DeptID. The
                // sales codes statement that follows carries a SalesDeptID but stores only that
                // ID.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.DeptNumber = e.DeptNumber," + Environment.NewLine +
                                         "       a.DeptName = e.DeptName," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.gldDepartments a" + Environment.NewLine +
                                         "JOIN   GLDepts e ON a.DeptID = e.DeptID" + Environment.NewLine +
                                         "WHERE  (   a.DeptNumber <> e.DeptNumber" + Environment.NewLine +
                                         "        OR a.DeptName <> e.DeptName" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Sales codes copy the code and its SalesDeptID. A sales code moved to another
                // department is caught by the second comparison.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.SalesCode=e.SalesCode," + Environment.NewLine +
                                         "       a.SalesDeptID=e.SalesDeptID" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.icdSalesCodes a" + Environment.NewLine +
                                         "JOIN   ICSalesCodes e ON a.SalesCodeID=e.SalesCodeID" + Environment.NewLine +
                                         "WHERE  (   a.SalesCode <> e.SalesCode" + Environment.NewLine +
                                         "        OR a.SalesDeptID <> e.SalesDeptID )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Tax authorities copy the authority code, description and Active flag by
                // TaxAuthorityID. Deactivating an authority in the source flips Active here on the
                // next run.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.TaxAuthority = e.TaxAuthority," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.shdTaxAuthorities a" + Environment.NewLine +
                                         "JOIN   SHTaxAuthorities e ON a.TaxAuthorityID=e.TaxAuthorityID" + Environment.NewLine +
                                         "WHERE  (   a.TaxAuthority <> e.TaxAuthority" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Same shape as tax authorities, keyed by TaxCodeID. Customers and contracts below
                // hold only the TaxCodeID, so changes to a tax code's text appear only in this
                // table.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.TaxCode = e.TaxCode," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.shdTaxCodes a" + Environment.NewLine +
                                         "JOIN   SHTaxCodes e ON a.TaxCodeID=e.TaxCodeID" + Environment.NewLine +
                                         "WHERE  (   a.TaxCode <> e.TaxCode" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Warehouses copy the warehouse code, description and Active flag by WarehouseID.
                // The bins refreshed next carry a WarehouseID of their own.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.Warehouse = e.Warehouse," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.icdWarehouses a" + Environment.NewLine +
                                         "JOIN   ICWarehouses e ON a.WarehouseID = e.WarehouseID" + Environment.NewLine +
                                         "WHERE  (   a.Warehouse <> e.Warehouse" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Bins compare WarehouseID as well as their own text, so a bin moved to another
                // warehouse is re-pointed even when its code and description stay the same.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.Bin = e.Bin," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.WarehouseID = e.WarehouseID," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.icdBins a" + Environment.NewLine +
                                         "JOIN   ICBins e ON a.BinID = e.BinID" + Environment.NewLine +
                                         "WHERE  (   a.Bin <> e.Bin" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.WarehouseID <> e.WarehouseID" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Customers draw values from ARCustomers, WebARCustomerFeatures, ARCustomerTypes,
                // a second ARCustomers alias p for the parent, and a grouped count of
                // WebARCustomersUsers. All but the first are left outer joins, so a customer is
                // still considered when any of them is missing. ParentCustomerID uses
                // ISNULL(p.CustomerID, e.CustomerID). Customer 42 whose LocationID 7 exists in
                // ARCustomers gets parent 7. With no LocationID, or one matching no customer, p is
                // empty and the parent is 42 itself.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.CustomerType = t.CustomerType," + Environment.NewLine +
                                         "       a.CustomerTypeDescription = t.Description," + Environment.NewLine +
                                         "       a.Address = e.Address," + Environment.NewLine +
                                         "       a.City = e.City," + Environment.NewLine +
                                         "       a.State = e.State," + Environment.NewLine +
                                         "       a.Zip = e.Zip," + Environment.NewLine +
                                         "       a.Country = e.Country," + Environment.NewLine +
                                         "       a.Phone1 = e.Phone1," + Environment.NewLine +
                                         "       a.Email = e.Email," + Environment.NewLine +
                                         "       a.Fax = e.Fax," + Environment.NewLine +
                                         "       a.EIN = e.EIN," + Environment.NewLine +
                                         "       a.ARContactID = e.ARContactID," + Environment.NewLine +
                                         "       a.BillToID = e.BillToID," + Environment.NewLine +
                                         "       a.LocationID = e.LocationID," + Environment.NewLine +
                                         "       a.CustomerNumber = e.CustomerNumber," + Environment.NewLine +
                                         "       a.CustomerName = e.CustomerName," + Environment.NewLine +
                                         "       a.ParentCustomerID = ISNULL(p.CustomerID, e.CustomerID)," + Environment.NewLine +
                                         "       a.SalesRepID = e.SalesRepID," + Environment.NewLine +
                                         "       a.TaxCodeID = e.TaxCodeID," + Environment.NewLine +
                                         "       a.Invoices = e.Invoices," + Environment.NewLine +
                                         "       a.Orders = e.Orders," + Environment.NewLine +
                                         "       a.ShipTo = e.ShipTo," + Environment.NewLine +
                                         "       a.BranchID = e.BranchID," + Environment.NewLine +
                                         "       a.TechnicianID = e.TechnicianID," + Environment.NewLine +
                                         "       a.Active = e.Active," + Environment.NewLine +
                                         "       a.eInfoEnabled = CASE WHEN ISNULL(en.Features,0) > 0 THEN 1 ELSE 0 END," + Environment.NewLine +
                                         "       a.eInfoUsers = ISNULL(eu.eInfoUsers,0)," + Environment.NewLine +
                                         "       a.Unapplied = e.Unapplied," + Environment.NewLine +
                                         "       a.UpdaterID = e.UpdatorID," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM            " + AnalyticsReference + ".dbo.ardCustomers a" + Environment.NewLine +
                                         "JOIN            ARCustomers           e  ON a.CustomerID = e.CustomerID" + Environment.NewLine +
                                         "LEFT OUTER JOIN WebARCustomerFeatures en ON e.CustomerID = en.CustomerID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ARCustomerTypes       t  ON e.CustomerTypeID=t.CustomerTypeID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ARCustomers           p  ON e.LocationID=p.CustomerID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ( SELECT CustomerID," + Environment.NewLine +
                                         "                         COUNT(WebARCustomerID) AS eInfoUsers" + Environment.NewLine +
                                         "                  FROM   WebARCustomersUsers" + Environment.NewLine +
                                         "                  GROUP BY CustomerID" + Environment.NewLine +
                                         "                )                     eu ON e.CustomerID=eu.CustomerID" + Environment.NewLine +
                                         "WHERE  (   a.Address <> e.Address" + Environment.NewLine +
                                         "        OR a.City <> e.City" + Environment.NewLine +
                                         "        OR a.State <> e.State" + Environment.NewLine +
                                         "        OR a.Zip <> e.Zip" + Environment.NewLine +
                                         "        OR a.Country <> e.Country" + Environment.NewLine +
                                         "        OR a.Phone1 <> e.Phone1" + Environment.NewLine +
                                         "        OR a.Email <> e.Email" + Environment.NewLine +
                                         "        OR a.Fax <> e.Fax" + Environment.NewLine +
                                         "        OR a.EIN <> e.EIN" + Environment.NewLine +
                                         "        OR a.ARContactID <> e.ARContactID" + Environment.NewLine +
                                         "        OR a.BillToID <> e.BilLToID" + Environment.NewLine +
                                         "        OR a.LocationID <> e.LocationID" + Environment.NewLine +
                                         "        OR a.CustomerNumber <> e.CustomerNumber" + Environment.NewLine +
                                         "        OR a.CustomerName <> e.CustomerName" + Environment.NewLine +
                                         "        OR a.ParentCustomerID <> ISNULL(p.CustomerID, e.CustomerID)" + Environment.NewLine +
                                         "        OR a.SalesRepID <> e.SalesRepID" + Environment.NewLine +
                                         "        OR a.TaxCodeID <> e.TaxCodeID" + Environment.NewLine +
                                         "        OR a.Invoices <> e.Invoices" + Environment.NewLine +
                                         "        OR a.Orders <> e.Orders" + Environment.NewLine +
                                         "        OR a.ShipTo <> e.ShipTo" + Environment.NewLine +
                                         "        OR a.BranchID <> e.BranchID" + Environment.NewLine +
                                         "        OR a.TechnicianID <> e.TechnicianID" + Environment.NewLine +
                                         "        OR a.Active <> e.Active" + Environment.NewLine +
                                         "        OR a.eInfoEnabled <> CASE WHEN ISNULL(en.Features,0) > 0 THEN 1 ELSE 0 END" + Environment.NewLine +
                                         "        OR a.eInfoUsers <> ISNULL(eu.eInfoUsers,0)" + Environment.NewLine +
                                         "        OR a.Unapplied <> e.Unapplied" + Environment.NewLine +
                                         "        OR a.UpdaterID <> e.UpdatorID" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate" + Environment.NewLine +
                                         "        OR a.CustomerType <> t.CustomerType" + Environment.NewLine +
                                         "        OR a.CustomerTypeDescription <> t.Description" + Environment.NewLine +
                                         "       )", _Connection);
                // eInfoEnabled is 1 only when Features is above zero, and a missing feature row
                // counts as 0. So Features 3 gives 1 and no row gives 0. eInfoUsers counts the
                // customer's WebARCustomersUsers rows with a non-null WebARCustomerID and falls
                // back to 0, so three user rows give 3. The grouped subquery yields at most one
                // row per CustomerID, so the count join cannot multiply customer rows.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Termination codes copy the code, description and Active flag by
                // TerminationCodeID. Contracts, updated next, store only the TerminationCodeID.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.TerminationCode = e.TerminationCode," + Environment.NewLine +
                                         "       a.Description = e.Description," + Environment.NewLine +
                                         "       a.Active = e.Active" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdTerminationCodes a" + Environment.NewLine +
                                         "JOIN   scTerminationCodes e ON a.TerminationCodeID = e.TerminationCodeID" + Environment.NewLine +
                                         "WHERE  (   a.TerminationCode <> e.TerminationCode" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.Active <> e.Active )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Contracts read SCBillingCycles twice under separate aliases: bbc for the base
                // cycle and obc for the overage cycle. Each cycle name is therefore looked up
                // through its own ID column. Both joins are left outer, as is the bill group
                // lookup into SCContractBillGroups on BillGroupID = GroupID. A contract with no
                // cycle or group set is still matched and can qualify through its other columns.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.ContractNumber = e.ContractNumber," + Environment.NewLine +
                                         "       a.ContractMajor = e.ContractMajor," + Environment.NewLine +
                                         "       a.CustomerID = e.CustomerID," + Environment.NewLine +
                                         "       a.BillToID = e.BillToID," + Environment.NewLine +
                                         "       a.TerminationCodeID = e.TerminationCodeID," + Environment.NewLine +
                                         "       a.ContractCodeID = e.ContractCodeID," + Environment.NewLine +
                                         "       a.BillCodeID = e.BillCodeID," + Environment.NewLine +
                                         "       a.TaxCodeID = e.TaxCodeID," + Environment.NewLine +
                                         "       a.BillGroup = g.BillGroup," + Environment.NewLine +
                                         "       a.BillGroupDescription = g.Description," + Environment.NewLine +
                                         "       a.StartDate = e.StartDate," + Environment.NewLine +
                                         "       a.ExpDate = e.ExpDate," + Environment.NewLine +
                                         "       a.SumIndividualBaseRates = e.SumIndividualBaseRates," + Environment.NewLine +
                                         "       a.BaseRate = e.BaseRate," + Environment.NewLine +
                                         "       a.CoveredCopies = e.CoveredCopies," + Environment.NewLine +
                                         "       a.MiscChargeAmount = e.MiscChargeAmount," + Environment.NewLine +
                                         "       a.MiscChargeTaxFlag = e.MiscChargeTaxFlag," + Environment.NewLine +
                                         "       a.MiscChargeDescription = e.MiscChargeDescription," + Environment.NewLine +
                                         "       a.MiscChargeGLID = e.MiscChargeGLID," + Environment.NewLine +
                                         "       a.MiscChargeDeptID = e.MiscChargeDeptID," + Environment.NewLine +
                                         "       a.Bill = e.Bill," + Environment.NewLine +
                                         "       a.BranchID = e.BranchID," + Environment.NewLine +
                                         "       a.SalesRepID = e.SalesRepID," + Environment.NewLine +
                                         "       a.Billed = e.Billed," + Environment.NewLine +
                                         "       a.BaseBillingCycleID = e.BaseBillingCycleID," + Environment.NewLine +
                                         "       a.BaseBillingCycle = bbc.BillingCycle," + Environment.NewLine +
                                         "       a.BaseArrears = e.BaseArrears," + Environment.NewLine +
                                         "       a.BaseNextBillingDate = e.BaseNextBillingDate," + Environment.NewLine +
                                         "       a.BaseLastBillingDate = e.BaseLastBillingDate," + Environment.NewLine +
                                         "       a.OverageBillingCycleID = e.OverageBillingCycleID," + Environment.NewLine +
                                         "       a.OverageBillingCycle = obc.BillingCycle," + Environment.NewLine +
                                         "       a.OverageNextBillingDate = e.OverageNextBillingDate," + Environment.NewLine +
                                         "       a.OverageLastBillingDate = e.OverageLastBillingDate," + Environment.NewLine +
                                         "       a.Active = e.Active," + Environment.NewLine +
                                         "       a.BSABillForServices = e.BSABillForServices," + Environment.NewLine +
                                         "       a.UnearnedBalance = e.UnearnedBalance," + Environment.NewLine +
                                         "       a.Accrual = e.Accrual," + Environment.NewLine +
                                         "       a.Terminated = e.Terminated," + Environment.NewLine +
                                         "       a.Activated = e.Activated," + Environment.NewLine +
                                         "       a.Renewed = e.Renewed," + Environment.NewLine +
                                         "       a.BaseNextAccrualDate = e.BaseNextAccrualDate," + Environment.NewLine +
                                         "       a.BaseLastAccrualDate = e.BaseLastAccrualDate," + Environment.NewLine +
                                         "       a.BaseAccrualCycleID = e.BaseAccrualCycleID," + Environment.NewLine +
                                         "       a.BaseAccruedThruDate = e.BaseAccruedThruDate," + Environment.NewLine +
                                         "       a.BaseBilledThruDate = e.BaseBilledThruDate," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdContracts a" + Environment.NewLine +
                                         "JOIN            SCContracts          e ON a.ContractID = e.ContractID" + Environment.NewLine +
                                         "LEFT OUTER JOIN SCContractBillGroups g   ON e.BillGroupID=g.GroupID" + Environment.NewLine +
                                         "LEFT OUTER JOIN SCBillingCycles      bbc ON e.BaseBillingCycleID=bbc.BillingCycleID" + Environment.NewLine +
                                         "LEFT OUTER JOIN SCBillingCycles      obc ON e.OverageBillingCycleID=obc.BillingCycleID" + Environment.NewLine +
                                         "WHERE  (   a.ContractNumber <> e.ContractNumber" + Environment.NewLine +
                                         "        OR a.ContractMajor <> e.ContractMajor" + Environment.NewLine +
                                         "        OR a.CustomerID <> e.CustomerID" + Environment.NewLine +
                                         "        OR a.BillToID <> e.BillToID" + Environment.NewLine +
                                         "        OR a.TerminationCodeID <> e.TerminationCodeID" + Environment.NewLine +
                                         "        OR a.ContractCodeID <> e.ContractCodeID" + Environment.NewLine +
                                         "        OR a.BillCodeID <> e.BillCodeID" + Environment.NewLine +
                                         "        OR a.TaxCodeID <> e.TaxCodeID" + Environment.NewLine +
                                         "        OR a.StartDate <> e.StartDate" + Environment.NewLine +
                                         "        OR a.ExpDate <> e.ExpDate" + Environment.NewLine +
                                         "        OR a.SumIndividualBaseRates <> e.SumIndividualBaseRates" + Environment.NewLine +
                                         "        OR a.BaseRate <> e.BaseRate" + Environment.NewLine +
                                         "        OR a.CoveredCopies <> e.CoveredCopies" + Environment.NewLine +
                                         "        OR a.MiscChargeAmount <> e.MiscChargeAmount" + Environment.NewLine +
                                         "        OR a.MiscChargeTaxFlag <> e.MiscChargeTaxFlag" + Environment.NewLine +
                                         "        OR a.MiscChargeDescription <> e.MiscChargeDescription" + Environment.NewLine +
                                         "        OR a.MiscChargeGLID <> e.MiscChargeGLID" + Environment.NewLine +
                                         "        OR a.MiscChargeDeptID <> e.MiscChargeDeptID" + Environment.NewLine +
                                         "        OR a.Bill <> e.Bill" + Environment.NewLine +
                                         "        OR a.BranchID <> e.BranchID" + Environment.NewLine +
                                         "        OR a.SalesRepID <> e.SalesRepID" + Environment.NewLine +
                                         "        OR a.Billed <> e.Billed" + Environment.NewLine +
                                         "        OR a.BaseBillingCycleID <> e.BaseBillingCycleID" + Environment.NewLine +
                                         "        OR a.BaseArrears <> e.BaseArrears" + Environment.NewLine +
                                         "        OR a.BaseNextBillingDate <> e.BaseNextBillingDate" + Environment.NewLine +
                                         "        OR a.BaseLastBillingDate <> e.BaseLastBillingDate" + Environment.NewLine +
                                         "        OR a.OverageBillingCycleID <> e.OverageBillingCycleID" + Environment.NewLine +
                                         "        OR a.OverageNextBillingDate <> e.OverageNextBillingDate" + Environment.NewLine +
                                         "        OR a.OverageLastBillingDate <> e.OverageLastBillingDate" + Environment.NewLine +
                                         "        OR a.Active <> e.Active" + Environment.NewLine +
                                         "        OR a.BSABillForServices <> e.BSABillForServices" + Environment.NewLine +
                                         "        OR a.UnearnedBalance <> e.UnearnedBalance" + Environment.NewLine +
                                         "        OR a.Accrual <> e.Accrual" + Environment.NewLine +
                                         "        OR a.Terminated <> e.Terminated" + Environment.NewLine +
                                         "        OR a.Activated <> e.Activated" + Environment.NewLine +
                                         "        OR a.Renewed <> e.Renewed" + Environment.NewLine +
                                         "        OR a.BaseNextAccrualDate <> e.BaseNextAccrualDate" + Environment.NewLine +
                                         "        OR a.BaseLastAccrualDate <> e.BaseLastAccrualDate" + Environment.NewLine +
                                         "        OR a.BaseAccrualCycleID <> e.BaseAccrualCycleID" + Environment.NewLine +
                                         "        OR a.BaseAccruedThruDate <> e.BaseAccruedThruDate" + Environment.NewLine +
                                         "        OR a.BaseBilledThruDate <> e.BaseBilledThruDate" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate" + Environment.NewLine +
                                         "        OR a.BillGroup <> g.BillGroup" + Environment.NewLine +
                                         "        OR a.BillGroupDescription <> g.Description" + Environment.NewLine +
                                         "       )", _Connection);
                // Billing and accrual dates use the same plain <> test as the keys and amounts.
                // Advancing BaseNextBillingDate from one cycle to the next is enough to rewrite
                // the whole contract row.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Calls copy the call number, close date, status, hold code and rescheduled-call
                // reference. The hold description comes from ShOnHoldCodes through a left outer
                // join, so a call without a hold code can still qualify through its other columns.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.CallNumber = e.CallNumber," + Environment.NewLine +
                                         "       a.CloseDate = e.CloseDate," + Environment.NewLine +
                                         "       a.Status = e.Status," + Environment.NewLine +
                                         "       a.OnHoldCodeID = e.OnHoldCodeID," + Environment.NewLine +
                                         "       a.OnHoldDescription = c.Description," + Environment.NewLine +
                                         "       a.RescheduledCallID = e.RescheduledCallID," + Environment.NewLine +
                                         "       a.ContractID = e.ContractID" + Environment.NewLine +
                                         "FROM            " + AnalyticsReference + ".dbo.scdCalls a" + Environment.NewLine +
                                         "JOIN            SCCalls       e ON a.CallID=e.CallID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ShOnHoldCodes c ON e.OnHoldCodeID=c.OnHoldCodeID" + Environment.NewLine +
                                         "WHERE  (   a.CallNUmber <> e.CallNumber" + Environment.NewLine +
                                         "        OR a.CloseDate <> e.CloseDate" + Environment.NewLine +
                                         "        OR a.Status <> e.Status" + Environment.NewLine +
                                         "        OR a.OnHoldCodeID <> e.OnHoldCodeID" + Environment.NewLine +
                                         "        OR a.OnHoldDescription <> c.Description" + Environment.NewLine +
                                         "        OR a.RescheduledCallID <> e.RescheduledCallID" + Environment.NewLine +
                                         "        OR a.ContractID <> e.ContractID )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Equipment location falls back to the owning customer. ISNULL(e.LocationID,
                // e.CustomerID) is used for LocationID, for the ARCustomers join and in the WHERE,
                // so all three agree. Equipment with CustomerID 15 and no LocationID gets
                // LocationID 15 and customer 15's CustomerNumber as Location. With LocationID 22
                // it gets 22 and customer 22's number. LeaseNumber comes from SCContractLeases by
                // LeaseID through a left outer join.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.EquipmentNumber = e.EquipmentNumber," + Environment.NewLine +
                                         "       a.ModelID = e.ModelID," + Environment.NewLine +
                                         "       a.ItemID = e.ItemID," + Environment.NewLine +
                                         "       a.SerialNUmber = e.SerialNumber," + Environment.NewLine +
                                         "       a.CustomerID = e.CustomerID," + Environment.NewLine +
                                         "       a.BillToID = e.BillToID," + Environment.NewLine +
                                         "       a.BillCodeID = e.BillCodeID," + Environment.NewLine +
                                         "       a.LocationID = ISNULL(e.LocationID, e.CustomerID)," + Environment.NewLine +
                                         "       a.Location = c.CustomerNumber," + Environment.NewLine +
                                         "       a.TechnicianID = e.TechnicianID," + Environment.NewLine +
                                         "       a.BranchID = e.BranchID," + Environment.NewLine +
                                         "       a.BinID = e.BinID," + Environment.NewLine +
                                         "       a.LeaseNumber = l.LeaseNumber," + Environment.NewLine +
                                         "       a.InstallDate = e.InstallDate," + Environment.NewLine +
                                         "       a.LastUpdate = e.LastUpdate" + Environment.NewLine +
                                         "FROM            " + AnalyticsReference + ".dbo.scdEquipments a" + Environment.NewLine +
                                         "JOIN            SCEquipments     e ON a.EquipmentID = e.EquipmentID" + Environment.NewLine +
                                         "LEFT OUTER JOIN SCContractLeases l ON e.LeaseID=l.ContractLeaseID" + Environment.NewLine +
                                         "LEFT OUTER JOIN ARCustomers      c ON c.CustomerID = ISNULL(e.LocationID, e.CustomerID)" + Environment.NewLine +
                                         "WHERE  (   a.EquipmentNumber <> e.EquipmentNumber" + Environment.NewLine +
                                         "        OR a.ModelID <> e.ModelID" + Environment.NewLine +
                                         "        OR a.ItemID <> e.ItemID" + Environment.NewLine +
                                         "        OR a.SerialNumber <> e.SerialNumber" + Environment.NewLine +
                                         "        OR a.CustomerID <> e.CustomerID" + Environment.NewLine +
                                         "        OR a.BillToID <> e.BillToID" + Environment.NewLine +
                                         "        OR a.BillCodeID <> e.BillCodeID" + Environment.NewLine +
                                         "        OR a.LocationID <> ISNULL(e.LocationID, e.CustomerID)" + Environment.NewLine +
                                         "        OR a.Location <> c.CustomerNumber" + Environment.NewLine +
                                         "        OR a.TechnicianID <> e.TechnicianID" + Environment.NewLine +
                                         "        OR a.BranchID <> e.BranchID" + Environment.NewLine +
                                         "        OR a.BinID <> e.BinID" + Environment.NewLine +
                                         "        OR a.LeaseNumber <> l.LeaseNumber" + Environment.NewLine +
                                         "        OR a.InstallDate <> e.InstallDate" + Environment.NewLine +
                                         "        OR a.LastUpdate <> e.LastUpdate )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // ItemID is wrapped in ISNULL(x, 0) on both sides so that gaining or losing an
                // item counts as a change. NULL against 8 becomes 0 against 8 and qualifies, while
                // NULL against NULL becomes 0 against 0 and does not. An ItemID of 0 cannot be
                // told apart from NULL in this test. EquipmentID and DetailInstance are copied
                // too, so a detail moved to other equipment is re-pointed.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.EquipmentID=e.EquipmentID," + Environment.NewLine +
                                         "       a.DetailInstance=e.DetailInstance," + Environment.NewLine +
                                         "       a.ItemID=e.ItemID," + Environment.NewLine +
                                         "       a.LocationID=e.LocationID," + Environment.NewLine +
                                         "       a.Quantity=e.Quantity," + Environment.NewLine +
                                         "       a.Description=e.Description," + Environment.NewLine +
                                         "       a.StartDate=e.StartDate," + Environment.NewLine +
                                         "       a.EndDate=e.EndDate" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdContractDetails a" + Environment.NewLine +
                                         "JOIN   SCContractDetails e ON a.ContractDetailID=e.ContractDetailID" + Environment.NewLine +
                                         "WHERE  (   a.EquipmentID <> e.EquipmentID" + Environment.NewLine +
                                         "        OR a.DetailInstance <> e.DetailInstance" + Environment.NewLine +
                                         "        OR ISNULL(a.ItemID, 0) <> ISNULL(e.ItemID, 0)" + Environment.NewLine +
                                         "        OR a.LocationID <> e.LocationID" + Environment.NewLine +
                                         "        OR a.Quantity <> e.Quantity" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.StartDate <> e.StartDate" + Environment.NewLine +
                                         "        OR a.EndDate <> e.EndDate" + Environment.NewLine +
                                         "       )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Meters track only their meter type here. The type's name and category live in
                // mtdMeterTypes, refreshed earlier, so a meter re-typed in MTMeters simply gets
                // the new MeterTypeID.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.MeterTypeID = e.MeterTypeID" + Environment.NewLine + 
                                         "FROM   " + AnalyticsReference + ".dbo.mtdMeters a" + Environment.NewLine +
                                         "JOIN   MTMeters e ON a.MeterID = e.MeterID" + Environment.NewLine +
                                         "WHERE  ( a.MeterTypeID <> e.MeterTypeID )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Invoices store the ship-to as ISNULL(e.LocationID, e.CustomerID), the same
                // fallback used for equipment. The WHERE compares against that same expression, so
                // a changed ship-to is seen as a difference. An invoice for customer 30 with no
                // location gets ShipToID 30. Total, Tax, the dates, Due and VOID are compared
                // directly, so a payment that lowers Due and a newly voided invoice both qualify.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.InvoiceNumber = e.InvoiceNumber," + Environment.NewLine +
                                         "       a.Type = e.Type," + Environment.NewLine +
                                         "       a.CustomerID = e.CustomerID," + Environment.NewLine +
                                         "       a.BillToID = e.BillToID," + Environment.NewLine +
                                         "       a.ShipToID = ISNULL(e.LocationID, e.CustomerID)," + Environment.NewLine +
                                         "       a.BranchID = e.BranchID," + Environment.NewLine +
                                         "       a.Total = e.Total," + Environment.NewLine +
                                         "       a.Tax = e.Tax," + Environment.NewLine +
                                         "       a.Date = e.Date," + Environment.NewLine +
                                         "       a.DueDate = e.DueDate," + Environment.NewLine +
                                         "       a.Due = e.Due," + Environment.NewLine +
                                         "       a.VOID = e.VOID" + Environment.NewLine + 
                                         "FROM   " + AnalyticsReference + ".dbo.ardInvoices a" + Environment.NewLine +
                                         "JOIN   ARInvoices e ON a.InvoiceID = e.InvoiceID" + Environment.NewLine +
                                         "WHERE  (   a.InvoiceNumber <> e.InvoiceNumber" + Environment.NewLine +
                                         "        OR a.Type <> e.Type" + Environment.NewLine +
                                         "        OR a.CustomerID <> e.CustomerID" + Environment.NewLine +
                                         "        OR a.BillToID <> e.BillToID" + Environment.NewLine +
                                         "        OR a.ShipToID <> ISNULL(e.LocationID, e.CustomerID)" + Environment.NewLine +
                                         "        OR a.BranchID <> e.BranchID" + Environment.NewLine +
                                         "        OR a.Total <> e.Total" + Environment.NewLine +
                                         "        OR a.Tax <> e.Tax" + Environment.NewLine +
                                         "        OR a.Date <> e.Date" + Environment.NewLine +
                                         "        OR a.DueDate <> e.DueDate" + Environment.NewLine +
                                         "        OR a.Due <> e.Due" + Environment.NewLine +
                                         "        OR a.VOID <> e.VOID )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Call types copy the type code, description and Category by CallTypeID. Any of
                // the three differing rewrites all three.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.CallType=e.CallType," + Environment.NewLine +
                                         "       a.Description=e.Description," + Environment.NewLine +
                                         "       a.Category=e.Category" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.scdCallTypes a" + Environment.NewLine +
                                         "JOIN   SCCallTypes e ON a.CallTypeID=e.CallTypeID" + Environment.NewLine +
                                         "WHERE  (   a.CallType <> e.CallType" + Environment.NewLine +
                                         "        OR a.Description <> e.Description" + Environment.NewLine +
                                         "        OR a.Category <> e.Category )", _Connection);
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

                // Meter sources are the last table refreshed, with the same code-plus-description
                // shape as contract codes and model categories.
                command = new SqlCommand("UPDATE a" + Environment.NewLine +
                                         "SET    a.MeterSource=e.MeterSource," + Environment.NewLine +
                                         "       a.Description=e.Description" + Environment.NewLine +
                                         "FROM   " + AnalyticsReference + ".dbo.mtdMeterSources a" + Environment.NewLine +
                                         "JOIN   MTMeterSources e ON a.MeterSourceID=e.MeterSourceID" + Environment.NewLine +
                                         "WHERE  (   a.MeterSource <> e.MeterSource" + Environment.NewLine +
                                         "        OR a.Description <> e.Description )", _Connection);
                // After this call returns, the method ends with no further logging or progress
                // call.
                ExecuteNonQuery(command,_regularTimeoutInSeconds);

            } catch (Exception ex) {
                // Wraps any failure in an ApplicationException whose message has three lines: a
                // fixed heading, the original message, and the SQL of command. That SQL belongs to
                // the statement that was executing or being built when the exception was raised.
                // The original exception is kept as InnerException. Statements that finished
                // before the failure are not undone here, and those after it are not run.
                throw new ApplicationException("Update backing records failed!" + Environment.NewLine + ex.Message + Environment.NewLine + command.CommandText, ex);
            }
        }
    }
}
