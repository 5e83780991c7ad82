using System;
using System.Text;
using System.Xml;


namespace da_ConfigureAPP
{
  /// <summary>
  /// Represents an entry in the .NET configuration file.
  /// </summary>
  public class ConfigFileEntry
  {
    #region Private Members

    /// <summary>
    /// The XML node in the document.
    /// </summary>
    private XmlNode         _entryNode;

    /// <summary>
    /// The original key attribute value.
    /// </summary>
    private string          _originalKey;

    /// <summary>
    /// The key value.
    /// </summary>
    private string          _key;

    /// <summary>
    /// The path of the application.
    /// </summary>
    private string          _applicationPath;

    /// <summary>
    /// The command line.
    /// </summary>
    private string          _commandLine;

    /// <summary>
    /// The DG Server.
    /// </summary>
    private string          _dgServer;
    
    /// <summary>
    /// The SQL Server.
    /// </summary>
    private string          _sqlServer;

    /// <summary>
    /// The company ID.
    /// </summary>
    private string          _companyID;

    /// <summary>
    /// The database name.
    /// </summary>
    private string          _databaseName;

    /// <summary>
    /// The account name.
    /// </summary>
    private string          _accountName;

    /// <summary>
    /// The account password.
    /// </summary>
    private string          _password;

    /// <summary>
    /// The execution time.
    /// </summary>
    private string          _executionTime;

    /// <summary>
    /// The execution frequency in days.
    /// </summary>
    private int             _executionFrequencyDays;

    /// <summary>
    /// Whether to output in verbose mode.
    /// </summary>
    private bool            _verboseMode;

    /// <summary>
    /// Whether the entry is enabled.
    /// </summary>
    private bool            _enabledMode;

    /// <summary>
    /// Whether the entry is new to the file.
    /// </summary>
    private bool            _isNew;

    /// <summary>
    /// Whether the entry has been changd.
    /// </summary>
    private bool            _isChanged;

    /// <summary>
    /// Whether the entry is to be deleted.
    /// </summary>
    private bool            _isToBeDeleted;

    #endregion
    #region Public Members

    /// <summary>
    /// Gets and Sets the XmlNode.
    /// </summary>
    public XmlNode EntryNode
    {
      set { _entryNode = value; }
      get { return _entryNode; }
    }

    /// <summary>
    /// Gets the original key.
    /// </summary>
    public string KeyID
    {
      get { return _originalKey; }
    }

    /// <summary>
    /// Gets and Sets the key value.
    /// </summary>
    public string KeyValue
    {
      set
      {
        // This compares against the original key, not the current one. Setting the key back to its
        // original value is ignored, and the earlier changed key stays.
        if( _originalKey != value )
        {
          _key = value;
          _isChanged = true;
        }
      }
      get { return _key; }
    }

    /// <summary>
    /// Gets and Sets the application path.
    /// </summary>
    public string ApplicationPath
    {
      set
      {
        if( _applicationPath != value )
        {
          _applicationPath = value;
          _isChanged = true;
        }
      }
      get { return _applicationPath; }
    }

    /// <summary>
    /// Gets and Sets the DG|net Server name.
    /// </summary>
    public string DGServer
    {
      set
      {
        if( _dgServer != value )
        {
          _dgServer = value;
          _isChanged = true;
        }
      }
      get { return _dgServer; }
    }

    /// <summary>
    /// Gets and Sets the SQL Server name.
    /// </summary>
    public string SQLServer
    {
      set
      {
        if( _sqlServer != value )
        {
          _sqlServer = value;
          _isChanged = true;
        }
      }
      get { return _sqlServer; }
    }

    /// <summary>
    /// Gets and Sets the company name.
    /// </summary>
    public string CompanyID
    {
      set
      {
        if( _companyID != value )
        {
          _companyID = value;
          _isChanged = true;
        }
      }
      get { return _companyID; }
    }

    /// <summary>
    /// Gets and Sets the database name.
    /// </summary>
    public string DatabaseName
    {
      set
      {
        if( _databaseName != value )
        {
          _databaseName = value;
          _isChanged = true;
        }
      }
      get { return _databaseName; }
    }

    /// <summary>
    /// Gets and Sets the account name.
    /// </summary>
    public string AccountName
    {
      set
      {
        if( _accountName != value )
        {
          _accountName = value;
          _isChanged = true;
        }
      }
      get { return _accountName; }
    }

    /// <summary>
    /// Gets and Sets the account password.
    /// </summary>
    public string Password
    {
      set
      {
        if( _password != value )
        {
          _password = value;
          _isChanged = true;
        }
      }
      get { return _password; }
    }

    /// <summary>
    /// Gets and Sets the execution time (format "hh:mm:ss").
    /// </summary>
    public string ExecutionTime
    {
      set
      {
        if( _executionTime != value )
        {
          _executionTime = value;
          _isChanged = true;
        }
      }
      get { return _executionTime; }
    }

