/*
 * Carries test progress from the sandbox back to the caller's domain. The caller sets TestLocator
 * and calls RunSelected; the locator runs the chosen tests in its own domain and calls the On
 * methods through a proxy to this object, and each On method raises the matching event here. For
 * each selected suite the locator calls SuiteInitializing, then SuiteInitialized, and only when
 * that succeeded SuiteExecuting, one TestRunning and one outcome per selected test, then
 * SuiteDeinitializing and SuiteDeinitialized, with trace output possible in between. Event
 * arguments are serializable and copied across the boundary, so their exceptions are made portable
 * first.
 */
using System;

namespace Gartaro.XUnity.Runtime
{
	/// <summary>
	/// Runs a selection of the tests of a locator inside the locator's sandbox and raises, in the
	/// caller's domain, an event for each step.
	/// </summary>
	public class TestLauncher : MarshalByRefObject
	{
		#region Delegates
		/// <summary>
		/// Each event has a delegate type of its own, taking either a bare suite name or one of the
		/// argument classes below.
		/// </summary>
		public delegate void SuiteInitializingDelegate(string suiteName);
		public delegate void SuiteInitializedDelegate(SuiteInitalizationEventArgs e);
		public delegate void SuiteDeinitializingDelegate(string suiteName);
		public delegate void SuiteDeinitializedDelegate(SuiteInitalizationEventArgs e);
		public delegate void SuiteExecutingDelegate(string suiteName);
		public delegate void TestRunningDelegate(TestRunningEventArgs e);
		public delegate void TestRanOKDelegate(TestRanEventArgs e);
		public delegate void TestFailedDelegate(TestRanEventArgs e);
		public delegate void TestRaisedErrorDelegate(TestRanEventArgs e);
		public delegate void TestRaisedCriticalErrorDelegate(TestRanEventArgs e);
		public delegate void TestTraceDelegate(string message);
		#endregion

		#region Events
		public event SuiteInitializingDelegate SuiteInitializing;
		public event SuiteInitializedDelegate SuiteInitialized;
		public event SuiteDeinitializingDelegate SuiteDeinitializing;
		public event SuiteDeinitializedDelegate SuiteDeinitialized;
		public event SuiteExecutingDelegate SuiteExecuting;
		public event TestRunningDelegate TestRunning;
		public event TestRanOKDelegate TestRanOK;
		public event TestFailedDelegate TestFailed;
		public event TestRaisedErrorDelegate TestRaisedError;
		public event TestRaisedCriticalErrorDelegate TestRaisedCriticalError;
		public event TestTraceDelegate TestTraceOutput;
		#endregion

		/// <summary>
		/// Proxy to the locator created in the sandbox; it must be set before RunSelected is
		/// called.
		/// </summary>
		private AssemblyTestLocator _locator;

		public AssemblyTestLocator TestLocator
		{
			get { return _locator; }
			set { _locator = value; }
		}

		/// <summary>
		/// The tests run in the locator's sandbox, which calls back the methods below.
		/// </summary>
		public void RunSelected(TestSelection selection)
		{
			// Returns only when the locator has run every selected suite, since each callback is a
			// synchronous call back into this domain.
			_locator.Run(selection, this);
		}

		/// <summary>
		/// A null lease keeps this object alive as long as the sandbox holds its proxy, however
		/// long the tests take.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Called back from the sandbox
		/// <summary>
		/// Each method raises its event only when a handler is attached, so with no subscribers a
		/// callback does nothing and does not throw.
		/// </summary>
		public void OnSuiteInitializing(string suiteName) { if(null != SuiteInitializing) SuiteInitializing(suiteName); }
		public void OnSuiteInitialized(SuiteInitalizationEventArgs e) { if(null != SuiteInitialized) SuiteInitialized(e); }
		public void OnSuiteDeinitializing(string suiteName) { if(null != SuiteDeinitializing) SuiteDeinitializing(suiteName); }
		public void OnSuiteDeinitialized(SuiteInitalizationEventArgs e) { if(null != SuiteDeinitialized) SuiteDeinitialized(e); }
		public void OnSuiteExecuting(string suiteName) { if(null != SuiteExecuting) SuiteExecuting(suiteName); }
		public void OnTestRunning(TestRunningEventArgs e) { if(null != TestRunning) TestRunning(e); }
		public void OnTestRanOK(TestRanEventArgs e) { if(null != TestRanOK) TestRanOK(e); }
		public void OnTestFailed(TestRanEventArgs e) { if(null != TestFailed) TestFailed(e); }
		public void OnTestRaisedError(TestRanEventArgs e) { if(null != TestRaisedError) TestRaisedError(e); }
		public void OnTestRaisedCriticalError(TestRanEventArgs e) { if(null != TestRaisedCriticalError) TestRaisedCriticalError(e); }
		public void OnTestTraceOutput(string message) { if(null != TestTraceOutput) TestTraceOutput(message); }
		#endregion

