/*
 * Edits one ConfigFileEntry in a modal dialog. The static edit method builds the form, the Load
 * handler copies the entry's fields into the controls, and the OK handler writes them back only
 * after validation passes. Validation requires every text field except database name and password
 * to be non-empty, and rejects an identifier already used by another entry in the shared list
 * unless that entry is marked for deletion. The edited entry object is changed in place, so Cancel
 * leaves it as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DG.Utils.UI;

namespace da_ConfigureAPP {
    public class frmDataProcessSettings : Form {
        private ConfigFileEntry _entry;
        private SortedList<string, ConfigFileEntry> _entryList;
        /// <summary>
        /// Static, so this re-entry guard is shared by every instance of the form rather than held
        /// per dialog.
        /// </summary>
        private static bool _updatingControls;
        private System.ComponentModel.IContainer components;
        private Label label13;
        private GroupBox grpServiceSettings;
        private CheckBox chkShowPwd;
        private TextBox txtUserPwd;
        private Label label8;
        public DateTimePicker dtServiceTime;
        private Label label7;
        private TextBox txtUsername;
        private Label label6;
        private TextBox txtDAProcessPath;
        private Label label2;
        private GroupBox grpServerAuth;
        private Label label3;
        private TextBox txtCompany;
        private Button btnCancel;
        private Button btnOK;
        private TextBox txtDGServerName;
        private Label label1;
        private TextBox txtSQLServerName;
        private Label label4;
        private Button btnBrowse;
        private CheckBox chkEntryEnabled;
        private Label label14;
        private Label label9;
        private TextBox txtDatabaseName;
        private Label label5;
        private TextBox txtEntryIdentifier;

        /// <summary>
        /// The fields are stored before InitializeComponent, which Load later reads. A null icon
        /// keeps the form's default icon.
        /// </summary>
        private frmDataProcessSettings(ConfigFileEntry entry, SortedList<string, ConfigFileEntry> allEntries,
            System.Drawing.Icon formIcon) {
            _entry = entry;
            _entryList = allEntries;
            InitializeComponent();
            if (formIcon != null) {
                this.Icon = formIcon;
            }
        }

        /// <summary>
        /// ShowDialog blocks until the form closes, and it yields OK only from btnOK_Click after
        /// validation. The return value therefore tells the caller whether _entry was updated.
        /// </summary>
        public static bool edit(ConfigFileEntry entry, SortedList<string, ConfigFileEntry> allEntries,
            System.Drawing.Icon formIcon) {
            bool ret = false;
            frmDataProcessSettings frm = new frmDataProcessSettings(entry, allEntries, formIcon);
            ret = frm.ShowDialog() == DialogResult.OK;
            frm.Close();
            frm.Dispose();
            return ret;
        }

        /// <summary>
        /// Runs after InitializeComponent, so these values replace designer defaults such as the
        /// picker's preset time. Assigning dtServiceTime.Value throws ArgumentOutOfRangeException
        /// if TimeOfDay falls before the picker's MinDate.
        /// </summary>
        private void frmDataProcessSettings_Load(object sender, EventArgs e) {
            txtEntryIdentifier.Text = _entry.KeyValue;
            txtDGServerName.Text = _entry.DGServer;
            txtSQLServerName.Text = _entry.SQLServer;
            // Setting the company fires txtCompany_TextChanged, which may rewrite the database
            // name. The next line then restores the stored value, so this order must be kept.
            txtCompany.Text = _entry.CompanyID;
            txtDatabaseName.Text = _entry.DatabaseName;
            txtDAProcessPath.Text = _entry.ApplicationPath;
            txtUsername.Text = _entry.AccountName;
            txtUserPwd.Text = _entry.Password;
            dtServiceTime.Value = _entry.TimeOfDay;
            chkEntryEnabled.Checked = _entry.IsEnabled;
        }

        /// <summary>
        /// Cancelling the file dialog leaves the path text unchanged. Choosing a file replaces the
        /// text with the full selected path.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e) {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.CheckFileExists = true;
            openFile.DefaultExt = ".exe";
            openFile.FileName = "da_DataProcess.exe";
            openFile.InitialDirectory = txtDAProcessPath.Text;
            openFile.Multiselect = false;
            openFile.Title = "Locate Digital Analytics Data Process utility";
            if (openFile.ShowDialog() == DialogResult.OK) {
                this.txtDAProcessPath.Text = openFile.FileName;
            }
        }

        /// <summary>
        /// Keeps the database name tied to the company ID while it is empty or starts with "Co".
        /// Typing company "12" then "123" gives "Co12" then "Co123". A name such as "Sales" is left
        /// alone. Clearing the company leaves the database name unchanged.
        /// </summary>
        private void txtCompany_TextChanged(object sender, EventArgs e) {
            if (txtCompany.Text.Length > 0) {
                if (txtDatabaseName.Text.Length == 0 ||
                    txtDatabaseName.Text.StartsWith("Co", StringComparison.Ordinal)) {
                    txtDatabaseName.Text = "Co" + txtCompany.Text;
                }
            }
        }

        private void chkShowPwd_CheckedChanged(object sender, EventArgs e) {
            if (!_updatingControls) {
                _updatingControls = true;
                if (chkShowPwd.Checked == true) {
                    // new char() is '\0', which turns masking off and shows the password in plain
                    // text.
                    txtUserPwd.PasswordChar = new char();
                } else {
                    txtUserPwd.PasswordChar = '*';
                }

                _updatingControls = false;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            // btnCancel also carries DialogResult.Cancel from the designer and is the form's
            // CancelButton, so Esc takes the same path.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e) {
            bool allValid = true;
            // Database name, password, time and the enabled flag are not required.
            if (txtEntryIdentifier.Text.Length == 0 || txtDGServerName.Text.Length == 0 ||
                txtSQLServerName.Text.Length == 0 || txtCompany.Text.Length == 0 ||
                txtDAProcessPath.Text.Length == 0
                || txtUsername.Text.Length == 0) {
                DGMessagebox.Show(this, "Not all values have been specified!", "Attention",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                allValid = false;
            }

            if (allValid == true) {
                //iterate key list
                foreach (var keyItem in _entryList.Keys) {
                    var item = _entryList[keyItem];
                    //verify not same entry, value keys is not matching (except to be deleted items)
                    if (_entry != item) {
                        // String == is an ordinal, case-sensitive match. The entry being edited
                        // and entries marked for deletion never count as clashes.
                        if (txtEntryIdentifier.Text == item.KeyValue && item.IsToBeDeleted == false) {
                            DGMessagebox.Show(this,
                                "The specified entry ID [" + txtEntryIdentifier.Text + "] is already being used by another entry!",
                                "Attention",
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            allValid = false;
                            break;
                        }
                    }
                }
            }

            // Reached only if both checks passed. Setting DialogResult to OK makes edit return
            // true.
            if (allValid == true) {
                //now update
                _entry.KeyValue = txtEntryIdentifier.Text;
                _entry.DGServer = txtDGServerName.Text;
                _entry.SQLServer = txtSQLServerName.Text;
                _entry.CompanyID = txtCompany.Text;
                _entry.DatabaseName = txtDatabaseName.Text;
                _entry.ApplicationPath = txtDAProcessPath.Text;
                _entry.AccountName = txtUsername.Text;
                _entry.Password = txtUserPwd.Text;
                _entry.TimeOfDay = dtServiceTime.Value;
                _entry.IsEnabled = chkEntryEnabled.Checked;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Releases the designer's component container before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the Load, Browse, show-password, company and button
        /// handlers. AcceptButton makes Enter run the same validation as clicking OK.
        /// </summary>
        private void InitializeComponent() {
            label13 = new System.Windows.Forms.Label();
            grpServiceSettings = new System.Windows.Forms.GroupBox();
            chkEntryEnabled = new System.Windows.Forms.CheckBox();
            btnBrowse = new System.Windows.Forms.Button();
            chkShowPwd = new System.Windows.Forms.CheckBox();
            txtUserPwd = new System.Windows.Forms.TextBox();
            label8 = new System.Windows.Forms.Label();
            dtServiceTime = new System.Windows.Forms.DateTimePicker();
            label7 = new System.Windows.Forms.Label();
            txtUsername = new System.Windows.Forms.TextBox();
            label6 = new System.Windows.Forms.Label();
            txtDAProcessPath = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            grpServerAuth = new System.Windows.Forms.GroupBox();
            label9 = new System.Windows.Forms.Label();
            txtDatabaseName = new System.Windows.Forms.TextBox();
            txtDGServerName = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            txtSQLServerName = new System.Windows.Forms.TextBox();
            label4 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            txtCompany = new System.Windows.Forms.TextBox();
            btnCancel = new System.Windows.Forms.Button();
            btnOK = new System.Windows.Forms.Button();
            label14 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            txtEntryIdentifier = new System.Windows.Forms.TextBox();
            grpServiceSettings.SuspendLayout();
            grpServerAuth.SuspendLayout();
            this.SuspendLayout();
            // 
            // label13
            // 
            label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
                System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label13.Location = new System.Drawing.Point(12, 68);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(137, 20);
            label13.TabIndex = 2;
            label13.Text = "Server Authentication:";
            label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpServiceSettings
            // 
            grpServiceSettings.BackColor = System.Drawing.SystemColors.Control;
            grpServiceSettings.Controls.Add(this.chkEntryEnabled);
            grpServiceSettings.Controls.Add(this.btnBrowse);
            grpServiceSettings.Controls.Add(chkShowPwd);
            grpServiceSettings.Controls.Add(txtUserPwd);
            grpServiceSettings.Controls.Add(label8);
            grpServiceSettings.Controls.Add(dtServiceTime);
            grpServiceSettings.Controls.Add(label7);
            grpServiceSettings.Controls.Add(txtUsername);
            grpServiceSettings.Controls.Add(label6);
            grpServiceSettings.Controls.Add(txtDAProcessPath);
            grpServiceSettings.Controls.Add(label2);
            grpServiceSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            grpServiceSettings.Location = new System.Drawing.Point(15, 249);
            grpServiceSettings.Name = "grpServiceSettings";
            grpServiceSettings.Size = new System.Drawing.Size(416, 164);
            grpServiceSettings.TabIndex = 5;
            grpServiceSettings.TabStop = false;
            // 
            // chkEntryEnabled
            // 
            this.chkEntryEnabled.AutoSize = true;
            this.chkEntryEnabled.Location = new System.Drawing.Point(127, 129);
            this.chkEntryEnabled.Name = "chkEntryEnabled";
            this.chkEntryEnabled.Size = new System.Drawing.Size(65, 17);
            this.chkEntryEnabled.TabIndex = 9;
            this.chkEntryEnabled.Text = "Enabled";
            this.chkEntryEnabled.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(335, 41);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // chkShowPwd
            // 
            chkShowPwd.AutoSize = true;
            chkShowPwd.Location = new System.Drawing.Point(302, 69);
            chkShowPwd.Name = "chkShowPwd";
            chkShowPwd.Size = new System.Drawing.Size(107, 17);
            chkShowPwd.TabIndex = 15;
            chkShowPwd.Text = "Show Passsword";
            chkShowPwd.UseVisualStyleBackColor = true;
            chkShowPwd.CheckedChanged += new System.EventHandler(this.chkShowPwd_CheckedChanged);
            // 
            // txtUserPwd
            // 
            txtUserPwd.AccessibleDescription = "";
            txtUserPwd.Location = new System.Drawing.Point(127, 67);
            txtUserPwd.Name = "txtUserPwd";
            txtUserPwd.PasswordChar = '*';
            txtUserPwd.Size = new System.Drawing.Size(161, 20);
            txtUserPwd.TabIndex = 6;
            // 
            // label8
            // 
            label8.Location = new System.Drawing.Point(13, 67);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(114, 21);
            label8.TabIndex = 5;
            label8.Text = "e-auto Password:";
            label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dtServiceTime
            // 
            dtServiceTime.CustomFormat = "Time";
            dtServiceTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            dtServiceTime.Location = new System.Drawing.Point(127, 94);
            dtServiceTime.MinDate = new System.DateTime(2012, 1, 1, 0, 0, 0, 0);
            dtServiceTime.Name = "dtServiceTime";
            dtServiceTime.ShowUpDown = true;
            dtServiceTime.Size = new System.Drawing.Size(90, 20);
            dtServiceTime.TabIndex = 8;
            dtServiceTime.Value = new System.DateTime(2012, 8, 8, 0, 0, 0, 0);
            // 
            // label7
            // 
            label7.Location = new System.Drawing.Point(13, 93);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(114, 21);
            label7.TabIndex = 7;
            label7.Text = "Execution Time:";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtUsername
            // 
            txtUsername.AccessibleDescription = "";
            txtUsername.Location = new System.Drawing.Point(127, 41);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new System.Drawing.Size(161, 20);
            txtUsername.TabIndex = 4;
            // 
            // label6
            // 
            label6.Location = new System.Drawing.Point(13, 41);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(114, 21);
            label6.TabIndex = 3;
            label6.Text = "e-auto Username:";
            label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtDAProcessPath
            // 
            txtDAProcessPath.Location = new System.Drawing.Point(127, 15);
            txtDAProcessPath.Name = "txtDAProcessPath";
            txtDAProcessPath.Size = new System.Drawing.Size(285, 20);
            txtDAProcessPath.TabIndex = 1;
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(13, 15);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(114, 19);
            label2.TabIndex = 0;
            label2.Text = "Application Path:";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpServerAuth
            // 
            grpServerAuth.BackColor = System.Drawing.SystemColors.Control;
            grpServerAuth.Controls.Add(label9);
            grpServerAuth.Controls.Add(txtDatabaseName);
            grpServerAuth.Controls.Add(txtDGServerName);
            grpServerAuth.Controls.Add(label1);
            grpServerAuth.Controls.Add(txtSQLServerName);
            grpServerAuth.Controls.Add(label4);
            grpServerAuth.Controls.Add(label3);
            grpServerAuth.Controls.Add(txtCompany);
            grpServerAuth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            grpServerAuth.Location = new System.Drawing.Point(14, 85);
            grpServerAuth.Name = "grpServerAuth";
            grpServerAuth.Size = new System.Drawing.Size(416, 126);
            grpServerAuth.TabIndex = 3;
            grpServerAuth.TabStop = false;
            // 
            // label9
            // 
            label9.Location = new System.Drawing.Point(9, 90);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(115, 21);
            label9.TabIndex = 6;
            label9.Text = "Database Name:";
            label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtDatabaseName
            // 
            txtDatabaseName.Location = new System.Drawing.Point(123, 91);
            txtDatabaseName.Name = "txtDatabaseName";
            txtDatabaseName.Size = new System.Drawing.Size(162, 20);
            txtDatabaseName.TabIndex = 7;
            // 
            // txtDGServerName
            // 
            txtDGServerName.Location = new System.Drawing.Point(123, 15);
            txtDGServerName.Name = "txtDGServerName";
            txtDGServerName.Size = new System.Drawing.Size(285, 20);
            txtDGServerName.TabIndex = 1;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(9, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(114, 19);
            label1.TabIndex = 0;
            label1.Text = "DG Server:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSQLServerName
            // 
            txtSQLServerName.Location = new System.Drawing.Point(123, 39);
            txtSQLServerName.Name = "txtSQLServerName";
            txtSQLServerName.Size = new System.Drawing.Size(285, 20);
            txtSQLServerName.TabIndex = 3;
            // 
            // label4
            // 
            label4.Location = new System.Drawing.Point(9, 39);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(114, 19);
            label4.TabIndex = 2;
            label4.Text = "SQL Server:";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(9, 65);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(115, 21);
            label3.TabIndex = 4;
            label3.Text = "CompanyID:";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtCompany
            // 
            txtCompany.Location = new System.Drawing.Point(123, 65);
            txtCompany.Name = "txtCompany";
            txtCompany.Size = new System.Drawing.Size(162, 20);
            txtCompany.TabIndex = 5;
            txtCompany.TextChanged += new System.EventHandler(this.txtCompany_TextChanged);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(340, 431);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(94, 33);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(238, 431);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(96, 33);
            btnOK.TabIndex = 6;
            btnOK.Text = "OK";
            btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label14
            // 
            label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
                System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label14.Location = new System.Drawing.Point(12, 233);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(145, 20);
            label14.TabIndex = 4;
            label14.Text = "Service Config Settings";
            label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label5
            // 
            label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
                System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            label5.Location = new System.Drawing.Point(12, 9);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(137, 20);
            label5.TabIndex = 0;
            label5.Text = "Entry Identifier:";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEntryIdentifier
            // 
            txtEntryIdentifier.Location = new System.Drawing.Point(137, 10);
            txtEntryIdentifier.Name = "txtEntryIdentifier";
            txtEntryIdentifier.Size = new System.Drawing.Size(162, 20);
            txtEntryIdentifier.TabIndex = 1;
            // 
            // frmDataProcessSettings
            // 
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new System.Drawing.Size(442, 474);
            this.Controls.Add(txtEntryIdentifier);
            this.Controls.Add(label5);
            this.Controls.Add(label14);
            this.Controls.Add(label13);
            this.Controls.Add(grpServiceSettings);
            this.Controls.Add(grpServerAuth);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDataProcessSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Digital Analytics Configuration Settings";
            this.Load += new System.EventHandler(this.frmDataProcessSettings_Load);
            grpServiceSettings.ResumeLayout(false);
            grpServiceSettings.PerformLayout();
            grpServerAuth.ResumeLayout(false);
            grpServerAuth.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
