/*
 * Shows and saves the program's settings: how to reach the SQL Server database, two delay values,
 * and whether the program starts with Windows. A database can be described either by one free-text
 * connection string or by separate server, database, user and password fields, and the
 * IsConnectionStringType flag picks which of the two is edited, tested and saved. Every text edit
 * runs one shared handler that keeps the Save button enabled only for valid input. Saving writes
 * values to SettingsStore and then to the current user's Run registry key.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Reflection;
using BrivoRia.Properties;
using RegistrySettings;

namespace BrivoRia.Forms
{
    public class frmSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// True means the free-text connection string is the source of truth; false means the
        /// separate fields are. Every handler branches on this flag.
        /// </summary>
        bool IsConnectionStringType;

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSaveSettings;
        private System.Windows.Forms.CheckBox chkAutorun;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.GroupBox grpDatabase;
        private System.Windows.Forms.CheckBox chkIsConnectionString;
        private System.Windows.Forms.TextBox txtConnectionString;
        private System.Windows.Forms.Label lblConnectionString;
        private System.Windows.Forms.TextBox txtDBPassword;
        private System.Windows.Forms.Label lblDBPassword;
        private System.Windows.Forms.TextBox txtDBUsername;
        private System.Windows.Forms.Label lblDBUsername;
        private System.Windows.Forms.TextBox txtDBName;
        private System.Windows.Forms.Label lblDBServer;
        private System.Windows.Forms.Label lblDBName;
        private System.Windows.Forms.TextBox txtDBServer;
        private System.Windows.Forms.GroupBox grpGeneral;
        private System.Windows.Forms.TextBox txtReadingDelay;
        private System.Windows.Forms.Label lblReadingDelay;
        private System.Windows.Forms.Label lblReadingDelayHint;
        private System.Windows.Forms.Button btnTestConnection;
        private System.Windows.Forms.Label lblCommandDelayHint;
        private System.Windows.Forms.TextBox txtCommandDelay;
        private System.Windows.Forms.Label lblCommandDelay;
        private System.Windows.Forms.Button btnManageScales;

        public frmSettings()
        {
            InitializeComponent();
        }

        private void frmSettings_Load(object sender, System.EventArgs e)
        {
            // Handlers are attached before any field is filled, so each assignment below already
            // runs validation and leaves Save enabled or disabled to match the loaded values.
            txtReadingDelay.TextChanged += txtDatabaseDetails_TextChanged;
            txtDBName.TextChanged += txtDatabaseDetails_TextChanged;
            txtDBServer.TextChanged += txtDatabaseDetails_TextChanged;
            txtDBUsername.TextChanged += txtDatabaseDetails_TextChanged;
            txtDBPassword.TextChanged += txtDatabaseDetails_TextChanged;
            txtConnectionString.TextChanged += txtDatabaseDetails_TextChanged;
            txtCommandDelay.TextChanged += txtDatabaseDetails_TextChanged;

            chkIsConnectionString.CheckedChanged += checkConnectionStringCheckBox_Checked;

            // The mode is read before any field is filled, because in connection-string mode the
            // shared TextChanged handler empties the separate fields.
            this.IsConnectionStringType = SettingsStore.IsDirectConnectionString;

            if (this.IsConnectionStringType)
            {
                txtConnectionString.Text = SettingsStore.DirectConnectionString;
            }
            else
            {
                txtDBName.Text = SettingsStore.DatabaseName;
                txtDBServer.Text = SettingsStore.DatabaseServer;
                txtDBUsername.Text = SettingsStore.UserId;
                txtDBPassword.Text = SettingsStore.Password;

                // Fills the read-only display string, so field mode also shows a string in the
                // box.
                CreateConnectionString();
            }

            txtReadingDelay.Text = SettingsStore.ReadingInvoiceDelay.ToString();
            txtCommandDelay.Text = SettingsStore.DelayBetweenCommands.ToString();

            // The designer leaves the box ticked, so in field mode this assignment changes the
            // value and runs checkConnectionStringCheckBox_Checked. In connection-string mode no
            // event fires, which is why UpdateConnectionFields is also called directly.
            chkIsConnectionString.Checked = IsConnectionStringType;
            UpdateConnectionFields();
            chkAutorun.Checked = this.IsAutorun;
        }

        void checkConnectionStringCheckBox_Checked(object sender, System.EventArgs e)
        {
            IsConnectionStringType = chkIsConnectionString.Checked;
            // Ticked, the display string becomes the connection string that is saved, so the real
            // password takes the place of the spaces.
            if (IsConnectionStringType && txtDBPassword.TextLength > 0)
                txtConnectionString.Text = new SqlConnectionStringBuilder(txtConnectionString.Text) { Password = txtDBPassword.Text }.ToString();

            UpdateConnectionFields();
            // This must come after the password is copied in above, because in connection-string
            // mode the handler clears the separate fields, including the password.
            txtDatabaseDetails_TextChanged(sender, e);
        }

        void UpdateConnectionFields()
        {
            // Exactly one of the two input styles is editable at a time: the four fields, or the
            // connection string.
            this.txtDBName.ReadOnly = txtDBServer.ReadOnly = txtDBUsername.ReadOnly = txtDBPassword.ReadOnly = IsConnectionStringType;
            this.txtConnectionString.ReadOnly = !IsConnectionStringType;
        }


        /// <summary>
        /// Build a display-only string from the separate fields. The password is shown as spaces of
        /// the same length, e.g. a 6-character password gives six spaces. Saving in field mode stores
        /// the separate fields, not this text; ticking the connection-string box puts the real
        /// password in.
        /// </summary>
        void CreateConnectionString()
        {

            // Build complete connection string
            StringBuilder cs = new StringBuilder();
            // For example, server "srv", database "Sales", no user and no password give Data
            // Source=srv;Initial Catalog=Sales;Integrated Security=SSPI.
            DbConnectionStringBuilder.AppendKeyValuePair(cs, "Data Source", txtDBServer.Text);
            DbConnectionStringBuilder.AppendKeyValuePair(cs, "Initial Catalog", txtDBName.Text);


            if (!string.IsNullOrEmpty(txtDBUsername.Text))
            {
                // set username and password
                DbConnectionStringBuilder.AppendKeyValuePair(cs, "User ID", txtDBUsername.Text);
            }
            if (!string.IsNullOrEmpty(txtDBPassword.Text))
            {
                // set username and password
                DbConnectionStringBuilder.AppendKeyValuePair(cs, "Password", "".PadRight(txtDBPassword.TextLength));
                DbConnectionStringBuilder.AppendKeyValuePair(cs, "Persist Security Info", "True");
            }


            // Integrated security is added only when both user and password are empty. A user name
            // with no password produces a User ID entry alone.
            if (string.IsNullOrEmpty(txtDBPassword.Text) && string.IsNullOrEmpty(txtDBUsername.Text))
            {
                DbConnectionStringBuilder.AppendKeyValuePair(cs, "Integrated Security", "SSPI");
            }


            txtConnectionString.Text = cs.ToString();
        }


        void txtDatabaseDetails_TextChanged(object sender, System.EventArgs e)
        {
            if (IsConnectionStringType)
            {
                // Each edit wipes the separate fields, so the connection string box is then the
                // only source, for both Save and Test.
                txtDBName.Text = txtDBServer.Text = txtDBUsername.Text = txtDBPassword.Text = string.Empty;
                btnSaveSettings.Enabled = (txtConnectionString.Text.Trim().Length > 0);
            }
            else
            {
                // Server and database are both required. User and password are optional.
                if (txtDBName.TextLength == 0 || txtDBServer.TextLength == 0)
                {
                    btnSaveSettings.Enabled = false;
                }
                else
                {
                    btnSaveSettings.Enabled = true;
                }

                // The display string is rebuilt on every edit, so it always follows the fields.
                CreateConnectionString();
            }

            if (btnSaveSettings.Enabled)
            {
                // A non-numeric or empty value, here or in the command delay, disables Save. It
                // returns early because there is no number to range-check.
                if (!int.TryParse(txtReadingDelay.Text, out int value) || !short.TryParse(txtCommandDelay.Text, out _))
                {
                    btnSaveSettings.Enabled = false;
                    return;
                }


                // The range is inclusive: 5 and 60 pass, while 4 or 61 disable Save. The command
                // delay gets no range check beyond fitting in a short.
                if (5 > value || value > 60)
                {
                    btnSaveSettings.Enabled = false;
                }
            }
        }



        void btnSaveSettings_Click(object sender, System.EventArgs e)
        {

            // Only one storage form is kept, and the other is emptied, so the next load reads the
            // values that match IsDirectConnectionString.
            if (IsConnectionStringType)
            {
                // clean out the other unused variables
                SettingsStore.DatabaseName = string.Empty;
                SettingsStore.DatabaseServer = string.Empty;
                SettingsStore.Password = string.Empty;
                SettingsStore.UserId = string.Empty;
                SettingsStore.DirectConnectionString = txtConnectionString.Text;
            }
            else
            {
                SettingsStore.DatabaseName = txtDBName.Text;
                SettingsStore.DatabaseServer = txtDBServer.Text;
                SettingsStore.Password = txtDBPassword.Text;
                SettingsStore.UserId = txtDBUsername.Text;

                // clear the Connection String variable
                SettingsStore.DirectConnectionString = string.Empty;
            }

            SettingsStore.IsDirectConnectionString = this.IsConnectionStringType;
            // Save is enabled only when the reading delay parsed and lies between 5 and 60, and
            // the command delay parsed as a short. Both Int16 conversions therefore get text that
            // has already passed those checks.
            SettingsStore.ReadingInvoiceDelay = Convert.ToInt16(txtReadingDelay.Text);
            SettingsStore.DelayBetweenCommands = Convert.ToInt16(txtCommandDelay.Text);

            // Called once, after every SettingsStore value has been assigned.
            SettingsStore.SaveSettings();

            // Autorun is not part of SettingsStore. It is written straight to the registry through
            // the IsAutorun setter.
            this.IsAutorun = chkAutorun.Checked;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        public bool IsAutorun
        {
            get
            {
                // No cached value: each read queries the registry.
                return IsApplicationInStartup();
            }
            set
            {
                if (value)
                {
                    AddApplicationToStartup();
                }
                else
                {
                    RemoveApplicationFromStartup();
                }
            }
        }

        public string ApplicationFullName
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        bool IsApplicationInStartup()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            // A missing value gives the default "", which means false. Any non-empty value counts
            // as registered, whatever path it holds.
            string value = key.GetValue("BrileVio", "").ToString();
            return value != string.Empty;
        }

        void AddApplicationToStartup()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            // Stores the executing assembly's path under the value name BrileVio, so Windows
            // launches that file when this user logs on.
            key.SetValue("BrileVio", ApplicationFullName);
        }

        void RemoveApplicationFromStartup()
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // DeleteValue throws when the value is absent, so unticking when the program was
                // never registered ends up in the catch block.
                key.DeleteValue("BrileVio");
            }
            catch (System.Exception)
            {
                // key not present
            }
        }


        void btnTestConnection_Click(object sender, System.EventArgs e)
        {
            try
            {

                string csTest;

                if (IsConnectionStringType)
                {
                    csTest = txtConnectionString.Text;
                }
                else
                {
                    SqlConnectionStringBuilder csBuilder = new SqlConnectionStringBuilder()
                    {
                        DataSource = txtDBServer.Text,
                        InitialCatalog = txtDBName.Text
                    };

                    // Here only the password decides: a blank or whitespace password gives
                    // integrated security even if a user name is typed. In that case the user name
                    // is not sent.
                    if (string.IsNullOrWhiteSpace(txtDBPassword.Text))
                    {
                        csBuilder.IntegratedSecurity = true;
                    }
                    else
                    {
                        csBuilder.UserID = txtDBUsername.Text;
                        csBuilder.Password = txtDBPassword.Text;
                    }

                    csTest = csBuilder.ToString();
                }

                // The connection is opened and disposed at once. The success message appears only
                // if Open returns without throwing.
                using (SqlConnection conn = new SqlConnection(csTest))
                {
                    conn.Open();
                }

                MessageBox.Show("A ligação com o SQL foi efectuada com sucesso");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Não foi possível aceder ás ao SQL, porque: " + ex.Message);
            }
        }

        private void btnManageScales_Click(object sender, EventArgs e)
        {
            // Shown modally and owned by this form, so the settings form waits until the scale
            // list closes.
            frmScaleList frmScaleList = new frmScaleList();
            frmScaleList.ShowDialog(this);
        }

        #region "  Windows Form Designer generated code  "
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            // Only when disposing is true are the designer's components released.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.chkAutorun = new System.Windows.Forms.CheckBox();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.grpDatabase = new System.Windows.Forms.GroupBox();
            this.chkIsConnectionString = new System.Windows.Forms.CheckBox();
            this.txtConnectionString = new System.Windows.Forms.TextBox();
            this.lblConnectionString = new System.Windows.Forms.Label();
            this.txtDBPassword = new System.Windows.Forms.TextBox();
            this.lblDBPassword = new System.Windows.Forms.Label();
            this.txtDBUsername = new System.Windows.Forms.TextBox();
            this.lblDBUsername = new System.Windows.Forms.Label();
            this.txtDBName = new System.Windows.Forms.TextBox();
            this.lblDBServer = new System.Windows.Forms.Label();
            this.lblDBName = new System.Windows.Forms.Label();
            this.txtDBServer = new System.Windows.Forms.TextBox();
            this.grpGeneral = new System.Windows.Forms.GroupBox();
            this.lblCommandDelayHint = new System.Windows.Forms.Label();
            this.txtCommandDelay = new System.Windows.Forms.TextBox();
            this.lblCommandDelay = new System.Windows.Forms.Label();
            this.lblReadingDelayHint = new System.Windows.Forms.Label();
            this.txtReadingDelay = new System.Windows.Forms.TextBox();
            this.lblReadingDelay = new System.Windows.Forms.Label();
            this.btnManageScales = new System.Windows.Forms.Button();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.btnSaveSettings = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlButtons.SuspendLayout();
            this.grpDatabase.SuspendLayout();
            this.grpGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkAutorun
            // 
            this.chkAutorun.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chkAutorun.AutoSize = true;
            this.chkAutorun.Location = new System.Drawing.Point(367, 48);
            this.chkAutorun.Name = "chkAutorun";
            this.chkAutorun.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkAutorun.Size = new System.Drawing.Size(136, 17);
            this.chkAutorun.TabIndex = 1;
            this.chkAutorun.Text = "Run at Windows startup";
            this.chkAutorun.UseVisualStyleBackColor = true;
            // 
            // pnlButtons
            // 
            this.pnlButtons.BackColor = System.Drawing.Color.White;
            this.pnlButtons.Controls.Add(this.btnManageScales);
            this.pnlButtons.Controls.Add(this.btnTestConnection);
            this.pnlButtons.Controls.Add(this.btnSaveSettings);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 412);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(587, 44);
            this.pnlButtons.TabIndex = 1;
            // 
            // grpDatabase
            // 
            this.grpDatabase.Controls.Add(this.chkIsConnectionString);
            this.grpDatabase.Controls.Add(this.txtConnectionString);
            this.grpDatabase.Controls.Add(this.lblConnectionString);
            this.grpDatabase.Controls.Add(this.txtDBPassword);
            this.grpDatabase.Controls.Add(this.lblDBPassword);
            this.grpDatabase.Controls.Add(this.txtDBUsername);
            this.grpDatabase.Controls.Add(this.lblDBUsername);
            this.grpDatabase.Controls.Add(this.txtDBName);
            this.grpDatabase.Controls.Add(this.lblDBServer);
            this.grpDatabase.Controls.Add(this.lblDBName);
            this.grpDatabase.Controls.Add(this.txtDBServer);
            this.grpDatabase.Location = new System.Drawing.Point(12, 12);
            this.grpDatabase.Name = "grpDatabase";
            this.grpDatabase.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.grpDatabase.Size = new System.Drawing.Size(563, 217);
            this.grpDatabase.TabIndex = 2;
            this.grpDatabase.TabStop = false;
            this.grpDatabase.Text = "Database";
            // 
            // chkIsConnectionString
            // 
            this.chkIsConnectionString.AutoSize = true;
            this.chkIsConnectionString.Checked = true;
            this.chkIsConnectionString.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsConnectionString.Location = new System.Drawing.Point(311, 40);
            this.chkIsConnectionString.Name = "chkIsConnectionString";
            this.chkIsConnectionString.Size = new System.Drawing.Size(128, 17);
            this.chkIsConnectionString.TabIndex = 25;
            this.chkIsConnectionString.Text = "Use connection string";
            this.chkIsConnectionString.UseVisualStyleBackColor = true;
            // 
            // txtConnectionString
            // 
            this.txtConnectionString.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtConnectionString.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtConnectionString.ForeColor = System.Drawing.Color.Black;
            this.txtConnectionString.Location = new System.Drawing.Point(31, 144);
            this.txtConnectionString.Multiline = true;
            this.txtConnectionString.Name = "txtConnectionString";
            this.txtConnectionString.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtConnectionString.Size = new System.Drawing.Size(408, 48);
            this.txtConnectionString.TabIndex = 23;
            // 
            // lblConnectionString
            // 
            this.lblConnectionString.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblConnectionString.AutoSize = true;
            this.lblConnectionString.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblConnectionString.ForeColor = System.Drawing.Color.Black;
            this.lblConnectionString.Location = new System.Drawing.Point(445, 147);
            this.lblConnectionString.Name = "lblConnectionString";
            this.lblConnectionString.Size = new System.Drawing.Size(72, 13);
            this.lblConnectionString.TabIndex = 24;
            this.lblConnectionString.Text = "Connection string";
            // 
            // txtDBPassword
            // 
            this.txtDBPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtDBPassword.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtDBPassword.ForeColor = System.Drawing.Color.Black;
            this.txtDBPassword.Location = new System.Drawing.Point(31, 117);
            this.txtDBPassword.Name = "txtDBPassword";
            this.txtDBPassword.Size = new System.Drawing.Size(146, 21);
            this.txtDBPassword.TabIndex = 18;
            this.txtDBPassword.UseSystemPasswordChar = true;
            // 
            // lblDBPassword
            // 
            this.lblDBPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblDBPassword.AutoSize = true;
            this.lblDBPassword.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblDBPassword.ForeColor = System.Drawing.Color.Black;
            this.lblDBPassword.Location = new System.Drawing.Point(183, 121);
            this.lblDBPassword.Name = "lblDBPassword";
            this.lblDBPassword.Size = new System.Drawing.Size(36, 13);
            this.lblDBPassword.TabIndex = 22;
            this.lblDBPassword.Text = "Password";
            // 
            // txtDBUsername
            // 
            this.txtDBUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtDBUsername.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtDBUsername.ForeColor = System.Drawing.Color.Black;
            this.txtDBUsername.Location = new System.Drawing.Point(293, 117);
            this.txtDBUsername.Name = "txtDBUsername";
            this.txtDBUsername.Size = new System.Drawing.Size(146, 21);
            this.txtDBUsername.TabIndex = 17;
            // 
            // lblDBUsername
            // 
            this.lblDBUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblDBUsername.AutoSize = true;
            this.lblDBUsername.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblDBUsername.ForeColor = System.Drawing.Color.Black;
            this.lblDBUsername.Location = new System.Drawing.Point(445, 120);
            this.lblDBUsername.Name = "lblDBUsername";
            this.lblDBUsername.Size = new System.Drawing.Size(27, 13);
            this.lblDBUsername.TabIndex = 21;
            this.lblDBUsername.Text = "User";
            // 
            // txtDBName
            // 
            this.txtDBName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtDBName.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtDBName.ForeColor = System.Drawing.Color.Black;
            this.txtDBName.Location = new System.Drawing.Point(31, 90);
            this.txtDBName.Name = "txtDBName";
            this.txtDBName.Size = new System.Drawing.Size(146, 21);
            this.txtDBName.TabIndex = 16;
            // 
            // lblDBServer
            // 
            this.lblDBServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblDBServer.AutoSize = true;
            this.lblDBServer.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblDBServer.ForeColor = System.Drawing.Color.Black;
            this.lblDBServer.Location = new System.Drawing.Point(445, 94);
            this.lblDBServer.Name = "lblDBServer";
            this.lblDBServer.Size = new System.Drawing.Size(32, 13);
            this.lblDBServer.TabIndex = 19;
            this.lblDBServer.Text = "Server";
            // 
            // lblDBName
            // 
            this.lblDBName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblDBName.AutoSize = true;
            this.lblDBName.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblDBName.ForeColor = System.Drawing.Color.Black;
            this.lblDBName.Location = new System.Drawing.Point(183, 94);
            this.lblDBName.Name = "lblDBName";
            this.lblDBName.Size = new System.Drawing.Size(59, 13);
            this.lblDBName.TabIndex = 20;
            this.lblDBName.Text = "Database";
            // 
            // txtDBServer
            // 
            this.txtDBServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtDBServer.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtDBServer.ForeColor = System.Drawing.Color.Black;
            this.txtDBServer.Location = new System.Drawing.Point(293, 90);
            this.txtDBServer.Name = "txtDBServer";
            this.txtDBServer.Size = new System.Drawing.Size(146, 21);
            this.txtDBServer.TabIndex = 15;
            // 
            // grpGeneral
            // 
            this.grpGeneral.Controls.Add(this.lblCommandDelayHint);
            this.grpGeneral.Controls.Add(this.txtCommandDelay);
            this.grpGeneral.Controls.Add(this.lblCommandDelay);
            this.grpGeneral.Controls.Add(this.lblReadingDelayHint);
            this.grpGeneral.Controls.Add(this.txtReadingDelay);
            this.grpGeneral.Controls.Add(this.lblReadingDelay);
            this.grpGeneral.Controls.Add(this.chkAutorun);
            this.grpGeneral.Location = new System.Drawing.Point(12, 235);
            this.grpGeneral.Name = "grpGeneral";
            this.grpGeneral.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.grpGeneral.Size = new System.Drawing.Size(563, 168);
            this.grpGeneral.TabIndex = 26;
            this.grpGeneral.TabStop = false;
            this.grpGeneral.Text = "General";
            // 
            // lblCommandDelayHint
            // 
            this.lblCommandDelayHint.AutoSize = true;
            this.lblCommandDelayHint.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.lblCommandDelayHint.Location = new System.Drawing.Point(31, 127);
            this.lblCommandDelayHint.Name = "lblCommandDelayHint";
            this.lblCommandDelayHint.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblCommandDelayHint.Size = new System.Drawing.Size(71, 13);
            this.lblCommandDelayHint.TabIndex = 26;
            this.lblCommandDelayHint.Text = "Whole number";
            // 
            // txtCommandDelay
            // 
            this.txtCommandDelay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtCommandDelay.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtCommandDelay.ForeColor = System.Drawing.Color.Black;
            this.txtCommandDelay.Location = new System.Drawing.Point(31, 100);
            this.txtCommandDelay.Name = "txtCommandDelay";
            this.txtCommandDelay.Size = new System.Drawing.Size(146, 21);
            this.txtCommandDelay.TabIndex = 24;
            // 
            // lblCommandDelay
            // 
            this.lblCommandDelay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblCommandDelay.AutoSize = true;
            this.lblCommandDelay.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblCommandDelay.ForeColor = System.Drawing.Color.Black;
            this.lblCommandDelay.Location = new System.Drawing.Point(183, 104);
            this.lblCommandDelay.Name = "lblCommandDelay";
            this.lblCommandDelay.Size = new System.Drawing.Size(91, 13);
            this.lblCommandDelay.TabIndex = 25;
            this.lblCommandDelay.Text = "Delay between commands";
            // 
            // lblReadingDelayHint
            // 
            this.lblReadingDelayHint.AutoSize = true;
            this.lblReadingDelayHint.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.lblReadingDelayHint.Location = new System.Drawing.Point(31, 67);
            this.lblReadingDelayHint.Name = "lblReadingDelayHint";
            this.lblReadingDelayHint.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblReadingDelayHint.Size = new System.Drawing.Size(63, 13);
            this.lblReadingDelayHint.TabIndex = 23;
            this.lblReadingDelayHint.Text = "Range: 5 - 60";
            // 
            // txtReadingDelay
            // 
            this.txtReadingDelay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.txtReadingDelay.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.txtReadingDelay.ForeColor = System.Drawing.Color.Black;
            this.txtReadingDelay.Location = new System.Drawing.Point(31, 40);
            this.txtReadingDelay.Name = "txtReadingDelay";
            this.txtReadingDelay.Size = new System.Drawing.Size(146, 21);
            this.txtReadingDelay.TabIndex = 21;
            // 
            // lblReadingDelay
            // 
            this.lblReadingDelay.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblReadingDelay.AutoSize = true;
            this.lblReadingDelay.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.lblReadingDelay.ForeColor = System.Drawing.Color.Black;
            this.lblReadingDelay.Location = new System.Drawing.Point(183, 44);
            this.lblReadingDelay.Name = "lblReadingDelay";
            this.lblReadingDelay.Size = new System.Drawing.Size(92, 13);
            this.lblReadingDelay.TabIndex = 22;
            this.lblReadingDelay.Text = "Reading delay";
            // 
            // btnManageScales
            // 
            this.btnManageScales.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnManageScales.Image = Resources.icons8_industrial_scales_16;
            this.btnManageScales.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnManageScales.Location = new System.Drawing.Point(226, 10);
            this.btnManageScales.Margin = new System.Windows.Forms.Padding(1);
            this.btnManageScales.Name = "btnManageScales";
            this.btnManageScales.Size = new System.Drawing.Size(95, 24);
            this.btnManageScales.TabIndex = 3;
            this.btnManageScales.Text = "Scales";
            this.btnManageScales.UseVisualStyleBackColor = true;
            this.btnManageScales.Click += new System.EventHandler(this.btnManageScales_Click);
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnTestConnection.Image = Resources.icons8_database_view_16;
            this.btnTestConnection.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTestConnection.Location = new System.Drawing.Point(323, 10);
            this.btnTestConnection.Margin = new System.Windows.Forms.Padding(1);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(155, 24);
            this.btnTestConnection.TabIndex = 2;
            this.btnTestConnection.Text = "Test connection";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // btnSaveSettings
            // 
            this.btnSaveSettings.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnSaveSettings.Enabled = false;
            this.btnSaveSettings.Image = Resources.icons8_save_16;
            this.btnSaveSettings.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSaveSettings.Location = new System.Drawing.Point(480, 10);
            this.btnSaveSettings.Margin = new System.Windows.Forms.Padding(1);
            this.btnSaveSettings.Name = "btnSaveSettings";
            this.btnSaveSettings.Size = new System.Drawing.Size(95, 24);
            this.btnSaveSettings.TabIndex = 0;
            this.btnSaveSettings.Text = "Save";
            this.btnSaveSettings.UseVisualStyleBackColor = true;
            this.btnSaveSettings.Click += new System.EventHandler(this.btnSaveSettings_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Image = Resources.icons8_close_16;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(12, 10);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(1);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 24);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(587, 456);
            this.Controls.Add(this.grpGeneral);
            this.Controls.Add(this.grpDatabase);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)178);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.pnlButtons.ResumeLayout(false);
            this.grpDatabase.ResumeLayout(false);
            this.grpDatabase.PerformLayout();
            this.grpGeneral.ResumeLayout(false);
            this.grpGeneral.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
