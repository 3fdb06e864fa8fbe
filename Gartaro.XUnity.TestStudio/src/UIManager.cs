using System;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

using EnvDTE;
using Microsoft.Office.Core;
using stdole;

using Gartaro.XUnity.TestStudioUI;

namespace Gartaro.XUnity.TestStudio
{
	#region Utility Classes

	/// <summary>
	/// Used to adapt Win32 handles to the Windows Forms IWin32Window interface.
	/// </summary>
	public partial class Win32WindowAdapter : IWin32Window 
	{ 
		public IntPtr Handle { get { return _handle; } }

		private IntPtr _handle;
	}

	#endregion

	/// <summary>
	/// Provides services related to the UI of the add-in.
	/// </summary>
	public class UIManager
	{
		#region Constants

		public const string CommandBarName = 		"X-Unity Test Studio";
		public const string PopupCommandBarName = 	"TestHierarcyPopup";

		// Task categories (differentiates our tasks from compiler errors, etc.).
		private static readonly string AppName =		"X-Unity Test Studio";
		public static readonly string TaskCategory =	"Unit Testing";

		// Helpfile support
		private const string DynaHelpAttrName = 		"keyword";
		private const string DynaHelpOutputPaneKeyword ="XTS.UI.TestExecutionResultsPane";		

		#endregion
		#region Data Members

		// VS.NET references.
		private EnvDTE._DTE			_DTEInstance;
		private EnvDTE.AddIn		_AddInInstance;
		private ResourceManager		_resManager;
		private string				_cmdPrefix;

		// Specific VS.NET references.
		private EnvDTE.Commands		_commands;
		private EnvDTE.Command		_cmdShowHierarchy;	
		private EnvDTE.Command		_cmdRun;
		private EnvDTE.Command		_cmdUninstall;		
		private CommandBars			_commandBars;
		private CommandBar			_commandBar;
		private CommandBarButton	_cmdButtonShow;
		private CommandBarButton	_cmdButtonRun;
		private CommandBarButton	_cmdButtonUninstall;

		// Test hierarchy tree control
		private TestTreeView		_treeView;
		
		// Progress bar wrapper
		private ProgressBarWrapper _progressBar;

		// Test results pane
		private OutputWindowPane	_testResultPane;
		private string				_testPaneName;

		// Task List
		private TaskList			_taskList;
		
		// Splash screen (window)
		private SplashScreen		_splashScreen;
		#endregion

		#region Construction/Destruction
		// The IDE's windows collection, through which the add-in works with the IDE.
		private static EnvDTE.Windows _IDEWindows;

		/// <summary>
		/// Binds the add-in to the windows collection of the IDE's application object.
		/// </summary>
		public static void RebindApplicationObject(EnvDTE.Windows windows)
		{
			_IDEWindows = windows;
		}

		public UIManager(EnvDTE._DTE DTEInstance, EnvDTE.AddIn AddInInstance, 
			string resName, string cmdPrefix)
		{
			_resManager		= new ResourceManager(resName, Assembly.GetExecutingAssembly());
			_cmdPrefix		= cmdPrefix;
			_DTEInstance	= DTEInstance;
			_AddInInstance	= AddInInstance;
			_commands		= DTEInstance.Commands;
			_commandBars	= (CommandBars) DTEInstance.CommandBars;
			_treeView		= new TestTreeView(_DTEInstance, _AddInInstance, this);
			_progressBar	= new ProgressBarWrapper(_DTEInstance);
			_taskList		= (TaskList) _DTEInstance.Windows.Item(
									EnvDTE.Constants.vsWindowKindTaskList).Object;
			_testPaneName	= _resManager.GetString(CaptionResourceIDs.TestResultsPane);
		}
	
