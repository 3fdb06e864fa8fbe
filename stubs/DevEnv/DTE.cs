// Stand-in for the Visual Studio .NET IDE: the application object (DTE), the add-in object, the
// commands and the events. It creates the add-in by its ProgId and calls it as the IDE does, and it
// catches and logs what the add-in's event handlers throw, as the IDE ignores failing event sinks.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;

namespace DevEnv
{
	public class DTE : IStandIn
	{
		public Type Interface { get { return typeof(_DTE); } }

		public MainForm Form { get; private set; }
		public Commands Commands { get; private set; }
		public Windows Windows { get; private set; }
		public Events Events { get; private set; }
		public Solution Solution { get; private set; }
		public StatusBar StatusBar { get; private set; }
		public ItemOperations ItemOperations { get; private set; }
		public Microsoft.Office.Core.CommandBars CommandBars { get; private set; }
		public string CommandLineArguments { get; private set; }
		public Window MainWindow { get; private set; }
		public Window ActiveWindow { get { return Windows.Active ?? MainWindow; } }
		public AddIn AddIn { get; private set; }
		public OutputWindow Output { get; private set; }
		public TaskList TaskList { get; private set; }

		public DTE(string commandLineArguments)
		{
			CommandLineArguments = commandLineArguments;
			CommandBars = new Microsoft.Office.Core.CommandBars();
			Commands = new Commands(this);
			Events = new Events();
			Solution = new Solution(this);
			ItemOperations = new ItemOperations(this);
			Form = new MainForm(this);
			StatusBar = new StatusBar(Form);
			MainWindow = new Window(this, "MainWindow", "Visual Studio .NET", null, Form);
			Windows = new Windows(this);
			TaskList = new TaskList(this);
			Output = new OutputWindow(this);
			Windows.Add(new Window(this, Constants.vsWindowKindTaskList, "Task List", TaskList, Form.TaskListView));
			Windows.Add(Output.Parent = new Window(this, Constants.vsWindowKindOutput, "Output", Output, Form.OutputText));
		}

		/// <summary>
		/// Creates the add-in from its ProgId and connects it as the IDE does at start-up; the
		/// stand-in keeps no command table, so the add-in sets up its UI at every start, in an
		/// instance that is unloaded before a new one is loaded for the session.
		/// </summary>
		public void LoadAddIn()
		{
			AddIn = new AddIn(this, ComRegistry.CreateObject(AddIn.ProgId));
			Array custom = new object[0];
			((IDTExtensibility2)AddIn.Object).OnConnection(ComProxy.Wrap(this), ext_ConnectMode.ext_cm_UISetup, ComProxy.Wrap(AddIn), ref custom);
			AddIn.Disconnect(ext_DisconnectMode.ext_dm_UISetupComplete);
			AddIn = new AddIn(this, ComRegistry.CreateObject(AddIn.ProgId));
			IDTExtensibility2 addIn = (IDTExtensibility2)AddIn.Object;
			addIn.OnConnection(ComProxy.Wrap(this), ext_ConnectMode.ext_cm_Startup, ComProxy.Wrap(AddIn), ref custom);
			addIn.OnStartupComplete(ref custom);
			Form.RefreshBars();
		}

		/// <summary>
		/// Runs a command as the Command Window does: the IDE's own or an add-in's.
		/// </summary>
		public void ExecuteCommand(string CommandName, string CommandArgs)
		{
			CommandArgs = (CommandArgs ?? string.Empty).Trim();
			switch(CommandName)
			{
				case "File.OpenSolution": OpenSolution(CommandArgs.Trim('"')); break;
				case "File.CloseSolution": CloseSolution(); break;
				case "File.Exit": Quit(); break;
				case "File.AddExistingProject": AddProject(CommandArgs.Trim('"')); break;
				case "Project.Remove": RemoveProject(CommandArgs.Trim('"')); break;
				case "Build.BuildSolution": Build("build", vsBuildAction.vsBuildActionBuild); break;
				case "Build.RebuildSolution": Build("build --no-incremental", vsBuildAction.vsBuildActionRebuildAll); break;
				case "Build.CleanSolution": Build("clean", vsBuildAction.vsBuildActionClean); break;
				case "Build.SolutionConfigurations": ChangeConfiguration(CommandArgs); break;
				case "Tools.Options": Form.ShowOptions(); break;
				default: Commands.Find(CommandName).Run(CommandArgs); break;
			}
			if(!Form.IsDisposed)
			{
				Form.RefreshBars();
			}
		}

