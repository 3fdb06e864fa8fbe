/*
 * Builds an IProjectAdapter for an IDE project, choosing the implementation from the language GUID
 * reported by the project's code model. Each adapter first sets the output directory of the active
 * configuration. It then fills the target file list from that configuration's output group whose
 * canonical name is Built. GetTargetPath joins the output directory with the file name of one
 * target. Any failure while choosing or building an adapter surfaces as
 * InvalidProjectTypeException.
 */
using System;
using EnvDTE;

namespace Gartaro.XUnity.TestStudio
{
	// placeholders for the VS language codes not specified by the boys in Redmond
	internal class CodeModelLanguageConstantsEx
	{
		/// <summary>
		/// Compared against CodeModel.Language in CreateAdapter. Projects reporting it get the same
		/// adapter as C# and VB projects.
		/// </summary>
		public const string vsCMLanguageJSharp = "{E6FDF8BF-F3D1-11D4-8576-0002A516ECE8}";
		private CodeModelLanguageConstantsEx()
		{
		}
	}
	
	/// <summary>
	/// Subclass constructors fill _project, _outputPath and _targetFiles; the properties only read
	/// these fields.
	/// </summary>
	internal abstract class BaseProjectAdapterImpl : IProjectAdapter
	{		
		protected const string BuiltGroupName = "Built";

		protected Project	 _project;
		protected string	 _outputPath;
		protected	System.Array _targetFiles;
		
		public string Name {get {return _project.Name;}}
		public string UniqueName {get {return _project.UniqueName;}}
		public string OutputPath {get{return _outputPath;}}
		public System.Array TargetFiles{get{return _targetFiles;}}

		public virtual string GetTargetPath(int targetIndex)
		{
			// Only the file name of the target is kept, so a target listed as obj\Debug\App.dll
			// resolves to App.dll under the output path. An index outside TargetFiles makes
			// Array.GetValue throw IndexOutOfRangeException.
			return System.IO.Path.Combine(_outputPath, System.IO.Path.GetFileName((string)_targetFiles.GetValue(targetIndex)));
		}
		
		private OutputGroup LookupPrimaryOutputGroup(Configuration projectConfig)
		{
			// The IDE collection is indexed from 1, hence the loop bounds.
			for(int i=1; i <= projectConfig.OutputGroups.Count; ++i)
			{
				OutputGroup outGroup = projectConfig.OutputGroups.Item(i);
				if(BuiltGroupName == outGroup.CanonicalName)
				{
					return outGroup;
				}
			}
			return null;
		}

		protected void PopulateTestTargets(Configuration projectConfig)
		{
			OutputGroup builtGroup = LookupPrimaryOutputGroup(projectConfig);
			if(null != builtGroup)
			{
				_targetFiles = (System.Array)builtGroup.FileNames;
			}
			else
			{
				// Leaves TargetFiles empty rather than null when no Built group exists, so it can
				// be iterated without a null check.
				_targetFiles = System.Array.CreateInstance(typeof(string), 0); // Creates an empty array
			}
		}
		
		protected BaseProjectAdapterImpl()
		{
		}
	}
	
	// VB.NET and C# projects adapter
	internal sealed class VBCSharpProjectAdapter : BaseProjectAdapterImpl
	{
		private const string OutputPathProperty = "OutputPath";

		internal VBCSharpProjectAdapter(Project project)
		{
			_project = project;
			Configuration activeConfig = project.ConfigurationManager.ActiveConfiguration;
			// The OutputPath property is relative to the project file's folder: A.csproj in C:\p
			// with OutputPath bin\Debug\ gives C:\p\bin\Debug\.
			_outputPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project.FullName), activeConfig.Properties.Item(OutputPathProperty).Value.ToString());
			
			PopulateTestTargets(activeConfig);
		}
	}
	

	// VC++ project adapter
	internal class VCProjectAdapter : BaseProjectAdapterImpl
	{
		private Microsoft.VisualStudio.VCProjectEngine.VCProject _vcproject;

		internal VCProjectAdapter(Project project)
		{
			_project = project;
			// Project.Object exposes the VC project model, which holds the VC-specific
			// configuration data.
			_vcproject = (Microsoft.VisualStudio.VCProjectEngine.VCProject)project.Object;
			Microsoft.VisualStudio.VCProjectEngine.VCConfiguration activeConfig = LookupActiveVCConfig();
			
			if(System.IO.Path.IsPathRooted(activeConfig.OutputDirectory)) // Prevent accidental running of tests in the wrong location
				_outputPath = activeConfig.OutputDirectory;
			else
				_outputPath = System.IO.Path.Combine(_vcproject.ProjectDirectory, activeConfig.OutputDirectory);

			// The target list comes from the generic active configuration, while the output folder
			// comes from the matching VC configuration.
			PopulateTestTargets(_project.ConfigurationManager.ActiveConfiguration);
		}

		private Microsoft.VisualStudio.VCProjectEngine.VCConfiguration LookupActiveVCConfig()
		{
			// Matches the VC configuration to the active configuration by name only.
			string activeConfigName = _project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
			Microsoft.VisualStudio.VCProjectEngine.IVCCollection vcConfigCollection =
				(Microsoft.VisualStudio.VCProjectEngine.IVCCollection)_vcproject.Configurations;

			for(int i=1; i <= vcConfigCollection.Count; ++i)
			{
				Microsoft.VisualStudio.VCProjectEngine.VCConfiguration test =
					(Microsoft.VisualStudio.VCProjectEngine.VCConfiguration)vcConfigCollection.Item(i);
				if(test.ConfigurationName == activeConfigName)
					return test;
			}
			throw new InvalidProjectTypeException(); // Something is really wrong
		}
	}
	
	
	// A factory helper class, that instantiates
	// the appropriate project adapter implementation,
	// depending on the specified project type
	public class ProjectAdapterFactory
	{
		public static IProjectAdapter CreateAdapter(EnvDTE.Project project)
		{
			try
			{
				CodeModel model = project.CodeModel;
				string projectType = model.Language;
				
				// A language matching neither branch falls through to the throw below.
				if(	CodeModelLanguageConstants.vsCMLanguageCSharp == projectType || 
					CodeModelLanguageConstants.vsCMLanguageVB == projectType ||
					CodeModelLanguageConstantsEx.vsCMLanguageJSharp == projectType)
					return new VBCSharpProjectAdapter(project);
				
				if(CodeModelLanguageConstants.vsCMLanguageVC == projectType)
					return new VCProjectAdapter(project);

				throw new InvalidProjectTypeException();
			}
			catch(System.Exception)
			{
				throw new InvalidProjectTypeException();
			}
		}
	}
}
