/*
 * Wraps a check-box TreeView of targets, suites and cases and turns its events into typed events
 * for the host. A user's check change is pushed down to every descendant and up to each ancestor,
 * which stays checked while any of its children is. While the tree sets Checked itself,
 * _autoChecking makes treeView_AfterCheck ignore those changes instead of recursing. Callers
 * making many changes bracket them with LockAutoChecking and UnlockAutoChecking, so the tree is
 * reconciled and OnTestSelectionChanged raised once at the end. A double-click and the popup
 * menu's first button both go through Navigate.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Gartaro.XUnity.TestStudioUI
{
	public delegate void NodeSelectedDelegate(CustomNodeBase node);
	public delegate void SelectionChangedDelegate();
	public delegate void TestCaseDoubleClickEventHandler(CustomNodeBase node);
	public delegate void TestSuiteDoubleClickEventHandler(CustomNodeBase node);

	/// <summary>
	/// The test hierarchy: a check-box tree of test targets, their suites and their cases.
	/// Checking or unchecking a node does the same to every node below it, and a parent is
	/// checked while any of its children is.
	/// </summary>
	public class TestTree : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TreeView treeView;
		private TestTargetNodeCollection _targetNodes;
		private CommandBar _popupMenu;
		/// <summary>
		/// The number of open LockAutoChecking calls; check changes only get reconciled while it is
		/// zero.
		/// </summary>
		private int _autoCheckingLocks;
		private bool _autoChecking;
		/// <summary>
		/// Set when a check changes while locked, so that the final unlock knows it must reconcile.
		/// </summary>
		private bool _changedWhileLocked;

		public event NodeSelectedDelegate OnTargetNodeSelected;
		public event NodeSelectedDelegate OnSuiteNodeSelected;
		public event NodeSelectedDelegate OnCaseNodeSelected;
		public event SelectionChangedDelegate OnTestSelectionChanged;
		public event TestCaseDoubleClickEventHandler TestCaseDoubleClick;
		public event TestSuiteDoubleClickEventHandler TestSuiteDoubleClick;

		public TestTree()
		{
			this.treeView = new System.Windows.Forms.TreeView();
			this.treeView.CheckBoxes = true;
			this.treeView.HideSelection = false;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.AfterCheck += new TreeViewEventHandler(this.treeView_AfterCheck);
			this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
			this.treeView.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
			this.treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
			this.Controls.Add(this.treeView);
			_targetNodes = new TestTargetNodeCollection(this.treeView.Nodes);
		}

		public TestTargetNodeCollection TestTargetNodes
		{
			get { return _targetNodes; }
		}

		/// <summary>
		/// The menu shown on right-click over a suite or case; its first button navigates to the
		/// node's source, as a double-click does.
		/// </summary>
		public CommandBar PopupMenuEx
		{
			get { return _popupMenu; }
			set
			{
				// Office command bar controls are indexed from 1, so Controls[1] on the next line
				// is the first button.
				_popupMenu = value;
				((CommandBarButton)_popupMenu.Controls[1]).Click += new _CommandBarButtonEvents_ClickEventHandler(this.navigateButton_Click);
			}
		}

		public void BeginUpdate() { this.treeView.BeginUpdate(); }
		public void EndUpdate() { this.treeView.EndUpdate(); }
		public void Clear() { this.treeView.Nodes.Clear(); }
		public void ExpandAll() { this.treeView.ExpandAll(); }

		public void LockAutoChecking()
		{
			_autoCheckingLocks++;
		}

		/// <summary>
		/// When the last lock goes, check marks changed while locked are brought in line with the
		/// automatic checking and announced once.
		/// </summary>
		public void UnlockAutoChecking()
		{
			_autoCheckingLocks--;
			// A nested unlock, or a final one with no change recorded, neither rechecks the tree
			// nor notifies.
			if(0 == _autoCheckingLocks && _changedWhileLocked)
			{
				_changedWhileLocked = false;
				_autoChecking = true;
				try
				{
					ApplyAutoChecking(this.treeView.Nodes);
				}
				finally
				{
					_autoChecking = false;
				}
				RaiseSelectionChanged();
			}
		}

		/// <summary>
		/// Nothing below an unchecked node is checked, and a node with children is checked while
		/// any of them is.
		/// </summary>
		private static void ApplyAutoChecking(TreeNodeCollection nodes)
		{
			foreach(TreeNode node in nodes)
			{
				// Checked parents are reconciled bottom-up, and unchecked nodes push their state
				// down. For example, with a checked target, suite A checked but all its cases
				// unchecked, and suite B unchecked: A becomes unchecked, B's cases get unchecked,
				// and so the target becomes unchecked.
				if(node.Checked && 0 < node.Nodes.Count)
				{
					ApplyAutoChecking(node.Nodes);
					bool anyChecked = false;
					foreach(TreeNode child in node.Nodes)
					{
						anyChecked |= child.Checked;
					}
					node.Checked = anyChecked;
				}
				else
				{
					CheckChildren(node);
				}
			}
		}

		private void RaiseSelectionChanged()
		{
			if(null != OnTestSelectionChanged)
			{
				OnTestSelectionChanged();
			}
		}

		private void treeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if(_autoChecking)
			{
				return;
			}
			if(0 < _autoCheckingLocks)
			{
				// The change is only noted here; UnlockAutoChecking reconciles the whole tree
				// later.
				_changedWhileLocked = true;
				return;
			}

			_autoChecking = true;
			try
			{
				CheckChildren(e.Node);
				// Walks up to the root; unchecking a suite's last checked case unchecks the suite,
				// and also the target if no other suite is checked.
				for(TreeNode parent = e.Node.Parent; null != parent; parent = parent.Parent)
				{
					bool anyChecked = false;
					foreach(TreeNode child in parent.Nodes)
					{
						anyChecked |= child.Checked;
					}
					parent.Checked = anyChecked;
				}
			}
			finally
			{
				_autoChecking = false;
			}
			// Raised once per user check, after the cascade, not once for each node it changed.
			RaiseSelectionChanged();
		}

		private static void CheckChildren(TreeNode node)
		{
			foreach(TreeNode child in node.Nodes)
			{
				child.Checked = node.Checked;
				CheckChildren(child);
			}
		}

		private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Any node that is neither a target nor a suite is reported as a case.
			NodeSelectedDelegate selected = OnCaseNodeSelected;
			if(e.Node is TestTargetTreeNode)
			{
				selected = OnTargetNodeSelected;
			}
			else if(e.Node is TestSuiteTreeNode)
			{
				selected = OnSuiteNodeSelected;
			}
			if(null != selected)
			{
				selected((CustomNodeBase)e.Node);
			}
		}

		private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if(MouseButtons.Right == e.Button && null != _popupMenu && !(e.Node is TestTargetTreeNode))
			{
				// The node gets selected first, so that navigateButton_Click acts on the node that
				// was right-clicked.
				this.treeView.SelectedNode = e.Node;
				_popupMenu.ShowPopup(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
			}
		}

		private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			Navigate(e.Node);
		}

		private void navigateButton_Click(CommandBarButton ctrl, ref bool cancelDefault)
		{
			Navigate(this.treeView.SelectedNode);
		}

		/// <summary>
		/// Target nodes do nothing here; a suite or case raises its event only when it has a
		/// subscriber.
		/// </summary>
		private void Navigate(TreeNode node)
		{
			if(node is TestSuiteTreeNode && null != TestSuiteDoubleClick)
			{
				TestSuiteDoubleClick((CustomNodeBase)node);
			}
			else if(node is TestCaseTreeNode && null != TestCaseDoubleClick)
			{
				TestCaseDoubleClick((CustomNodeBase)node);
			}
		}
	}
}