		public void OpenSolution(string fileName)
		{
			CloseSolution();
			Solution.Open(Path.GetFullPath(fileName));
			Fire(Events.SolutionEvents.Opened);
		}

		/// <summary>
		/// Asks the add-in, then closes the solution; false when the closing was cancelled.
		/// </summary>
		public bool CloseSolution()
		{
			if(!Solution.IsOpen)
			{
				return true;
			}
			if((bool)Fire(Events.SolutionEvents.QueryCloseSolution, false)[0])
			{
				return false;
			}
			Fire(Events.SolutionEvents.BeforeClosing);
			if(!Solution.Saved)
			{
				Solution.SaveGlobals();
			}
			Solution.Close();
			return true;
		}

		public void AddProject(string fileName)
		{
			Uri solution = new Uri(Solution.FileName);
			Project project = new Project(this, Uri.UnescapeDataString(solution.MakeRelativeUri(new Uri(Path.GetFullPath(fileName))).ToString()).Replace('/', '\\'));
			Solution.Projects.Add(project);
			Fire(Events.SolutionEvents.ProjectAdded, ComProxy.Wrap(project));
		}

		public void RemoveProject(string name)
		{
			foreach(Project project in Solution.Projects)
			{
				if(project.Name == name)
				{
					Solution.Projects.Remove(project);
					Fire(Events.SolutionEvents.ProjectRemoved, ComProxy.Wrap(project));
					return;
				}
			}
			throw new ArgumentException("No project named " + name);
		}

		/// <summary>
		/// Builds or cleans the C# projects of the solution for the active configuration with the
		/// .NET SDK (it builds no Visual C++ project), then tells that the build is done.
		/// </summary>
		private void Build(string verb, vsBuildAction action)
		{
			foreach(Project project in Solution.Projects)
			{
				if(!project.IsVC)
				{
					ProcessStartInfo start = new ProcessStartInfo("dotnet", verb + " \"" + project.FullName + "\" -nologo -c " + Solution.SolutionBuild.ActiveConfiguration.Name);
					start.UseShellExecute = false;
					start.RedirectStandardOutput = true;
					using(System.Diagnostics.Process build = System.Diagnostics.Process.Start(start))
					{
						Output.Item("Build").OutputString(build.StandardOutput.ReadToEnd());
						build.WaitForExit();
					}
				}
			}
			Fire(Events.BuildEvents.OnBuildDone, vsBuildScope.vsBuildScopeSolution, action);
		}

		/// <summary>
		/// Switches the active configuration, as the configuration box of the IDE's build
		/// toolbar does with its command.
		/// </summary>
		private void ChangeConfiguration(string name)
		{
			const string BuildGroup = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";
			if(!Solution.SolutionBuild.Names.Contains(name))
			{
				throw new ArgumentException("No configuration named " + name);
			}
			Solution.SolutionBuild.Active = Solution.SolutionBuild.Names.IndexOf(name);
			Fire(Events.get_CommandEvents(BuildGroup, 684).AfterExecute, BuildGroup, 684, null, null);
		}

		/// <summary>
		/// Exits: the add-in is told and disconnected, then the solution is closed.
		/// </summary>
		public void Quit()
		{
			if(null != AddIn && AddIn.Connected)
			{
				Array custom = new object[0];
				((IDTExtensibility2)AddIn.Object).OnBeginShutdown(ref custom);
				AddIn.Disconnect(ext_DisconnectMode.ext_dm_HostShutdown);
			}
			CloseSolution();
			Form.Close();
		}

