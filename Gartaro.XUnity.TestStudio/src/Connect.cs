using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Resources;
using Microsoft.Win32;
using EnvDTE;
using Gartaro.XUnity.TestStudioUI;

namespace Gartaro.XUnity.TestStudio
{
	#region Contentious [var]

	///////////////////////////////////////////////////////////////////////////////
	//
	//  Contentious [var]
	//
	//  The Connect class is the main entry point for the VS.NET add-in. It 
	//  renders a COM object through the XUnity.TestStudio ProgID and 'Guid 
	//  attributes. The clsid associated to this class is 4B5FBF8C-9ED9-4AF9-B522-
	//  29E2B608DFC5; whereas the ProgID is XUnity.TestStudio. The following 
	//  interfaces are, somehow, implemented by the current class.
	//
	//            +-- IDTExtensibility2
	//            +-- IDTCommandTarget
	//
	//  It acts as the driver of the add-in. It registers a bunch of commands
	//  in the IDE that are associated with different contextual menus. It also
	//  acts at the user request; besides, it is the place where to handle events 
	//  raised by the development environment.
	//
	///////////////////////////////////////////////////////////////////////////////
	#endregion

	#region [rgion] Connect

	/// <summary>
	/// The object for implementing the addin. It is capable to communicate with 
	/// the IDE throught the Visual Studio automation model. It is also the 
	/// integration point to interoperate with the native unit testing framework.
	/// </summary>
	[Guid("4B5FBF8C-9ED9-4AF9-B522-29E2B608DFC5"),
		ProgId("XUnity.TestStudio")]
	public class Connect : Extensibility.IDTExtensibility2, IDTCommandTarget
	{
		#region Commands handlers

		/// <summary>
		/// Prefix used to identify the current add-in uniquely at the IDE level.
		/// </summary>
		public const string CommandPrefix = "XUnity.TestStudio.";

		/// <summary>
		/// The GUID used to make reference to the build toolbar menu.
		/// </summary>
		private const string CmdBuildGroupGUID = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";

		/// <summary>
		/// The command id the IDE uses to change its build configuration
		/// </summary>
		private const int CmdChangeConfiguration = 684;

		/// <summary>
		/// Prefix of file URIs used in assembly code bases.
		/// </summary>
		private const string CodeBasePrefix = "file:///";

		/// <summary>
		/// Magic word to know the deletion must be, nonetheless, the basic one.
		/// </summary>
		private const string UninstallMagicWord = "UIOnly";

		/// <summary>
		/// Counts the number of projects with tests the studio can hold in trial 
		/// mode.
		/// </summary>
		private const int trialThreshold = 3;

		#endregion

		#region Internal vars

		/// <summary>
		/// The entry point to all the other object aggregated by the DTE object.
		/// </summary>
		private _DTE applicationObject;

		/// <summary>
		/// The object representing this add-in.
		/// </summary>
		private AddIn addInInstance;

		/// <summary>
		/// The manager used to retrieve string from the resources by the current
		/// language culture info (localization process).
		/// </summary>
		private ResourceManager _resManager;

		/// <summary>
		/// Factory of user interface controls.
		/// </summary>
		private UIManager uiManager;

		/// <summary>
		/// The tool-specific automation
		/// </summary>
		private BuildConfigurationTester configTester;

		/// <summary>
		/// Flag used to indicate a lock.
		/// </summary>
		private bool multiLock;

		/// <summary>
		/// Flag used to lock free editions
		/// </summary>
		private bool trialLock;

		/// <summary>
		/// Flag used to lock the tool when the IDE is in command-mode only.
		/// </summary>
		private bool cmdLineMode;

		/// <summary>
		/// Means we are in the process of addin disconnecting.
		/// </summary>
		private bool disconnectingMode;

		#endregion

		#region Handlers

		/// <summary>
		/// COM container object for various solutions and projects level events.
		/// </summary>
		private SolutionEvents solutionEvents;

		/// <summary>
		/// Listens for solution opened events.
		/// </summary>
		private _dispSolutionEvents_OpenedEventHandler solutionOpenedHandler;

		/// <summary>
		/// Listens for solution closing requests.
		/// </summary>
		private _dispSolutionEvents_QueryCloseSolutionEventHandler 
			solutionQueryClosingHandler;

		/// <summary>
		/// Listens for solution closing events.
		/// </summary>
		private _dispSolutionEvents_BeforeClosingEventHandler solutionClosingHandler;
		
		/// <summary>
		/// Listens for new projects being added to the current solution.
		/// </summary>
		private _dispSolutionEvents_ProjectAddedEventHandler solutionPrjAddHandler;
		
		/// <summary>
		/// Listens for projects being removed to the current solution.
		/// </summary>
		private _dispSolutionEvents_ProjectRemovedEventHandler solutionPrjRemoveHandler;

		/// <summary>
		/// COM container object for building events.
		/// </summary>
		private BuildEvents buildEvents;

		/// <summary>
		/// Listens for build completion events.
		/// </summary>
		private _dispBuildEvents_OnBuildDoneEventHandler buildDoneHandler;

		/// <summary>
		/// COM container object for command events.
		/// </summary>
		private CommandEvents cmdChangeConfigEvents;

