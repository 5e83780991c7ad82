/*
 * Corrects tax code IDs on contract billing rows, guards a run with a one-row work-in-progress
 * interlock, manages linked-server definitions between the company and analytics servers, reads
 * settings through stored procedures, and builds fiscal period context rows in the analytics
 * database. Database work goes through the class's shared ExecuteScalar, ExecuteNonQuery and
 * ExecuteSelectQuery helpers or through commands bound to _Connection or _ConnectionDA. Most
 * failures are rethrown as ApplicationException with a message naming the step.
 * ValidateLinkedServerDefinition records in two flags which definitions it created, and
 * RemoveLinkedServerIfAdded later drops only those. GetFiscalPeriodContexts fills a scratch table,
 * copies it with relative offsets into the analytics database, then drops the scratch table unless
 * flags ask to keep it.
 */
using System;
using System.Data;
using System.Data.SqlClient;


using DG.Utils;

namespace da_DataProcessAPP {
  public partial class AnalyticsDataProcess {

    #region Fixups

    /// <summary>
    /// Runs three passes that bring a tax code ID on contract billing rows into line with the
    /// 'AVALARA' tax code ID. Each pass counts mismatches, logs the count and runs a parameterized
    /// UPDATE only when the count is above zero. The count queries also join ARInvoices and
    /// SCContracts, and the UPDATE queries do not. The count therefore only gates and logs the
    /// update, and the UPDATE decides which rows change.
    /// </summary>
    private void PerformAvalaraTaxCodeIDFixups() {

      // Get the tax code ID
      int lf_Avalara;
      // Reused by all three passes, and each count overwrites the one before.
      int lf_Corrections;
      string lkup_query = "Select taxcodeID from ShTaxCodes where TaxCode='AVALARA'";
      try {
        // Unboxing a null result to int throws, so a missing tax code row ends up in the catch
        // below. The bare catch replaces any error with a fixed message and keeps no inner
        // exception.
        lf_Avalara = (int)ExecuteScalar(lkup_query);
        RecordInformationalText(String.Format("Avalara tax code ID: {0}", lf_Avalara));
      } catch {
        throw new System.ApplicationException("Could not determine Avalara tax code ID!");
      }
      
      // Fix contract with [SCBillingOverages] not associated with Avalara
      RecordInformationalText("Update [SCContracts] where [SCBillingOverages] is associated with Avalara and the contract is not");
      // Counts the distinct (InvoiceID, ContractDetailID) pairs of overage rows under that tax
      // code whose SCBillingContracts row has a different tax code. GROUP BY collapses each pair
      // to one row, so the join is not multiplied. For example, three overage rows for invoice 10,
      // detail 5 count as 1 against one mismatched contract row. The inner filter looks the ID up
      // by text again, while the outer filter uses the concatenated integer.
      lkup_query = @"
SELECT COUNT(*)
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
         FROM   SCBillingOverages
         WHERE  TaxCodeID = (Select taxcodeID from ShTaxCodes where TaxCode='AVALARA')
         GROUP BY InvoiceID, ContractDetailID
       )                  bo
JOIN   SCBillingContracts bc ON bo.InvoiceID = bc.InvoiceID
                            AND bo.ContractDetailID = bc.ContractDetailID
JOIN   ARInvoices         i  ON bo.InvoiceID = i.InvoiceID
JOIN   SCContracts        sc ON bc.ContractID = sc.ContractID
WHERE  bc.TaxCodeID <> " + lf_Avalara.ToString();
      try {
        lf_Corrections = (int)ExecuteScalar(lkup_query);
        RecordInformationalText(String.Format("[SCBillingOverages] records affected: {0}", lf_Corrections));
      } catch {
        throw new System.ApplicationException("Could not determine number of [SCBillingOverages] records associated with Avalara tax code ID!");
      }

      // A count of zero skips the UPDATE and moves on to the next pass.
      if (lf_Corrections > 0) {

        // Fix them
        string fix_query = @"
UPDATE bc
SET    bc.TaxCodeID = @Avalara
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
         FROM   SCBillingOverages
         WHERE  TaxCodeID = @Avalara
         GROUP BY InvoiceID, ContractDetailID
       )                  bo
JOIN   SCBillingContracts bc ON bo.InvoiceID = bc.InvoiceID
                            AND bo.ContractDetailID = bc.ContractDetailID
WHERE  bc.TaxCodeID <> @Avalara
";

        // The command is bound to _Connection directly. One @Avalara parameter serves all three
        // places the query uses it.
        SqlCommand fix_command = new SqlCommand(fix_query, _Connection);
        fix_command.CommandType = CommandType.Text;