		public void CreateCommands()
		{
			// AddNamedCommand takes the context list by reference, so each call gets a fresh empty
			// array rather than one the previous call may have filled.
			object[] contextGUIDS = new object[] { };
			try 
			{
				_cmdShowHierarchy = _commands.AddNamedCommand(_AddInInstance, 
																UICommands.ShowTestHierarchy, 
																_resManager.GetString(CmdNameResourceIDs.ShowHierarchy), 
																_resManager.GetString(CmdHintResourceIDs.ShowHierarchy), false, 
																(int) IconResourceIDs.ShowHierarchy, 
																ref (contextGUIDS), (int) vsCommandStatus.vsCommandStatusEnabled 
																+ (int) vsCommandStatus.vsCommandStatusSupported);
			} 
			catch (Exception) 
			{
				// If the command already exists, an exception is thrown here, but since we don't
				// need to do anything specific, we just ignore the exception.
			}
			try 
			{
				contextGUIDS = new object[] { };
				_cmdRun = _commands.AddNamedCommand(_AddInInstance, 
													UICommands.Run, 
													_resManager.GetString(CmdNameResourceIDs.Run),
													_resManager.GetString(CmdHintResourceIDs.Run),
													false, 
													(int) IconResourceIDs.Run, 
													ref (contextGUIDS), 
													(int) vsCommandStatus.vsCommandStatusUnsupported);
			} 
			catch (Exception) 
			{
				// If the command already exists, an exception is thrown here, but since we don't
				// need to do anything specific, we just ignore the exception.
			}
			try 
			{
				contextGUIDS = new object[] { };
				_cmdUninstall = _commands.AddNamedCommand(_AddInInstance, 
															UICommands.Uninstall, 
															_resManager.GetString(CmdNameResourceIDs.Uninstall),
															_resManager.GetString(CmdHintResourceIDs.Uninstall),
															false, 
															(int) IconResourceIDs.Uninstall, 
															ref (contextGUIDS), 
															(int) vsCommandStatus.vsCommandStatusEnabled 
															+ (int) vsCommandStatus.vsCommandStatusSupported);
			} 
			catch (Exception) 
			{
				// If the command already exists, an exception is thrown here, but since we don't
				// need to do anything specific, we just ignore the exception.
			}
		}
		
		/// <summary>
		/// Destroys the commands ("ShowHierarchy", "Run", "Uninstall") when the add-in is unloaded (not just disabled).
		/// </summary>
		public static void DestroyCommands(EnvDTE._DTE DTEInstance)
		{
			try
			{
				DTEInstance.Commands.Item(@"XUnity.TestStudio." + UICommands.ShowTestHierarchy, -1).Delete();
			}
			catch (Exception) 
			{
				// If the command doesn't exist, attempting to delete it will fail.
				// Regardless, we're ignoring exceptions here..
				// It's no big deal--the necessary thing is that the commands don't exist.
			}
			try
			{
				DTEInstance.Commands.Item(@"XUnity.TestStudio." + UICommands.Run, -1).Delete();
			}
			catch (Exception) 
			{
				// If the command doesn't exist, attempting to delete it will fail.
				// Regardless, we're ignoring exceptions here..
				// It's no big deal--the necessary thing is that the commands don't exist.
			}
			try
			{
				DTEInstance.Commands.Item(@"XUnity.TestStudio." + UICommands.Uninstall, -1).Delete();
			}
			catch (Exception) 
			{
				// If the command doesn't exist, attempting to delete it will fail.
				// Regardless, we're ignoring exceptions here..
				// It's no big deal--the necessary thing is that the commands don't exist.
			}
		}

		/// <summary>
		/// Attempts to find the specified command without casuing any exceptions to
		/// be thrown in VS.NET. We must do this in a non-destructive manner, and
		/// there doesn't appear to be a better way to check for its existence.
		/// </summary>
		private Command FindCommand(string cmdName)
		{
			try 
			{
				return _commands.Item(cmdName, -1);
			}
			catch (Exception) 
			{
				return null;
			}
		}
		
