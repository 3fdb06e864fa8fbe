// Stand-in for the Visual Studio .NET IDE: its main window, with the command bars as toolbars, the
// tool windows, text editors, the Properties grid, the Output window, the Task List, a Command
// Window and a status bar with progress.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace DevEnv
{
	public class MainForm : Form
	{
		private DTE _dte;
		private ToolStripPanel _bars = new ToolStripPanel();
		private TabControl _toolWindows = new TabControl();
		private TabControl _documents = new TabControl();
		private TabControl _bottom = new TabControl();
		private ComboBox _panes = new ComboBox();
		private TextBox _command = new TextBox();
		private ToolStripProgressBar _progress = new ToolStripProgressBar();
		private Hashtable _tabs = new Hashtable();

		public PropertyGrid PropertyGrid = new PropertyGrid();
		public TextBox OutputText = new TextBox();
		public ListView TaskListView = new ListView();
		public TextBox CommandLog = new TextBox();
		public ToolStripStatusLabel StatusLabel = new ToolStripStatusLabel();

		public MainForm(DTE dte)
		{
			_dte = dte;
			Text = "Visual Studio .NET (stand-in)";
			Size = new Size(1100, 760);

			_toolWindows.Dock = DockStyle.Left;
			_toolWindows.Width = 340;
			PropertyGrid.Dock = DockStyle.Right;
			PropertyGrid.Width = 280;
			_documents.Dock = DockStyle.Fill;
			_bottom.Dock = DockStyle.Bottom;
			_bottom.Height = 240;

			OutputText.Multiline = CommandLog.Multiline = true;
			OutputText.ReadOnly = CommandLog.ReadOnly = true;
			OutputText.ScrollBars = CommandLog.ScrollBars = ScrollBars.Both;
			OutputText.Dock = CommandLog.Dock = TaskListView.Dock = DockStyle.Fill;
			_panes.Dock = _command.Dock = DockStyle.Top;
			_panes.DropDownStyle = ComboBoxStyle.DropDownList;
			_panes.SelectedIndexChanged += delegate { ShowPaneText((OutputWindowPane)_panes.SelectedItem); };
			AddTab(_bottom, "Output", OutputText, _panes);
			TaskListView.View = View.Details;
			TaskListView.FullRowSelect = true;
			TaskListView.Columns.Add("Description", 600);
			TaskListView.Columns.Add("File", 300);
			TaskListView.Columns.Add("Line", 60);
			TaskListView.DoubleClick += delegate { if(1 == TaskListView.SelectedItems.Count) Run(delegate { Navigate((TaskItem)TaskListView.SelectedItems[0].Tag); }); };
			AddTab(_bottom, "Task List", TaskListView);
			_command.KeyDown += CommandKeyDown;
			AddTab(_bottom, "Command Window", CommandLog, _command);

			StatusStrip status = new StatusStrip();
			StatusLabel.Spring = true;
			StatusLabel.TextAlign = ContentAlignment.MiddleLeft;
			_progress.Visible = false;
			status.Items.Add(StatusLabel);
			status.Items.Add(_progress);
			_bars.Dock = DockStyle.Top;
			Controls.Add(_documents);
			Controls.Add(_toolWindows);
			Controls.Add(PropertyGrid);
			Controls.Add(_bottom);
			Controls.Add(_bars);
			Controls.Add(status);
			Application.Idle += delegate { UpdateButtons(); };
		}

		private static TabPage AddTab(TabControl tabs, string caption, params Control[] controls)
		{
			TabPage page = new TabPage(caption);
			page.Controls.AddRange(controls);
			tabs.TabPages.Add(page);
			return page;
		}

		/// <summary>
		/// Runs an action of the user; a failure is shown, as the IDE shows a failed command.
		/// </summary>
		public void Run(MethodInvoker action)
		{
			try
			{
				action();
			}
			catch(Exception e)
			{
				CommandLog.AppendText(e.Message + Environment.NewLine);
				MessageBox.Show(this, e.Message, Text);
			}
		}

		private void CommandKeyDown(object sender, KeyEventArgs e)
		{
			if(Keys.Enter == e.KeyCode)
			{
				string line = _command.Text.Trim();
				_command.Clear();
				CommandLog.AppendText(">" + line + Environment.NewLine);
				int space = line.IndexOf(' ');
				// The command name ends at the first space and the rest is its argument text; the
				// IDE's command aliases are not resolved here, so an alias reaches ExecuteCommand
				// as an unknown name.
				Run(delegate { _dte.ExecuteCommand(space < 0 ? line : line.Substring(0, space), space < 0 ? string.Empty : line.Substring(space + 1)); });
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Draws the visible top command bars as toolbars; a button executes its control.
		/// </summary>
		public void RefreshBars()
		{
			_bars.Controls.Clear();
			foreach(CommandBar bar in _dte.CommandBars)
			{
				// Only visible bars docked at the top are drawn, and each control becomes a plain
				// text button; the IDE also shows bars on the other edges, floating bars and
				// button icons.
				if(bar.Visible && MsoBarPosition.msoBarTop == bar.Position)
				{
					ToolStrip strip = new ToolStrip();
					strip.Text = bar.Name;
					foreach(CommandBarControl control in bar.Controls)
					{
						CommandBarControl item = control;
						strip.Items.Add(item.Caption, null, delegate { item.Execute(); }).Tag = item;
					}
					_bars.Join(strip);
				}
			}
			UpdateButtons();
		}

		/// <summary>
		/// A button of a command is enabled while its command is available.
		/// </summary>
		private void UpdateButtons()
		{
			foreach(ToolStrip strip in _bars.Controls)
			{
				foreach(ToolStripItem button in strip.Items)
				{
					foreach(Command command in _dte.Commands)
					{
						// A button is tied to a command by equal caption text, not by the command
						// its control was added for as in the IDE; where captions are shared, the
						// last matching command sets the button's state.
						if(command.ButtonText == button.Text)
						{
							button.Enabled = command.IsAvailable;
						}
					}
				}
			}
		}

		public void AddToolWindow(Window window)
		{
			window.Control.Dock = DockStyle.Fill;
			_tabs[window] = AddTab(_toolWindows, window.Caption, window.Control);
		}

		public void AddDocument(Window window)
		{
			window.Control.Dock = DockStyle.Fill;
			_tabs[window] = AddTab(_documents, window.Caption, window.Control);
		}

		public void ShowWindow(Window window)
		{
			TabPage page = (TabPage)_tabs[window];
			if(null != page)
			{
				((TabControl)page.Parent).SelectedTab = page;
			}
		}

		public void RemoveWindow(Window window)
		{
			TabPage page = (TabPage)_tabs[window];
			if(null != page)
			{
				page.Parent.Controls.Remove(page);
				_tabs.Remove(window);
			}
		}

		public void AddPane(OutputWindowPane pane)
		{
			_panes.Items.Add(pane);
			_panes.DisplayMember = "Name";
		}

		public void ShowPane(OutputWindowPane pane)
		{
			_bottom.SelectedIndex = 0;
			_panes.SelectedItem = pane;
		}

		public void ShowPaneText(OutputWindowPane pane)
		{
			if(pane == _panes.SelectedItem)
			{
				OutputText.Text = pane.Text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
				OutputText.Select(OutputText.TextLength, 0);
				OutputText.ScrollToCaret();
			}
		}

		public void RefreshTasks(IList items)
		{
			TaskListView.Items.Clear();
			foreach(TaskItem task in items)
			{
				ListViewItem row = new ListViewItem(new string[] { task.Description, task.FileName, task.Line.ToString() });
				row.Tag = task;
				TaskListView.Items.Add(row);
			}
		}

		/// <summary>
		/// A task was double-clicked: the add-in is asked first, else the IDE opens the file at the
		/// line itself.
		/// </summary>
		public void Navigate(TaskItem task)
		{
			if(!(bool)_dte.Fire(_dte.Events.TaskListEvents.TaskNavigated, ComProxy.Wrap(task), false)[1] && task.FileName.Length > 0)
			{
				Window window = _dte.ItemOperations.OpenFile(task.FileName, EnvDTE.Constants.vsViewKindTextView);
				((TextSelection)window.Selection).GotoLine(task.Line, false);
			}
		}

		public void ShowProgress(bool show, string label, int amount, int total)
		{
			_progress.Visible = show;
			if(show)
			{
				StatusLabel.Text = label;
				_progress.Maximum = Math.Max(1, total);
				_progress.Value = Math.Max(0, Math.Min(amount, _progress.Maximum));
			}
		}

		/// <summary>
		/// Tools > Options: the add-in's page in a dialog; OK saves it, Cancel drops it.
		/// </summary>
		public void ShowOptions()
		{
			// Only the add-in's page is shown, created from a fixed ProgId; the IDE's Options
			// dialog shows all pages in a tree.
			Control page = (Control)ComRegistry.CreateObject("XUnity.TestStudioProperties");
			EnvDTE.IDTToolsOptionsPage options = (EnvDTE.IDTToolsOptionsPage)page;
			options.OnAfterCreated((EnvDTE.DTE)ComProxy.Wrap(_dte));
			using(Form dialog = new Form())
			{
				Button ok = new Button();
				Button cancel = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				FlowLayoutPanel buttons = new FlowLayoutPanel();
				buttons.Dock = DockStyle.Bottom;
				buttons.FlowDirection = FlowDirection.RightToLeft;
				buttons.Height = 36;
				buttons.Controls.AddRange(new Control[] { cancel, ok });
				page.Dock = DockStyle.Fill;
				dialog.Text = "Options - X-Unity Test Studio";
				dialog.ClientSize = new Size(420, 340);
				dialog.Controls.Add(page);
				dialog.Controls.Add(buttons);
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				if(DialogResult.OK == dialog.ShowDialog(this))
				{
					options.OnOK();
				}
				else
				{
					options.OnCancel();
				}
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if(null != _dte.AddIn && _dte.AddIn.Connected)
			{
				_dte.Quit();
			}
			base.OnFormClosing(e);
		}
	}
}
