/*
 * A dialog that loads a SQL script file for preview, runs it through Connection.RunScriptFromFile,
 * shows any error text, and lets the user ask for a restore after a failed run. Init supplies the
 * company details and the parent's icon, and the company labels show them only if Init is called
 * before the form loads, because FormSetup copies the fields into the labels on Load. The flag
 * _bErrorOccurred ties the handlers together: a failed run sets it, ResetForm then keeps Restore
 * enabled, and closing asks for confirmation. Restore clears the flag and closes with
 * DialogResult.Abort, while Close returns DialogResult.OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DG.DB;
using DG.Environment;
using DG.Resources;
using DG.Utils;
using DG.Utils.UI;

namespace da_ConfigureAPP
{

	internal class frmSQLRunScript : DGFormBase
	{
		
		private const string ME_NAME = "frmSQLRunScript";
        private string _strDatabaseName = string.Empty;
        private string _strBackupPath = string.Empty;
        private string _strCompanyID = string.Empty;
		private string _strCompanyName = string.Empty;
		/// <summary>
		/// Set only by a failed script run and cleared only by Restore. While true, Browse keeps
		/// Restore enabled and any attempt to close the form asks for confirmation first.
		/// </summary>
		private bool _bErrorOccurred;
        #region Public Methods

        /// <summary>
        /// frmParent must be non-null because its Icon is read. Call this before showing the form
        /// so FormSetup can copy the company ID and name into the labels.
        /// </summary>
        public void Init(Form frmParent, string strBackupPath, string strCompanyID, string strCompanyName, string strDatabaseName)
        {

			this._strCompanyID = strCompanyID;
			this._strCompanyName = strCompanyName;
			this._strDatabaseName = strDatabaseName;
			this._strBackupPath = strBackupPath;
			this.Icon = frmParent.Icon;

        }

		#endregion

		#region Event Handling

		private void cmdBrowse_Click( object eventSender, System.EventArgs eventArgs )
		{
			
			try
			{
				string strFilePath = string.Empty;
				using ( OpenFileDialog newOpenFileDialog = new OpenFileDialog() )
				{
                    newOpenFileDialog.Filter = "Query files (*.sql)|*.sql|All files (*.*)|*.*";
					// Cancelling the dialog returns before ResetForm runs, so the file loaded
					// earlier and the button states stay as they were.
					if ( newOpenFileDialog.ShowDialog( this ) == DialogResult.OK )
					{
						strFilePath = newOpenFileDialog.FileName;
					}
					else
					{
						return;
					}
				}
                
                // The reset clears old errors and disables Execute, and Restore unless a run
                // failed. Execute is enabled again only after the file has been read without error.
                this.ResetForm();
				this.txtFilePath.Text = Path.GetDirectoryName( strFilePath );
				this.txtFileName.Text = Path.GetFileName( strFilePath );
				
				
				// The whole file is read into the preview box. If opening or reading throws, the
				// catch shows the error and Execute stays disabled from the reset, although the
				// path boxes already name the new file.
				using ( FileStream oFileStream = File.OpenRead( strFilePath ) )
				{
					using ( StreamReader oStreamReader = new StreamReader( oFileStream ) )
					{
						this.txtScript.Text = oStreamReader.ReadToEnd();
					}
				}

				cmdExecute.Enabled = true;
            }
			catch ( Exception ex )
			{
                ErrMod.DisplayError( ex );
			}

		} //- cmdBrowse_Click

      
        /// <summary>
        /// Returns the form to its no-file-run state: error pane hidden, Execute disabled, and
        /// Restore disabled unless an earlier run failed.
        /// </summary>
        private void ResetForm()
		{

            this.txtErrors.Text = "";
            this.splitScript.Panel2Collapsed = true;
            lblResults.Text = "";
            pBar.Visible = false;
			this.cmdRestore.Enabled = _bErrorOccurred;
			this.cmdExecute.Enabled = false;
            

		}

		public string FilePathAndName
		{
			get
			{
				return Path.Combine( this.txtFilePath.Text, this.txtFileName.Text );
			}
		}

        private void cmdClose_Click(object eventSender, EventArgs eventArgs)
        {

            try
            {

    			// The Closing handler still runs after this and can cancel the close if a run
    			// failed.
    			this.DialogResult = DialogResult.OK;
				this.Close();
			
            }
            catch ( Exception ex )
            {
                ErrMod.DisplayError( ex );
            }

        }

		private void cmdExecute_Click( object eventSender, System.EventArgs eventArgs )
		{

			string strErrorMessage = string.Empty;

			try
			{

				Cursor.Current = Cursors.WaitCursor;

				// The name returned by this first switch is kept. The connection is then opened
				// against the system database with the server and user settings from Common, and
				// the kept name is passed back afterwards so the script runs in that database.
				string strCurrentDatabaseName = Connection.ChangeDatabase( global::DG.Environment.Common.SystemDatabaseName );
				if ( ! global::DG.DB.Connection.OpenConnection( global::DG.Environment.Common.SqlServerName, global::DG.Environment.Common.SystemDatabaseName, global::DG.Environment.Common.SqlUserName, "", global::DG.Environment.Common.ExecutingAppName ) )
				{
					throw new ApplicationException( "Unable to establish database connection." );
				}
				Connection.ChangeDatabase( strCurrentDatabaseName );
                
				// A failed run puts the returned error text in the errors pane and uncollapses
				// that pane. It also enables Restore and sets the flag, so a later Browse keeps
				// Restore available.
				if ( !Connection.RunScriptFromFile( this.FilePathAndName, out strErrorMessage ) )
				{
                    this.cmdRestore.Enabled = true;
                    this.txtErrors.Text = strErrorMessage;
                    this.splitScript.Panel2Collapsed = false;
                    _bErrorOccurred = true;
				}
				// Execute is disabled after every attempt that reaches this point, whether it
				// failed or succeeded. The script can then only be run again by reloading it
				// through Browse. If an exception is thrown earlier, this line is skipped and
				// Execute stays enabled.
				this.cmdExecute.Enabled = false;
			}
			catch ( Exception ex )
			{
                ErrMod.DisplayError( ex );
			}
			finally
			{
                Cursor.Current = Cursors.Default;
            }
		} //- cmdExecute_Click

        private void cmdRestore_Click(object eventSender, EventArgs eventArgs)
        {

            try
            {

                // Answering No leaves the form open and its state unchanged.
                if ( MessageBox.Show( "Are you sure you want to restore and lose any changes that might have been made since the backup?", "Restore?", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.No )
				{
					return;
				}
                
                // The flag is cleared before Close so the Closing handler does not ask a second
                // time. This handler performs no restore itself; it reports Abort as the dialog
                // result.
                this.DialogResult = DialogResult.Abort;
                _bErrorOccurred = false;
                this.Close();
			
            }
            catch ( Exception ex )
            {
                ErrMod.DisplayError( ex );
            }
            
        } //- cmdRestore_Click

		private void frmSQLRunScript_Load( object eventSender, System.EventArgs eventArgs )
		{
			
			try
			{
				// Exceptions from setup are shown to the user, and the form still opens.
				FormSetup();
			}
			catch ( Exception ex )
			{
                ErrMod.DisplayError( ex );
			}
			
		} //- frmSQLRunScript_Load
        #endregion

		#region Private Methods

		/// <summary>
        /// Give the frame background color a form
        /// </summary>
        private void FormSetup()
        {
            
			// The designer gives these panels bright placeholder colours, and they are replaced
			// with the form's own colour at load time.
			picTop.BackColor = this.BackColor;
            picScript.BackColor = this.BackColor;
            picErrors.BackColor = this.BackColor;
			picBottom.BackColor = this.BackColor;

			this.lblScript.Font = new System.Drawing.Font( this.lblScript.Font, System.Drawing.FontStyle.Bold );
			this.lblErrors.Font = new System.Drawing.Font( this.lblErrors.Font, System.Drawing.FontStyle.Bold );

			// Puts the form in its initial state: error pane collapsed, and Execute disabled until
			// a file is loaded.
			ResetForm();
			
			this.lblCompanyIDDisplay.Text = _strCompanyID;
            this.lblCompanyNameDisplay.Text = _strCompanyName;

		} //- FormSetup
      
		private void frmSQLRunScript_Closing( object eventSender, System.ComponentModel.CancelEventArgs eventArgs )
		{

			try
			{
            // This applies to every close path, including the Close button, Restore (only when the
            // flag is still set) and the window's own close box. Cancel keeps the form open so the
            // user can choose Restore.
            if ( _bErrorOccurred )
            {
                // ask the user if they want to restore from the backup
                if ( MessageBox.Show( "Errors have occurred.  Are you sure you want to close without restoring the backup?", 
									  "Restore?", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.No )
			    {
					 eventArgs.Cancel = true;
			    }
            }
			}
			catch ( Exception ex )
			{
                ErrMod.DisplayError( ex );
			}
				
		} //- frmSQLRunScript_Closing

        /// <summary>
        /// LocalizeCommit sits in finally so it runs even if a string lookup throws. Exceptions are
        /// not caught here, so they reach the constructor.
        /// </summary>
        private void Localize()
        {

            try
            {
                global::DG.Resources.Global.LocalizeInit( ME_NAME, this );

                this.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "RunSQLScript", this );
				
				cmdClose.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Close", this.cmdClose );
				cmdExecute.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Execute", this.cmdExecute );
				cmdRestore.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Restore", this.cmdRestore );
				cmdBrowse.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Browse", this.cmdBrowse );
				lblCompanyName.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "CompanyName", this.lblCompanyName );
		        lblFileName.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "FileName", this.lblFileName );
                lblCompanID.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "CompanyID", this.lblCompanID );
		        lblFilePath.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Filepath", this.lblFilePath );
				lblErrors.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Errors", this.lblErrors );
				lblScript.Text = DG.Resources.Strings.ControlStringGet( ME_NAME, "Script", this.lblScript );		  

            }
            finally
            {
                global::DG.Resources.Global.LocalizeCommit( this );
            }

        }
        #endregion

        #region Construct and Dispose
        public frmSQLRunScript()
		{
			
			//
			// Required for Win Form Designer support
			//
			this.InitializeComponent();
            // Must follow InitializeComponent because it writes to the controls created there.
            this.Localize();
			
		}

		[System.Diagnostics.DebuggerNonUserCode]
		protected override void Dispose( bool Disposing )
		{
			// components holds ToolTip1, which is the only member added to the container in
			// InitializeComponent.
			if ( Disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( Disposing );
		}
		#endregion

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ToolTip ToolTip1;
		public System.Windows.Forms.Button cmdClose;
		public System.Windows.Forms.Button cmdExecute;
		public System.Windows.Forms.Button cmdRestore;
		public System.Windows.Forms.ProgressBar pBar;
		public System.Windows.Forms.Label lblResults;
		public System.Windows.Forms.Panel fraBottom;
		public System.Windows.Forms.Panel picBottom;
		public System.Windows.Forms.Button cmdBrowse;
		public System.Windows.Forms.TextBox txtFileName;
		public System.Windows.Forms.TextBox txtFilePath;
		public System.Windows.Forms.Label lblCompanyName;
		public System.Windows.Forms.Label lblCompanyNameDisplay;
		public System.Windows.Forms.Label lblFileName;
		public System.Windows.Forms.Label lblCompanID;
		public System.Windows.Forms.Label lblCompanyIDDisplay;
		public System.Windows.Forms.Label lblFilePath;
		public System.Windows.Forms.Panel picTop;
		private System.Windows.Forms.TableLayoutPanel tblTop;
		public System.Windows.Forms.Panel fraTop;
		private DG.Controls.DGEtchedSplitContainer splitScript;
		private System.Windows.Forms.TableLayoutPanel picScript;
		public System.Windows.Forms.TextBox txtScript;
		public System.Windows.Forms.Label lblScript;
		private System.Windows.Forms.TableLayoutPanel picErrors;
		public System.Windows.Forms.TextBox txtErrors;
		public System.Windows.Forms.Label lblErrors;
		private System.Windows.Forms.TableLayoutPanel tblBottom;
		private DG.Controls.DGPanel pnlBar;

		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ToolTip1 = new System.Windows.Forms.ToolTip( this.components );
			this.picBottom = new System.Windows.Forms.Panel();
			this.fraBottom = new System.Windows.Forms.Panel();
			this.tblBottom = new System.Windows.Forms.TableLayoutPanel();
			this.lblResults = new System.Windows.Forms.Label();
			this.pBar = new System.Windows.Forms.ProgressBar();
			this.cmdRestore = new System.Windows.Forms.Button();
			this.cmdExecute = new System.Windows.Forms.Button();
			this.cmdClose = new System.Windows.Forms.Button();
			this.picTop = new System.Windows.Forms.Panel();
			this.fraTop = new System.Windows.Forms.Panel();
			this.tblTop = new System.Windows.Forms.TableLayoutPanel();
			this.lblCompanID = new System.Windows.Forms.Label();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.lblCompanyIDDisplay = new System.Windows.Forms.Label();
			this.lblFileName = new System.Windows.Forms.Label();
			this.txtFilePath = new System.Windows.Forms.TextBox();
			this.lblCompanyName = new System.Windows.Forms.Label();
			this.lblCompanyNameDisplay = new System.Windows.Forms.Label();
			this.lblFilePath = new System.Windows.Forms.Label();
			this.cmdBrowse = new System.Windows.Forms.Button();
			this.splitScript = new DG.Controls.DGEtchedSplitContainer();
			this.picScript = new System.Windows.Forms.TableLayoutPanel();
			this.txtScript = new System.Windows.Forms.TextBox();
			this.lblScript = new System.Windows.Forms.Label();
			this.picErrors = new System.Windows.Forms.TableLayoutPanel();
			this.txtErrors = new System.Windows.Forms.TextBox();
			this.lblErrors = new System.Windows.Forms.Label();
			this.pnlBar = new DG.Controls.DGPanel();
			this.picBottom.SuspendLayout();
			this.fraBottom.SuspendLayout();
			this.tblBottom.SuspendLayout();
			this.picTop.SuspendLayout();
			this.fraTop.SuspendLayout();
			this.tblTop.SuspendLayout();
			this.splitScript.Panel1.SuspendLayout();
			this.splitScript.Panel2.SuspendLayout();
			this.splitScript.SuspendLayout();
			this.picScript.SuspendLayout();
			this.picErrors.SuspendLayout();
			this.pnlBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// picBottom
			// 
			this.picBottom.AutoSize = true;
			this.picBottom.BackColor = System.Drawing.Color.FromArgb( 128, 255, 128 );
			this.picBottom.Controls.Add( this.fraBottom );
			this.picBottom.Cursor = System.Windows.Forms.Cursors.Default;
			this.picBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.picBottom.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.picBottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this.picBottom.Location = new System.Drawing.Point( 0, 420 );
			this.picBottom.Name = "picBottom";
			this.picBottom.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.picBottom.Size = new System.Drawing.Size( 714, 74 );
			this.picBottom.TabIndex = 8;
			this.picBottom.TabStop = true;
			// 
			// fraBottom
			// 
			this.fraBottom.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.fraBottom.AutoSize = true;
			this.fraBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.fraBottom.BackColor = System.Drawing.SystemColors.Control;
			this.fraBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fraBottom.Controls.Add( this.tblBottom );
			this.fraBottom.Cursor = System.Windows.Forms.Cursors.Default;
			this.fraBottom.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.fraBottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this.fraBottom.Location = new System.Drawing.Point( 13, 11 );
			this.fraBottom.Margin = new System.Windows.Forms.Padding( 10 );
			this.fraBottom.MinimumSize = new System.Drawing.Size( 690, 0 );
			this.fraBottom.Name = "fraBottom";
			this.fraBottom.Padding = new System.Windows.Forms.Padding( 3 );
			this.fraBottom.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.fraBottom.Size = new System.Drawing.Size( 693, 53 );
			this.fraBottom.TabIndex = 9;
			this.fraBottom.Text = "[Frame1]";
			// 
			// tblBottom
			// 
			this.tblBottom.AutoSize = true;
			this.tblBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tblBottom.ColumnCount = 5;
			this.tblBottom.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblBottom.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tblBottom.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblBottom.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblBottom.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblBottom.Controls.Add( this.pnlBar, 0, 1 );
			this.tblBottom.Controls.Add( this.lblResults, 0, 0 );
			this.tblBottom.Controls.Add( this.cmdRestore, 2, 1 );
			this.tblBottom.Controls.Add( this.cmdExecute, 3, 1 );
			this.tblBottom.Controls.Add( this.cmdClose, 4, 1 );
			this.tblBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tblBottom.Location = new System.Drawing.Point( 3, 3 );
			this.tblBottom.Name = "tblBottom";
			this.tblBottom.RowCount = 2;
			this.tblBottom.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tblBottom.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tblBottom.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			this.tblBottom.Size = new System.Drawing.Size( 685, 45 );
			this.tblBottom.TabIndex = 10;
			// 
			// lblResults
			// 
			this.lblResults.AutoSize = true;
			this.lblResults.BackColor = System.Drawing.Color.Transparent;
			this.tblBottom.SetColumnSpan( this.lblResults, 5 );
			this.lblResults.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblResults.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblResults.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblResults.Location = new System.Drawing.Point( 3, 0 );
			this.lblResults.MinimumSize = new System.Drawing.Size( 150, 0 );
			this.lblResults.Name = "lblResults";
			this.lblResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblResults.Size = new System.Drawing.Size( 150, 14 );
			this.lblResults.TabIndex = 24;
			this.lblResults.Text = "[Query batch completed.]";
			// 
			// pBar
			// 
			this.pBar.Location = new System.Drawing.Point( 0, 0 );
			this.pBar.Name = "pBar";
			this.pBar.Size = new System.Drawing.Size( 423, 12 );
			this.pBar.TabIndex = 23;
			// 
			// cmdRestore
			// 
			this.cmdRestore.AutoSize = true;
			this.cmdRestore.BackColor = System.Drawing.SystemColors.Control;
			this.cmdRestore.Cursor = System.Windows.Forms.Cursors.Default;
			this.cmdRestore.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.cmdRestore.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cmdRestore.Location = new System.Drawing.Point( 435, 17 );
			this.cmdRestore.Name = "cmdRestore";
			this.cmdRestore.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cmdRestore.Size = new System.Drawing.Size( 81, 25 );
			this.cmdRestore.TabIndex = 12;
			this.cmdRestore.Text = "[Restore]";
			this.cmdRestore.UseVisualStyleBackColor = false;
			this.cmdRestore.Click += new System.EventHandler( this.cmdRestore_Click );
			// 
			// cmdExecute
			// 
			this.cmdExecute.AutoSize = true;
			this.cmdExecute.BackColor = System.Drawing.SystemColors.Control;
			this.cmdExecute.Cursor = System.Windows.Forms.Cursors.Default;
			this.cmdExecute.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.cmdExecute.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cmdExecute.Location = new System.Drawing.Point( 522, 17 );
			this.cmdExecute.Name = "cmdExecute";
			this.cmdExecute.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cmdExecute.Size = new System.Drawing.Size( 81, 25 );
			this.cmdExecute.TabIndex = 10;
			this.cmdExecute.Text = "[&Execute]";
			this.cmdExecute.UseVisualStyleBackColor = false;
			this.cmdExecute.Click += new System.EventHandler( this.cmdExecute_Click );
			// 
			// cmdClose
			// 
			this.cmdClose.AutoSize = true;
			this.cmdClose.BackColor = System.Drawing.SystemColors.Control;
			this.cmdClose.Cursor = System.Windows.Forms.Cursors.Default;
			this.cmdClose.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.cmdClose.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cmdClose.Location = new System.Drawing.Point( 609, 17 );
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cmdClose.Size = new System.Drawing.Size( 73, 25 );
			this.cmdClose.TabIndex = 11;
			this.cmdClose.Text = "[&Close]";
			this.cmdClose.UseVisualStyleBackColor = false;
			this.cmdClose.Click += new System.EventHandler( this.cmdClose_Click );
			// 
			// picTop
			// 
			this.picTop.AutoScroll = true;
			this.picTop.AutoSize = true;
			this.picTop.BackColor = System.Drawing.Color.FromArgb( 128, 255, 255 );
			this.picTop.Controls.Add( this.fraTop );
			this.picTop.Cursor = System.Windows.Forms.Cursors.Default;
			this.picTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.picTop.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.picTop.ForeColor = System.Drawing.SystemColors.ControlText;
			this.picTop.Location = new System.Drawing.Point( 0, 0 );
			this.picTop.Name = "picTop";
			this.picTop.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.picTop.Size = new System.Drawing.Size( 714, 105 );
			this.picTop.TabIndex = 5;
			this.picTop.TabStop = true;
			// 
			// fraTop
			// 
			this.fraTop.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.fraTop.AutoSize = true;
			this.fraTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.fraTop.BackColor = System.Drawing.SystemColors.Control;
			this.fraTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.fraTop.Controls.Add( this.tblTop );
			this.fraTop.Cursor = System.Windows.Forms.Cursors.Default;
			this.fraTop.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.fraTop.ForeColor = System.Drawing.SystemColors.ControlText;
			this.fraTop.Location = new System.Drawing.Point( 13, 10 );
			this.fraTop.Margin = new System.Windows.Forms.Padding( 10 );
			this.fraTop.MinimumSize = new System.Drawing.Size( 690, 0 );
			this.fraTop.Name = "fraTop";
			this.fraTop.Padding = new System.Windows.Forms.Padding( 3 );
			this.fraTop.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.fraTop.Size = new System.Drawing.Size( 690, 85 );
			this.fraTop.TabIndex = 13;
			// 
			// tblTop
			// 
			this.tblTop.AutoSize = true;
			this.tblTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tblTop.ColumnCount = 6;
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblTop.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			this.tblTop.Controls.Add( this.lblCompanID, 0, 0 );
			this.tblTop.Controls.Add( this.txtFileName, 1, 2 );
			this.tblTop.Controls.Add( this.lblCompanyIDDisplay, 1, 0 );
			this.tblTop.Controls.Add( this.lblFileName, 0, 2 );
			this.tblTop.Controls.Add( this.txtFilePath, 1, 1 );
			this.tblTop.Controls.Add( this.lblCompanyName, 3, 0 );
			this.tblTop.Controls.Add( this.lblCompanyNameDisplay, 4, 0 );
			this.tblTop.Controls.Add( this.lblFilePath, 0, 1 );
			this.tblTop.Controls.Add( this.cmdBrowse, 5, 2 );
			this.tblTop.Location = new System.Drawing.Point( 6, 6 );
			this.tblTop.Name = "tblTop";
			this.tblTop.RowCount = 3;
			this.tblTop.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tblTop.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tblTop.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.tblTop.Size = new System.Drawing.Size( 675, 71 );
			this.tblTop.TabIndex = 8;
			// 
			// lblCompanID
			// 
			this.lblCompanID.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblCompanID.AutoSize = true;
			this.lblCompanID.BackColor = System.Drawing.Color.Transparent;
			this.lblCompanID.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblCompanID.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblCompanID.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCompanID.Location = new System.Drawing.Point( 3, 0 );
			this.lblCompanID.Name = "lblCompanID";
			this.lblCompanID.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblCompanID.Size = new System.Drawing.Size( 73, 14 );
			this.lblCompanID.TabIndex = 19;
			this.lblCompanID.Text = "[Company ID:]";
			// 
			// txtFileName
			// 
			this.txtFileName.AcceptsReturn = true;
			this.txtFileName.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtFileName.BackColor = System.Drawing.SystemColors.Menu;
			this.tblTop.SetColumnSpan( this.txtFileName, 4 );
			this.txtFileName.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtFileName.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtFileName.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtFileName.Location = new System.Drawing.Point( 82, 45 );
			this.txtFileName.MaxLength = 0;
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.ReadOnly = true;
			this.txtFileName.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.txtFileName.Size = new System.Drawing.Size( 503, 20 );
			this.txtFileName.TabIndex = 15;
			// 
			// lblCompanyIDDisplay
			// 
			this.lblCompanyIDDisplay.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblCompanyIDDisplay.AutoSize = true;
			this.lblCompanyIDDisplay.BackColor = System.Drawing.Color.Transparent;
			this.lblCompanyIDDisplay.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblCompanyIDDisplay.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblCompanyIDDisplay.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCompanyIDDisplay.Location = new System.Drawing.Point( 82, 0 );
			this.lblCompanyIDDisplay.MinimumSize = new System.Drawing.Size( 200, 0 );
			this.lblCompanyIDDisplay.Name = "lblCompanyIDDisplay";
			this.lblCompanyIDDisplay.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblCompanyIDDisplay.Size = new System.Drawing.Size( 200, 14 );
			this.lblCompanyIDDisplay.TabIndex = 18;
			this.lblCompanyIDDisplay.Text = "<CompanyID>";
			// 
			// lblFileName
			// 
			this.lblFileName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblFileName.AutoSize = true;
			this.lblFileName.BackColor = System.Drawing.Color.Transparent;
			this.lblFileName.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblFileName.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblFileName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblFileName.Location = new System.Drawing.Point( 3, 48 );
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblFileName.Size = new System.Drawing.Size( 61, 14 );
			this.lblFileName.TabIndex = 20;
			this.lblFileName.Text = "[File name:]";
			// 
			// txtFilePath
			// 
			this.txtFilePath.AcceptsReturn = true;
			this.txtFilePath.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtFilePath.BackColor = System.Drawing.SystemColors.Menu;
			this.tblTop.SetColumnSpan( this.txtFilePath, 4 );
			this.txtFilePath.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtFilePath.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtFilePath.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtFilePath.Location = new System.Drawing.Point( 82, 17 );
			this.txtFilePath.MaxLength = 0;
			this.txtFilePath.Name = "txtFilePath";
			this.txtFilePath.ReadOnly = true;
			this.txtFilePath.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.txtFilePath.Size = new System.Drawing.Size( 503, 20 );
			this.txtFilePath.TabIndex = 14;
			// 
			// lblCompanyName
			// 
			this.lblCompanyName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblCompanyName.AutoSize = true;
			this.lblCompanyName.BackColor = System.Drawing.Color.Transparent;
			this.lblCompanyName.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblCompanyName.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblCompanyName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCompanyName.Location = new System.Drawing.Point( 289, 0 );
			this.lblCompanyName.Name = "lblCompanyName";
			this.lblCompanyName.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblCompanyName.Size = new System.Drawing.Size( 90, 14 );
			this.lblCompanyName.TabIndex = 22;
			this.lblCompanyName.Text = "[Company name:]";
			// 
			// lblCompanyNameDisplay
			// 
			this.lblCompanyNameDisplay.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblCompanyNameDisplay.AutoSize = true;
			this.lblCompanyNameDisplay.BackColor = System.Drawing.Color.Transparent;
			this.lblCompanyNameDisplay.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblCompanyNameDisplay.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblCompanyNameDisplay.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblCompanyNameDisplay.Location = new System.Drawing.Point( 385, 0 );
			this.lblCompanyNameDisplay.MinimumSize = new System.Drawing.Size( 200, 0 );
			this.lblCompanyNameDisplay.Name = "lblCompanyNameDisplay";
			this.lblCompanyNameDisplay.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblCompanyNameDisplay.Size = new System.Drawing.Size( 200, 14 );
			this.lblCompanyNameDisplay.TabIndex = 21;
			this.lblCompanyNameDisplay.Text = "<Company name>";
			// 
			// lblFilePath
			// 
			this.lblFilePath.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblFilePath.AutoSize = true;
			this.lblFilePath.BackColor = System.Drawing.Color.Transparent;
			this.lblFilePath.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblFilePath.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblFilePath.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblFilePath.Location = new System.Drawing.Point( 3, 20 );
			this.lblFilePath.Name = "lblFilePath";
			this.lblFilePath.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblFilePath.Size = new System.Drawing.Size( 56, 14 );
			this.lblFilePath.TabIndex = 17;
			this.lblFilePath.Text = "[File path:]";
			// 
			// cmdBrowse
			// 
			this.cmdBrowse.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.cmdBrowse.AutoSize = true;
			this.cmdBrowse.BackColor = System.Drawing.SystemColors.Control;
			this.cmdBrowse.Cursor = System.Windows.Forms.Cursors.Default;
			this.cmdBrowse.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.cmdBrowse.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cmdBrowse.Location = new System.Drawing.Point( 591, 43 );
			this.cmdBrowse.Name = "cmdBrowse";
			this.cmdBrowse.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cmdBrowse.Size = new System.Drawing.Size( 81, 25 );
			this.cmdBrowse.TabIndex = 16;
			this.cmdBrowse.Text = "[Browse]";
			this.cmdBrowse.UseVisualStyleBackColor = false;
			this.cmdBrowse.Click += new System.EventHandler( this.cmdBrowse_Click );
			// 
			// splitScript
			// 
			this.splitScript.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitScript.Location = new System.Drawing.Point( 0, 105 );
			this.splitScript.Name = "splitScript";
			this.splitScript.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitScript.Panel1.Controls.Add( this.picScript );
			this.splitScript.Panel1MinSize = 100;
			this.splitScript.Panel2.Controls.Add( this.picErrors );
			this.splitScript.Panel2MinSize = 100;
			this.splitScript.Size = new System.Drawing.Size( 714, 315 );
			this.splitScript.SplitterDistance = 207;
			this.splitScript.SplitterWidth = 8;
			this.splitScript.TabIndex = 9;
			// 
			// picScript
			// 
			this.picScript.ColumnCount = 1;
			this.picScript.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.picScript.Controls.Add( this.txtScript, 0, 1 );
			this.picScript.Controls.Add( this.lblScript, 0, 0 );
			this.picScript.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picScript.Location = new System.Drawing.Point( 0, 0 );
			this.picScript.Name = "picScript";
			this.picScript.RowCount = 2;
			this.picScript.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.picScript.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.picScript.Size = new System.Drawing.Size( 714, 207 );
			this.picScript.TabIndex = 0;
			// 
			// txtScript
			// 
			this.txtScript.AcceptsReturn = true;
			this.txtScript.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
				| System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtScript.BackColor = System.Drawing.SystemColors.Control;
			this.txtScript.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtScript.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtScript.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtScript.Location = new System.Drawing.Point( 3, 17 );
			this.txtScript.MaxLength = 0;
			this.txtScript.Multiline = true;
			this.txtScript.Name = "txtScript";
			this.txtScript.ReadOnly = true;
			this.txtScript.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.txtScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtScript.Size = new System.Drawing.Size( 708, 187 );
			this.txtScript.TabIndex = 1;
			this.txtScript.WordWrap = false;
			// 
			// lblScript
			// 
			this.lblScript.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.lblScript.AutoSize = true;
			this.lblScript.BackColor = System.Drawing.Color.Transparent;
			this.lblScript.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblScript.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblScript.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblScript.Location = new System.Drawing.Point( 3, 0 );
			this.lblScript.Name = "lblScript";
			this.lblScript.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblScript.Size = new System.Drawing.Size( 41, 14 );
			this.lblScript.TabIndex = 6;
			this.lblScript.Text = "[Script]";
			this.lblScript.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// picErrors
			// 
			this.picErrors.ColumnCount = 1;
			this.picErrors.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.picErrors.Controls.Add( this.txtErrors, 0, 1 );
			this.picErrors.Controls.Add( this.lblErrors, 0, 0 );
			this.picErrors.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picErrors.Location = new System.Drawing.Point( 0, 0 );
			this.picErrors.Name = "picErrors";
			this.picErrors.RowCount = 2;
			this.picErrors.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			this.picErrors.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.picErrors.Size = new System.Drawing.Size( 714, 100 );
			this.picErrors.TabIndex = 0;
			// 
			// txtErrors
			// 
			this.txtErrors.AcceptsReturn = true;
			this.txtErrors.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
				| System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtErrors.BackColor = System.Drawing.SystemColors.Control;
			this.txtErrors.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.txtErrors.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtErrors.ForeColor = System.Drawing.SystemColors.WindowText;
			this.txtErrors.Location = new System.Drawing.Point( 3, 17 );
			this.txtErrors.MaxLength = 0;
			this.txtErrors.Multiline = true;
			this.txtErrors.Name = "txtErrors";
			this.txtErrors.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.txtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtErrors.Size = new System.Drawing.Size( 708, 80 );
			this.txtErrors.TabIndex = 4;
			this.txtErrors.WordWrap = false;
			// 
			// lblErrors
			// 
			this.lblErrors.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.lblErrors.AutoSize = true;
			this.lblErrors.BackColor = System.Drawing.Color.Transparent;
			this.lblErrors.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblErrors.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.lblErrors.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblErrors.Location = new System.Drawing.Point( 3, 0 );
			this.lblErrors.Name = "lblErrors";
			this.lblErrors.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.lblErrors.Size = new System.Drawing.Size( 43, 14 );
			this.lblErrors.TabIndex = 7;
			this.lblErrors.Text = "[Errors]";
			this.lblErrors.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// pnlBar
			// 
			this.pnlBar.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.pnlBar.AutoSize = true;
			this.pnlBar.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tblBottom.SetColumnSpan( this.pnlBar, 2 );
			this.pnlBar.Controls.Add( this.pBar );
			this.pnlBar.Location = new System.Drawing.Point( 3, 22 );
			this.pnlBar.MaintainSpace = false;
			this.pnlBar.Name = "pnlBar";
			this.pnlBar.Size = new System.Drawing.Size( 426, 15 );
			this.pnlBar.TabIndex = 10;
			// 
			// frmSQLRunScript
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size( 714, 494 );
			this.Controls.Add( this.splitScript );
			this.Controls.Add( this.picBottom );
			this.Controls.Add( this.picTop );
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Font = new System.Drawing.Font( "Arial", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.Location = new System.Drawing.Point( 4, 28 );
			this.MinimumSize = new System.Drawing.Size( 730, 530 );
			this.Name = ME_NAME;
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "[Run SQL script]";
			this.Load += new System.EventHandler( this.frmSQLRunScript_Load );
			this.Closing += new System.ComponentModel.CancelEventHandler( this.frmSQLRunScript_Closing );
			this.picBottom.ResumeLayout( false );
			this.picBottom.PerformLayout();
			this.fraBottom.ResumeLayout( false );
			this.fraBottom.PerformLayout();
			this.tblBottom.ResumeLayout( false );
			this.tblBottom.PerformLayout();
			this.picTop.ResumeLayout( false );
			this.picTop.PerformLayout();
			this.fraTop.ResumeLayout( false );
			this.fraTop.PerformLayout();
			this.tblTop.ResumeLayout( false );
			this.tblTop.PerformLayout();
			this.splitScript.Panel1.ResumeLayout( false );
			this.splitScript.Panel2.ResumeLayout( false );
			this.splitScript.ResumeLayout( false );
			this.picScript.ResumeLayout( false );
			this.picScript.PerformLayout();
			this.picErrors.ResumeLayout( false );
			this.picErrors.PerformLayout();
			this.pnlBar.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion
		
	}
}
