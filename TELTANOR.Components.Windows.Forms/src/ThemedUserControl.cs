/*
 * Paints the control's background from its parent's themed background when the OS supports themes
 * and the application uses them, so the control blends with a themed parent; otherwise the
 * standard background painting runs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    [ToolboxBitmap (typeof (System.Windows.Forms.UserControl))]
    public class ThemedUserControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;

        #region Construction and Destruction

        public ThemedUserControl()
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
            // 
            // ThemedUserControl
            // 
            this.Name = "ThemedUserControl";
        }
        #endregion

        #region Painting the Background

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ThemeHelpers.IsCompatibleOS() && ThemeHelpers.IsApplicationThemed())
            {
                // Need to get handle and then draw parent's themed background into it
                IntPtr hdc = e.Graphics.GetHdc();
                Rectangle rect = this.ClientRectangle;
                NativeMethods.DrawThemeParentBackground (new HandleRef (this, this.Handle), new HandleRef (e.Graphics, hdc), ref rect);
                e.Graphics.ReleaseHdc (hdc);
            }
            else
            {
                base.OnPaintBackground (e);
            }
        }
        #endregion
    }
}
