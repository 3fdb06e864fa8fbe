/*
 * Loads the example's built test assembly into a SandBox, gets an AssemblyTestLocator from it, and
 * runs selections with a TestLauncher whose events are recorded as strings in _events. Selections
 * name suites and cases by their GetHashCode values, so one test checks that a second sandbox
 * gives the same codes. Dispose releases the sandbox after each test. The last test uses a
 * TestTarget on a copy of the assembly and counts its loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gartaro.XUnity.Runtime;
using Gartaro.XUnity.TestStudio;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class RuntimeTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own sandbox and event
		/// list.
		/// </summary>
		private readonly SandBox _sandBox = new SandBox(Example.TestAssembly, "Debug_Calculator.Tests", "X-Unity Test Studio");
		private readonly AssemblyTestLocator _locator;
		private readonly List<string> _events = new List<string>();

		public RuntimeTests()
		{
			_locator = _sandBox.InstantiateLocator(new Version(1, 3, 0, 1));
		}

		public void Dispose()
		{
			_sandBox.Dispose();
		}

		/// <summary>
		/// Each launcher event appends one line; the exact sequences asserted below depend on these
		/// formats.
		/// </summary>
		private TestLauncher Launcher()
		{
			TestLauncher launcher = new TestLauncher();
			launcher.TestLocator = _locator;
			launcher.SuiteInitializing += name => _events.Add("init " + name);
			// The suite whose setup fails yields "initialized BrokenSetupSuite failed no
			// database", because its error is not critical.
			launcher.SuiteInitialized += e => _events.Add("initialized " + e.SuiteName + " " + (e.Succeeded ? "ok" : (e.CriticalError ? "critical " : "failed ") + e.ExceptionRaised.Message));
			launcher.SuiteExecuting += name => _events.Add("executing " + name);
			launcher.TestRunning += e => _events.Add("running " + e.TestName + " by " + e.DeveloperName);
			launcher.TestRanOK += e => _events.Add("ok");
			launcher.TestFailed += e => _events.Add("failed " + e.RaisedException.Message);
			launcher.TestRaisedError += e => _events.Add("error " + e.RaisedExceptionTypeName + " in " + e.SuiteClassTypeName + "." + e.TestMethodName);
			launcher.TestRaisedCriticalError += e => _events.Add("critical " + e.RaisedException.GetType().Name);
			launcher.TestTraceOutput += message => _events.Add("trace " + message);
			launcher.SuiteDeinitializing += name => _events.Add("deinit " + name);
			launcher.SuiteDeinitialized += e => _events.Add("deinitialized " + e.SuiteName + " " + e.Succeeded);
			return launcher;
		}

		/// <summary>
		/// A selection maps each suite's hash code to the hash codes of its cases; the list's
		/// capacity is the suite's case count.
		/// </summary>
		private static TestSelection SelectAll(AssemblyTestLocator locator)
		{
			TestSelection selection = new TestSelection();
			foreach(TestSuiteInstance suite in locator.TestSuites)
			{
				SelectedTestCases cases = new SelectedTestCases(suite.Tests.Count);
				foreach(TestInstance test in suite.Tests)
				{
					cases.Add(test.GetHashCode());
				}
				selection.Add(suite.GetHashCode(), cases);
			}
			return selection;
		}

		[Fact]
		public void LocatesSuitesAndRunsSelectionInSandbox()
		{
			Assert.Equal(new[] { "ArithmeticSuite", "DivisionSuite", "BrokenSetupSuite" },
				_locator.TestSuites.Cast<TestSuiteInstance>().Select(s => s.Name));
			TestSuiteInstance arithmetic = _locator.TestSuites.Cast<TestSuiteInstance>().First();
			Assert.Equal("Calculator.Tests.ArithmeticSuite", arithmetic.UnderlyingClassTypeName);
			Assert.Equal(new[] { "Adds two numbers/Ann Smith/TestAdd", "Adds a negative number/Ann Smith/TestAddNegative", "Divides by zero/Bob Jones/TestDivideByZero" },
				arithmetic.Tests.Cast<TestInstance>().Select(t => t.TestName + "/" + t.DeveloperName + "/" + t.UnderlyingMethodName));

			Launcher().RunSelected(SelectAll(_locator));

			// Each suite runs init, initialized, executing, its cases, then deinit and
			// deinitialized; the suite whose setup fails stops after initialized, with no
			// executing or deinit lines. The trace line comes between "running" and "ok".
			Assert.Equal(new[] {
				"init ArithmeticSuite", "initialized ArithmeticSuite ok", "executing ArithmeticSuite",
				"running Adds two numbers by Ann Smith", "trace adding 2 and 3", "ok",
				"running Adds a negative number by Ann Smith", "failed 2 + 3 is not -1",
				"running Divides by zero by Bob Jones", "error System.DivideByZeroException in Calculator.Tests.ArithmeticSuite.TestDivideByZero",
				"deinit ArithmeticSuite", "deinitialized ArithmeticSuite True",
				"init DivisionSuite", "initialized DivisionSuite ok", "executing DivisionSuite",
				"running Divides evenly by Bob Jones", "ok",
				"running Takes an argument by Bob Jones", "critical TargetParameterCountException",
				"deinit DivisionSuite", "deinitialized DivisionSuite True",
				"init BrokenSetupSuite", "initialized BrokenSetupSuite failed no database" }, _events);
			// The example assembly must not be loaded into the test's own AppDomain, only into the
			// sandbox.
			Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "Calculator.Tests");
		}

		[Fact]
		public void UnselectedTestsAndSuitesDoNotRun()
		{
			TestSelection selection = SelectAll(_locator);
			TestSuiteInstance arithmetic = _locator.TestSuites.Cast<TestSuiteInstance>().First();
			// The selection holds only the first case of the first suite; the other suites are not
			// in it at all.
			SelectedTestCases onlyAdd = new SelectedTestCases(1);
			onlyAdd.Add(arithmetic.Tests.Cast<TestInstance>().First().GetHashCode());
			TestSelection partial = new TestSelection();
			partial.Add(arithmetic.GetHashCode(), onlyAdd);

			Launcher().RunSelected(partial);

			Assert.Equal(1, _events.Count(e => e.StartsWith("running ")));
			Assert.DoesNotContain(_events, e => e.Contains("DivisionSuite") || e.Contains("BrokenSetupSuite"));
		}

		[Fact]
		public void HashCodesSurviveReload()
		{
			using(SandBox other = new SandBox(Example.TestAssembly, "Reloaded", "X-Unity Test Studio"))
			{
				AssemblyTestLocator reloaded = other.InstantiateLocator(new Version(1, 3, 0, 1));
				// Suite:case code pairs are compared in order, so both the codes and the order of
				// discovery must match.
				Assert.Equal(
					_locator.TestSuites.Cast<TestSuiteInstance>().SelectMany(s => s.Tests.Cast<TestInstance>().Select(t => s.GetHashCode() + ":" + t.GetHashCode())),
					reloaded.TestSuites.Cast<TestSuiteInstance>().SelectMany(s => s.Tests.Cast<TestInstance>().Select(t => s.GetHashCode() + ":" + t.GetHashCode())));
			}
		}

		[Fact]
		public void TargetIsReloadedOnlyWhenRebuilt()
		{
			string folder = Path.Combine(Path.GetTempPath(), "xunity-target-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(folder);
			// Every dll next to the assembly is copied, so the copy can load from a folder whose
			// file times the test may change.
			foreach(string file in Directory.GetFiles(Path.GetDirectoryName(Example.TestAssembly), "*.dll"))
			{
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			}
			string path = Path.Combine(folder, "Calculator.Tests.dll");
			using(TestTarget target = new TestTarget(path, "Calculator.Tests", "Calculator.Tests.csproj", "Debug"))
			{
				int loads = 0;
				target.OnTargetLoaded += loaded => loads++;
				target.Load();
				// The file has not changed since Load, so ReloadIfOutdated does not load again and
				// the count stays 1.
				target.ReloadIfOutdated();
				Assert.Equal(1, loads);
				// Moving the last write time a minute ahead makes the file look rebuilt, so the
				// next ReloadIfOutdated loads it a second time.
				File.SetLastWriteTime(path, DateTime.Now.AddMinutes(1));
				target.ReloadIfOutdated();
				Assert.Equal(2, loads);
				Assert.Equal(3, target.ContainedTests.TestSuites.Count);
			}
		}
	}
}
