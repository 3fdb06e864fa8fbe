// Stand-in for the Visual Studio .NET IDE: the solution read from its .sln file, its projects read
// from their .csproj files, their configurations, outputs and code model.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;

namespace DevEnv
{
	public class Solution
	{
		/// <summary>
		/// Only .csproj and .vcproj entries become projects here; Visual Studio also lists other
		/// project kinds and solution folders in Solution.Projects.
		/// </summary>
		private static readonly Regex ProjectLine = new Regex("^Project\\(\"[^\"]*\"\\) = \"[^\"]*\", \"([^\"]*\\.(cs|vc)proj)\"");
		private static readonly Regex SectionLine = new Regex("^\\s*GlobalSection\\((\\w+)\\)");
		private DTE _dte;

		public Solution(DTE dte)
		{
			_dte = dte;
			Close();
		}

		public string FileName { get; private set; }
		public Projects Projects { get; private set; }
		public Globals Globals { get; private set; }
		public SolutionBuild SolutionBuild { get; private set; }
		public bool Saved { get; set; }
		public bool IsOpen { get { return 0 != FileName.Length; } }
		internal string Directory { get { return Path.GetDirectoryName(FileName); } }

		/// <summary>
		/// Reads the projects, the configurations and the extensibility globals of a .sln file.
		/// </summary>
		internal void Open(string fileName)
		{
			Close();
			FileName = fileName;
			string section = null;
			foreach(string line in File.ReadAllLines(fileName))
			{
				Match project = ProjectLine.Match(line);
				Match start = SectionLine.Match(line);
				if(project.Success)
				{
					Projects.Add(new Project(_dte, project.Groups[1].Value));
				}
				else if(start.Success)
				{
					section = start.Groups[1].Value;
				}
				else if(line.Trim() == "EndGlobalSection")
				{
					section = null;
				}
				else if(null != section && line.Contains("="))
				{
					string name = line.Substring(0, line.IndexOf('=')).Trim();
					string value = line.Substring(line.IndexOf('=') + 1).Trim();
					if("SolutionConfigurationPlatforms" == section && !SolutionBuild.Names.Contains(name.Split('|')[0]))
					{
						SolutionBuild.Names.Add(name.Split('|')[0]);
					}
					else if("ExtensibilityGlobals" == section)
					{
						Globals.set_VariableValue(name, value);
						Globals.set_VariablePersists(name, true);
					}
				}
			}
			Saved = true;
		}

		/// <summary>
		/// Writes the persisting extensibility globals back into the .sln file.
		/// </summary>
		internal void SaveGlobals()
		{
			ArrayList lines = new ArrayList();
			bool skip = false;
			foreach(string line in File.ReadAllLines(FileName))
			{
				skip |= line.Contains("GlobalSection(ExtensibilityGlobals)");
				if(line.Trim() == "EndGlobal" && 0 < Globals.Persisted.Count)
				{
					lines.Add("\tGlobalSection(ExtensibilityGlobals) = postSolution");
					foreach(string name in Globals.Persisted)
					{
						lines.Add("\t\t" + name + " = " + Globals.get_VariableValue(name));
					}
					lines.Add("\tEndGlobalSection");
				}
				if(!skip)
				{
					lines.Add(line);
				}
				skip &= line.Trim() != "EndGlobalSection";
			}
			File.WriteAllLines(FileName, (string[])lines.ToArray(typeof(string)));
			Saved = true;
		}

		internal void Close()
		{
			FileName = string.Empty;
			Projects = new Projects();
			Globals = new Globals();
			SolutionBuild = new SolutionBuild();
		}
	}

	public class Projects : IEnumerable
	{
		private ArrayList _projects = new ArrayList();

		public int Count { get { return _projects.Count; } }

		internal void Add(Project project) { _projects.Add(project); }
		internal void Remove(Project project) { _projects.Remove(project); }

		public IEnumerator GetEnumerator()
		{
			return _projects.GetEnumerator();
		}
	}

	public class Globals
	{
		private Hashtable _values = new Hashtable();
		internal ArrayList Persisted = new ArrayList();

		public bool get_VariableExists(string Name) { return _values.Contains(Name); }
		public object get_VariableValue(string Name) { return _values[Name]; }
		public void set_VariableValue(string Name, object Value) { _values[Name] = Value; }
		public bool get_VariablePersists(string Name) { return Persisted.Contains(Name); }

		public void set_VariablePersists(string Name, bool Value)
		{
			Persisted.Remove(Name);
			if(Value)
			{
				Persisted.Add(Name);
			}
		}
	}

	public class SolutionBuild
	{
		internal ArrayList Names = new ArrayList();
		internal int Active { get; set; }

		public SolutionConfiguration ActiveConfiguration
		{
			get { return 0 == Names.Count ? null : new SolutionConfiguration((string)Names[Active]); }
		}
	}

