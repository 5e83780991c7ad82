/*
 * Holds two SQL Server connections, one to the EA database and one to the DA analytics database,
 * and runs statements through ExecuteScalar, ExecuteSelectQuery and ExecuteNonQuery. Those methods
 * pick the connection by a boolean flag, scale timeouts by a multiplier from the options file and
 * attach any open shared transaction. Each of them also feeds the trace helpers, which buffer SQL
 * text, row counts, elapsed times and server info messages, and write them to a trace file when
 * tracing is on and to an optional diagnostics file. InitializeDataProcessOptions sets the values
 * that InitiateTrace prints in its header, so it has to run first, and TerminateTrace flushes and
 * closes the trace at the end. Schema updates run embedded SQL scripts through the shared
 * Connection helper rather than through these two connections.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Text;

using DG.DB;
using DG.Resources;
using DG.Utils;
using DG.Environment;

namespace da_DataProcessAPP
{
	public partial class AnalyticsDataProcess
	{
		private const bool _IncludeTraceInstrumentation = false;
		private const bool _isolateIndividualStatements = true;
		private const double _LongExecutionMinutesThreshold = 4.0;
		/// <summary>
		/// Day, abbreviated month name, four-digit year and a 24-hour time to milliseconds; "MMM"
		/// depends on the culture used to format.
		/// </summary>
		private const string _DatabaseDatetimeFormat = "dd-MMM-yyyy HH:mm:ss.fff";

		private string _serverNameEA;
		private string _databaseNameEA;
		private string _serverNameDA;
		private string _databaseNameDA;

		/// <summary>
		/// Prefix for naming analytics objects from SQL that runs on the EA connection. When both
		/// servers are equal, the bare database name is enough; otherwise the bracketed server name
		/// makes a linked-server reference. Unlike eautomateReference, no ".dbo." is appended, so
		/// callers add the schema themselves.
		/// </summary>
		private string AnalyticsReference
		{
			get
			{
				string refToAnalytics = null;

				if(_serverNameDA == _serverNameEA)
				{
					refToAnalytics = _databaseNameDA;
				}
				else
				{
					refToAnalytics = "[" + _serverNameDA + "]." + _databaseNameDA;
				}
				return refToAnalytics;
			}
		}

		/// <summary>
		/// The prefix always ends in ".dbo." so that callers can append an object name directly.
		/// When the servers differ, the bracketed name comes from _serverNameEA, not _serverNameDA.
		/// </summary>
		private string eautomateReference
		{
			get
			{
				string refToEAutomate = _databaseNameEA + ".dbo.";

				if(_serverNameDA != _serverNameEA)
				{
					refToEAutomate = "[" + _serverNameEA + "]." + _databaseNameEA + ".dbo.";
				}
				return refToEAutomate;
			}
		}

		/// <summary>
		/// Last database written as a USE line into the trace. Because the constructor resets it to
		/// "", the first traced statement always gets a USE line.
		/// </summary>
		private string _previousDatabaseUsed;

		private SqlConnection _Connection;
		private SqlConnection _ConnectionDA;

		/// <summary>
		/// At most one shared transaction at a time; while it is set, ExecuteSelectQuery and
		/// ExecuteNonQuery attach it to every command they run.
		/// </summary>
		private SqlTransaction _dataTransaction;

		private bool _determineRecordsAffected;
		private bool _addedLinkedServerDefinition = false;
		private bool _addedLinkedServerDefinitionDA = false;
		private bool _analyticsTeardownRequired = false;
		/// <summary>
		/// Set by ExecuteNonQuery when the server reports error -2 (client timeout); nothing in
		/// this class clears it.
		/// </summary>
		private bool _timedOutOnSQLExecution = false;

		private int _recordsAffected;
		/// <summary>
		/// Pending trace text. FlushTraceFile writes it out once it reaches 32 KB, or at once when
		/// forced.
		/// </summary>
		private StringBuilder _traceInformation = new StringBuilder();

		private int _tracePassNumber = 0;
		private int _traceStatementCount = 0;

		// SQL Timout values - multiplier used in updating values in database code
		decimal _SQLTimeoutMultiplier;

		int _regularTimeoutInSeconds;
		int _hugeTimeoutInSeconds;

		/// <summary>
		/// Processing cutoff read from the options file; it defaults to the time the options were
		/// read.
		/// </summary>
		DateTime _latestDateTimeValue;

		/// <summary>
		/// Not given a default in InitializeDataProcessOptions, so it keeps the DateTime default
		/// value unless the options file supplies a parsable one.
		/// </summary>
		DateTime _oldestDateTimeValue;

		StreamWriter _traceStream;

		string _diagnosticsFileName;

		/// <summary>
		/// True only when the trace directory exists at InitiateTrace time; every Record* helper
		/// checks it first.
		/// </summary>
		bool _traceSQLEnabled;
		bool _diagnosticsEnabled;

		// Static: written by the static HandleSQLInformationMessage and read through the class name.
		static string _SQLWarningInformation = "";
		/// <summary>
		/// Set to true by a recorded exception that is not ignored; a later ignored exception sets
		/// it back to false.
		/// </summary>
		static bool _sqlExceptionThrown;
		/// <summary>
		/// Both flags are parsed from the options file, where "yes", "true" or "1", in any case,
		/// turn them on.
		/// </summary>
		static bool _keepIntermediateTablesIfExceptionThrown;
		static bool _keepIntermediateTablesAlways;

		// Options file, looked for beside the program's exe.
		private const string _optionFileName = "DigitalAnalyticsOptions.xml";

		/// <summary>
		/// Opens both connections with Windows integrated security, because the null user name
		/// selects that branch.
		/// </summary>
		public AnalyticsDataProcess( string serverNameEA, string databaseNameEA, string serverNameAI, string databaseNameAI )
		{
			PrepareAnalyticsDataProcess( serverNameEA, databaseNameEA, serverNameAI, databaseNameAI, null, null );
		}


		/// <summary>
		/// Opens both connections with the same SQL login for each server.
		/// </summary>
		public AnalyticsDataProcess( string serverNameEA, string databaseNameEA,string serverNameAI, string databaseNameAI, string userName, string password )
		{
			PrepareAnalyticsDataProcess( serverNameEA, databaseNameEA, serverNameAI, databaseNameAI, userName, password );
		}



		/// <summary>
		/// Opens the EA connection first and then the DA connection, attaching the info-message
		/// handler to each one only after it opens. If the DA open fails, the EA connection is
		/// closed and nulled before the exception is raised, so a failed constructor leaves no open
		/// connection behind. Open failures are wrapped in ApplicationException with the inner
		/// exception kept.
		/// </summary>
		private void PrepareAnalyticsDataProcess( string serverNameEA, string databaseNameEA, string serverNameAI, string databaseNameAI, string userName, string password )
		{
			_previousDatabaseUsed = "";
			_traceStatementCount = 0;

			_serverNameEA = serverNameEA;
			_databaseNameEA = databaseNameEA;
			_serverNameDA = serverNameAI;
			_databaseNameDA = databaseNameAI;

			if( userName == null )
			{
				_Connection = new SqlConnection(
					"Data Source=" + serverNameEA +
					";Initial Catalog=" + databaseNameEA +
					";Integrated Security=SSPI" );

				_ConnectionDA = new SqlConnection(
					"Data Source=" + serverNameAI +
					";Initial Catalog=" + databaseNameAI +
					";Integrated Security=SSPI" );
			}
			else
			{
				_Connection = new SqlConnection(
					"Data Source=" + serverNameEA +
					";Initial Catalog=" + databaseNameEA +
					";User Id=" + userName +
					";Password=" + password );

				_ConnectionDA = new SqlConnection(
					"Data Source=" + serverNameAI +
					";Initial Catalog=" + databaseNameAI +
					";User Id=" + userName +
					";Password=" + password );
			}

			try
			{
				_Connection.Open();
				_Connection.InfoMessage += new SqlInfoMessageEventHandler( HandleSQLInformationMessage );
			}
			catch ( Exception x )
			{
				throw new ApplicationException( "Failed to open e-automate database: " + x.Message, x );
			}

			try
			{
				_ConnectionDA.Open();
				_ConnectionDA.InfoMessage += new SqlInfoMessageEventHandler( HandleSQLInformationMessage );
			}
			catch ( Exception x )
			{
				_Connection.Close();
				_Connection = null;
				throw new ApplicationException( "Failed to open analytics database: " + x.Message, x );
			}
		}

		/// <summary>
		/// Rebuilds and reopens each connection only if its State is Closed. It returns null on
		/// success or an error text on failure. The login comes from Common.SqlUserName and the
		/// decrypted Common.SqlPassword, not from the constructor arguments. The DA connection is
		/// tried only if the EA step produced no error. Because ExecuteNonQuery appends the result
		/// to a string, a null result adds nothing there.
		/// </summary>
		public string ReOpenConnectionsIfRequired()
		{
			string text = null;

			if( _Connection.State == ConnectionState.Closed )
			{
				try
				{
					string connectionText = "Data Source=" + _serverNameEA + ";Initial Catalog=" + _databaseNameEA +
						";User Id=" + Common.SqlUserName +
						";Password=" + DG.Common.Utils.Encryption.Legacy.SimpleCrypt( Common.CurrentEncType, Common.SqlPassword, DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false );

					_Connection = new SqlConnection( connectionText );

					_Connection.Open();
					_Connection.InfoMessage += new SqlInfoMessageEventHandler( HandleSQLInformationMessage );
				}
				catch(Exception x)
				{
					text = "Failed to re-open e-automate database: " + x.Message;
				}
			}

			if(text == null)
			{
				if( _ConnectionDA.State == ConnectionState.Closed )
				{
					try
					{
						string connectionText = "Data Source=" + _serverNameDA + ";Initial Catalog=" + _databaseNameDA +
							";User Id=" + Common.SqlUserName +
							";Password=" + DG.Common.Utils.Encryption.Legacy.SimpleCrypt( Common.CurrentEncType, Common.SqlPassword, DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false );

						_ConnectionDA = new SqlConnection( connectionText );

						_ConnectionDA.Open();
						_ConnectionDA.InfoMessage += new SqlInfoMessageEventHandler( HandleSQLInformationMessage );
					}
					catch(Exception x)
					{
						text = "Failed to re-open analytics database: " + x.Message;
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Reads the current schema version first, then switches the shared Connection helper to
		/// the EA database for two scripts, and then to the DA database for the last script. Each
		/// script commits or rolls back in its own transaction, so a failure in a later script
		/// leaves the earlier scripts committed. Any failure is rethrown as one
		/// ApplicationException whose message includes the inner message.
		/// </summary>
		private void ProcessAnalyticsSchemaUpdates( IProgressIndicator progress )
		{
			string currentVersion = null;

			try
			{
				if(progress	!= null)
				{
					progress.InitStage( 0, "Checking for required schema updates..." );
				}

				currentVersion = CurrentAnalyticsSchemaVersion();

				// Closing before each OpenConnection makes the following scripts run against the
				// database that was just opened, not the one used before.
				Connection.CloseConnections();

				Connection.OpenConnection( _serverNameEA, _databaseNameEA, Common.SqlUserName,
					DG.Common.Utils.Encryption.Legacy.SimpleCrypt( Common.CurrentEncType, Common.SqlPassword,
						DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false ),
					Common.ExecutingAppName );

				ExecuteResourceScript( "UpdateLiveAnalyticsSchema.sql", "update live schema", currentVersion );
				ExecuteResourceScript( "InstallAnalyticsEViews.sql", "update analytics e-views", currentVersion );

				Connection.CloseConnections();

				Connection.OpenConnection( _serverNameDA, _databaseNameDA, Common.SqlUserName,
					DG.Common.Utils.Encryption.Legacy.SimpleCrypt( Common.CurrentEncType, Common.SqlPassword,
						DG.Common.Utils.Encryption.Legacy.UnMangle("ÅäòÞòt\u00A0ÆáÜ§è\u00A0ÞðÊî@ôÐå@óàåÆéÌéÊä@æÒìÊ."), false ),
					Common.ExecutingAppName );

				ExecuteResourceScript( "UpdateAnalyticsSchema.sql", "update analytics schema", currentVersion );
			}
			catch( Exception x )
			{
				throw new ApplicationException( "Failed to process schema updates!" + System.Environment.NewLine + x.Message, x );
			}
		}



		/// <summary>
		/// Loads the script from an embedded resource named "da_DataProcessAPP." plus the file
		/// name, so a missing or renamed resource raises ApplicationException before any SQL runs.
		/// </summary>
		private void ExecuteResourceScript( string resourceScriptName, string actionTitle, string currentVersion )
		{
			System.IO.Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream( "da_DataProcessAPP." + resourceScriptName );

			if( scriptStream == null )
			{
				throw new ApplicationException( "Could not load " + actionTitle + " resource!" );
			}

			string script = null;
			string problem = null;

			script = new StreamReader( scriptStream ).ReadToEnd();

			if( script != null )
			{
				// The version placeholder is replaced both bare and inside a quoted literal, and
				// the two database-name tokens are replaced with the configured names, before the
				// whole script is run as one string.
				script = script.Replace( "[<Current Version>]", currentVersion )
					.Replace( "'[<INSTALL>]';", "'" + currentVersion + "';" )
					.Replace( "[<eautomate>]", _databaseNameEA )
					.Replace( "[AnalyticsDBName]", _databaseNameDA );

				// The transaction name "Script" has to match the rollback and commit calls below.
				Connection.BeginTrans( "Script" );

				if( !Connection.RunScriptFromString( script, out problem ) )
				{
					Connection.RollbackTrans( "Script" );

					throw new ApplicationException( "Failed to " + actionTitle + "!" + System.Environment.NewLine + problem );
				}
				else
				{
					Connection.CommitTrans(	"Script" );
				}
			}
		}

		//
		// Begin SQL trace
		//

		private void InitiateTrace()
		{
			// Tracing is switched on only by the fixed trace directory existing; the file inside
			// it is overwritten on each run, because append is false.
			_traceSQLEnabled = Directory.Exists( @"C:\DA_Trace" );

			if( _traceSQLEnabled )
			{
				_traceStream = new StreamWriter( @"C:\DA_Trace\DA_DataProcess.sql", false, Encoding.UTF8 );
				// The header reads the timeout, cutoff and diagnostics values, so
				// InitializeDataProcessOptions must already have run for it to show real settings.
				// Starting with SET NOCOUNT ON lets the trace file itself be run as a script.
				_traceStream.WriteLine( "/*" + System.Environment.NewLine +
					" * Digital Analytics SQL Trace - " + DateTime.Now.ToString( "dd-MMM-yyyy hh:mm:ss", new CultureInfo( "En-US" ) ) + System.Environment.NewLine +
					" *" + System.Environment.NewLine +
					" * e-automate: " + _databaseNameEA + System.Environment.NewLine +
					" * analytics:  " + _databaseNameDA + System.Environment.NewLine +
					" *" + System.Environment.NewLine +
					" * SQL timeout multiplier: " + _SQLTimeoutMultiplier.ToString() + System.Environment.NewLine +
					" * Latest cutoff: " + _latestDateTimeValue.ToString( "dd-MMM-yyyy HH:mm:ss" ) + System.Environment.NewLine +
					" * Regular SQL timeout in seconds: " + _regularTimeoutInSeconds.ToString("N0") + System.Environment.NewLine +
					" * Huge SQL timeout in seconds: " + _hugeTimeoutInSeconds.ToString("N0") + System.Environment.NewLine +
					( _diagnosticsEnabled ? " * Diagnostics file: " + _diagnosticsFileName : " * Diagnostics writing is not enabled" ) + System.Environment.NewLine +
					( _keepIntermediateTablesAlways ? " * Keep intermediate tables always: true" + System.Environment.NewLine : "" ) +
					" *" + System.Environment.NewLine +
					" */" + System.Environment.NewLine +
					"SET NOCOUNT ON;" );

			}
		}

		//
		// End SQL trace
		//

		private void TerminateTrace()
		{
			// Writes any buffered text that has not reached the 32 KB flush size, then a footer,
			// and closes the stream. Nulling the stream means a second call does nothing in this
			// branch.
			if( _traceSQLEnabled && _traceStream != null )
			{
				if( _traceInformation.Length > 0 )
				{
					_traceStream.WriteLine( _traceInformation.ToString() );
					_traceInformation.Remove( 0, _traceInformation.Length );
				}

				_traceStream.WriteLine( new String( '-', 32 ) );
				_traceStream.WriteLine( "---- End of trace - " + DateTime.Now.ToString( "dd-MMM-yyyy hh:mm:ss", new CultureInfo( "En-US" ) ) + " ----" );

				_traceStream.Close();
				_traceStream = null;
			}

			if( _diagnosticsEnabled )
			{
				StreamWriter sw = null;

				try
				{
					// Opening with append true adds the footer after whatever earlier runs and
					// this run wrote; write errors are swallowed, so diagnostics never stop
					// processing.
					sw = new StreamWriter( _diagnosticsFileName, true, Encoding.UTF8 );
					sw.WriteLine( "---- End of analytics processing diagnostics ----" );
					sw.WriteLine( "" );
				}
				catch
				{
					// Just ignore errors - no diagnostics!
				}
				finally
				{
					if( sw != null )
					{
						sw.Close();
						sw = null;
					}
				}
			}
		}

		private void RecordSQLTrace( string sql, bool forAnalytics )
		{
			RecordSQLTrace( sql, forAnalytics, false );
		}

		/// <summary>
		/// Pending server info messages are recorded first, so they appear under the statement that
		/// produced them, before the next statement's text. A USE line is written only when the
		/// target database changes, for example EA, EA, DA gives a USE line before the first and
		/// the third statement. Stored procedures are logged as a comment line, while other SQL is
		/// followed by GO so the trace can be run batch by batch.
		/// </summary>
		private void RecordSQLTrace( string sql, bool forAnalytics, bool isStoredProcedure )
		{
			if( _traceSQLEnabled )
			{
				string toUseDatabase = forAnalytics ? _databaseNameDA : _databaseNameEA;

				RecordSQLInformational();

				_traceInformation.Append( System.Environment.NewLine );

				if( _previousDatabaseUsed != toUseDatabase )
				{
					_traceInformation.Append( "USE " );
					_traceInformation.Append( toUseDatabase );

					_traceInformation.Append( ";\n\n" );

					_previousDatabaseUsed = toUseDatabase;
				}

				if( isStoredProcedure )
				{
					_traceInformation.Append( "---- Execute stored procedure '" );
					_traceInformation.Append( sql );
					_traceInformation.Append( "'\n" );
				}
				else
				{
					_traceInformation.Append( sql );
					_traceInformation.Append( System.Environment.NewLine );
					_traceInformation.Append( "GO\n" );
				}

				_traceStatementCount++;

				FlushTraceFile();
			}
		}

		/// <summary>
		/// Appends the row count with thousands separators and the compact elapsed time, for
		/// example "Records affected: 1,250 -- 0h:0m:12s".
		/// </summary>
		private void RecordSQLAffected( DateTime started, int quantity )
		{
			if( _traceSQLEnabled )
			{
				_traceInformation.Append( "--------> Records affected: " );
				_traceInformation.Append( quantity.ToString( "N0" ) );
				_traceInformation.Append( " -- " );
				_traceInformation.Append( this.ElapsedTimeSince( started ) );
				_traceInformation.Append( System.Environment.NewLine );

				FlushTraceFile();
			}
		}

		private void RecordSQLInformational()
		{
			//
			// Record Informational SQL output to the trace if needed
			//

			if( _traceSQLEnabled && _SQLWarningInformation.Length > 0 )
			{
				_traceInformation.Append( "--------> SQLInfo: " );
				_traceInformation.Append( _SQLWarningInformation );
				_traceInformation.Append( System.Environment.NewLine );

				_SQLWarningInformation = "";

				FlushTraceFile();

			}

			//
			// Also send 'info' to diagnostics if needed
			//
			if( _diagnosticsEnabled && _SQLWarningInformation.Length > 0 )
			{
				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter( _diagnosticsFileName, true, Encoding.UTF8 );
					sw.WriteLine( "--------> SQLInfo: " + _SQLWarningInformation );
				}
				catch
				{
					// just ignore errors
				}
				finally
				{
					if( sw != null )
					{
						sw.Close();
						sw = null;
					}
				}

			}

		}

		private void RecordSQLException(  System.Exception ex, bool ignoreException, string sqlStatement )
		{
			RecordSQLException( ex, ignoreException, null, sqlStatement);
		}

		/// <summary>
		/// The trace entry is flushed at once (forced) so the error text reaches disk even if the
		/// process stops right after. The diagnostics file gets the full SQL statement as well,
		/// which the trace already holds from RecordSQLTrace.
		/// </summary>
		private void RecordSQLException(  System.Exception ex, bool ignoreException, string prefix, string sqlStatement )
		{
			_sqlExceptionThrown = !ignoreException;

			if( _traceSQLEnabled )
			{
				_traceInformation.Append( "-------->> " );
				if( ignoreException )
				{
					_traceInformation.Append( "Ignoring " );
				}
				if( prefix != null )
				{
					_traceInformation.Append( prefix );
					_traceInformation.Append( " -- " );
				}
				_traceInformation.Append( "Exception: " );
				_traceInformation.Append( ex.Message );
				_traceInformation.Append( System.Environment.NewLine );

				FlushTraceFile( true );
			}

			if( _diagnosticsEnabled )
			{
				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(_diagnosticsFileName, true, Encoding.UTF8 );
					sw.WriteLine("-------->> SQL:" + System.Environment.NewLine + sqlStatement);
					sw.WriteLine("-------->> " + (ignoreException ? "Ignored -- " : "")  +
						(prefix != null ? prefix : "")  + " Exception: " + ex.Message);
				}
				catch
				{
					// just ignore errors
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
						sw = null;
					}
				}
			}
		}

		private void RecordSelectTime( int records, DateTime started )
		{
			if( _traceSQLEnabled )
			{
				_traceInformation.Append( "--------> Records: " );
				_traceInformation.Append( records.ToString( "N0" ) );
				_traceInformation.Append( " -- " );
				_traceInformation.Append( this.ElapsedTimeSince( started ) );
				_traceInformation.Append( System.Environment.NewLine );

				FlushTraceFile();
			}
		}

		private void RecordElapsedTime( DateTime started )
		{
			if( _traceSQLEnabled )
			{
				_traceInformation.Append( "---> Elapsed: " );
				_traceInformation.Append( this.ElapsedTimeSince( started ) );
				_traceInformation.Append( System.Environment.NewLine );

				FlushTraceFile();
			}
		}

		/// <summary>
		/// Does nothing even when tracing is on; GO lines are written by RecordSQLTrace instead.
		/// </summary>
		private void InsertGoInTrace()
		{
			if( _traceSQLEnabled )
			{
			}
		}

		private void RecordProcessStep( string stepText )
		{
			if( _traceSQLEnabled )
			{
				_traceInformation.Append( System.Environment.NewLine );
				_traceInformation.Append( "--------\n");
				_traceInformation.Append( "--------  " );
				_traceInformation.Append( stepText );
				_traceInformation.Append( "\n--------\n");

				FlushTraceFile();
			}
		}

		private void RecordInformationalText( string information )
		{
			if( _traceSQLEnabled )
			{
				// Always start such records on a new line for reading
				_traceInformation.Append( System.Environment.NewLine );

				if( information.StartsWith( "/*" ) )
				{
					// Assume multiline comment already included
					_traceInformation.Append( "--------" );
					_traceInformation.Append( System.Environment.NewLine );
					_traceInformation.Append( information );
					_traceInformation.Append( "--------" );

					return;
				}

				_traceInformation.Append("---- "
					+ "!!!! " + information
					+ "!!!!"
					+ "");
			}
		}

		private void FlushTraceFile()
		{
			FlushTraceFile( false );
		}

		/// <summary>
		/// Writes the buffer only when forced or once it holds at least 32 × 1024 = 32,768
		/// characters, then empties it. It uses _traceStream directly, so it relies on callers
		/// having checked _traceSQLEnabled.
		/// </summary>
		private void FlushTraceFile( bool forced )
		{
			if( forced || _traceInformation.Length >= 32 * 1024 )
			{
				_traceStream.WriteLine( _traceInformation.ToString() );
				_traceInformation.Remove( 0, _traceInformation.Length );
			}
		}

		private string ElapsedTimeSince( DateTime startTime )
		{
			return ElapsedTimeSince( startTime, false );
		}

		/// <summary>
		/// The compact form prints the Hours, Minutes and Seconds components, for example 5 min 3 s
		/// gives "0h:5m:3s". Whole days fall outside the Hours component and are not shown. Both
		/// forms add " ++++" when the total is at least 4 minutes, as in that example.
		/// </summary>
		private string ElapsedTimeSince( DateTime startTime, bool withExpandedForm )
		{
			StringBuilder eb = new StringBuilder();
			TimeSpan elapsed = DateTime.Now - startTime;

			if( withExpandedForm )
			{
				// The expanded form leaves out zero hours and zero minutes and takes the
				// lowercased unit words from the string resources, so 1 h 0 m 7 s shows only an
				// hour part and a seconds part.
				eb.Append( " [" );

				if( elapsed.Hours > 0 )
				{
					eb.Append( elapsed.Hours.ToString() + " " + Strings.StringGet( "", "Hours", Ops.NoConversion ).ToLower() + " " );
				}

				if( elapsed.Minutes > 0 )
				{
					eb.Append( elapsed.Minutes.ToString() + " " + Strings.StringGet( "", "minutes", Ops.NoConversion ).ToLower() + " " );
				}

				eb.Append( elapsed.Seconds.ToString() + " " + Strings.StringGet( "", "Seconds", Ops.NoConversion ).ToLower() );

				eb.Append( "]" );

				if( elapsed.TotalMinutes >= _LongExecutionMinutesThreshold )
				{
					eb.Append( " ++++" );
				}
			}
			else
			{
				eb.Append( elapsed.Hours.ToString( "N0" ) + "h:" + elapsed.Minutes.ToString( "N0" ) + "m:" + elapsed.Seconds.ToString( "N0" ) + "s" );
				if( elapsed.TotalMinutes >= _LongExecutionMinutesThreshold )
				{
					eb.Append( " ++++" );
				}
			}
			
			return eb.ToString();
		}

		//
		// End SQL trace management ----------

		private object ExecuteScalar( string sql )
		{
			return ExecuteScalar( sql, false, 240 );
		}

		private object ExecuteScalar( string sql, bool fromAnalytics )
		{
			return ExecuteScalar( sql, fromAnalytics, 240 );
		}

		/// <summary>
		/// The timeout is scaled and truncated, for example 240 × 1.25 = 300 s; a negative value
		/// keeps the command's default. Errors are recorded as not ignored and then rethrown.
		/// </summary>
		private object ExecuteScalar( string sql, bool fromAnalytics, int timeoutValue )
		{
			RecordSQLTrace( sql, fromAnalytics );

			DateTime started = DateTime.Now;

			SqlCommand cmd = new SqlCommand( sql, fromAnalytics ? _ConnectionDA : _Connection );

			if( timeoutValue >= 0 )
			{
				cmd.CommandTimeout = (int)( timeoutValue * _SQLTimeoutMultiplier );
			}

			object result = null;

			try
			{
				result = cmd.ExecuteScalar();
			}
			catch( Exception ex )
			{
				RecordSQLException( ex, false, sql );
				throw ex;
			}

			RecordElapsedTime( started );
			RecordSQLInformational();

			return result;
		}



		private DataTable ExecuteSelectQuery( string sql )
		{
			return ExecuteSelectQuery( sql, false );
		}

		private DataTable ExecuteSelectQuery( string sql, bool inAnalytics )
		{
			// A timeout of -1 skips the CommandTimeout assignment below, so SqlCommand keeps its
			// default timeout.
			return ExecuteSelectQuery( sql, inAnalytics, -1 );
		}

		private DataTable ExecuteSelectQuery( string sql, bool inAnalytics, int timeoutValue )
		{
			return ExecuteSelectQuery( sql, inAnalytics, timeoutValue, null );
		}

		private DataTable ExecuteSelectQuery( string sql, bool inAnalytics, int timeoutValue, SqlTransaction withinTransaction )
		{
			RecordSQLTrace( sql, inAnalytics );

			DateTime started = DateTime.Now;

			SqlCommand cmd = new SqlCommand( sql, inAnalytics ? _ConnectionDA : _Connection, withinTransaction );
			SqlDataAdapter SDA = new SqlDataAdapter( cmd );

			DataTable dt = new DataTable( "Query" );

			if( timeoutValue >= 0 )
			{
				cmd.CommandTimeout = (int)( timeoutValue * _SQLTimeoutMultiplier );
			}

			// An open shared transaction replaces any transaction passed in as withinTransaction.
			if( _dataTransaction != null )
			{
				cmd.Transaction = _dataTransaction;
			}


			try
			{
				SDA.Fill( dt );

			}
			catch( Exception ex )
			{
				RecordSQLException( ex, false, sql );
				throw ex;
			}

			RecordSelectTime( dt.Rows.Count, started );
			RecordSQLInformational();

			return dt;
		}


		private void ExecuteNonQuery( string sql )
		{
			ExecuteNonQuery( sql, false );
		}

		private void ExecuteNonQuery( string sql, bool inAnalytics )
		{
			ExecuteNonQuery( sql, inAnalytics, -1 );
		}

		private void ExecuteNonQuery( string sql, int timeoutValue )
		{
			ExecuteNonQuery( sql, false, timeoutValue );
		}

		/// <summary>
		/// The inAnalytics flag picks the DA connection; the traced database is later found by
		/// comparing the command's connection with _ConnectionDA.
		/// </summary>
		private void ExecuteNonQuery( string sql, bool inAnalytics, int timeoutValue )
		{
			SqlCommand cmd = new SqlCommand( sql, inAnalytics ? _ConnectionDA : _Connection );
			ExecuteNonQuery( cmd, timeoutValue );
		}

		private void ExecuteNonQuery( SqlCommand cmd )
		{
			ExecuteNonQuery(cmd, -1);
		}

		private void ExecuteNonQuery( SqlCommand cmd, int timeoutValue )
		{
			// Callers that do not choose get rethrowing behaviour; passing false records the error
			// as ignored and lets processing continue.
			ExecuteNonQuery( cmd, timeoutValue, true); // by default throw exception
		}

		private void ExecuteNonQuery( SqlCommand cmd, int timeoutValue, bool reThrowException )
		{
			RecordSQLTrace( cmd.CommandText, cmd.Connection == _ConnectionDA, cmd.CommandType == CommandType.StoredProcedure ); // _ConnectionDA is analytics db

			if( timeoutValue >= 0 )
			{
				cmd.CommandTimeout = (int)( timeoutValue * _SQLTimeoutMultiplier );
			}

			// Just in case transactions are NOT being used
			if( _dataTransaction != null )
			{
				cmd.Transaction = _dataTransaction;
			}

			try
			{
				DateTime started = DateTime.Now;

				RecordSQLAffected( started, cmd.ExecuteNonQuery() );
				RecordSQLInformational();
				if( _determineRecordsAffected )
				{
					SqlCommand cmdAffected = new SqlCommand( "SELECT @@ROWCOUNT", cmd.Connection, cmd.Transaction );
					_recordsAffected = (int)cmdAffected.ExecuteScalar();
				}
			}
			catch( System.Data.SqlClient.SqlException sql_ex )
			{
				string message = "SQL Exception Number: " + sql_ex.Number.ToString();

				// Known server error numbers get a short label for the trace and diagnostics; any
				// other number keeps the generic "SQL Exception Number: n" text.
				switch( sql_ex.Number )
				{
					case -2:
						message = "Client Timeout";
						_timedOutOnSQLExecution = true;
						break;

					case 701:
						message = "Out of Memory";
						break;

					case 8651:
						message = "Low memory condition";
						break;

					case 1204:
						message = "Lock Issue";
						break;

					case 1205:
						message = "Deadlock Victim";
						break;

					case 1222:
						message = "Lock Request Timeout";
						break;

					case 8645:
						message = "Timeout waiting for memory resource";
						break;
				}

				//even it the exception is reThrown, still tries to reopen connection
				message += ReOpenConnectionsIfRequired();
				RecordSQLException( sql_ex, !reThrowException, message, cmd.CommandText );
				if( reThrowException )
				{
					throw sql_ex;
				}
			}
			catch( Exception ex )
			{
				RecordSQLException( ex, !reThrowException, cmd.CommandText );
				if( reThrowException )
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// A call while a transaction is already open does nothing, even if it names the other
		/// connection.
		/// </summary>
		private void BeginSQLTransaction( bool inAnalytics )
		{
			if( _dataTransaction == null )
			{
				SqlConnection db = inAnalytics ? _ConnectionDA : _Connection;
				_dataTransaction = db.BeginTransaction();
			}
		}

		/// <summary>
		/// Commits or rolls back and then clears the field, so BeginSQLTransaction can start a new
		/// one; with no open transaction, it does nothing.
		/// </summary>
		private void TerminateSQLTransaction( bool wasSuccessful )
		{
			if( _dataTransaction != null )
			{
				if( wasSuccessful )
				{
					_dataTransaction.Commit();
				}
				else
				{
					_dataTransaction.Rollback();
				}
				_dataTransaction = null;
			}
		}

		private void InitializeDataProcessOptions()
		{
			// The options file is looked for in the directory of the entry assembly, not the
			// current directory.
			string optionFile = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetEntryAssembly().Location ) + @"\" + _optionFileName;
			StreamReader sr = null;

			// Defaults are set before reading, so a missing file, an unreadable file or a bad
			// single entry leaves working values: multiplier 1.0, cutoff now, regular 40 min =
			// 2,400 s and huge 6 h = 21,600 s.
			_SQLTimeoutMultiplier = (decimal)1.0;
			_latestDateTimeValue = DateTime.Now;
			_regularTimeoutInSeconds = (int)TimeSpan.Parse( "0:40:0" ).TotalSeconds;
			_hugeTimeoutInSeconds = (int)TimeSpan.Parse( "6:0:0" ).TotalSeconds;
			_diagnosticsEnabled = false;
			_diagnosticsFileName = null;
			_keepIntermediateTablesIfExceptionThrown = false;
			_keepIntermediateTablesAlways = false;

			try
			{
				if( File.Exists( optionFile ) )
				{
					sr = new StreamReader( optionFile );

					DAXML.DigitalAnalytics daOptions = DAXML.DigitalAnalytics.Deserialize( sr.ReadToEnd() );

					// Each option is parsed in its own try block, so one bad value keeps only that
					// default. The multiplier is parsed with the invariant culture, while the
					// dates use the current culture.
					try
					{
						_SQLTimeoutMultiplier = decimal.Parse( daOptions.Options.SQLCommandTimeOutMultiplier, CultureInfo.InvariantCulture );
					}
					catch
					{
						// Ignore any issue
					}

					try
					{
						_latestDateTimeValue = DateTime.Parse( daOptions.Options.ProcessingCutoffDateTime );
					}
					catch
					{
						// Ignore any issue
					}

					try
					{
						_oldestDateTimeValue = DateTime.Parse( daOptions.Options.OldestCutoffDateTime );
					}
					catch
					{
						// Ignore any issue
					}

					try
					{
						// TimeSpan text such as "1:30:0" gives 5,400 seconds.
						_regularTimeoutInSeconds = (int)TimeSpan.Parse( daOptions.Options.RegularSQLTimeout ).TotalSeconds;
					}
					catch
					{
						// Ignore any issue
					}

					try
					{
						_hugeTimeoutInSeconds = (int)TimeSpan.Parse( daOptions.Options.HugeSQLTimeout ).TotalSeconds;
					}
					catch
					{
						// Ignore any issue
					}
					try
					{
						_diagnosticsFileName = daOptions.Options.DiagnosticsFileName;
						// An empty value or "NONE" in any case turns diagnostics off, as does a
						// missing directory. Otherwise a header line is appended as a test write,
						// and diagnostics are enabled only if that write succeeds. A null value
						// throws on Length and lands in the outer catch, which also disables
						// diagnostics.
						if( _diagnosticsFileName.Length > 0 && _diagnosticsFileName.ToUpper() != "NONE" )
						{
							if( Directory.Exists( Path.GetDirectoryName( _diagnosticsFileName ) ) )
							{
								StreamWriter sw = null;
								try
								{
									sw = new StreamWriter( _diagnosticsFileName, true, Encoding.UTF8 );

									sw.WriteLine( "---- Digital Analytics diagnostics file initiated at " + DateTime.Now.ToString() + " ----" );

									sw.Close();
									sw = null;

									_diagnosticsEnabled = true;
								}
								catch
								{
									// Failed for some reason - reset _diagnosticsFileName and ignore the error
									_diagnosticsFileName = null;
								}
								finally
								{
									if( sw != null )
									{
										sw.Close();
									}
								}
							}
							else
							{
								_diagnosticsFileName = null;
							}
						}
						else
						{
							_diagnosticsFileName = null;
						}
					}
					catch
					{
						// Ignore any issue
						_diagnosticsEnabled = false;
						_diagnosticsFileName = null;
					}

					try
					{
						// A missing element makes ToLower throw, and the catch then leaves the
						// flag false.
						string val = daOptions.Options.KeepIntermediateTablesIfExceptionThrown.ToLower();
						_keepIntermediateTablesIfExceptionThrown = val == "yes" || val == "true" || val == "1";
					}
					catch
					{
						// Ignore any issue
						_keepIntermediateTablesIfExceptionThrown = false;
					}

					try
					{
						string val = daOptions.Options.KeepIntermediateTablesAlways.ToLower();
						_keepIntermediateTablesAlways = val == "yes" || val == "true" || val == "1";
					}
					catch
					{
						// Ignore any issue
						_keepIntermediateTablesAlways = false;
					}
				}
			}
			catch
			{
				// We don't care about errors here - just use default values if they arise
			}
			finally
			{
				if( sr != null )
				{
					sr.Close();
				}
			}
		}

		/// <summary>
		/// Static because the handler is shared by both connections. It joins the messages of one
		/// event with a newline and an indented arrow, and appends them to any text that
		/// RecordSQLInformational has not yet consumed. Since the string is static, messages from
		/// every instance gather in the same place.
		/// </summary>
		protected static void HandleSQLInformationMessage( object sender, SqlInfoMessageEventArgs args )
		{
			StringBuilder sb = new StringBuilder();

			foreach( SqlError err in args.Errors )
			{
				if( sb.Length > 0 )
				{
					sb.Append( System.Environment.NewLine );
					sb.Append( "    ----> " );
				}
				sb.Append( err.Message );
			}

			if( sb.Length > 0 )
			{
				_SQLWarningInformation = ( _SQLWarningInformation.Length > 0 ? _SQLWarningInformation + System.Environment.NewLine : "" ) + sb.ToString();
			}
		}



		//
		// Start pre-analytics updates
		//

		private void PerformPreAnalyticsUpdates()
		{
			// The marker text sits in the trace buffer until the next flush.
			RecordInformationalText( "Performing pre-analytics updates..." );

			// Find, update and move records with 'Partial' in AvalaraTxCodeID to TaxScheduleID.
			PerformAvalaraTaxCodeIDFixups();
			
			RecordInformationalText( "Completed pre-analytics updates." );
		}

		//
		// End pre-analytics updates
		//
	}
}