		/// <summary>
		/// Listens for command events in the IDE.
		/// </summary>
		private _dispCommandEvents_AfterExecuteEventHandler 
			cmdChangeConfigurationHandler;

		/// <summary>
		/// COM container object for task events (error list).
		/// </summary>
		private TaskListEvents taskListEvents;

		/// <summary>
		/// Listens for navigations requested from the error list.
		/// </summary>
		private _dispTaskListEvents_TaskNavigatedEventHandler 
			taskItemNavigatedHandler;

		#endregion

		#region [rgn] Constructors and Destructors

		/// <summary>
		/// Implements the constructor for the Add-In object. Place your 
		/// initialization code within this method.
		/// </summary>
		public Connect()
		{
			// Let us create the resource manager for the current assembly and
			// the current culture info through the satellite assemblies.
			this._resManager = new ResourceManager(GlobalStrings.ResourceName, 
				System.Reflection.Assembly.GetExecutingAssembly());

			// Just initialize members.
			this.multiLock = false;
			this.trialLock = false;
			this.cmdLineMode = false;
			this.disconnectingMode = false;
		}
		#endregion

		#region [rgn] IDTExtensibility2 Members

		/// <summary>
		/// Implements the OnConnection method of the IDTExtensibility2 
		/// interface. Receives notification that the Add-In is being loaded.
		/// </summary>
		/// <param name='application'>
		/// Root object of the host application.
		/// </param>
		/// <param name='connectMode'>
		/// Describes how the Add-In is being loaded.
		/// </param>
		/// <param name='addInInst'>
		/// Object representing this Add-In.
		/// </param>
		/// <param name='custom'>
		/// Custom data provided by host environment. This is not used.
		/// </param>
		public void OnConnection(object application, 
			Extensibility.ext_ConnectMode connectMode, object addInInst, 
			ref System.Array custom) 
		{
			#region [var::checks]
			InvalidCastException eCast;
			#endregion

			try
			{
				this.applicationObject = (_DTE) application;
				this.addInInstance = (AddIn) addInInst;
				
				// Set up the UI once: the IDE unloads the add-in afterwards.
				if (connectMode == Extensibility.ext_ConnectMode.ext_cm_UISetup) {
					#region [dbg]
					#if DEBUG
					Commands addCommands = applicationObject.Commands;
					for (int i = 0; i < addCommands.Count; i++) {
						Debug.WriteLine(addCommands.Item(i + 1, -1).Name);
					}
					#endif
					#endregion

					// Create the add-in's commands and its toolbar.
					UIManager setupManager = new UIManager(applicationObject,
						addInInstance, GlobalStrings.ResourceName, CommandPrefix);
					setupManager.CreateCommands();
					setupManager.CreateCommandBars();
				}

				// Things to do at load time.
				if (connectMode != Extensibility.ext_ConnectMode.ext_cm_AfterStartup
					&& connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup) 
				{
					return;
				}

				// Is the IDE running in command line interface mode?
				this.cmdLineMode = this.IsCommandLineMode(connectMode);

				// Something is wrong with IDispatch interop: does not have support
				// for interfaces.
				eCast = new InvalidCastException(
					_resManager.GetString("strMsgNoBinaryInterfaceSupport"));
				object obj = applicationObject.Windows;
				if (!(obj is Windows)) 
				{
					throw eCast;
				}

				// Count the add-in command in the commands collection.
				try 
				{
					applicationObject.Commands.Item(string.Format("{0}{1}",
						"XUnity.TestStudio", "Connect"), -1);
					this.multiLock = true;
					return;
				}
				catch (ArgumentException) 
				{
				}

				// Adds the wrapper class to interact with visual studio IDE.
				UIManager.RebindApplicationObject((Windows) obj);

				// Let us create the low-level graphical user interface manager.
				this.uiManager = new UIManager(applicationObject, addInInstance,
					GlobalStrings.ResourceName, CommandPrefix);
				this.uiManager.CreateTestResultPane();

				// Let us obtain the associated automation to the current model.
				this.configTester = new BuildConfigurationTester(applicationObject);

				// Route test results to the results pane and the task list, and
				// selection changes to the commands' status.
				this.configTester.TestExecutionMessage += 
					new OutputMessageDelegate(this.TestExecutionMsgHandler);
				this.configTester.TestExecutionTask += 
					new TaskAdditionDelegate(this.TestExecutionTaskHandler);
				this.uiManager.HierarchyToolWindow.OnTestSelectionChanged += 
					new TestSelectionChangedDelegate(this.TestSelectionChangedHandler);

				// Hook up for solution events.
				this.solutionEvents = applicationObject.Events.SolutionEvents;
				this.solutionOpenedHandler = new
					_dispSolutionEvents_OpenedEventHandler(
					this.OnSolutionOpened);
				this.solutionQueryClosingHandler = new
					_dispSolutionEvents_QueryCloseSolutionEventHandler(
					this.OnQueryClosingSolution);
				this.solutionClosingHandler = new
					_dispSolutionEvents_BeforeClosingEventHandler(
					this.OnSolutionBeingClosed);
				this.solutionPrjAddHandler = new
					_dispSolutionEvents_ProjectAddedEventHandler(
					this.OnProjectAdded);
				this.solutionPrjRemoveHandler = new
					_dispSolutionEvents_ProjectRemovedEventHandler(
					this.OnProjectRemoved);

				// Register the solution events.
				this.solutionEvents.Opened += this.solutionOpenedHandler;
				this.solutionEvents.QueryCloseSolution +=
					this.solutionQueryClosingHandler;
				this.solutionEvents.BeforeClosing +=
					this.solutionClosingHandler;
				this.solutionEvents.ProjectAdded += this.solutionPrjAddHandler;
				this.solutionEvents.ProjectRemoved += this.solutionPrjRemoveHandler;
				
				// Hook up for build events.
				this.buildEvents = applicationObject.Events.BuildEvents;
				this.buildDoneHandler = new _dispBuildEvents_OnBuildDoneEventHandler(
					this.OnBuildDone);
				this.buildEvents.OnBuildDone += buildDoneHandler;

				// Fill up command events.
				this.cmdChangeConfigEvents =
					applicationObject.Events.get_CommandEvents(CmdBuildGroupGUID,
					CmdChangeConfiguration);
				this.cmdChangeConfigurationHandler =
					new _dispCommandEvents_AfterExecuteEventHandler(
					this.OnConfigurationChanges);
				this.cmdChangeConfigEvents.AfterExecute +=
					this.cmdChangeConfigurationHandler;

				// Fill up task-list events into this scope.
				this.taskListEvents = applicationObject.Events.get_TaskListEvents(
					"{00000000-0000-0000-0000-000000000000}");
				this.taskItemNavigatedHandler = 
					new _dispTaskListEvents_TaskNavigatedEventHandler(
					this.TaskNavigated);

				// Register the events.
				this.taskListEvents.TaskNavigated += this.taskItemNavigatedHandler;

				// The hierarchy window must exist before a solution opens, so
				// that the saved selection finds its tree.
				if (!this.cmdLineMode) 
				{
					this.uiManager.HierarchyToolWindow.Show();
				}
			}
			catch (Exception e) 
			{
				string msg = _resManager.GetString("strMsgLoadFailure") 
					+ string.Empty;

				msg += string.Format("\r\n\r\n{1}\r\n\r\n{0}\r\n\r\n{2}", e.Message,
					e.GetType().FullName, e.StackTrace);
				MessageBox.Show(msg);
			}
		}

