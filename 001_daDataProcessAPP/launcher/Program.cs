/*
 * Launches the data process either unattended from command-line switches or interactively through
 * a logon dialog. Both paths end in PerformInitialConnection, which copies the profile into
 * DG.Environment.Common, opens the DG client connection and, when Hello succeeds, stores the SQL
 * execution credentials. The profile and password live in two static fields, filled by the
 * command-line branch or by the login handler before the connection attempt reads them. Only after
 * a successful login does Main run rslv.Init, Startup.Main2 and Startup.Disconnect, in that order.
 * Failures go to the event log when unattended and to a message box otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DG.Utils;
using DG.Utils.Net;
using DG.Utils.UI.Logon;

namespace da_DataProcess
{
    /// <summary>
    /// Starts the data process. With arguments (the command line of the service's
    /// ConfigFileEntry, plus " --mode:ConnectionTest" on a test pass) it runs unattended and
    /// reports to the event log; without, it shows the logon dialog.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Filled by the command-line branch or by frmLogin_Login, then handed to Startup.Main2
        /// once login succeeds.
        /// </summary>
        private static clsLogonProfile _oProfile;
        /// <summary>
        /// Must be assigned before PerformInitialConnection runs, because that method reads this
        /// field rather than profile.Password.
        /// </summary>
        private static string _password;

        [STAThread]
        public static void Main(string[] args)
        {
            // Any argument at all selects unattended mode, and the same flag later decides where
            // errors are reported.
            bool fromCommandLine = (args.Length > 0);

            AsMgr rslv = new AsMgr();
            // rslv is hooked into the current AppDomain before any logon work, but its Init call
            // waits until login has succeeded.
            rslv.Hook(AppDomain.CurrentDomain);

            try
            {
                bool isLoggedIn;

                if (fromCommandLine)
                {
                    // The arguments are rejoined with spaces and split again on " --", so a value
                    // with spaces survives: "--u:Ann Lee" yields User "Ann Lee".
                    Dictionary<string, string> dctArgs = ParseCommandLine(String.Join(" ", args));

                    // The four indexed keys are guaranteed by ParseCommandLine's required check.
                    // The port defaults to 1331 without --dgsp, and a non-numeric port makes
                    // Convert.ToInt32 throw into the catch below.
                    _oProfile = new clsLogonProfile()
                    {
                        SQLServer = dctArgs["SQLServer"],
                        DGServer = dctArgs["DGServer"],
                        DGServerPort = (dctArgs.ContainsKey("DGServerPort") ? Convert.ToInt32(dctArgs["DGServerPort"]) : 1331),
                        // Startup.Main2 runs a connection test for this profile name.
                        ProfileName = (dctArgs.ContainsKey("Mode") && dctArgs["Mode"].ToUpper() == "CONNECTIONTEST" ? "CONNECTIONTEST" : dctArgs["User"]),
                        CurrentUser = dctArgs["User"],
                        Company = dctArgs["Company"],
                        CurrentApplicationID = 0
                    };
                    // A missing --p switch leaves the password empty instead of failing the
                    // required-key check.
                    _password = (dctArgs.ContainsKey("Password") ? dctArgs["Password"] : "");

                    // Passing true sends any DG server error to the event log instead of a dialog.
                    isLoggedIn = PerformInitialConnection(_oProfile, true);
                }
                else
                {
                    frmServerLogon frmLogin = new frmServerLogon();
                    frmLogin.Init("Login", null);
                    frmLogin.Login += new frmLogonNew.DGLoginEventHandler(frmLogin_Login);
                    frmLogin.ShowDialog();
                    // Continuing depends on the dialog's result, while the connection attempt
                    // itself happens inside the Login handler.
                    isLoggedIn = (frmLogin.DialogResult == DialogResult.OK);
                }

                // A failed login returns quietly, because PerformInitialConnection has already
                // reported any error text the connection gave.
                if (!isLoggedIn)
                    return;

                rslv.Init("");

                // LoadIcon can return null when the embedded icon resource is not found.
                da_DataProcessAPP.Startup.Main2(_oProfile, fromCommandLine, LoadIcon());

                // Main2 has closed its SQL connections; the DG server connection is released here.
                da_DataProcessAPP.Startup.Disconnect();
            }
            catch (Exception ex)
            {
                if (fromCommandLine)
                {
                    // The inner try keeps a failure to write the event log from escaping Main.
                    try
                    {
                        EventLog.WriteEntry("da_DataProcess", ex.Message, EventLogEntryType.Error);
                    }
                    catch
                    {
                        // nothing more can be reported unattended
                    }
                }
                else
                {
                    // Interactive runs show ex.ToString(), including the stack trace, while
                    // unattended runs log only ex.Message.
                    MessageBox.Show("Unhandled exception.  The application should close. " + ex.ToString());
                }
            }
        }

        private static bool frmLogin_Login(frmLogonNew.DGLoginEventArgs args)
        {
            _oProfile = args.profile;
            // The password is copied to the static field first, because PerformInitialConnection
            // reads _password rather than the profile.
            _password = args.profile.Password;
            return PerformInitialConnection(args.profile, false);
        }

        /// <summary>
        /// Sets what Startup's ConnectToSystem and ValidateUserLogin read, then contacts the DG
        /// server as da_Configure does. The SQL login is the execution login that configuring
        /// analytics creates, with the execution value the DG server hands out.
        /// </summary>
        private static bool PerformInitialConnection(clsLogonProfile profile, bool fromCommandLine)
        {
            // These globals are written before the connection attempt, so they hold the new values
            // even when Hello fails.
            DG.Environment.Common.SqlServerName = profile.SQLServer;
            DG.Environment.Common.DGServer = profile.DGServer;
            DG.Environment.Common.DGServerPort = profile.DGServerPort;
            DG.Environment.Common.Company = profile.Company;
            DG.Environment.Common.AppUserName = profile.CurrentUser;
            DG.Environment.Common.AppPassword = _password;
            DG.Environment.Common.ApplicationID = 1;

            DGClient.Instance.CreateConnectionInstance(1, profile.DGServer, profile.DGServerPort, profile.SQLServer, profile.CurrentUser, profile.Company);

            bool allowMultiple = false;

            // Hello fills allowMultiple by reference, but only its boolean result is used here.
            if (DGClient.Instance.Connection.Hello(ref allowMultiple))
            {
                string execInfo = "";
                string readInfo = "";
                // Only execInfo is kept. It becomes the SQL password paired with the default
                // execution user name.
                DGClient.Instance.Connection.GetInfo(ref execInfo, ref readInfo);
                DG.Environment.Common.SqlUserName = DG.Environment.Common.DEFAULTSQLEXECUSERNAME;
                DG.Environment.Common.SqlPassword = execInfo;
                return true;
            }

            // If Hello fails and the last-error text is empty, the method returns false and
            // reports nothing.
            if (DGClient.Instance.Connection.GetLastError().Length > 0)
            {
                if (fromCommandLine)
                {
                    EventLog.WriteEntry("da_DataProcess", DGClient.Instance.Connection.GetLastError(), EventLogEntryType.Error);
                }
                else
                {
                    MessageBox.Show(DGClient.Instance.Connection.GetLastError(), Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            return false;
        }

        /// <summary>
        /// The form ConfigFileEntry writes: --dgs:S --sqs:S (--db:CoX | --db:D --co:C) --u:U [--p:P],
        /// with --dgsp:port and --mode:M.
        /// </summary>
        private static Dictionary<string, string> ParseCommandLine(string sCommandLine)
        {
            try
            {
                Dictionary<string, string> dct = new Dictionary<string, string>();

                // Prefixing a space lets the first switch split like the rest: "--dgs:A --u:B"
                // becomes "dgs:A" and "u:B". Any text before the first " --" becomes a key and
                // hits the unknown-parameter case.
                string[] arrSwitches = (" " + sCommandLine).Split(new string[] { " --" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in arrSwitches)
                {
                    // Splitting into at most two parts keeps later colons in the value, so
                    // "dgs:a:b" gives key "dgs" and value "a:b".
                    string[] arrKeyValue = s.Split(new char[] { ':' }, 2);

                    string sKey = arrKeyValue[0].Trim(new char[] { ' ', '\t' });
                    // Keys are case-sensitive. A repeated switch makes Dictionary.Add throw, and
                    // any switch other than p with no colon fails on arrKeyValue[1]. Both failures
                    // are wrapped by the catch below.
                    switch (sKey)
                    {
                        case "sqs":
                            dct.Add("SQLServer", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "dgs":
                            dct.Add("DGServer", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "dgsp":
                            dct.Add("DGServerPort", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "db":
                            dct.Add("Database", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "co":
                            dct.Add("Company", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "u":
                            dct.Add("User", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        case "p":
                            // Only p tolerates a missing value, so "--p" alone yields an empty
                            // password.
                            dct.Add("Password", (arrKeyValue.Length > 1 ? arrKeyValue[1].Trim(new char[] { ' ', '\t' }) : ""));
                            break;
                        case "mode":
                            dct.Add("Mode", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                            break;
                        default:
                            throw new ApplicationException("Unknown command parameter.");
                    }
                }

                // The short form --db:CoX names the company X.
                if (!dct.ContainsKey("Company") && dct.ContainsKey("Database"))
                {
                    // Substring(2) drops the first two characters, so --db:Co42 gives Company
                    // "42". A database value shorter than two characters throws, and an explicit
                    // --co takes precedence.
                    dct.Add("Company", dct["Database"].Substring(2));
                }

                // The check runs after the company is derived, so --db alone satisfies the Company
                // requirement.
                foreach (string sRequired in new string[] { "SQLServer", "DGServer", "Company", "User" })
                {
                    if (!dct.ContainsKey(sRequired))
                        throw new ApplicationException("Missing command parameter: " + sRequired + ".");
                }

                return dct;
            }
            catch (Exception err)
            {
                // Every failure is wrapped here, including the missing-parameter ones, so Main
                // reports the generic line followed by the inner message.
                throw new ApplicationException("There is a problem with the given command arguments!" + Environment.NewLine + err.Message, err);
            }
        }

        private static Icon LoadIcon()
        {
            // The resource name is built from the assembly name, so renaming the assembly changes
            // which resource is looked up.
            System.IO.Stream streamIcon = Assembly.GetExecutingAssembly().GetManifestResourceStream("da_DataProcess." + Assembly.GetExecutingAssembly().GetName().Name + ".ico");

            if (streamIcon == null)
                return null;

            Icon appIcon = new Icon(streamIcon);
            streamIcon.Close();
            return appIcon;
        }
    }
}
