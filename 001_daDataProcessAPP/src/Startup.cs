/*
 * Starts the data-process program. Main2 wires up error events, then calls ConnectToSystem. That
 * opens the system database, reads the selected company's row to fill shared Common values and the
 * two analytics fields, opens the company database, checks version compatibility and validates the
 * user. Only when that chain returns true does it initialize licensing and call LaunchApp, which
 * builds the analytics processor from the stored names and runs it, either directly or on a worker
 * thread behind a progress form. The fromCommandLine flag chooses, throughout, between event-log
 * entries and message boxes, and Cleanup runs last in every case.
 */
namespace da_DataProcessAPP
{
	public static class Startup
	{
		#region Private Fields

		/// <summary>
		/// Both analytics fields are set only by GetCompanyInformation after it finds non-empty
		/// values, and they are read by LaunchApp. They stay null unless ConnectToSystem got that
		/// far, which is why LaunchApp is reached only after a true result.
		/// </summary>
		private static string _analyticsServerName;
		private static string _analyticsDatabaseName;

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs the whole start-up for one logon profile. A profile name equal to CONNECTIONTEST,
		/// compared upper-cased so any letter case matches, makes LaunchApp stop after its checks.
		/// Any exception is logged to the event log from the command line, or shown through ErrMod
		/// otherwise.
		/// </summary>
		[System.STAThread]
		public static void Main2(DG.Utils.UI.Logon.clsLogonProfile oProfile, bool fromCommandLine, System.Drawing.Icon icoAppIcon)
		{
			var connectionTest = ((oProfile.ProfileName.ToUpper() == "CONNECTIONTEST"));

			// ErrMod is first initialized with the local clock; ConnectToSystem initializes it
			// again with the server date once a connection exists. The handlers attached next
			// route error, message and question events to the UI error form.
			DG.Utils.ErrMod.Init(DG.Utils.ErrMod.GetClientInfo(false), System.DateTime.Now);
			DG.Utils.ErrMod.Error += new DG.Utils.ErrMod.DGErrorEventHandler(DG.Utils.UI.ErrForm.ErrMod_Error);
			DG.Utils.ErrMod.MessageRelay += new DG.Utils.ErrMod.BLMessageRelayEvent(DG.Utils.UI.ErrForm.ErrMod_MessageRelay);
			DG.Utils.ErrMod.QuestionRelay += new DG.Utils.ErrMod.BLQuestionRelayEvent(DG.Utils.UI.ErrForm.ErrMod_QuestionRelay);
			DG.Controls.DGControlErrors.Errors += new DG.Controls.DGControlErrors.ExceptionEventHandler(DG.Utils.UI.ErrForm.DGControlErrors_Errors);

			try
			{
				// A false result ends the run with nothing further reported here; the failing
				// steps call DisplayOrRecordMessage themselves where they report at all.
				if (ConnectToSystem(oProfile, fromCommandLine))
				{
					// initialize license
					DigitalAnalyticsLicense.Initialize();
					// launch app
					LaunchApp(icoAppIcon, fromCommandLine, connectionTest);

					// if connecting for connection test just show connected message
					if (fromCommandLine && connectionTest)
					{
							// Written only when both flags hold; a connection test started
							// interactively finishes with no notice.
							System.Diagnostics.EventLog.WriteEntry("da_DataProcess", "Connection test successful",
																			System.Diagnostics.EventLogEntryType.Information);
					}
				}
			}
			catch (System.Exception ex)
			{
					// if run from the command line
					if (fromCommandLine)
					{
							// The logging call has its own try, so a failure to write the entry
							// cannot replace the original exception as the one leaving Main2.
							try 
							{
								// record the error to event log
								System.Diagnostics.EventLog.WriteEntry("da_DataProcess", ex.Message, System.Diagnostics.EventLogEntryType.Error);
							}
							catch
							{
								// ignore any errors or event logging
							}
					}
					else
					{
						DG.Utils.ErrMod.DisplayError(ex);
					}
			}
			finally
			{
				 // Runs after success, failure or a false connect alike, closing all database
				 // connections and shutting down tracked threads.
				 Cleanup();

			}
		}


