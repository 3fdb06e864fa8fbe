using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gartaro.XUnity.Tests
{
	/// <summary>
	/// The stand-in IDE with the add-in loaded, as devenv.exe starts it.
	/// </summary>
	internal sealed class Ide : IDisposable
	{
		public readonly DevEnv.DTE Dte;

		public Ide(string commandLine = "")
		{
			Dte = new DevEnv.DTE(commandLine);
			Dte.Form.Show();
			Dte.LoadAddIn();
		}

		/// <summary>
		/// The add-in's settings, as the Options page writes them.
		/// </summary>
		public static void Settings(bool displayLoadErrors = false, bool testAfterBuild = false, bool allTests = true, bool appendLog = false)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\7.0\Addins\XUnity.TestStudio\Settings");
			key.SetValue("DisplayLoadErrors", displayLoadErrors.ToString());
			key.SetValue("TestAfterBuild", testAfterBuild.ToString());
			key.SetValue("AllTestsAfterBuild", allTests.ToString());
			key.SetValue("AppendToLog", appendLog.ToString());
			key.SetValue("ClearTasks", "True");
		}

		public void Run(string command, string args = "")
		{
			Dte.ExecuteCommand(command, args);
		}

		/// <summary>
		/// Opens the example solution, without a saved test configuration, and shows its hierarchy.
		/// </summary>
		public void OpenExample(string folder = null)
		{
			folder = folder ?? Example.Folder;
			File.Delete(Path.Combine(folder, "Examples.testconfig"));
			Run("XUnity.TestStudio.ShowTestHierarchy");
			Run("File.OpenSolution", Path.Combine(folder, "Examples.sln"));
		}

		/// <summary>
		/// The text of the tree: a line a node, indented by depth, "-" for an unchecked node and
		/// "+" for an expanded one.
		/// </summary>
		public string TreeText
		{
			get
			{
				System.Text.StringBuilder text = new System.Text.StringBuilder();
				Action<TreeNodeCollection, string> add = null;
				add = (nodes, indent) =>
				{
					foreach(TreeNode node in nodes)
					{
						text.Append(indent + (node.Checked ? "" : "-") + (node.IsExpanded ? "+" : "") + node.Text + "\n");
						add(node.Nodes, indent + "  ");
					}
				};
				add(Tree.Nodes, "");
				return text.ToString();
			}
		}

		public TreeView Tree
		{
			get
			{
				foreach(DevEnv.Window window in Dte.Windows)
				{
					if(window.Caption == "Test Hierarchy")
					{
						return (TreeView)window.Control.Controls[0].Controls[0];
					}
				}
				return null;
			}
		}

		public TreeNode Node(params string[] path)
		{
			TreeNodeCollection nodes = Tree.Nodes;
			TreeNode node = null;
			foreach(string text in path)
			{
				node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
				nodes = node.Nodes;
			}
			return node;
		}

		public string Pane(string name)
		{
			return Dte.Output.OutputWindowPanes.Item(name).Text;
		}

		public IEnumerable<DevEnv.TaskItem> Tasks
		{
			get { return Dte.TaskList.TaskItems.Cast<DevEnv.TaskItem>(); }
		}

		public void Dispose()
		{
			if(!Dte.Form.IsDisposed)
			{
				Dte.Quit();
			}
			Dte.Form.Dispose();
		}
	}

	/// <summary>
	/// Answers the modal dialogs that open while it lives, as a person would, and keeps their texts.
	/// </summary>
	internal sealed class Dialogs : IDisposable
	{
		private readonly Timer _timer = new Timer();
		public readonly List<string> Messages = new List<string>();

		public Dialogs(DialogResult answer = DialogResult.OK, Action<Form> fill = null)
		{
			_timer.Interval = 50;
			_timer.Tick += delegate
			{
				foreach(Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					Messages.Add(null != text ? (string)text.GetValue(form) : form.Text);
					if(null != fill)
					{
						fill(form);
					}
					form.DialogResult = answer;
					form.Close();
				}
			};
			_timer.Start();
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}
}