    /// <summary>
    /// Gets and Sets the execution frequency in days. (1==daily, 7==weekly, ...)
    /// </summary>
    public int ExecutionDays
    {
      set
      {
        if( _executionFrequencyDays != value )
        {
          _executionFrequencyDays = value;
          _isChanged = true;
        }
      }
      get { return _executionFrequencyDays; }
    }

    /// <summary>
    /// Gets and Sets whether to execute in verbose mode.
    /// </summary>
    public bool InVerboseMode
    {
      set
      {
        if( _verboseMode != value )
        {
          _verboseMode = value;
          _isChanged = true;
        }
      }
      get { return _verboseMode; }
    }

    /// <summary>
    /// Gets and Sets whether the entry is enabled (run in scheduler.exe).
    /// </summary>
    public bool IsEnabled
    {
      set
      {
        if( _enabledMode != value )
        {
          _enabledMode = value;
          _isChanged = true;
        }
      }
      get { return _enabledMode; }
    }

    /// <summary>
    /// Gets and Sets the execution time as a DateTime value.
    /// </summary>
    public DateTime TimeOfDay
    {
      set 
      {
        // Convert into the ExecutionTime field.
        //
        ExecutionTime = value.ToString("HH:mm:ss");
      }
      get 
      {
        // Retrieve from the ExecutionTime field.
        //
        try
        {
          // If the stored time is unparseable or null, the current time is shown instead of
          // throwing.
          return DateTime.Parse( _executionTime );
        }
        catch
        {
          return DateTime.Now;
        }
      }
    }

    /// <summary>
    /// Gets whether the entry is new.
    /// </summary>
    public bool IsNew
    {
      get { return _isNew; }
    }

    /// <summary>
    /// Gets whether the entry has changed.
    /// </summary>
    public bool IsChanged
    {
      // A new entry is written in full as new, so it never reports as changed.
      get { return _isChanged && !_isNew; }
    }

    /// <summary>
    /// Gets whether the entry is to be deleted.
    /// </summary>
    public bool IsToBeDeleted
    {
      get { return _isToBeDeleted; }
    }

    #endregion
    #region Constructors / Destructors

    /// <summary>
    /// Constructor for a new entry.
    /// </summary>
    public ConfigFileEntry()
    {
      // Initialize.
      _entryNode = null;
      // The command line fields start as null. BuildCommandLine calls ToLower on the database and
      // company names, so both must be set before a new entry is saved.
      _originalKey = _key = _applicationPath = _commandLine = _executionTime = null;
      _dgServer = _sqlServer = _companyID = _databaseName = _accountName = _password = null;
      _verboseMode = false;
      _enabledMode = true;
      _executionFrequencyDays = 1;
      _isNew = true;
      _isChanged = false;
      _isToBeDeleted = false;
    }

    /// <summary>
    /// Constructor for a node that already existed.
    /// </summary>
    public ConfigFileEntry( XmlNode entry )
    {
      string          sEnabled;

      // Initialize.
      _entryNode = entry;
      _isNew = false;
      _isChanged = false;
      _isToBeDeleted = false;

      // Retrieve data from the entry node.
      _originalKey = _key = entry.Attributes[ "Key" ].Value;
      _applicationPath = entry.Attributes[ "Path" ].Value;
      _commandLine = entry.Attributes[ "CmdLine" ].Value;
      ParseCommandLine();
      _executionTime = entry.Attributes[ "ExecutionTime" ].Value;
      _executionFrequencyDays = Int32.Parse( entry.Attributes[ "ExecutionFrequencyDays" ].Value );
      // Only "true" or "yes", in any case, counts as enabled. Any other text counts as false.
      sEnabled = entry.Attributes[ "Verbose" ].Value.ToLower();
      _verboseMode = ( sEnabled == "true" || sEnabled == "yes" );
      sEnabled = entry.Attributes[ "Enabled" ].Value.ToLower();
      _enabledMode = ( sEnabled == "true" || sEnabled == "yes" );
    }

    #endregion
    #region Command Line Parsing

