using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
  /// <summary>
  /// <see cref="ExtendedVirtualListView.QueryItemIndent"/> event arguments.  This event is 
  /// fired when an item's indentation is required but cannot find the data it needs in the 
  /// <see cref="ListViewItem.IndentCount"/> property.  It can then be used to return an 
  /// appropriate indent count for the item at the specified index.
  /// </summary>
  public class QueryItemIndentEventArgs
  {
    /// <summary>
    /// Fixed at construction. Handlers answer through Indent.
    /// </summary>
    private int itemIndex;
    /// <summary>
    /// The index of the item in which the indent count can be determined.
    /// </summary>
    public int ItemIndex
    {
      get
      {
        return itemIndex;
      }
    }

    /// <summary>
    /// The indent count of the item at the specified ItemIndex, relative to
    /// the indent of the first item in the list which is 0.
    /// </summary>
    public int Indent
    {
      get
      {
        return indent;
      }
      set
      {
        indent = value;
      }
    }
    /// <summary>
    /// Defaults to 0, the first item's indent, when no handler sets it.
    /// </summary>
    private int indent;

    public QueryItemIndentEventArgs(int itemIndex)
    {
      this.itemIndex = itemIndex;
    }
  }
}
