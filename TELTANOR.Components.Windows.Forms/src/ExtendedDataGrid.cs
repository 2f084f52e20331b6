/*
 * Extends the standard DataGrid with optional whole-row selection, a BeforeScroll event raised
 * ahead of both horizontal and vertical scrolling, and an internal cancellable BeforeSort event
 * raised when a column header is pressed. Whole-row selection works through OnCurrentCellChanged,
 * which unselects the row stored in previousRow and selects the new current row, and OnClick,
 * which covers the first click on the initial cell at row 0, column 0. The Reset and
 * ShouldSerialize pairs let the designer reset the selection background and header text colors to
 * their system defaults and skip writing them when they match. TableStyles is re-exposed only to
 * attach a custom collection editor.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TELTANOR.Components.Windows.Forms
{
    [ToolboxBitmap (typeof (System.Windows.Forms.DataGrid))]
    public class ExtendedDataGrid : System.Windows.Forms.DataGrid
    {
        #region Member Variables
        /// <summary>
        /// Only read by OnCurrentCellChanged and OnClick; changing it does not alter rows already
        /// selected.
        /// </summary>
        private bool fullRowSelect = false;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Row of the previous current cell, or -1 before any cell has been current; it is updated
        /// even when FullRowSelect is off.
        /// </summary>
        private int previousRow = -1;
        /// <summary>
        /// Becomes true after the first click and stays true, so the initial-cell selection in
        /// OnClick happens at most once.
        /// </summary>
        private bool hasFocussed = false;

        #endregion

        #region Properties
        [DefaultValue (false)]
        [Category ("Appearance"), Description ("Indicates whether clicking a cell selects all columns in that row.")]
        public bool FullRowSelect
        {
            get
            {
                return fullRowSelect;
            }
            set
            {
                fullRowSelect = value;
            }
        }
        
        [Category ("Colors"), Description ("The background color of selected rows.")]
        public new System.Drawing.Color SelectionBackColor
        {
            get
            {
                return base.SelectionBackColor;
            }
            set
            {
                base.SelectionBackColor = value;
            }
        }
        #endregion
        
        #region Background Color Property Reset Methods

        public void ResetSelectionBackColor()
        {
            this.SelectionBackColor = System.Drawing.SystemColors.Highlight;
        }

        /// <summary>
        /// Declared with new because the base member is hidden rather than overridden; the designer
        /// finds it by name together with ResetSelectionBackColor.
        /// </summary>
        protected new bool ShouldSerializeSelectionBackColor()
        {
            return SelectionBackColor != System.Drawing.SystemColors.Highlight;
        }

        public void ResetHeaderForeColor()
        {
            this.HeaderForeColor = System.Drawing.SystemColors.ControlText;
        }

        protected override bool ShouldSerializeHeaderForeColor()
        {
            return HeaderForeColor != System.Drawing.SystemColors.ControlText;
        }
        #endregion

        #region Events

        public event System.EventHandler BeforeScroll;

        internal event SortEventHandler BeforeSort;

        #endregion

        #region Construction and Destruction

        public ExtendedDataGrid()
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
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();

            // Set the default colors expected
            this.SelectionBackColor = System.Drawing.SystemColors.Highlight;

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
        #endregion

        #region Table Style Property

        [EditorAttribute (typeof (ExtendedDataGridTableStylesCollectionEditor), typeof (UITypeEditor))]
        public new GridTableStylesCollection TableStyles
        {
            get
            {
                return base.TableStyles;
            }
        }
        #endregion

        #region Control Painting

        /// 
        /// If full row select is set to true then select all cells in the first row.
        /// 
        protected override void OnClick(System.EventArgs e)
        {
            // Only the initial cell (row 0, column 0) is handled here, since OnCurrentCellChanged
            // selects rows only when the current cell changes.
            if (!this.hasFocussed)
            {
                if (this.fullRowSelect)
                {
                    if (this.CurrentCell.RowNumber == 0)
                    {
                        if (this.CurrentCell.ColumnNumber == 0)
                        {
                            this.Select (this.CurrentCell.RowNumber);
                        }
                    }
                }
            }

            this.hasFocussed = true;

            base.OnClick (e);
        }
        
        /// 
        /// If full row select is set to true then remove any row selects and select all cells on the new row.
        /// 
        protected override void OnCurrentCellChanged(System.EventArgs e)
        {
            // The base handler runs before the row selection so the new CurrentCell is in place
            // when it is read.
            base.OnCurrentCellChanged (e);

            if (this.fullRowSelect)
            {
                // Check if this is the first time the control has been used - i.e. initially
                // no row will be unselected, as the previous row would be -1

                if (this.previousRow != -1)
                    base.UnSelect (this.previousRow);

                // Select the cells
                
                base.Select (this.CurrentCell.RowNumber);
            }

            this.previousRow = this.CurrentCell.RowNumber;
        }

        protected override void GridHScrolled(object sender, ScrollEventArgs se)
        {
            // BeforeScroll receives the scrollbar sender and the ScrollEventArgs before the grid
            // scrolls.
            if (this.BeforeScroll != null)
                this.BeforeScroll (sender, se);

            base.GridHScrolled (sender, se);
        }

        protected override void GridVScrolled(object sender, ScrollEventArgs se)
        {
            if (this.BeforeScroll != null)
                this.BeforeScroll (sender, se);

            base.GridVScrolled (sender, se);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Point point = new Point (e.X, e.Y);
            DataGrid.HitTestInfo info = base.HitTest (point);

            // Only presses on a column header raise BeforeSort, with the header's column index; if
            // a handler sets Cancel, the base handler is skipped so the press does not reach the
            // grid.
            if (info.Type == System.Windows.Forms.DataGrid.HitTestType.ColumnHeader)
            {
                if (this.BeforeSort != null)
                {
                    SortEventArgs sortEventArgs = new SortEventArgs();
                    sortEventArgs.ColumnIndex = info.Column;
                    this.BeforeSort (this, sortEventArgs);
                    
                    if (sortEventArgs.Cancel == true)
                        return;
                }

                base.OnMouseDown(e);
            }
            else
            {
                base.OnMouseDown(e);
            }
        }
        #endregion
    }
}
