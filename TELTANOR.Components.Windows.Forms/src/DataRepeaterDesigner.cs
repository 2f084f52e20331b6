/*
 * Adds a "Select Template..." verb to the DataRepeater at design time. Running the verb fills the
 * selection dialog with the class names DesignerHelpers finds in the containing project. If the
 * user confirms with OK, the chosen type is assigned to the component's TemplateRow inside a
 * designer transaction, with change notifications raised around the assignment so the host records
 * it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using EnvDTE;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Designer for the DataRepeater control
	/// </summary>
	internal class DataRepeaterDesigner : System.Windows.Forms.Design.ControlDesigner
	{
		/// <summary>
		/// Holds the verb created the first time Verbs is read.
		/// </summary>
		private DesignerVerb selectTemplateVerb;

		/// <summary>
		/// Get the designer verbs
		/// </summary>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				// The verb is added only while the base collection is empty, so repeated reads of
				// Verbs add no duplicates.
				if (base.Verbs != null && base.Verbs.Count == 0)
				{
					selectTemplateVerb = new DesignerVerb("Select Template...", new EventHandler(dataRepeater_SelectTemplates));
					base.Verbs.Add(selectTemplateVerb);
				}
				return base.Verbs;
			}
		}

		/// <summary>
		/// Displays a dialog box that lets the user select a TemplateRow
		/// </summary>
		private void dataRepeater_SelectTemplates(object sender, EventArgs e)
		{
			IDesignerHost designerHost = (IDesignerHost)GetService(typeof(IDesignerHost));
			SelectDataRepeaterRowTemplateForm selectTemplateForm = new SelectDataRepeaterRowTemplateForm(designerHost);
			// This is the EnvDTE item for the file being designed; the helper walks its containing
			// project.
			ProjectItem currentProject = (ProjectItem)GetService(typeof(ProjectItem));
			selectTemplateForm.DataRepeaterRows = DesignerHelpers.GetDataRepeaterClasses(currentProject);
			if (selectTemplateForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				DataRepeater component = (DataRepeater)Component;
				MemberDescriptor member = TypeDescriptor.GetProperties(component)["TemplateRow"];
				// Without a designer host, the dialog result is discarded and TemplateRow stays
				// unchanged.
				if (designerHost != null)
				{
					DesignerTransaction trans = null;
					try
					{
						try
						{
							trans = designerHost.CreateTransaction();
							// This can throw CheckoutException; on Canceled the method returns
							// before assigning, but the outer finally still commits the open
							// transaction.
							RaiseComponentChanging(member);
							component.TemplateRow = selectTemplateForm.TemplateRow;
						}
						catch (CheckoutException checkoutException)
						{
							if (checkoutException == CheckoutException.Canceled)
							{
								return;
							}
							throw;
						}
						RaiseComponentChanged(member, null, null);
					}
					finally
					{
						// trans stays null when CreateTransaction itself threw.
						if (trans != null)
						{
							trans.Commit();
						}
					}
				}
			}
		}
	}
}