		/// <summary>
		/// Connects in two stages with the same SQL user and password: first to the system
		/// database, then to the company database named by GetCompanyInformation. The order matters
		/// because that name is known only after the system lookup. Returns false at the first
		/// failed step.
		/// </summary>
		private static bool ConnectToSystem(DG.Utils.UI.Logon.clsLogonProfile oProfile, bool fromCommandLine)
		{
			// At this point e automate is the connected system database.
			if (!DG.DB.Connection.OpenConnection(DG.Environment.Common.SqlServerName,
																					DG.Environment.Common.SystemDatabaseName,
																					DG.Environment.Common.SqlUserName,
																					DG.Common.Utils.Encryption.Legacy.SimpleCrypt(
									DG.Environment.Common.CurrentEncType,
									DG.Environment.Common.SqlPassword,
									DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ.")),
							DG.Environment.Common.ExecutingAppName))
			{
				DisplayOrRecordMessage("Unable to connect to sql server...", fromCommandLine);
				return false;
			}

			// Determine and set up information for current company. GetCompanyInformation determines related
			// values based on the selected commpany option in options and sets the values in Common.
			if (!GetCompanyInformation(fromCommandLine))
			{
				return false;
			}
			
			// Connect to current company (specific company database).
			var sqlPassword = DG.Common.Utils.Encryption.Legacy.SimpleCrypt(DG.Environment.Common.CurrentEncType,
																	DG.Environment.Common.SqlPassword,
																	DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."));

			// The sqlPassword computed just above is reused here and in the compatibility check,
			// so both receive the same value.
			if (!DG.DB.Connection.OpenConnection(DG.Environment.Common.SqlServerName,
																					DG.Environment.Common.CompanyDatabase,
																					DG.Environment.Common.SqlUserName,
                                                                        sqlPassword,
																					DG.Environment.Common.ExecutingAppName))
			{
				DisplayOrRecordMessage("Unable to connect to company database...", fromCommandLine);
				return false;
			}

			// Ensure that the company database is compatible for this version of software.
			try
			{
				// Do all checks that pertain to any database that is in use directly by the application.
				new ApplicationCompliance.VersionCompatibility(ApplicationCompliance.AppName.da_DataProcess,
																								 DG.Environment.Common.SqlServerName,
																								 DG.Environment.Common.CompanyDatabase,
																								 DG.Environment.Common.SqlUserName,
                                                                                                 sqlPassword).EnsureCompanyCompatibility(DG.Environment.Common.ExecutingAppVersion);
			}
			catch (ApplicationCompliance.VersionCompatibilityException ex)
			{
			  // Only a VersionCompatibilityException becomes a reported false result; any other
			  // exception from the check propagates to Main2's handler.
			  DisplayOrRecordMessage(ex.Message, fromCommandLine);
			  return false;
			}
			

			// Update ErrMod to include the server date.
			DG.Utils.ErrMod.Init(DG.Utils.ErrMod.GetClientInfo(true), DG.DB.Connection.GetSingleDBValueDateTime("SELECT GETDATE()"));

			// At this point ErrMod has been initialized again with the server's GETDATE. The login
			// check decides the overall result of ConnectToSystem.
			return ValidateUserLogin( fromCommandLine);

		}
		
    
		/// <summary>
		/// Looks up the row for Common.Company joined to its database type. Returns false when the
		/// query fails, when either analytics column is null or empty, or when the main-branch
		/// query fails; only the empty-analytics case shows a message. On success it fills
		/// CompanyDatabase, its type ID and name, CompanyName and both private analytics fields.
		/// </summary>
		private static bool GetCompanyInformation(bool fromCommandLine)
		{
			var success = true;

			//Look up data from the GC table based on the company selected in options.
			DG.DB.Results oResults = null;
			var sqlString = new DG.DB.SQLString();
			sqlString.Append("SELECT c.DBName, c.DBTypeID, t.DBType, c.AnalyticsServer, c.AnalyticsDatabase" + System.Environment.NewLine +
									"FROM   CoSystem..CoCompanies c" + System.Environment.NewLine +
									"JOIN   CoSystem..CoDBTypes   t ON t.DBTypeID = c.DBTypeID" + System.Environment.NewLine +
									"WHERE  c.CompanyID = [@CompanyID]");
			sqlString.addString("@CompanyID", DG.Environment.Common.Company);

			if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
			{
				// Both analytics columns must be non-null and non-empty; a row with only one of
				// them set is treated the same as an unconfigured one, and no Common values are
				// changed.
				if (oResults.FieldValueIsNull("AnalyticsServer") || oResults.FieldValueIsNull("AnalyticsDatabase") ||
				    (oResults.FieldValueString("AnalyticsServer").Length == 0) || (oResults.FieldValueString("AnalyticsDatabase").Length == 0))
				{
					DisplayOrRecordMessage("Digital Analytics has not been configured for the selected database!", fromCommandLine);
					success = false;
				}
				else
				{
					// Common values are set based on current Database.
					DG.Environment.Common.CompanyDatabase = oResults.FieldValueString("DBName");
					DG.Environment.Common.CompanyDatabaseTypeID = oResults.FieldValueInt("DBTypeID");
					DG.Environment.Common.CompanyDatabaseType = oResults.FieldValueString("DBType");
					_analyticsServerName = oResults.FieldValueString("AnalyticsServer");
					_analyticsDatabaseName = oResults.FieldValueString("AnalyticsDatabase");

					// The first result set is closed before sqlString is reset and reused for the
					// branch query.
					DG.DB.Connection.CloseResults(oResults);

					//  Get the Company Name for the Main Branch.
					sqlString.Reset();
					// The database name is placed in a bracketed identifier with each ] doubled,
					// so a name like a]b becomes [a]]b]. MainBranch = 1 picks the main branch,
					// whose external name becomes CompanyName.
					sqlString.Append("SELECT BranchNameExternal FROM [" +
					                 DG.Environment.Common.CompanyDatabase.Replace("]", "]]") + "]..GLBranches WHERE MainBranch = 1");

					if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
					{
						DG.Environment.Common.CompanyName = oResults.FieldValueString("BranchNameExternal");
						DG.DB.Connection.CloseResults(oResults);
					}
					else
					{
						success = false;
					}
				}
			}
			else
			{
				success = false;
			}
			return success;
		}


		/// <summary>
		/// Looks up the configured user ID among active CoUsers rows, then tests the password
		/// against the stored hash through DGProtectedData. A missing user and a wrong password
		/// give the same message. On success AppUserName, which held the user ID, is replaced by
		/// the table's UserName with spaces trimmed, so 'ADMIN   ' becomes 'ADMIN'.
		/// </summary>
		private static bool ValidateUserLogin(bool fromCommandLine)
		{
			bool success = false;
			DG.DB.Results oResults;

			var  userId = DG.Environment.Common.AppUserName;
			var  password = DG.Environment.Common.AppPassword;
			string outUserName = null;

			try
			{
				if (DG.DB.Connection.GetResults("SELECT UserName FROM CoUsers WHERE Active = 1 AND UserID = " +
					DG.DB.Utils.Basic.SQLQuotedString(userId), out oResults))
				{
					if (DG.DB.Utils.DGProtectedData.Instance.TestValue(DG.DB.Utils.DGProtectedData.RequestContext.Local,
						userId, DG.DB.Utils.DGProtectedDataValue.enmCategory.PasswordHash, userId, password))
					{
						outUserName = oResults.FieldValueString("UserName").Trim();
						success = true;
					}
					else
					{
						DisplayOrRecordMessage("Login failed: Invalid user name or password!", fromCommandLine);
					}

					DG.DB.Connection.CloseResults(oResults);
				}
				else
				{
					DisplayOrRecordMessage("Login failed: Invalid user name or password!", fromCommandLine);
				}
			}
			catch
			{
				// Any exception from the lookup or the hash test gives false with no message.
				success = false;
			}

			// update the current UserName from the Database 
			if (success)
				DG.Environment.Common.AppUserName = outUserName;

			return success;
		}
		
		/// <summary>
		/// Called only from Main2's finally block. Connections are closed first, then tracked
		/// threads are shut down, and those include the worker that LaunchApp creates through
		/// CreateWorkerThread.
		/// </summary>
		private static void Cleanup()
		{
			
			// Close all connections
			DG.DB.Connection.CloseConnections();
			DG.Common.Utils.TrackedThreads.Shutdown();
		}

		
		/// <summary>
		/// Builds the analytics processor from the SQL server, company database and stored
		/// analytics server and database, then checks that the dealer connection procedures exist.
		/// A connection test returns after that check. Otherwise the work-in-progress mark is set,
		/// and the finally block clears it on every path.
		/// </summary>
		private static void LaunchApp(System.Drawing.Icon appIcon, bool fromCommandLine, bool connectionTest)
		{
			// insure that the applicable components exist
			AnalyticsDataProcess analyticsProcess = null;
			try
			{
				analyticsProcess = new AnalyticsDataProcess(DG.Environment.Common.SqlServerName,
																															 DG.Environment.Common.CompanyDatabase,
																															 _analyticsServerName,
																															  _analyticsDatabaseName,
																															 DG.Environment.Common.SqlUserName,
																															 DG.Common.Utils.Encryption.Legacy.SimpleCrypt(
																															 DG.Environment.Common.CurrentEncType,
																															 DG.Environment.Common.SqlPassword,
																															 DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ.")));
			}
			catch (System.Exception ex)
			{
			  // A failure while constructing the processor is rethrown with a fixed message, which
			  // Main2 then logs or displays.
			  throw DG.Exceptions.Utils.ReissuedException(ex, "Unexpected: failed to establish connections to databases!");
			}

			// This check runs before the connection-test return, so a test also fails when the
			// procedures are missing.
			if (!analyticsProcess.DealerConnectionProceduresDefined())
			{
				throw new System.ApplicationException("Internal: dealer connection stored procedures unexpectedly missing!");
			}

			if (connectionTest)
			{
				return;
			}

			// set work in progress and guarantee its clearing
			analyticsProcess.SetWorkInProgress();
			try
			{
				// The confirmation text is built in both modes but shown only interactively; a No
				// answer skips processing and only clears the work-in-progress mark.
				string dataProcessInformation = "This application will populate the associated Digital Analytics database" + System.Environment.NewLine +
																						  "with data summarized from the current e-automate database." + System.Environment.NewLine + System.Environment.NewLine +
																						  "Depending on the size of the e-automate database and whether this is the first time," + System.Environment.NewLine +
																						  "this process could take a considerable amount of time to complete." + System.Environment.NewLine + System.Environment.NewLine +
																						  "Are you certain you wish to proceed?";
						// From the command line the process runs on this thread with a null
						// progress argument, and no completion message is recorded.
						if (fromCommandLine)
				{
						System.String elapsedTime = null;
						try
						{
							analyticsProcess.PerformDataProcess(ref elapsedTime, null);
						}
						catch (System.Exception ex)
						{
							throw DG.Exceptions.Utils.ReissuedException(ex);
						}
				}
				else if (DG.Utils.UI.DGMessagebox.Show(dataProcessInformation, System.Windows.Forms.Application.ProductName,
							System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
				{
					// show the progress dialog
					var progress = new frmBasicProgress(appIcon);

					// run analytics "data process"
					System.Exception threadException = null;
					// Captured by the lambda and written by the worker; it is read here only after
					// the loop has seen the thread finish.
					System.String elapsedTime = null;
					DG.Common.Utils.TrackedThreads.TrackedThread dataProcessThread = null;
					// The worker stores any exception instead of letting it end the thread, so
					// this thread can rethrow it after the wait.
					dataProcessThread = DG.DB.DBThread.CreateWorkerThread("Digital Analytics Data Process", new System.Threading.ThreadStart(() =>
					{
						try
						{
							analyticsProcess.PerformDataProcess(ref elapsedTime, progress);
						}
						catch (System.Exception ex)
						{
							threadException = ex;
						}
					}));
					
					// The progress form is set up and shown before the thread starts, so it exists
					// when PerformDataProcess reports to it.
					progress.InitAction("Digital Analytics Data Process");
					progress.Show();
					dataProcessThread.Start();
					// Loops until IsDead reports the worker finished, passing 200 to each check
					// and pumping window messages with DoEvents between checks so the progress
					// form keeps repainting.
					while (!dataProcessThread.IsDead(200))
					{
						System.Windows.Forms.Application.DoEvents();
					}
					dataProcessThread = null;

					// display elapsed time (on success only)
					if (threadException == null)
					{
						// The completion message with the elapsed time appears only when the
						// worker did not fail; the progress form is closed in both cases before
						// any rethrow.
						DisplayOrRecordMessage("Digital Analytics Data Process completed: " + elapsedTime, fromCommandLine);
					}

					// close progress
					progress.Close();
					progress.Dispose();
					progress = null;

					// re-throw any exception
					if (threadException != null)
					{
						throw DG.Exceptions.Utils.ReissuedException(threadException);
					}
				}
			}
			finally
			{
				// Clears the mark set by SetWorkInProgress after success, after a No answer and
				// after any exception.
				analyticsProcess.ClearWorkInProgress();
			}
		}


		/// <summary>
		/// Formats the time since startTime with labels from StringGet, lower-cased. Hours and
		/// minutes appear only when non-zero, and seconds always appear: 1 h 5 min 7 s gives "1
		/// &lt;hours&gt; 5 &lt;minutes&gt; 7 &lt;seconds&gt;", while 45 s gives "45
		/// &lt;seconds&gt;". ts.Hours is the 0–23 component, so whole days are not shown.
		/// </summary>
		private static string ElapsedTimeSince(System.DateTime startTime)
		{
			System.Text.StringBuilder sbElapsed = new System.Text.StringBuilder();
			System.TimeSpan ts = System.DateTime.Now - startTime;
			if (ts.Hours > 0)
			{
				sbElapsed.Append(ts.Hours.ToString() + " " + DG.Resources.Strings.StringGet("", "Hours").ToLower() + " ");
			}
			
			if (ts.Minutes > 0)
			{
				sbElapsed.Append(ts.Minutes.ToString() + " " + DG.Resources.Strings.StringGet("", "minutes").ToLower() + " ");
			}
			
			sbElapsed.Append(ts.Seconds.ToString() + " " + DG.Resources.Strings.StringGet("", "Seconds").ToLower());
			return sbElapsed.ToString();
		}

		
		/// <summary>
		/// Kills this application's connection instance on the DGClient by ApplicationID, then
		/// closes database connections if any are open.
		/// </summary>
		public static void Disconnect()
		{
			DG.Utils.Net.DGClient.Instance.KillConnectionInstance(DG.Environment.Common.ApplicationID);

			if (DG.DB.Connection.IsOpen())
			{
				DG.DB.Connection.CloseConnections();
			}
		}

		
		public static void Reconnect(bool useWindowsAuthentication)
		{
			Reconnect(useWindowsAuthentication, true);
		}

		
		/// <summary>
		/// Closes any open connections, then tries OpenConnection up to three times against the
		/// company or system database, as chosen. Windows authentication passes user UseWA with an
		/// empty password; otherwise the shared SQL credentials are used. A false result retries,
		/// but an exception is rethrown at once without using the remaining attempts.
		/// </summary>
		public static void Reconnect(bool useWindowsAuthentication, bool useCompanyDatabase)
		{
			//-- Try and establish a connection 3 times --
			var retryCount = 3;
			var bConnected = false;
			if (DG.DB.Connection.IsOpen())
			{
				DG.DB.Connection.CloseConnections();
			}

			while (!bConnected && retryCount > 0)
			{
				// retryCount goes 3→2→1→0, giving exactly three attempts before the
				// ApplicationException below.
				retryCount--;

				// attempt to connect according to mode
				try
				{
					if (useWindowsAuthentication)
					{
						bConnected = DG.DB.Connection.OpenConnection(DG.Environment.Common.SqlServerName, (useCompanyDatabase ? DG.Environment.Common.CompanyDatabase :
								DG.Environment.Common.SystemDatabaseName), "UseWA", "", DG.Environment.Common.ExecutingAppName);
					}
					else
					{
						bConnected = DG.DB.Connection.OpenConnection(DG.Environment.Common.SqlServerName,
									(useCompanyDatabase ? DG.Environment.Common.CompanyDatabase : DG.Environment.Common.SystemDatabaseName),
									DG.Environment.Common.SqlUserName,
									DG.Common.Utils.Encryption.Legacy.SimpleCrypt(
										DG.Environment.Common.CurrentEncType,
										DG.Environment.Common.SqlPassword,
										DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ.")),
									DG.Environment.Common.ExecutingAppName);
					}
				}
				catch (System.Exception ex)
				{
					throw DG.Exceptions.Utils.ReissuedException(ex);
				}
			}

			if (!bConnected)
			{
				throw new System.ApplicationException("Failed to reconnect" + (useWindowsAuthentication ? " (Windows authentication mode)" : "") + " to database!");
			}
		}

		/// <summary>
		/// Command-line runs write an Error entry under the da_DataProcess source, even for the
		/// success message from LaunchApp; interactive runs show a modal box titled with the
		/// product name.
		/// </summary>
		private static void DisplayOrRecordMessage(string message, bool fromCommandLine)
		{
			if (fromCommandLine)
			{
					System.Diagnostics.EventLog.WriteEntry("da_DataProcess", message,
              System.Diagnostics.EventLogEntryType.Error);
			}
			else
			{
					System.Windows.Forms.MessageBox.Show(message, System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}
		#endregion
  }
}
