using DG.DB;
using DG.Utils.UI;
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace da_ConfigureAPP
{
    internal class frmVC : DG.Utils.UI.DGFormBase
    {
        private const string ME_NAME = "frmVC";
        private string _authToken;
        private string _authPassword;
        private string _authURL;
        private System.ComponentModel.IContainer components;
        private DG.Controls.DGLabel dgLabel1;
        private DG.Controls.DGLabel dgLabel2;
        private DG.Controls.DGLabel dgLabel3;
        private DG.Controls.DGTextbox dgTxtURL;
        private DG.Controls.DGTextbox dgTxtAuthToken;
        private DG.Controls.DGTextbox dgTxtAuthPass;
        private DG.Controls.DGButton dgBtnCancel;
        private DG.Controls.DGButton dgBtnOK;
        private DG.Controls.DGButton dgBtnTest;
        private DG.Controls.DGLabel dgLblUntested;
        private DG.Controls.DGCheckBox dgCheckShowPassword;

        private frmVC(string authToken, string authPassword, string authURL,  System.Drawing.Icon formIcon)
        {
            #region vars...
            InitializeComponent();

            this._authToken = authToken;
            this._authPassword = authPassword;
            this._authURL = authURL;
            #endregion
            this.Icon = formIcon;
        }

        #region publics
        #region properties
        private string AuthToken
        {
            get { return _authToken; }
            set { _authToken = value; }
        }


        private string AuthPassword
        {
            get { return _authPassword; }
            set { _authPassword = value; }
        }


        private string AuthURL
        {
            get { return _authURL; }
            set { _authURL = value; }
        }
        #endregion


        #region methods

        public static bool Init(ref string authToken, ref string authPassword, ref string authURL,  System.Drawing.Icon formIcon)
        {
            bool retVal;

            frmVC form = new frmVC(authToken, authPassword, authURL, formIcon);

            form.ShowDialog();

            retVal = (form.AuthToken.Length > 0);

            // return the newly assigned values

            if (retVal)
            {
                authToken = form.AuthToken;
                authPassword = form.AuthPassword;
                authURL = form.AuthURL;
            }

            form.Dispose();
            return retVal;
        }
        #endregion
        #endregion

        #region events
        private void frmVC_Load(object sender, EventArgs e)
        {
            #region vars...
            dgTxtAuthToken.Text = _authToken;
            dgTxtAuthPass.Text = _authPassword;
            dgTxtURL.Text = _authURL;
            #endregion

            dgCheckShowPassword.CheckState = CheckState.Unchecked;
            dgTxtAuthPass.PasswordChar = '*';
            SetControlVisibility();
        }

        private void SetControlVisibility()
        {
            dgBtnTest.Enabled = (dgTxtAuthToken.Text.Length > 0) && (dgTxtAuthPass.Text.Length > 0) && (dgTxtURL.Text.Length > 0);
            dgLblUntested.Text = "";
        }


        private bool IsValidWebServiceUrl(string webServiceUrl)
        {
            // Define the regex to validate webservice URLs.
            Regex expression = new Regex(@"^((http://)|(https://))((([a-zA-Z0-9_-]*).?([a-zA-Z0-9_-]*))|(([a-zA-Z0-9_-]*).?([a-zA-Z0-9_-]*).?([a-zA-Z0-9_-]*)))/?([a-zA-Z0-9_/?%=&+#.-~]*)\.asmx$");

            #region if (expression.IsMatch(webServiceUrl))
            if (expression.IsMatch(webServiceUrl))
            {
                return true;
            }
            #endregion

            return false;
        }


        private bool VendorConnectionOK(out string problem)
        {
            #region vars...
            bool retval = false;
            #endregion

            // crank up the connector, and see if we can get a dealer list
            DGI.VC.VendorConnector oConnector = new da_ConfigureAPP.DGI.VC.VendorConnector();

            oConnector.Url = this.dgTxtURL.Text;

            problem = null;

            this.Cursor = Cursors.WaitCursor;

            try
            {
                da_ConfigureAPP.DGI.VC.VendorInfo[] vendors = null;

                // if this trips, the member function will bubble a SoapException that will
                // explain what's wrong...

                oConnector.CheckServerStatus(false, false);

                retval = true;

                // now try to ask the system for a dealer list and see if we get one back...

                vendors = oConnector.getVendorInfoByFunction(this.dgTxtAuthToken.Text, this.dgTxtAuthPass.Text, "");

                if ((vendors == null) || (vendors.Length == 0))
                {
                    retval = false;
                    problem = "Appears invalid";
                }
            }
            catch (Exception exc)
            {
                problem = exc.Message;
                retval = false;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            return retval;
        }

        private void AnyTextChanged(object sender, EventArgs e)
        {
            SetControlVisibility();
        }

        private void dgCheckShowPassword_CheckedChanged(object sender, EventArgs e)
        {
            if (dgCheckShowPassword.CheckState == CheckState.Checked)
            {
                dgTxtAuthPass.PasswordChar = '\0';
            }
            else
            {
                dgTxtAuthPass.PasswordChar = '*';
            }
        }

        private void dgBtnTest_Click(object sender, EventArgs e)
        {
            string problem = null;

            if (VendorConnectionOK(out problem))
            {
                dgLblUntested.Text = "OK";
            }
            else
            {
                dgLblUntested.Text = problem;
            }
        }

        private void dgBtnOK_Click(object sender, EventArgs e)
        {
            string problem = null;
            bool isValid = true;

            if ((dgTxtAuthToken.Text.Length > 0) || (dgTxtAuthPass.Text.Length > 0) || (dgTxtURL.Text.Length > 0))
            {
                if ((dgTxtAuthToken.Text.Length == 0) || (dgTxtAuthPass.Text.Length == 0) || (dgTxtURL.Text.Length == 0))
                {
                    DG.Utils.UI.DGMessagebox.Show("All values must be supplied!");
                    isValid = false;
                }
                else if ((dgTxtURL.Text.Length > 0) && (IsValidWebServiceUrl(dgTxtURL.Text) == false))
                {
                    DG.Utils.UI.DGMessagebox.Show("The dealer connector URL does not appear to be valid!");
                    isValid = false;
                }
                else
                {
                    // make sure the connector works
                    if (VendorConnectionOK(out problem) == false)
                    {
                        DG.Utils.UI.DGMessagebox.Show("The dealer connector URL does not appear to be functional!");
                        isValid = false;
                    }
                }
            }
            #region if (isValid)
            if (isValid)
            {
                DG.DB.Command sqlCmd = new DG.DB.Command();

                sqlCmd.SetProcedure("Co_SetVendorConnectorAuth");
                sqlCmd.AddString("@UserID", DG.Environment.Common.AppUserName);
                sqlCmd.AddString("@URL", (this.dgTxtURL.Text));
                sqlCmd.AddString("@AuthToken", (this.dgTxtAuthToken.Text));

                sqlCmd.AddString("@PassKey", this.dgTxtAuthPass.Text);

                try
                {
                    DG.DB.Connection.ExecuteCommand(sqlCmd);

                    // keep the values

                    _authToken = dgTxtAuthToken.Text;
                    _authPassword = dgTxtAuthPass.Text;
                    _authURL = dgTxtURL.Text;

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                catch (Exception sqlExc)
                {
                    DG.Utils.UI.DGMessagebox.Show(sqlExc.Message);
                }
            }
            #endregion
        }

        private void dgBtnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgLabel1 = new DG.Controls.DGLabel();
            this.dgLabel2 = new DG.Controls.DGLabel();
            this.dgLabel3 = new DG.Controls.DGLabel();
            this.dgTxtURL = new DG.Controls.DGTextbox();
            this.dgTxtAuthToken = new DG.Controls.DGTextbox();
            this.dgTxtAuthPass = new DG.Controls.DGTextbox();
            this.dgBtnCancel = new DG.Controls.DGButton();
            this.dgBtnOK = new DG.Controls.DGButton();
            this.dgBtnTest = new DG.Controls.DGButton();
            this.dgLblUntested = new DG.Controls.DGLabel();
            this.dgCheckShowPassword = new DG.Controls.DGCheckBox();
            this.SuspendLayout();

            // 
            // dgLabel1
            //
            this.dgLabel1.AutoSize = true;
            this.dgLabel1.Location = new System.Drawing.Point(13, 13);
            this.dgLabel1.Name = "dgLabel1";
            this.dgLabel1.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.dgLabel1.Required = false;
            this.dgLabel1.ReserveSpace = true;
            this.dgLabel1.RightToModify = 0L;
            this.dgLabel1.RightToView = 0L;
            this.dgLabel1.Size = new System.Drawing.Size(105, 17);
            this.dgLabel1.TabIndex = 0;
            this.dgLabel1.Text = "Vendor Connector";
            this.dgLabel1.WordWrapWidth = 0;
            // 
            // dgLabel2
            //
            this.dgLabel2.AutoSize = true;
            this.dgLabel2.Location = new System.Drawing.Point(13, 42);
            this.dgLabel2.Name = "dgLabel2";
            this.dgLabel2.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.dgLabel2.Required = false;
            this.dgLabel2.ReserveSpace = true;
            this.dgLabel2.RightToModify = 0L;
            this.dgLabel2.RightToView = 0L;
            this.dgLabel2.Size = new System.Drawing.Size(109, 17);
            this.dgLabel2.TabIndex = 1;
            this.dgLabel2.Text = "Dealer Auth Token";
            this.dgLabel2.WordWrapWidth = 0;
            // 
            // dgLabel3
            //
            this.dgLabel3.AutoSize = true;
            this.dgLabel3.Location = new System.Drawing.Point(13, 68);
            this.dgLabel3.Name = "dgLabel3";
            this.dgLabel3.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.dgLabel3.Required = false;
            this.dgLabel3.ReserveSpace = true;
            this.dgLabel3.RightToModify = 0L;
            this.dgLabel3.RightToView = 0L;
            this.dgLabel3.Size = new System.Drawing.Size(97, 17);
            this.dgLabel3.TabIndex = 2;
            this.dgLabel3.Text = "Dealer Pass Key";
            this.dgLabel3.WordWrapWidth = 0;
            // 
            // dgTxtURL
            //
            this.dgTxtURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgTxtURL.Location = new System.Drawing.Point(119, 13);
            this.dgTxtURL.Name = "dgTxtURL";
            this.dgTxtURL.RightToModify = 0L;
            this.dgTxtURL.RightToView = 0L;
            this.dgTxtURL.Size = new System.Drawing.Size(407, 20);
            this.dgTxtURL.TabIndex = 3;
            this.dgTxtURL.TextChanged += new System.EventHandler(this.AnyTextChanged);
            // 
            // dgTxtAuthToken
            //
            this.dgTxtAuthToken.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgTxtAuthToken.Location = new System.Drawing.Point(119, 39);
            this.dgTxtAuthToken.Name = "dgTxtAuthToken";
            this.dgTxtAuthToken.RightToModify = 0L;
            this.dgTxtAuthToken.RightToView = 0L;
            this.dgTxtAuthToken.Size = new System.Drawing.Size(407, 20);
            this.dgTxtAuthToken.TabIndex = 4;
            this.dgTxtAuthToken.TextChanged += new System.EventHandler(this.AnyTextChanged);
            // 
            // dgTxtAuthPass
            //
            this.dgTxtAuthPass.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgTxtAuthPass.Location = new System.Drawing.Point(119, 65);
            this.dgTxtAuthPass.Name = "dgTxtAuthPass";
            this.dgTxtAuthPass.RightToModify = 0L;
            this.dgTxtAuthPass.RightToView = 0L;
            this.dgTxtAuthPass.Size = new System.Drawing.Size(407, 20);
            this.dgTxtAuthPass.TabIndex = 5;
            this.dgTxtAuthPass.TextChanged += new System.EventHandler(this.AnyTextChanged);
            // 
            // dgBtnCancel
            //
            this.dgBtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgBtnCancel.Location = new System.Drawing.Point(451, 92);
            this.dgBtnCancel.Name = "dgBtnCancel";
            this.dgBtnCancel.RightToView = 0L;
            this.dgBtnCancel.Size = new System.Drawing.Size(75, 23);
            this.dgBtnCancel.TabIndex = 6;
            this.dgBtnCancel.Text = "&Cancel";
            this.dgBtnCancel.UseVisualStyleBackColor = true;
            this.dgBtnCancel.Click += new System.EventHandler(this.dgBtnCancel_Click);
            // 
            // dgBtnOK
            //
            this.dgBtnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgBtnOK.Location = new System.Drawing.Point(370, 92);
            this.dgBtnOK.Name = "dgBtnOK";
            this.dgBtnOK.RightToView = 0L;
            this.dgBtnOK.Size = new System.Drawing.Size(75, 23);
            this.dgBtnOK.TabIndex = 7;
            this.dgBtnOK.Text = "&Save";
            this.dgBtnOK.UseVisualStyleBackColor = true;
            this.dgBtnOK.Click += new System.EventHandler(this.dgBtnOK_Click);
            // 
            // dgBtnTest
            //
            this.dgBtnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dgBtnTest.Location = new System.Drawing.Point(119, 92);
            this.dgBtnTest.Name = "dgBtnTest";
            this.dgBtnTest.RightToView = 0L;
            this.dgBtnTest.Size = new System.Drawing.Size(75, 23);
            this.dgBtnTest.TabIndex = 8;
            this.dgBtnTest.Text = "&Test";
            this.dgBtnTest.UseVisualStyleBackColor = true;
            this.dgBtnTest.Click += new System.EventHandler(this.dgBtnTest_Click);
            // 
            // dgLblUntested
            //
            this.dgLblUntested.Location = new System.Drawing.Point(201, 92);
            this.dgLblUntested.Name = "dgLblUntested";
            this.dgLblUntested.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.dgLblUntested.Required = false;
            this.dgLblUntested.ReserveSpace = true;
            this.dgLblUntested.RightToModify = 0L;
            this.dgLblUntested.RightToView = 0L;
            this.dgLblUntested.Size = new System.Drawing.Size(163, 48);
            this.dgLblUntested.TabIndex = 9;
            this.dgLblUntested.WordWrapWidth = 0;
            // 
            // dgCheckShowPassword
            //
            this.dgCheckShowPassword.AutoSize = true;
            this.dgCheckShowPassword.Location = new System.Drawing.Point(16, 92);
            this.dgCheckShowPassword.Name = "dgCheckShowPassword";
            this.dgCheckShowPassword.RightToModify = 0L;
            this.dgCheckShowPassword.RightToView = 0L;
            this.dgCheckShowPassword.Size = new System.Drawing.Size(102, 17);
            this.dgCheckShowPassword.TabIndex = 11;
            this.dgCheckShowPassword.Text = "Show Password";
            this.dgCheckShowPassword.UseVisualStyleBackColor = true;
            this.dgCheckShowPassword.CheckedChanged += new System.EventHandler(this.dgCheckShowPassword_CheckedChanged);
            // 
            // frmVC
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(538, 141);
            this.Controls.Add(this.dgCheckShowPassword);
            this.Controls.Add(this.dgLblUntested);
            this.Controls.Add(this.dgBtnTest);
            this.Controls.Add(this.dgBtnOK);
            this.Controls.Add(this.dgBtnCancel);
            this.Controls.Add(this.dgTxtAuthPass);
            this.Controls.Add(this.dgTxtAuthToken);
            this.Controls.Add(this.dgTxtURL);
            this.Controls.Add(this.dgLabel3);
            this.Controls.Add(this.dgLabel2);
            this.Controls.Add(this.dgLabel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ME_NAME;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dealer Connection Settings";
            this.Load += new System.EventHandler(this.frmVC_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        #endregion
    }
}
