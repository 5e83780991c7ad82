/*
 * Drives an administration window that lists every company recorded in the system database and
 * offers per-company analytics maintenance from a right-click menu. Init must run after
 * construction: it reads the SQL version, checks system compatibility, adds the analytics columns
 * to CoCompanies when they are missing, then builds and fills the list. Every operation works on
 * the single selected row: its company ID and its Tag, which holds the database name. All SQL goes
 * through the shared static Connection, whose current database and server are switched repeatedly
 * and mostly restored afterwards. Admin passwords that pass the check are cached per database for
 * the life of the form, so later operations skip the prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using ApplicationCompliance;

using DG;
using DG.Common.Utils.Encryption;
using DG.Controls.CustomLists;
using DG.DB;
using DG.DB.Utils;
using DG.DB.Utils.Core;
using DG.Environment;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using DG.Utils.Net;
using DG.Utils.UI;
using DG.Utils.Windows;

using da_ConfigureAPP.DGI.VC;

namespace da_ConfigureAPP
{
	/// <summary>
	/// Form whose list row layout is fixed by the COL_ indices below. Those indices, the header
	/// order in InitCompanyList and the FieldAdd order in ShowCompanyList must all stay aligned.
	/// </summary>
	internal class frmAdmin : DGFormBase
	{


		/// <summary>
		/// Used as the form's Name and as the section key when looking up localized column headers.
		/// </summary>
		private const string ME_NAME = "frmAdmin";

		private Results rs;
		/// <summary>
		/// Indices into a row's Fields, in the order ShowCompanyList adds them. Database type (8)
		/// and backup age (9) have no constant because no code here reads them back.
		/// </summary>
		private const int COL_COMPANYID = 0;
		private const int COL_COMPANYNAME = 1;
		private const int COL_COMPANYCITY = 2;
		private const int COL_COMPANYDATE = 3;
		private const int COL_ANALYTICS_SERVER = 4;
		private const int COL_ANALYTICS_DATABASE = 5;
		private const int COL_COMPANYVERSION = 6;
		private const int COL_SQLCOMPATIBILITY = 7;
		/// <summary>
		/// Display labels that DoesDatabaseExistAndIsActive maps compatibility levels 70, 80, 90
		/// and 100 onto. Any other level is shown as "unknown".
		/// </summary>
		private const string SQL_70 = "SQL 7.0";
		private const string SQL_2000 = "SQL 2000";
		private const string SQL_2005 = "SQL 2005";
		private const string SQL_2008 = "SQL 2008";
		private const string SQL_WARNING = "WARNING:  Unsupported SQL Version!";

		private const string sExplodeAVI = "Wait1.avi";
		private const string sSpinAVI = "Wait2.avi";

		private const string TRUSTED_CON = "Trusted_Connection=yes";
		private const string INTEGRATED_SEC = "Integrated Security=SSPI";

		/// <summary>
		/// Set by Init only when the engine reports the SQL server as initialized. While false,
		/// ShowCompanyList loads no rows and UpdateButtonState disables and greys the list.
		/// </summary>
		private bool _bInitialized;

		private int[] z = new int[501];
		private string[] x = new string[501];

		/// <summary>
		/// Filled by Init from GetSQLVersion. RefreshCaption appends it to the caption while a
		/// connection is open.
		/// </summary>
		string _sSQLVersion = string.Empty;

		/// <summary>
		/// Set by Init and not read again by the code in this form.
		/// </summary>
		private bool _bDGServerInitialized;

		/// <summary>
		/// Cleared by ConfigureDigitalAnalyticsDatabase before each create attempt and set by
		/// ActuallyCreateDigitalAnalyticsDatabase only after CREATE DATABASE succeeds. Rollback
		/// relies on it, so it must never be set earlier.
		/// </summary>
		private bool _bAnalyticsDatabaseCreated;

		/// <summary>
		/// Maps a database name to the admin password that passed checkAdminPassword. It is created
		/// in frmAdmin_Load, so any password check before Load would throw. Keys use the default
		/// case-sensitive comparer.
		/// </summary>
		private Dictionary<string, string> _dctAdminLogins;

		/// <summary>
		/// True only while InitializeComponent runs, so frmAdmin_Resize ignores the resize events
		/// raised as the designer sizes the form.
		/// </summary>
		private bool isInitializingComponent;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds controls only. Localize then overwrites the designer caption. No data is loaded
		/// until a caller invokes Init.
		/// </summary>
		public frmAdmin(Icon appIcon)
		{
			this.isInitializingComponent = true;
			InitializeComponent();
			this.isInitializingComponent = false;

			if (appIcon != null) { base.Icon = appIcon; }

			this.Localize();
		}

		/// <summary>
		/// Trimmed company ID of the selected row, or an empty string when nothing is selected.
		/// MultiSelect is false, so index 0 is the only possible selection.
		/// </summary>
		string _strCompanyID
		{
			get
			{
				if (lstCompanies.SelectedRows.Count > 0)
				{
					return lstCompanies.SelectedRows[0].Fields[COL_COMPANYID].Text.Trim();
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Returns the row Tag, which ShowCompanyList sets to the company's DBName. It is empty
		/// when no row is selected.
		/// </summary>
		string _strDatabase
		{
			get
			{
				if (lstCompanies.SelectedRows.Count > 0)
				{
					return lstCompanies.SelectedRows[0].Tag.ToString().Trim();
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// RestoreWindowState here and SaveWindowState in frmAdmin_Closed share the "da_Configure"
		/// key, so placement persists across runs. Any failure is shown to the user instead of
		/// aborting the form.
		/// </summary>
		private void frmAdmin_Load(Object eventSender, EventArgs eventArgs)
		{
			try
			{

				CoPlatformProvider p = new CoPlatformProvider();

				MachineSettings.RestoreWindowState("da_Configure", this);

				lstCompanies.MultiSelect = false;


				_dctAdminLogins = new Dictionary<string, string>();
			}
			catch (Exception ex)
			{
				ErrMod.DisplayError(ex);
			}
		}


		/// <summary>
		/// Maximize is turned back into Normal, so the form never stays maximized. The list then
		/// fills the whole client area.
		/// </summary>
		private void frmAdmin_Resize(Object eventSender, EventArgs eventArgs)
		{
			try
			{

				if (this.isInitializingComponent)
				{
					return;
				}

				if (this.WindowState == FormWindowState.Minimized)
				{
					return;
				}

				if (this.WindowState == FormWindowState.Maximized)
				{
					this.WindowState = FormWindowState.Normal;
				}

				//Process list box/separator
				lstCompanies.Left = 0;
				lstCompanies.Top = 0;
				lstCompanies.Width = this.ClientRectangle.Width;
				lstCompanies.Height = this.ClientRectangle.Height;
				lnSeparator.BorderStyle = BorderStyle.None;
				lnSeparator.Left = 0;
				lnSeparator.Width = this.Width;

				lnSeparator.SendToBack();
				lstCompanies.BorderStyle = BorderStyle.Fixed3D;
				// Top becomes list height plus one, which equals the client height plus one, so
				// the separator sits just past the visible client area.
				lnSeparator.Top = lstCompanies.Top + lstCompanies.Height + 1;
			}
			catch (Exception ex)
			{
				ErrMod.DisplayError(ex);
			}
		}

		private void frmAdmin_Closed(Object eventSender, EventArgs eventArgs)
		{
			try
			{
				MachineSettings.SaveWindowState("da_Configure", this);
			}
			catch (Exception ex)
			{
				ErrMod.DisplayError(ex);
			}
		}

		/// <summary>
		/// Trims trailing 'a' and '.' characters before parsing, so "8.1.0a" becomes 8.1.0. Status
		/// text such as "Database does not exist" makes the Version constructor throw. With no
		/// selection it returns null, and a null compared with &gt;= gives false.
		/// </summary>
		private System.Version _Version
		{
			get
			{
				if (lstCompanies.SelectedRows.Count > 0)
				{
					return new System.Version(lstCompanies.SelectedRows[0].Fields[COL_COMPANYVERSION].Text.TrimEnd('a', '.'));
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Reports whether Init found an initialized SQL server.
		/// </summary>
		public bool EAdminInitialized
		{
			get
			{
				return _bInitialized;
			}
		}

		/// <summary>
		/// LoadHelpSite
		/// </summary>
		/// <param name="iLoginType">1 = online courses, 2 = forums,
		/// 3=Virtual Developer Center(VDC)
		/// any other value, the base site.</param>
		/// <param name="bGetKey">true if we need just the key returned</param>
		/// <remarks>All logins must be prepared with 4 elements:
		/// User Name, Password, EA Name, EA Password</remarks>
		private void LoadHelpSite(int iLoginType, bool bGetKey)
		{

			string sURL = string.Empty;
			string sKey = string.Empty;
			// Despite the prefix, this holds the integer password sent in the URL, not a string.
			int sCalcedPass = 0;
			int iMyKey = 0;
			string sPass = string.Empty;
			int sIndex = 0;
			int iEWebKey = 0;
			string sVal = string.Empty;

			// Only negative values reach this branch; zero and positive values all build the login
			// URL.
			if (iLoginType < 0)
			{    // anything negative gets the base site
				sURL = "HTTP://www.help-portal.example";
			}
			else
			{    // login site


				sPass = eAutomate.WebAdminUserPassword;
				// Random's upper bound is exclusive, so the seed key falls in 1..25013. It is
				// seeded from the current millisecond, so two calls within the same millisecond
				// produce the same key.
				iMyKey = new System.Random(DateTime.Now.Millisecond).Next(1, 25014);

				sCalcedPass = 0;
				// for ease of java'ing, calculate the actual pass integer
				for (sIndex = 0; sIndex < sPass.Length; sIndex++)
				{
					sCalcedPass = sCalcedPass + sPass.Substring(sIndex, 1)[0];
				}
				// now define the math used to inflate the 'real' number (sum of all chars)
				sCalcedPass = sCalcedPass % iMyKey + 1;

				sURL = @"HTTP://www.help-portal.example/default.asp?";
				sURL = sURL + @"User=" + eAutomate.WebUserName;    // user name
				sURL = sURL + @"&Password=" + sCalcedPass.ToString(); // integer value password
				sURL = sURL + @"&EAName=" + Common.AppUserName; // e-automate user name
				// The application password goes through DoScramble, while the web password goes
				// only as the folded integer above.
				sURL = sURL + @"&EAPassword=" + DG.EA.BL.CoDBUtilities.DoScramble(Common.AppPassword); //encrypted password
				sURL = sURL + @"&hash=" + iMyKey.ToString();    // SEED key
				sURL = sURL + @"&ToForum=" + iLoginType.ToString(); //online course or forum
				sURL += @"&FromApp=true";
			}

			try
			{
				// Hands the URL to the shell's default handler. The empty catch means a failure to
				// launch shows nothing to the user.
				Shell32.ShellExecute(this.Handle, "Open", sURL, "0", "0", Shell32.ShowCommands.SW_SHOWNORMAL).ToInt64();
			}
			catch
			{
			}

		}
		/// <summary>
		/// Convenience overload that passes false for bGetKey.
		/// </summary>
		private void LoadHelpSite(int iLoginType) { LoadHelpSite(iLoginType, false); } 

		private void RunScript()
		{
			int iSelRowCount = lstCompanies.SelectedRows.Count;

		}

		/// <summary>
		/// CheckPassword
		///   prompt for and check to see if the Admin Password
		///   for the current company is valid
		/// </summary>
		/// <param name="bGetPassword"></param>
		/// <returns></returns>
		bool CheckPassword(ref string sPassword, ref bool bGetPassword)
		{
			// Decides by the selected company's version. At 6 or above it uses the per-database
			// admin check; below 6 it only accepts a SQL login of "sa" (any case) or exactly
			// "UseWA". Any exception gives false after a generic message.
			bool CheckPasswordRet = false;

			try
			{
				CheckPasswordRet = false;

				//all elements are from the 6.0 library
				if (IsVersionGreaterThanOrEqualTo60())
				{
					// The application user and password are set even when the check fails.
					// sPassword then holds whatever was typed, or the cached value when
					// bGetPassword is true.
					CheckPasswordRet = checkAdminPassword(ref sPassword, bGetPassword);
					Common.AppUserName = "admin";
					Common.AppPassword = sPassword;
				}
				else if (Common.SqlUserName.ToLower() == "sa" || Common.SqlUserName == "UseWA")
				{
					//User is logged in as sa
					CheckPasswordRet = true;
				}
				else
				{
					DGMessagebox.Show(this,
									  "You must be logged on as \"sa\" in order to complete this function.",
									  Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			catch
			{
				DGMessagebox.Show(this,
								  "Unable to complete the requested operation.\r\n\r\nA possible cause may be an invalid password or the database being in use.",
								  Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return CheckPasswordRet;
		}
		/// <summary>
		/// Overloads for callers that want no password back; the dummies are discarded.
		/// </summary>
		bool CheckPassword(ref string sPassword) { bool bDummy = false; return CheckPassword(ref sPassword, ref bDummy); } 
		bool CheckPassword() { string sDummy = ""; bool bDummy = false; return CheckPassword(ref sDummy, ref bDummy); } 

		/// <summary>
		/// Order of checks: cached login first, then a password prompt, then verification chosen by
		/// what the company database contains. A ProtectedData object uses the protected-data API.
		/// A CoUsers.EncType column decrypts with the stored type and rewrites old encodings.
		/// Otherwise it decrypts with type 0. Success is cached under the database name.
		/// </summary>
		bool checkAdminPassword(ref string sPassword, bool bGetPassword)
		{
			bool bPasswordCorrect = false;

			frmPassword pf_admin = null;
			string sID = string.Empty;
			string sName = string.Empty;
			string sDBName = string.Empty;

			Results rs=null;
			int storedEncType = 0;
			try
			{
				bPasswordCorrect = false;

				sID = _strCompanyID;
				sDBName = _strDatabase;

				// allow a password to work for a particular database for the lifetime
				//  of the app - regardless of how many admin accounts
				if (_dctAdminLogins.ContainsKey(sDBName))
				{
					// EstablishDGClientConnection passes true here, so a cached hit hands back the
					// real password needed to open the engine connection.
					if (bGetPassword)
						sPassword = _dctAdminLogins[sDBName];
					bPasswordCorrect = true;
				}


				if (!bPasswordCorrect)
				{
					//Get the password for the selected company
					sPassword = "";
					// The dialog is modal. Its text is read before the cancel check, but it is
					// only used when the dialog was not cancelled.
					pf_admin = new frmPassword();
					pf_admin.Init(sID, true);
					pf_admin.ShowDialog(this);
					sPassword = pf_admin.txtPassword.Text;

					//You have entered a password
					if (!FormManager.FormIsCanceled(pf_admin))
					{
						//==========================================================
						//Encryption checks
						//==========================================================

						//--------------------------------------
						//first check to see if the CoUsers  table
						//has a new encryption type column
						//--------------------------------------
						SQLString sql =
							new SQLString(@"
SELECT * 
FROM [@DB]..syscolumns c 
    INNER JOIN [@DB]..sysobjects s ON c.ID = s.ID 
WHERE s.Name = 'CoUsers' AND c.Name = 'EncType'");
						sql.addPreparedString("@DB", Basic.PrepareStringSQL(sDBName));

						// setting false, EncType is not there,
						// setting true, do the connection stuff and 
						// attempt to open coUsers and check the EncType field
						// failure indicates that it isn't there

						//EncType wasn't introduced until v8.1.0
						if(_Version >= new System.Version("8.1.0") || Connection.ExecuteSQLStringWithRs(sql,out rs))
						{
							Connection.CloseResults(rs);
							//-------------------------------------------------
							// Next check for existence of ProtectedData View,
							// which was first introduced in version 8.2.0
							//-------------------------------------------------
							sql.Reset();
							sql.Append(
@"
SELECT * 
FROM [@DB]..sysobjects s 
WHERE s.Name = 'ProtectedData'");
							sql.addPreparedString("@DB", Basic.PrepareStringSQL(sDBName));


							if (Connection.ExecuteSQLStringWithRs(sql, out rs))
							{
								Connection.CloseResults(rs);
								//--------------------------------
								// Get the new utility to use
								// DGEABL's serverAccess layer
								// instead of our own
								//--------------------------------
								string dbBeforeChange = Connection.ChangeDatabase(sDBName);
								try
								{
									DGProtectedDataValue pValAdmin = DGProtectedData.Instance.Get(DGProtectedDataValue.enmCategory.Password, "Admin");
									bPasswordCorrect = DGProtectedData.Instance.TestValue(DGProtectedData.ParseContext(Common.ExecutingAppName),
																						  "Admin", pValAdmin, sPassword);
								}
								finally
								{
									Connection.ChangeDatabase(dbBeforeChange);
								}
							}
							else
							{
								Connection.CloseResults(rs);
								//-----------------------------------------------
								// Get the CoUsers information in order to verify the password
								//-----------------------------------------------
								sql.Reset();
								sql.Append(@"
SELECT Password, EncType FROM [@DB]..CoUsers WHERE UserID = 'Admin'
");
								sql.addPreparedString("@DB", Basic.PrepareStringSQL(sDBName));


								if (Connection.ExecuteSQLStringWithRs(sql, out rs))
								{
									storedEncType = rs.FieldValueInt("EncType");
									// Decrypts the stored value with key "ADMIN" and compares it
									// to the typed password with ordinal case-sensitive equality.
									bPasswordCorrect = sPassword == Legacy.SimpleCrypt(storedEncType, rs.FieldValueString("Password").Trim(), "ADMIN", false);
									// Re-encrypts only after a successful match. If this update
									// throws, the result stays true but the outer catch skips
									// caching it.
									if(bPasswordCorrect && storedEncType != Common.CurrentEncType)
									{
										// If the value was not for the current encryption type, we need to update it
										UpdateUserPassEncType(sDBName, "Admin", sPassword);
									}
								}
							}
						}
						else
						{
							Connection.CloseResults(rs);
							//-----------------------------------------------
							// Get the CoUsers information in order to verify the password
							//-----------------------------------------------
							sql.Reset();
							sql.Append(@"
SELECT Password FROM [@DB]..CoUsers WHERE UserID = 'Admin'");
							sql.addPreparedString("@DB", Basic.PrepareStringSQL(sDBName));

							if (Connection.ExecuteSQLStringWithRs(sql, out rs)) 
							{
								storedEncType = 0;
								// Pre-EncType schemas always decrypt as type 0.
								bPasswordCorrect = sPassword == Legacy.SimpleCrypt(storedEncType, rs.FieldValueString("Password").Trim(), "ADMIN", false);
							}
						}
						Connection.CloseResults(rs);

						// Add cannot hit a duplicate key, because a cached database never reaches
						// this branch.
						if(bPasswordCorrect)
							_dctAdminLogins.Add(sDBName, sPassword);
					}
				}
			}
			catch { }

			// The password form is unloaded on every path, including cancel and exceptions.
			if (pf_admin != null)
			{
				FormManager.FormUnload(pf_admin);
				pf_admin = null;
			}

			// Also shown after a cancelled prompt, because cancel leaves the result false.
			if (!bPasswordCorrect)
			{
				DGMessagebox.Show(
					this,
					"You entered an invalid administrator password!\r\n\r\nYou cannot access this function without a valid password.",
					Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return bPasswordCorrect;
		} // CheckAdminpassword
		bool checkAdminPassword(ref string sPassword) { return checkAdminPassword(ref sPassword, false); } 
		bool checkAdminPassword() { string sDummy = ""; return checkAdminPassword(ref sDummy, false); } 

		/// <summary>
		/// Encrypts with the current EncType, using the upper-cased user ID as the key and the
		/// encrypt flag set. It updates only active rows for that user, so inactive duplicates keep
		/// their old encoding.
		/// </summary>
		void UpdateUserPassEncType(string sDBName, string sUserID, string sPassword)
		{
			sPassword = Legacy.SimpleCrypt(Common.CurrentEncType, sPassword, sUserID.ToUpper(), true);

			SQLStatement sql = new SQLStatement();
			sql.Reset(sDBName + "..CoUsers");
			sql.addString("Password", sPassword);
			sql.addInt("EncType", Common.CurrentEncType);
			sql.Where.Append("Active = 1 AND UserID = [@UserID]");
			sql.Where.addString("@UserID", sUserID);
			Connection.ExecuteStatement(sql, SQLStatement.StatementType.Update);
		}
		//Deletes a company
		private void DeleteCompany()
		{
			DialogResult iReturn = new DialogResult();
			string sCompanyID = string.Empty;
			string sMsg = string.Empty;

			try
			{
				sCompanyID = _strCompanyID;

				//-------------------------------------------------
				//Validate the password
				//-------------------------------------------------
				if (!CheckPassword()) { return; }

				//-------------------------------------------------
				//Remove the company
				//-------------------------------------------------
				if (DoesDatabaseExistAndIsActive(_strDatabase))
				{
					CompanyDBUtils.SQLConnectionInfo[] connInfos = CompanyDBUtils.GetCurrentConnections(_strDatabase);
					if(connInfos.Length > 0)
					{

						foreach (CompanyDBUtils.SQLConnectionInfo inf in connInfos)
						{
							sMsg = sMsg + inf.HostName + "\r\n";
						}

						if(DGMessagebox.Show(this, 
							"The following client machines are logged into '" + this._strCompanyID + "':\r\n" +
							sMsg + "\r\n\r\nDo you want to terminate these connections and continue?", 
							"Attention", 
							MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							return;
						}

						// Connections are killed before the confirmations below, so answering No
						// afterwards still leaves those clients disconnected.
						CompanyDBUtils.KillAllConnectionsToDatabase(this._strDatabase);
					}

					iReturn = DGMessagebox.Show(this, 
						"We suggest that you back the company up the database before deleting the company." +
						" Deleting a company is an irreversable action.\r\nImportant data loss might occur." +
						"\r\n\r\nAre you sure you want to delete the company " + sCompanyID + "?", 
						Common.ExecutingAppName, MessageBoxButtons.YesNo);
				}
				else
				{
					//Company display, but does not exist;
					iReturn = System.Windows.Forms.DialogResult.Yes;
				}


				if (iReturn == System.Windows.Forms.DialogResult.Yes)
				{
					iReturn = DGMessagebox.Show(this, 
						"Proceed with deleting company " + sCompanyID + "?\r\n" +
						"All data will be lost for " + sCompanyID + "!", 
						Common.ExecutingAppName, MessageBoxButtons.YesNo);

					if (iReturn == System.Windows.Forms.DialogResult.Yes)
					{
						this.Cursor = Cursors.WaitCursor;
						Startup.g_eAutoEngine.DropCompany(sCompanyID);
						this.Cursor = Cursors.Default;

						DGMessagebox.Show(this, "The company " + sCompanyID + " has been removed from your system.", Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}

				ShowCompanyList();
				UpdateButtonState();
			}
			catch 
			{
				DGMessagebox.Show(this, 
					"Unable to complete the requested operation.\r\n\r\nA possible cause may be an invalid password or the database being in use.", 
					Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		} // Method DeleteCompany

		string StripRevision(string sVersion)
		{
			string[] versionParts = sVersion.Split('.');
			int lastIndex = versionParts.GetUpperBound(0);

			if (lastIndex >= 3)
			{
				string[] sBack = new string[lastIndex];
				Array.Copy(versionParts, sBack, lastIndex);
				return String.Join(".", sBack);
			}
			return sVersion;

		}

		/// <summary>
		/// An empty argument is filled from the selected row; with no selection the index throws
		/// and the catch returns false. The ref string is rewritten to its major part, so "8.1.0"
		/// leaves the caller holding "8" and returns true because 8 &gt;= 6. Text that is not a
		/// number, such as status messages, returns false.
		/// </summary>
		bool IsVersionGreaterThanOrEqualTo60(ref string strVersion)
		{
			bool IsVersionGreaterThanOrEqualTo60Ret = false;
			int iStrPos = 0;

			try
			{

				if (strVersion.Length == 0)
				{
					strVersion = lstCompanies.SelectedRows[0].Fields[COL_COMPANYVERSION].Text;
				}

				iStrPos = strVersion.IndexOf('.') + 1;
				if (iStrPos > 0)
				{
					//strip the revision
					strVersion = strVersion.Substring(0, Math.Min(strVersion.Length, iStrPos - 1));
				}
				int iParseResult = 0;
				if(!int.TryParse(strVersion, out iParseResult))
				{
					IsVersionGreaterThanOrEqualTo60Ret = false;
				}
				else
				{
					IsVersionGreaterThanOrEqualTo60Ret = int.Parse(strVersion) >= 6;
				}
			}
			catch
			{
				IsVersionGreaterThanOrEqualTo60Ret = false;
			}
			return IsVersionGreaterThanOrEqualTo60Ret;
		}

		bool IsVersionGreaterThanOrEqualTo60()
		{
			string sDummy = ""; return IsVersionGreaterThanOrEqualTo60(ref sDummy);
		} 

		/// <summary>
		/// Must be called once after construction. It reads SQL rights and version and refreshes
		/// the caption. When the server is initialized, it verifies system compatibility and adds
		/// missing analytics columns. It then builds the list columns and fills the rows. It
		/// returns false on incompatibility or on any exception, which is shown to the user.
		/// </summary>
		public bool Init(bool bDGServerInitialized, string eaVersion)
		{
			bool InitRet = true;

			try
			{
				// a bool to tell whether admin rights exist. meaning, "sa" has been used
				Connection.CheckAdminSQLRights();

				// The major, minor and build numbers are written into Startup's shared fields
				// through the ref arguments.
				_sSQLVersion = Connection.GetSQLVersion(ref Startup.g_nSQLMajor, ref Startup.g_nSQLMinor, ref Startup.g_nSQLBuild);
				Common.SqlVersionString = _sSQLVersion;
				RefreshCaption();


				Common.AppUserName = "Admin";
				_bDGServerInitialized = bDGServerInitialized;
				//if SQL server is initialized, then
				//  proceed; otherwise, let the uninit'd handling take over
				if (Startup.g_eAutoEngine.SQLServerIsInitialized())
				{
					// Later unqualified queries here, such as the syscolumns count, run in the
					// system database.
					Connection.ChangeDatabase(Common.SystemDatabaseName);
					_bInitialized = true;

					InitRet = CheckCoSystemVersion();

					if( InitRet)
					{
						SQLString sql = new SQLString();
						sql.Append(@"SELECT COUNT(*) FROM syscolumns WHERE id=OBJECT_ID(N'dbo.CoCompanies') AND name=N'AnalyticsServer'");
						Results rs;
						Connection.ExecuteSQLStringWithRs(sql, out rs);
						// Only AnalyticsServer is probed. When it is absent, both columns are
						// added as nullable VARCHAR(32), so existing company rows read back as
						// NULL.
						if(rs.FieldValueInt(0) == 0)
						{
							sql.Reset();
							sql.Append("ALTER TABLE CoSystem.dbo.CoCompanies ADD AnalyticsServer VARCHAR(32) NULL;");
							Connection.ExecuteSQLString(sql);
							sql.Reset();
							sql.Append("ALTER TABLE CoSystem.dbo.CoCompanies ADD AnalyticsDatabase VARCHAR(32) NULL");
							Connection.ExecuteSQLString(sql);
						}
					}
				}
				else
				{
					_bInitialized = false;
				}
				// When the server is not initialized InitRet stays true, so columns are added but
				// ShowCompanyList loads nothing and the list is disabled.
				if (InitRet)
				{
					InitCompanyList();
					ShowCompanyList();
					UpdateButtonState();
				}
				return InitRet;
			}
			catch (Exception ex)
			{
				ErrMod.DisplayError(ex);
				return false;
			}
		}
		/// <summary>
		/// The caption shows the product name and a three-part version. The server name and SQL
		/// version are added only while Connection is open.
		/// </summary>
		public void RefreshCaption()
		{
			string newCaption = string.Empty;

			CoPlatformProvider p = new CoPlatformProvider();
			if (!Connection.IsOpen())
			{
				newCaption = Application.ProductName + " " + Common.ExecutingAppVersionString(3);
			}
			else
			{
				newCaption = Application.ProductName + " " + Common.ExecutingAppVersionString(3) + " - " +
							Common.SqlServerName + "(" + this._sSQLVersion + ")";
			}
			this.Text = newCaption;
		}

		/// <summary>
		/// Runs the system compatibility check against the system database and restores the
		/// previous database in finally when one was returned. Only VersionCompatibilityException
		/// is caught and turned into false; other exceptions reach Init's handler.
		/// </summary>
		private bool CheckCoSystemVersion()
		{
			string dbBeforeChange = "";
			try
			{
				dbBeforeChange = Connection.ChangeDatabase(Common.SystemDatabaseName);

				// have all parts ready
				string sConnStr = Connection.GetInstance().GetConnectionString();
				
				new VersionCompatibility(
						AppName.e_Configure, 
						sConnStr).EnsureSystemCompatibility(Common.ExecutingAppVersion);

				return true;
			}
			catch (VersionCompatibilityException vEx)
			{
				DGMessagebox.Show(this, vEx.Message, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			finally
			{
				if(!string.IsNullOrWhiteSpace(dbBeforeChange))
				{
					Connection.ChangeDatabase(dbBeforeChange);
				}
			}
		}

		/// <summary>
		/// The list's enabled state and background colour follow _bInitialized alone.
		/// </summary>
		private void UpdateButtonState()
		{
			bool enabledState = this._bInitialized;

			bool Action_EnableState;

			if (lstCompanies.Rows.Count > 0)
			{
				Action_EnableState = lstCompanies.SelectedRows.Count > 0;
			}
			else
			{
				Action_EnableState = false;
			}

			lstCompanies.Enabled = enabledState;
			lstCompanies.BackColor = enabledState ? SystemColors.Window : SystemColors.Control;

			return;
		}

		/// <summary>
		/// Adds ten headers. Each call appends more, so calling this twice on one list would
		/// duplicate the columns.
		/// </summary>
		private void InitCompanyList()
		{
			lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "CompanyID", Ops.Default), 80);
            lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "CompanyName", Ops.Default), 250);
			lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "City", Ops.Default), 200);
            lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "CreatedOn"), 80);
			lstCompanies.ColumnAdd("AnalyticsServer", 120);
			lstCompanies.ColumnAdd("AnalyticsDatabase", 250);
            lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "Version"), 80);
			lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "CompatibilityLevel"), 100);
			lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "Databasetype", Ops.Default), 100);
			lstCompanies.ColumnAdd(Strings.StringGet(ME_NAME, "Dayssincelastbackup"), 150);

			return;
		}

		/// <summary>
		/// Rebuilds every row from CoSystem. Each company is then probed: its database must be
		/// reachable, hold both registry tables and yield a version. Companies at version 6 or
		/// above also have their name and city replaced from the main branch. Every problem is
		/// written as text into the version column rather than raised.
		/// </summary>
		private void ShowCompanyList()
		{
			Results rsMisc = null;
			Results rs = null;
			string sSQL = string.Empty;
			ListRow anItem = null;

			bool dbOK = false;
			string sVersion = string.Empty;
			string dbCompat = string.Empty;
			Cursor.Current = Cursors.WaitCursor;

			//clear out the old values
			lstCompanies.Rows.Clear();

			if (_bInitialized)
			{
				// The inner join to sysdatabases drops companies whose database is not registered
				// on the server, so the "does not exist" text below only appears for databases
				// that are present but unreadable. MIN of the day differences picks the newest
				// full ('D') or differential ('I') backup. Backups 3 and 10 days old give 3; with
				// none, a database created 40 days ago gives 40.
				sSQL = @"SELECT c.CompanyID," + Environment.NewLine +
						@"       c.CompanyName," + Environment.NewLine +
						@"       c.City," + Environment.NewLine +
						@"       c.CreateDate," + Environment.NewLine +
						@"       c.DBName," + Environment.NewLine +
						@"       t.DBType," + Environment.NewLine +
						@"       CASE WHEN MIN(DATEDIFF(day, bk.backup_finish_date, getdate())) IS NULL THEN DATEDIFF(day, sysdb.crdate, getdate())" + Environment.NewLine +
						@"              ELSE MIN(DATEDIFF(day, bk.backup_finish_date, getdate()))" + Environment.NewLine +
						@"       END AS BackupAgeDays," + Environment.NewLine +
						@"       ISNULL(AnalyticsServer, '') AS AnalyticsServer," + Environment.NewLine +
						@"       ISNULL(AnalyticsDatabase, '') AS AnalyticsDatabase" + Environment.NewLine +
						@"FROM            CoSystem..CoCompanies c" + Environment.NewLine +
						@"JOIN            CoSystem..CoDBTypes   t     ON c.DBTypeID = t.DBTypeID" + Environment.NewLine +
						@"JOIN            Master..Sysdatabases  sysdb ON sysdb.Name = c.DBName" + Environment.NewLine +
						@"LEFT OUTER JOIN MSDB..Backupset       bk    ON bk.database_name = c.DBName AND bk.type IN ('D', 'I')" + Environment.NewLine +
						@"GROUP BY c.CompanyID, c.CompanyName, c.City, c.CreateDate, c.DBName, t.DBType, sysdb.crdate, c.AnalyticsServer, c.AnalyticsDatabase ";

				// The query names CoSystem explicitly, but the switch makes the current database
				// match for later unqualified statements.
				Connection.ChangeDatabase(Common.SystemDatabaseName);
				if (Connection.GetResults(sSQL, out rs))
				{
					while (rs.HasMoreRecords())
					{
						// Row keys carry an "ID" prefix; KeyToStringID strips it again.
						lstCompanies.RowAdd(StringIDToKey(rs.FieldValueString("CompanyID")));
						lstCompanies.FieldAdd(rs.FieldValueString("CompanyID"));
						lstCompanies.FieldAdd(rs.FieldValueString("CompanyName"));
						lstCompanies.FieldAdd(rs.FieldValueString("City"));
						lstCompanies.FieldAdd(rs.FieldValueDateTime("CreateDate"), false);
						lstCompanies.FieldAdd(rs.FieldValueString("AnalyticsServer"));
						lstCompanies.FieldAdd(rs.FieldValueString("AnalyticsDatabase"));
						// Version and compatibility columns start blank and are filled below once
						// the database has been probed.
						lstCompanies.FieldAddBlanks(2); // SQL Version and Compatibility Mode
						lstCompanies.FieldAdd(rs.FieldValueString("DBType"));
						lstCompanies.FieldAdd(rs.FieldValueInt("BackupAgeDays"));

						anItem = lstCompanies.RowCommit();
						// The Tag holds the database name that _strDatabase and every operation
						// read back.
						anItem.Tag = rs.FieldValueString("DBName");

						//bring in the datbase name and determine if
						//the database exists each time
						if (DoesDatabaseExistAndIsActive(rs.FieldValueString("DBName"), ref dbCompat))
						{
							anItem.Fields[COL_SQLCOMPATIBILITY].Text = dbCompat;
							//it exists, so check to see what the version number is
							dbOK = false;
							//look for the registry - so only 'valid' databases get bring up the version numbers
							if (Connection.GetResults("SELECT name FROM " + Convert.ToString(anItem.Tag) + "..sysobjects WHERE Type='U' AND name IN ('CoRegValues', 'CoRegKeys') ORDER BY name ASC", out rsMisc))
							{
								if (rsMisc.FieldValueString("Name").ToLower() == (("CoRegKeys").ToLower()))
								{
									rsMisc.MoveNext();
									if (rsMisc.FieldValueString("Name").ToLower() == ("CoRegValues").ToLower())
									{
										dbOK = true;
									}
								}
							}

							sVersion = "";
							if (dbOK)
							{
								Connection.CloseResults(rsMisc);
								//first try the newer version numbering style
								//if that fails read the original style
								if (Connection.GetResults("SELECT "
									+ " (SELECT rv.Value "
									+ " FROM " + anItem.Tag.ToString() + "..CoRegValues rv "
									+ " INNER JOIN " + anItem.Tag.ToString() + "..CORegKeys rk ON rk.KeyID = rv.KeyID "
									+ " WHERE rk.Name = 'System' AND rv.Name = 'Version' ) "
									+ " + ISNULL( "
									+ " (SELECT '.' + rv.Value "
									+ " FROM " + anItem.Tag.ToString() + "..CoRegValues rv "
									+ " INNER JOIN " + anItem.Tag.ToString() + "..CORegKeys rk ON rk.KeyID = rv.KeyID "
									+ " WHERE rk.Name = 'System' AND rv.Name = 'VersionScriptMinor' "
									+ "), '') [value]", out rsMisc))
								{

									if (rsMisc.HasMoreRecords())
									{
										sVersion = rsMisc.FieldValueString("value");
										anItem.Fields[COL_COMPANYVERSION].Text = sVersion;
									}
									else
									{
										anItem.Fields[COL_COMPANYVERSION].Text = "Unknown - bad configuration";
									}
								}
								else
								{
									anItem.Fields[COL_COMPANYVERSION].Text = "Database inaccessible";
								}

								Connection.CloseResults(rsMisc);

								// From version 6 on, the name and city come from the main
								// GLBranches branch instead of CoCompanies. The ref call reduces
								// sVersion to its major part, which is not used again in this row.
								if (sVersion.Length > 0 &&
									IsVersionGreaterThanOrEqualTo60(ref sVersion))
								{
									if (Connection.GetResults("SELECT BranchNameExternal, City FROM " + Convert.ToString(anItem.Tag) + "..GLBranches WHERE MainBranch = 1", out rsMisc))
									{
										anItem.Fields[COL_COMPANYNAME].Text = rsMisc.FieldValueString("BranchNameExternal");
										anItem.Fields[COL_COMPANYCITY].Text = rsMisc.FieldValueString("City");
									}

									Connection.CloseResults(rsMisc);
								}
							}
							else
							{
								anItem.Fields[COL_COMPANYVERSION].Text = "Invalid e-automate registry";
							}

                            
						}
						else
						{
							anItem.Fields[COL_COMPANYVERSION].Text = "Database does not exist";
						}

						Connection.CloseResults(rsMisc);
						rs.MoveNext();
					}
				}
				Connection.CloseResults(rs);

			}


			//unlock the mouse
			Cursor.Current = Cursors.Default;
			return;
		} // Method ShowCompanyList

		/// <summary>
		/// Determines whether a particular database exists and
		/// whether it's in an active, online mode.
		/// </summary>
		/// <param name="strDBName"></param>
		/// <returns></returns>
		private bool DoesDatabaseExistAndIsActive(string strDBName, ref string strDBCompatibility)
		{
			bool DoesDatabaseExistAndIsActiveRet = false;
			Results rs = null;

			try
			{
				SQLString sql = new SQLString();
				sql.Append("SELECT Status, cmptlevel FROM Master.dbo.sysdatabases " +
							" WHERE name = [@DBName]");
				sql.addString("@DBName", strDBName);
				if (Connection.ExecuteSQLStringWithRs(sql, out rs))
				{
					strDBCompatibility = rs.FieldValueForceInt("cmptlevel").ToString();
					// The level is forced to an integer and compared as text, so 110 or higher
					// falls into "unknown".
					switch (strDBCompatibility)
					{
						case "70":
							strDBCompatibility = SQL_70;
							break;
						case "80":
							strDBCompatibility = SQL_2000;
							break;
						case "90":
							strDBCompatibility = SQL_2005;
							break;
						case "100":
							strDBCompatibility = SQL_2008;
							break;
						default:
							strDBCompatibility = "unknown";
							break;
					}

					Connection.CloseResults(rs);

					sql.Reset();
					sql.Append("SELECT 1 FROM " + strDBName + "..sysobjects");

					if (Connection.ExecuteSQLStringWithRs(sql, out rs))
					{
						DoesDatabaseExistAndIsActiveRet = true;
					}
					Connection.CloseResults(rs);
				}
				sql = null;
			}
			finally
			{
				Connection.CloseResults(rs);
			}
			return DoesDatabaseExistAndIsActiveRet;
		} //DoesDatabaseExistAndIsActive
		/// <summary>
		/// Overload for callers that do not need the compatibility label.
		/// </summary>
		private bool DoesDatabaseExistAndIsActive(string strDBName) { string sDummy = ""; return DoesDatabaseExistAndIsActive(strDBName, ref sDummy); } 

		private string StringIDToKey(string strID)
		{
			string StringIDToKeyRet = "ID" + strID;
			return StringIDToKeyRet;
		} // method stringID_ToKey

		/// <summary>
		/// Inverse of StringIDToKey: "ID42" gives "42", while "ID" or shorter gives an empty
		/// string.
		/// </summary>
		public string KeyToStringID(string strKey)
		{
			string KeyToStringIDRet = string.Empty;
			if (strKey.Length > 2)
			{
				KeyToStringIDRet = strKey.Substring(2);
			}
			return KeyToStringIDRet;
		}

		private void Localize()
		{
			this.Text = "da_Configure";
		}
		/// <summary>
		/// Acts only on a right-click with a selected row, and the menu always refers to the
		/// selected row, not the clicked one. Opening the engine connection, including the admin
		/// password check, must succeed before any menu appears. A failure returns silently after
		/// the check's own message.
		/// </summary>
		private void lstCompanies_MouseUp(Object eventSender, MouseEventArgs eventArgs)
		{
			if (eventArgs.Button == MouseButtons.Right)
			{
				//Selected and right clicked
				if (lstCompanies.SelectedRows.Count > 0)
				{
					string analyticsServer = null;
					string eAnalyticsDatabase = null;
					string schemaVersion = null;

					PopupMenu menu = null;
					menu = new PopupMenu();
					string MnuAction = null;

					var clickedRow = lstCompanies.GetRowAt(eventArgs.Y);

					if (clickedRow != null)
					{

						analyticsServer = lstCompanies.SelectedRows[0].Fields[COL_ANALYTICS_SERVER].Text;
						eAnalyticsDatabase = lstCompanies.SelectedRows[0].Fields[COL_ANALYTICS_DATABASE].Text;
						schemaVersion = lstCompanies.SelectedRows[0].Fields[COL_COMPANYVERSION].Text;

						menu.Init(lstCompanies);

						if (!EstablishDGClientConnection())
						{
							return;
						}

						// The procedure probe runs in the company database; the previous database
						// is restored even if the probe throws.
						string dbBeforeCheck = Connection.ChangeDatabase(this._strDatabase);
						bool proceduresDefined;
						try
						{
							// connectionEstablished is true so the probe does not open the engine
							// connection a second time.
							proceduresDefined = DealerConnectionProceduresDefined(false, true);
						}
						finally
						{
							if (!string.IsNullOrWhiteSpace(dbBeforeCheck))
							{
								Connection.ChangeDatabase(dbBeforeCheck);
							}
						}
						if(proceduresDefined)
						{
							menu.AddPopUpItem("Edit dealer connection settings", "evc");
						}

						// Both analytics columns empty offers configuration. Any value in either
						// one offers the maintenance actions instead.
						if (analyticsServer.Length == 0 &&
							eAnalyticsDatabase.Length == 0)
						{
							menu.AddPopUpItem("Configure Digital Analytics", "cda");
						}
						else
						{
							menu.AddPopUpItem("Deconfigure Digital Analytics", "dda");
							menu.AddPopUpItem("Reset Digital Analytics Data", "rad");
							menu.AddPopUpItem("Reset e-automate Database Elements", "rea");
							menu.AddPopUpItem("Clear Work In Progress", "wip");
							menu.AddPopUpItem("Edit Data Process Service Parameters", "eDPSP");
						}

						if(menu.Count > 0)
						{
							MnuAction = menu.ShowPopupMenuAndReturnKey(eventArgs.X, eventArgs.Y);
						}

						// An empty key means the menu was dismissed. A null key, from an empty
						// menu, falls to the default case.
						switch (MnuAction)
						{
								// The second element of a string is the tag to execute

								//User has hit ESC
							case "":
								break;

							case "evc":
								{
									string zAuthToken;
									string zAuthPassword;
									string zAuthURL;
									// Reads the stored URL, token and password first, so the
									// editor opens pre-filled.
									GetDealerConnectionSettings(out zAuthToken, out zAuthPassword, out zAuthURL);
									frmVC.Init(ref zAuthToken, ref zAuthPassword, ref zAuthURL, this.Icon);
									break;
								}

							case "cda":
								try
								{
									ConfigureDigitalAnalyticsDatabase(schemaVersion);
								}
								catch (Exception ex)
								{
									ErrMod.DisplayError(ex);
								}
								break;

							case "dda":
								try
								{
									if (DGMessagebox.Show(
										"Are you certain you wish to deconfigure Digital Analytics?",
										"Digital Anlaytics: " + Common.ExecutingAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
									{
										DeconfigureDigitalAnalyticsDatabase();
									}
								}
								catch (Exception ex)
								{
									ErrMod.DisplayError(ex);
								}
								break;

							case "rad":
								try
								{
									if (DGMessagebox.Show(
										"This operation will clear all analytics data." + Environment.NewLine + Environment.NewLine +
										"Are you certain you wish to reset/clear all Digital Analytics data?",
										"Digital Anlaytics: " + Common.ExecutingAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
									{
										ResetDigitalAnalyticsDatabase();
									}
								}
								catch (Exception ex)
								{
									ErrMod.DisplayError(ex);
								}
								break;

							case "rea":
								try
								{
									if (DGMessagebox.Show(
										"Are you certain you wish to reset the Digital Analytics elements in the e-automate database?",
										"Digital Anlaytics: " + Common.ExecutingAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
									{
										ResetEAutomateDatabase();
									}
								}
								catch (Exception ex)
								{
									ErrMod.DisplayError(ex);
								}
								break;

							// Unlike the analytics actions above, these two run without a local
							// catch, so their exceptions leave the event handler.
							case "wip":
								ResetWorkInProgress();
								break;

							case "eDPSP":
								EditDataProcessServiceParameters();
								break;

							default:
								MessageBox.Show("Unexpected menu selection <" + MnuAction + ">", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
								break;

						}
					}
				}
			}
		}

		/// <summary>
		/// Looks the company up in the loaded list, case-insensitively, to get its schema version.
		/// The loop stops at the first match because schemaVersion becomes non-null. It then reads
		/// CoCompanies from the current database, so the connection must already be on the system
		/// database. It returns true only when AnalyticsDatabase is non-null and non-empty.
		/// </summary>
		public bool AnalyticsIsConfiguredFor(string companyID, out string schemaVersion)
		{
			bool companyFound = false;
			bool result = false;

			string s_UId = companyID.ToUpper();

			schemaVersion = null;

			for (int RowIndex = 0; RowIndex < lstCompanies.Rows.Count && schemaVersion == null; RowIndex++)
			{
				ListRow companyRow = lstCompanies.Rows[RowIndex];
				if (companyRow.Fields[COL_COMPANYID].Text.ToUpper() == s_UId)
				{
					companyFound = true;
					schemaVersion = companyRow.Fields[COL_COMPANYVERSION].Text;
				}
			}

			if (!companyFound)
			{
				throw new ApplicationException("Company [" + companyID + "] is not defined!");
			}

			if (schemaVersion == null)
			{
				throw new ApplicationException("Unexpected: No schema version for company [" + companyID + "]!");
			}

			Results rs;
			SQLString query = new SQLString(
				@"SELECT CompanyName, DBName, AnalyticsServer, AnalyticsDatabase FROM CoCompanies WHERE CompanyID="
				+ Basic.SQLQuotedString(companyID));
			if (Connection.ExecuteSQLStringWithRs(query, out rs))
			{
				result = !rs.FieldValueIsNull("AnalyticsDatabase")
					&& rs.FieldValueString("AnalyticsDatabase").Length > 0;
				Connection.CloseResults(rs);
			}
			else
			{
				throw new ApplicationException("Unexpected: Company [" + companyID + "] record not found!");
			}

			return result;
		}

		/// <summary>
		/// Menu entry point: configures the selected company with interactive connection handling.
		/// </summary>
		private void ConfigureDigitalAnalyticsDatabase(string schemaVersion)
		{
			string zCompanyID = this._strCompanyID;
			string zDatabaseName = this._strDatabase;

			ConfigureDigitalAnalyticsDatabase(schemaVersion, zCompanyID, zDatabaseName, false);
		}

		/// <summary>
		/// Sequence: pick the analytics server and connect to its master database. Create remote
		/// logins when the server differs, then create the analytics database. Reconnect to the
		/// company database and install the live schema, views, dealer procedures and reports.
		/// Finally record the server and database in CoCompanies. On failure it drops only what it
		/// created, restores the company connection and rethrows. It returns false when the server
		/// dialog is cancelled.
		/// </summary>
		public bool ConfigureDigitalAnalyticsDatabase(string schemaVersion, string companyID, string eaDatabase, bool fromCommandLine)
		{
			bool configured = false;

			string eaSqlServer = Common.SqlServerName;
			string aiSql = eaSqlServer;
			// The analytics database name is always derived, e.g. company database "Co1" gives
			// "Co1Analytics".
			string aiDatabase = eaDatabase + "Analytics";
			string sql = null;
			bool database_created = false;
			bool connectedToCompanyDB = false;

			// added to avoid exceptions in catch block (in case we don't set it to true before the exception)
			bool m_bNewConn = false;

			// Runs before the try, so a failure here propagates with nothing yet to roll back.
			Startup.EnsureMinimalSchemaVersion(schemaVersion, eaSqlServer, aiSql);

			//determinr location of the analytics database
			aiSql = frmAnalyticsServer.Initialize(Icon, eaSqlServer, eaDatabase, aiDatabase);

			//do not process if we got cancelled from the form
			if (aiSql != null)
			{
				Application.UseWaitCursor = true;
				try
				{
					// if this call is from our command line, we're already set
					if (fromCommandLine)
					{
						connectedToCompanyDB = true;
					}
					else
					{
						// From the command line the caller has already opened the engine
						// connection, so the password prompt and compatibility check are skipped.
						connectedToCompanyDB = EstablishDGClientConnection();
						if(!connectedToCompanyDB)
							throw new ApplicationException("Could not establish e-automate database connection!");
					}

					// connect to the remote master db
					Connection.OpenConnection(aiSql, Common.MasterDatabaseName, "UseWA", "", Common.ExecutingAppName);

					// Records whether the open connection is on a different server. Rollback uses
					// it to decide which server to reconnect to.
					m_bNewConn = aiSql != eaSqlServer;


					//-------------------------------
					//grab the number of fiscal periods (in case we're creating the Analytics database new)
					//-------------------------------
					int s_iFiscalPeriodCount = Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM " + Common.CompanyDatabase + ".dbo.CoPostPeriods");


					// check for the logins
					//    we will need to create a sql command string
					//    because we are now in the master database, we cannot use
					//    stored proc calls
					// grab the original password and use it for both new user accounts
					if (aiSql != eaSqlServer)
					{
						string m_sSrcPwd = "";
						string sIntegPwdDesc = "";
						string sUserPassExec = null;
						string sUserPassRead = null;


						// The two connection-info strings become the plain inputs for the exec and
						// read login passwords via SimpleCrypt, keyed by the UnMangle result.
						DGClient.Instance.Connection.GetInfo(ref m_sSrcPwd, ref sIntegPwdDesc);

						sUserPassExec = Legacy.SimpleCrypt(Common.CurrentEncType, m_sSrcPwd, Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false);
						sUserPassRead = Legacy.SimpleCrypt(Common.CurrentEncType, sIntegPwdDesc, Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false);

						// our execution account
						sql = "IF NOT EXISTS (SELECT name FROM syslogins WHERE name LIKE '" + Common.DEFAULTSQLEXECUSERNAME + "') " + Environment.NewLine +
							   "\tEXEC sp_addlogin " + Basic.SQLQuotedString(Common.DEFAULTSQLEXECUSERNAME) + ", " + Basic.SQLQuotedString(sUserPassExec);
						// Each login is created only when no syslogins entry matches the name, so
						// re-running does not fail on existing logins.
						Connection.Execute(sql);

						// our read account
						sql = "IF NOT EXISTS (SELECT name FROM syslogins WHERE name LIKE '" + Common.DEFAULTSQLREADUSERNAME + "') " + Environment.NewLine +
							   "\tEXEC sp_addlogin " + Basic.SQLQuotedString(Common.DEFAULTSQLREADUSERNAME) + ", " + Basic.SQLQuotedString(sUserPassRead);
						Connection.Execute(sql);
					}


					//-------------------------------
					//build Analytics database on remote server
					//-------------------------------
					_bAnalyticsDatabaseCreated = false;
					try
					{
						ActuallyCreateDigitalAnalyticsDatabase(aiSql, aiDatabase, s_iFiscalPeriodCount);
					}
					finally
					{
						// Copied in finally so the flag is captured even when creation throws,
						// which is the case the catch below needs.
						database_created = _bAnalyticsDatabaseCreated;
					}

					// Open the database so we can install the schema
					//  new/added logins were not immediately viewable for the connection
					//  so we now close the master connection and reopen the
					//  company database on the original server
					if (aiSql != eaSqlServer)
					{
						//-------------------------------------
						//reopen the company database and install the schema
						//-------------------------------------
						Connection.CloseConnections();
                        Connection.OpenConnection(Common.SqlServerName, Common.CompanyDatabase, "UseWA", "", Common.ExecutingAppName);

						m_bNewConn = false;
					}
					else
					{
						Connection.ChangeDatabase(Common.CompanyDatabase);
					}


					//-----------------------------
					//First remove any existing live analytics schema
					//-----------------------------
					ExecuteResourceScript("RemoveLiveAnalyticsSchema.sql", "live analytics schema/reports", "remove");

					//-----------------------------
					//then create the live analytics schema
					//-----------------------------
					ExecuteResourceScriptWithSubstitutions("InstallLiveAnalyticsSchema.sql", "live database schema", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);

					//-----------------------------
					//install Analytics e-views
					//-----------------------------
					ExecuteResourceScriptWithSubstitutions("InstallAnalyticsEViews.sql", "Digital Analytics e-views", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);

					//-----------------------------
					//install the dealer connection procedures
					//if they are not defined yet
					//-----------------------------
					if(! DealerConnectionProceduresDefined(fromCommandLine))
					{
                       
						ExecuteResourceScriptWithSubstitutions("Co_GetVendorConnectorAuth.sql", "live database schema", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);

						ExecuteResourceScriptWithSubstitutions("Co_SetVendorConnectorAuth.sql", "live database schema", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);
					}


					//-----------------------------
					//install the live analytics .net report definitions
					//-----------------------------
					this.ExecuteResourceScript("InstallLiveAnalyticsReportsNet.sql", "live database.Net reports", "define");

					// the original version allowed the network admin to specify an alternate SQL; but the newer
					// implementation (>v6.x) does not allow for recording an alternate SQL server.
					//   In this case, we need to go back to our original host: eaSQLServer
					//      to record the Analytics Server and Analytics Database entries
					// change to the master database, for the SQL connection call for
					// sp to potentially change our password
					Connection.ChangeDatabase(Common.MasterDatabaseName);

					// redo our original host connection
					Connection.CloseConnections();
					// The system database is reopened on the company server before CoCompanies is
					// updated, because the analytics entries are kept there.
					Connection.OpenConnection(Common.SqlServerName, Common.SystemDatabaseName, "UseWA", "", Common.ExecutingAppName);

					CompanyUpdateUtils.UpdateAnalyticsInfo(companyID, aiSql, aiDatabase);

					// successfully completed
					configured = true;

					// Reloading shows the new analytics columns and switches the row's menu to the
					// maintenance actions.
					ShowCompanyList();
				}
				catch (Exception ex)
				{
					// roll back any pieces we created or executed
					configured = false;
					try
					{
						// True once ActuallyCreateDigitalAnalyticsDatabase has created the database. An
						// analytics database that already existed makes that method throw before
						// this is set, so such a database is never dropped here.
						if (database_created)
						{
							// if it's local, or on a remote, we need slightly different handling
							sql = "IF EXISTS (SELECT name FROM dbo.sysdatabases WHERE name = " + Basic.SQLQuotedString(aiDatabase) + ") " + Environment.NewLine +
								  "   DROP DATABASE " + aiDatabase;
							// A remote server also had its two logins created here, so the
							// rollback script drops them with the database.
							if (aiSql != eaSqlServer)
							{
								sql += Environment.NewLine +
										"IF EXISTS (SELECT name FROM syslogins WHERE name LIKE '" + Common.DEFAULTSQLEXECUSERNAME + "') " + Environment.NewLine +
										"   EXEC sp_droplogin " + Common.DEFAULTSQLEXECUSERNAME + Environment.NewLine +
										"IF EXISTS (SELECT name FROM syslogins WHERE name LIKE '" + Common.DEFAULTSQLREADUSERNAME + "') " + Environment.NewLine +
										"   EXEC sp_droplogin " + Common.DEFAULTSQLREADUSERNAME;

								// open the master database in case we haven't rolled back the new connection yet
								if (!m_bNewConn)
								{
									Connection.CloseConnections();
									Connection.OpenConnection(aiSql, Common.MasterDatabaseName, "UseWA", "", Common.ExecutingAppName);
								}

							}
							else // in case we did start a new master connection earlier
							{
								Connection.ChangeDatabase(Common.MasterDatabaseName);
							}

							//drop the database code
							Connection.Execute(sql);

							//now open the enterprise database
							if (aiSql != eaSqlServer)
							{
								// redo our original host connection
								Connection.CloseConnections();
								Connection.OpenConnection(eaSqlServer, Common.SystemDatabaseName, "UseWA", "", Common.ExecutingAppName);
							}
							Connection.ChangeDatabase(Common.CompanyDatabase);


							//remove the live schema
							this.ExecuteResourceScript("RemoveLiveAnalyticsSchema.sql", "live analytics schema", "remove");

						}

						//now open the enterprise database if the new database was open
						if (m_bNewConn)
						{
							// redo our original host connection
							Connection.CloseConnections();
							Connection.OpenConnection(Common.SqlServerName, Common.SystemDatabaseName, "UseWA", "", Common.ExecutingAppName);
							m_bNewConn = false;
						}
						else if (connectedToCompanyDB)
						{
							Connection.ChangeDatabase(Common.SystemDatabaseName);
						}
					}
					catch (Exception ex1)
					{
						// A failure during rollback wraps both messages, with the original
						// exception as the inner exception. Otherwise the original exception is
						// reissued below.
						throw new ApplicationException("Exception (" + ex1.Message + ") recovering from exception(" + ex.Message + ")!", ex);
					}
					throw DG.Exceptions.Utils.ReissuedException(ex);
				}
				finally
				{
					Application.UseWaitCursor = false;
				}
			}
			else if(fromCommandLine)
			{
				System.Windows.Forms.MessageBox.Show("Configuration canceled." + Environment.NewLine + Environment.NewLine +
					"You will need to execute the da_Configure utility manually.",
					Application.ProductName,System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
			return configured;
		}

		/// <summary>
		/// Sets RECOVERY SIMPLE through prepared placeholders, e.g. "Co1Analytics" gives ALTER
		/// DATABASE Co1Analytics SET RECOVERY SIMPLE.
		/// </summary>
		private void SetDBOptions(string sDatabase)
		{
			SQLString sql = new SQLString();
			sql.Append("ALTER DATABASE [@Database] SET [@Option] [@Value]");
			sql.ResetParams();
			sql.addPreparedString("@Database", Basic.PrepareStringSQL(sDatabase));
			sql.addPreparedString("@Option", "RECOVERY");
			sql.addPreparedString("@Value", "SIMPLE");
			Connection.ExecuteSQLString(sql);
		}

		/// <summary>
		/// Expects to be connected to master on aiServer. It refuses a name already in sysdatabases
		/// before touching the creation flag, so an existing database is never reported as created.
		/// After CREATE DATABASE the connection moves into the new database. There it sets the
		/// recovery model, adds the exec user as db_owner and the read user as db_datareader, and
		/// installs the analytics schema. It returns true; every failure throws.
		/// </summary>
		private bool ActuallyCreateDigitalAnalyticsDatabase(string aiServer, string aiDatabase, int fiscalPeriodCount)
		{
			bool success = false;
			Results rs;
			Connection.ExecuteSQLStringWithRs(new SQLString("SELECT COUNT(*) FROM sysdatabases WHERE name=" + Basic.SQLQuotedString(aiDatabase)), out rs);
			if(rs.FieldValueInt(0) > 0)
			{
				throw new ApplicationException("Cannot configure Digital Analytics for the selected database!" + Environment.NewLine + 
					"A database named [" + aiDatabase + "] already exists on SQL Srver [" + aiServer + "]!");
			}
			Connection.CloseResults(rs);

			try
			{
				// Any CREATE failure is rethrown as an InformationalException with the original as
				// the inner exception. The flag stays false, so no rollback drops a database this
				// call did not create.
				Connection.Execute("CREATE DATABASE " + aiDatabase);
				success = true;
				_bAnalyticsDatabaseCreated = true;
			}
			catch (Exception ex)
			{
				//The database might exist (dbsize>=1 or sysdatabase=1)
				throw new InformationalException("Database could not be created.  Ensure that you have sufficient disk space on the " +
						"destination drives, that the destination paths exist, and that the data and log devices do not already exist.  " +
						"If there is insufficient disk space, you will need to manually delete the data and/or log device files before " +
						"attempting to re-create the database.", ex);
			}

			// Once we have the new DB, connect over
			Connection.OpenConnection(aiServer, aiDatabase, "UseWA", "", Common.ExecutingAppName);

			// Set a database property (for file size constraints)
			SetDBOptions(aiDatabase) ;

            Connection.Execute("sp_adduser " + Common.DEFAULTSQLEXECUSERNAME);
			Connection.Execute("sp_defaultdb " + Common.DEFAULTSQLEXECUSERNAME + ", " + aiDatabase);

			Connection.Execute("sp_adduser " + Common.DEFAULTSQLREADUSERNAME);
			Connection.Execute("sp_defaultdb " + Common.DEFAULTSQLREADUSERNAME + ", " + aiDatabase);

			Connection.Execute("EXEC sp_addrolemember N'db_owner', N'" + Common.DEFAULTSQLEXECUSERNAME + "'");
			Connection.Execute("EXEC sp_addrolemember N'db_datareader', N'" + Common.DEFAULTSQLREADUSERNAME + "'");

			// Replaces [FiscalPeriodCount] in the schema script with the count read from the
			// company's CoPostPeriods.
			this.ExecuteResourceScriptWithSubstitution("InstallAnalyticsSchema.sql", "analytics schema", "install", "[FiscalPeriodCount]", fiscalPeriodCount.ToString());

			return success;
		}

		/// <summary>
		/// Connects to master on the stored analytics server, or the company server when that
		/// column is blank. It drops the derived analytics database if present, then removes the
		/// live schema from the company database and clears the CoCompanies entries. Declining to
		/// kill connections stops everything after that point, leaving schema and entries intact.
		/// Errors are reissued with a "De-configure" label.
		/// </summary>
		private void DeconfigureDigitalAnalyticsDatabase()
		{
			string sCompanyID = this._strCompanyID;

			string sEA_SQLServer = Common.SqlServerName;
			string sEA_Database = this._strDatabase;

			string s_SQL_Server = lstCompanies.SelectedRows[0].Fields[COL_ANALYTICS_SERVER].Text.Trim();
			if (s_SQL_Server.Length == 0)
			{
				s_SQL_Server = sEA_SQLServer;
			}
			// The database dropped is the derived name, not the value stored in the analytics
			// database column.
			string eAnalyticsDatabase = sEA_Database + "Analytics";

			// set to false when the user declines to terminate the open connections
			bool bCompanyConnection = true;

			Application.UseWaitCursor = true;
			try
			{
				//set our new DG database, since we're now using
				//a potentially new host and the updated stored procedures
				//will then have access to the right database
				if (!EstablishDGClientConnection())
				{
					throw new ApplicationException("Could not establish e-automate database connection!");
				}

				Connection.OpenConnection(s_SQL_Server, Common.MasterDatabaseName, "UseWA", "", Common.ExecutingAppName);

				//-------------------
				//Delete the analytics database
				//-------------------
				if (Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM sys.databases WHERE name=" + Basic.SQLQuotedString(eAnalyticsDatabase)) > 0)
				{

					// if this replicator connected to a different host, force the issue and take down users
					CompanyDBUtils.SQLConnectionInfo[] connInfos = CompanyDBUtils.GetCurrentConnections(eAnalyticsDatabase);
					if (connInfos.Length > 0)
					{
						StringBuilder sb = new StringBuilder();
						StringBuilder sb2 = new StringBuilder();
						foreach (CompanyDBUtils.SQLConnectionInfo inf in connInfos)
						{
							sb.Append(inf.HostName);
							sb.Append(Environment.NewLine);
						}

						sb2.Append("The following client machines are logged into the '");
						sb2.Append(_strCompanyID);
						sb2.Append("' analytics database:");
						sb2.Append(Environment.NewLine);
						sb2.Append(Environment.NewLine);
						sb2.Append(sb.ToString());
						sb2.Append(Environment.NewLine);
						sb2.Append(Environment.NewLine);
						sb2.Append("Do you want to terminate these connections and continue?");


						if (DGMessagebox.Show(this, sb2.ToString(),
							"Attention",
							MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							bCompanyConnection = false;
						}
						else
						{
							CompanyDBUtils.KillAllConnectionsToDatabase(eAnalyticsDatabase);
						}
					}

					if (bCompanyConnection)
					{
						// we know we can attempt to open it once
						Connection.Execute("DROP DATABASE " + eAnalyticsDatabase);
					}
				}

				//open the DG database for the parts that need to
				//be locked down again
				if (bCompanyConnection)
				{

					Connection.CloseConnections();
                    Connection.OpenConnection(Common.SqlServerName, Common.CompanyDatabase, "UseWA", "", Common.ExecutingAppName);

					//-----------------------------
					//remove any live analytics schema
					//-----------------------------
					this.ExecuteResourceScript("RemoveLiveAnalyticsSchema.sql", "live analytics schema/reports", "remove");

					//-------------------------------------
					//Now clean up the server's entry in the system database
					//-------------------------------------
					Connection.ChangeDatabase(Common.SystemDatabaseName);
					// Passing nulls clears both analytics columns, which restores the configure
					// menu item for this company.
					CompanyUpdateUtils.UpdateAnalyticsInfo(sCompanyID, null, null);

					ShowCompanyList();
				}
				return;
			}
			catch (Exception ex)
			{
				throw DG.Exceptions.Utils.ReissuedException(ex, "De-configure Digital Analytics");
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}//Method  DeconfigureDigitalAnalyticsDatabase


		/// <summary>
		/// Rebuilds the analytics database from scratch on the company's own server, ignoring any
		/// stored analytics server. The fiscal period count is re-read, and connected hosts are
		/// listed and killed only with consent. The database is then dropped and recreated through
		/// ActuallyCreateDigitalAnalyticsDatabase. Finally the system database is reopened.
		/// </summary>
		private void ResetDigitalAnalyticsDatabase()
		{
			string sCompanyID = this._strCompanyID;
			string sEA_SQLServer = Common.SqlServerName;
			string sEA_Database = this._strDatabase;

			bool bCompanyConnection = true;

			Application.UseWaitCursor = true;
			try
			{
				//set our new DG database, since we're now using
				//a potentially new host and the updated stored procedures
				//will then have access to the right database
				if (!EstablishDGClientConnection())
				{
					throw new ApplicationException("Could not establish e-automate database connection!");
				}

				Connection.OpenConnection(sEA_SQLServer, Common.MasterDatabaseName, "UseWA", "", Common.ExecutingAppName);

				//-------------------
				//grab the number of fiscal periods for the recreated database
				//-------------------
				int s_iFiscalPeriodCount = Connection.GetSingleDBValueInt("SELECT COUNT(*) FROM " + Common.CompanyDatabase + ".dbo.CoPostPeriods");

				// if this replicator connected to a different host, force the issue and take down users
				CompanyDBUtils.SQLConnectionInfo[] connInfos = CompanyDBUtils.GetCurrentConnections(sEA_Database + "Analytics");
				bool abortProcess = false;
				if (connInfos.Length > 0)
				{
					StringBuilder hostNames = new StringBuilder();
					StringBuilder msgTxtBegin = new StringBuilder();
					foreach (CompanyDBUtils.SQLConnectionInfo inf in connInfos)
					{
						hostNames.Append(inf.HostName);
						hostNames.Append(Environment.NewLine);
					}

					msgTxtBegin.Append("The following client machines are logged into the '");
					msgTxtBegin.Append(_strCompanyID);
					msgTxtBegin.Append("' analytics database:");
					msgTxtBegin.Append(Environment.NewLine);
					msgTxtBegin.Append(Environment.NewLine);
					msgTxtBegin.Append(hostNames.ToString());
					msgTxtBegin.Append(Environment.NewLine);
					msgTxtBegin.Append(Environment.NewLine);
					msgTxtBegin.Append("Do you want to terminate these connections and continue?");


					if (DGMessagebox.Show(this, msgTxtBegin.ToString(),
						"Attention",
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						abortProcess = true;
					}
					else {
						CompanyDBUtils.KillAllConnectionsToDatabase(sEA_Database + "Analytics");
					}
				}
				if (!abortProcess)
				{
					// we know we can attempt to open it once
					Connection.Execute("DROP DATABASE " + sEA_Database + "Analytics");
					// This leaves the connection inside the new analytics database, which is why
					// the system database is reopened next.
					ActuallyCreateDigitalAnalyticsDatabase(sEA_SQLServer, sEA_Database + "Analytics", s_iFiscalPeriodCount);

					//open the DG database for the parts that need to
					//be locked down again
					if (bCompanyConnection)
					{
						Connection.ChangeDatabase(Common.MasterDatabaseName);
						Connection.CloseConnections();
						Connection.OpenConnection(Common.SqlServerName, Common.SystemDatabaseName, "UseWA", "", Common.ExecutingAppName);
					}
				}
				return;
			}
			catch (Exception ex)
			{
				throw DG.Exceptions.Utils.ReissuedException(ex, "Resetting Digital Analytics");
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}//Method  ResetDigitalAnalyticsDatabase

		/// <summary>
		/// Reinstalls only the company-side objects: live schema, views and report definitions. The
		/// analytics database and the dealer procedures are left untouched.
		/// </summary>
		private void ResetEAutomateDatabase()
		{
			string eaSqlServer = Common.SqlServerName;
			string eaDatabase = this._strDatabase;

			// now always computed
			string aiDatabase = eaDatabase + "Analytics";


			//Link the Mouse to the wait cursor (since we will have two cursor movements)
			Application.UseWaitCursor = true;
			try
			{
				if (!EstablishDGClientConnection())
				{
					throw new ApplicationException("Could not establish e-automate database connection!");
				}

				//Remove any existing schema
				Connection.OpenConnection(Common.SqlServerName, Common.CompanyDatabase, "UseWA", "", Common.ExecutingAppName);

				this.ExecuteResourceScript("RemoveLiveAnalyticsSchema.sql", "live analytics schema/reports", "remove");

				//-----------------------------
				//then create the live analytics schema
				//-----------------------------
				ExecuteResourceScriptWithSubstitutions("InstallLiveAnalyticsSchema.sql", "live database schema", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);

				//-----------------------------
				//install Analytics e-views
				//-----------------------------
				ExecuteResourceScriptWithSubstitutions("InstallAnalyticsEViews.sql", "Digital Analytics e-views", "install", "[AnalyticsDBName]", aiDatabase, "[CompanyDBName]", eaDatabase);

				//-----------------------------
				//install the live analytics .net report definitions
				//-----------------------------
				this.ExecuteResourceScript("InstallLiveAnalyticsReportsNet.sql", "live database.Net reports", "define");

				return;
			}
			catch (Exception ex)
			{
				throw DG.Exceptions.Utils.ReissuedException(ex, "Reset e-automate database");
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}//Method  ResetEAutomateDatabase

		/// <summary>
		/// Opens the derived analytics database on the company server and reads the
		/// aidWorkInProgress marker. If the marker exists and the user confirms, the table is
		/// truncated. Answering No returns without any message.
		/// </summary>
		private void ResetWorkInProgress()
		{
			string sCompanyID = this._strCompanyID;
			string sEA_SQLServer = Common.SqlServerName;
			string sEA_Database = this._strDatabase;

			string s_SQL_Server = sEA_SQLServer;
			string eAnalyticsDatabase = sEA_Database + "Analytics";

			if (!EstablishDGClientConnection())
			{
				throw new ApplicationException("Could not establish e-automate database connection!");
			}

			//-------------------
			//Open the analytics database
			//-------------------
			Connection.CloseConnections();
			Connection.OpenConnection(s_SQL_Server, eAnalyticsDatabase, "UseWA", "", Common.ExecutingAppName);

			//-------------------------------------
			//clear Work In Progress information
			//-------------------------------------
			Results rs;
			// A true result is taken to mean a row is present; its first row supplies the start
			// time and user shown in the prompt.
			if (Connection.ExecuteSQLStringWithRs(new SQLString("SELECT UserName, Initiated FROM aidWorkInProgress"), out rs))
			{

				string msgText = "Analytics data processing was started at " +
									rs.FieldValueDateTime("Initiated").ToString("h:mm tt dd-MMM-yyyy HH:mm") +
									" by " + rs.FieldValueString("UserName") + "." + Environment.NewLine +
									"This state should NOT be changed unless the data process is no longer running!" + Environment.NewLine + Environment.NewLine +
									"Are you certain you wish to clear this status?";

				if (DGMessagebox.Show(this,
					msgText,
					"Attention",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{

					Connection.ExecuteSQLString(new SQLString("TRUNCATE TABLE aidWorkInProgress"));

					DGMessagebox.Show(this, "Analytics Work In Progress status has been cleared.", "Attention", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			}
			else
			{

				DGMessagebox.Show(this, "Analytics is not currently marked as Work In Progress.", "Attention", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			return;

		}//Method  ResetWorkInProgress

		/// <summary>
		/// Edits the data process service config that sits beside this executable. The file must
		/// have a configuration root with appSettings and an ExeConfig/Lines element containing
		/// children. The dialog edits the document in place and reports changes; only then is the
		/// file saved and a running service restarted. Every exception, including one during
		/// restart after saving, produces the same "mal-formed config" message.
		/// </summary>
		private void EditDataProcessServiceParameters()
		{
			string sEAConfigPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\da_DataProcessService.exe.config";
			if (File.Exists(sEAConfigPath))
			{

				XmlDocument xmlEADoc = null;
				XmlNode xmlEARoot_Node = null;
				XmlNode xmlappSettings_Node = null;
				XmlNode xmlLines_Node = null;
				xmlEADoc = new XmlDocument();
				// A null resolver stops the document from fetching external DTDs or entities while
				// loading.
				xmlEADoc.XmlResolver = null;
				try
				{
					xmlEADoc.Load(sEAConfigPath);
					xmlEARoot_Node = xmlEADoc.DocumentElement;
					if (xmlEARoot_Node == null)
					{
						throw new ApplicationException("No root tag found");
					}

					// test for the existence of the appRootDir
					if (xmlEARoot_Node.Name != "configuration")
					{
						throw new ApplicationException("Root node of the config file is not 'configuration'");
					}

					xmlappSettings_Node = xmlEARoot_Node["appSettings"];
					if (xmlappSettings_Node == null)
					{
						throw new ApplicationException("Could not Find the 'appSettings' Tag");
					}

					XmlElement xmlExeConfig_Node = xmlEARoot_Node["ExeConfig"];
					if (xmlExeConfig_Node == null)
					{
						throw new ApplicationException("Could not find 'ExeConfig' tag");
					}

					xmlLines_Node = xmlExeConfig_Node["Lines"];
					if (xmlLines_Node == null)
					{
						throw new ApplicationException("Could not find the 'Lines' tag");
					}

					if (!xmlLines_Node.HasChildNodes)
					{
						throw new ApplicationException("There are no tags within the 'ExeConfig/Lines' tag");
					}

					bool changesMade = frmServiceConfigSettings.ServiceConfigSettingsChanged(xmlEADoc, xmlappSettings_Node, xmlLines_Node, this.Icon);
					if (changesMade) { xmlEADoc.Save(sEAConfigPath); }

					if (changesMade)
					{
						// The service is matched by exact service name; when none matches, the new
						// settings simply wait for the next start.
						ServiceController[] dgServices = ServiceController.GetServices();
						ServiceController dtaService = null;

						foreach (ServiceController service in dgServices)
						{
							if (service.ServiceName == "da_DataProcessService")
							{
								dtaService = service;
							}
						}

						if (dtaService == null)
						{
							DGMessagebox.Show(this, "The Digital Analytics Data Process Service is not currently loaded;" + Environment.NewLine +
								"the updated configuration will be used when the service is loaded and started.", "Digital Analytics",
								MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else if (dtaService.Status == ServiceControllerStatus.Running)
						{
							//restart the service so it picks up the new values
							dtaService.Stop();
							// WaitForStatus without a timeout blocks until the service reports
							// Stopped.
							dtaService.WaitForStatus(ServiceControllerStatus.Stopped);
							dtaService.Start();

							DGMessagebox.Show(this, "The Digital Analytics Data Process Service has been restarted with the new configuraiton values.", "Digital Analytics",
								MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						else
						{
							DGMessagebox.Show(this, "The Digital Analytics Data Process Service is currently stopped;" + Environment.NewLine +
								"the updated configuration will be used when the service is next started.", "Digital Analytics",
								MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
					}
				}
				catch (Exception ex)
				{
					DGMessagebox.Show(this, "Excepton: " + ex.Message + "; may be a mal-formed config file!", "Edit Failed",
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}

			}
			else
			{
				DGMessagebox.Show(this, "Could not locate the Data Process Service config file!", "Attention",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return;
		}//Method EditDataProcessServiceParameters


		/// <summary>
		/// Two gates before the engine connection opens. The selected company must pass the version
		/// compatibility check, run in its own database with the previous database restored. Then
		/// the password check must pass, after which the engine opens as "admin" with the password
		/// handed back. Incompatibility shows a message and returns false; other exceptions from
		/// the check propagate.
		/// </summary>
		private bool EstablishDGClientConnection()
		{
			// reset the connection to the proper company
			string dbBeforeChange = string.Empty;

			try
			{
				// set the current database so eServiceRequest can update the system db
				dbBeforeChange = Connection.ChangeDatabase(this._strDatabase);

				// have all parts ready
				string sConnStr = Connection.GetInstance().GetConnectionString();

				new VersionCompatibility(
					AppName.e_Configure,
					sConnStr).EnsureCompanyCompatibility(Common.ExecutingAppVersion);

			}
			catch (VersionCompatibilityException vEx)
			{
				DGMessagebox.Show(this, vEx.Message, Common.ExecutingAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			finally
			{
				if (!string.IsNullOrWhiteSpace(dbBeforeChange))
				{
					Connection.ChangeDatabase(dbBeforeChange);

				}
			}

			bool bReturn = false;
			// Passed as bGetPassword, so a password cached for this database is returned and used
			// to open the connection.
			bool bManualChange = true;
			string sPassword = string.Empty;


			if (CheckPassword(ref sPassword, ref bManualChange))
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					// For companies below version 6, CheckPassword never fills the password, so an
					// empty one is passed here.
					bReturn = Startup.g_eAutoEngine.OpenConnection(
									Common.SqlServerName, this._strCompanyID, "admin", sPassword, 0,
									0, Common.DGServer,
									Common.DGServerPort, Basic.IDNull,
									"");
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// ExecuteResourceScript
		///   a function that adds the additional lines needed
		///  to locate a resource script
		/// </summary>
		/// <param name="resourceScriptName"></param>
		/// <param name="resourceScriptTitle"></param>
		/// <param name="resourceAction"></param>
		private void ExecuteResourceScript(string resourceScriptName, string resourceScriptTitle, string resourceAction)
		{
			// Null oldText skips the replacement step.
			this.ExecuteResourceScriptWithSubstitution(resourceScriptName, resourceScriptTitle, resourceAction, null, null);
		}


		/// <summary>
		/// ExecuteResourceScriptWithSubstitution
		///   a function that adds the additional lines needed
		///  to locate a resource script
		/// </summary>
		/// <param name="resourceScriptName"></param>
		/// <param name="resourceScriptTitle"></param>
		/// <param name="resourceAction"></param>
		/// <param name="oldText"></param>
		/// <param name="replacementText"></param>
		private void ExecuteResourceScriptWithSubstitution(string resourceScriptName, string resourceScriptTitle, string resourceAction, string oldText, string replacementText)
		{
			// Resources are looked up as "da_ConfigureAPP." plus the file name, so a script must
			// be embedded under that exact name or this throws.
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("da_ConfigureAPP." + resourceScriptName);
			if (stream == null)
			{
				throw new ApplicationException("Could not load " + resourceScriptTitle + " " + resourceAction + " resource!");
			}

			string script = null;
			string sError = null;

			//get the script from the file
			script = new StreamReader(stream).ReadToEnd();
			if (script != null)
			{
				// look for a find/replace target
				if (oldText != null)
				{
					// string.Replace is ordinal and replaces every occurrence of the token.
					script = script.Replace(oldText, replacementText);
				}

				// The error text returned by the script runner is appended to the exception
				// message.
				if (!Connection.RunScriptFromString(script, out sError))
				{
					throw new ApplicationException("Failed to " + resourceAction + " " + resourceScriptTitle + "!" + Environment.NewLine + sError);
				}
			}
		}

		/// <summary>
		/// ExecuteResourceScriptWithSubstitutions
		///   a function that adds the additional lines needed
		///  to locate a resource script
		/// </summary>
		/// <param name="resourceScriptName"></param>
		/// <param name="resourceScriptTitle"></param>
		/// <param name="resourceAction"></param>
		/// <param name="oldText"></param>
		/// <param name="replacementText"></param>
		private void ExecuteResourceScriptWithSubstitutions(string resourceScriptName, string resourceScriptTitle, string resourceAction, string oldText1, string replacementText1, string oldText2, string replacementText2)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("da_ConfigureAPP." + resourceScriptName);
			if (stream == null)
			{
				throw new ApplicationException("Could not load " + resourceScriptTitle + " " + resourceAction + " resource!");
			}

			string script = null;
			string sError = null;

			//get the script from the file
			script = new StreamReader(stream).ReadToEnd();
			if (script != null)
			{
				// look for a find/replace target
				if (oldText1 != null)
				{
					// Replacements run in order, so the second token is also replaced inside text
					// inserted by the first.
					script = script.Replace(oldText1, replacementText1);
				}

				if (oldText2 != null)
				{
					script = script.Replace(oldText2, replacementText2);
				}

				if (!Connection.RunScriptFromString(script, out sError))
				{
					throw new ApplicationException("Failed to " + resourceAction + " " + resourceScriptTitle + "!" + Environment.NewLine + sError);
				}
			}
		}

		/// <summary>
		/// Returns a boolean indicating whether the current dealer
		/// currently has a VC license for Digital Analytics.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// Pre: Connected to target database with DB-level connection authority!
		/// </remarks>
		private bool DealerIsAuthorized()
		{
			bool bIsAuthorized = false;

			String vcAuthToken;
			String vcAuthPassword;
			String vcAuthURL;

			//Ensure connection information is available
			if (HaveDealerConnectionSettings(out vcAuthToken, out vcAuthPassword, out vcAuthURL))
			{
				VendorConnector vendorConnector = new VendorConnector();
				vendorConnector.Url = vcAuthURL;
				VendorInfo[] vendorInfoArray = vendorConnector.getVendorInfoByFunction(vcAuthToken, vcAuthPassword, "");
				foreach (VendorInfo vendorInfo in vendorInfoArray)
				{
					if (vendorInfo.VendorName == "DG Analytics")
					{
						if (string.IsNullOrEmpty(vendorInfo.DealerSettings))
						{
							bIsAuthorized = false;
						}
						else
						{
							XmlDocument xmlDealerSettings = new XmlDocument();
							XmlNode xmlVendor = null;

							xmlDealerSettings.XmlResolver = null;
							// LoadXml is outside the try blocks, so malformed settings surface as
							// the XML parser's own exception, not the license message.
							xmlDealerSettings.LoadXml(vendorInfo.DealerSettings);
							try
							{
								xmlVendor = xmlDealerSettings.SelectSingleNode("vendor");
							}
							catch
							{
								throw new ApplicationException("Digital Analytics License: malformed settings!");
							}

							try
							{
								// A missing vendor element or date tag causes a null access here,
								// reported as the date-check failure.
								DateTime bfd = System.DateTime.Parse(xmlVendor["BasicFromDate"].InnerText);
								DateTime btd = System.DateTime.Parse(xmlVendor["BasicToDate"].InnerText);
								// Time is dropped from now, so a window whose end date is today
								// still counts, provided the stored dates carry no time part.
								DateTime now = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
								bIsAuthorized = (bfd <= now) && (now <= btd);
							}
							catch
							{
								throw new ApplicationException("Digital Analytics License: basic date check failed!");
							}
						}
					}
				}
			}


			return bIsAuthorized;
		}

		/// <summary>
		/// Counts routines named either procedure in the current database, so true means at least
		/// one of the two exists. The engine connection is opened first only when neither flag says
		/// it is already in place.
		/// </summary>
		private bool DealerConnectionProceduresDefined(bool fromCommandLine, bool connectionEstablished = false)
		{
			bool result = false;

			SQLString query = new SQLString();
			Results routines = null;

			if(fromCommandLine || connectionEstablished || EstablishDGClientConnection())
			{
				query.Append("SELECT COUNT(*) AS RecordCount FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME IN ('Co_GetVendorConnectorAuth', 'Co_SetVendorConnectorAuth')");
				if(Connection.ExecuteSQLStringWithRs(query, out routines))
				{
					result = routines.FieldValueInt(0) > 0;
				}
			}

			return result;
		}

		/// <summary>
		/// Switches the connection to the selected company's database and does not switch back.
		/// Column 0 of the procedure's first row is the URL, 1 the token and 2 the password; all
		/// stay null when no row is returned.
		/// </summary>
		private void GetDealerConnectionSettings(out string authToken, out string authPassword, out string authURL)
		{
			authToken = null;
			authPassword = null;
			authURL = null;

			Connection.ChangeDatabase(_strDatabase, true);
			Results result;
			if (Connection.ExecuteSQLStringWithRs(new SQLString("EXEC Co_GetVendorConnectorAuth"), out result))
			{
				authToken = result.FieldValueString(1);
				authPassword = result.FieldValueString(2);
				authURL = result.FieldValueString(0);
			}
		}

		/// <summary>
		/// Stored settings count only when all three are non-empty. Otherwise the connection form
		/// is shown and its return value decides, with the ref arguments carrying back whatever it
		/// filled in.
		/// </summary>
		private bool HaveDealerConnectionSettings(out string authToken, out string authPassword, out string authURL)
		{
			bool foundSettings = false;
			authToken = null;
			authPassword = null;
			authURL = null;

			GetDealerConnectionSettings(out authToken, out authPassword, out authURL);
			if (!string.IsNullOrEmpty(authToken) && !string.IsNullOrEmpty(authPassword) && !string.IsNullOrEmpty(authURL))
			{
				foundSettings = true;
			}
			else if (frmVC.Init(ref authToken, ref authPassword, ref authURL, this.Icon))
			{
				foundSettings = true;
			}

			return foundSettings;
		}

		/// <summary>
		/// Disposes the designer's component container, which owns the tooltip and the image lists,
		/// before the base form cleans up.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(Disposing);
		}

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(frmAdmin));
			this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pbxLogo = new System.Windows.Forms.PictureBox();
			this.lstCompanies = new DG.Controls.CustomLists.CustomList();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.imgListViewSortIcons = new System.Windows.Forms.ImageList(this.components);
			this.lnSeparator = new System.Windows.Forms.Label();
			this.Ctx_mnuCompany = new System.Windows.Forms.ContextMenuStrip(this.components);
			((System.ComponentModel.ISupportInitialize)this.pbxLogo).BeginInit();
			this.SuspendLayout();
			//
			//pbxLogo
			//
			this.pbxLogo.BackColor = System.Drawing.SystemColors.Window;
			this.pbxLogo.Cursor = System.Windows.Forms.Cursors.Default;
			this.pbxLogo.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pbxLogo.ForeColor = System.Drawing.SystemColors.WindowText;
			this.pbxLogo.Location = new System.Drawing.Point(400, 220);
			this.pbxLogo.Name = "pbxLogo";
			this.pbxLogo.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.pbxLogo.Size = new System.Drawing.Size(177, 20);
			this.pbxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbxLogo.TabIndex = 3;
			this.pbxLogo.TabStop = false;
			//
			//lstCompanies
			//
			this.lstCompanies.AllowColumnReorder = true;
			this.lstCompanies.AllowSorting = true;
			this.lstCompanies.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lstCompanies.BackColor = System.Drawing.SystemColors.Window;
			this.lstCompanies.CheckBoxes = false;
			this.lstCompanies.CheckColumnText = "";
			this.lstCompanies.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lstCompanies.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lstCompanies.HideColumnHeaders = false;
			this.lstCompanies.LinePad = 2;
			this.lstCompanies.Location = new System.Drawing.Point(0, 1);
			this.lstCompanies.MultiSelect = false;
			this.lstCompanies.Name = "lstCompanies";
			this.lstCompanies.ReadOnly = false;
			this.lstCompanies.Size = new System.Drawing.Size(1008, 442);
			this.lstCompanies.Sorting = DG.Controls.CustomLists.enmSortDirection.SortAsc;
			this.lstCompanies.SortKey = 0;
			this.lstCompanies.TabIndex = 2;
			this.lstCompanies.VirtualListSize = 0;
			this.lstCompanies.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstCompanies_MouseUp);
			//
			//imgList
			//
			this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(componentResourceManager.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.imgList.Images.SetKeyName(0, "INITIALIZE");
			this.imgList.Images.SetKeyName(1, "NEW");
			this.imgList.Images.SetKeyName(2, "SECURITY");
			this.imgList.Images.SetKeyName(3, "DELETE");
			this.imgList.Images.SetKeyName(4, "CLOSE");
			this.imgList.Images.SetKeyName(5, "LICENSES");
			this.imgList.Images.SetKeyName(6, "REMOVE");
			this.imgList.Images.SetKeyName(7, "Backup");
			this.imgList.Images.SetKeyName(8, "backup");
			this.imgList.Images.SetKeyName(9, "reindex");
			this.imgList.Images.SetKeyName(10, "restore");
			this.imgList.Images.SetKeyName(11, "update");
			this.imgList.Images.SetKeyName(12, "refresh");
			this.imgList.Images.SetKeyName(13, "");
			//
			//imgListViewSortIcons
			//
			this.imgListViewSortIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(componentResourceManager.GetObject("imgListViewSortIcons.ImageStream")));
			this.imgListViewSortIcons.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
			this.imgListViewSortIcons.Images.SetKeyName(0, "");
			this.imgListViewSortIcons.Images.SetKeyName(1, "");
			this.imgListViewSortIcons.Images.SetKeyName(2, "");
			//
			//lnSeparator
			//
			this.lnSeparator.BackColor = System.Drawing.SystemColors.Control;
			this.lnSeparator.Location = new System.Drawing.Point(16, 288);
			this.lnSeparator.Name = "lnSeparator";
			this.lnSeparator.Size = new System.Drawing.Size(616, 1);
			this.lnSeparator.TabIndex = 4;
			//
			//Ctx_mnuCompany
			//
			this.Ctx_mnuCompany.Name = "Ctx_mnuCompany";
			this.Ctx_mnuCompany.Size = new System.Drawing.Size(61, 4);
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(1008, 442);
			this.Controls.Add(this.lstCompanies);
			this.Controls.Add(this.pbxLogo);
			this.Controls.Add(this.lnSeparator);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = ((System.Drawing.Icon)(componentResourceManager.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(4, 43);
			this.MinimumSize = new System.Drawing.Size(600, 300);
			this.Name = ME_NAME;
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "[da-Configure]";
			this.Load += new System.EventHandler(this.frmAdmin_Load);
			this.Closed += new System.EventHandler(this.frmAdmin_Closed);
			this.Resize += new System.EventHandler(this.frmAdmin_Resize);
			((System.ComponentModel.ISupportInitialize)this.pbxLogo).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		public ToolTip ToolTip1;
		public PictureBox pbxLogo;
		/// <summary>
		/// The single source of the selected company for every operation. The designer wires its
		/// MouseUp event to the context menu handler.
		/// </summary>
		public CustomList lstCompanies;
		public ImageList imgList;
		public ImageList imgListViewSortIcons;
		public Label lnSeparator;
		public ContextMenuStrip Ctx_mnuCompany;
	} //Class
} //Namespace