		/// <summary>
		/// Attempts to find the command bar without casuing any exceptions to
		/// be thrown in VS.NET. We must do this in a non-destructive manner, and
		/// there doesn't appear to be a better way to check for its existence.
		/// </summary>
		private CommandBar FindCommandBar()
		{
			try 
			{
				return _commandBars[CommandBarName];
			}
			catch (Exception) 
			{
				return null;
			}
		}

		public int FindRowIndex()
		{
			int maxId = 0;
			foreach (CommandBar commandBar in _commandBars)
			{
				if (commandBar.Visible && commandBar.Position == MsoBarPosition.msoBarTop
					&& commandBar.RowIndex > maxId) 
				{
					maxId = commandBar.RowIndex;
				}
			}

			// Places the toolbar on a new row below every visible top-docked bar. Example: visible
			// top bars on rows 0, 1 and 3 give 4.
			return maxId + 1;
		}
		
		public void CreateCommandBars()
		{
			// The commands are looked up by their full prefixed name because CreateCommands may
			// have skipped assigning them when they already existed.
			_cmdShowHierarchy = FindCommand(_cmdPrefix + UICommands.ShowTestHierarchy);			
			_cmdRun = FindCommand(_cmdPrefix + UICommands.Run);
			
			// check whether they are already there
			_commandBar = FindCommandBar();
			if (_commandBar == null) 
			{
				 _commandBar = ((CommandBar) (_DTEInstance.Commands.AddCommandBar(CommandBarName, 
					vsCommandBarType.vsCommandBarTypeToolbar,
					null, 
					_commandBars.Count)));
			}
			
			// Office command bar controls are indexed from 1, so deleting Controls[1] repeatedly
			// empties the bar; this runs even for a bar found from an earlier session so buttons
			// are never duplicated.
			while (_commandBar.Controls.Count > 0)
			{
				_commandBar.Controls[1].Delete(false);
			}

			// A missing command simply leaves its button off the bar instead of failing the whole
			// toolbar.
			if (_cmdShowHierarchy != null) 
			{
				_cmdButtonShow = (CommandBarButton)_cmdShowHierarchy.AddControl(_commandBar, 1);
				_cmdButtonShow.Style = MsoButtonStyle.msoButtonIcon;
			}
			
			if (_cmdRun != null) 
			{
				_cmdButtonRun = (CommandBarButton)_cmdRun.AddControl(_commandBar, 2);
				_cmdButtonRun.Style = MsoButtonStyle.msoButtonIconAndCaption;
			}
			
			_commandBar.Position = MsoBarPosition.msoBarTop;
			_commandBar.RowIndex = this.FindRowIndex();
		}

		/// <summary>
		/// Hide the toolbar in Visual Studio.NET.
		/// </summary>
		public void HideCommandBars()
		{
			if (_commandBar != null)
				_commandBar.Visible = false;
		}
		
		/// <summary>
		/// Show the toolbar in Visual Studio.NET.
		/// </summary>
		public void ShowCommandBars()
		{
			// A cached bar is only made visible again, so calling this on a visible bar is
			// harmless.
			if (_commandBar == null) 
			{
				_commandBar = FindCommandBar();
				if (_commandBar == null) 
					this.CreateCommandBars();
			}

			_commandBar.Visible = true;
		}
					
		#endregion
		#region Test Results Pane

		private OutputWindow GetOutputWindow()
		{
			Window w = _DTEInstance.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
			OutputWindow ow = (OutputWindow)w.Object;
			return ow;
		}

		public void CreateTestResultPane()
		{
			OutputWindow outputWindow = GetOutputWindow();
			ContextAttributes contextAttribs = outputWindow.Parent.ContextAttributes;
			contextAttribs.Add(DynaHelpAttrName, 
				DynaHelpOutputPaneKeyword, 
				vsContextAttributeType.vsContextAttributeLookup);
			
			OutputWindowPanes outputPanes = outputWindow.OutputWindowPanes;
			try 
			{
				// Item throws when no pane has that name, so the catch is the path that creates
				// the pane on first use; later calls reuse the existing pane.
				_testResultPane	= outputPanes.Item(_testPaneName);
			}
			catch (Exception) 
			{
				_testResultPane = outputPanes.Add(_testPaneName);
			}
			finally
			{
				outputPanes = null;
				outputWindow = null;
			}
		}
		
