using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Gartaro.XUnity.UnitTestDevelopmentKit;

namespace Gartaro.XUnity.Runtime
{
	/// <summary>
	/// Lives in the sandbox: loads the test target there, finds its suites and tests, and runs a
	/// selection of them for a launcher.
	/// </summary>
	public class AssemblyTestLocator : MarshalByRefObject
	{
		private Assembly _target;
		private TestSuiteCollection _suites;

		public AssemblyTestLocator(string path)
		{
			// The runtime is loaded from its own folder, so requests by name for it (from calls of
			// the IDE) are answered with the loaded copy.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveLoadedAssembly);

			_target = Assembly.LoadFrom(path);
			_suites = new TestSuiteCollection();
			FindSuites();
		}

		/// <summary>
		/// Kept apart from the constructor, so that the kit is needed only once the target loaded.
		/// </summary>
		private void FindSuites()
		{
			foreach(Type type in _target.GetTypes())
			{
				// A suite is a public concrete TestSuite that can be built without arguments.
				if(type.IsPublic && !type.IsAbstract && type.IsSubclassOf(typeof(TestSuite))
					&& null != type.GetConstructor(Type.EmptyTypes))
				{
					_suites.Add(new TestSuiteInstance(type));
				}
			}
		}

		/// <summary>
		/// An assembly already loaded, or else one beside the runtime (the kit, for a target
		/// that does not hold it).
		/// </summary>
		private static Assembly ResolveLoadedAssembly(object sender, ResolveEventArgs args)
		{
			foreach(Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
			{
				if(loaded.FullName == args.Name)
				{
					return loaded;
				}
			}
			string runtime = new Uri(typeof(AssemblyTestLocator).Assembly.CodeBase).LocalPath;
			string beside = Path.Combine(Path.GetDirectoryName(runtime), new AssemblyName(args.Name).Name + ".dll");
			return File.Exists(beside) ? Assembly.LoadFrom(beside) : null;
		}

		public TestSuiteCollection TestSuites
		{
			get { return _suites; }
		}

		/// <summary>
		/// Runs the selected suites and tests in the locator's order, reporting to the launcher.
		/// </summary>
		public void Run(TestSelection selection, TestLauncher launcher)
		{
			foreach(TestSuiteInstance suite in _suites)
			{
				if(selection.Contains(suite.GetHashCode()))
				{
					RunSuite(suite, selection[suite.GetHashCode()], launcher);
				}
			}
		}

		private void RunSuite(TestSuiteInstance suite, SelectedTestCases selected, TestLauncher launcher)
		{
			Type type = _target.GetType(suite.UnderlyingClassTypeName);
			TestSuite instance;

			launcher.OnSuiteInitializing(suite.Name);
			try
			{
				instance = (TestSuite)Activator.CreateInstance(type);
			}
			catch(TargetInvocationException e)
			{
				launcher.OnSuiteInitialized(new TestLauncher.SuiteInitalizationEventArgs(suite.Name, true, e.InnerException));
				return;
			}
			catch(Exception e)
			{
				launcher.OnSuiteInitialized(new TestLauncher.SuiteInitalizationEventArgs(suite.Name, true, e));
				return;
			}
			instance.TraceMessage += new TraceDelegate(launcher.OnTestTraceOutput);

			TestLauncher.SuiteInitalizationEventArgs initialized = Outcome(suite.Name, new MethodInvoker(instance.Initialize));
			launcher.OnSuiteInitialized(initialized);
			if(!initialized.Succeeded)
			{
				return;
			}

			launcher.OnSuiteExecuting(suite.Name);
			foreach(TestInstance test in suite.Tests)
			{
				if(selected.Contains(test.GetHashCode()))
				{
					RunTest(instance, suite, test, launcher);
				}
			}

			launcher.OnSuiteDeinitializing(suite.Name);
			launcher.OnSuiteDeinitialized(Outcome(suite.Name, new MethodInvoker(instance.Deinitialize)));
		}

		private delegate void MethodInvoker();

		/// <summary>
		/// Runs a suite's initialization or deinitialization; what it throws is a failure.
		/// </summary>
		private static TestLauncher.SuiteInitalizationEventArgs Outcome(string suiteName, MethodInvoker step)
		{
			try
			{
				step();
			}
			catch(Exception e)
			{
				return new TestLauncher.SuiteInitalizationEventArgs(suiteName, false, e);
			}
			return new TestLauncher.SuiteInitalizationEventArgs(suiteName);
		}

		private void RunTest(TestSuite instance, TestSuiteInstance suite, TestInstance test, TestLauncher launcher)
		{
			launcher.OnTestRunning(new TestLauncher.TestRunningEventArgs(test.TestName, test.DeveloperName));
			try
			{
				instance.GetType().GetMethod(test.UnderlyingMethodName).Invoke(instance, null);
			}
			catch(TargetInvocationException e)
			{
				// The test itself threw: a failed assertion is a failure, anything else an error.
				if(e.InnerException is AssertionFailedException)
				{
					launcher.OnTestFailed(new TestLauncher.TestRanEventArgs(suite, test, e.InnerException));
				}
				else
				{
					launcher.OnTestRaisedError(new TestLauncher.TestRanEventArgs(suite, test, e.InnerException));
				}
				return;
			}
			catch(Exception e)
			{
				// The test could not be run at all.
				launcher.OnTestRaisedCriticalError(new TestLauncher.TestRanEventArgs(suite, test, e));
				return;
			}
			launcher.OnTestRanOK(new TestLauncher.TestRanEventArgs(suite, test, null));
		}

		/// <summary>
		/// The locator lives as long as its sandbox.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// The hash code of a suite or test is taken from its names, so it is the same after a
		/// reload and in a later run of the program.
		/// </summary>
		internal static int HashName(string name)
		{
			int hash = 5381;
			foreach(char c in name)
			{
				hash = unchecked(hash * 33 + c);
			}
			return hash;
		}
	}

