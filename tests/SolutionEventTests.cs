/*
 * Drives the add-in through the Ide helper with build, configuration, project and solution
 * commands and checks how the tree, the results pane, the saved .testconfig file and the
 * availability of commands follow. Most tests work on Example.Copy, so they can delete output,
 * edit sources, build, or write configuration files without changing the examples folder.
 * Ide.Settings runs with its default arguments before each test, and tests that need other options
 * call it again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Gartaro.XUnity.TestStudio;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	/// <summary>
	/// Build, configuration, project, profile, trial and options handling of the add-in in the stand-in IDE.
	/// </summary>
	public class SolutionEventTests
	{
		public SolutionEventTests()
		{
			Ide.Settings();
		}

		/// <summary>
		/// Selecting the first root puts its TestTargetProperties in the grid; Path is the file the
		/// add-in looked for under the current configuration.
		/// </summary>
		private static string Target(Ide ide)
		{
			ide.Tree.SelectedNode = ide.Tree.Nodes[0];
			return ((TestTargetProperties)ide.Dte.Form.PropertyGrid.SelectedObject).Path;
		}

		[Fact]
		public void BuildReloadsChangedTargetRunsCheckedTestsAndCleanUnloads()
		{
			Ide.Settings(testAfterBuild: true, allTests: false);
			string copy = Example.Copy();
			// The test project was never built: it has no output when the solution opens.
			Directory.Delete(Path.Combine(copy, "Calculator.Tests", "bin"), true);
			using(Ide ide = new Ide())
			{
				ide.OpenExample(copy);
				// With no output to load there is no target node.
				Assert.Empty(ide.Tree.Nodes);
				// With testAfterBuild on and allTests off, the build runs the checked tests by
				// itself.
				ide.Run("Build.BuildSolution");
				Assert.Contains("  Test Adds two numbers by Ann Smith", ide.Pane("Test Results").Split('\n'));

				// The unchecked case must stay unchecked and out of the run after the rebuild
				// reloads the target.
				ide.Node("Calculator.Tests.dll", "ArithmeticSuite", "Divides by zero (Bob Jones)").Checked = false;
				string suite = Path.Combine(copy, "Calculator.Tests", "ArithmeticSuite.cs");
				// Renaming the test in the source changes the rebuilt assembly, and the tree must
				// show the new name.
				File.WriteAllText(suite, File.ReadAllText(suite).Replace("Adds two numbers", "Adds 2 and 3"));
				ide.Run("Build.BuildSolution");
				Assert.Contains("Adds 2 and 3 (Ann Smith)\n", ide.TreeText);
				string[] results = ide.Pane("Test Results").Split('\n');
				Assert.Contains("  Test Adds 2 and 3 by Ann Smith", results);
				Assert.DoesNotContain("  Test Divides by zero by Bob Jones", results);

				// Clean removes the output, so the target is unloaded and the tree empties.
				ide.Run("Build.CleanSolution");
				Assert.Empty(ide.Tree.Nodes);
			}
		}

		[Fact]
		public void ConfigurationChangeRescansFromThatConfigurationsOutput()
		{
			string copy = Example.Copy();
			// Only the Release output is built here; the Debug output came with the copy.
			Process.Start(new ProcessStartInfo("dotnet", "build -nologo -c Release \"" + Path.Combine(copy, "Calculator.Tests", "Calculator.Tests.csproj") + "\"") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
			using(Ide ide = new Ide())
			{
				ide.OpenExample(copy);
				ide.Run("Build.SolutionConfigurations", "Release");
				Assert.Equal(Path.Combine(copy, "Calculator.Tests", "bin", "Release", "Calculator.Tests.dll"), Target(ide));
				ide.Run("Build.SolutionConfigurations", "Debug");
				Assert.Equal(Path.Combine(copy, "Calculator.Tests", "bin", "Debug", "Calculator.Tests.dll"), Target(ide));
			}
		}

		/// <summary>
		/// A project named name whose output is a copy of the example's test assembly.
		/// </summary>
		private static string TestProject(string folder, string name)
		{
			// The example assembly is copied as name.dll into name\bin\Debug, and the other dlls
			// keep their names; existing files are overwritten.
			string output = Path.Combine(folder, name, "bin", "Debug");
			Directory.CreateDirectory(output);
			foreach(string file in Directory.GetFiles(Path.GetDirectoryName(Example.TestAssembly), "*.dll"))
			{
				File.Copy(file, Path.Combine(output, Path.GetFileName(file) == "Calculator.Tests.dll" ? name + ".dll" : Path.GetFileName(file)), true);
			}
			File.WriteAllText(Path.Combine(folder, name, name + ".csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"></Project>");
			return Path.Combine(folder, name, name + ".csproj");
		}

		[Fact]
		public void AddedAndRemovedProjectsUpdateTheHierarchy()
		{
			string copy = Example.Copy();
			string second = TestProject(copy, "Second");
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				ide.Run("File.AddExistingProject", second);
				// The added project's target is appended after the existing one.
				Assert.Equal(new[] { "Calculator.Tests.dll", "Second.dll" }, ide.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
				ide.Run("Project.Remove", "Second");
				Assert.Equal(new[] { "Calculator.Tests.dll" }, ide.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			}
			// Started from the command line, the add-in shows no hierarchy window.
			using(Ide ide = new Ide("/command \"XUnity.TestStudio.Uninstall UIOnly\""))
			{
				ide.Run("File.OpenSolution", Path.Combine(copy, "Examples.sln"));
				ide.Run("File.AddExistingProject", second);
				// In command-line mode, adding a project must put no text with "failed" into any
				// output pane.
				Assert.DoesNotContain(ide.Dte.Output.OutputWindowPanes.Cast<DevEnv.OutputWindowPane>(), p => p.Text.Contains("failed"));
			}
		}

		[Fact]
		public void SelectionAndExpansionAreSavedAndRestored()
		{
			string copy = Example.Copy();
			string saved;
			using(Ide ide = new Ide())
			{
				ide.OpenExample(copy);
				ide.Node("Calculator.Tests.dll", "ArithmeticSuite", "Adds two numbers (Ann Smith)").Checked = false;
				ide.Node("Calculator.Tests.dll", "BrokenSetupSuite").Checked = false;
				ide.Node("Calculator.Tests.dll").Expand();
				ide.Node("Calculator.Tests.dll", "DivisionSuite").Expand();
				saved = ide.TreeText;
				ide.Run("File.CloseSolution");
				// Example.Copy leaves out .testconfig files, so this file was written by the
				// close.
				Assert.True(File.Exists(Path.Combine(copy, "Examples.testconfig")));

				ide.Run("File.OpenSolution", Path.Combine(copy, "Examples.sln"));
				// Checks and expansion both come back exactly, compared as the tree's text.
				Assert.Equal(saved, ide.TreeText);
				ide.Node("Calculator.Tests.dll", "DivisionSuite").Checked = false;
				saved = ide.TreeText;
			}
			// Started on the solution, as devenv.exe with a solution argument: it opens before the
			// hierarchy is shown.
			using(Ide ide = new Ide())
			{
				ide.Run("File.OpenSolution", Path.Combine(copy, "Examples.sln"));
				ide.Run("XUnity.TestStudio.ShowTestHierarchy");
				// The saved state is applied even when the solution opened before the hierarchy
				// was shown.
				Assert.Equal(saved, ide.TreeText);
			}
			string config = File.ReadAllText(Path.Combine(copy, "Examples.testconfig"));
			using(Ide ide = new Ide())
			{
				ide.Run("File.OpenSolution", Path.Combine(copy, "Examples.sln"));
				ide.Run("File.CloseSolution");
			}
			// Opening and closing without changes must leave the file exactly as it was.
			Assert.Equal(config, File.ReadAllText(Path.Combine(copy, "Examples.testconfig")));
		}

		[Fact]
		public void ProfileOfAnEarlierVersionIsImported()
		{
			string copy = Example.Copy();
			string solution = Path.Combine(copy, "Examples.sln");
			string config = Path.Combine(copy, "Examples.testconfig");
			string selection, expansion, expected, expanded;
			// state returns the inner XML of the one element with that local name, unformatted and
			// without its default namespace declaration.
			Func<string, string> state = name => System.Xml.Linq.XDocument.Load(config).Descendants().Single(e => e.Name.LocalName == name).Nodes().Aggregate("", (text, node) => text + node.ToString(System.Xml.Linq.SaveOptions.DisableFormatting)).Replace(" xmlns=\"http://schemas.example/teststudio\"", "");
			// keep adds an ExtensibilityGlobals section holding one name = value pair before the
			// final EndGlobal line.
			Action<string, string> keep = (name, value) => File.WriteAllText(solution, File.ReadAllText(solution).Replace("EndGlobal\n",
				"\tGlobalSection(ExtensibilityGlobals) = postSolution\n\t\t" + name + " = " + value + "\n\tEndGlobalSection\nEndGlobal\n"));
			using(Ide ide = new Ide())
			{
				ide.OpenExample(copy);
				ide.Node("Calculator.Tests.dll", "DivisionSuite").Checked = false;
				expected = ide.TreeText;
				ide.Run("File.CloseSolution");
				selection = state("selection");
				ide.Run("File.OpenSolution", solution);
				ide.Node("Calculator.Tests.dll", "DivisionSuite").Checked = true;
				ide.Node("Calculator.Tests.dll").Expand();
				expanded = ide.TreeText;
				ide.Run("File.CloseSolution");
				expansion = state("expansionState");
			}
			// With the configuration file gone, the .sln section is the only saved state left.
			File.Delete(config);
			keep("SelectionState", selection);
			using(Ide ide = new Ide())
			{
				ide.Run("XUnity.TestStudio.ShowTestHierarchy");
				ide.Run("File.OpenSolution", solution);
				Assert.Equal(expected, ide.TreeText);
				// Importing writes a new configuration file, and closing then removes the old
				// entry from the .sln.
				Assert.True(File.Exists(config));
				ide.Run("File.CloseSolution");
			}
			Assert.DoesNotContain("SelectionState", File.ReadAllText(solution));
			// An expansion kept alone gives a configuration without profiles.
			File.Delete(config);
			keep("ExpansionState", expansion);
			using(Ide ide = new Ide())
			{
				ide.Run("File.OpenSolution", solution);
				Assert.Equal(expanded, ide.TreeText);
			}
		}

		[Fact]
		public void MoreThanThreeTargetsWithTestsLockTheTool()
		{
			string folder = Path.Combine(Path.GetTempPath(), "xunity-trial-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			string solution = "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|Any CPU = Debug|Any CPU\n\tEndGlobalSection\nEndGlobal\n";
			// Counting down while prepending lists Tests1 to Tests4 in order; each project's
			// output is a copy of the example assembly, so every target has tests.
			for(int i = 4; i >= 1; i--)
			{
				TestProject(folder, "Tests" + i);
				solution = "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Tests" + i + "\", \"Tests" + i + "\\Tests" + i + ".csproj\", \"{00000000-0000-0000-0000-00000000000" + i + "}\"\nEndProject\n" + solution;
			}
			File.WriteAllText(Path.Combine(folder, "Trial.sln"), solution);
			using(Ide ide = new Ide())
			using(Dialogs dialogs = new Dialogs())
			{
				ide.Run("File.OpenSolution", Path.Combine(folder, "Trial.sln"));
				Assert.Contains(dialogs.Messages, m => m.StartsWith("This evaluation version of X-Unity Test Studio works with up to 3 test targets"));
				Assert.False(ide.Dte.Commands.Item("XUnity.TestStudio.ShowTestHierarchy", -1).IsAvailable);
				Assert.False(ide.Dte.Commands.Item("XUnity.TestStudio.RunTests", -1).IsAvailable);
				// While locked, running the command throws from Run.
				Assert.Throws<InvalidOperationException>(() => ide.Run("XUnity.TestStudio.RunTests"));

				// Removing one project leaves three targets, which unlocks the hierarchy; RunTests
				// becomes available only after the hierarchy is shown.
				ide.Run("Project.Remove", "Tests4");
				Assert.True(ide.Dte.Commands.Item("XUnity.TestStudio.ShowTestHierarchy", -1).IsAvailable);
				ide.Run("XUnity.TestStudio.ShowTestHierarchy");
				Assert.True(ide.Dte.Commands.Item("XUnity.TestStudio.RunTests", -1).IsAvailable);

				// Adding the fourth project back locks RunTests again.
				ide.Run("File.AddExistingProject", Path.Combine(folder, "Tests4", "Tests4.csproj"));
				Assert.False(ide.Dte.Commands.Item("XUnity.TestStudio.RunTests", -1).IsAvailable);
			}
		}

		[Fact]
		public void OptionsPageShowsAndWritesTheSettingsTheAddInFollows()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				bool shownClearTasks = false;
				// The dialog is answered with OK after the callback reads and changes the check
				// boxes on the options page, which sits in the form's first control.
				using(new Dialogs(DialogResult.OK, form =>
				{
					CheckBox clear = (CheckBox)form.Controls[0].Controls["checkClearTasks"];
					shownClearTasks = clear.Checked;
					clear.Checked = false;
					((CheckBox)form.Controls[0].Controls["checkAppendLog"]).Checked = true;
				}))
				{
					ide.Run("Tools.Options");
				}
				Assert.True(shownClearTasks);

				ide.Run("XUnity.TestStudio.RunTests");
				ide.Run("XUnity.TestStudio.RunTests");
				// With appending on, the second run adds to the log, so there are two "Testing
				// started at" headers.
				Assert.Equal(2, ide.Pane("Test Results").Split('\n').Count(l => l.StartsWith("Testing started at")));
				// With clearing off, tasks build up: four from each of the two runs makes eight.
				Assert.Equal(8, ide.Tasks.Count());
			}
		}
	}
}
