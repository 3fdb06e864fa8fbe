using System;
using EnvDTE;


namespace Gartaro.XUnity.TestStudio
{
	internal class SourceNavigator
	{
		private EnvDTE._DTE	_dte;
		/// <summary>
		/// Moves the caret to the line without selecting it.
		/// </summary>
		private const bool 			_selectSourceLine = false;
		private const vsCMPart _sourcePartToShow= vsCMPart.vsCMPartBody;
		
		
		public SourceNavigator(EnvDTE._DTE dteInstance)
		{
			_dte = dteInstance;
		}

		// Locates the specifed class within the solution,
		// shows its definition and positions the cursor on the specified line.
		// Does nothing (fails) if can't find the specifed class within the MSDev solution.
		public bool NavigateToClass(string projectUniqueName, string fullClassName)
		{
			Location lc;
			return NavigateToItem(projectUniqueName, fullClassName, true, out lc);
		}

		// Locates the specifed method of the specified class within the solution,
		// shows it and positions the cursor on the specified line.
		// Does nothing (fails) if can't find the specifed class or method within the MSDev solution.
		public bool NavigateToMethod(string projectUniqueName, string fullClassName, string methodName)
		{
			Location lc;
			// Methods are looked up by the dotted name of the class plus the method, e.g.
			// "Ns.Fixture.TestAdd".
			return NavigateToItem(projectUniqueName, fullClassName+"."+methodName, true, out lc);
		}

		// Locates the specifed method of the specified class within the solution and 
		// returns the location of the beginning of its definition.
		// Returns null if can't find the specifed class or method within the MSDev solution.
		public Location GetMethodLocation(string projectUniqueName, string fullClassName, string methodName)
		{
			Location lc;
			if(NavigateToItem(projectUniqueName, fullClassName+"."+methodName, false, out lc))
			{
				return lc;
			}
			else
			{
				return null;
			}
		}
	

		/// <summary>
		/// Finds a class or member by dotted name in the given project. It returns false when the
		/// project or element is missing, and otherwise fills in the file and the start line of the
		/// element's body.
		/// </summary>
		private bool NavigateToItem(string projectUniqueName, string fullItemName, bool showItem, out Location itemLocation)
		{
			// Check if the project is valid
			Project project = FindProjectByName(projectUniqueName);
			if(null == project)
			{
				itemLocation = null;
				return false;
			}
			
			CodeElement element = FindCodeElement(project.CodeModel.CodeElements, fullItemName, "");
			if(null == element)
			{
				itemLocation = null;
				return false;
			}


			itemLocation = new Location(element.ProjectItem.get_FileNames(1), element.GetStartPoint(_sourcePartToShow).Line);
			
			if(showItem)
			{
				return ShowSource(element);
			}
			else
			{
				return true;
			}
		}

		private bool ShowSource(CodeElement element)
		{
			// open source at own window
			Window window = element.ProjectItem.Open(EnvDTE.Constants.vsViewKindPrimary);

			// Navigate the cursor to the element in the text editor
			TextPoint pt = element.GetStartPoint(_sourcePartToShow);
			// Stops if the editor cannot bring the element into view; the second call repeats the
			// request once the first has succeeded.
			if(!pt.TryToShow(vsPaneShowHow.vsPaneShowCentered, null))
			{
				return false;
			}
			pt.TryToShow(vsPaneShowHow.vsPaneShowCentered, null);
			TextSelection selection = window.Selection as TextSelection;
			if( null == selection)
				return true; // no selection, no line
					
			selection.GotoLine(pt.Line, _selectSourceLine);
			selection.StartOfLine(vsStartOfLineOptions.vsStartOfLineOptionsFirstText, false);
			window.Activate();
			return true;
		}

		private Project FindProjectByName(string uniqueProjectName)
		{
			if(null == _dte.Solution)
			{
				return null;
			}
	
			foreach (Project project in _dte.Solution.Projects)
			{
				// A project whose UniqueName throws ArgumentException is skipped, so it cannot
				// stop the search.
				try
				{
					if(project.UniqueName == uniqueProjectName)
					{
						return project;
					}
				}
				catch(ArgumentException)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the code model down only through namespaces and classes whose name is a prefix of
		/// the wanted name. Both the path built so far and the element's own FullName are compared,
		/// so partial names and fully qualified names both match.
		/// </summary>
		private CodeElement FindCodeElement(CodeElements root, string fullElementName, string currentPath)
		{
			string currentFullName;

			foreach(CodeElement elem in root)
			{
				if(currentPath.Length == 0)
				{
					currentFullName = elem.Name;
				}
				else
				{
					currentFullName = currentPath + "." + elem.Name;
				}

				if(currentFullName == fullElementName || elem.FullName == fullElementName)
				{
					return elem;
				}
				else if(fullElementName.StartsWith(currentFullName) || fullElementName.StartsWith(elem.FullName))
				{
					switch(elem.Kind)
					{
						case vsCMElement.vsCMElementClass:
							{
								CodeElement foundElement = FindCodeElement(((CodeClass)elem).Members, fullElementName, currentFullName);
								if(null != foundElement)
								{
									return foundElement;
								}
								break;
							}
						case vsCMElement.vsCMElementNamespace:
							{
								CodeElement foundElement = FindCodeElement(((CodeNamespace)elem).Members, fullElementName, currentFullName);
								if(null != foundElement)
								{
									return foundElement;
								}
								break;
							}
						default:
							{
								break;
							}
					}
				}
			}
			return null;
		}

		public class Location
		{
			public readonly string FileName;
			public readonly int LineNumber;
            
			internal Location(string fileName, int lineNumber)
			{
				FileName = fileName;
				LineNumber = lineNumber;
			}
		}
	}
}