		public void ShowTestResultsPane()
		{
			// Requires CreateTestResultPane to have run first; unlike Clear and Output, there is
			// no null check here.
			_testResultPane.Activate();
		}

		public void ClearTestResultsPane()
		{
			if (_testResultPane != null)
				_testResultPane.Clear();
		}

		public void OutputTestResultMessage(string message)
		{
			if (_testResultPane != null)
				_testResultPane.OutputString(message);
		}

		#endregion

		#region Task List

		private struct TaskSubcategory
		{
			public static readonly string Unknown					= "Unknown";
			public static readonly string TestFailure 				= "Test Case Failures";
			public static readonly string TestError 				= "Test Case Errors";
			public static readonly string TestCriticalError			= "Test Case Critical Errors";
			public static readonly string SuiteInitializationFailure= "Test Suite Initialization Failures";
			public static readonly string SuiteInitializationCriticalError = "Test Suite Critical Initialization Errors";
			public static readonly string SuiteUninitializationFailure = "Test Suite Uninitialization Failures";
			public static readonly string SuiteUninitializationCriticalError = "Test Suite Critical Uninitialization Errors";
		}

		private enum IconResourceIDs
		{
			ShowHierarchy = 101,
			Run = 102,
			TestError = 104,
			TestFailure = 105,
			TestCriticalError = 106,
			SuiteFailure = 107,
			SuiteCriticalError = 108,
			Uninstall = 109,
			Navigate = 110
		}
		
