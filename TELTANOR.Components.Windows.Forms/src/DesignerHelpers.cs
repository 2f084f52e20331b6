/*
 * Scans the project that contains a given EnvDTE item and collects the full names of public
 * classes that list DataRepeaterRow as a base. Classes are looked for at file level and directly
 * inside top-level namespaces. The resulting ArrayList of strings is the selection dialog's combo
 * box data source.
 */
using System.Collections;
using EnvDTE;

namespace TELTANOR.Components.Windows.Forms
{
	/// <summary>
	/// Provides helper routines to the designers.
	/// </summary>
	internal static class DesignerHelpers
	{
		/// <summary>
		/// Get a list of classes that inherit from DataRepeaterRow
		/// </summary>    
		public static ArrayList GetDataRepeaterClasses(ProjectItem currentProject)
		{
			ArrayList classes = new ArrayList();
			Project project = currentProject.ContainingProject;
			// Only the project's top-level items are enumerated; the loop does not descend into an
			// item's own ProjectItems.
			foreach (ProjectItem projectItem in project.ProjectItems)
			{
				// Items without a code model, such as non-code files, are skipped.
				if (projectItem.FileCodeModel != null)
				{
					if (projectItem.FileCodeModel.CodeElements != null)
					{
						foreach (CodeElement codeElement in projectItem.FileCodeModel.CodeElements)
						{
							if (codeElement is CodeNamespace)
							{
								CodeNamespace codeNamespace = (CodeNamespace)codeElement;
								// Only direct members are checked, so classes in nested namespaces
								// or nested classes are not found.
								foreach (CodeElement namespaceMember in codeNamespace.Members)
								{
									if (namespaceMember.Kind == vsCMElement.vsCMElementClass)
									{
										CodeClass codeClass = (CodeClass)namespaceMember;
										if (codeClass.Access == vsCMAccess.vsCMAccessPublic)
										{
											foreach (CodeElement codeBase in codeClass.Bases)
											{
												// Compares full-name strings against the runtime
												// type, so only direct bases match; a class derived
												// from a subclass of DataRepeaterRow is not listed.
												if (codeBase.FullName == typeof(DataRepeaterRow).FullName)
												{
													classes.Add(codeClass.FullName);
												}
											}
										}
									}
								}
							}
							else if (codeElement is CodeClass)
							{
								CodeClass codeClass = (CodeClass)codeElement;
								if (codeClass.Access == vsCMAccess.vsCMAccessPublic)
								{
									foreach (CodeElement codeBase in codeClass.Bases)
									{
										if (codeBase.FullName == typeof(DataRepeaterRow).FullName)
										{
											classes.Add(codeClass.FullName);
										}
									}
								}
							}
						}
					}
				}
			}
			// Returns an empty list when nothing matches; the dialog then shows its note panel.
			return classes;
		}
	}
}
