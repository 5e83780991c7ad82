using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using DG;
using static DG.Common.Utils.TrackedThreads;
using DG.DB;
using DG.DB.Utils.Core;
using DG.Environment;
using DG.Exceptions;
using DG.Utils.UI;


namespace da_ConfigureAPP
{
  /// <summary>
  /// Static helpers for the company maintenance actions. Each long database step runs on a worker
  /// thread while the UI thread pumps messages and the parent form stays disabled, so the window
  /// repaints but cannot start a second action.
  /// </summary>
  class CompanyUpdateUtils
  {
    #region Manual Scripts Action

    /// <summary>
    /// The order is fixed: warn about connections, take a backup, then run scripts against the
    /// target database. Backup comes first so that an Abort from the script form can restore it.
    /// </summary>
    public static void RunManualScripts( Form frmParent, string sCompanyID, string sCompanyName, string sDatabase )
    {
      // Warn about any client machines still logged into the database.
      DG.DB.Utils.Core.CompanyDBUtils.SQLConnectionInfo[] ciInfo =
        DG.DB.Utils.Core.CompanyDBUtils.GetCurrentConnections( sDatabase, false );

      // The host names are only listed here. Unlike a restore, connections are not killed, so
      // other clients may keep working while scripts run.
      if (ciInfo.Length > 0)
      {
        string  sConnections = "";
        foreach( DG.DB.Utils.Core.CompanyDBUtils.SQLConnectionInfo ci in ciInfo )
        {
          sConnections += ci.HostName + ",";
        }

        // Get rid of the trailing comma.
        sConnections = sConnections.Substring( 0, sConnections.Length - 1 );

        // Answering No returns before any backup is taken, so nothing has changed yet.
        if( DGMessagebox.Show( frmParent, "The following client machines are logged into '" + sCompanyID + "':\r\n"
                               + sConnections + "\r\n\r\nAre you sure you want to continue?\r\n\r\n"
                               + "If an error occurs in any executed script and you restore,\r\n"
                               + "all transactions made between the time of the backup and\r\n"
                               + "the restore will be lost.",
                               MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation ) == DialogResult.No )
        {
          return;
        }
      }

      string          sPath;

      // A cancelled or failed backup returns false. In that case no scripts run, because no
      // restore point would exist.
      if( !BackupDatabase( frmParent, sDatabase, out sPath ) )
      {
        return;
      }

      // ChangeDatabase returns the database that was current before the switch. The finally block
      // switches back to it on every path.
      string          previousDatabase = DG.DB.Connection.ChangeDatabase( sDatabase );

      try
      {
        frmSQLRunScript   frm = new frmSQLRunScript();
        frm.Init( frmParent, sPath, sCompanyID, sCompanyName, sDatabase );
        DialogResult      result = frm.ShowDialog( frmParent );
        FormManager.FormUnload( frm );

        // Only Abort triggers a restore. Any other dialog result counts as success and goes on to
        // the view refresh below.
        if (result == DialogResult.Abort)
        { 
          // If user aborted, restore to the backup made above.
          DG.DB.Connection.ChangeDatabase( previousDatabase );
          RestoreDatabaseBackup( frmParent, sPath, sDatabase ); 
        }
        else
        {
          // Make sure the views are up to date.
          try
          {
            // The system database is skipped here and again below. These procedures are only run
            // on company databases.
            if( sDatabase.ToLower() != DG.Environment.Common.SystemDatabaseName.ToLower() )
              DG.DB.Connection.Execute( "EXEC Co_RefreshAllViews " );
          }
          catch( System.Exception )
          {
            // no one cares.
          }

          // If there are any CoReaderRoleAssignments, restore these
          // as though they are manual roles.
          if (sDatabase.ToLower() != DG.Environment.Common.SystemDatabaseName.ToLower())
            DG.DB.Connection.Execute( "EXEC Co_RestoreCoReaderRoleAssignments " );
        }
      }
      finally
      {
        DG.DB.Connection.ChangeDatabase( previousDatabase );
      }
    }

    #endregion
    #region Restore Backup

