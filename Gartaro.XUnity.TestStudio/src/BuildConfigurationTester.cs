/*
 * Keeps a map from each solution project to the test targets it builds for the active
 * configuration, and runs selected tests from those targets while reporting through events. The
 * public reload, refresh and unload entry points all pass through ApplyActionToSolutionProjects,
 * which wraps each EnvDTE project in an adapter, hands it to one per-project action, and then
 * recomputes whether any loaded target holds suites. RunTests attaches its handlers to a fresh
 * TestLauncher, resets the static tallies and runs each selected target in map order. The handlers
 * turn launcher callbacks into localized output lines and task entries. Message texts are read
 * from resources into static caches when an instance is constructed.
 */
using System;
using System.Collections;
using EnvDTE;
using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio {
  /// <summary>
  /// This structure is used for encapsulating string resource keys to be read out from
  /// the UIResources.resx file.
  /// </summary>
  internal struct GlobalStrings {
    /// <summary>
    /// Base name handed to ResourceManager together with the executing assembly, so it has to match
    /// the embedded resource name or the string lookups in PopulateStringCaches cannot find
    /// anything.
    /// </summary>
    public static readonly string ResourceName = "Gartaro.XUnity.TestStudio.UIResources";
  }

	/// <summary>
	/// This is the main engine of the TestStudio. This is the engine behind all of the
  /// testing and retesting infrastructure. It builds a map between a test project and its
  /// outputs, and that's the main admin object to rebuild or run a test from.
	/// </summary>
	public class BuildConfigurationTester
	{

    // Structure to house all of the resource strings we need to read in for this engine
    private struct ResourceStrings {
      /// <summary>
      /// Resource keys only; each one is copied into a cache field by PopulateStringCaches, so a
      /// new message needs a key here, a cache field and an assignment there.
      /// </summary>
      public static readonly string AllTestsPassed          = "strOutAllTestsPassed";
      public static readonly string NoTestsExecuted         = "strOutNoTestsExecuted";
      public static readonly string SomeTestsFailed         = "strOutSomeTestsFailed";
      public static readonly string TestingStarted          = "strOutTestingStarted";
      public static readonly string TestingFinished         = "strOutTestingFinished";
      public static readonly string TimeElapsed             = "strOutTimeElapsed";
      public static readonly string SuiteInitializing       = "strOutSuiteInitializing";
      public static readonly string SuiteDone               = "strOutSuiteDone";
      public static readonly string SuiteExecuting          = "strOutSuiteExecuting";
      public static readonly string SuiteFailed             = "strOutSuiteFailed";
      public static readonly string SuiteInitFailedTask     = "strTskSuiteInitFailed";
      public static readonly string SuiteUninitFailedTask   = "strTskSuiteUninitFailed";
      public static readonly string SuiteCriticalErr        = "strOutSuiteCriticalError";
      public static readonly string SuiteInitCriticalErrTask   = "strTskSuiteInitCriticalError";
      public static readonly string SuiteUninitCriticalErrTask = "strTskSuiteUninitCriticalError";
      public static readonly string SuiteUninitializing     = "strOutSuiteUninitializing";
      public static readonly string TestExecuting          = "strOutTestRunning";
      public static readonly string TestRanOK               = "strOutTestRanOK";
      public static readonly string TestFailure             = "strOutTestFailure";
      public static readonly string TestError               = "strOutTestError";
      public static readonly string TestCriticalError       = "strOutTestCriticalError";
      public static readonly string TestTrace               = "strOutTestTrace";
    }

    // Structure to cache strings we would most probably need
    private struct OutputMessageCache {
      // Outputs
      public static string AllTestsPassed;
      /// <summary>
      /// The fields are static, so every instance shares them and each constructor call overwrites
      /// them with fresh lookups.
      /// </summary>
      public static string NoTestsExecuted;
      public static string SomeTestsFailed;
      public static string TestingStarted;
      public static string TestingFinished;
      public static string TimeElapsed;

      /// <summary>
      /// SuiteFailed and SuiteCriticalError are formatted with the exception message as {0}, and
      /// SuiteExecuting with the suite name as {0}.
      /// </summary>
      public static string SuiteInitializing;
      public static string SuiteDone;
      public static string SuiteExecuting;
      public static string SuiteFailed;
      public static string SuiteCriticalError;
      public static string SuiteUninitializing;

      /// <summary>
      /// TestExecuting is formatted with test name and developer name, TestFailure with the
      /// exception message, TestError and TestCriticalError with exception type name then message,
      /// and TestTrace with the trace text.
      /// </summary>
      public static string TestExecuting;
      public static string TestRanOK;
      public static string TestFailure;
      public static string TestError;
      public static string TestCriticalError;
      public static string TestTrace;
    }

    // Structure to cache string used for task descriptions. We have to have
    // this seperate since Task descriptions can only be single lined.
    private struct TaskDescriptionCache {
      /// <summary>
      /// Formatted by SuiteInitHandlerBase with the suite name as {0} and the exception message as
      /// {1}.
      /// </summary>
      public static string SuiteInitFailed;
      public static string SuiteInitCriticalError;
      public static string SuiteUninitFailed;
      public static string SuiteUninitCriticalError;
    }

    /// <summary>
    /// Task text for a failing test: test name, suite name in parentheses, then the already
    /// formatted message, for example "Add (MathSuite) " followed by the failure text.
    /// </summary>
    private const string TaskDescriptionFormat = "{0} ({1}) {2}";
    /// <summary>
    /// Written before and after the overall pass or fail line at the end of RunTests.
    /// </summary>
    private const string OverallResultSeparator = "-------------------------------------------------------------------------------\n";

    // Engine Objects
    private EnvDTE._DTE _DTEInstance;
		/// <summary>
		/// Keyed by project UniqueName; each value is the TestTargetCollection built for that
		/// project.
		/// </summary>
		private ProjectTargetsMapping _mapping;
    /// <summary>
    /// Set only by UpdateHierarchyAvailability and ClearAll; true once some loaded target holds at
    /// least one suite.
    /// </summary>
    private bool _hierarchyAvailable;
    private System.Resources.ResourceManager _resManager;
    /// <summary>
    /// Used as the configuration name given to new targets when the solution has no active
    /// configuration.
    /// </summary>
    private const string UnknownConfigurationName = "_Unknown";
    
    // Output Event Handlers
		public event HierarchyScanningFailureDelegate OnHierarchyScanningFailed;
		/// <summary>
		/// TestExecutionMessage receives each output line; TestExecutionTask receives description,
		/// category, file name and line, where suite problems pass an empty file and -1 and failed
		/// tests pass 0 when their method cannot be located.
		/// </summary>
		public event OutputMessageDelegate            TestExecutionMessage;
		public event TaskAdditionDelegate             TestExecutionTask;
    /// <summary>
    /// OnTestExecutionProgress gets the count of targets run so far; OnProjectsActionProgress gets
    /// the count of projects handled so far, skipped ones included.
    /// </summary>
    public event ProgressDelegate                 OnTestExecutionProgress;
    public event ProgressDelegate                 OnProjectsActionProgress;

    // Talley variables
    protected static int _totalErrors = 0;
    /// <summary>
    /// Static, so shared across instances; RunTests zeroes them at its start and the test handlers
    /// increment them while the launcher runs.
    /// </summary>
    protected static int _totalFailures = 0;
    protected static int _testsExecuted = 0;
    
    // Other internal variables
    TestTarget _targetBeingTested;
    
		/// <summary>
		/// The string caches are filled here, so the resources have to be present before any
		/// instance can be built.
		/// </summary>
		public BuildConfigurationTester(EnvDTE._DTE DTEInstance)
		{
			_DTEInstance = DTEInstance;
			_mapping = new ProjectTargetsMapping();
			_hierarchyAvailable = false;
      _resManager = new System.Resources.ResourceManager(GlobalStrings.ResourceName, System.Reflection.Assembly.GetExecutingAssembly());
      PopulateStringCaches();
      _targetBeingTested = null;
		}

    /// <summary>
    /// GetString with a key alone looks up the current UI culture, so the cached texts reflect the
    /// culture in effect when the last instance was constructed.
    /// </summary>
    private void PopulateStringCaches() {
      OutputMessageCache.AllTestsPassed    = _resManager.GetString(ResourceStrings.AllTestsPassed); 
      OutputMessageCache.NoTestsExecuted   = _resManager.GetString(ResourceStrings.NoTestsExecuted);
      OutputMessageCache.SomeTestsFailed   = _resManager.GetString(ResourceStrings.SomeTestsFailed);
      OutputMessageCache.TestingStarted    = _resManager.GetString(ResourceStrings.TestingStarted);
      OutputMessageCache.TestingFinished   = _resManager.GetString(ResourceStrings.TestingFinished);
      OutputMessageCache.TimeElapsed       = _resManager.GetString(ResourceStrings.TimeElapsed);
      OutputMessageCache.SuiteInitializing = _resManager.GetString(ResourceStrings.SuiteInitializing);
      OutputMessageCache.SuiteDone         = _resManager.GetString(ResourceStrings.SuiteDone);
      OutputMessageCache.SuiteExecuting    = _resManager.GetString(ResourceStrings.SuiteExecuting);
      OutputMessageCache.SuiteFailed       = _resManager.GetString(ResourceStrings.SuiteFailed);
      OutputMessageCache.SuiteCriticalError = _resManager.GetString(ResourceStrings.SuiteCriticalErr);
      OutputMessageCache.SuiteUninitializing = _resManager.GetString(ResourceStrings.SuiteUninitializing);
      OutputMessageCache.TestExecuting     = _resManager.GetString(ResourceStrings.TestExecuting);
      OutputMessageCache.TestRanOK         = _resManager.GetString(ResourceStrings.TestRanOK);
      OutputMessageCache.TestFailure       = _resManager.GetString(ResourceStrings.TestFailure);
      OutputMessageCache.TestError         = _resManager.GetString(ResourceStrings.TestError);
      OutputMessageCache.TestCriticalError = _resManager.GetString(ResourceStrings.TestCriticalError);
      OutputMessageCache.TestTrace         = _resManager.GetString(ResourceStrings.TestTrace);
      TaskDescriptionCache.SuiteInitFailed = _resManager.GetString(ResourceStrings.SuiteInitFailedTask);
      TaskDescriptionCache.SuiteInitCriticalError   = _resManager.GetString(ResourceStrings.SuiteInitCriticalErrTask);
      TaskDescriptionCache.SuiteUninitFailed        = _resManager.GetString(ResourceStrings.SuiteUninitFailedTask);
      TaskDescriptionCache.SuiteUninitCriticalError = _resManager.GetString(ResourceStrings.SuiteUninitCriticalErrTask);
    }

    // returns the mapping between projects and their test targets
    public ProjectTargetsMapping TestTargetMapping {
      // Returns the live map, so changes made through it affect this engine directly.
      get { return _mapping; }
    }

    public bool TestHierarchyAvailable {
      get { return _hierarchyAvailable; }
    }

    /// <summary>
    /// Empties the map and marks the hierarchy unavailable; what happens to the removed targets
    /// depends on ProjectTargetsMapping.Clear.
    /// </summary>
    public void ClearAll() {
      _mapping.Clear();
      _hierarchyAvailable = false;
    }

    /// <summary>
    /// Starts from false and returns at the first qualifying target, so an empty map or a map of
    /// only unloaded targets leaves it false.
    /// </summary>
    private void UpdateHierarchyAvailability() {
      _hierarchyAvailable = false;
      
      IDictionaryEnumerator e = _mapping.GetEnumerator();
      while ( e.MoveNext() ) {
        TestTargetCollection testTargetsCollection = (TestTargetCollection)e.Value;
        foreach ( TestTarget testTarget in testTargetsCollection ) {
          // Targets kept unloaded after a failed load stay in the map but never count here.
          if ( testTarget.Loaded && testTarget.ContainedTests.TestSuites.Count > 0 ) {
            _hierarchyAvailable = true;
            return;
          }
        }
      }
    }
    
    /// <summary>
    /// Builds the target collection for one project. It loads each target file and keeps in the map
    /// the collection of the targets that hold tests or failed to load, the latter unloaded. A
    /// project with none of them adds no map entry. Calling this twice for the same unique name
    /// depends on how ProjectTargetsMapping.Add treats duplicates.
    /// </summary>
    private void AddProjectTestTargets(IProjectAdapter projectAdapter, string configName) {      
      // A project without target files contributes nothing and leaves the map untouched.
      if ( projectAdapter.TargetFiles.Length > 0 ) {
        TestTargetCollection testTargetsCollection = new TestTargetCollection();
        for ( int i = 0; i < projectAdapter.TargetFiles.Length; ++i ) {
          TestTarget target = new TestTarget(projectAdapter.GetTargetPath(i), projectAdapter.Name,
            projectAdapter.UniqueName, configName);
          // The target is added before Load, so a target that throws during loading stays in the
          // collection, only unloaded, and a later build reloads it.
          testTargetsCollection.Add(target);
          try {
            target.Load();
            // A target that loads but has no test container or no suites is unloaded and dropped
            // again; RemoveAt at Count - 1 is correct because this target was the last one
            // appended.
            if ( target.ContainedTests == null
                || target.ContainedTests.TestSuites.Count == 0 ) //if target has no test inside, ignore it
            {
              target.Unload(); //release resource
              testTargetsCollection.RemoveAt(testTargetsCollection.Count - 1);
              target = null;
            }
          }
          catch ( Exception e ) {
            // If the target failed to load, we just ignore it.
            if ( target != null) {
              // The failure is reported through OnHierarchyScanningFailed while the loop goes on
              // with the next target file.
              target.Unload();
            }
            if ( OnHierarchyScanningFailed != null ) {
              OnHierarchyScanningFailed(e);
            }
          }
        }
        // The count includes targets that failed to load, so a project whose only target failed
        // still gets a map entry.
        if ( testTargetsCollection.Count > 0 ) {
          _mapping.Add(projectAdapter.UniqueName, testTargetsCollection);
        }
      }
    }

    /// <summary>
    /// Touches only projects already in the map; a project added to the solution later needs
    /// AddProject or ReloadWholeSolution to appear.
    /// </summary>
    private void UpdateOutdatedProjectTargets(IProjectAdapter projectAdapter, string configName) {
      if ( _mapping.Contains(projectAdapter.UniqueName) ) {
        TestTargetCollection targetCollection = _mapping[projectAdapter.UniqueName];
        foreach ( TestTarget target in targetCollection) {
          try {
            // Loaded targets are reloaded only when ReloadIfOutdated decides so, while unloaded
            // ones, from an earlier failure or from UnloadAllTargets, are reloaded
            // unconditionally.
            if ( target.Loaded ) {
              target.ReloadIfOutdated();
            }
            else {
              target.Reload();
            }
          }
          catch ( Exception e ) {
            // If the target failed to load, we just ignore it.
            if ( OnHierarchyScanningFailed != null ) {
              OnHierarchyScanningFailed(e);
            }
          }
        }
      }
    }

    /// <summary>
    /// Unloads the targets but keeps their map entries, so a later ReloadOutdatedTargets brings
    /// them back, and the hierarchy check that follows finds nothing loaded.
    /// </summary>
    private void UnloadProjectTargets(IProjectAdapter projectAdapter, string configName) {
      if ( _mapping.Contains(projectAdapter.UniqueName) ) {
        TestTargetCollection targetCollection = _mapping[projectAdapter.UniqueName];
        foreach ( TestTarget target in targetCollection) {
          target.Unload();
        }
      }
    }
    
    /// <summary>
    /// Gives the name of the active solution configuration, or the fallback name when EnvDTE
    /// reports none.
    /// </summary>
    private string GetActiveConfigurationName() {
      SolutionConfiguration config = _DTEInstance.Solution.SolutionBuild.ActiveConfiguration;
      if ( config != null ) {
        return config.Name;
      }
      return UnknownConfigurationName;
    }
    
    // Specifies how do we apply certain actions on project targets. We can load up the information
    // about a target a project produces, reload it, or even unload it
    private delegate void ProjectActionDelegate(IProjectAdapter projectAdapter, string configName);
    
    /// <summary>
    /// If reading the configuration throws InvalidOperationException, the whole action is abandoned
    /// before any project is touched and the hierarchy flag is not recomputed.
    /// </summary>
    private void ApplyActionToSolutionProjects(Solution solution, ProjectActionDelegate action) {
      string configName;
      try {
        configName = GetActiveConfigurationName();
      }
      catch (InvalidOperationException) {
        return;
      }
      
      int projectsScanned = 0;
      // Progress is reported in finally, so every project counts: with three projects where the
      // second has an unsupported type, the handler sees 1, 2 and 3; any other exception still
      // reports progress but then escapes the loop.
      foreach (Project project in solution.Projects ) {
        try {                          
          IProjectAdapter projectAdapter = ProjectAdapterFactory.CreateAdapter(project);
          action(projectAdapter, configName);
        }
        catch ( InvalidProjectTypeException ) {
          // Just skip the project and continue processing the
          // other projects.
        }
        finally {
          projectsScanned += 1;
          if ( OnProjectsActionProgress != null ) {
            OnProjectsActionProgress(projectsScanned);
          }
        }
      }
      
      // Recomputed once after all projects, because the action may have loaded, reloaded or
      // unloaded targets.
      UpdateHierarchyAvailability();
    }
    
    public void ReloadWholeSolution() {
      // Clearing first means AddProjectTestTargets always starts from an empty map during a full
      // reload.
      ClearAll(); // in case it hasn't been cleared before
      ApplyActionToSolutionProjects(_DTEInstance.Solution, new ProjectActionDelegate(AddProjectTestTargets));
    }
    
    /// <summary>
    /// Refreshes targets of mapped projects only, keeping the existing TestTarget objects.
    /// </summary>
    public void ReloadOutdatedTargets() {
      ApplyActionToSolutionProjects(_DTEInstance.Solution, new ProjectActionDelegate(UpdateOutdatedProjectTargets));
    }
    
    /// <summary>
    /// Unloads every mapped target but leaves the map itself intact.
    /// </summary>
    public void UnloadAllTargets() {
      ApplyActionToSolutionProjects(_DTEInstance.Solution, new ProjectActionDelegate(UnloadProjectTargets));
    }
    
    /// <summary>
    /// Adds one project under the active configuration; unsupported project types and a missing
    /// configuration are ignored silently, and a project already mapped depends on how
    /// ProjectTargetsMapping.Add handles duplicates.
    /// </summary>
    public void AddProject(Project project) {      
      string configName;
      try {
        configName = GetActiveConfigurationName();
      }
      catch (InvalidOperationException) {
        return;
      }
      
      try {
        IProjectAdapter adapter = ProjectAdapterFactory.CreateAdapter(project);
        AddProjectTestTargets(adapter, configName);
        UpdateHierarchyAvailability();
      }
      catch (InvalidProjectTypeException) {
      }
    }
    
      // method to be invoked to delete a project in tha map
    public void RemoveProject(Project project) {
      // The adapter is built only to obtain the UniqueName that keys the map.
      try {
        IProjectAdapter adapter = ProjectAdapterFactory.CreateAdapter(project);
        // The mapping disposes the targets once its handlers have seen them.
        _mapping.Remove(adapter.UniqueName);
        UpdateHierarchyAvailability();
      }
      catch (InvalidProjectTypeException) {
      }
    }

    /// <summary>
    /// Emits the fixed initializing text; the suite name is not part of this line.
    /// </summary>
    protected void SuiteInitializingHandler(string suiteName) {
      if (TestExecutionMessage != null) {
        TestExecutionMessage(OutputMessageCache.SuiteInitializing);
      }
    }
    
    /// <summary>
    /// Three outcomes: success writes SuiteDone; a non-critical failure writes SuiteFailed and adds
    /// a task in failureCategory; a critical failure writes SuiteCriticalError and adds a task in
    /// errorCategory. The tallies are untouched, so suite problems alone do not change the result
    /// of RunTests.
    /// </summary>
    private void SuiteInitHandlerBase(TestLauncher.SuiteInitalizationEventArgs e, string taskDescriptionFailure,
        string taskDescriptionError, TaskCategories failureCategory, TaskCategories errorCategory) {
      if(e.Succeeded) {
        if ( TestExecutionMessage != null ) {
          TestExecutionMessage(OutputMessageCache.SuiteDone);
        }
      }
      else if ( !e.CriticalError ) {
        if ( TestExecutionMessage != null ) {
          TestExecutionMessage(String.Format(OutputMessageCache.SuiteFailed, e.ExceptionRaised.Message));
        }
        if ( TestExecutionTask != null ) {
          string description = String.Format(taskDescriptionFailure, e.SuiteName, e.ExceptionRaised.Message);
          TestExecutionTask(description, failureCategory, string.Empty, -1);
        }
      }
      else {
        if ( TestExecutionMessage != null ) {
          TestExecutionMessage(String.Format(OutputMessageCache.SuiteCriticalError, e.ExceptionRaised.Message));
        }
        if ( TestExecutionTask != null ) {
          string description = String.Format(taskDescriptionError, e.SuiteName, e.ExceptionRaised.Message);
          TestExecutionTask(description, errorCategory, string.Empty, -1);
        }
      }
    }

    /// <summary>
    /// Same handling as uninitialization, only with the initialization task texts and categories.
    /// </summary>
    protected void SuiteInitializedHandler(TestLauncher.SuiteInitalizationEventArgs e) {
      SuiteInitHandlerBase(e, TaskDescriptionCache.SuiteInitFailed,
        TaskDescriptionCache.SuiteInitCriticalError, TaskCategories.SuiteInitializationFailure, 
        TaskCategories.SuiteInitializationCriticalError);
    }
    
    /// <summary>
    /// Mirrors SuiteInitializedHandler with the uninitialization texts and task categories.
    /// </summary>
    protected void SuiteUninitializedHandler(TestLauncher.SuiteInitalizationEventArgs e) {      
      SuiteInitHandlerBase(e, TaskDescriptionCache.SuiteUninitFailed,
        TaskDescriptionCache.SuiteUninitCriticalError, TaskCategories.SuiteUninitializationFailure, 
        TaskCategories.SuiteUninitializationCriticalError);
    }
    
    protected void SuiteUninitializingHandler(string suiteName) {
      if ( TestExecutionMessage != null ) {
        TestExecutionMessage(OutputMessageCache.SuiteUninitializing);
      }
    }

    protected void SuiteExecutingHandler(string suiteName) {
      if (TestExecutionMessage != null) {
        TestExecutionMessage(String.Format(OutputMessageCache.SuiteExecuting, suiteName));
      }
    }
    
    /// <summary>
    /// The count rises when a test starts, so tests that then fail or raise errors are included in
    /// _testsExecuted.
    /// </summary>
    protected void TestRunningHandler(TestLauncher.TestRunningEventArgs e) {
      if (TestExecutionMessage != null) {
        TestExecutionMessage(String.Format(OutputMessageCache.TestExecuting, e.TestName, e.DeveloperName));
      }
      _testsExecuted += 1;
    }

    protected void TestRanOKHandler(TestLauncher.TestRanEventArgs e) {
      if (TestExecutionMessage != null) {
        TestExecutionMessage(OutputMessageCache.TestRanOK);
      }
    }

    protected void TestFailedHandler(TestLauncher.TestRanEventArgs e) {
      // The message is built once because it serves both the output line, which gets two extra
      // newlines, and the task description, which does not.
      string msg = String.Format(OutputMessageCache.TestFailure, e.RaisedException.Message);
      if (TestExecutionMessage != null) {
        TestExecutionMessage(msg + "\n\n");
      }

      if (TestExecutionTask != null) {
        SourceNavigator.Location loc = LocateFailedMethod(_targetBeingTested.ProjectUniqueName, 
          e.SuiteClassTypeName, e.TestMethodName);
        TestExecutionTask(String.Format(TaskDescriptionFormat, e.TestName, e.SuiteName, msg), 
          TaskCategories.TestFailure, loc != null ? loc.FileName : String.Empty, 
          loc != null ? loc.LineNumber : 0);
      }
      // Counted whether or not anyone listens to the events, so the return value of RunTests
      // reflects it regardless.
      _totalFailures += 1;
    }

    protected void TestRaisedErrorHandler(TestLauncher.TestRanEventArgs e) {
      // The type name comes from the event arguments here, while the critical-error handler takes
      // it from the exception object itself.
      string msg = String.Format(OutputMessageCache.TestError, e.RaisedExceptionTypeName, e.RaisedException.Message);
      if (TestExecutionMessage != null) {
        TestExecutionMessage(msg + "\n\n");
      }

      if (TestExecutionTask != null) {
        SourceNavigator.Location loc = LocateFailedMethod(_targetBeingTested.ProjectUniqueName,
          e.SuiteClassTypeName, e.TestMethodName);
        TestExecutionTask(String.Format(TaskDescriptionFormat, e.TestName, e.SuiteName, msg), 
          TaskCategories.TestError, loc != null ? loc.FileName : String.Empty, 
          loc != null ? loc.LineNumber : 0);
      }
      // Ordinary and critical errors share _totalErrors, so the summary line cannot tell them
      // apart.
      _totalErrors += 1;
    }

    protected void TestRaisedCriticalErrorHandler(TestLauncher.TestRanEventArgs e) {
      string msg = String.Format(OutputMessageCache.TestCriticalError, e.RaisedException.GetType().Name, 
        e.RaisedException.Message);
      if (TestExecutionMessage != null) {
        TestExecutionMessage(msg + "\n\n");
      }

      if (TestExecutionTask != null) {
        SourceNavigator.Location loc = LocateFailedMethod(_targetBeingTested.ProjectUniqueName, 
          e.SuiteClassTypeName, e.TestMethodName);
        TestExecutionTask(String.Format(TaskDescriptionFormat, e.TestName, e.SuiteName, msg), 
          TaskCategories.TestCriticalError, loc != null ? loc.FileName : String.Empty, 
          loc != null ? loc.LineNumber : 0);
      }
      // Counted into the same tally as ordinary errors.
      _totalErrors += 1;
    }

    protected void TestTraceHandler(string message) {
      if (TestExecutionMessage != null) {
        TestExecutionMessage(String.Format(OutputMessageCache.TestTrace, message));
      }
    }
    
    /// <summary>
    /// True when neither tally was incremented, which includes a run where no test executed at all.
    /// </summary>
    private bool RunTestsSucceeded() {
      return _totalFailures == 0 && 0 == _totalErrors;
    }
		
    /// <summary>
    /// Returns true only when no test failed or raised an error during this call.
    /// </summary>
    public bool RunTests(SolutionTestSelection selection) {
      // A new launcher each call keeps handler subscriptions from piling up across runs.
      TestLauncher launcher = new TestLauncher();
      launcher.SuiteInitializing        += new TestLauncher.SuiteInitializingDelegate(SuiteInitializingHandler);
      launcher.SuiteInitialized         += new TestLauncher.SuiteInitializedDelegate(SuiteInitializedHandler);
      launcher.SuiteDeinitializing      += new TestLauncher.SuiteDeinitializingDelegate(SuiteUninitializingHandler);
      launcher.SuiteDeinitialized       += new TestLauncher.SuiteDeinitializedDelegate(SuiteUninitializedHandler);
      launcher.SuiteExecuting           += new TestLauncher.SuiteExecutingDelegate(SuiteExecutingHandler);
      launcher.TestRunning              += new TestLauncher.TestRunningDelegate(TestRunningHandler);
      launcher.TestRanOK                += new TestLauncher.TestRanOKDelegate(TestRanOKHandler);
      launcher.TestFailed               += new TestLauncher.TestFailedDelegate(TestFailedHandler);
      launcher.TestRaisedError          += new TestLauncher.TestRaisedErrorDelegate(TestRaisedErrorHandler);
      launcher.TestRaisedCriticalError  += new TestLauncher.TestRaisedCriticalErrorDelegate(TestRaisedCriticalErrorHandler);
      launcher.TestTraceOutput          += new TestLauncher.TestTraceDelegate(TestTraceHandler);
      // Zeroing here makes the summary and return value describe this run only.
      _testsExecuted = 0;
      _totalErrors = 0;
      _totalFailures = 0;
      
      IDictionaryEnumerator mapEnum = _mapping.GetEnumerator();
      DateTime timeStarted = DateTime.Now;
      int testsScanned = 0;
      while ( mapEnum.MoveNext() ) { // iterator on each project
        TestTargetCollection targetCollection = (TestTargetCollection)mapEnum.Value;

        // within each project iterate on all the targets mapped to this project
        foreach ( TestTarget target in targetCollection ) {
          // Selections are keyed by the target's GetHashCode value, so a selection matches a
          // target only if that value is unchanged since the selection was built.
          int targetHashcode = target.GetHashCode();
          if( selection.Contains(targetHashcode) ) {
            TestSelection testSelection = selection[targetHashcode];
            // Both the locator and _targetBeingTested must be set before RunSelected, because the
            // failure handlers read _targetBeingTested while the launcher runs.
            launcher.TestLocator = target.ContainedTests;
            _targetBeingTested = target;
            launcher.RunSelected(testSelection);            
            // Counts targets run, not individual tests.
            testsScanned += 1;
            if ( OnTestExecutionProgress != null ) {
              OnTestExecutionProgress(testsScanned);
            }
          }
        }
        // Cleared after each project so no stale target is seen outside a run.
        _targetBeingTested = null;
      }
      {
        // The timing spans the whole loop over all projects and targets.
        DateTime timeFinished = DateTime.Now;
        TimeSpan span = timeFinished.Subtract(timeStarted);
        if (TestExecutionMessage != null) {
          TestExecutionMessage(
            String.Format(OutputMessageCache.TestingStarted, timeStarted.ToString()));
          TestExecutionMessage(
            String.Format(OutputMessageCache.TestingFinished, timeFinished.ToString()));
          TestExecutionMessage(
            String.Format(OutputMessageCache.TimeElapsed, span.ToString()));

          // The summary is written only when a message handler is attached; the return value is
          // computed either way.
          TestExecutionMessage("");
          TestExecutionMessage(OverallResultSeparator);
          // For example, five tests with one failure and two errors give SomeTestsFailed formatted
          // with 1 and 2 and a false result; zero tests give NoTestsExecuted and a true result.
          if (_testsExecuted > 0) {
            if ( RunTestsSucceeded() ) {
              TestExecutionMessage(OutputMessageCache.AllTestsPassed);
            }
            else {
              TestExecutionMessage(String.Format(OutputMessageCache.SomeTestsFailed, _totalFailures, _totalErrors));
            }
          }
          else {
            TestExecutionMessage(OutputMessageCache.NoTestsExecuted);
          }
          TestExecutionMessage(OverallResultSeparator);
        }

        return RunTestsSucceeded();
      }
		}

    private SourceNavigator.Location LocateFailedMethod(string projectName, string typeName, string methodName) {
      SourceNavigator browser = new SourceNavigator(_DTEInstance);
      return browser.GetMethodLocation(projectName, typeName, methodName);
    }
	}
}
