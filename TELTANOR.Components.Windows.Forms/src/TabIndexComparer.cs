/*
 * Orders Controls by ascending TabIndex for non-generic sorts; arguments that are not Controls
 * throw InvalidCastException at the casts.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    internal class TabIndexComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            Control cX = (Control)x;
            Control cY = (Control)y;

            return cX.TabIndex.CompareTo(cY.TabIndex);
        }

        #endregion
    }
}
