// Stand-in for the Visual Studio .NET IDE: a Visual C++ project read from its .vcproj file (the
// 2003 format), with its configurations and their output directories. Nothing builds it.
using System;
using System.Collections;
using System.IO;
using System.Xml.Linq;
using Microsoft.VisualStudio.VCProjectEngine;

namespace DevEnv
{
	public class VCProject : IStandIn
	{
		private Project _project;
		private XDocument _file;

		public VCProject(Project project, XDocument file)
		{
			_project = project;
			_file = file;
		}

		public Type Interface { get { return typeof(Microsoft.VisualStudio.VCProjectEngine.VCProject); } }

		public string ProjectDirectory
		{
			get { return Path.GetDirectoryName(_project.FullName) + Path.DirectorySeparatorChar; }
		}

		/// <summary>
		/// The configurations, named without their platform ("Debug|Win32" is "Debug").
		/// </summary>
		public object Configurations
		{
			get
			{
				VCCollection configurations = new VCCollection();
				foreach(XElement configuration in _file.Root.Element("Configurations").Elements("Configuration"))
				{
					configurations.Items.Add(new VCConfiguration(configuration.Attribute("Name").Value.Split('|')[0],
						configuration.Attribute("OutputDirectory").Value.Replace('\\', Path.DirectorySeparatorChar)));
				}
				return configurations;
			}
		}
	}

	public class VCCollection : IStandIn
	{
		internal ArrayList Items = new ArrayList();

		public Type Interface { get { return typeof(IVCCollection); } }
		public int Count { get { return Items.Count; } }

		public object Item(object index)
		{
			return Items[(int)index - 1];
		}
	}

	public class VCConfiguration
	{
		public VCConfiguration(string name, string outputDirectory)
		{
			ConfigurationName = name;
			OutputDirectory = outputDirectory;
		}

		public string ConfigurationName { get; private set; }
		public string OutputDirectory { get; private set; }
	}
}
