/*
 * A user control for choosing a SQL Server or Jet (Access) data source and turning the choices
 * into a connection string. Picking a provider resets the credential defaults. For SQL Server it
 * also starts a thread-pool lookup of server names, which are marshalled back to the UI thread and
 * added to the data source list. Connect opens a SQLOLEDB connection with the entered values and
 * fills the database list from the server's catalogs. The ConnectionString getter builds a string
 * from the controls through DataHelpers, and its setter parses a string back into them. The Show*
 * properties hide rows or the Browse button, move controls and resize the control, while
 * DefaultSize and SetBoundsCore derive a fixed height from the same flags.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Threading;
using TELTANOR.Components.Data;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Lets the user pick a data provider, data source, credentials and database.
	/// </summary>
	[ToolboxBitmap(typeof(DataSourcePicker), "Resources.DataSourcePicker.bmp")]
	public class DataSourcePicker : Windows8UserControl
	{
		#region Auto-generated code
		
		#region Designer
        /// <summary>
        /// Owns the provider image list, which is passed this container when created, so Dispose
        /// releases it along with the container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label providerLabel;
        private System.Windows.Forms.Label dataSourceLabel;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.CheckBox integratedSecurityCheckBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label userIDLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.TextBox userIDTextBox;
        private System.Windows.Forms.Label databaseLabel;
        private System.Windows.Forms.ComboBox databaseComboBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ComboBox dataSourceComboBox;
        private System.Windows.Forms.ImageList providerImageList;
        /// <summary>
        /// Each item in this combo carries an ImageIndex into providerImageList: item 0 (SQL
        /// Server) uses image 0 and item 1 (Jet) uses image 1. The item order must match the
        /// DataProvider enum, because SelectedProvider casts the index directly.
        /// </summary>
        private ExtendedComboBox providerExtendedComboBox;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components is only created in InitializeComponent, so the null check covers disposal
            // before that call has run.
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Lays the controls out in rows 24 pixels apart (provider at top 3, data source at 27).
        /// ShowProvider's 24-pixel shift and DefaultSize's arithmetic depend on these positions.
        /// The database row and Connect button start disabled until a connection succeeds or a
        /// catalog is supplied.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataSourcePicker));
            ExtendedComboBoxItem sqlClientItem = new ExtendedComboBoxItem();
            ExtendedComboBoxItem jetItem = new ExtendedComboBoxItem();
            this.providerLabel = new System.Windows.Forms.Label();
            this.dataSourceLabel = new System.Windows.Forms.Label();
            this.connectButton = new System.Windows.Forms.Button();
            this.integratedSecurityCheckBox = new System.Windows.Forms.CheckBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userIDLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.userIDTextBox = new System.Windows.Forms.TextBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.databaseComboBox = new System.Windows.Forms.ComboBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.dataSourceComboBox = new System.Windows.Forms.ComboBox();
            this.providerImageList = new System.Windows.Forms.ImageList(this.components);
            this.providerExtendedComboBox = new ExtendedComboBox();
            this.SuspendLayout();
            // 
            // providerLabel
            // 
            this.providerLabel.Location = new System.Drawing.Point(0, 3);
            this.providerLabel.Name = "providerLabel";
            this.providerLabel.Size = new System.Drawing.Size(96, 16);
            this.providerLabel.TabIndex = 0;
            this.providerLabel.Text = "Provider:";
            // 
            // dataSourceLabel
            // 
            this.dataSourceLabel.Location = new System.Drawing.Point(0, 27);
            this.dataSourceLabel.Name = "dataSourceLabel";
            this.dataSourceLabel.Size = new System.Drawing.Size(96, 16);
            this.dataSourceLabel.TabIndex = 2;
            this.dataSourceLabel.Text = "Data Source:";
            // 
            // connectButton
            // 
            this.connectButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.connectButton.Location = new System.Drawing.Point(0, 144);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(75, 23);
            this.connectButton.TabIndex = 10;
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // integratedSecurityCheckBox
            // 
            this.integratedSecurityCheckBox.Location = new System.Drawing.Point(0, 112);
            this.integratedSecurityCheckBox.Name = "integratedSecurityCheckBox";
            this.integratedSecurityCheckBox.Size = new System.Drawing.Size(440, 17);
            this.integratedSecurityCheckBox.TabIndex = 9;
            this.integratedSecurityCheckBox.Text = "Use Integrated Windows security";
            this.integratedSecurityCheckBox.CheckedChanged += new System.EventHandler(this.integratedSecurityCheckBox_CheckedChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(0, 83);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(96, 16);
            this.passwordLabel.TabIndex = 7;
            this.passwordLabel.Text = "Password:";
            // 
            // userIDLabel
            // 
            this.userIDLabel.Location = new System.Drawing.Point(0, 59);
            this.userIDLabel.Name = "userIDLabel";
            this.userIDLabel.Size = new System.Drawing.Size(96, 16);
            this.userIDLabel.TabIndex = 5;
            this.userIDLabel.Text = "User ID:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(104, 80);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(200, 22);
            this.passwordTextBox.TabIndex = 8;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // userIDTextBox
            // 
            this.userIDTextBox.Location = new System.Drawing.Point(104, 56);
            this.userIDTextBox.Name = "userIDTextBox";
            this.userIDTextBox.Size = new System.Drawing.Size(200, 22);
            this.userIDTextBox.TabIndex = 6;
            // 
            // databaseLabel
            // 
            this.databaseLabel.Enabled = false;
            this.databaseLabel.Location = new System.Drawing.Point(0, 179);
            this.databaseLabel.Name = "databaseLabel";
            this.databaseLabel.Size = new System.Drawing.Size(96, 16);
            this.databaseLabel.TabIndex = 11;
            this.databaseLabel.Text = "Database:";
            // 
            // databaseComboBox
            // 
            this.databaseComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.databaseComboBox.Enabled = false;
            this.databaseComboBox.Location = new System.Drawing.Point(104, 176);
            this.databaseComboBox.Name = "databaseComboBox";
            this.databaseComboBox.Size = new System.Drawing.Size(200, 21);
            this.databaseComboBox.TabIndex = 12;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.browseButton.Enabled = false;
            this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.browseButton.Location = new System.Drawing.Point(376, 24);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 4;
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Microsoft Access Databases (*.mdb)|*.mdb";
            this.openFileDialog.Title = "Select Access Database";
            // 
            // dataSourceComboBox
            // 
            this.dataSourceComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dataSourceComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
            this.dataSourceComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.dataSourceComboBox.Location = new System.Drawing.Point(104, 24);
            this.dataSourceComboBox.Name = "dataSourceComboBox";
            this.dataSourceComboBox.Size = new System.Drawing.Size(264, 21);
            this.dataSourceComboBox.TabIndex = 3;
            this.dataSourceComboBox.VisibleChanged += new System.EventHandler(this.dataSourceExtendedComboBox_VisibleChanged);
            // 
            // providerImageList
            // 
            this.providerImageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("providerImageList.ImageStream");
            this.providerImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.providerImageList.Images.SetKeyName(0, "");
            this.providerImageList.Images.SetKeyName(1, "");
            // 
            // providerExtendedComboBox
            // 
            this.providerExtendedComboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.providerExtendedComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.providerExtendedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            sqlClientItem.ImageIndex = 0;
            sqlClientItem.Text = "Micrososoft ADO.NET SQL Server Provider";
            jetItem.ImageIndex = 1;
            jetItem.Text = "Microsoft Jet 4.0 OLE DB Provider";
            this.providerExtendedComboBox.ExtendedComboBoxItems.AddRange(new ExtendedComboBoxItem[] { sqlClientItem, jetItem });
            this.providerExtendedComboBox.ImageList = this.providerImageList;
            this.providerExtendedComboBox.Location = new System.Drawing.Point(104, 0);
            this.providerExtendedComboBox.Name = "providerExtendedComboBox";
            this.providerExtendedComboBox.Size = new System.Drawing.Size(264, 23);
            this.providerExtendedComboBox.TabIndex = 1;
            this.providerExtendedComboBox.SelectedIndexChanged += new System.EventHandler(this.providerExtendedComboBox_SelectedIndexChanged);
            // 
            // DataSourcePicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.providerExtendedComboBox);
            this.Controls.Add(this.dataSourceComboBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.integratedSecurityCheckBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userIDLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.userIDTextBox);
            this.Controls.Add(this.databaseLabel);
            this.Controls.Add(this.databaseComboBox);
            this.Controls.Add(this.dataSourceLabel);
            this.Controls.Add(this.providerLabel);
            this.Name = "DataSourcePicker";
            this.Size = new System.Drawing.Size(456, 200);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #endregion

        #region Private variables

        /// <summary>
        /// Cache of server names from SqlServerLocator. It is written on a thread-pool thread and
        /// reused on every later switch back to SQL Server, so the lookup runs at most once per
        /// control unless it returned null.
        /// </summary>
        private string[] sqlServers;
        /// <summary>
        /// These three flags, not the children's Visible values, drive DefaultSize. A child's
        /// Visible can read differently from what was set while the control is not yet shown.
        /// </summary>
        private bool showBrowse = true;
        private bool showProvider = true;
        private bool showDatabase = true;
        /// <summary>
        /// Read only by GetConnectionString. Connect builds a SQLOLEDB string whatever this is set
        /// to.
        /// </summary>
        private bool oleDbMode;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of DataSourcePicker class
        /// </summary>
        public DataSourcePicker()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Set SqlClient provider by default
            providerExtendedComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Initializes the DataSourcePicker
        /// </summary>
        /// <returns>true if the connection is successful; otherwise false</returns>
        public bool Connect()
        {
            return Connect(true);
        }

        /// <summary>
        /// Initializes the DataSourcePicker
        /// </summary>
        /// <param name="showErrorMessage">Indicates whether to show an error message if the connection fails.</param>
        /// <returns>true if the connection is successful; otherwise false</returns>
        public bool Connect(bool showErrorMessage)
        {
            // The list is cleared first so that a failed attempt leaves it empty and the catalogs
            // from an earlier server never mix with new ones.
            databaseComboBox.Items.Clear();

			// Always use SQLOLEDB for initial connection to DataSourcePicker, so users cannot establish
			// connections to Access databases.
            string connectionString = DataHelpers.GetOleDbConnectionString("SQLOLEDB",
                dataSourceComboBox.Text,
                databaseComboBox.Text,
                integratedSecurityCheckBox.Checked ? string.Empty : userIDTextBox.Text,
                integratedSecurityCheckBox.Checked ? string.Empty : passwordTextBox.Text,
                integratedSecurityCheckBox.Checked);
            // Created outside the try block so the finally block can always close it. This happens
            // on success, on the handled OLE DB errors, and on any other exception, which still
            // propagates to the caller.
            OleDbConnection conn = new OleDbConnection(connectionString);
            try
            {
                conn.Open();
                // Asks for the Catalogs schema with a one-element restriction array holding null,
                // so no catalog is filtered out.
                DataTable databases = conn.GetOleDbSchemaTable(
                    System.Data.OleDb.OleDbSchemaGuid.Catalogs,
                    new object[1]);
                foreach (DataRow database in databases.Rows)
                {
                    // Column 0 of each schema row is the catalog name, and it is added as a
                    // string.
                    databaseComboBox.Items.Add(database[0].ToString());
                }
                // Selecting the first database and enabling the row lets GetConnectionString pick
                // up a database name without further input.
                databaseComboBox.SelectedIndex = 0;
                databaseLabel.Enabled = true;
                databaseComboBox.Enabled = true;
                return true;
            }
            catch (Exception ex) when (ex is OleDbException || ex is NotImplementedException)
            {
                // Mono has no OLE DB and throws NotImplementedException; it is shown like a failed
                // connection.
                if (showErrorMessage)
                {
                    // The message box shows the provider's own message text. When showErrorMessage
                    // is false, failure is reported only through the false return.
                    MessageBox.Show(ex.Message, "Connect to Data Source", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// When integrated security is checked, both SQL branches pass empty user and password
        /// values so stale credentials never reach the string. The text boxes themselves keep their
        /// contents.
        /// </summary>
        private string GetConnectionString()
        {
			// Bail if the combo boxes are empty
            if (dataSourceComboBox.Text.Length == 0 && databaseComboBox.Visible && !databaseComboBox.Enabled)
            {
                // Returns an empty string rather than a string with empty values, so callers can
                // test Length to see whether anything was entered.
                return string.Empty;
            }

            // Build the connection string
            if (SelectedProvider == DataProvider.Sql)
            {
				// Chooses between an OLE DB string naming SQLOLEDB and a SqlClient string. The
				// data source, database and credential values passed are the same in both cases.
				if (oleDbMode)
				{
					// Same argument list as in Connect, so with OleDbMode on, the returned string
					// matches the one Connect opened.
					return DataHelpers.GetOleDbConnectionString("SQLOLEDB",
						dataSourceComboBox.Text,
						databaseComboBox.Text,
						integratedSecurityCheckBox.Checked ? string.Empty : userIDTextBox.Text,
						integratedSecurityCheckBox.Checked ? string.Empty : passwordTextBox.Text,
						integratedSecurityCheckBox.Checked);
				}
				else
				{
					// No provider name is passed here, since the string is meant for the SqlClient
					// classes rather than OLE DB.
					return DataHelpers.GetSqlClientConnectionString(
						dataSourceComboBox.Text,
						databaseComboBox.Text,
						integratedSecurityCheckBox.Checked ? string.Empty : userIDTextBox.Text,
						integratedSecurityCheckBox.Checked ? string.Empty : passwordTextBox.Text,
						integratedSecurityCheckBox.Checked);
				}
            }
            else
            {
                // For Access the file path travels in the data source box, filled by Browse. "Admin"
                // with an empty password is Jet's default account, so the user ID is left out
                // then. Integrated security is never used.
                return DataHelpers.GetOleDbConnectionString("Microsoft.Jet.OLEDB.4.0",
                    dataSourceComboBox.Text,
                    databaseComboBox.Text,
                    userIDTextBox.Text == "Admin" && passwordTextBox.Text.Length == 0 ? String.Empty : userIDTextBox.Text,
                    passwordTextBox.Text,
                    false);
            }
        }

		#region Background threads

		/// <summary>
		/// Runs on a thread-pool thread when queued, or synchronously with a null state otherwise.
		/// The state argument is ignored either way, because the names come from the cached field.
		/// </summary>
		private void GetSqlServers(object state)
		{
			if (sqlServers == null)
			{
				sqlServers = SqlServerLocator.GetServers();
			}
			// DisplaySqlServers takes the array as an object so it can be used as a WaitCallback
			// for Invoke.
			DisplaySqlServers(sqlServers);
		}

		/// <summary>
		/// Invoke blocks the calling pool thread until the UI thread has added every name. The
		/// recursive call then takes the else branch, because InvokeRequired is false there.
		/// </summary>
		private void DisplaySqlServers(object state)
		{
			// Marshal to UI thread
			if (InvokeRequired)
			{
				Invoke(new WaitCallback(DisplaySqlServers), new object[]{state});
			}
			else
			{
				// A null state, such as a lookup that returned no array, adds nothing and leaves
				// the list as it is.
				if (state != null)
				{
					// This local shadows the sqlServers field. It reads the array passed in, which
					// GetSqlServers takes from that field.
					string[] sqlServers = (string[])state;
					foreach (string sqlServer in sqlServers)
					{
						dataSourceComboBox.Items.Add(sqlServer);
					}
				}
			}
		}

		#endregion

		#region Control event handlers

		private void integratedSecurityCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only enables or disables the credential controls; their text is kept, so unchecking
			// restores what the user typed.
			userIDTextBox.Enabled = !integratedSecurityCheckBox.Checked;
			passwordTextBox.Enabled = !integratedSecurityCheckBox.Checked;
			userIDLabel.Enabled = !integratedSecurityCheckBox.Checked;
			passwordLabel.Enabled = !integratedSecurityCheckBox.Checked;
		}

		private void connectButton_Click(object sender, System.EventArgs e)
		{
			// The result is ignored, because Connect(true) already reports a failure in a message
			// box.
			Connect();
		}

		private void providerExtendedComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 0 is DataProvider.Sql and any other index is treated as Jet.
			if (providerExtendedComboBox.SelectedIndex == 0) // SqlClient
			{
				integratedSecurityCheckBox.Enabled = true;
				browseButton.Enabled = false;
				// Sets the SQL defaults of user "sa" and an empty password, which overwrite
				// whatever was entered before. This is why the ConnectionString setter changes the
				// provider first.
				userIDTextBox.Text = "sa";
				passwordTextBox.Text = string.Empty;
				databaseComboBox.Text = string.Empty;

				connectButton.Enabled = true;

				// Attempt SQL Server Browser
				databaseComboBox.Items.Clear();
				databaseLabel.Enabled = false;
				databaseComboBox.Enabled = false;
				// Skips the server lookup in the designer, so it only runs in a running
				// application.
				if (LicenseManager.UsageMode == LicenseUsageMode.Runtime)
				{
					// QueueUserWorkItem returns false when the work item cannot be queued. The
					// synchronous fallback then blocks the UI thread for the whole lookup.
					bool success = ThreadPool.QueueUserWorkItem(new WaitCallback(GetSqlServers));
					if (!success)
					{
						// Run synchronously
						GetSqlServers(null);
					}
				}
			}
			else // JetOLEDB 4.0
			{
				integratedSecurityCheckBox.Enabled = false;
				// Unchecking raises CheckedChanged, which re-enables the user ID and password
				// fields that Jet uses.
				integratedSecurityCheckBox.Checked = false;
				browseButton.Enabled = true;
				userIDTextBox.Text = "Admin";
				passwordTextBox.Text = string.Empty;
				databaseComboBox.Items.Clear();
				databaseComboBox.Text = string.Empty; // must come before Items.Clear for Enter key bug
				databaseComboBox.Items.Clear();

				// Connect is disabled because Connect only builds SQLOLEDB strings. For Jet, the
				// database name comes only from the ConnectionString setter.
				connectButton.Enabled = false;
				databaseLabel.Enabled = false;
				databaseComboBox.Enabled = false;
			}
		}

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			// The dialog is owned by the parent form so it stays in front of it. Canceling leaves
			// the data source text unchanged.
			if (openFileDialog.ShowDialog(ParentForm) == DialogResult.OK)
			{
				// For Jet the database file is the OLE DB data source, which the ConnectionString
				// setter also reads back from Data Source.
				dataSourceComboBox.Text = openFileDialog.FileName;
			}
		}

		private void dataSourceExtendedComboBox_VisibleChanged(object sender, System.EventArgs e)
		{
			// There is a bug in the .NET Framework where using Controls.Add on the parent
			// form will cause the ComboBox.Text value to be selected.
			dataSourceComboBox.SelectionLength = 0;
		}

		#endregion

		#endregion

		#region Properties

        /// <summary>
        /// Indicates whether the provider combo box is enabled.
        /// </summary>
        [Category("Behavior"),
        Description("Indicates whether the provider combo box is enabled."),
        DefaultValue(true)]
        public bool EnableProvider
        {
            get
            {
                // The getter reports only the combo's state. The setter keeps the label in step
                // with it.
                return providerExtendedComboBox.Enabled;
            }
            set
            {
                providerExtendedComboBox.Enabled = value;
                providerLabel.Enabled = value;
            }
        }

        /// <summary>
        /// Indicates whether the browse button should be displayed.
        /// </summary>
        [Category("Behavior"),
        Description("Indicates whether the browse button should be displayed."),
        DefaultValue(true)]
        public bool ShowBrowse
        {
            get
            {
                return this.showBrowse;
            }
            set
            {
                // The flag is stored first because the resize below reads it through DefaultSize.
                this.showBrowse = value;
                // Before the handle exists, the visibility comparison is not relied on, so the
                // layout is always applied then.
                if (browseButton.Visible != value || !IsHandleCreated)
                {
                    if (value) // show
                    {
                        SuspendLayout();
                        browseButton.Visible = true;
                        // Anchoring the combos to the left only while Size changes keeps their
                        // widths fixed. With a Right anchor, the 80-pixel width change would
                        // stretch or shrink them too, then the Right anchor is restored.
                        providerExtendedComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        dataSourceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        Size = DefaultSize;
                        providerExtendedComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                        dataSourceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                        ResumeLayout();
                    }
                    else // hide
                    {
                        SuspendLayout();
                        browseButton.Visible = false;
                        // Hiding shrinks the width from 456 to 376 in DefaultSize. The combos end
                        // at 368 (104 + 264), so with their widths held they still fit.
                        providerExtendedComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        dataSourceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                        Size = DefaultSize;
                        providerExtendedComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                        dataSourceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                        ResumeLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the provider combo box is visible.
        /// </summary>
        [Category("Behavior"),
        Description("Indicates whether the provider combo box is visible."),
        DefaultValue(true)]
        public bool ShowProvider
        {
            get
            {
                return this.showProvider;
            }
            set
            {
                this.showProvider = value;
                // The same handle check as in ShowBrowse. Each pass that gets past it shifts the
                // controls again, so the shift is not tied to the flag's previous value.
                if (providerExtendedComboBox.Visible != value || !IsHandleCreated)
                {
                    providerExtendedComboBox.Visible = value;
                    SuspendLayout();
                    // The size is set from the new flag before the controls move. Every control
                    // moves, including the provider label and combo themselves.
                    Size = DefaultSize;
                    if (value) // show
                    {
                        // Controls need to be moved down
                        foreach (Control c in Controls)
                        {
                            c.Top += 24;
                        }
                    }
                    else // hide
                    {
                        // Controls need to be moved up
                        foreach (Control c in Controls)
                        {
                            // Moving up by 24 puts the data source row at top 3 and the provider
                            // label at 3 - 24 = -21, above the visible area.
                            c.Top -= 24;
                        }
                    }
                    ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Indicates whether the database combo box and connect button are visible.
        /// </summary>
        [Category("Behavior"),
        Description("Indicates whether the database combo box and connect button are visible."),
        DefaultValue(true)]
        public bool ShowDatabase
        {
            get
            {
                return this.showDatabase;
            }
            set
            {
                this.showDatabase = value;
                if (databaseComboBox.Visible != value || !IsHandleCreated)
                {
                    SuspendLayout();
                    // Hides the database label and combo and the Connect button together.
                    // DefaultSize then drops 72 pixels, from 200 to 128, ending the control just
                    // below the integrated security row at 112.
                    databaseLabel.Visible = value;
                    databaseComboBox.Visible = value;
                    connectButton.Visible = value;
                    Size = DefaultSize;
                    ResumeLayout();
                }
            }
        }

        /// <summary>
        /// The selected data provider.
        /// </summary>
        [Category("Behavior"),
        Description("The selected data provider."),
        DefaultValue(DataProvider.Sql)]
        public DataProvider SelectedProvider
        {
            get
            {
                // Maps index 0 to Sql and 1 to Access, following the item order set in
                // InitializeComponent.
                return (DataProvider)providerExtendedComboBox.SelectedIndex;
            }
            set
            {
                // Setting a different index raises SelectedIndexChanged, which resets the user ID,
                // password and database list.
                providerExtendedComboBox.SelectedIndex = (int)value;
            }
        }

		/// <summary>
		/// The connection string built from the control values.
		/// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ConnectionString
        {
            get
            {
                // Computed fresh from the controls on every read; nothing is stored.
                return GetConnectionString();
            }
            set
            {
                ConnectionStringParser parser = new ConnectionStringParser(value);
                // When the index actually changes, SelectedIndexChanged runs and resets the user
                // ID, password and database list, so the provider is set before those values. An
                // unknown or missing provider keeps the current selection.
                switch (parser.Provider)
                {
                    case "SQLOLEDB":
                        providerExtendedComboBox.SelectedIndex = 0;
                        break;
                    case "Microsoft.Jet.OLEDB.4.0":
                        providerExtendedComboBox.SelectedIndex = 1;
                        break;
                }
                AnchorStyles anchor = dataSourceComboBox.Anchor;
                dataSourceComboBox.Anchor = AnchorStyles.None;
                dataSourceComboBox.Text = parser.DataSource;
                dataSourceComboBox.Anchor = anchor;
                userIDTextBox.Text = parser.UserID;
                passwordTextBox.Text = parser.Password;
                // Set after the user ID and password so that, when checked, CheckedChanged
                // disables those fields with the parsed values already in them.
                integratedSecurityCheckBox.Checked = parser.Sspi;
                // A missing or empty catalog leaves the database list and its enabled state
                // unchanged.
                if (parser.InitialCatalog != null && parser.InitialCatalog.Length > 0)
                {
                    databaseLabel.Enabled = true;
                    databaseComboBox.Enabled = true;
                    // The database combo is a drop-down list, so the catalog is added first when
                    // it is missing, so that it can be selected. Example: a string with Initial
                    // Catalog=Sales on an empty list adds Sales and selects it.
                    if (!databaseComboBox.Items.Contains(parser.InitialCatalog))
                    {
                        databaseComboBox.Items.Add(parser.InitialCatalog);
                    }
                    databaseComboBox.SelectedItem = parser.InitialCatalog;
                }
            }
        }

		/// <summary>
		/// Indicates whether the generated connection string should specify an OLE DB provider.
		/// </summary>
		[Category("Behavior"),
		Description("Indicates whether the generated connection string should specify an OLE DB provider."),
		DefaultValue(false)]
		public bool OleDbMode
		{
			get
			{
				return oleDbMode;
			}
			set
			{
				// Takes effect on the next ConnectionString read; nothing else is refreshed.
				oleDbMode = value;
			}
		}

        /// <summary>
        /// The name of the data source.
        /// </summary>
        [Category("Data"),
        Description("The name of the data source."),
        DefaultValue("")]
        public string DataSource
        {
            get
            {
                return dataSourceComboBox.Text;
            }
            set
            {
                // Sets the combo's text directly, so it may name a server or file that is not in
                // the list.
                dataSourceComboBox.Text = value;
            }
        }

        /// <summary>
        /// The User ID for SQL Server authentication.
        /// </summary>
        [Category("Data"),
        Description("The User ID for SQL Server authentication."),
        DefaultValue("sa")]
        public string UserID
        {
            get
            {
                return userIDTextBox.Text;
            }
            set
            {
                // The SQL Server default of "sa" is applied when the provider changes, so a value
                // set before a provider change is overwritten.
                userIDTextBox.Text = value;
            }
        }

        /// <summary>
        /// The password for SQL Server authentication.
        /// </summary>
        [Category("Data"),
        Description("The password for SQL Server authentication."),
        DefaultValue("")]
        public string Password
        {
            get
            {
                return passwordTextBox.Text;
            }
            set
            {
                passwordTextBox.Text = value;
            }
        }

        /// <summary>
        /// Indicates whether to connect using integrated security.
        /// </summary>
        [Category("Data"),
        Description("Indicates whether to connect using integrated security."),
        DefaultValue(false)]
        public bool UseIntegratedSecurity
        {
            get
            {
                return integratedSecurityCheckBox.Checked;
            }
            set
            {
                integratedSecurityCheckBox.Checked = value;
            }
        }

        /// <summary>
        /// The name of the selected database.
        /// </summary>
        [Category("Data"),
        Description("The name of the selected database."),
        DefaultValue("")]
        public string Database
        {
            get
            {
                return databaseComboBox.Text;
            }
            set
            {
                // Unlike the ConnectionString setter, this does not add a missing name to the list
                // first.
                databaseComboBox.SelectedItem = value;
            }
        }

        /// <summary>Gets the default size of the DataSourcePicker.</summary>
        protected override Size DefaultSize
        {
            get
            {
                // Base size 456 by 200 with every part shown. Example: with the provider and
                // database rows hidden and Browse shown, the result is 456 by 200 - 24 - 72 = 104.
                int width = 456;
                int height = 200;
                if (!showProvider)
                {
                    height -= 24;
                }
                if (!showDatabase)
                {
                    height -= 72;
                }
                if (!showBrowse)
                {
                    width -= 80;
                }
                return new Size(width, height);
            }
        }

        #endregion

		#region Nested types

		/// <summary>
		/// Specifies which data provider to use.
		/// </summary>
		public enum DataProvider
		{
			/// <summary>
			/// Microsoft SQL Server
			/// </summary>
			Sql,
			/// <summary>
			/// Microsoft Access
			/// </summary>
			Access
		}

		#endregion

		#region Base class overrides

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Only the height is forced to DefaultSize.Height; position and width pass through.
            // Example: asking for height 300 with every part shown still gives 200, so the control
            // can only be resized horizontally.
            base.SetBoundsCore(x, y, width, DefaultSize.Height, specified);
        }

		#endregion
    }
}