    /// <summary>
    /// Restores a backup file over the target database. Every connection to it must be killed
    /// first. If the user declines, the method returns with nothing changed.
    /// </summary>
    public static void RestoreDatabaseBackup( Form frmParent, string sSQLBackuppath, string sDatabaseTarget )
    { 
      frmPleaseWait   frm = new frmPleaseWait();
      frm.Show( frmParent, "Restoring backup..." );

      // The finally block closes the wait form and re-enables the parent on every path, including
      // the early return and an exception rethrown from the worker.
      try  // to do the work without letting the frmPleaseWait frm get lost.
      {
        // First, see if we can get ourselves into the database.
        DG.DB.Utils.Core.CompanyDBUtils.SQLConnectionInfo[] ciInfo =
          DG.DB.Utils.Core.CompanyDBUtils.GetCurrentConnections( sDatabaseTarget );

        // Terminate existing connections before restoring a backup.
        if (ciInfo.Length > 0)
        {
          // Prompt for the kill.
          string  sConnections = "";
          foreach( DG.DB.Utils.Core.CompanyDBUtils.SQLConnectionInfo ci in ciInfo )
          {
            sConnections += ci.HostName + ",";
          }

          // Get rid of the trailing comma.
          sConnections = sConnections.Substring( 0, sConnections.Length - 1 );

          // Prompt.
          if( DGMessagebox.Show( frm, "The following client machines are logged into '" + Common.Company + "':\r\n"
                                 + sConnections + "\r\n\r\nDo you want to terminate these connections and continue?", "Attention",
                                 MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.No )
          {
            // Returning here still runs the finally block, so the wait form is closed.
            return;
          }
          else
          {
            DG.DB.Utils.Core.CompanyDBUtils.KillAllConnectionsToDatabase( sDatabaseTarget );
          }
        }

        // do the work
        frmParent.Enabled = false;
        // The worker cannot throw across threads, so it stores the exception here. The UI thread
        // rethrows it after the join loop.
        Exception exThreadEx = null;
        TrackedThread tt = DBThread.CreateWorkerThread( "RestoreDBThread", delegate {
          try
          {
            DG.DB.Utils.Core.CompanyDBUtils.Restore( sSQLBackuppath, sDatabaseTarget );
          }
          catch ( Exception ex )
          {
            exThreadEx = ex;
          }
        } );
        tt.Start();
        // The loop polls every 200 ms and pumps messages so the wait form stays responsive. A
        // plain join would freeze the UI.
        while( !tt.IsDead( 200 ) )
        {
          Application.DoEvents();
        }
        if( exThreadEx != null )
        {
          throw Utils.ReissuedException( exThreadEx, "Exception occurred in background task:  " );
        }

        // done.
        DGMessagebox.Show( frm, "Restore complete.", Common.ExecutingAppName );
      }
      finally
      {
        frmParent.Enabled = true;
        frm.ShutDown();
        frm = null;
      }
    }

    #endregion
    #region Backup Database by database type

    /// <summary>
    /// Asks the user for a path, confirms an overwrite if needed, then backs up on a worker thread.
    /// Returns true only when the backup finished. sBackupPath stays empty on every false or
    /// exception path.
    /// </summary>
    public static bool BackupDatabase( Form frmParent, string sDatabase, out string sBackupPath )
    {
      try // to restore the cursor from wait to default
      {
        // Set the cursor to the Wait cursor.
        frmParent.Cursor = Cursors.WaitCursor;
        sBackupPath = "";

        // Ask for the path
        frmBackupPath   frmBP;

        // Allow them to go back from the overwrite.
        do
        {
          // The loop repeats while the dialog closes without a path, so an empty path is never
          // used. Cancelling ends it with false.
          frmBP = new frmBackupPath( false );
          frmBP.ShowDialog( frmParent );
          if( FormManager.FormIsCanceled( frmBP ) )
          {
            FormManager.FormUnload( frmBP );
            frmBP = null;
            return false;
          }
        } while( frmBP.BackupPath == "" );

        // This exact path value is treated as a quiet cancel. It returns false without showing
        // anything.
        if( frmBP.BackupPath == "LKjHG29FDsA" )
        {
          return false;
        }

        // Check to see if the backup file already exists.
        // if so, notify the user and allow him to select the appropriate
        // action.   If the file isn't there, then don't prompt.
        bool            bOverWrite = false;
        // The overwrite dialog appears only when the file already exists. Otherwise bOverWrite
        // stays false.
        if( DG.DB.Utils.Core.CompanyDBUtils.BackupExists( frmBP.BackupPath ) )
        {
          // Ask if the user wants to overwrite.
          frmBackupOverwrite  frmBO = new frmBackupOverwrite();
          frmBO.lbln.Text = "0";
          frmBO.ShowDialog( frmParent );
          if( FormManager.FormIsCanceled( frmBO ) )
          {
            FormManager.FormUnload( frmBO );
            frmBO = null;
            FormManager.FormUnload( frmBP );
            frmBP = null;
            return false;
          }
          bOverWrite = frmBO.OverWrite;
          FormManager.FormUnload( frmBO );
          frmBO = null;
        }

        frmPleaseWait         frm = new frmPleaseWait();
        frm.Show( frmParent, "Performing backup..." );

        try
        {
          // Wait while the backup is done.
          frmParent.Enabled = false;
          Exception exThreadEx = null;
          TrackedThread tt = DBThread.CreateWorkerThread( "BackupDBThread", delegate {
            try
            {
              // The worker reads frmBP. That form is unloaded only in the finally block below,
              // after the join loop ends.
              DG.DB.Utils.Core.CompanyDBUtils.Backup( sDatabase, frmBP.BackupPath, bOverWrite );
            }
            catch ( Exception ex )
            {
              exThreadEx = ex;
            }
          } );
          tt.Start();
          while( !tt.IsDead( 200 ) )
          {
            Application.DoEvents();
          }
          if( exThreadEx != null )
          {
            throw Utils.ReissuedException( exThreadEx, "Exception occurred in background task:  " );
          }

          // done.
          sBackupPath = frmBP.BackupPath;
          DGMessagebox.Show( frm, "Backup complete.", Common.ExecutingAppName );
        }
        finally
        {
          frmParent.Enabled = true;
          frm.ShutDown();
          FormManager.FormUnload( frmBP );
          frmBP = null;
        }

        return true;
      }
      finally
      {
        // Restore the cursor.
        frmParent.Cursor = Cursors.Default;
      }
    }

    #endregion
    #region Updates

    /// <summary>
    /// Update the selected company.
    /// </summary>
    /// <param name="sDatabase">The database.</param>
    public static bool UpdateCompany( Form frmParent, string sDatabase )
    {
      // If we are able to find the version in the coregkeys and coregvalues tables
      // it means this database is a proper analytics versions database.
      string                      sCompanyDBVersion = "";

      // Reads the company schema version from the registry tables. If the query fails, an
      // exception is thrown before any backup or script runs.
      DG.DB.SQLString             sSQL = new SQLString();
      sSQL.Append( "Select rv.Value from [@Database]..CoRegValues rv INNER JOIN [@Database]..CoRegKeys rk ON rv.KeyID = rk.KeyID AND rk.Name = 'system' where rv.name = 'version'" );
      sSQL.addPreparedString( "@Database", sDatabase );
      DG.DB.Results               rs;
      if( Connection.ExecuteSQLStringWithRs( sSQL, out rs ) )
      {
        sCompanyDBVersion = rs.FieldValueString( "Value" );
      }
      else
      {
        throw new System.ApplicationException( "Unable to determine version for company database " + sDatabase + "." );
      }
      DG.DB.Connection.CloseResults( rs );

      // This removes the last character of the trimmed value when an 's' appears anywhere in it.
      // For example, "3.5.0s" becomes "3.5.0".
      if (sCompanyDBVersion.IndexOf('s') >= 0)
      {
        sCompanyDBVersion = sCompanyDBVersion.Trim();
        sCompanyDBVersion = sCompanyDBVersion.Substring( 0, sCompanyDBVersion.Length - 1 ); // Chomp off trailing 's'
      }

      // 3.5.1 is read as 3.5.0, so scripts are looked up starting from the 3.5.0 node of the
      // update list.
      if (sCompanyDBVersion == "3.5.1")
        sCompanyDBVersion = "3.5.0";

      // Get a list of scripts needed to update from the version in the database
      // to the current version we are at.
      List<SQLScriptInfo>         lstScripts;
      string                      sPath;
      // Short-circuit order matters. When no scripts are found, no backup is asked for and the
      // method returns false.
      if( GetUpgradeScriptsForVersion( 1, sCompanyDBVersion, out lstScripts ) &&
          BackupDatabase( frmParent, sDatabase, out sPath ) )
      {
        frmPleaseWait   frmWait = new frmPleaseWait();
        // The wait form doubles as the progress indicator. Its step count equals the number of
        // scripts, and RunScripts advances it once per script.
        frmWait.Show( frmParent, "Performing update...", lstScripts.Count );

        try  // to do the scripts without leaving the frmPleaseWait hanging.
        {
          // Wait while the scripts are executed.
          try
          {
            frmParent.Enabled = false;
            Exception exThreadEx = null;
            TrackedThread tt = DBThread.CreateWorkerThread( "UpdateScriptThread", delegate {
              try
              {
                RunScripts( sDatabase, lstScripts, frmWait );
              }
              catch ( Exception ex )
              {
                exThreadEx = ex;
              }
            } );
            tt.Start();
            while( !tt.IsDead( 200 ) )
            {
              Application.DoEvents();
            }
            if( exThreadEx != null )
            {
              throw Utils.ReissuedException( exThreadEx, "Exception occurred in background task:  " );
            }

            // Drop and recreate the SQL Users
            DG.DB.Utils.Core.CompanyDBUtils.DropAndAddSQLUsers( sDatabase );

            DGMessagebox.Show( frmWait, "Update complete.", Common.ExecutingAppName );
            // Update succeeded.
            return true;
          }
          catch
          {
            // When the error occurred, restore the backup.
            DG.DB.Utils.Core.CompanyDBUtils.Restore( sPath, sDatabase );
            throw;
          }
        }
        finally
        {
          frmParent.Enabled = true;
          frmWait.ShutDown();
          frmWait = null;
        }
      }
      return false;
    }

    /// <summary>
    /// Update the CoSystemDB database.
    /// </summary>
    public static int UpdateCoSystem( Form frmParent )
    {
      // Returns 1 when the system database version matches the running app on major.minor.build,
      // otherwise 0 after showing an error.
      int iStatus = 0;
      string sVersion = "";
      DG.DB.SQLString sSQL = new DG.DB.SQLString();
      sSQL.Append( "SELECT Value FROM CoSystem..SysRegValues WHERE Name = 'ServerVersion' AND Type = 'S'" );

      // Check for CoSystemDB columns getting "Type" from SysRegValues
      try
      {
        DG.DB.Results               rsNew;
        if( DG.DB.Connection.ExecuteSQLStringWithRs( sSQL, out rsNew ) )
        {
          sVersion = rsNew.FieldValueString( "Value" );
        }
        else
        {
          // A missing row or a failed query counts as version 3.5.0, so the comparison below runs
          // instead of throwing.
          sVersion = "3.5.0";
        }
        DG.DB.Connection.CloseResults( rsNew );
      }
      catch
      {
        sVersion = "3.5.0";
      }

      // Convert the version strings to a Version object.
      System.Version coSystemVersion = new System.Version( sVersion );
      string appVersion = DG.Environment.Common.ExecutingAppVersion.ToString( 3 );
      string systemVersion = coSystemVersion.ToString( 3 );
      // Compare the major, minor and build version numbers.
      if( appVersion == systemVersion || (appVersion == "7.6.5" && systemVersion == "7.6.0") )
      {
        iStatus = 1;
      }
      else
      {
        DGMessagebox.Show( frmParent, "Failed checking for Digital Analytics control columns!",
                           MessageBoxButtons.OK, MessageBoxIcon.Error );
      }

      return iStatus;
    }
    #endregion
    #region Utility functions

    /// <summary>
    /// Run a background task and display a wait screen.
    /// </summary>
    public static void RunBackgroundTaskWithWaitScreen( ThreadStart dTask, Form frmParent, string sTitle )
    { 
      frmPleaseWait   frm = new frmPleaseWait();
      frm.Show( frmParent, sTitle, 1 );

      try  // to do the work without letting the frmPleaseWait frm get lost.
      {
        // perform the task
        frmParent.Enabled = false; // stop the parent.
        Exception exThreadEx = null;
        TrackedThread tt = DBThread.CreateWorkerThread( sTitle, delegate {
          try
          {
            dTask();
          }
          catch ( Exception ex )
          {
            exThreadEx = ex;
          }
        } );
        tt.Start();
        while( !tt.IsDead( 200 ) )
        {
          Application.DoEvents();
        }
        if( exThreadEx != null )
        {
          throw Utils.ReissuedException( exThreadEx, "Exception occurred in background task:  " );
        }
      }
      finally
      {
        frmParent.Enabled = true;
        frm.ShutDown();
        frm = null;
      }
    }

    #endregion
    #region Support Functions

    /// <summary>
    /// Get all the scripts needed for a database to upgrade from the version it is at to the current version.
    /// </summary>
    /// <param name="iColumn">Column in DatabaseUpdates.txt that has the database version number.</param>
    /// <param name="sDBVersion">Database Version</param>
    /// <param name="objScripts">The scripts to be run on the database.</param>
    /// <returns>True if any scripts are added to the out list.</returns>
    private static bool GetUpgradeScriptsForVersion( int iColumn, string sDBVersion, out List<SQLScriptInfo> objScripts )
    {
      // Default output to empty.
      bool startAddingScripts = false;
      objScripts = new List<SQLScriptInfo>();

      // Column 2 selects the system database script list. Any other value selects the company
      // list.
      bool useGlobalScripts = (iColumn == 2);
      string sUpdateScriptPath = DG.DB.Utils.Core.CompanyDBUtils.GetUpdateScriptPath( useGlobalScripts ? DatabaseType.System : DatabaseType.Company );

      // Open DatabaseUpdates.txt
      string sDatabaseVersioningInfo = GetTextFileContents( sUpdateScriptPath + "\\DatabaseUpdates.txt" );

      System.Xml.XmlDocument xmlConfigFile = new System.Xml.XmlDocument();
      xmlConfigFile.LoadXml( sDatabaseVersioningInfo );
      // Nodes are read in file order. Only nodes that come after the one matching sDBVersion add
      // scripts, because the match flag is set after the add step. If no node matches, the list
      // stays empty.
      foreach( System.Xml.XmlNode node in xmlConfigFile.ChildNodes[ 0 ].ChildNodes )
      {
        string nodeVersion = node.Attributes[ "version" ].Value;

        if (startAddingScripts)
        {
          // This updates all installed databases to prevent subsequent 
          //  attempts to apply these scripts (and possible problems caused
          //  by attemping to apply scripts that break in SQL 2012).
          System.Xml.XmlNode n = node.SelectSingleNode( "serialized" );
          if( n != null )
          {
            foreach( System.Xml.XmlNode dbType in n.ChildNodes )
            {
              string dbTypeName = dbType.Attributes[ "name" ].Value;
              
              foreach( System.Xml.XmlNode sqlScript in dbType.ChildNodes )
              {
                foreach( System.Xml.XmlNode singles in sqlScript.ChildNodes )
                {
                  SQLScriptInfo ssi = new SQLScriptInfo();
                  ssi.Component = dbTypeName;
                  string s_ordinal = sqlScript.Attributes[ "ordinal" ].Value;
                  // 9999 is overwritten by TryParse. A missing or non-numeric ordinal ends up as
                  // 0.
                  int ordinal = 9999;
                  int.TryParse( s_ordinal, out ordinal );
                  ssi.Ordinal = ordinal;

                  if( (useGlobalScripts) && (dbTypeName == "systemdb") && (singles.Attributes[ "type" ].Value == "autover") )
                  {
                    // System updates carry no file. They run an inline statement that stamps
                    // ServerVersion with this node's version.
                    ssi.ScriptName = "Server Update " + nodeVersion;
                    ssi.ScriptFileName = "";
                    ssi.ScriptPath = "";
                    ssi.Script = "Update s SET Value = [@UpgradeVersion] FROM SysRegValues s WHERE Name = 'ServerVersion' AND Type = 'S'";
                    ssi.Script = ssi.Script.Replace( "[@UpgradeVersion]", DG.DB.Utils.Basic.SQLQuotedString( nodeVersion ) );
                    objScripts.Add( ssi );
                  }
                  else if( ((!useGlobalScripts) && (dbTypeName == "companydb")) && (singles.Attributes[ "type" ].Value == "script") )
                  {
                    ssi.ScriptName = singles.ChildNodes[ 0 ].Attributes[ "name" ].Value;
                    ssi.ScriptFileName = ssi.ScriptName;
                    ssi.ScriptPath = sUpdateScriptPath + "\\" + ssi.ScriptFileName;
                    objScripts.Add( ssi );
                  }
                }
              }
            }
          }
        }

        if( nodeVersion == sDBVersion )
        {
          startAddingScripts = true;
        }
      }

      // Sorted in the order to run.
      objScripts.Sort( delegate( SQLScriptInfo s1, SQLScriptInfo s2 ) { int c = s2.Component.CompareTo( s1.Component ); return c != 0 ? c : s2.Ordinal.CompareTo( s1.Ordinal ); } );

      // Return true if any scripts.
      return objScripts.Count > 0;
    }

    /// <summary>
    /// Reads the whole file as ASCII. Bytes above 127 become '?'. An empty file returns "".
    /// </summary>
    private static string GetTextFileContents( string Filename )
    {
      byte[]       blob = null;
      FileStream   fs = File.OpenRead( Filename );
      if( fs.Length > 0 )
      {
        blob = new byte[ fs.Length ];
        fs.Read( blob, 0, (int) fs.Length );
      }
      fs.Close();
      if( blob != null )
      {
        return System.Text.Encoding.ASCII.GetString( blob );
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Executes a series of SQL scripts.
    /// </summary>
    /// <param name="sDatabase">Database to switch to execute scripts against.</param>
    /// <param name="lstScripts">Scripts to execute.</param>
    /// <param name="oProgressListener">IProgressIndicator to update on progress of the script.</param>
    public static void RunScripts( string sDatabase, List<SQLScriptInfo> lstScripts,
                                   DG.Utils.IProgressIndicator oProgressListener )
    {
      // Switch to the correct database.
      string              sPreviousDatabase = "";

      try
      {
        // Remember where we were.
        sPreviousDatabase = DG.DB.Connection.ChangeDatabase( sDatabase );

        // Run the scripts.
        int               iCount = 0;
        foreach( SQLScriptInfo ssi in lstScripts )
        {
          // Update progress.
          oProgressListener.AdvanceStep( "Executing " + ssi.ScriptName, iCount++ );

          string            sScriptPath = ssi.ScriptPath;
          string            sErrors;

          // Run the script.
          if( sScriptPath == "" )
          {
            if( !DG.DB.Connection.RunScriptFromString( ssi.Script, out sErrors ) )
            {
              // The first failing script stops the run. Scripts already applied stay applied. The
              // caller restores from backup.
              throw new System.ApplicationException( "Error in " + ssi.ScriptName + "\r\n" + sErrors );
            }
          }
          else
          {
            if( !DG.DB.Connection.RunScriptFromFile( sScriptPath, out sErrors ) )
            {
              throw new System.ApplicationException( "Error in " + ssi.ScriptName + "\r\n" + sErrors );
            }
          }
        }
      }
      finally
      {
        // Restore the database.
        DG.DB.Connection.ChangeDatabase( sPreviousDatabase );
      }
    }

    /// <summary>
    /// Update the analytics information on a company.
    /// </summary>
    /// <param name="companyID">The company to update.</param>
    /// <param name="serverName">The analytics server name.</param>
    /// <param name="databaseName">The analytics database name.</param>
    public static void UpdateAnalyticsInfo( string companyID, string serverName, string databaseName )
    {
      // Modify the company.
      DG.DB.Connection.ExecuteSQLString( new SQLString(
        String.Format( "UPDATE CoCompanies SET AnalyticsServer='{0}', AnalyticsDatabase='{1}' WHERE CompanyID='{2}'",
                       (serverName ?? "").Replace( "'", "''" ),
                       (databaseName ?? "").Replace( "'", "''" ),
                       (companyID ?? "").Replace( "'", "''" ) ) ) );
    }

    #endregion
  }
}