	public class SolutionConfiguration
	{
		public SolutionConfiguration(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// A C# project read from its .csproj.
	/// </summary>
	public class Project
	{
		private DTE _dte;
		private XDocument _file;

		public Project(DTE dte, string uniqueName)
		{
			_dte = dte;
			UniqueName = uniqueName;
			FullName = Path.GetFullPath(Path.Combine(dte.Solution.Directory, uniqueName.Replace('\\', Path.DirectorySeparatorChar)));
			Name = Path.GetFileNameWithoutExtension(FullName);
			_file = XDocument.Load(FullName);
		}

		public string Name { get; private set; }
		public string UniqueName { get; private set; }
		public string FullName { get; private set; }
		internal string Directory { get { return Path.GetDirectoryName(FullName); } }

		/// <summary>
		/// The VC++ project of a .vcproj file.
		/// </summary>
		public object Object
		{
			// A C# project gives null here, whereas in Visual Studio its Object is the VSLangProj
			// project.
			get { return IsVC ? new VCProject(this, _file) : null; }
		}

		internal bool IsVC { get { return FullName.EndsWith(".vcproj", StringComparison.OrdinalIgnoreCase); } }

		public CodeModel CodeModel
		{
			get
			{
				if(IsVC)
				{
					// A VC++ project gets a code model over no files, so its code elements are
					// empty, unlike Visual Studio, which parses its sources.
					return new CodeModel(_dte, CodeModelLanguageConstants.vsCMLanguageVC, new string[0]);
				}
				// The compile items of an SDK project: its sources but those of its build folders.
				return new CodeModel(_dte, CodeModelLanguageConstants.vsCMLanguageCSharp, System.IO.Directory.GetFiles(Directory, "*.cs", SearchOption.AllDirectories).Where(file =>
					!file.StartsWith(Path.Combine(Directory, "bin")) && !file.StartsWith(Path.Combine(Directory, "obj"))).ToArray());
			}
		}

		public ConfigurationManager ConfigurationManager
		{
			get { return new ConfigurationManager(this, _dte.Solution.SolutionBuild.ActiveConfiguration.Name); }
		}

		/// <summary>
		/// A property of the project file, for a configuration when it states one for it.
		/// </summary>
		internal string Property(string name, string configuration)
		{
			string value = null;
			foreach(XElement element in _file.Descendants().Where(e => e.Name.LocalName == name))
			{
				XAttribute condition = element.Parent.Attribute("Condition");
				if(null == condition || condition.Value.Contains("'" + configuration + "'"))
				{
					value = element.Value;
				}
			}
			return value;
		}
	}

	public class ConfigurationManager
	{
		public ConfigurationManager(Project project, string configurationName)
		{
			ActiveConfiguration = new Configuration(project, configurationName);
		}

		public Configuration ActiveConfiguration { get; private set; }
	}

	public class Configuration
	{
		public Configuration(Project project, string configurationName)
		{
			ConfigurationName = configurationName;
			string outputPath = project.Property("OutputPath", configurationName) ?? "bin\\" + configurationName + "\\";
			Properties = new Properties();
			Properties.Add(new Property("OutputPath", outputPath.Replace('\\', Path.DirectorySeparatorChar)));
			string assembly = project.Property("AssemblyName", configurationName) ?? project.Name;
			string type = project.Property("OutputType", configurationName) ?? "Library";
			OutputGroups = new OutputGroups();
			// This stub offers only the Built group, naming the output file alone, whereas Visual
			// Studio also has groups such as symbols and content files.
			OutputGroups.Add(new OutputGroup("Built", new string[] { assembly + (type.EndsWith("Exe") ? ".exe" : ".dll") }));
		}

		public string ConfigurationName { get; private set; }
		public Properties Properties { get; private set; }
		public OutputGroups OutputGroups { get; private set; }
	}

	public class Properties : IEnumerable
	{
		private ArrayList _properties = new ArrayList();

		public Property Item(object index)
		{
			foreach(Property property in _properties)
			{
				if(property.Name == (string)index)
				{
					return property;
				}
			}
			throw new ArgumentException("No property named " + index);
		}

		internal void Add(Property property) { _properties.Add(property); }

		public IEnumerator GetEnumerator()
		{
			return _properties.GetEnumerator();
		}
	}

	public class Property
	{
		public Property(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public class OutputGroups : IEnumerable
	{
		private ArrayList _groups = new ArrayList();

		public int Count { get { return _groups.Count; } }
		/// <summary>
		/// Only a 1-based number works here; a canonical name fails the cast, though EnvDTE's
		/// OutputGroups.Item also takes the name.
		/// </summary>
		public OutputGroup Item(object index) { return (OutputGroup)_groups[(int)index - 1]; }
		internal void Add(OutputGroup group) { _groups.Add(group); }

		public IEnumerator GetEnumerator()
		{
			return _groups.GetEnumerator();
		}
	}

	public class OutputGroup
	{
		public OutputGroup(string canonicalName, string[] fileNames)
		{
			CanonicalName = canonicalName;
			FileNames = fileNames;
		}

		public string CanonicalName { get; private set; }
		public object FileNames { get; private set; }
	}
}