		/// <summary>
		/// Raises an event to its handlers; what a handler throws is logged, and the arguments come
		/// back with the values that the handlers set.
		/// </summary>
		public object[] Fire(Delegate handlers, params object[] args)
		{
			if(null != handlers)
			{
				foreach(Delegate handler in handlers.GetInvocationList())
				{
					try
					{
						handler.DynamicInvoke(args);
					}
					catch(System.Reflection.TargetInvocationException e)
					{
						Log("Event handler " + handler.Method.Name + " failed: " + e.InnerException);
					}
				}
			}
			return args;
		}

		public void Log(string message)
		{
			Output.Item("Debug").OutputString(message + Environment.NewLine);
		}
	}

	public class AddIn
	{
		public const string ProgId = "XUnity.TestStudio";
		private DTE _dte;
		private bool _connected = true;

		public AddIn(DTE dte, object addIn)
		{
			_dte = dte;
			Object = addIn;
		}

		public object Object { get; private set; }
		public string ProgID { get { return ProgId; } }

		public bool Connected
		{
			get { return _connected; }
			set
			{
				if(!value && _connected)
				{
					Disconnect(ext_DisconnectMode.ext_dm_UserClosed);
				}
			}
		}

		internal void Disconnect(ext_DisconnectMode mode)
		{
			_connected = false;
			Array custom = new object[0];
			((IDTExtensibility2)Object).OnDisconnection(mode, ref custom);
		}
	}

	public class Commands : IEnumerable
	{
		private DTE _dte;
		private ArrayList _commands = new ArrayList();

		public Commands(DTE dte)
		{
			_dte = dte;
		}

		public int Count { get { return _commands.Count; } }

		/// <summary>
		/// A command by its full name or by its 1-based index.
		/// </summary>
		public Command Item(object index, int ID)
		{
			return index is int ? (Command)_commands[(int)index - 1] : Find((string)index);
		}

		internal Command Find(string name)
		{
			foreach(Command command in _commands)
			{
				if(string.Equals(command.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return command;
				}
			}
			throw new ArgumentException("Command \"" + name + "\" is not valid.");
		}

		public Command AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip,
			bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			string fullName = AddInInstance.ProgID + "." + Name;
			foreach(Command command in _commands)
			{
				if(command.Name == fullName)
				{
					throw new ArgumentException("A command named " + fullName + " already exists.");
				}
			}
			Command added = new Command(_dte, fullName, ButtonText);
			_commands.Add(added);
			return added;
		}

		internal void Remove(Command command)
		{
			_commands.Remove(command);
		}

		public object AddCommandBar(string Name, vsCommandBarType Type, object CommandBarParent, int Position)
		{
			return _dte.CommandBars.Add(Name, Microsoft.Office.Core.MsoBarPosition.msoBarTop, false, false);
		}

		public void RemoveCommandBar(object CommandBar)
		{
			((Microsoft.Office.Core.CommandBar)CommandBar).Delete();
		}

		public IEnumerator GetEnumerator()
		{
			return _commands.GetEnumerator();
		}
	}

	/// <summary>
	/// A command of the add-in, which runs in the add-in instance loaded now.
	/// </summary>
	public class Command
	{
		private DTE _dte;

		public Command(DTE dte, string name, string buttonText)
		{
			_dte = dte;
			Name = name;
			ButtonText = buttonText;
		}

		public string Name { get; private set; }
		public string ButtonText { get; private set; }

