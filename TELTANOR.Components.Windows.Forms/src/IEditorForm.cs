using System;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Represents a form used as an editor
	/// </summary>
	public interface IEditorForm
	{
		/// <summary>
		/// Gets or sets the value of the primary key of the item being edited.
		/// </summary>
		/// <value>The primary key value.</value>
		Guid PrimaryKeyValue { get; set; }
	}
}