        SqlParameter avalaraParameter = new SqlParameter();
        avalaraParameter.ParameterName = "@Avalara";
        avalaraParameter.Value = lf_Avalara;
        avalaraParameter.SqlDbType = SqlDbType.Int;
        fix_command.Parameters.Add(avalaraParameter);

        try {
          // Rewrites bc.TaxCodeID for every contract row that matches an overage group under this
          // tax code and still holds another code.
          ExecuteNonQuery(fix_command);
        } catch {
          throw new System.ApplicationException("Could not update [SCBillingContracts/SCBillingOverages] records associated with Avalara tax code ID!");
        }
      }

      // Fix contract with [SCBillingBases] not associated with Avalara
      RecordInformationalText("Update [SCContracts] where [SCBillingBases] is assoiated with Avalara and the contract is not.");
      // Same as the overage pass, but the grouped source rows come from SCBillingBases.
      lkup_query = @"
SELECT COUNT(*)
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
         FROM   SCBillingBases
         WHERE  TaxCodeID = (Select taxcodeID from ShTaxCodes where TaxCode='AVALARA')
         GROUP BY InvoiceID, ContractDetailID
       )                  bo
JOIN   SCBillingContracts bc ON bo.InvoiceID = bc.InvoiceID
                            AND bo.ContractDetailID = bc.ContractDetailID
JOIN   ARInvoices         i  ON bo.InvoiceID = i.InvoiceID
JOIN   SCContracts        sc ON bc.ContractID = sc.ContractID
WHERE    bc.TaxCodeID <> " + lf_Avalara.ToString();
      try {
        lf_Corrections = (int)ExecuteScalar(lkup_query);
        RecordInformationalText(String.Format("[SCBillingBases] records affected: {0}", lf_Corrections));
      } catch {
        throw new System.ApplicationException("Could not determine number of [SCBillingBases] records associated with Avalara tax code ID!");
      }

      // Runs the base-row UPDATE only when the count above found at least one mismatch.
      if (lf_Corrections > 0) {

        // Fix them
        string fix_query = @"
UPDATE bc
SET    bc.TaxCodeID = @Avalara
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
            FROM   SCBillingBases
            WHERE  TaxCodeID = @Avalara
            GROUP BY InvoiceID, ContractDetailID
        )                  bo
JOIN   SCBillingContracts bc ON bo.InvoiceID = bc.InvoiceID
                            AND bo.ContractDetailID = bc.ContractDetailID
WHERE  bc.TaxCodeID <> @Avalara
";

        SqlCommand fix_command = new SqlCommand(fix_query, _Connection);
        fix_command.CommandType = CommandType.Text;

        SqlParameter avalaraParameter = new SqlParameter();
        avalaraParameter.ParameterName = "@Avalara";
        avalaraParameter.Value = lf_Avalara;
        avalaraParameter.SqlDbType = SqlDbType.Int;
        fix_command.Parameters.Add(avalaraParameter);

        try {
          ExecuteNonQuery(fix_command);
        } catch {
          throw new System.ApplicationException("Could not update [SCBillingContracts/SCBillingBases] records associated with Avalara tax code ID!");
        }
      }

      // Fix contract with [SCBillingEquipments] not associated with Avalara
      RecordInformationalText("Update [SCContracts] where [SCBillingEquipments] is assoiated with Avalara and the contract is not.");
      // As the code stands, this pass groups rows from SCBillingOverages and compares the tax code
      // on the matching SCBillingEquipments row. It also requires a matching SCBillingContracts
      // row, a contract and an invoice.
      lkup_query = @"
SELECT COUNT(*)
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
         FROM   SCBillingOverages
         WHERE  TaxCodeID = (Select taxcodeID from ShTaxCodes where TaxCode='AVALARA')
         GROUP BY InvoiceID, ContractDetailID
       )                   bo
JOIN   SCBillingEquipments be ON bo.InvoiceID = be.InvoiceID
                             AND bo.ContractDetailID = be.ContractDetailID
JOIN   SCBillingContracts  bc ON bo.InvoiceID = bc.InvoiceID
                             AND bo.ContractDetailID = bc.ContractDetailID