		/// <summary>
		/// What the add-in's QueryStatus answers.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				if(!_dte.AddIn.Connected)
				{
					return false;
				}
				vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported;
				object text = null;
				((IDTCommandTarget)_dte.AddIn.Object).QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
				return 0 != (status & vsCommandStatus.vsCommandStatusEnabled);
			}
		}

		public void Delete()
		{
			_dte.Commands.Remove(this);
		}

		/// <summary>
		/// Puts a button that runs this command on a command bar.
		/// </summary>
		public object AddControl(object Owner, int Position)
		{
			Microsoft.Office.Core.CommandBarButton button = (Microsoft.Office.Core.CommandBarButton)((Microsoft.Office.Core.CommandBar)Owner).Controls.Add(
				Microsoft.Office.Core.MsoControlType.msoControlButton, 1, null, Position, true);
			button.Caption = ButtonText;
			button.Click += delegate { _dte.Form.Run(delegate { _dte.ExecuteCommand(Name, string.Empty); }); };
			return button;
		}

		/// <summary>
		/// Runs the command through the add-in's Exec; no arguments reach it as null.
		/// </summary>
		internal void Run(string args)
		{
			if(!IsAvailable)
			{
				throw new InvalidOperationException("Command \"" + Name + "\" is not available.");
			}
			object varIn = 0 == args.Length ? null : args;
			object varOut = null;
			bool handled = false;
			((IDTCommandTarget)_dte.AddIn.Object).Exec(Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
		}
	}

	public class Events
	{
		private Hashtable _commandEvents = new Hashtable();

		public Events()
		{
			SolutionEvents = new SolutionEvents();
			BuildEvents = new BuildEvents();
			TaskListEvents = new TaskListEvents();
		}

		public SolutionEvents SolutionEvents { get; private set; }
		public BuildEvents BuildEvents { get; private set; }
		public TaskListEvents TaskListEvents { get; private set; }

		/// <summary>
		/// The events of one command, by its group guid and id.
		/// </summary>
		public CommandEvents get_CommandEvents(string Guid, int ID)
		{
			string key = Guid.ToUpperInvariant() + ID;
			if(!_commandEvents.Contains(key))
			{
				_commandEvents[key] = new CommandEvents();
			}
			return (CommandEvents)_commandEvents[key];
		}

		public TaskListEvents get_TaskListEvents(string Filter)
		{
			return TaskListEvents;
		}
	}

	public class SolutionEvents
	{
		public _dispSolutionEvents_OpenedEventHandler Opened;
		public _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
		public _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
		public _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
		public _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;

		public void add_Opened(_dispSolutionEvents_OpenedEventHandler h) { Opened += h; }
		public void remove_Opened(_dispSolutionEvents_OpenedEventHandler h) { Opened -= h; }
		public void add_QueryCloseSolution(_dispSolutionEvents_QueryCloseSolutionEventHandler h) { QueryCloseSolution += h; }
		public void remove_QueryCloseSolution(_dispSolutionEvents_QueryCloseSolutionEventHandler h) { QueryCloseSolution -= h; }
		public void add_BeforeClosing(_dispSolutionEvents_BeforeClosingEventHandler h) { BeforeClosing += h; }
		public void remove_BeforeClosing(_dispSolutionEvents_BeforeClosingEventHandler h) { BeforeClosing -= h; }
		public void add_ProjectAdded(_dispSolutionEvents_ProjectAddedEventHandler h) { ProjectAdded += h; }
		public void remove_ProjectAdded(_dispSolutionEvents_ProjectAddedEventHandler h) { ProjectAdded -= h; }
		public void add_ProjectRemoved(_dispSolutionEvents_ProjectRemovedEventHandler h) { ProjectRemoved += h; }
		public void remove_ProjectRemoved(_dispSolutionEvents_ProjectRemovedEventHandler h) { ProjectRemoved -= h; }
	}

	public class BuildEvents
	{
		public _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;
		public void add_OnBuildDone(_dispBuildEvents_OnBuildDoneEventHandler h) { OnBuildDone += h; }
		public void remove_OnBuildDone(_dispBuildEvents_OnBuildDoneEventHandler h) { OnBuildDone -= h; }
	}

	public class CommandEvents
	{
		public _dispCommandEvents_AfterExecuteEventHandler AfterExecute;
		public void add_AfterExecute(_dispCommandEvents_AfterExecuteEventHandler h) { AfterExecute += h; }
		public void remove_AfterExecute(_dispCommandEvents_AfterExecuteEventHandler h) { AfterExecute -= h; }
	}

	public class TaskListEvents
	{
		public _dispTaskListEvents_TaskNavigatedEventHandler TaskNavigated;
		public void add_TaskNavigated(_dispTaskListEvents_TaskNavigatedEventHandler h) { TaskNavigated += h; }
		public void remove_TaskNavigated(_dispTaskListEvents_TaskNavigatedEventHandler h) { TaskNavigated -= h; }
	}
}