    /// <summary>
    /// Parse the command line.
    /// </summary>
    private void ParseCommandLine()
    {
      // A leading space is added so the first "--" also matches the " --" separator. For example,
      // "--sqs:A --db:CoX" splits to "sqs:A" and "db:CoX".
      string[]    sArgs = (" " + _commandLine).Split( new string[] {" --"}, StringSplitOptions.RemoveEmptyEntries );

      _dgServer = null;
      _sqlServer = null;
      _companyID = null;
      _databaseName = null;
      _accountName = null;
      _password = null;

      foreach( string s in sArgs )
      {
        // Only the first ':' separates the switch from its value. For example, "p:a:b" gives a
        // password of "a:b".
        string[]    sCommandArg = s.Split( new char[] {':'}, 2 );
        switch( sCommandArg[ 0 ].Trim( new char[] {' ', '\t'} ) )
        {
          case "sqs": // SQL Server
            _sqlServer = sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} );
            break;
          case "dgs": // Dg Server
            _dgServer = sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} );
            break;
          case "co": // Company name
            _companyID = sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} );
            break;
          case "db": // Database name
            _databaseName = sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} );
            break;
          case "u": // Account Nane
            _accountName = sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} );
            break;
          case "p": // Account Password
            // Only the password may have no value. Other switches without ':' throw
            // IndexOutOfRangeException.
            _password = (sCommandArg.Length > 1 ? sCommandArg[ 1 ].Trim( new char[] {' ', '\t'} ) : "");
            break;
          default:
            // Any unrecognised switch makes the whole entry fail to load.
            throw new ApplicationException( "Unknown Data Process command parameter." );
        }
      }

      // handle legacy Database name without a company
      if( _companyID == null && _databaseName.Substring( 0, 2 ).ToLower() == "co" )
      {
        _companyID = _databaseName.Substring( 2 );
      }
    }

    #endregion
    #region Updating

    /// <summary>
    /// Delete this entry.
    /// </summary>
    public void Delete()
    {
      // Remove it from the XML doc by marking it deleted.
      _isToBeDeleted = true;
    }
  
    /// <summary>
    /// Update a configuration from the values of the current entry.
    /// </summary>
    /// <param name="configDoc">The configuration XmlDocument.</param>
    /// <param name="configLines">The XML node of the lines in XmlDocument for the app settings.</param>
    /// <returns>True if the current entry was updated.</returns>
    public bool UpdateToConfiguration( XmlDocument configDoc, XmlNode configLines )
    {
      bool            bChange = false;

      // A new entry deleted before it was written has nothing in the file to remove.
      if( _isNew && _isToBeDeleted )
      {
        bChange = true;
      }
      else if( _isNew )
      {
        // Create a new node and append to the lines.
        XmlElement    config = configDoc.CreateElement( "add" );
        SetOrUpdateConfigEntry( config );
        configLines.AppendChild( config );
        _entryNode = config;
        _originalKey = _key;
        bChange = true;
        _isNew = false;
        _isChanged = false;
      }
      else if( _isToBeDeleted )
      {
        // Remove the entry node.
        _entryNode.ParentNode.RemoveChild( _entryNode );
        bChange = true;
      }
      else if( _isChanged )
      {
        // Set the element values and flag the change.
        XmlElement    config = (XmlElement) _entryNode;
        if( SetOrUpdateConfigEntry( config ) )
        {
          bChange = true;
          _isChanged = false;
        }
      }
      return bChange;
    }
    
    /// <summary>
    /// Build the command line for this node from it's respective values.
    /// </summary>
    /// <returns>A string containing the command line.</returns>
    private string BuildCommandLine()
    {
      StringBuilder   sb = new StringBuilder();
      sb.Append( "--dgs:" );
      sb.Append( _dgServer );
      sb.Append( " --sqs:" );
      sb.Append( _sqlServer );
      // The short form is used when the database is "Co" plus the company, case-insensitively.
      // This round-trips through the legacy rule in ParseCommandLine.
      if( _companyID != null && _databaseName.ToLower() == "co" + _companyID.ToLower() )
      {
        sb.Append( " --db:Co" );
        sb.Append( _companyID );
      }
      else
      {
        sb.Append( " --db:" );
        sb.Append( _databaseName );
        // A line loaded without a company switch is written back without one.
        if( _companyID != null )
        {
          sb.Append( " --co:" );
          sb.Append( _companyID );
        }
      }
      sb.Append( " --u:" );
      sb.Append( _accountName );
      // A null or empty password leaves out --p entirely. ParseCommandLine reads that back as
      // null.
      if( _password != null && _password.Length > 0 )
      {
        sb.Append( " --p:" );
        sb.Append( _password );
      }
      return sb.ToString();
    }

    /// <summary>
    /// Update an XML element node with the values of this object.
    /// </summary>
    /// <param name="node">The node to update.</param>
    /// <returns>True if the node was updated.</returns>
    private bool SetOrUpdateConfigEntry( XmlElement node )
    {
      bool   bReturn = false;
      // Every attribute is rewritten, including a command line rebuilt from the parsed fields. Any
      // unknown parts of the original are lost.
      if( _isNew || _isChanged )
      {
        node.SetAttribute( "Key", _key );
        node.SetAttribute( "Path", _applicationPath );
        node.SetAttribute( "CmdLine", BuildCommandLine() );
        node.SetAttribute( "ExecutionTime", _executionTime );
        node.SetAttribute( "ExecutionFrequencyDays", _executionFrequencyDays.ToString() );
        // bool.ToString writes "True" or "False". The constructor's case-insensitive check reads
        // these back.
        node.SetAttribute( "Verbose", _verboseMode.ToString() );
        node.SetAttribute( "Enabled", _enabledMode.ToString() );
        bReturn = true;
      }
      return bReturn;
    }

    #endregion
  }
}
