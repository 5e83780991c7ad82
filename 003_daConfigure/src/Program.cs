/*
 * Starts the configuration application in four stages that Main runs in order. First a manager
 * object is created and hooked onto the current AppDomain. Next the user is logged in, either from
 * command-line arguments or through a logon dialog, and then the manager is initialized. Last, the
 * application icon is loaded and control passes to the main startup routine. The stages share
 * static fields: _oProfile holds the logon profile built by either login path, and
 * _fromCommandLine records which path ran. Any exception from the stages is shown in a message
 * box, and the finally block closes a splash left in _frmSplash.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using DG.Utils;
using DG.Utils.Net;
using DG.Utils.UI.Logon;

namespace da_Configure
{
    internal class Program
    {
        const string _sLevel0 = "Thank you for choosing Digital Gateway.";

        /// <summary>
        /// Logon profile shared between the stages, set by GetLoginProfileFromCommandLine or by the
        /// dialog's Login handler. It is cast to clsLogonProfile for the connection and for Main2,
        /// and Stage4 reads it only after Stage2 has reported success.
        /// </summary>
        private static object _oProfile;
        /// <summary>
        /// True only when argument text followed the executable name; Stage4 passes it on to Main2.
        /// </summary>
        private static bool _fromCommandLine = false;
        /// <summary>
        /// Kept as a field so the finally block in Main can close the command-line splash even when
        /// a later stage throws.
        /// </summary>
        private static frmAbout _frmSplash;

        [STAThread]
        public static void Main(string[] args)
        {
            // A false from Stage2 (login failed or cancelled) or from Stage3 ends Main before
            // Stage4; the finally block still runs.
            try
            {
                // Stage 1
                object rslv = Stage1();

                // Stage 2
                if (!Stage2())
                    return;

                // Stage 3
                if (!Stage3(rslv))
                    return;

                // Stage 4
                Stage4();

            }
            catch (Exception cException)
            {
                // ToString includes the exception type, its message and its stack trace.
                MessageBox.Show("Unhandled exception.  The application should close. " + cException.ToString());
            }
            finally
            {
                // Cleanup SplashScreen, if left up
                if (_frmSplash != null)
                {
                    // Only the command-line path sets _frmSplash, because the dialog path closes
                    // its own local splash. Clearing the field after Dispose keeps a disposed form
                    // from being closed twice.
                    _frmSplash.Close();
                    _frmSplash.Dispose();
                    _frmSplash = null;
                }
            }
        }




        /// <summary>
        /// Runs before login. The manager is returned as object and cast back to AsMgr in Stage3.
        /// </summary>
        private static object Stage1()
        {
            AsMgr rslv = new AsMgr();
            rslv.Hook(AppDomain.CurrentDomain);
            return rslv;
        }

        /// <summary>
        /// Loads two embedded bitmaps, picks the login path from the raw process command line, and
        /// returns whether the first server connection succeeded.
        /// </summary>
        private static bool Stage2()
        {
            // Login
            bool isLoggedIn = false;
            Bitmap splashScreen = null;
            Bitmap splashLogonScreen = null;
            string sCommandLine;


            #region Bitmap Resources
            // Load Splash Screen

            #region Load_Splash_Screen
            try
            {
                // The resource name is prefixed with the assembly name. A missing resource or a
                // bitmap that fails to load leaves splashScreen null, and no error is shown.
                System.IO.Stream streamImage = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".da_SplashScreen.png");
                if (streamImage != null)
                {
                    splashScreen = new Bitmap(streamImage);
                    streamImage.Close();
                }
            }
            catch
            {
                splashScreen = null;
            }
            #endregion


            // Load Logon Screen
            #region Load_Logon_Screen
            try
            {
                System.IO.Stream streamImage = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".da_ConfigureLogon.png");
                if (streamImage != null)
                {
                    splashLogonScreen = new Bitmap(streamImage);
                    streamImage.Close();
                }
            }
            catch
            {
                splashLogonScreen = null;
            }
            #endregion

            #endregion


            #region Process Command Line

            // The raw command line still holds the executable path, which may be quoted; the path
            // is cut off below.
            sCommandLine = System.Environment.CommandLine;

            Trace.WriteLine("sCommandLine length: " + sCommandLine.Length);

            if (sCommandLine.Contains(".exe"))
            {
                // All double quotes are removed, then everything through the first ".exe" is
                // dropped. For example, "C:\app\x.exe" --dgs:srv --u:bob becomes --dgs:srv
                // --u:bob. Quotes inside argument values are removed as well.
                string sUnquoted = sCommandLine.Replace("\"", "");
                sCommandLine = sUnquoted.Remove(0, sUnquoted.IndexOf(".exe") + 4).Trim();
            }
            else
            {
                // With no ".exe" in the command line, the arguments count as empty and the logon
                // dialog is used.
                sCommandLine = "";
            }

            // Any remaining argument text selects command-line mode: the arguments are parsed, a
            // profile is built and the connection is made with no dialog. A parse error propagates
            // to the handler in Main.
            if (!String.IsNullOrEmpty(sCommandLine.Trim()))
            {
                Dictionary<string, string> dctCommandArguments = ParseCommandLine(sCommandLine);
                _fromCommandLine = true;

                // In command-line mode the splash is kept in _frmSplash and stays up through the
                // connection. It is only closed in Main's finally block, after Stage4 returns.
                _frmSplash = new frmAbout();
                _frmSplash.InitProductLogo(splashScreen);
                _frmSplash.SetModuleIcons(false, false, false, false, false, false, true);
                _frmSplash.Show();
                _frmSplash.SetSplashMode();
                _frmSplash.Refresh();

                GetLoginProfileFromCommandLine(dctCommandArguments);
                // The connection result is the login result; if it is false, Main returns before
                // Stage3.
                isLoggedIn = PerformInitialConnection((clsLogonProfile)_oProfile);
            }
            else
            {
                // In the interactive path the splash stays up for at least four seconds while the
                // logon dialog is built, and it is closed before the dialog opens.
                DateTime dtStarted = DateTime.Now;

                // Display Splash Screen
                frmAbout frmSplash = new frmAbout();
                frmSplash.InitProductLogo(splashScreen);
                frmSplash.SetModuleIcons(false, false, false, false, false, false, true);
                frmSplash.Show();
                frmSplash.SetSplashMode();
                frmSplash.Refresh();

                frmServerLogon frmLogin = new frmServerLogon();
                frmLogin.Init("Login", splashLogonScreen);
                // frmLogin_Login stores the profile and tries the connection, then returns whether
                // it succeeded to the dialog.
                frmLogin.Login += new frmLogonNew.DGLoginEventHandler(frmLogin_Login);

                // Show Splash Screen for Minimum Time.
                while (DateTime.Now.Subtract(dtStarted).TotalSeconds < 4)  // 4 second minimum display time
                {
                    Thread.Sleep(200);
                }
                frmSplash.Close();
                frmSplash.Dispose();
                frmSplash = null;

                frmLogin.ShowDialog();
                // Only DialogResult.OK counts as logged in. Cancelling or closing the dialog
                // returns false.
                isLoggedIn = (frmLogin.DialogResult == DialogResult.OK);
            }
            #endregion

            return isLoggedIn;
        }

        /// <summary>
        /// Initializes the Stage1 manager with an empty information string and always returns true.
        /// </summary>
        private static bool Stage3(object rslv)
        {
            string sAssemblyInformation = "";

            ((AsMgr)rslv).Init(sAssemblyInformation);

            return true;
        }

        private static void Stage4()
        {
            #region Load Icon(s)

            Icon appIcon = null;

            try
            {
                // The name is built as "da_Configure." plus the assembly name plus ".ico". A
                // missing stream or a failed load only shows a message, and startup continues with
                // a null icon.
                System.IO.Stream streamIcon = Assembly.GetExecutingAssembly().GetManifestResourceStream("da_Configure." + Assembly.GetExecutingAssembly().GetName().Name + ".ico");

                if (streamIcon == null)
                {
                    MessageBox.Show("Failed to load application icon resource!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    appIcon = null;
                }
                else
                {
                    appIcon = new Icon(streamIcon);
                    streamIcon.Close();
                }
            }
            catch (Exception fileEx)
            {
                MessageBox.Show("Failed to locate application icon resource: " + fileEx.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                appIcon = null;
            }

            #endregion

            // Main's finally block runs after this call returns.
            da_ConfigureAPP.Startup.Main2((clsLogonProfile)_oProfile, _fromCommandLine, appIcon);
        }


        #region Event Handlers
        private static void frmLogin_LoginCleanup(object sender, EventArgs e)
        {
            DGClient.Instance.KillConnectionInstance(0);
        }
        /// <summary>
        /// Keeps the profile in _oProfile for Stage4 before the connection is attempted, so it is
        /// stored even when the connection fails.
        /// </summary>
        static private bool frmLogin_Login(frmLogonNew.DGLoginEventArgs args)
        {
            _oProfile = args.profile;  //share the user profile made during logon
            return PerformInitialConnection(args.profile);
        }

        /// <summary>
        /// Creates connection instance 1 from the profile's DGServer, port, SQL server, user and
        /// company, then sends Hello. Returns true only if Hello succeeds.
        /// </summary>
        static private bool PerformInitialConnection(clsLogonProfile profile)
        {
            bool result = false;

            DGClient.Instance.CreateConnectionInstance(1, profile.DGServer, profile.DGServerPort, profile.SQLServer, profile.CurrentUser, profile.Company);

            bool allowMultiple = false;

            if (DGClient.Instance.Connection.Hello(ref allowMultiple))
            {
                result = true;
            }
            else
            {
                // A failure is reported only when the connection has error text; a failure with an
                // empty error returns false with no message.
                if (DGClient.Instance.Connection.GetLastError().Length > 0)
                {
                    MessageBox.Show(DGClient.Instance.Connection.GetLastError(), Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    result = false;
                }
            }

            return result;
        }
        #endregion



        #region Command-line Mojo
        /// <summary>
        /// Command-Line:
        ///		--ai:allow the Add-In to start
        ///		--db:Company to log onto.
        ///		--dgs: DG Server Name.
        /// </summary>
        /// <param name="sCommandLine"></param>
        /// <returns></returns>
        static private Dictionary<string, string> ParseCommandLine(string sCommandLine)
        {
            // Three formats are accepted. If "--dgs:" appears anywhere, the text is read as
            // --key:value switches. Otherwise it is read as tab-separated or space-separated
            // positional fields: SQL server, DGServer, port, database, purge mode, user, password.
            // Any failure is rethrown as an ApplicationException that carries the inner message.
            try
            {
                Dictionary<string, string> dct = new Dictionary<string, string>();

                if (sCommandLine.Contains("--dgs:"))
                {
                    // A leading space lets the first switch split on " --" like the rest. For
                    // example, " --dgs:srv --u:bob --p:" gives "dgs:srv", "u:bob" and "p:"; the
                    // empty piece before the first switch is dropped.
                    sCommandLine = " " + sCommandLine;
                    string[] arrSwitches = sCommandLine.Split(new string[] { " --" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string s in arrSwitches)
                    {
                        // Only the first ':' separates the key from its value, so a value may
                        // contain ':'. A key with no value throws, except "p", which yields an
                        // empty password.
                        string[] arrKeyValue = s.Split(new char[] { ':' }, 2);

                        string sKey = arrKeyValue[0].Trim(new char[] { ' ', '\t' });
                        // Each key may appear only once. A repeated switch, or "db" together with
                        // "co", makes Add throw on the duplicate dictionary key.
                        switch (sKey)
                        {
                            case "ai":
                                dct.Add("AddInName", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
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
                                // Company is the database value without its first two characters,
                                // so "DBACME" gives "ACME". A value shorter than two characters
                                // makes Substring throw.
                                dct.Add("Company", arrKeyValue[1].Trim(new char[] { ' ', '\t' }).Substring(2));
                                break;
                            case "co":
                                dct.Add("Company", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            case "u":
                                dct.Add("User", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            case "p":
                                string sPassword = (arrKeyValue.Length > 1 ? arrKeyValue[1].Trim(new char[] { ' ', '\t' }) : "");
                                dct.Add("Password", sPassword);
                                break;
                            case "aiid":
                                dct.Add("AddInID", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            case "it":
                                dct.Add("ItemID", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            case "frm":
                                dct.Add("FormID", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            case "mode":
                                dct.Add("Mode", arrKeyValue[1].Trim(new char[] { ' ', '\t' }));
                                break;
                            default:
                                throw new ApplicationException("Unknown command parameter.");
                        }
                    }
                }
                else if (sCommandLine.Contains("\t"))
                {
                    // Index 3 fills both Database and Company, in the same way as the db switch.
                    // Fewer than six fields throws; only the password may be missing here, and
                    // then it is empty.
                    string[] arrArgs = sCommandLine.Split(new char[] { '\t' });

                    dct.Add("SQLServer", arrArgs[0].Trim(new char[] { ' ', '\t' }));
                    dct.Add("DGServer", arrArgs[1].Trim(new char[] { ' ', '\t' }));
                    dct.Add("DGServerPort", arrArgs[2].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Database", arrArgs[3].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Company", arrArgs[3].Trim(new char[] { ' ', '\t' }).Substring(2));
                    dct.Add("PurgeMode", arrArgs[4].Trim(new char[] { ' ', '\t' }));
                    dct.Add("User", arrArgs[5].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Password", (arrArgs.Length > 6 ? arrArgs[6].Trim(new char[] { ' ', '\t' }) : ""));
                }
                else
                {
                    // All seven fields are required, including the password. Consecutive spaces
                    // produce empty entries that shift every later field by one position.
                    string[] arrArgs = sCommandLine.Split(new char[] { ' ' });
                    dct.Add("SQLServer", arrArgs[0].Trim(new char[] { ' ', '\t' }));
                    dct.Add("DGServer", arrArgs[1].Trim(new char[] { ' ', '\t' }));
                    dct.Add("DGServerPort", arrArgs[2].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Database", arrArgs[3].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Company", arrArgs[3].Trim(new char[] { ' ', '\t' }).Substring(2));
                    dct.Add("PurgeMode", arrArgs[4].Trim(new char[] { ' ', '\t' }));
                    dct.Add("User", arrArgs[5].Trim(new char[] { ' ', '\t' }));
                    dct.Add("Password", arrArgs[6].Trim(new char[] { ' ', '\t' }));
                }

                return dct;
            }
            catch (Exception err)
            {
                throw new ApplicationException("There is a problem with the given command arguments!" + Environment.NewLine + err.Message, err);
            }
        }

        /// <summary>
        /// populate the profile with info from command line.
        /// </summary>
        /// <param name="dctArgs"></param>
        static private void GetLoginProfileFromCommandLine(Dictionary<string, string> dctArgs)
        {
            // SQLServer, DGServer, User and Company must be present, or the indexer throws
            // KeyNotFoundException, which reaches Main's handler. The port defaults to 1331 when
            // absent, and a non-numeric port throws FormatException. ProfileName and CurrentUser
            // both take the user name.
            _oProfile = new clsLogonProfile()
            {
                SQLServer = dctArgs["SQLServer"],
                DGServer = dctArgs["DGServer"],
                DGServerPort = (dctArgs.ContainsKey("DGServerPort") ? Convert.ToInt32(dctArgs["DGServerPort"]) : 1331),
                ProfileName = dctArgs["User"],
                CurrentUser = dctArgs["User"],
                Company = dctArgs["Company"],
                CurrentApplicationID = 0
            };
        }

        #endregion
    }
}