JOIN   SCContracts         sc ON bc.contractID = sc.ContractID
JOIN   ARInvoices          i  ON bo.InvoiceID = i.InvoiceID
WHERE    be.TaxCodeID <> " + lf_Avalara.ToString();
      try {
        lf_Corrections = (int)ExecuteScalar(lkup_query);
        RecordInformationalText(String.Format("[SCBillingEquipments] records affected: {0}", lf_Corrections));
      } catch {
        throw new System.ApplicationException("Could not determine number of [SCBillingEquipments] records associated with Avalara tax code ID!");
      }

      // Reached only when at least one equipment row was counted.
      if (lf_Corrections > 0) {

        // Fix them
        string fix_query = @"
UPDATE be
SET    be.TaxCodeID = @Avalara
FROM   ( SELECT InvoiceID, ContractDetailID, COUNT(*) AS Quantity
            FROM   SCBillingOverages
            WHERE  TaxCodeID = @Avalara
            GROUP BY InvoiceID, ContractDetailID
        )                   bo
JOIN   SCBillingEquipments be ON bo.InvoiceID = be.InvoiceID
                                AND bo.ContractDetailID = be.ContractDetailID
WHERE  be.TaxCodeID <> @Avalara
";

        // This UPDATE targets the be rows, not bc. It joins only the grouped overage pairs to
        // SCBillingEquipments.
        SqlCommand fix_command = new SqlCommand(fix_query, _Connection);
        fix_command.CommandType = CommandType.Text;

        SqlParameter avalaraParameter = new SqlParameter();
        avalaraParameter.ParameterName = "@Avalara";
        avalaraParameter.Value = lf_Avalara;
        avalaraParameter.SqlDbType = SqlDbType.Int;
        fix_command.Parameters.Add(avalaraParameter);

        try {
          ExecuteNonQuery(fix_command);
        } catch {
          throw new System.ApplicationException("Could not update [SCBillingContracts/SCBillingEquipments] records associated with Avalara tax code ID!");
        }
      }
    }

    #endregion Fixups

    #region Internal Processes

    // Double any single quotes so the value can be placed inside a SQL string literal
    private static string EscapeSqlText(string value) {
      // Null passes through as null, and C# string concatenation turns it into empty text. For
      // example, "it's" becomes "it''s", which SQL reads back as it's.
      return (value == null) ? null : value.Replace("'", "''");
    }

    public void StoreAnalyticsVersion() {
      System.Version dp_version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      string sql = "UPDATE aidControl SET DAVersion='" + dp_version + "'";
      try {
        ExecuteNonQuery(sql, true);
      } catch (Exception e) {
        throw new System.ApplicationException("Failed to store utility version: " + e.Message);
      }
    }

    // Enter a work-in-progress condition to prevent simultaneous rebuilds [this can cause corrupt dataset]
    public void SetWorkInProgress() {
      // Every run inserts WorkID 1, so the interlock depends on the table refusing a second row
      // for the same run. The user name is quote-escaped and the time is formatted by
      // GetSQLDateString. A successful call must be followed later by ClearWorkInProgress, or the
      // next run fails here.
      string sql = "INSERT INTO aidWorkInProgress(WorkID, UserName, Initiated) VALUES(1, '" + EscapeSqlText(DG.Environment.Common.AppUserName) + "', '" + DG.DB.Utils.Basic.GetSQLDateString(DateTime.Now) + "')";
      try {
        ExecuteNonQuery(sql, true);
      } catch (Exception insertException) {
        // If the insert failed because of duplicate key we want to know who did it...
        DataTable user = null;
        // Any failed insert, not only a duplicate, leads here to read the current holder of the
        // interlock.
        sql = @"SELECT UserName,
       Initiated
FROM   aidWorkInProgress";
        try {
          user = ExecuteSelectQuery(sql, true);
        } catch (Exception userException) {
          // When the holder lookup also fails, both messages are joined and the insert failure
          // becomes the inner exception.
          throw new System.ApplicationException("Failed to enter WIP interlock: " + userException.Message + Environment.NewLine + insertException.Message, insertException);
        }
        // Reports only the first row. If the table is empty, Rows[0] throws
        // IndexOutOfRangeException instead of this ApplicationException. A NULL Initiated fails
        // the DateTime cast.
        throw new System.ApplicationException("Cannot proceed as " + user.Rows[0]["UserName"].ToString() + " has been running the Digital Analytics" + Environment.NewLine + "data process since " + ((DateTime)user.Rows[0]["Initiated"]).ToString("h:mm tt dd-MMM-yyyy HH:mm") + "!");
      }
    }

    // Clear the work-in-progress condition
    public void ClearWorkInProgress() {
      try {
        // TRUNCATE removes every row whoever created it, so calling this releases an interlock
        // held by another user too.
        ExecuteNonQuery("TRUNCATE TABLE aidWorkInProgress", true);
      } catch (Exception e) {
        throw new System.ApplicationException("Failed to clear WIP interlock! Manual reset required." + Environment.NewLine + e.Message, e);
      }
    }

    // Make sure the linked server is defined
    public void ValidateLinkedServerDefinition() {
      // Runs only when the two server names differ, compared without regard to case. When both
      // databases are on the same server, no linked definition is needed and nothing is added.
      if (String.Compare(_serverNameDA, _serverNameEA, true) != 0) {
        // Checks through the ExecuteScalar helper whether the analytics server is already
        // registered, with the name quote-escaped for the literal.
        string sql = "SELECT COUNT(*) FROM master..sysservers WHERE srvname='" + EscapeSqlText(_serverNameDA) + "'";
        if ((int)ExecuteScalar(sql, false) == 0){
          sql = "EXEC sp_addlinkedserver @server='" + EscapeSqlText(_serverNameDA) + "', @srvproduct='SQL Server'";
          try {
            ExecuteNonQuery(sql);
            // The flag is set only after sp_addlinkedserver succeeds, so RemoveLinkedServerIfAdded
            // never drops a definition that existed before this run.
            _addedLinkedServerDefinition = true;
          } catch (Exception ae) {
            throw new System.ApplicationException("Failed to define linked analytics database!" + Environment.NewLine + ae.Message, ae);
          }
        }
        // The item push reads the source tables through eautomateReference on the analytics
        // connection, inside its transaction, so the analytics server needs the source server too.
        SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM master..sysservers WHERE srvname=@server", _ConnectionDA);
        // Binds the source server name. The same parameter stays attached when CommandText is
        // swapped below, so the EXEC receives the same value.
        cmd.Parameters.AddWithValue("@server", _serverNameEA);
        // SqlCommand.ExecuteScalar needs _ConnectionDA to be open already, because this call does
        // not go through the helper.
        if ((int)cmd.ExecuteScalar() == 0) {
          cmd.CommandText = "EXEC sp_addlinkedserver @server=@server, @srvproduct='SQL Server'";
          try {
            ExecuteNonQuery(cmd);
            // Tracks the definition on the analytics server separately from the one above, so each
            // can be dropped on its own.
            _addedLinkedServerDefinitionDA = true;
          } catch (Exception ae) {
            throw new System.ApplicationException("Failed to define linked company database!" + Environment.NewLine + ae.Message, ae);
          }
        }
      }
    }

    // Remove the linked server definition if it was created by the current DataProcess instance
    public void RemoveLinkedServerIfAdded() {
      // Skipped when an SQL timeout was recorded, and the flag then stays true. If this drop
      // throws, the second drop below never runs.
      if (_addedLinkedServerDefinition && !_timedOutOnSQLExecution) {
        try {
          ExecuteNonQuery("EXEC sp_dropserver '" + EscapeSqlText(_serverNameDA) + "'");
          _addedLinkedServerDefinition = false;
        } catch (Exception de) {
          throw new System.ApplicationException("Failed to remove linked analytics database!" + Environment.NewLine + de.Message, de);
        }
      }
      if (_addedLinkedServerDefinitionDA && !_timedOutOnSQLExecution) {
        // Drops the source-server definition through the analytics connection, where it was
        // created.
        SqlCommand cmd = new SqlCommand("EXEC sp_dropserver @server=@server", _ConnectionDA);
        cmd.Parameters.AddWithValue("@server", _serverNameEA);
        try {
          ExecuteNonQuery(cmd);
          _addedLinkedServerDefinitionDA = false;
        } catch (Exception de) {
          throw new System.ApplicationException("Failed to remove linked company database!" + Environment.NewLine + de.Message, de);
        }
      }
    }

    private string CurrentAnalyticsSchemaVersion() {
      // Returns SchemaVersion from whichever aidControl row the query yields first.
      return (string)ExecuteScalar("SELECT SchemaVersion FROM aidControl", true);
    }

    private int CoGetRegValueInt(System.Int32 parentID, string subKey, string name) {
      int result = 0;
      System.Data.SqlClient.SqlCommand regCmd = null;
      System.Data.SqlClient.SqlParameter curParm = null;
      string rsType = "  ";
      // A 255-space initial value, matching the Size set on the @rs_Value parameter.
      string rsValue = "".PadRight(255, ' ');

      regCmd = new SqlCommand("Co_GetRegValue", _Connection);
      regCmd.CommandType = CommandType.StoredProcedure;

      curParm = new System.Data.SqlClient.SqlParameter("@vi_ParentID", parentID);
      curParm.SqlDbType = System.Data.SqlDbType.Int;
      regCmd.Parameters.Add(curParm);

      curParm = new System.Data.SqlClient.SqlParameter("@vs_SubKey", subKey);
      curParm.SqlDbType = System.Data.SqlDbType.VarChar;
      // Size is taken from the argument's length, so a null subKey throws NullReferenceException
      // here. The same holds for name below.
      curParm.Size = subKey.Length;
      regCmd.Parameters.Add(curParm);

      curParm = new System.Data.SqlClient.SqlParameter("@vs_Name", name);
      curParm.SqlDbType = System.Data.SqlDbType.VarChar;
      curParm.Size = name.Length;
      regCmd.Parameters.Add(curParm);

      curParm = new System.Data.SqlClient.SqlParameter("@rs_Type", rsType);
      curParm.SqlDbType = System.Data.SqlDbType.Char;
      curParm.Size = 2;
      curParm.Direction = ParameterDirection.Output;   // NB direction will not be affected by CALLING function
      regCmd.Parameters.Add(curParm);

      curParm = new System.Data.SqlClient.SqlParameter("@rs_Value", rsValue);
      curParm.SqlDbType = System.Data.SqlDbType.VarChar;
      curParm.Size = 255;
      curParm.Direction = ParameterDirection.Output;   // NB direction will not be affected by CALLING function
      regCmd.Parameters.Add(curParm);

      ExecuteNonQuery(regCmd, 300, false);

      // Casting a DBNull output to string throws InvalidCastException.
      rsType = (string)regCmd.Parameters[3].Value;
      rsValue = (string)regCmd.Parameters[4].Value;
      // int.Parse accepts surrounding whitespace, so " 42 " gives 42. Text made only of spaces, or
      // anything non-numeric, throws FormatException.
      if (rsValue.Length > 0) {
        result = int.Parse(rsValue);
      }
      return result;
    }

    #endregion Internal Processes

    #region General public processes

    // Check to see if the dealer connection procedures are defined
    public bool DealerConnectionProceduresDefined() {
      // Returns true if either procedure or both exist, not only when both do.
      string sql = "SELECT COUNT(*) AS RecordCount FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME IN ('Co_GetVendorConnectorAuth', 'Co_SetVendorConnectorAuth')";
      return ((int)ExecuteScalar(sql) > 0);
    }

    private int FiscalPeriodsPerFiscalYear() {
      // Takes the highest Period number in CoPostPeriods as the count of periods in a fiscal year.
      // For example, 13 means a year runs from period 1 to period 13.
      return (int)ExecuteScalar("SELECT MAX(Period) FROM CoPostPeriods");
    }

    /// <summary>
    /// Writes one gldFiscalPeriodContexts row per fiscal period, each with offsets relative to the
    /// period that holds BaseDate. Periods are coded YYYYPP and visited from newest to oldest. Each
    /// period's begin month picks its quarter rows. The scratch table AI_PeriodDetails must not
    /// exist beforehand, because it is created fresh here.
    /// </summary>
    private void GetFiscalPeriodContexts(IProgressIndicator progress, DateTime BaseDate, bool AllPeriods) {
      // Create the new dynamic tables that will be used in subsequent process steps

      int vl_FiscalYear;
      int vl_FiscalPeriod;

      // These start as BaseDate and are then passed as the input half of the InputOutput date
      // parameters on each loop.
      DateTime vl_BegDateTime = BaseDate;
      DateTime vl_EndDateTime = BaseDate;

      int periodsInFiscalYear = FiscalPeriodsPerFiscalYear();

      int pAStart = 0;
      int pAEnd = 0;

      int pBaseDate = 0;

      int periodOfYear = 0;

      int pStart = 0;
      int pTemp = 0;

      // Create month label arrays
      string[] cMonthNames = new string[] { "ZERO", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

      string FiscalPeriod = null;
      string FiscalYear = null;
      string FiscalQuarter = null;
      string CalendarQuarter = null;
      string begMonth = null;
      string endMonth = null;

      // progress may be null, and then no stage is reported.
      if (progress != null) progress.InitStage(0, "Define fiscal period contexts");

      RecordProcessStep("Get Fiscal Period Contexts");

      SqlCommand procedureCommand;
      SqlParameter parm;
      DataTable qInfo;

      // Get base period and base date
      procedureCommand = new SqlCommand("dbo.CoGetPeriodFromDate", _Connection);
      procedureCommand.CommandType = CommandType.StoredProcedure;

      parm = new System.Data.SqlClient.SqlParameter("@vdt_Date", BaseDate);
      procedureCommand.Parameters.Add(parm);

      // Output
      parm = new System.Data.SqlClient.SqlParameter("@ri_Period", pTemp);
      // InputOutput with an initial 0, but only @ri_DatePeriod is read after the call.
      parm.Direction = ParameterDirection.InputOutput;   // NB direction will not be affected by CALLING function
      procedureCommand.Parameters.Add(parm);

      parm = new System.Data.SqlClient.SqlParameter("@ri_DatePeriod", pBaseDate);
      parm.Direction = ParameterDirection.InputOutput;   // NB direction will not be affected by CALLING function
      procedureCommand.Parameters.Add(parm);

      ExecuteNonQuery(procedureCommand);

      // A YYYYPP period code. For example, 202407 means fiscal year 2024, period 7.
      pBaseDate = (int)procedureCommand.Parameters[2].Value;

      // Determine fiscal year and period of base date
      vl_FiscalYear = pBaseDate / 100;
      // For 202407 this gives 202407 - 2024*100 = 7.
      vl_FiscalPeriod = pBaseDate - vl_FiscalYear * 100;

      // AllPeriods covers the full span of GL journal periods. Otherwise the range runs from the
      // first period three years back to the last period of the base year. With 2024 and 12
      // periods that is 202101 to 202412.
      if (AllPeriods) {
        // We want all GL journal periods
        pAStart = (int)ExecuteScalar("SELECT MIN(Period) FROM GLJournal");
        // The MIN and MAX casts throw if GLJournal is empty, because MIN and MAX then return NULL.
        pAEnd = (int)ExecuteScalar("SELECT MAX(Period) FROM GLJournal");
      } else {
        // Get start and end period
        pAStart = (vl_FiscalYear - 3) * 100 + 1;
        // periodsInFiscalYear fills in the end period, so a 13-period year ends at 202413.
        pAEnd = vl_FiscalYear * 100 + periodsInFiscalYear;
      }

      // Create periodic context table
      procedureCommand = new SqlCommand("CREATE TABLE dbo.AI_PeriodDetails(FiscalPeriod\t\tINT NOT NULL," + Environment.NewLine +
        "                                  FiscalYear\t\tINT NOT NULL,  " + Environment.NewLine +
        "                                  FiscalQuarter\t\tINT NOT NULL, " + Environment.NewLine +
        "                                  FiscalYearQuarter\tINT NOT NULL, " + Environment.NewLine +
        "                                  CalendarQuarter\tINT NOT NULL," + Environment.NewLine +
        "                                  CalendarBegMonth\tVARCHAR(3) NOT NULL," + Environment.NewLine +
        "                                  CalendarEndMonth\tVARCHAR(3) NOT NULL\t);", _Connection);
      // The table is created before the try, so a failure here skips the drop in finally. A table
      // left over from an earlier run also makes this CREATE fail.
      ExecuteNonQuery(procedureCommand);

      try {

        // Walks backward from the last period to the first.
        pStart = pAEnd;

        while (pStart >= pAStart) {

          // Check end of fiscal year
          periodOfYear = (pStart - (pStart / 100 * 100));

          // Both values go into the INSERT below as unquoted numeric text.
          FiscalPeriod = pStart.ToString();
          FiscalYear = (pStart / 100).ToString();

          // Get calendar dates
          procedureCommand = new SqlCommand("CoGetPeriodDates", _Connection);
          procedureCommand.CommandType = CommandType.StoredProcedure;

          parm = new System.Data.SqlClient.SqlParameter("@vi_Period", pStart);
          procedureCommand.Parameters.Add(parm);

          // The previous period's dates are sent as input values. After the call they are replaced
          // by this period's begin and end dates.
          parm = new System.Data.SqlClient.SqlParameter("@vd_BegDate", vl_BegDateTime);
          parm.Direction = ParameterDirection.InputOutput;   // NB direction will not be affected by CALLING function
          procedureCommand.Parameters.Add(parm);

          parm = new System.Data.SqlClient.SqlParameter("@vd_EndDate", vl_EndDateTime);
          parm.Direction = ParameterDirection.InputOutput;   // NB direction will not be affected by CALLING function
          procedureCommand.Parameters.Add(parm);

          ExecuteNonQuery(procedureCommand);
          
          vl_BegDateTime = (System.DateTime)procedureCommand.Parameters[1].Value;
          vl_EndDateTime = (System.DateTime)procedureCommand.Parameters[2].Value;

          // Set calendar month names
          begMonth = cMonthNames[vl_BegDateTime.Month];
          // DateTime.Month is 1 to 12, so the "ZERO" entry is never picked.
          endMonth = cMonthNames[vl_EndDateTime.Month];

          // Finds the CoPostPeriods rows whose PeriodStart text begins with the three-letter begin
          // month. Period maps to fiscal quarter '01' to '04' and PeriodStartMonthID to calendar
          // quarter '01' to '04', three per quarter. Period 13 also maps to '04', so period 8
          // gives '03' and period 13 gives '04'.
          procedureCommand = new SqlCommand("SELECT CONVERT(VARCHAR(2), CASE Period WHEN 1  THEN '01'" + Environment.NewLine +
            "                                       WHEN 2  THEN '01'" + Environment.NewLine +
            "                                       WHEN 3  THEN '01'" + Environment.NewLine +
            "                                       WHEN 4  THEN '02'" + Environment.NewLine +
            "                                       WHEN 5  THEN '02'" + Environment.NewLine +
            "                                       WHEN 6  THEN '02'" + Environment.NewLine +
            "                                       WHEN 7  THEN '03'" + Environment.NewLine +
            "                                       WHEN 8  THEN '03'" + Environment.NewLine +
            "                                       WHEN 9  THEN '03'" + Environment.NewLine +
            "                                       WHEN 10 THEN '04'" + Environment.NewLine +
            "                                       WHEN 11 THEN '04'" + Environment.NewLine +
            "                                       WHEN 12 THEN '04'" + Environment.NewLine +
            "                                       WHEN 13 THEN '04'" + Environment.NewLine +
            "                           END) AS FiscalQuarter," + Environment.NewLine +
            "       CONVERT(VARCHAR(2), CASE PeriodStartMonthID WHEN 1  THEN '01'" + Environment.NewLine +
            "                                                   WHEN 2  THEN '01'" + Environment.NewLine +
            "                                                   WHEN 3  THEN '01'" + Environment.NewLine +
            "                                                   WHEN 4  THEN '02'" + Environment.NewLine +
            "                                                   WHEN 5  THEN '02'" + Environment.NewLine +
            "                                                   WHEN 6  THEN '02'" + Environment.NewLine +
            "                                                   WHEN 7  THEN '03'" + Environment.NewLine +
            "                                                   WHEN 8  THEN '03'" + Environment.NewLine +
            "                                                   WHEN 9  THEN '03'" + Environment.NewLine +
            "                                                   WHEN 10 THEN '04'" + Environment.NewLine +
            "                                                   WHEN 11 THEN '04'" + Environment.NewLine +
            "                                                   WHEN 12 THEN '04'" + Environment.NewLine +
            "                           END) AS CalQuarter" + Environment.NewLine +
            "FROM   CoPostPeriods" + Environment.NewLine +
            "WHERE  LEFT(PeriodStart,3) = '" + begMonth + "'", _Connection);
          qInfo = new DataTable("periodInfo");
          SqlDataAdapter adp = new SqlDataAdapter(procedureCommand);
          RecordSQLTrace(procedureCommand.CommandText, false);
          adp.Fill(qInfo);
          // Uses the first matching row. If no row matches, Rows[0] throws. If the CASE gives
          // NULL, casting DBNull to string throws.
          FiscalQuarter = (string)qInfo.Rows[0][0];
          CalendarQuarter = (string)qInfo.Rows[0][1];

          // The FiscalYearQuarter column gets the year text joined with the two-digit quarter
          // text, so 2024 and '03' give 202403.
          procedureCommand = new SqlCommand("INSERT INTO AI_PeriodDetails ( FiscalPeriod," + Environment.NewLine +
            "                               FiscalYear," + Environment.NewLine +
            "                               FiscalQuarter," + Environment.NewLine +
            "                               FiscalYearQuarter," + Environment.NewLine +
            "                               CalendarQuarter," + Environment.NewLine +
            "                               CalendarBegMonth," + Environment.NewLine +
            "                               CalendarEndMonth )" + Environment.NewLine +
            "VALUES(" + FiscalPeriod + "," + Environment.NewLine +
            "       " + FiscalYear + "," + Environment.NewLine +
            "       " + FiscalQuarter + "," + Environment.NewLine +
            "       " + FiscalYear + FiscalQuarter + "," + Environment.NewLine +
            "       " + CalendarQuarter + "," + Environment.NewLine +
            "       '" + begMonth + "'," + Environment.NewLine +
            "       '" + endMonth + "')", _Connection);
          // Inserts the text values as they stand. Only begMonth and endMonth are quoted.
          ExecuteNonQuery(procedureCommand);

          // Check period number
          if (periodOfYear > 1) {
            // Inside a year, step back one period, so 202407 becomes 202406.
            pStart = pStart - 1;
          } else {
            // Period 1 wraps to the last period of the year before. With 12 periods, 202401
            // becomes (2024-1)*100+12 = 202312.
            pStart = (pStart / 100 - 1) * 100 + periodsInFiscalYear;
          }
        }

        // Create the fiscal context table in the reporting database.
        procedureCommand = new SqlCommand("INSERT INTO " + AnalyticsReference + ".dbo.gldFiscalPeriodContexts ( FiscalPeriod," + Environment.NewLine +
          "                                               FiscalMonth," + Environment.NewLine +
          "                                               FiscalYear," + Environment.NewLine +
          "                                               FiscalQuarter," + Environment.NewLine +
          "                                               FiscalYearQuarter," + Environment.NewLine +
          "                                               CalendarQuarter," + Environment.NewLine +
          "                                               CalendarBegMonth," + Environment.NewLine +
          "                                               CalendarEndMonth," + Environment.NewLine +
          "                                               RelativeYear," + Environment.NewLine +
          "                                               RelativePeriod," + Environment.NewLine +
          "                                               RelativeMonth )" + Environment.NewLine +
          "SELECT FiscalPeriod," + Environment.NewLine +
          "       FiscalMonth  = RIGHT(FiscalPeriod, 2)," + Environment.NewLine +
          "       FiscalYear," + Environment.NewLine +
          "       FiscalQuarter," + Environment.NewLine +
          "       FiscalYearQuarter," + Environment.NewLine +
          "       CalendarQuarter," + Environment.NewLine +
          "       CalendarBegMonth," + Environment.NewLine +
          "       CalendarEndMonth," + Environment.NewLine +
          "       RelativeYear = " + vl_FiscalYear + " - FiscalYear," + Environment.NewLine +
          "       RelativePeriod = " + vl_FiscalPeriod + " - RIGHT(FiscalPeriod, 2)," + Environment.NewLine +
          "       RelativeMonth = 0" + Environment.NewLine +
          "FROM   AI_PeriodDetails", _Connection);
        // Copies every scratch row into the analytics table. RelativeYear is the base year minus
        // the row's year, and RelativePeriod is the base period minus the last two digits of
        // FiscalPeriod. With base 202407 and row 202303, RelativeYear is 1 and RelativePeriod is
        // 4.
        ExecuteNonQuery(procedureCommand);

        // Update relative months
        procedureCommand = new SqlCommand("DECLARE @MonthOffset INT;" + Environment.NewLine +
          "SELECT @MonthOffset = ( SELECT RelativePeriod FROM " + AnalyticsReference + ".dbo.gldFiscalPeriodContexts WHERE FiscalPeriod = " + pBaseDate + " );" + Environment.NewLine +
          "UPDATE d" + Environment.NewLine +
          "SET    RelativeMonth = (d.RelativeYear*" + periodsInFiscalYear + ") +" + Environment.NewLine +
          "                       d.RelativePeriod -" + Environment.NewLine +
          "                       CASE @MonthOffset WHEN 0 THEN 0 ELSE (((ABS(@MonthOffset))/@MonthOffset)*@MonthOffset) END" + Environment.NewLine +
          "FROM   " + AnalyticsReference + ".dbo.gldFiscalPeriodContexts d", _Connection);
        // (ABS(x)/x)*x equals ABS(x), so the CASE subtracts the absolute offset. For the base row
        // the offset is the base period minus itself, which is 0. With 12 periods, row 202303
        // against base 202407 gets 1*12 + 4 - 0 = 16. If no base row exists, the offset is NULL
        // and RelativeMonth becomes NULL.
        ExecuteNonQuery(procedureCommand);

      } finally {
        // Drops the scratch table unless keep-always is set, or unless an SQL exception was
        // recorded and keep-on-exception is set. This runs after a normal finish and after a
        // failure inside the try.
        if ((!_sqlExceptionThrown) || (!_keepIntermediateTablesIfExceptionThrown)) {
          if (!_keepIntermediateTablesAlways) {
            procedureCommand = new SqlCommand("IF EXISTS (SELECT * FROM sys.objects WHERE object_id=OBJECT_ID(N'[dbo].[AI_PeriodDetails]') AND type=N'U') DROP TABLE dbo.AI_PeriodDetails", _Connection);
            // IF EXISTS keeps the drop from failing when the table was never created or was
            // already removed.
            ExecuteNonQuery(procedureCommand, 100);
          }
        }          
      }
    }

    #endregion General public processes
  }
}
