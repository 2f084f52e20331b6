/*
 * Designer collection editor whose list of new items offers only one type,
 * ExtendedDataGridTableStyle.
 */
using System;
using System.ComponentModel.Design;

namespace TELTANOR.Components.Windows.Forms
{
  public class ExtendedDataGridTableStylesCollectionEditor : System.ComponentModel.Design.CollectionEditor
  {
    public ExtendedDataGridTableStylesCollectionEditor(Type type)
      : base(type)
    {
    }

    protected override Type[] CreateNewItemTypes()
    {
      Type[] newItemTypes = new Type[1];
      newItemTypes[0] = typeof(ExtendedDataGridTableStyle);
      return newItemTypes;
    }

  }
}
