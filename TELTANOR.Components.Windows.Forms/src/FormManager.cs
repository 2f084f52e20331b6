using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Manages the opening and closing of editor forms.
	/// </summary>
	/// <typeparam name="T">
	/// A type of form that implements <see cref="IEditorForm"/>.
	/// </typeparam>
	/// <remarks>
	/// Only one instance per form type and primary key is allowed to be opened at a time. The manager
	/// will ensure that two instances of the same form type with the same primary key cannot open while
	/// the other is open.
	/// </remarks>
	public class FormManager<T> where T : Form, IEditorForm, new()
	{
		/// <summary>
		/// The single instance of the form manager.
		/// </summary>
		private static readonly FormManager<T> defaultInstance = new FormManager<T>();

		/// <summary>
		/// Open editors keyed by primary key. An entry leaves only when its form closes.
		/// </summary>
		private readonly Dictionary<Guid, T> forms = new Dictionary<Guid, T>();

		private FormManager()
		{
		}

		/// <summary>
		/// Gets the single instance of the form manager.
		/// </summary>
		public static FormManager<T> DefaultInstance
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Opens a new instance of the editor form.
		/// </summary>
		/// <param name="primaryKeyValue">
		/// The primary key of the item to edit.
		/// </param>
		/// <returns>
		/// A new instance of <typeparamref name="T"/>.
		/// </returns>
		/// <remarks>
		/// If the editor form is already open for the specified primary key, it is activated and
		/// returned instead of creating a new instance.
		/// </remarks>
		public T ShowForm(Guid primaryKeyValue)
		{
			T form;

			// does an editor form already exist in edit mode for this value?
			if (forms.ContainsKey(primaryKeyValue))
			{
				form = forms[primaryKeyValue];
				ActivateForm(form);
				return form;
			}

			// verify that the key is not blank
			if (primaryKeyValue == Guid.Empty)
			{
				throw new ArgumentException("The Product ID cannot be empty.", "primaryKeyValue");
			}

			form = new T();
			// Set before Show so the form already has its key while loading.
			form.PrimaryKeyValue = primaryKeyValue;
			forms.Add(primaryKeyValue, form);
			form.Show();
			form.FormClosing += form_FormClosing;

			return form;
		}

		/// <summary>
		/// A minimized form is restored first; otherwise focusing it would leave it minimized.
		/// </summary>
		private static void ActivateForm(Form form)
		{
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.WindowState = FormWindowState.Normal;
			}
			form.Focus();
		}

		private void form_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A cancelled close keeps the entry, so the still-open form stays the one returned for
			// its key.
			if (e.Cancel == false)
			{
				var form = (T) sender;
				// An empty key was never registered, so there is nothing to remove.
				if (form.PrimaryKeyValue != Guid.Empty)
				{
					forms.Remove(form.PrimaryKeyValue);
				}
			}
		}
	}
}