	/// <summary>
	/// A test suite found in the target: a class deriving TestSuite.
	/// </summary>
	[Serializable]
	public class TestSuiteInstance
	{
		private string _name;
		private string _typeName;
		private TestCollection _tests;

		internal TestSuiteInstance(Type type)
		{
			_name = type.Name;
			_typeName = type.FullName;
			_tests = new TestCollection();
			foreach(MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				TestAttribute attribute = (TestAttribute)Attribute.GetCustomAttribute(method, typeof(TestAttribute));
				if(null != attribute)
				{
					_tests.Add(new TestInstance(_typeName, method.Name, attribute));
				}
			}
		}

		public string Name { get { return _name; } }
		public string UnderlyingClassTypeName { get { return _typeName; } }
		public TestCollection Tests { get { return _tests; } }

		public override int GetHashCode()
		{
			return AssemblyTestLocator.HashName(_typeName);
		}
	}

	/// <summary>
	/// A test case: a method of a suite marked with the Test attribute.
	/// </summary>
	[Serializable]
	public class TestInstance
	{
		private string _testName;
		private string _developerName;
		private string _methodName;
		private int _hashCode;

		internal TestInstance(string suiteTypeName, string methodName, TestAttribute attribute)
		{
			_testName = attribute.TestName;
			_developerName = attribute.DeveloperName;
			_methodName = methodName;
			_hashCode = AssemblyTestLocator.HashName(suiteTypeName + "." + methodName);
		}

		public string TestName { get { return _testName; } }
		public string DeveloperName { get { return _developerName; } }
		public string UnderlyingMethodName { get { return _methodName; } }

		public override int GetHashCode()
		{
			return _hashCode;
		}
	}

	/// <summary>
	/// Items in the order they were found, looked up by their hash codes.
	/// </summary>
	[Serializable]
	public abstract class HashedCollection : IEnumerable
	{
		private ArrayList _items = new ArrayList();
		private Hashtable _byHashCode = new Hashtable();

		internal void Add(object item)
		{
			_items.Add(item);
			_byHashCode[item.GetHashCode()] = item;
		}

		public int Count { get { return _items.Count; } }

		public bool Contains(int hashCode)
		{
			return _byHashCode.Contains(hashCode);
		}

		protected object Find(int hashCode)
		{
			return _byHashCode[hashCode];
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	[Serializable]
	public class TestSuiteCollection : HashedCollection
	{
		public TestSuiteInstance GetByHashCode(int hashCode)
		{
			return (TestSuiteInstance)Find(hashCode);
		}
	}

	[Serializable]
	public class TestCollection : HashedCollection
	{
		public TestInstance this[int hashCode]
		{
			get { return (TestInstance)Find(hashCode); }
		}
	}
}