		/// <summary>
		/// An exception of the test's domain, in a type that the caller's domain can load.
		/// </summary>
		private static Exception Portable(Exception e)
		{
			// Core library exceptions with no inner exception pass unchanged; anything else
			// becomes a plain Exception with the same message, because its type or its inner
			// exception's type may live in an assembly the caller's domain cannot load. For
			// example an InvalidOperationException passes as it is, while an
			// AssertionFailedException of the kit becomes an Exception, losing its type and stack
			// trace.
			if(null == e || (e.GetType().Assembly == typeof(object).Assembly && null == e.InnerException))
			{
				return e;
			}
			return new Exception(e.Message);
		}

		#region Event arguments
		[Serializable]
		public class SuiteInitalizationEventArgs : EventArgs
		{
			private string _suiteName;
			private bool _criticalError;
			private Exception _exception;

			/// <summary>
			/// Success: no exception, so Succeeded is true and CriticalError false.
			/// </summary>
			public SuiteInitalizationEventArgs(string suiteName)
			{
				_suiteName = suiteName;
			}

			/// <summary>
			/// The locator passes true for criticalError when the suite object could not be
			/// created, and false when Initialize or Deinitialize threw.
			/// </summary>
			public SuiteInitalizationEventArgs(string suiteName, bool criticalError, Exception exception)
			{
				_suiteName = suiteName;
				_criticalError = criticalError;
				_exception = Portable(exception);
			}

			public string SuiteName { get { return _suiteName; } }
			/// <summary>
			/// Derived from the exception alone, so a null exception reads as success whatever
			/// criticalError says.
			/// </summary>
			public bool Succeeded { get { return null == _exception; } }
			public bool CriticalError { get { return _criticalError; } }
			public Exception ExceptionRaised { get { return _exception; } }
		}

		[Serializable]
		public class TestRunningEventArgs : EventArgs
		{
			private string _testName;
			private string _developerName;

			public TestRunningEventArgs(string testName, string developerName)
			{
				_testName = testName;
				_developerName = developerName;
			}

			public string TestName { get { return _testName; } }
			public string DeveloperName { get { return _developerName; } }
		}

		[Serializable]
		public class TestRanEventArgs : EventArgs
		{
			private string _suiteName;
			private string _suiteClassTypeName;
			private string _testName;
			private string _testMethodName;
			private Exception _exception;
			private string _exceptionTypeName;

			public TestRanEventArgs(TestSuiteInstance suite, TestInstance test, Exception exception)
			{
				_suiteName = suite.Name;
				_suiteClassTypeName = suite.UnderlyingClassTypeName;
				_testName = test.TestName;
				_testMethodName = test.UnderlyingMethodName;
				_exception = Portable(exception);
				// Taken from the original exception before Portable may replace it, so the real
				// type name survives even when RaisedException is a plain Exception; it is an
				// empty string when the test ran OK.
				_exceptionTypeName = null == exception ? string.Empty : exception.GetType().FullName;
			}

			public string SuiteName { get { return _suiteName; } }
			public string SuiteClassTypeName { get { return _suiteClassTypeName; } }
			public string TestName { get { return _testName; } }
			public string TestMethodName { get { return _testMethodName; } }
			public Exception RaisedException { get { return _exception; } }
			public string RaisedExceptionTypeName { get { return _exceptionTypeName; } }
		}
		#endregion
	}
}
