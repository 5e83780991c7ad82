/*
 * Startup and connection logic for the analytics configuration tool. Main2 wires ErrMod and
 * control error events to the ErrForm handlers, then connects through ConnectToSystem: a DGServer
 * check, then a SQL connection to the master database. It next runs RetrofitSystemTable to read
 * the system version and patch the company table, and hands that version to frmAdmin.Init. From
 * the command line it configures one company without showing the main form; otherwise it runs the
 * form as the message loop. SystemLogin and LaunchApp offer a second path through a logon dialog,
 * sharing the main form, the engine and the server-initialized flag held in the static fields.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;

using DG.Utils;
using DG.Utils.UI;
using DG.Utils.Net;
using DG.DB;
using DG.EA.BL;
using DG.Utils.UI.Logon;

namespace da_ConfigureAPP
{
    public static class Startup
    {
        #region private publics
        /// <summary>
        /// Main2 creates this before calling Init on it. LaunchApp calls Init without creating it,
        /// so a form must already be assigned on that path.
        /// </summary>
        internal static frmAdmin frmMainForm = null;
        private static DG.EA.BL.CoEngine _g_eAutoEngine = null;
        internal static int g_nSQLMajor = 0;
        internal static int g_nSQLMinor = 0;
        internal static int g_nSQLBuild = 0;
        internal static string g_CreatedCompany = string.Empty;
        internal static string g_oWebHelp = null;
        internal static int _ImgCurHwnd = 0;
        /// <summary>
        /// SystemLogin closes this after a two-second wait, so it must be assigned before
        /// SystemLogin runs.
        /// </summary>
        internal static DG.Utils.UI.Logon.frmAbout fSplash = null;
        internal static ImageList _imgListViewSortIcons = null;
        /// <summary>
        /// The DGServer Hello call in CheckForDGServer fills this in, and it is then passed to
        /// frmAdmin.Init. Main2 and SystemLogin reset it to false first.
        /// </summary>
        private static bool _bDGServerInitialized = false;

        /// <summary>
        /// Creates a CoEngine on first read and keeps it; assigning null makes the next read create
        /// a new one.
        /// </summary>
        internal static DG.EA.BL.CoEngine g_eAutoEngine
        {
            get
            {
                if (_g_eAutoEngine == null)
                {
                    _g_eAutoEngine = new CoEngine();
                }

                return _g_eAutoEngine;
            }
            set { _g_eAutoEngine = value; }
        }
        #endregion

        internal const string EVENT_LOG_SOURCE_DA = "Digital Analytics";
        internal const string RES_APP_ICON = "EADMIN_ICON";

        #region events
        #region Main
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main2(DG.Utils.UI.Logon.clsLogonProfile oProfile, bool fromCommandLine, System.Drawing.Icon appIcon)
        {
            #region vars...
            // ConnectToSystem sets ApplicationID to 0 before it creates the connection instance,
            // so the finally block below kills the instance under whichever ID is current when it
            // runs.
            DG.Environment.Common.ApplicationID = 1;
            #endregion

            try
            {
                Application.EnableVisualStyles();

                // The error plumbing is hooked up before any connection attempt, so failures in
                // the steps below reach the ErrForm handlers.
                ErrMod.Init(ErrMod.GetClientInfo(false), System.DateTime.Now);
                ErrMod.Error += new ErrMod.DGErrorEventHandler(DG.Utils.UI.ErrForm.ErrMod_Error);
                ErrMod.MessageRelay += new ErrMod.BLMessageRelayEvent(DG.Utils.UI.ErrForm.ErrMod_MessageRelay);
                ErrMod.QuestionRelay += new ErrMod.BLQuestionRelayEvent(DG.Utils.UI.ErrForm.ErrMod_QuestionRelay);

                DG.Controls.DGControlErrors.Errors += new DG.Controls.DGControlErrors.ExceptionEventHandler(DG.Utils.UI.ErrForm.DGControlErrors_Errors);

                _bDGServerInitialized = false;

                // connect to the system

                if (ConnectToSystem(oProfile))
                {
                    // This must run after ConnectToSystem because it queries over the open
                    // connection. It returns null for versions other than 7.6, and that null goes
                    // to Init as is.
                    string sCurSysVersion = RetrofitSystemTable();

                    frmMainForm = new frmAdmin(appIcon);

                    if (frmMainForm.Init(_bDGServerInitialized, sCurSysVersion))
                    {
                        // Command-line mode configures the profile's company once and returns
                        // without running the message loop; cleanup still happens in finally.
                        if (fromCommandLine)
                        {
                            try
                            {
                                string schemaVersion = null;

                                // schemaVersion is passed on to the configure call whatever this
                                // returns.
                                if (frmMainForm.AnalyticsIsConfiguredFor(oProfile.Company, out schemaVersion))
                                {
                                    MessageBox.Show("Analytics is already configured for [" + oProfile.Company + "]", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                                else
                                {
                                    // The company database name is the company prefixed with Co,
                                    // so company ABC becomes CoABC; the same name is passed to the
                                    // configure call.
                                    DG.Environment.Common.CompanyDatabase = "Co" + oProfile.Company;

                                    if (frmMainForm.ConfigureDigitalAnalyticsDatabase(
                                        schemaVersion, 
                                        oProfile.Company, 
                                        "Co" + oProfile.Company, 
                                        true))
                                    {
                                        MessageBox.Show("Configured analytics for [" + oProfile.Company + "]", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }
                            }
                            catch (Exception exComCode)
                            {
                                // Command-line failures are shown as a warning and not rethrown,
                                // so the outer catch does not display them again.
                                MessageBox.Show(
                                    "Exception: " + exComCode.Message + Environment.NewLine + Environment.NewLine +
                                    "You will need to execute the da_Configure utility manually after issues are addressed.",
                                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        else
                        {
                            Application.Run(frmMainForm);
                        }
                    }
                    else
                    {
                        // When Init returns false, the process ends here with exit code 0.
                        System.Environment.Exit(0);
                    }
                }
                else
                {
                    System.Environment.Exit(0);
                }
            }
            catch (Exception exMain)
            {
                // Any exception from connecting, retrofitting or form setup ends up here.
                DG.Utils.ErrMod.DisplayError(exMain);
            }
            finally
            {
                // Cleanup runs in this order: tracked threads stop first, then the DGServer
                // connection instance, then the SQL connections.
                DG.Common.Utils.TrackedThreads.Shutdown();

                DGClient.Instance.KillConnectionInstance(DG.Environment.Common.ApplicationID);

                DG.DB.Connection.CloseConnections();
            }
        }
        #endregion

        public static void SystemLogin()
        {
            #region vars...
            frmServerLogon oLogin = new frmServerLogon();
            oLogin.Init("Login");
            #endregion
            // The pause happens before the splash is closed and the logon dialog is shown; Close
            // throws if fSplash was never set.
            Thread.Sleep(2000);
            fSplash.Close();
            #region Login
            _bDGServerInitialized = false;
            oLogin.ShowDialog();
            // Only a logon that was not canceled goes on to LaunchApp, which blocks in
            // Application.Run until the main form closes.
            if (FormManager.FormIsCanceled(oLogin) == false)
            {
                FormManager.FormUnload(oLogin);

                oLogin = null;

                //Load system into memory

                LaunchApp();
            }

            FormManager.FormUnload(oLogin);

            oLogin = null;
            #endregion
        }
        #endregion
        #region methods
        #region Login
        /// <summary>
        /// Returns true only when the DGServer answers Hello and the SQL connection to the master
        /// database opens. If the server does not answer, the user is told and false comes back
        /// without any SQL attempt.
        /// </summary>
        public static bool ConnectToSystem(clsLogonProfile oProfile)
        {
            #region vars...
            bool bSqlConnectionStatus = false;
            #endregion
            #region Connect to system
            // The connection settings are written to the shared environment first, because
            // CreateConnectionInstance and OpenConnection read server and user values from there.
            DG.Environment.Common.SqlReadUserName = DG.Environment.Common.DEFAULTSQLREADUSERNAME;
            DG.Environment.Common.SqlUserName = "UseWA";
            DG.Environment.Common.SqlPassword = "";
            DG.Environment.Common.SqlServerName = oProfile.SQLServer;
            DG.Environment.Common.DGServer = oProfile.DGServer;
            DG.Environment.Common.DGServerPort = oProfile.DGServerPort;

            DG.Environment.Common.ApplicationID = 0;

            // The instance is registered under ApplicationID 0, set just above.
            DGClient.Instance.CreateConnectionInstance(
                DG.Environment.Common.ApplicationID, oProfile.DGServer, oProfile.DGServerPort,
                DG.Environment.Common.SqlServerName, DG.Environment.Common.AppUserName,
                DG.Environment.Common.Company);

            if (CheckForDGServer())
            {
                // The password goes through SimpleCrypt, with the current encryption type and a
                // key produced by UnMangle, before it reaches OpenConnection.
                bSqlConnectionStatus = DG.DB.Connection.OpenConnection(
                    DG.Environment.Common.SqlServerName, 
                    DG.Environment.Common.MasterDatabaseName, 
                    DG.Environment.Common.SqlUserName, 
                    DG.Common.Utils.Encryption.Legacy.SimpleCrypt(
                        DG.Environment.Common.CurrentEncType, 
                        DG.Environment.Common.SqlPassword, 
                        DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), 
                        false), 
                    DG.Environment.Common.ExecutingAppName);
            }
            else
            {
                MessageBox.Show("Could not contact the DGServer service.  Ensure the service is running on the specified server.", 
                    DG.Environment.Common.ExecutingAppName);
            }
            #endregion

            return bSqlConnectionStatus;
        }
        #endregion

        /// <summary>
        /// Reads ServerVersion from SysRegValues in the system database and returns it only when
        /// its first three characters parse as 7.6. For example, 7.60.3 gives 7.6 and is returned;
        /// other versions return null. Before returning for 7.6 it adds AnalyticsServer and
        /// AnalyticsDatabase to CoCompanies.
        /// </summary>
        private static string RetrofitSystemTable()
        {
            #region vars...
            string sCurSysVersion = null;
            #endregion

            DG.DB.SQLString clsSql = new DG.DB.SQLString();

            // Switches the shared connection to the system database before the version query.
            Connection.ChangeDatabase(DG.Environment.Common.SystemDatabaseName, true);
            clsSql.Append("SELECT Value FROM SysRegValues WHERE Name='ServerVersion' AND Type='s'");

            #region Block ExecuteSQLStringWithRs
            Results rRes;
            if (Connection.ExecuteSQLStringWithRs(clsSql, out rRes))
            {
                // Only the first field of the result is read.
                sCurSysVersion = rRes.FieldValueString(0);
                // Invariant culture makes the dot read as a decimal separator on any locale. A
                // value shorter than three characters makes Substring throw, and a non-numeric
                // prefix makes Parse throw.
                if (double.Parse(sCurSysVersion.Substring(0, 3), System.Globalization.CultureInfo.InvariantCulture) == 7.6)
                {
                    clsSql.Reset();
                    #region clsSql.Append
                    // Only the existence of AnalyticsServer is checked, so when it is present both
                    // ALTERs are skipped and repeated runs change nothing.
                    clsSql.Append("IF NOT EXISTS ( SELECT * FROM CoSystem..syscolumns WHERE id=OBJECT_ID(N'dbo.CoCompanies') AND name=N'AnalyticsServer' )" + Environment.NewLine +
                                    "BEGIN" + Environment.NewLine +
                                    "    ALTER TABLE CoSystem.dbo.CoCompanies ADD AnalyticsServer VARCHAR(32) NULL;" + Environment.NewLine +
                                    "    ALTER TABLE CoSystem.dbo.CoCompanies ADD AnalyticsDatabase VARCHAR(32) NULL;" + Environment.NewLine +
                                    "END\n");
                    #endregion
                    #region Block BeginBlock Try-Catch
                    try
                    {
                        Connection.ExecuteSQLString(clsSql);
                        return sCurSysVersion;
                    }
                    catch (Exception exAlter)
                    {
                        // The failure is rethrown as an ApplicationException with the original as
                        // its inner exception, and Main2's outer catch displays it.
                        throw new ApplicationException("Exception retrieving e-automate version: " + exAlter.Message, exAlter);
                    }
                    #endregion
                }
            }
            else
            {
                // A failed version query is treated as fatal and stops startup.
                throw new ApplicationException("Could not determine version of the e-automate installation!");
            }
            #endregion

            // This is reached for every version other than 7.6.
            return null;
        }

        /// <summary>
        /// The login-dialog path repeats Main2's retrofit and Init steps, then runs the main form,
        /// or exits the process if Init fails.
        /// </summary>
        private static void LaunchApp()
        {
            #region vars...
            string sCurSysVersion = RetrofitSystemTable();
            #endregion

            if (frmMainForm.Init(_bDGServerInitialized, sCurSysVersion))
            {
                Application.Run(frmMainForm);
            }
            else
            {
                System.Environment.Exit(0);
            }
        }

        private static bool CheckForDGServer()
        {
            // Hello writes the server-initialized flag through the ref argument. Its return value
            // decides whether ConnectToSystem goes on to open SQL.
            return DGClient.Instance.Connection.Hello(ref _bDGServerInitialized);
        }

        private static void TerminateConnections()
        {
            Connection.CloseConnection();
        }

        private static void InitConnections()
        {
        }
        #region CloseWindows
        /// <summary>
        /// Returns an empty string whatever the arguments. The shorter overloads fill in the
        /// defaults (close type 1, empty form name, true for the last flag) and forward here.
        /// </summary>
        public static string CloseWindows(int iCloseType, string sAdditionalFormName, bool bMDIChildrenOnly)
        {
            return string.Empty;
        }

        public static string CloseWindows(int iCloseType, string sAdditionalFormName)
        {
            return CloseWindows(iCloseType, sAdditionalFormName, true);
        }

        public static string CloseWindows(int iCloseType)
        {
            return CloseWindows(iCloseType, "", true);
        }

        public static string CloseWindows()
        {
            return CloseWindows(1, "", true);
        }
        #endregion

        /// <summary>
        /// Throws ApplicationException when the e-automate server reports a major version below 9.
        /// Only if the AI server name differs does it apply the same check to that server. For
        /// example, a major version of 8 on either server stops configuration.
        /// </summary>
        public static void EnsureMinimalSchemaVersion(string schemaVersion, string eaServerName, string aiServerName)
        {
            int major = 0;
            int minor = 0;
            int build = 0;

            g_eAutoEngine.GetSQLVersion(eaServerName, ref major, ref minor, ref build);
            if (major < 9)  // 9 == 2005
            {
                throw new ApplicationException("e-automate database must be hosted on SQL Server 2005 or later!");
            }

            // if the servers differ, check the AI server also...
            if (eaServerName != aiServerName)
            {
                // The same locals are reused, since GetSQLVersion overwrites them through ref.
                g_eAutoEngine.GetSQLVersion(aiServerName, ref major, ref minor, ref build);
                if (major < 9)  // 9 == 2005
                {
                    throw new ApplicationException("Digital Analytics database must be hosted on SQL Server 2005 or later!");
                }
            }
        }

        #endregion
    }
}
