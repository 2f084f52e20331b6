/*
 * Shows a fixed-size record navigator bar that moves through, adds to and deletes from the list
 * held by an assigned CurrencyManager. The first, previous, next and last buttons and the number
 * box change the manager's Position, and the manager's PositionChanged event comes back through
 * currencyManager_PositionChanged to refresh the number and enable or disable the move buttons.
 * Add and delete go straight to the manager and then fix the "of N" label and the number box
 * limits themselves. Each action first raises a cancellable Before event, and add and delete raise
 * an After event on success. CurrencyManager must be set before any button or the number box is
 * used, since every handler reads it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace TELTANOR.Components.Windows.Forms
{
    [ToolboxBitmap (typeof (DataNavigator), "DataNavigator.bmp")]
    public class DataNavigator : System.Windows.Forms.UserControl
    {
        #region Component Controls

        /// <summary>
        /// The buttons sit in 32-pixel slots from the left: first 0, previous 32, number box 72,
        /// label 120, next 160, last 192, new 232, delete 264, with tab order following that
        /// left-to-right sequence.
        /// </summary>
        private ThemedButton lastRecordThemedButton;
        private ThemedButton firstRecordThemedButton;
        private ThemedButton previousRecordThemedButton;
        private ThemedButton nextRecordThemedButton;
        private ThemedButton deleteRecordThemedButton;
        private ThemedButton newRecordThemedButton;
        private System.Windows.Forms.Label totalRecordsLabel;
        private NumberBox currentRecordNumberBox;
        #endregion
        
        #region Member Variables

        /// <summary>
        /// Shared by every handler; it is the only source of position and count, and its
        /// PositionChanged event is hooked while it is assigned.
        /// </summary>
        private System.Windows.Forms.CurrencyManager currencyManager;
        private System.ComponentModel.Container components = null;
        private bool readOnly = false;
        /// <summary>
        /// Set by any text change in the number box and never cleared; currentRecordNumberBox_Leave
        /// reads it before it moves.
        /// </summary>
        private bool hasCurrentRecordChanged = false;
        #endregion

        #region Construction and Destruction

        public DataNavigator()
        {
            this.InitializeComponent();
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();
            }

            base.Dispose (disposing);
        }
        #endregion

        #region Component Initialization

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DataNavigator));
            this.lastRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.firstRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.previousRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.nextRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.totalRecordsLabel = new System.Windows.Forms.Label();
            this.deleteRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.newRecordThemedButton = new TELTANOR.Components.Windows.Forms.ThemedButton();
            this.currentRecordNumberBox = new TELTANOR.Components.Windows.Forms.NumberBox();

            this.SuspendLayout();
            // 
            // lastRecordThemedButton
            // 
            this.lastRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("lastRecordThemedButton.Image")));
            this.lastRecordThemedButton.Location = new System.Drawing.Point(192, 0);
            this.lastRecordThemedButton.Name = "lastRecordThemedButton";
            this.lastRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.lastRecordThemedButton.TabIndex = 5;
            this.lastRecordThemedButton.Click += new System.EventHandler(this.lastRecordThemedButton_Click);
            // 
            // firstRecordThemedButton
            // 
            this.firstRecordThemedButton.Enabled = false;
            this.firstRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("firstRecordThemedButton.Image")));
            this.firstRecordThemedButton.Location = new System.Drawing.Point(0, 0);
            this.firstRecordThemedButton.Name = "firstRecordThemedButton";
            this.firstRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.firstRecordThemedButton.TabIndex = 0;
            this.firstRecordThemedButton.Click += new System.EventHandler(this.firstRecordThemedButton_Click);
            // 
            // previousRecordThemedButton
            // 
            this.previousRecordThemedButton.Enabled = false;
            this.previousRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("previousRecordThemedButton.Image")));
            this.previousRecordThemedButton.Location = new System.Drawing.Point(32, 0);
            this.previousRecordThemedButton.Name = "previousRecordThemedButton";
            this.previousRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.previousRecordThemedButton.TabIndex = 1;
            this.previousRecordThemedButton.Click += new System.EventHandler(this.previousRecordThemedButton_Click);
            // 
            // nextRecordThemedButton
            // 
            this.nextRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("nextRecordThemedButton.Image")));
            this.nextRecordThemedButton.Location = new System.Drawing.Point(160, 0);
            this.nextRecordThemedButton.Name = "nextRecordThemedButton";
            this.nextRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.nextRecordThemedButton.TabIndex = 4;
            this.nextRecordThemedButton.Click += new System.EventHandler(this.nextRecordThemedButton_Click);
            // 
            // totalRecordsLabel
            // 
            this.totalRecordsLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.totalRecordsLabel.Location = new System.Drawing.Point(120, 4);
            this.totalRecordsLabel.Name = "totalRecordsLabel";
            this.totalRecordsLabel.Size = new System.Drawing.Size(40, 16);
            this.totalRecordsLabel.TabIndex = 3;
            this.totalRecordsLabel.Text = "of 0";
            // 
            // deleteRecordThemedButton
            // 
            this.deleteRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteRecordThemedButton.Image")));
            this.deleteRecordThemedButton.Location = new System.Drawing.Point(264, 0);
            this.deleteRecordThemedButton.Name = "deleteRecordThemedButton";
            this.deleteRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.deleteRecordThemedButton.TabIndex = 7;
            this.deleteRecordThemedButton.Click += new System.EventHandler(this.deleteRecordThemedButton_Click);
            // 
            // newRecordThemedButton
            // 
            this.newRecordThemedButton.Image = ((System.Drawing.Image)(resources.GetObject("newRecordThemedButton.Image")));
            this.newRecordThemedButton.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.newRecordThemedButton.Location = new System.Drawing.Point(232, 0);
            this.newRecordThemedButton.Name = "newRecordThemedButton";
            this.newRecordThemedButton.Size = new System.Drawing.Size(32, 23);
            this.newRecordThemedButton.TabIndex = 6;
            this.newRecordThemedButton.Click += new System.EventHandler(this.newRecordThemedButton_Click);
            // 
            // currentRecordNumberBox
            // 
            this.currentRecordNumberBox.Location = new System.Drawing.Point(72, 1);
            this.currentRecordNumberBox.Maximum = new decimal(new int[] {
                                                                            2147483647,
                                                                            0,
                                                                            0,
                                                                            0});
            this.currentRecordNumberBox.Name = "currentRecordNumberBox";
            this.currentRecordNumberBox.Size = new System.Drawing.Size(40, 20);
            this.currentRecordNumberBox.TabIndex = 2;
            this.currentRecordNumberBox.Leave += new System.EventHandler(this.currentRecordNumberBox_Leave);
            currentRecordNumberBox.TextChanged += new System.EventHandler(this.currentRecordNumberBox_TextChanged);
            // 
            // DataNavigator
            // 
            this.Controls.Add (this.currentRecordNumberBox);
            this.Controls.Add (this.deleteRecordThemedButton);
            this.Controls.Add (this.newRecordThemedButton);
            this.Controls.Add (this.lastRecordThemedButton);
            this.Controls.Add(this.firstRecordThemedButton);
            this.Controls.Add(this.previousRecordThemedButton);
            this.Controls.Add(this.nextRecordThemedButton);
            this.Controls.Add(this.totalRecordsLabel);

            this.Name = "DataNavigator";
            this.Size = new System.Drawing.Size(296, 24);
            this.ResumeLayout(false);
        }
        #endregion

        #region Bounds Specification

        /// 
        /// Overridden to only allow the control to be a single height and a couple of widths.
        /// 
        protected override void SetBoundsCore (int x, int y, int width, int height, BoundsSpecified specified)
        {
            // The requested width and height are ignored: height is always 24, and width is 224
            // (ending after the last-record button at 192 + 32) when read-only, or 296 (ending
            // after the delete button at 264 + 32) otherwise.
            if (this.readOnly == true)
                base.SetBoundsCore (x, y, 224, 24, specified);
            else
                base.SetBoundsCore (x, y, 296, 24, specified);
        }
        #endregion

        #region Visual Controls

        /// 
        /// Gets or sets whether add and delete controls should be visible.
        /// 
        [DefaultValue (false)]
        [Category("Behavior"), Description ("Indicates whether the add and delete buttons should be displayed.")]
        public bool ReadOnly
        {
            get
            {
                return this.readOnly;
            }
            set
            {
                if (this.readOnly != value)
                {
                    // The field must change before Width is assigned below, because that
                    // assignment goes through SetBoundsCore, which picks the width from this
                    // field.
                    this.readOnly = value;

                    if (this.readOnly == true)
                    {
                        // Removing the add and delete buttons from Controls hides them and takes
                        // them out of the tab order; they stay alive and are added back when
                        // ReadOnly is cleared.
                        this.Controls.Remove (this.newRecordThemedButton);
                        this.Controls.Remove (this.deleteRecordThemedButton);
                        this.Width = 224;
                    }
                    else
                    {
                        this.Controls.Add (this.newRecordThemedButton);
                        this.Controls.Add (this.deleteRecordThemedButton);
                        this.Width = 296;
                    }
                }
            }
        }
        #endregion
        
        #region Data Source

        /// 
        /// Gets or sets the currency manager.
        /// 
        [Browsable (false)]
        public CurrencyManager CurrencyManager
        {
            get
            {
                return this.currencyManager;
            }
            set
            {
                // Assigning the same manager again does nothing, so its PositionChanged handler is
                // never attached twice.
                if (this.currencyManager != value)
                {
                    // Remove events from the old manager
                    if (this.currencyManager != null)
                        this.currencyManager.PositionChanged -= new EventHandler (currencyManager_PositionChanged);

                    this.currencyManager = value;

                    if (value != null)
                    {
                        // Add events to the new manager
                        this.currencyManager.PositionChanged += new EventHandler (currencyManager_PositionChanged);

                        // Initialize the display
                        this.currentRecordNumberBox.Value = this.currencyManager.Position + 1;
                        // The number box limits follow the record count: for 250 records the
                        // maximum is 250 and at most 3 digits can be typed. Button enabled states
                        // are not set here; they change on the next PositionChanged.
                        this.currentRecordNumberBox.Maximum = this.currencyManager.Count;
                        this.currentRecordNumberBox.MaxSignificantFigures = this.currencyManager.Count.ToString().Length;
                        this.totalRecordsLabel.Text = string.Format ("of {0}", this.currencyManager.Count);
                    }
                }
            }
        }
        #endregion

        #region Events

        [Category ("Data"), Description ("Event fired before a record is added to the data source.")]
        public event System.ComponentModel.CancelEventHandler BeforeRecordAdded;
        
        [Category ("Data"), Description ("Event fired before a record is deleted from the data source.")]
        public event System.ComponentModel.CancelEventHandler BeforeRecordDeleted;
        
        [Category ("Data"), Description ("Event fired before the current record changes.")]
        public event System.ComponentModel.CancelEventHandler BeforeRecordNavigate;
        
        [Category ("Data"), Description ("Event fired after a record has been added to the data source.")]
        public event System.EventHandler AfterRecordAdded;

        [Category ("Data"), Description ("Event fired after a record has been deleted from the data source.")]
        public event System.EventHandler AfterRecordDeleted;
        #endregion
        
        #region OnTextChanged Helpers

        /// 
        /// Moves to the selected record as long as the new one is greater than zero and
        /// less than the count of the records.
        /// 
        private void currentRecordNumberBox_Leave(object sender, System.EventArgs e)
        {
            // The typed number is held between 0 and Count before it is turned into a position;
            // for example 12 typed with 8 records becomes 8, which is position 7.
            if (this.currentRecordNumberBox.Value > this.currencyManager.Count)
            {
                this.currentRecordNumberBox.Value = this.currencyManager.Count;
            }
            else if (this.currentRecordNumberBox.Value < 0)
            {
                this.currentRecordNumberBox.Value = 0;
            }

            // Only moves when the text changed; the typed value is one-based, so 1 becomes
            // position 0 and 0 becomes position -1.
            // The flag stays set once any number was shown, so BeforeRecordNavigate is raised only
            // for a number that names another record; a cancelled move shows the current one again.
            int position = Convert.ToInt32(this.currentRecordNumberBox.Value) - 1;
            if (this.hasCurrentRecordChanged == true && position != this.currencyManager.Position)
            {
                System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
                this.OnBeforeRecordNavigate(cancelEventArgs);

                if (cancelEventArgs.Cancel == false)
                    this.currencyManager.Position = position;
                else
                    this.currentRecordNumberBox.Value = this.currencyManager.Position + 1;
            }
        }

        /// 
        /// Stores the fact that the current record has been changed.
        /// 
        private void currentRecordNumberBox_TextChanged(object sender, System.EventArgs e)
        {
            this.hasCurrentRecordChanged = true;
        }
        #endregion

        #region OnClick Handlers

        /// <summary>
        /// Like the other move buttons, it raises BeforeRecordNavigate first, and a handler that
        /// sets Cancel leaves Position unchanged.
        /// </summary>
        private void firstRecordThemedButton_Click(object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordNavigate(cancelEventArgs);

            if (!cancelEventArgs.Cancel)
            {
                this.currencyManager.Position = 0;
            }
        }

        /// <summary>
        /// Moves relative to the current position rather than to a fixed index.
        /// </summary>
        private void previousRecordThemedButton_Click(object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordNavigate(cancelEventArgs);
            
            if (cancelEventArgs.Cancel == false)
                this.currencyManager.Position--;
        }

        private void nextRecordThemedButton_Click(object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordNavigate(cancelEventArgs);
            
            if (cancelEventArgs.Cancel == false)
                this.currencyManager.Position++;
        }

        private void lastRecordThemedButton_Click(object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordNavigate(cancelEventArgs);

            if (!cancelEventArgs.Cancel)
            {
                // Count is assigned directly as the target position; the manager's Position setter
                // is what turns it into a record index.
                this.currencyManager.Position = this.currencyManager.Count;
            }
        }
        #endregion

        #region CurrencyManager Event Handlers

        /// 
        /// Updates the counters and enables / disables the various movement buttons.
        /// 
        private void currencyManager_PositionChanged(object sender, System.EventArgs e)
        {
            // Runs for every position change, whether it came from these buttons, the number box
            // or other code using the same manager.
            this.currentRecordNumberBox.Value = this.currencyManager.Position + 1;

            // Turn on/off first and previous record buttons
            if (this.currencyManager.Position == 0)
            {
                this.firstRecordThemedButton.Enabled = false;
                this.previousRecordThemedButton.Enabled = false;
            }
            else
            {
                this.firstRecordThemedButton.Enabled = true;
                this.previousRecordThemedButton.Enabled = true;
            }

            // Turn on/off next and last record buttons
            if (this.currencyManager.Position == this.currencyManager.Count - 1)
            {
                this.nextRecordThemedButton.Enabled = false;
                this.lastRecordThemedButton.Enabled = false;
            }
            else
            {
                this.nextRecordThemedButton.Enabled = true;
                this.lastRecordThemedButton.Enabled = true;
            }
        }
        #endregion

        #region DataAdapter Event Handlers
        private void newRecordThemedButton_Click (object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordAdded (cancelEventArgs);

            if (!cancelEventArgs.Cancel)
            {
                // The box limits are raised before AddNew so that the appended record's number,
                // for example 10 after 9 records with 2 significant figures, fits if the position
                // moves to it.
                this.currentRecordNumberBox.Maximum = this.currencyManager.Count + 1;
                this.currentRecordNumberBox.MaxSignificantFigures = (this.currencyManager.Count + 1).ToString().Length;
                this.currencyManager.AddNew();
                // The label is rewritten after AddNew so it shows the count that includes the new
                // record.
                this.totalRecordsLabel.Text = string.Format ("of {0}", this.currencyManager.Count);
                this.OnAfterRecordAdded (System.EventArgs.Empty);
            }
        }

        private void deleteRecordThemedButton_Click (object sender, System.EventArgs e)
        {
            System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            this.OnBeforeRecordDeleted (cancelEventArgs);

            // BeforeRecordDeleted is raised even when there is no current record; with Position
            // -1, as on an empty list, nothing is removed and AfterRecordDeleted is not raised.
            if (cancelEventArgs.Cancel == false && this.currencyManager.Position >= 0)
            {
                this.currencyManager.RemoveAt (this.currencyManager.Position);
                this.totalRecordsLabel.Text = string.Format ("of {0}", this.currencyManager.Count);
                // After the removal the limits shrink to the new count, for example from 10
                // records to 9 the maximum becomes 9 and the digit limit drops from 2 to 1.
                this.currentRecordNumberBox.Maximum = this.currencyManager.Count;
                this.currentRecordNumberBox.MaxSignificantFigures = this.currencyManager.Count.ToString().Length;
                this.OnAfterRecordDeleted (System.EventArgs.Empty);
            }
        }
        #endregion

        #region Event Routers

        /// <summary>
        /// Each router raises its event only when a handler is attached; derived classes can
        /// override these to act before or instead of the handlers.
        /// </summary>
        protected virtual void OnBeforeRecordAdded (System.ComponentModel.CancelEventArgs e)
        {
            if (this.BeforeRecordAdded != null)
                this.BeforeRecordAdded (this, e);
        }

        protected virtual void OnBeforeRecordDeleted (System.ComponentModel.CancelEventArgs e)
        {
            if (this.BeforeRecordDeleted != null)
                this.BeforeRecordDeleted (this, e);
        }

        protected virtual void OnBeforeRecordNavigate (System.ComponentModel.CancelEventArgs e)
        {
            if (this.BeforeRecordNavigate != null)
                this.BeforeRecordNavigate (this, e);
        }

        protected virtual void OnAfterRecordAdded (System.EventArgs e)
        {
            if (this.AfterRecordAdded != null)
                this.AfterRecordAdded (this, e);
        }

        protected virtual void OnAfterRecordDeleted (System.EventArgs e)
        {
            if (this.AfterRecordDeleted != null)
                this.AfterRecordDeleted (this, e);
        }
        #endregion
    }
}
