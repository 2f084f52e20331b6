/*
 * Table style that sets its selection back color to the system highlight color. It re-exposes
 * GridColumnStyles with an editor attribute, so the designer edits columns through
 * ExtendedDataGridColumnStylesCollectionEditor. CreateGridColumn hands straight to the base class.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace TELTANOR.Components.Windows.Forms
{
  public class ExtendedDataGridTableStyle : System.Windows.Forms.DataGridTableStyle
  {
    public ExtendedDataGridTableStyle()
    {
      base.SelectionBackColor = SystemColors.Highlight;
    }

    [Editor(typeof(ExtendedDataGridColumnStylesCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public System.Windows.Forms.GridColumnStylesCollection GridColumnStyles
    {
      get { return base.GridColumnStyles; }
    }

    protected override System.Windows.Forms.DataGridColumnStyle CreateGridColumn(System.ComponentModel.PropertyDescriptor prop, bool isDefault)
    {
      return base.CreateGridColumn(prop, isDefault);
    }
  }
}