		/// <summary>
		/// Returns true when the IDE is running on silent mode using command
		/// line; returns false if the ID is in normal user-interface mode.
		/// </summary>
		/// <param name="connectMode"></param>
		/// <returns></returns>
		private bool IsCommandLineMode(Extensibility.ext_ConnectMode connectMode)
		{
			int i = this.applicationObject.CommandLineArguments.IndexOf(
				"/command " + CommandPrefix);
			int j = this.applicationObject.CommandLineArguments.IndexOf(
				"/command \"" + CommandPrefix);
			return this.applicationObject.MainWindow == null 
				|| connectMode == Extensibility.ext_ConnectMode.ext_cm_CommandLine
				|| (applicationObject.CommandLineArguments.Length > 0 && (i >= 0 || j >= 0));
		}

		/// <summary>
		/// Implements the OnDisconnection method of the IDTExtensibility2 
		/// interface. Receives notification that the Add-In is being unloaded.
		/// </summary>
		/// <param name='disconnectMode'>
		/// Describes how the Add-In is being unloaded.
		/// </param>
		/// <param name='custom'>
		/// Custom data provided by host environment. This is not used.
		/// </param>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode,
			ref System.Array custom) 
		{
			// An add-in that stopped loading early holds no user interface and
			// no handlers to release.
			if (this.uiManager == null) 
			{
				return;
			}

			try 
			{
				// Hide the command bars
				this.uiManager.HideCommandBars();

				#region Unhook evt handlers

				// Unhook the events.
				if (this.taskListEvents != null)
				{
					try
					{
						try
						{
							this.taskListEvents.TaskNavigated -=
								this.taskItemNavigatedHandler;
						}
						finally 
						{
							Marshal.ReleaseComObject(this.taskListEvents);
							this.taskListEvents = null;
						}
					}
					catch (Exception)
					{
					}
				}
				
				// Unhook for command events.
				if (this.cmdChangeConfigEvents != null)
				{
					try
					{
						this.cmdChangeConfigEvents.AfterExecute -=
							cmdChangeConfigurationHandler;
						this.cmdChangeConfigEvents = null;
					}
					catch (Exception)
					{
					}
				}
				
				// Unhook for build events.
				if (this.buildEvents != null)
				{
					try
					{
						this.buildEvents.OnBuildDone -= this.buildDoneHandler;
						this.buildEvents = null;
					}
					catch (Exception)
					{
					}
				}

				// Unhook for solution events.
				if (this.solutionEvents != null)
				{
					try
					{
						this.solutionEvents.ProjectRemoved -=
							this.solutionPrjRemoveHandler;
						this.solutionEvents.ProjectAdded -=
							this.solutionPrjAddHandler;
						this.solutionEvents.BeforeClosing -=
							this.solutionClosingHandler;
						this.solutionEvents.QueryCloseSolution -=
							solutionQueryClosingHandler;
						this.solutionEvents.Opened -= solutionOpenedHandler;
						this.solutionEvents = null;
					}
					catch (Exception)
					{
					}
				}

				#endregion

				#region Save Hierarchy state
				// Cache the current selection to save tied to the solution.
				string selectionState = string.Empty;
				string expansionState = string.Empty;

				try 
				{
					selectionState = 
						this.uiManager.HierarchyToolWindow.ActiveSelection.State;
					expansionState =
						this.uiManager.HierarchyToolWindow.ExpansionStatus.State;
				}
				catch (Exception) 
				{
				}

				// Release the reference to within the UI object; otherwise,
				// the Hierarchy window will still be in memory.
				if (this.configTester != null)
				{
					this.configTester.ClearAll();
				}
				
				// Clear the model in the tree view: we escape to the IDE
				// crash/locking upon shutting down the visual studio process.
				this.uiManager.HierarchyToolWindow.Model = null;

				// Save the active selection and the expansion status in current
				// configuration for current solution - if it is still opened.
				try 
				{
					if (this.applicationObject.Solution.Projects.Count > 0)
					{
						this.SaveHierarchyState(selectionState, expansionState);
					}
				} 
				catch (Exception) 
				{
				}
				#endregion
			}
			finally 
			{
				// Close tool window: even if the Solution is not in memory upon
				// dispose, there is a managedInterfaceControl derived class that
				// is holding a reference to the new TestHierarchyModel object.
				// In another hand, it can be also hidden: shutting down devenv 
				// manually is not expected - just closing/closing all.
				if (Extensibility.ext_DisconnectMode.ext_dm_HostShutdown == disconnectMode) 
				{
					this.uiManager.HierarchyToolWindow.Close();
				}
				else if (Extensibility.ext_DisconnectMode.ext_dm_UserClosed == disconnectMode) 
				{
					this.uiManager.HierarchyToolWindow.Hide();
				}

				// Free references to native controls
				this.uiManager = null;

				// Free memory (most probably in vain)
				this.configTester = null;

				// Free resources from memory
				this._resManager = null;
				GC.Collect();
			}
		}