		public void AddTask(string description, TaskCategories category, string fileName, int lineNumber)
		{
			string subCategory = TaskSubcategory.Unknown;
			object bitmap = null;
			vsTaskPriority priority = vsTaskPriority.vsTaskPriorityMedium;
			
			if (TaskCategories.TestFailure == category)
			{
				subCategory = TaskSubcategory.TestFailure;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.TestFailure, out bitmap);
			}
			else if (TaskCategories.TestError == category)
			{
				subCategory = TaskSubcategory.TestError;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.TestError, out bitmap);
			}
			else if (TaskCategories.TestCriticalError == category)
			{
				subCategory = TaskSubcategory.TestCriticalError;
				priority = vsTaskPriority.vsTaskPriorityHigh;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.TestCriticalError, out bitmap);
			}
			else if (TaskCategories.SuiteInitializationFailure == category)
			{
				subCategory = TaskSubcategory.SuiteInitializationFailure;
				priority = vsTaskPriority.vsTaskPriorityHigh;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.SuiteFailure, out bitmap);
			}
			else if (TaskCategories.SuiteInitializationCriticalError == category)
			{
				subCategory = TaskSubcategory.SuiteInitializationCriticalError;
				priority = vsTaskPriority.vsTaskPriorityHigh;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.SuiteCriticalError, out bitmap);
			}
			else if (TaskCategories.SuiteUninitializationFailure == category)
			{
				subCategory = TaskSubcategory.SuiteUninitializationFailure;
				priority = vsTaskPriority.vsTaskPriorityHigh;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.SuiteFailure, out bitmap);
			}
			else if (TaskCategories.SuiteUninitializationCriticalError == category)
			{
				subCategory = TaskSubcategory.SuiteUninitializationCriticalError;
				priority = vsTaskPriority.vsTaskPriorityHigh;
				OleImageLoader.LoadResPicture((uint) IconResourceIDs.SuiteCriticalError, out bitmap);
			}

			// The task list needs a non-negative line, so -1 (no known line) becomes 0. Example:
			// lineNumber -1 gives 0, lineNumber 42 stays 42.
			_taskList.TaskItems.Add(TaskCategory, subCategory, description, priority, bitmap, true, fileName, (-1 == lineNumber ? 0 : lineNumber), true, true);
		}
		
		public void ClearTestingTasks()
		{
			TaskItems taskItems = _taskList.TaskItems;
			System.Collections.ArrayList itemsToRemove = new System.Collections.ArrayList(taskItems.Count);

			// TaskItems is 1-based, so the loop runs 1..Count inclusive; deletion is deferred to
			// the second loop because deleting while indexing would shift later items and skip
			// some.
			for (int i = 1; i <= taskItems.Count; i++)
			{
				TaskItem task = taskItems.Item(i);
				// Only tasks whose category equals TaskCategory are removed, so compiler errors
				// and other tasks in the list are left alone.
				if (task.Category == TaskCategory)
					itemsToRemove.Add(task);
			}

			foreach (TaskItem task in itemsToRemove)
			{
				task.Delete();
			}
		}

		#endregion

		#region Test Hierarchy Tree View
		public TestTreeView HierarchyToolWindow
		{
			get { return _treeView; }
		}
		#endregion
		#region Progress Bar

		public ProgressBarWrapper ProgressBar
		{
			get	{ return _progressBar; }
		}

		#endregion

		#region Command IDs

		private struct CmdNameResourceIDs
		{
			public const string NavigateItemResName = "strPopupNavigate";
			public static readonly string ShowHierarchy 	= "strCmdTitleShowHierarchy";
			public static readonly string Run 				= "strCmdTitleRun";
			public static readonly string Uninstall			= "strCmdTitleUninstall";
		}

		private struct CmdHintResourceIDs
		{
			public static readonly string ShowHierarchy 	= "strCmdHintShowHierarchy";
			public static readonly string Run 				= "strCmdHintRun";
			public static readonly string Uninstall			= "strCmdHintUninstall";
		}

		#endregion

		#region Resource IDs
		private struct CaptionResourceIDs
		{
			public static readonly string TestResultsPane	= "strCapResultsPane";
		}
		
		private struct CommandBarResourceIDs
		{
			public static readonly string LocalName	= "strBarLocalName";
		}

		#endregion

		#region UI Miscellanea

		public void RefreshCmdStatus()
		{	
			if (_cmdRun == null)	
				_cmdRun = FindCommand(_cmdPrefix + UICommands.Run);
			// Reading IsAvailable has no stored result; the value is discarded. The hierarchy
			// command is then run with "refresh" as its argument.
			_ = _cmdRun.IsAvailable;
			_DTEInstance.ExecuteCommand(_cmdPrefix + UICommands.ShowTestHierarchy, "refresh");
		}

		public void DisplayStatusBarMessage(string msgResourceName)
		{
			_DTEInstance.StatusBar.Text = _resManager.GetString(msgResourceName);
		}
		
		public void ClearStatusBarMessage()
		{
			_DTEInstance.StatusBar.Text = string.Empty;
		}
		private DialogResult ShowMsgDialog(string msg, MessageBoxIcon icon)
		{
			return ShowMsgDialog(msg, MessageBoxButtons.OK, icon);
		}

		public DialogResult ShowMsgDialog(string msg, MessageBoxButtons buttons,
			MessageBoxIcon icon)
		{	
			// The caller's cursor (often a wait cursor during test runs) is saved and restored so
			// the dialog shows a normal pointer.
			Cursor tmp = Cursor.Current;
			Cursor.Current = Cursors.Default;			
			// Owning the dialog with the IDE main window keeps it modal to the IDE and on top of
			// it.
			IWin32Window wnd = new Win32WindowAdapter (_DTEInstance.MainWindow.HWnd);
			DialogResult result = MessageBox.Show(wnd, msg, 
				AppName, buttons, icon);
			wnd = null;
			Cursor.Current = tmp;

			return result;	
		}

		public void ShowErrorMessage(string msg)
		{
			ShowMsgDialog(msg, MessageBoxIcon.Exclamation);
		}
		
		public void ShowCriticalErrorMessage(string msg)
		{
			ShowMsgDialog(msg, MessageBoxIcon.Stop);
		}

		public void ShowInfoMessage(string msg)
		{
			ShowMsgDialog(msg, MessageBoxIcon.Information);
		}

		public bool AskForConfirmation(string msg)
		{
			return DialogResult.OK == 
				ShowMsgDialog(msg, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
		}

		public void DisplaySplashScreen()
		{
			// create, position, and display the splash window. We do this manually to support VS.NET 2002
			_splashScreen = new SplashScreen();
			// Centres the splash on the IDE window. Example: window Left 100, Width 1200, splash
			// Width 385 gives Left 100 + (600 - 192) = 508.
			_splashScreen.Left = _DTEInstance.MainWindow.Left + ((_DTEInstance.MainWindow.Width/2) - (_splashScreen.Width/2));
			_splashScreen.Top = _DTEInstance.MainWindow.Top + ((_DTEInstance.MainWindow.Height/2) - (_splashScreen.Height/2));
			// with some screen resolutions, we end up with an empty area
			// unless these size adjustments are made
			_splashScreen.Width = 385;
			_splashScreen.Height = 145;
			_splashScreen.Show();
			// force component to full paint right now; will prevent "odd" behavior
			// when main window is loading.
			_splashScreen.Invalidate();
			_splashScreen.Update();
		}
		
		public void HideSplashScreen()
		{
			// Requires DisplaySplashScreen to have run; the field is null afterwards, so calling
			// this twice throws.
			_splashScreen.Hide();
			_splashScreen.Dispose();
			_splashScreen = null;
		}

		public void DisplaySplashStatusMsg(string msgResName)
		{
			_splashScreen.StatusText = _resManager.GetString(msgResName);
		}

		public void DisplayEvaluationMessage()
		{
			EvaluationVersionMessage form = new EvaluationVersionMessage();
			IWin32Window wnd = new Win32WindowAdapter (_DTEInstance.MainWindow.HWnd);
			form.ShowDialog(wnd);
			form.Dispose();
			form = null;
			wnd = null;
		}

		#endregion

		public void DestroyCommandBars()
		{
			// it is against Microsoft's advice to actually release this command bar COM object.
			// We have to call DestroyCommandBars when VS.NET is closed because if it isn't,
			// certain types of unpredictable exceptions might occur ("{"A generic error
			//  occurred in GDI+."}").
			try 
			{
				if (null == _commandBar)
				{
					_commandBar = FindCommandBar();
					// When no bar was cached, the found bar is emptied first; FindCommandBar
					// returns null when no bar exists, and that case ends up in the catch.
					while (_commandBar.Controls.Count > 0)
					{
						_commandBar.Controls[1].Delete(false);
					}
				}
				System.Runtime.InteropServices.Marshal.ReleaseComObject(_commandBar);
				_commandBar = null;
				// The bar is looked up again by name for removal because the cached reference has
				// just been released.
				_DTEInstance.Commands.RemoveCommandBar(((CommandBars) _DTEInstance.CommandBars)[CommandBarName]);
			}
			catch (Exception e)
			{
				ShowMsgDialog (String.Format("Failed to remove X-Unity Test Studio command bar.\r\n\r\nException of type {0}\r\n\r\n{1}\r\n\r\n{2}", 
					e.GetType().FullName, e.Message, e.StackTrace), 
					MessageBoxIcon.Exclamation);
			}
			finally 
			{
				if (_commandBar != null) 
				{
					try 
					{
						// releases all objects created outside of VS.NET DTE
						Marshal.ReleaseComObject(_commandBar);
					}
					catch (Exception)
					{
						// don't really care..
					}
				}
				_commandBar = null;
			}

			// this hack allows the add-in to still be uninstalled after it is used.
			// This is because we haven't been able to release the COM object associated
			// with the popup menu, which still holds a reference to something in
			// our add-in somewhere.
			System.Threading.Thread.Sleep(500);
			// Toggling the Debug bar twice leaves its visibility unchanged; only the side effect
			// of the round trip is wanted.
			try 
			{
				((CommandBars) _DTEInstance.CommandBars)["Debug"].Visible = 
					!((CommandBars) _DTEInstance.CommandBars)["Debug"].Visible;
				((CommandBars) _DTEInstance.CommandBars)["Debug"].Visible = 
					!((CommandBars) _DTEInstance.CommandBars)["Debug"].Visible;
			}
			catch (Exception)
			{
				// do nothing
			}
		}

		public void NavigateToFile(string fileName, int lineNumber)
		{
			ItemOperations ops = _DTEInstance.ItemOperations;
			try 
			{
				Window w = ops.OpenFile(fileName, EnvDTE.Constants.vsViewKindTextView);
				try 
				{
					TextWindow tw = (TextWindow) w.Object;
					try 
					{

						// Each COM wrapper is released in its own finally, innermost first, so an
						// exception at any step still releases what was obtained.
						tw.ActivePane.Selection.GotoLine(lineNumber, false);
						tw.ActivePane.TryToShow(tw.ActivePane.Selection.AnchorPoint, vsPaneShowHow.vsPaneShowCentered, 0);
					}
					finally 
					{
						Marshal.ReleaseComObject(tw);
						tw = null;
					}
				}
				finally 
				{
					Marshal.ReleaseComObject(w);
					w = null;
				}
			}
			finally 
			{
				Marshal.ReleaseComObject(ops);
				ops = null;
			}
		}

		#region Popup menu

		public CommandBar CreateHierarchyTreeMenu()
		{
			CommandBar popupCommandBar = null;
			try 
			{
				// The indexer throws when no such bar exists; that is treated as "not found" and
				// the bar is created below.
				popupCommandBar = ((CommandBars) _DTEInstance.CommandBars)[PopupCommandBarName];
			}
			catch (Exception)
			{
				// we don't care
			}
			
			if (popupCommandBar == null) 
			{
				// Created as a temporary popup (last argument true), so it is not kept between IDE
				// sessions.
				popupCommandBar = ((CommandBars) _DTEInstance.CommandBars).Add(PopupCommandBarName, MsoBarPosition.msoBarPopup, false, true);

				try 
				{
					CommandBarButton navigateButton 
						= (CommandBarButton) popupCommandBar.Controls.Add(
												MsoControlType.msoControlButton, 1, 
												System.Reflection.Missing.Value, 
												System.Reflection.Missing.Value, 
												true);

					navigateButton.Caption = _resManager.GetString(
												CmdNameResourceIDs.NavigateItemResName);
				
					Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
											ManifestResourceNames.NavigateBitmap);
					try 
					{
						Image image = Image.FromStream(stream);
						// Mono has no OLE picture conversion; the button then keeps only its caption.
						try
						{
							navigateButton.Picture = PictureConverter.IPictureDispFromImage(
								image);
							// The cast assumes the embedded resource decodes to a Bitmap, which a .bmp
							// stream does.
							Bitmap bitmap = (Bitmap)image;
							navigateButton.Mask = PictureConverter.CreateMaskFromBitmap(bitmap);
						}
						catch (NotImplementedException)
						{
						}
					}
					finally
					{
						stream.Close();
					}
				}
				catch (Exception)
				{
					// On any failure the half-built popup is deleted before rethrowing, so the
					// next call starts from scratch instead of finding a bar without its button.
					((CommandBars) _DTEInstance.CommandBars)[PopupCommandBarName].Delete();
					throw;
				}
			}
			return popupCommandBar;
		}
		#endregion

		
	}
}
