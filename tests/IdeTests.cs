/*
 * Drives the add-in through the Ide helper and checks what a user would see: the commands and
 * toolbar after load, the tree built from the example solution, the property grid for a selected
 * node, editor navigation from the popup menu and from tasks, run output, tasks and status, and
 * load-error dialogs. Each test creates and disposes its own Ide. Tree nodes are reached through
 * ide.Node by their displayed text, so the expected strings depend on how the add-in labels
 * targets, suites and cases.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Gartaro.XUnity.TestStudio;
using Microsoft.Office.Core;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class IdeTests
	{
		public IdeTests()
		{
			// xUnit builds a new instance of this class for each test, so every test starts after
			// Ide.Settings runs with its default arguments; tests that need other settings call it
			// again before creating their Ide.
			Ide.Settings();
		}

		[Fact]
		public void LoadCreatesCommandsAndToolbar()
		{
			using(Ide ide = new Ide())
			{
				// The sequences are compared in order, so the order in which commands are
				// registered is part of what is checked; Uninstall is a command but has no toolbar
				// button.
				Assert.Equal(new[] { "XUnity.TestStudio.ShowTestHierarchy", "XUnity.TestStudio.RunTests", "XUnity.TestStudio.Uninstall" },
					ide.Dte.Commands.Cast<DevEnv.Command>().Select(c => c.Name));
				CommandBar bar = ide.Dte.CommandBars["X-Unity Test Studio"];
				Assert.Equal(new[] { "Show Test Hierarchy", "Run Tests" }, bar.Controls.Cast<CommandBarControl>().Select(c => c.Caption));
				DevEnv.Command run = ide.Dte.Commands.Item("XUnity.TestStudio.RunTests", -1);
				// With no solution open there is nothing to run, so RunTests reports itself
				// unavailable.
				Assert.False(run.IsAvailable);

				ide.OpenExample();
				Assert.True(run.IsAvailable);
				// Unchecking the only target leaves nothing selected, and RunTests becomes
				// unavailable again, so availability follows the checked state of the tree and not
				// only whether a solution is open.
				ide.Node("Calculator.Tests.dll").Checked = false;
				Assert.False(run.IsAvailable);
			}
		}

		[Fact]
		public void OpenedSolutionShowsTestHierarchy()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				Assert.Equal("Test hierarchy built", ide.Dte.StatusBar.Text);
				// The library's output holds no tests and is not kept; the never-built VC++ output is.
				BuildConfigurationTester tester = (BuildConfigurationTester)typeof(Connect).GetField("configTester", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ide.Dte.AddIn.Object);
				// The keys are sorted before the comparison, so only the set of mapped project
				// paths matters, not the dictionary's order.
				Assert.Equal(new[] { "Calculator.Tests\\Calculator.Tests.csproj", "Native\\Native.vcproj" }, ((IDictionary)tester.TestTargetMapping).Keys.Cast<string>().OrderBy(k => k));
				// The tree has one root, so the native project is mapped but adds no node, since
				// its output was never built.
				Assert.Equal(new[] { "Calculator.Tests.dll" }, ide.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
				Assert.Equal(new[] { "ArithmeticSuite", "DivisionSuite", "BrokenSetupSuite" }, ide.Node("Calculator.Tests.dll").Nodes.Cast<TreeNode>().Select(n => n.Text));
				// Case nodes show the test name followed by the developer name in parentheses.
				Assert.Equal(new[] { "Adds two numbers (Ann Smith)", "Adds a negative number (Ann Smith)", "Divides by zero (Bob Jones)" },
					ide.Node("Calculator.Tests.dll", "ArithmeticSuite").Nodes.Cast<TreeNode>().Select(n => n.Text));
			}
		}

		[Fact]
		public void SelectedNodesShowTheirProperties()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				ide.Tree.SelectedNode = ide.Node("Calculator.Tests.dll");
				// The grid gets a different object for each level of the tree: target, suite and
				// case properties.
				TestTargetProperties target = (TestTargetProperties)ide.Dte.Form.PropertyGrid.SelectedObject;
				Assert.Equal("Calculator.Tests", target.ProjectName);
				// Suites counts all three suites, including the one whose setup fails.
				Assert.Equal(3, target.Suites);
				ide.Tree.SelectedNode = ide.Node("Calculator.Tests.dll", "DivisionSuite");
				Assert.Equal(2, ((TestSuiteProperties)ide.Dte.Form.PropertyGrid.SelectedObject).TestCases);
				ide.Tree.SelectedNode = ide.Node("Calculator.Tests.dll", "DivisionSuite", "Divides evenly (Bob Jones)");
				TestCaseProperties testCase = (TestCaseProperties)ide.Dte.Form.PropertyGrid.SelectedObject;
				Assert.Equal("TestDivide", testCase.MethodName);
				Assert.Equal("Calculator.Tests.DivisionSuite", testCase.ClassType);
			}
		}

		[Fact]
		public void PopupNavigateOpensTheSourceOfTheSelectedCase()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				ide.Tree.SelectedNode = ide.Node("Calculator.Tests.dll", "DivisionSuite", "Divides evenly (Bob Jones)");
				// Office command bar controls are indexed from 1, so this executes the popup's
				// first item.
				ide.Dte.CommandBars["TestHierarcyPopup"].Controls[1].Execute();

				DevEnv.Window editor = ide.Dte.Windows.Cast<DevEnv.Window>().Single(w => w.Object is DevEnv.TextWindow);
				Assert.Equal(Path.Combine(Example.Folder, "Calculator.Tests", "ArithmeticSuite.cs"), ((DevEnv.TextWindow)editor.Object).FileName);
				Assert.Equal(45, ((DevEnv.TextSelection)editor.Selection).CurrentLine);
			}
		}

		[Fact]
		public void RunTestsReportsResultsTasksAndStatus()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				// The unchecked case is left out of the run, so its "Test ..." line must be
				// missing from the pane.
				ide.Node("Calculator.Tests.dll", "ArithmeticSuite", "Adds two numbers (Ann Smith)").Checked = false;
				ide.Run("XUnity.TestStudio.RunTests");

				// Lines are compared whole, including the two-space indent of the per-test lines.
				string[] lines = ide.Pane("Test Results").Split('\n');
				Assert.DoesNotContain("  Test Adds two numbers by Ann Smith", lines);
				Assert.Contains("  Test Adds a negative number by Ann Smith", lines);
				Assert.Contains("  Failed: 2 + 3 is not -1", lines);
				Assert.Contains("  Error: System.DivideByZeroException: Attempted to divide by zero.", lines);
				// The summary counts one failure and two errors, while the task list below holds
				// four entries.
				Assert.Contains("Some tests failed: 1 failure(s), 2 error(s).", lines);
				string source = Path.Combine(Example.Folder, "Calculator.Tests", "ArithmeticSuite.cs");
				Assert.Equal(new[] {
					"Adds a negative number (ArithmeticSuite)   Failed: 2 + 3 is not -1|" + source + "|27",
					"Divides by zero (ArithmeticSuite)   Error: System.DivideByZeroException: Attempted to divide by zero.|" + source + "|33",
					"Takes an argument (DivisionSuite)   Critical error: TargetParameterCountException: Number of parameters specified does not match the expected number.|" + source + "|51",
					"Suite BrokenSetupSuite failed to initialize: no database||0" },
					ide.Tasks.Select(t => t.Description + "|" + t.FileName + "|" + t.Line));
				Assert.Equal("Some tests failed", ide.Dte.StatusBar.Text);
			}
		}

		[Fact]
		public void TaskNavigationOpensFileAtLine()
		{
			using(Ide ide = new Ide())
			{
				ide.OpenExample();
				ide.Run("XUnity.TestStudio.RunTests");
				ide.Dte.Form.Navigate(ide.Tasks.First());

				DevEnv.Window editor = ide.Dte.Windows.Cast<DevEnv.Window>().Single(w => w.Object is DevEnv.TextWindow);
				Assert.Equal(Path.Combine(Example.Folder, "Calculator.Tests", "ArithmeticSuite.cs"), ((DevEnv.TextWindow)editor.Object).FileName);
				Assert.Equal(27, ((DevEnv.TextSelection)editor.Selection).CurrentLine);
			}
		}

		[Fact]
		public void LoadErrorsAreReportedOnlyWhenTheSettingSaysSo()
		{
			// The same solution is opened twice, with the setting off and then on, and the
			// expected messages are chosen by display.
			foreach(bool display in new[] { false, true })
			{
				Ide.Settings(displayLoadErrors: display);
				using(Ide ide = new Ide())
				using(Dialogs dialogs = new Dialogs())
				{
					ide.OpenExample();
					// With the setting on there is exactly one dialog, naming the native project's
					// missing Debug output; with it off there is none, although the target is
					// still missing.
					Assert.Equal(display ? new[] { "A test target is missing:\r\n\r\n" + Path.Combine(Example.Folder, "Native", "Debug", "Native.dll") + "\r\n\r\nBuild its project to create it." } : new string[0],
						dialogs.Messages);
				}
			}
		}

		[Fact]
		public void VisualCppTargetIsLookedForInItsOutputDirectory()
		{
			// Eight hex digits of a new GUID give each run its own temporary folder.
			string folder = Path.Combine(Path.GetTempPath(), "xunity-vc-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(Path.Combine(folder, "Native"));
			// Only the Debug OutputDirectory is rewritten, to an absolute folder under the
			// temporary one, so Debug and Release now look for their output in different places.
			File.WriteAllText(Path.Combine(folder, "Native", "Native.vcproj"), File.ReadAllText(Path.Combine(Example.Folder, "Native", "Native.vcproj"))
				.Replace("OutputDirectory=\"Debug\"", "OutputDirectory=\"" + Path.Combine(folder, "out") + "\""));
			File.WriteAllText(Path.Combine(folder, "Native.sln"), "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"Native\", \"Native\\Native.vcproj\", \"{3F1A2B7C-5D4E-4F60-8A9B-0C1D2E3F4A5B}\"\nEndProject\n"
				+ "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|Any CPU = Debug|Any CPU\n\t\tRelease|Any CPU = Release|Any CPU\n\tEndGlobalSection\nEndGlobal\n");
			Ide.Settings(displayLoadErrors: true);
			using(Ide ide = new Ide())
			using(Dialogs dialogs = new Dialogs())
			{
				// Opening in Debug reports the rewritten output folder; switching to Release then
				// reports Native\Release, which was not rewritten.
				ide.Run("File.OpenSolution", Path.Combine(folder, "Native.sln"));
				ide.Run("Build.SolutionConfigurations", "Release");
				// A message reads "heading, blank line, path, …", so splitting on CRLF puts the
				// path at index 2.
				Assert.Equal(new[] { Path.Combine(folder, "out", "Native.dll"), Path.Combine(folder, "Native", "Release", "Native.dll") },
					dialogs.Messages.Select(m => m.Split(new[] { "\r\n" }, StringSplitOptions.None)[2]));
			}
		}
	}
}