		/// <summary>
		/// Receives notification when the collection of Add-Ins has changed.
		/// </summary>
		public void OnAddInsUpdate(ref System.Array custom) 
		{
		}

		/// <summary>
		/// Receives notification that the host application has completed 
		/// loading.
		/// </summary>
		public void OnStartupComplete(ref System.Array custom) 
		{
		}

		/// <summary>
		/// Receives notification that the host application is being unloaded.
		/// </summary>
		public void OnBeginShutdown(ref System.Array custom) 
		{
		}
		#endregion

		#region [rgn] IDTCommandTarget Members

		/// <summary>
		/// Implements the QueryStatus method to provide status information back 
		/// to the IDE.
		/// </summary>
		/// <param name='commandName'>
		/// The specific command being queried.
		/// </param>
		/// <param name='neededText'>
		/// Return cached information immediately or calculate before returning?
		/// This parameter allows the Add-In to retrieve information about the 
		/// command from the IDE command manager.
		/// </param>
		/// <param name='status'>
		/// This is provided by the IDE and can be set to indicate the command
		/// state.
		/// </param>
		/// <param name='commandText'>
		/// This can be returned in some cases to indicate the command name or 
		/// description.
		/// </param>
		public void QueryStatus(string commandName, 
			vsCommandStatusTextWanted neededText, ref vsCommandStatus status, 
			ref object commandText) 
		{
			if (neededText != vsCommandStatusTextWanted.vsCommandStatusTextWantedNone) 
			{
				return;
			}

			if (commandName == CommandPrefix + "ShowTestHierarchy") 
			{
				if (this.disconnectingMode)
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
				else if (uiManager == null) 
				{
					status = vsCommandStatus.vsCommandStatusSupported;
				}
				else if (!multiLock && !trialLock && !cmdLineMode) 
				{
					status = vsCommandStatus.vsCommandStatusEnabled 
						| vsCommandStatus.vsCommandStatusSupported;
				}
				else 
				{
					status = vsCommandStatus.vsCommandStatusSupported;
				}
			}
			if (commandName == CommandPrefix + "RunTests") 
			{
				if (this.disconnectingMode)
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
				else if (this.configTester == null || this.uiManager == null) 
				{
					status = vsCommandStatus.vsCommandStatusSupported;
				}
				else if (!multiLock && !trialLock && !cmdLineMode
					&& this.configTester.TestHierarchyAvailable 
					&& this.uiManager.HierarchyToolWindow.SelectionAvailable) 
				{
					status = vsCommandStatus.vsCommandStatusEnabled 
						| vsCommandStatus.vsCommandStatusSupported;
				}
				else 
				{
					status = vsCommandStatus.vsCommandStatusSupported;
				}
			}

			if (commandName == CommandPrefix + "Uninstall") 
			{
				if (this.disconnectingMode) 
				{
					status = vsCommandStatus.vsCommandStatusUnsupported;
					return;
				}

				status = vsCommandStatus.vsCommandStatusEnabled 
					| vsCommandStatus.vsCommandStatusSupported;
			}
		}

