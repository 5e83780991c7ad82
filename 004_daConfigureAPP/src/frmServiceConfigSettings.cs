/*
 * Runs a modal dialog that edits the app settings and the database entry nodes of an XML
 * configuration document that is already loaded in memory. The constructor reads the settings node
 * into fields and wraps each "add" child of the entries node in a ConfigFileEntry held in a sorted
 * list. The Load handler copies those values into the controls. Add, Edit and Delete mark entries
 * with pending states, which appear as icons in the list. Update validates the form, writes
 * changed values back into the given nodes and sets a flag that ServiceConfigSettingsChanged
 * returns once the dialog is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace da_ConfigureAPP
{
    public class frmServiceConfigSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// The document passed to each entry's UpdateToConfiguration so it can create or change
        /// nodes within it.
        /// </summary>
        private System.Xml.XmlDocument _configDocument;
        private System.Xml.XmlNode _appSettings;
        private System.Xml.XmlNode _configEntries;
        private string _emailFrom;
        private string _emailErrorsTo;
        private string _emailInfoTo;
        private int _sleepMilliseconds;
        /// <summary>
        /// Entries in key order; RefreshConfigEntryList rebuilds the list view from this
        /// collection, so the view is sorted the same way.
        /// </summary>
        private System.Collections.Generic.SortedList<string, ConfigFileEntry> _entryList;
        private System.Windows.Forms.ImageList _entryImageList;
        /// <summary>
        /// Set only by btnUpdate_Click and never cleared, so one successful update makes the dialog
        /// report a change even if later edits are abandoned.
        /// </summary>
        private bool _configurationChanged;

        private frmServiceConfigSettings(XmlDocument configDoc, XmlNode appSettings, XmlNode configEntries, Icon formIcon)
        {
            _configDocument = configDoc;
            _appSettings = appSettings;
            _configEntries = configEntries;
            _entryList = new SortedList<string, ConfigFileEntry>();
            ParseAppSettings();
            // Only children named "add", compared without case, become entries; comments and other
            // elements are skipped.
            foreach (XmlNode entryNode in _configEntries.ChildNodes)
            {
                if (entryNode.Name.ToUpper() == "ADD")
                {

                    ConfigFileEntry entry = new ConfigFileEntry(entryNode);
                    // SortedList.Add throws on a duplicate key, so two entries with the same KeyID
                    // stop the dialog from opening.
                    _entryList.Add(entry.KeyID, entry);
                }
            }
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            if (formIcon != null)
            {
                Icon = formIcon;
            }
            // The load order fixes the image indexes used by RefreshConfigEntryList: 0 is added, 1
            // is removed and 2 is updated.
            Image img = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("da_ConfigureAPP.Added.ico"));
            _entryImageList = new ImageList();
            _entryImageList.Images.Add(img);
            img = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("da_ConfigureAPP.Removed.ico"));
            _entryImageList.Images.Add(img);
            img = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("da_ConfigureAPP.Updated.ico"));
            _entryImageList.Images.Add(img);
            _configurationChanged = false;
        }

        /// <summary>
        /// Opens the dialog modally and returns true only if a press of Update wrote at least one
        /// change into the document. Closing the dialog without updating returns false.
        /// </summary>
        public static bool ServiceConfigSettingsChanged(XmlDocument configDoc, XmlNode appSettings, XmlNode configEntries,
             Icon appIcon)
        {
            frmServiceConfigSettings dialog = new frmServiceConfigSettings(configDoc, appSettings, configEntries, appIcon);
            bool configChanged = false;
            dialog.ShowDialog();
            configChanged = dialog._configurationChanged;
            // ShowDialog does not dispose the form when it closes, so it is disposed here once the
            // flag has been read.
            dialog.Dispose();
            return configChanged;
        }

        /// <summary>
        /// Resets the fields before reading, so keys that are missing leave null emails and a 60000
        /// ms sleep. If a key appears twice, the last one wins, and a SleepMillis value that is not
        /// an integer makes int.Parse throw.
        /// </summary>
        private void ParseAppSettings()
        {
            _emailFrom = null;
            _emailErrorsTo = null;
            _emailInfoTo = null;
            _sleepMilliseconds = 60000;

            foreach (XmlNode addNode in _appSettings.ChildNodes)
            {
                // Comments and other non-element nodes carry no attributes.
                if (addNode.NodeType != XmlNodeType.Element)
                    continue;
                // Every element must carry a "key" attribute, and a matching key needs a
                // "value", or this throws.
                if (addNode.Attributes["key"].Value == "EmailFrom")
                {
                    _emailFrom = addNode.Attributes["value"].Value;
                }
                if (addNode.Attributes["key"].Value == "ErrorContact")
                {
                    _emailErrorsTo = addNode.Attributes["value"].Value;
                }
                if (addNode.Attributes["key"].Value == "InfoContact")
                {
                    _emailInfoTo = addNode.Attributes["value"].Value;
                }
                if (addNode.Attributes["key"].Value == "SleepMillis")
                {
                    _sleepMilliseconds = int.Parse(addNode.Attributes["value"].Value);
                }
            }
        }

        #region Override Methods

        /// <summary>
        /// Disposes the designer components only on an explicit Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// The edit dialog changes the entry in place, so its return value is not needed here.
        /// Update is enabled only when the entry now has a pending state and is never disabled
        /// here.
        /// </summary>
        private void EditConfigEntry(ConfigFileEntry entry)
        {
            frmDataProcessSettings.edit(entry, _entryList, Icon);
            if (entry.IsNew || entry.IsToBeDeleted || entry.IsChanged)
            {
                btnUpdate.Enabled = true;
            }
            RefreshConfigEntryList();
        }

        /// <summary>
        /// Clears the view and rebuilds it from _entryList, so every change to an entry's state
        /// shows up after this call.
        /// </summary>
        private void RefreshConfigEntryList()
        {
            listDatabaseEntries.Items.Clear();

            foreach (string key in _entryList.Keys)
            {
                ConfigFileEntry entry = _entryList[key];

                ListViewItem item = null;
                // The checks run in order, so an entry that is both new and marked for deletion
                // shows the added icon (0). Unchanged entries get no icon.
                if (entry.IsNew)
                {
                    item = new ListViewItem(entry.KeyValue, 0);
                }
                else if (entry.IsToBeDeleted)
                {
                    item = new ListViewItem(entry.KeyValue, 1);
                }
                else if (entry.IsChanged)
                {
                    item = new ListViewItem(entry.KeyValue, 2);
                }
                else
                {
                    item = new ListViewItem(entry.KeyValue);
                }

                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, entry.DatabaseName));
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, entry.IsEnabled.ToString()));
                // The Tag carries the entry back to the Edit, Delete, double-click and Update
                // handlers.
                item.Tag = entry;

                listDatabaseEntries.Items.Add(item);
            }
        }

        /// <summary>
        /// Determines if the form is validated.
        /// </summary>
        private bool DataIsValidated()
        {
            // Each check runs only if the ones before it passed, so usually only one message
            // appears.
            bool isValidated = true;

            if (txtEmailFrom.Text.Length == 0 || txtEmailError.Text.Length == 0 || txtEmailInfo.Text.Length == 0)
            {
                MessageBox.Show("Not all email values are supplied!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                isValidated = false;
            }

            if (isValidated)
            {
                int seconds = 0;
                //Validate that the enter values can really be numbers
                try
                {
                    // If parsing fails, seconds stays 0, so the check below also fails: "abc"
                    // shows two messages, while "0" or "-5" shows only the second.
                    seconds = int.Parse(txtSleepSeconds.Text);
                }
                catch
                {
                    MessageBox.Show("Sleep time is not a valid number!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    isValidated = false;
                }

                if (seconds <= 0)
                {
                    MessageBox.Show("Sleep time must be a positve number!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    isValidated = false;
                }
            }

            // Counts items in the view, so entries marked for deletion still count as present.
            if (isValidated && listDatabaseEntries.Items.Count == 0)
            {
                MessageBox.Show("There are no configuration entries specified!", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                isValidated = false;
            }

            return isValidated;
        }
        #endregion

        #region Event Handlers

        private void frmServiceConfigSettings_Load(object sender, EventArgs e)
        {
            txtEmailFrom.Text = _emailFrom;
            txtEmailError.Text = _emailErrorsTo;
            txtEmailInfo.Text = _emailInfoTo;
            // Integer division rounds down: 60000 ms shows "60", and 1500 ms shows "1".
            txtSleepSeconds.Text = (_sleepMilliseconds / 1000).ToString();

            listDatabaseEntries.SmallImageList = _entryImageList;

            RefreshConfigEntryList();

            btnDelete.Enabled = false;
            // Setting the text boxes above fires HandleTextChanged, which enables Update, so
            // Update must be disabled after they are filled.
            btnUpdate.Enabled = false;
        }

        /// <summary>
        /// Shared TextChanged handler for all four text boxes; any edit marks the form as having
        /// changes that have not been saved.
        /// </summary>
        private void HandleTextChanged(object sender, System.EventArgs e)
        {
            btnUpdate.Enabled = true;
        }

        private void listDatabaseEntries_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // MultiSelect is off, so at most one item can be selected, and the handlers below use
            // only the first one.
            btnDelete.Enabled = listDatabaseEntries.SelectedItems.Count > 0;
            btnEdit.Enabled = listDatabaseEntries.SelectedItems.Count > 0;
        }

        private void listDatabaseEntries_DoubleClick(object sender, System.EventArgs e)
        {
            if (listDatabaseEntries.SelectedItems.Count > 0)
            {
                ConfigFileEntry entry = (ConfigFileEntry)listDatabaseEntries.SelectedItems[0].Tag;
                EditConfigEntry(entry);
            }
        }
        private void btnAdd_Click(object sender, EventArgs e)
        {
            ConfigFileEntry newEntry = new ConfigFileEntry();
            // The entry is added only when the edit dialog returns true. SortedList.Add throws if
            // its KeyValue is already a key.
            if (frmDataProcessSettings.edit(newEntry, _entryList, Icon))
            {
                _entryList.Add(newEntry.KeyValue, newEntry);
                btnUpdate.Enabled = true;
                RefreshConfigEntryList();
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (listDatabaseEntries.SelectedItems.Count > 0)
            {
                ((ConfigFileEntry)listDatabaseEntries.SelectedItems[0].Tag).Delete();
                btnUpdate.Enabled = true;
                RefreshConfigEntryList();
            }
        }

        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            if (listDatabaseEntries.SelectedItems.Count > 0)
            {
                ConfigFileEntry entry = (ConfigFileEntry)listDatabaseEntries.SelectedItems[0].Tag;
                EditConfigEntry(entry);
            }
        }

        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            // Validation failure leaves everything unchanged and Update still enabled.
            if (DataIsValidated())
            {
                _emailFrom = txtEmailFrom.Text;
                _emailErrorsTo = txtEmailError.Text;
                _emailInfoTo = txtEmailInfo.Text;

                // Only settings elements that already exist are rewritten, and only when the value
                // differs. A key that is missing from the node is not added.
                foreach (XmlNode addNode in _appSettings.ChildNodes)
                {
                    if (addNode.NodeType != XmlNodeType.Element)
                        continue;
                    XmlElement elem = (XmlElement)addNode;
                    if (addNode.Attributes["key"].Value == "EmailFrom" && addNode.Attributes["value"].Value != _emailFrom)
                    {
                        elem.SetAttribute("value", _emailFrom);
                        _configurationChanged = true;
                    }
                    if (addNode.Attributes["key"].Value == "ErrorContact" && addNode.Attributes["value"].Value != _emailErrorsTo)
                    {
                        elem.SetAttribute("value", _emailErrorsTo);
                        _configurationChanged = true;
                    }
                    if (addNode.Attributes["key"].Value == "InfoContact" && addNode.Attributes["value"].Value != _emailInfoTo)
                    {
                        elem.SetAttribute("value", _emailInfoTo);
                        _configurationChanged = true;
                    }
                    if (addNode.Attributes["key"].Value == "SleepMillis")
                    {
                        // Converts seconds back to milliseconds: "90" becomes "90000". Parsing
                        // here cannot fail because DataIsValidated already parsed the same text.
                        string millis = (int.Parse(txtSleepSeconds.Text) * 1000).ToString();
                        if (addNode.Attributes["value"].Value != millis)
                        {
                            elem.SetAttribute("value", millis);
                            _configurationChanged = true;
                        }
                    }
                }

                //Go thru config entries
                foreach (ListViewItem item in listDatabaseEntries.Items)
                {
                    ConfigFileEntry entry = (ConfigFileEntry)item.Tag;
                    if (entry.UpdateToConfiguration(_configDocument, _configEntries))
                    {
                        _configurationChanged = true;
                        if (entry.IsToBeDeleted)
                        {
                            // Once its node has been removed from the document, a deleted entry is
                            // dropped from the list so it disappears on refresh.
                            _entryList.RemoveAt(_entryList.IndexOfValue(entry));
                        }
                    }
                }
                if (_configurationChanged)
                {
                    RefreshConfigEntryList();
                }
                btnUpdate.Enabled = false;
            }
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            bool close = true;
            // An enabled Update button is the only signal that there are unsaved edits.
            // CancelButton is this button, so Escape also comes here.
            if (btnUpdate.Enabled)
            {
                close = MessageBox.Show("Changes were made; do you want to exit without updating the changes?",
                    Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            }

            if (close)
            {
                Close();
            }

        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label15 = new System.Windows.Forms.Label();
            this.grpAppSettings = new System.Windows.Forms.GroupBox();
            this.txtSleepSeconds = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtEmailInfo = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtEmailError = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtEmailFrom = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.listDatabaseEntries = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.grpAppSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(12, 9);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(190, 20);
            this.label15.TabIndex = 0;
            this.label15.Text = "Service App Settings (optional)";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpAppSettings
            // 
            this.grpAppSettings.BackColor = System.Drawing.SystemColors.Control;
            this.grpAppSettings.Controls.Add(this.txtSleepSeconds);
            this.grpAppSettings.Controls.Add(this.label12);
            this.grpAppSettings.Controls.Add(this.txtEmailInfo);
            this.grpAppSettings.Controls.Add(this.label11);
            this.grpAppSettings.Controls.Add(this.txtEmailError);
            this.grpAppSettings.Controls.Add(this.label10);
            this.grpAppSettings.Controls.Add(this.txtEmailFrom);
            this.grpAppSettings.Controls.Add(this.label9);
            this.grpAppSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.grpAppSettings.Location = new System.Drawing.Point(16, 25);
            this.grpAppSettings.Name = "grpAppSettings";
            this.grpAppSettings.Size = new System.Drawing.Size(415, 121);
            this.grpAppSettings.TabIndex = 1;
            this.grpAppSettings.TabStop = false;
            // 
            // txtSleepSeconds
            // 
            this.txtSleepSeconds.AccessibleDescription = "";
            this.txtSleepSeconds.Enabled = false;
            this.txtSleepSeconds.Location = new System.Drawing.Point(127, 92);
            this.txtSleepSeconds.Name = "txtSleepSeconds";
            this.txtSleepSeconds.Size = new System.Drawing.Size(41, 20);
            this.txtSleepSeconds.TabIndex = 7;
            this.txtSleepSeconds.Text = "60";
            this.txtSleepSeconds.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtSleepSeconds.TextChanged += new System.EventHandler(this.HandleTextChanged);
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(12, 92);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(114, 21);
            this.label12.TabIndex = 6;
            this.label12.Text = "Sleep Seconds:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEmailInfo
            // 
            this.txtEmailInfo.AccessibleDescription = "";
            this.txtEmailInfo.Location = new System.Drawing.Point(127, 66);
            this.txtEmailInfo.Name = "txtEmailInfo";
            this.txtEmailInfo.Size = new System.Drawing.Size(284, 20);
            this.txtEmailInfo.TabIndex = 5;
            this.txtEmailInfo.Text = "";
            this.txtEmailInfo.TextChanged += new System.EventHandler(this.HandleTextChanged);
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(12, 66);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(114, 21);
            this.label11.TabIndex = 4;
            this.label11.Text = "Email Info Contact:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEmailError
            // 
            this.txtEmailError.AccessibleDescription = "";
            this.txtEmailError.Location = new System.Drawing.Point(128, 40);
            this.txtEmailError.Name = "txtEmailError";
            this.txtEmailError.Size = new System.Drawing.Size(284, 20);
            this.txtEmailError.TabIndex = 3;
            this.txtEmailError.Text = "";
            this.txtEmailError.TextChanged += new System.EventHandler(this.HandleTextChanged);
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(13, 40);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(113, 21);
            this.label10.TabIndex = 2;
            this.label10.Text = "Email Error Contact:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtEmailFrom
            // 
            this.txtEmailFrom.AccessibleDescription = "";
            this.txtEmailFrom.Location = new System.Drawing.Point(128, 14);
            this.txtEmailFrom.Name = "txtEmailFrom";
            this.txtEmailFrom.Size = new System.Drawing.Size(284, 20);
            this.txtEmailFrom.TabIndex = 1;
            this.txtEmailFrom.Text = "";
            this.txtEmailFrom.TextChanged += new System.EventHandler(this.HandleTextChanged);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(13, 14);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(114, 21);
            this.label9.TabIndex = 0;
            this.label9.Text = "EmailFrom:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 173);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(190, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "Database Entries";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(356, 429);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 33);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "&Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(68, 429);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(55, 33);
            this.btnDelete.TabIndex = 5;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // listDatabaseEntries
            // 
            this.listDatabaseEntries.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listDatabaseEntries.FullRowSelect = true;
            this.listDatabaseEntries.Location = new System.Drawing.Point(16, 196);
            this.listDatabaseEntries.MultiSelect = false;
            this.listDatabaseEntries.Name = "listDatabaseEntries";
            this.listDatabaseEntries.Size = new System.Drawing.Size(415, 227);
            this.listDatabaseEntries.TabIndex = 3;
            this.listDatabaseEntries.UseCompatibleStateImageBehavior = false;
            this.listDatabaseEntries.View = System.Windows.Forms.View.Details;
            this.listDatabaseEntries.SelectedIndexChanged += new System.EventHandler(this.listDatabaseEntries_SelectedIndexChanged);
            this.listDatabaseEntries.DoubleClick += new System.EventHandler(this.listDatabaseEntries_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Key (ID)";
            this.columnHeader1.Width = 175;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Database";
            this.columnHeader2.Width = 175;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Active";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(15, 429);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(47, 33);
            this.btnAdd.TabIndex = 4;
            this.btnAdd.Text = "&Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(260, 429);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 33);
            this.btnUpdate.TabIndex = 7;
            this.btnUpdate.Text = "&Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(129, 429);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(55, 33);
            this.btnEdit.TabIndex = 6;
            this.btnEdit.Text = "&Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // frmServiceConfigSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(442, 474);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.listDatabaseEntries);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.grpAppSettings);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmServiceConfigSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Digital Analytics Service Configuration Settings";
            this.Load += new System.EventHandler(this.frmServiceConfigSettings_Load);
            this.grpAppSettings.ResumeLayout(false);
            this.grpAppSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.GroupBox grpAppSettings;
        /// <summary>
        /// Disabled in the designer, so the sleep time is shown but can only be changed by code.
        /// </summary>
        private System.Windows.Forms.TextBox txtSleepSeconds;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtEmailInfo;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtEmailError;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtEmailFrom;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnDelete;
        /// <summary>
        /// Each item's Tag holds its ConfigFileEntry, and the columns show the key, the database
        /// name and the enabled flag.
        /// </summary>
        private System.Windows.Forms.ListView listDatabaseEntries;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnEdit;
        #endregion
    }
}