		/// <summary>
		/// Implements the Exec method of the IDTCommandTarget interface. This is 
		/// called when the command is invoked.
		/// </summary>
		/// <param name='commandName'>
		/// Name of add-in command being executed.
		/// </param>
		/// <param name='executeOption'>
		/// Describes how the command should be rendered.
		/// </param>
		/// <param name='varIn'>
		/// Input arguments passed to the command.
		/// </param>
		/// <param name='varOut'>
		/// Output arguments passed back from the command.
		/// </param>
		/// <param name='handled'>
		/// Informs the IDE whether the command has handled executing.
		/// With a value of 'true', no further processing of the command is done.
		/// </param>
		public void Exec(string commandName, vsCommandExecOption executeOption, 
			ref object varIn, ref object varOut, ref bool handled) 
		{
			handled = false;
			if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if (commandName == CommandPrefix + "ShowTestHierarchy") 
				{
					if (varIn == null && !this.multiLock && !this.trialLock) 
					{
						this.uiManager.HierarchyToolWindow.Show();
					}
					handled = true;
					return;
				}
				if (commandName == CommandPrefix + "RunTests") 
				{
					if (!this.multiLock && !this.trialLock) 
					{
						StudioProperties studioProps = null;

						// Read user preferences.
						try 
						{
							studioProps = new StudioProperties();
						}
						catch (InvalidOperationException inve) 
						{
							this.uiManager.ShowErrorMessage(inve.Message);
							handled = true;
							return;
						}

						// Run a full testing execution.
						try 
						{
							SolutionTestSelection selection =
								this.uiManager.HierarchyToolWindow.ActiveSelection;
							this.ExecuteTests(studioProps, selection);
						}
							#region Exception handling in runtime
						catch (Exception ex) 
						{
							string strMsg = _resManager.GetString(
								"strMsgTestExecutionFailure");

							strMsg += string.Format(
								"\r\n\r\n{1}\r\n\r\n{0}\r\n\r\n{2}",
								ex.Message, ex.GetType().FullName, ex.StackTrace);
							this.uiManager.ShowErrorMessage(strMsg);
						}
						#endregion
					}
					handled = true;
					return;
				}

				if (commandName == CommandPrefix + "Uninstall") 
				{
					string magicalWord = varIn == null ? string.Empty : 
						varIn.ToString();

					this.Uninstall(magicalWord);
					handled = true;
					return;
				}
			}
		}

		/// <summary>
		/// Handles the progress of test discovery and execution.
		/// </summary>
		/// <param name="amount"></param>
		private void ExecutionProgressHandler(int amount) 
		{
			this.uiManager.ProgressBar.CurrentValue = amount;
		}
		#endregion

		#region [rgn] Execution and handlers

		private void ExecuteTests(StudioProperties properties, 
			SolutionTestSelection selection) 
		{
			// Open the log window.
			this.uiManager.ShowTestResultsPane();

			// Erase previous log pane contents.
			if (!properties.AppendToLogFile) 
			{
				this.uiManager.ClearTestResultsPane();
			}

			// Erase tasks in the error window.
			if (properties.ClearTasks) 
			{
				this.uiManager.ClearTestingTasks();
			}

			// Prepare UI for testing execution.
			Cursor.Current = Cursors.WaitCursor;
			this.uiManager.ProgressBar.TitleResourceName = "strMsgTestingStarted";
			this.uiManager.ProgressBar.MaximumValue = selection.Count;
			this.uiManager.ProgressBar.CurrentValue = 0;
			this.uiManager.ProgressBar.Show(true);
			this.configTester.OnTestExecutionProgress +=
				new ProgressDelegate(this.ExecutionProgressHandler);
			bool passed;
			try 
			{
				passed = this.configTester.RunTests(selection);
			}
			finally 
			{
				this.uiManager.ProgressBar.Show(false);
				this.configTester.OnTestExecutionProgress -=
					new ProgressDelegate(this.ExecutionProgressHandler);
				Cursor.Current = Cursors.Default;
			}
			
			// Display local test execution status after tests running.
			if (passed) 
			{
				this.uiManager.DisplayStatusBarMessage("strMsgAllTestsPassed");
			}
			else 
			{
				this.uiManager.DisplayStatusBarMessage("strMsgSomeTestsFailed");
			}
		}

		/// <summary>
		/// Adds message in the appropriate window/pane in the IDE when message
		/// is reported in the test execution.
		/// </summary>
		/// <param name="msg"></param>
		private void TestExecutionMsgHandler(string msg) 
		{
			this.uiManager.OutputTestResultMessage(msg);
		}

		/// <summary>
		/// Adds a task in the appropriate window/pane in the IDE when an issue is
		/// notified by the testing application.
		/// </summary>
		/// <param name="description"></param>
		/// <param name="category"></param>
		/// <param name="fileName"></param>
		/// <param name="lineNumber"></param>
		private void TestExecutionTaskHandler(string description, 
			TaskCategories category, string fileName, int lineNumber)
		{
			this.uiManager.AddTask(description, category, fileName, lineNumber);
		}

		/// <summary>
		/// Notifies the user interface manager a test selection has changed and
		/// an update of status information is required.
		/// </summary>
		private void TestSelectionChangedHandler() 
		{
			this.uiManager.RefreshCmdStatus();
		}
		#endregion

		#region [rgn] Licensing meethods

		/// <summary>
		/// Returns true if license limitations affect the execution of the tool.
		/// </summary>
		/// <returns></returns>
		private bool TrialLock() 
		{
			if (this.configTester == null)
			{
				return this.trialLock;
			}
			if (this.configTester.TestTargetMapping.CountOfTargetsWithTests 
				> trialThreshold) 
			{
				this.trialLock = true;
				this.uiManager.HierarchyToolWindow.Enable(false);
				this.uiManager.ShowInfoMessage(
					this._resManager.GetString("strMsgTrialLock"));
			}
			else 
			{
				this.trialLock = false;
				this.uiManager.HierarchyToolWindow.Enable(true);
			}

			return trialLock;
		}
		
		/// <summary>
		/// Returns true if license limitations affect the execution of the tool.
		/// </summary>
		/// <returns></returns>
		private bool TrialUnlock() 
		{
			if (this.configTester == null) 
			{
				return this.trialLock;
			}
			if (this.configTester.TestTargetMapping.CountOfTargetsWithTests 
				<= trialThreshold) 
			{
				this.trialLock = false;
				this.uiManager.HierarchyToolWindow.Enable(true);
			}
			return this.trialLock;
		}
		#endregion

		#region [rgn] Solution events handlers

		/// <summary>
		/// Upon solution opened event hander.
		/// </summary>
		private void OnSolutionOpened() 
		{
			// Let user know if another source code instrumentation tool is already
			// in place then do nothing.
			if (this.multiLock) 
			{
				return;
			}

			// Refresh the test hierachy.
			this.RefreshSolutionTestHierarchy();

			// Associate meta-information in the reflection model to the tree-view.
			this.uiManager.HierarchyToolWindow.Rebind();

			// Confirm trial user limitations (if any).
			this.TrialLock();
			
			// Load previous Studio setup (if any).
			this.ImportProfile();
			this.LoadHierarchyState();
		}

		/// <summary>
		/// Before the solution is being closed.
		/// </summary>
		/// <param name="fcancel"></param>
		private void OnQueryClosingSolution(ref bool fcancel) 
		{
			// No multiple-lock and not in the license limitations.
			if (this.multiLock || this.trialLock) 
			{
				return;
			}

			// Cache the current selection to save tied to the solution.
			this.SaveHierarchyState();
		}

		/// <summary>
		/// Upon solution closing event hander.
		/// </summary>
		///<remarks>
		/// It removes the targets in the model (leaving only the project nodes 
		/// that represent the solution).
		///</remarks>
		private void OnSolutionBeingClosed() 
		{
			// Let user know if another source code instrumentation tool is already
			// in place then do nothing.
			if (this.multiLock) 
			{
				return;
			}

			// In the free edition, this is how we try ending up a session of the
			// testing framework and restart a new one -from unsatisfied user.
			if (trialLock) 
			{
				this.trialLock = false;
			}

			try 
			{
				// Let the user know that the I/O (studio properties/mapping)
				// operation will be performed.
				Cursor.Current = Cursors.WaitCursor;

				// Removes previous information from the model.
				this.uiManager.HierarchyToolWindow.Model = null;
				this.uiManager.HierarchyToolWindow.Rebind();
				this.configTester.ClearAll();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		#region [rgn] Build support

		/// <summary>
		/// Returns true if the action type refers to producing build output(s).
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		private bool IsBuildProducing(vsBuildAction action) 
		{
			return vsBuildAction.vsBuildActionBuild == action 
				|| vsBuildAction.vsBuildActionRebuildAll == action;
		}

		/// <summary>
		/// Returns true if the action type refers to cleaning produced build
		/// outputs.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		private bool IsBuildCleaning(vsBuildAction action) 
		{
			return vsBuildAction.vsBuildActionClean == action;
		}

		/// <summary>
		/// Main entry point for post-build events. It basically reloads
		/// mishmatched test targets from the build managernthe test hierarchy, and 
		/// updates info in the model about testable targets within the solution.
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="action"></param>
		private void OnBuildDone(vsBuildScope scope, vsBuildAction action) 
		{
			// In utilization limits, do nothing.
			if (this.multiLock || this.trialLock) 
			{
				return;
			}

			#region [handlers]
			// Prepare testing mapping error handler.
			StudioProperties studioProps = new StudioProperties();
			TargetLoadErrorHandler hierarchyScanning = new TargetLoadErrorHandler(
				studioProps, this.uiManager, this._resManager);

			// Register the method for listening failures in the automation.
			HierarchyScanningFailureDelegate failureDelegate = 
				new HierarchyScanningFailureDelegate(hierarchyScanning.FailureHandler);
			
			#endregion

			// Fill the handlers up
			this.configTester.OnProjectsActionProgress +=
				new ProgressDelegate(this.ExecutionProgressHandler);
			this.PrepareSolutionScanProgBar("strMsgUpdatingOutdatedTargets");
			this.configTester.OnHierarchyScanningFailed += failureDelegate;
			
			try 
			{
				Cursor.Current = Cursors.WaitCursor;
				if (this.IsBuildProducing(action)) 
				{
					this.configTester.ReloadOutdatedTargets();
				}
				else if (this.IsBuildCleaning(action)) 
				{
					this.configTester.UnloadAllTargets();
				}
			}
			finally 
			{
				#region [clean hndl]
				this.uiManager.ProgressBar.Show(false);
				this.configTester.OnHierarchyScanningFailed -= failureDelegate;
				this.configTester.OnProjectsActionProgress -=
					new ProgressDelegate(this.ExecutionProgressHandler);
				this.uiManager.ClearStatusBarMessage();
				Cursor.Current = Cursors.Default;
				#endregion
			}

			// Confirm trial user limitations (if any).
			this.TrialLock();

			// Run the tests after build the product (if required to do so).
			if (!this.trialLock && IsBuildProducing(action) && studioProps.TestAfterBuild)
			{
				SolutionTestSelection selection;
				if (studioProps.AllTestsAfterBuild) 
				{
					selection = this.uiManager.HierarchyToolWindow.AllAsSelected;
				}
				else 
				{
					selection = this.uiManager.HierarchyToolWindow.ActiveSelection;
				}
				this.ExecuteTests(studioProps, selection);
			}
		}

		/// <summary>
		/// Upon changing configurations event handler (Debug/Release/other).
		/// </summary>
		private void OnConfigurationChanges(string GUID, int ID, object CustomIn, 
			object CustomOut) 
		{
			if (multiLock) 
			{
				return;
			}

			// Refresh the test hierachy.
			this.RefreshSolutionTestHierarchy();

			// Associate meta-information in the reflection model to the tree-view.
			this.uiManager.HierarchyToolWindow.Rebind();

			// Confirm trial user limitations (if any).
			this.TrialLock();
		}

		#endregion

		#region [rgn] Immediate project registration and handlers

		/// <summary>
		/// Upon a project being added to the solution: registers its test
		/// targets in the model.
		/// </summary>
		/// <param name="project"></param>
		private void OnProjectAdded(Project project) 
		{
			#region [locks]
			// In multi-lock, do nothing.
			if (this.multiLock) 
			{
				return;
			}
			#endregion

			#region [handlers]
			// Prepare testing mapping error handler.
			StudioProperties studioProps = new StudioProperties();
			TargetLoadErrorHandler hierarchyScanning = new TargetLoadErrorHandler(
				studioProps, this.uiManager, this._resManager);

			// Register the method for listening failures in the automation.
			HierarchyScanningFailureDelegate failureDelegate = 
				new HierarchyScanningFailureDelegate(hierarchyScanning.FailureHandler);
			#endregion

			// Fill up the error hndl
			this.configTester.OnHierarchyScanningFailed += failureDelegate;
			try 
			{
				this.configTester.AddProject(project);
			}
			finally 
			{
				#region [clean hndl]
				this.configTester.OnHierarchyScanningFailed -= failureDelegate;
				#endregion
			}

			// Confirm trial user limitations (if any).
			this.TrialLock();
		}

		/// <summary>
		/// Upon a project being removed from the solution: removes its test
		/// targets from the model.
		/// </summary>
		/// <param name="project"></param>
		private void OnProjectRemoved(Project project) 
		{
			// In multi-lock, do nothing.
			if (this.multiLock) 
			{
				return;
			}

			// Remove the project
			this.configTester.RemoveProject(project);

			// Out of trial limitations?
			this.TrialUnlock();
		}

		#endregion

		#region [rgn] Tasks handling

		/// <summary>
		/// Upon user click of a task item in the error window.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="navigateHandled"></param>
		private void TaskNavigated(TaskItem item, ref bool navigateHandled) 
		{
			if (item.FileName.Length > 0 && item.Line > 0 && uiManager != null) 
			{
				this.uiManager.NavigateToFile(item.FileName, item.Line);
				navigateHandled = true;
			}
		}
		#endregion

		#region [rgn] InternalTestHierarchy

		/// <summary>
		/// Brings up the test hierarchy just after adding a project or after any
		/// other reason that voids the hierarchy.
		/// </summary>
		private void RefreshSolutionTestHierarchy() 
		{
			#region [handlers]
			// Prepare testing mapping error handler.
			StudioProperties studioProps = new StudioProperties();
			TargetLoadErrorHandler hierarchyScanning = new TargetLoadErrorHandler(
				studioProps, this.uiManager, this._resManager);

			// Register the method for listening failures in the automation.
			HierarchyScanningFailureDelegate failureDelegate = 
				new HierarchyScanningFailureDelegate(hierarchyScanning.FailureHandler);
			#endregion

			try 
			{
				// Let the user know that the build operation will be performed.
				Cursor.Current = Cursors.WaitCursor;
				
				// Let the user know the references are being created.
				this.PrepareSolutionScanProgBar("strMsgScanningTestHierarchy");

				// Subscribe for event dispatching. 
				this.configTester.OnHierarchyScanningFailed += failureDelegate;
				this.configTester.OnProjectsActionProgress +=
					new ProgressDelegate(this.ExecutionProgressHandler);

				// Initialize the model for the tree-view and the tool-window for
				// managing tests.
				try 
				{
					this.uiManager.HierarchyToolWindow.Model = null;
					this.configTester.ReloadWholeSolution();
					this.uiManager.HierarchyToolWindow.Model = 
						this.configTester.TestTargetMapping;
				}
					#region Error handling
				finally 
				{
					this.uiManager.ProgressBar.Show(false);
					this.configTester.OnProjectsActionProgress -=
						new ProgressDelegate(this.ExecutionProgressHandler);
					this.configTester.OnHierarchyScanningFailed -= 
						failureDelegate;
				}
				#endregion

				this.uiManager.DisplayStatusBarMessage("strMsgBuiltTestHierarchy");
			}
			finally 
			{
				// Restore the default cursor.
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		#region [rgn] Uninstall routines

		/// <summary>
		/// Uninstalls binaries through the Windows Installer shell.
		/// </summary>
		private void Uninstall(string magicWord) 
		{
			if (UninstallMagicWord != magicWord) 
			{
				if (!this.uiManager.AskForConfirmation(
					this._resManager.GetString("strMsgUninstallConfirmation")))
				{
					return;
				}

				this.addInInstance.Connected = false;

				ProcessStartInfo pInfo = new ProcessStartInfo("msiexec.exe", 
					"/x {80FC39AE-FBFE-4783-9C62-9662D92C71D3}");

				// WindowsInstaller GUID registered for X-Unity.TestStudio
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo = pInfo;
				p.Start();
				this.applicationObject.Quit();
				return;
			}

			this.uiManager.DestroyCommandBars();
			this.addInInstance.Connected = false;
			UIManager.DestroyCommands(this.applicationObject);
			this.applicationObject.ExecuteCommand("File.Exit", "");
		}
		#endregion

		#region [rgn] Internal helper methods

		private void PrepareSolutionScanProgBar(string resName) 
		{
			this.uiManager.ProgressBar.CurrentValue = 0;
			this.uiManager.ProgressBar.MaximumValue = 
				this.applicationObject.Solution.Projects.Count;
			this.uiManager.ProgressBar.TitleResourceName = resName;
			this.uiManager.ProgressBar.Show(true);
		}

		/// <summary>
		/// Cache the current selection to save tied to the solution: this
		/// method documentation put it in simple words.
		/// </summary>
		private void SaveHierarchyState() 
		{
			try 
			{
				// Create configuration that holds selection state
				SolutionTestConfiguration conf = new SolutionTestConfiguration(
					this.uiManager.HierarchyToolWindow.ExpansionStatus.State);
				conf.Profiles.Add(TestProfileManager.DefaultProfileName, 
					this.uiManager.HierarchyToolWindow.ActiveSelection);

				// Save the configuration file with profiles in it.
				TestProfileManager.SaveConfiguration(
					applicationObject.Solution, conf);
			}
				// Be stablet enough not to crash the IDE on failure saving
				// customization info.
			catch (Exception) 
			{
			}
		}
		
		/// <summary>
		/// Cache the current selection to save tied to the solution: this
		/// method documentation put it in simple words.
		/// </summary>
		/// <param name="selectionState"></param>
		/// <param name="expansionState"></param>
		private void SaveHierarchyState(string selectionState, 
			string expansionState)
		{
			try 
			{
				// Create configuration that holds selection state
				SolutionTestSelection prof = new SolutionTestSelection();
				prof.State = selectionState;
				SolutionTestConfiguration conf = 
					new SolutionTestConfiguration(expansionState);
				conf.Profiles.Add(TestProfileManager.DefaultProfileName, 
					prof);

				// Save the configuration file with profiles in it.
				TestProfileManager.SaveConfiguration(
					applicationObject.Solution, conf);
			}
				// Be stablet enough not to crash the IDE on failure saving
				// customization info.
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Loads selection from file if it exists and etches the user interface 
		/// accordingly.
		/// </summary>
		private void LoadHierarchyState() 
		{
			try 
			{
				Solution sln = this.applicationObject.Solution;
				if (!TestProfileManager.IsConfigurationAvailable(sln)) 
				{
					// As long as the user has not saved any customization nor
					// selection, we are going to remain silent so as not to
					// annoy the user with pointless alerts.
					return;
				}
				SolutionTestConfiguration conf = 
					TestProfileManager.LoadConfiguration(sln);
				if (conf.Profiles.Contains(TestProfileManager.DefaultProfileName))
				{
					this.uiManager.HierarchyToolWindow.ActiveSelection =
						conf.Profiles[
						TestProfileManager.DefaultProfileName];
				}
				TreeExpansionStatus tree = new TreeExpansionStatus();
				tree.State = conf.TreeExpansionStatus;
				this.uiManager.HierarchyToolWindow.ExpansionStatus = tree;
			}
			catch (Exception) 
			{
			}
		}

		/// <summary>
		/// Imports the profile that earlier versions kept in the solution's
		/// globals into the solution's test configuration; a solution without
		/// one is left untouched.
		/// </summary>
		private void ImportProfile() 
		{
			Globals globals = this.applicationObject.Solution.Globals;
			foreach (string variable in new string[] {
				TestProfileManager.SelectionStateVar, TestProfileManager.ExpansionStateVar })
			{
				if (globals.VariableExists[variable] 
					&& globals[variable].ToString().Length > 0)
				{
					this.uiManager.DisplayStatusBarMessage("strMsgImportingProfile");
					TestProfileManager.ImportProfile(this.applicationObject.Solution);
					return;
				}
			}
		}
		#endregion
	}
	#endregion
}
