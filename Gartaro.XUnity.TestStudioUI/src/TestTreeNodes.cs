/*
 * Builds the test tree's node types, target over suite over test case, each carrying the hash code
 * of the model object it shows, and typed collections that wrap a node's live Nodes for adding,
 * finding and indexing children. A target node turns the check marks of its suites and cases into
 * a TestSelection and back, and its expansion into a TargetNodeExpansionStatus and back, so both
 * can be saved by hash code and restored after the tree is rebuilt.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudioUI
{
	/// <summary>
	/// A node of the test tree; CustomData holds the hash code of the model object it shows.
	/// </summary>
	public class CustomNodeBase : TreeNode
	{
		private int _customData;

		public CustomNodeBase(string text, int customData) : base(text)
		{
			_customData = customData;
			// Nodes are added with all tests checked.
			Checked = true;
		}

		/// <summary>
		/// Returns the hash code boxed as an object; callers cast it back to int.
		/// </summary>
		public object CustomData
		{
			get { return _customData; }
		}
	}

	public class TestCaseTreeNode : CustomNodeBase
	{
		public TestCaseTreeNode(string text, int hashCode) : base(text, hashCode)
		{
		}
	}

	public class TestSuiteTreeNode : CustomNodeBase
	{
		public TestSuiteTreeNode(string text, int hashCode) : base(text, hashCode)
		{
		}

		public TestCaseNodeCollection TestCaseNodes
		{
			// A new wrapper over the live child collection on each call; nothing is copied, so
			// changes made through it change the tree.
			get { return new TestCaseNodeCollection(Nodes); }
		}
	}

	public class TestTargetTreeNode : CustomNodeBase
	{
		public TestTargetTreeNode(string text, int hashCode) : base(text, hashCode)
		{
		}

		public TestSuiteNodeCollection TestSuiteNodes
		{
			get { return new TestSuiteNodeCollection(Nodes); }
		}

		public int ContainedTargetHashCode
		{
			get { return (int)CustomData; }
		}

		/// <summary>
		/// The checked suites of the target with their checked cases.
		/// </summary>
		public TestSelection SelectionStatus
		{
			get
			{
				TestSelection selection = new TestSelection();
				foreach(TestSuiteTreeNode suite in TestSuiteNodes)
				{
					// An unchecked suite is left out altogether, while a checked suite with no
					// checked cases is still added with an empty list, so the locator creates,
					// initializes and deinitializes it but runs none of its tests.
					if(suite.Checked)
					{
						SelectedTestCases cases = new SelectedTestCases(suite.Nodes.Count);
						foreach(TestCaseTreeNode testCase in suite.TestCaseNodes)
						{
							if(testCase.Checked)
							{
								cases.Add((int)testCase.CustomData);
							}
						}
						selection.Add((int)suite.CustomData, cases);
					}
				}
				return selection;
			}
			set
			{
				// A suite is checked with all its cases first, then its unselected cases are
				// unchecked, so automatic checking leaves the parents right.
				foreach(TestSuiteTreeNode suite in TestSuiteNodes)
				{
					int suiteHashCode = (int)suite.CustomData;
					// Suites that value does not name are unchecked, and value is indexed only
					// after Contains succeeded; this loop leaves the cases of an unchecked suite
					// as they were.
					suite.Checked = value.Contains(suiteHashCode);
					if(suite.Checked)
					{
						foreach(TestCaseTreeNode testCase in suite.TestCaseNodes)
						{
							testCase.Checked = value[suiteHashCode].Contains((int)testCase.CustomData);
						}
					}
				}
			}
		}

		/// <summary>
		/// Whether the target and which of its suites are expanded.
		/// </summary>
		public TargetNodeExpansionStatus ExpansionStatus
		{
			get
			{
				TargetNodeExpansionStatus status = new TargetNodeExpansionStatus(IsExpanded);
				foreach(TestSuiteTreeNode suite in TestSuiteNodes)
				{
					if(suite.IsExpanded)
					{
						status.ExpandedSuites.Add((int)suite.CustomData);
					}
				}
				return status;
			}
			set
			{
				foreach(TestSuiteTreeNode suite in TestSuiteNodes)
				{
					// Suites not listed are collapsed, so the saved status replaces the current
					// one rather than adding to it; the target itself is set last.
					if(value.ExpandedSuites.Contains((int)suite.CustomData))
					{
						suite.Expand();
					}
					else
					{
						suite.Collapse();
					}
				}
				if(value.Expanded)
				{
					Expand();
				}
				else
				{
					Collapse();
				}
			}
		}
	}

	/// <summary>
	/// The child nodes of one kind under a tree node, looked up by index or hash code.
	/// </summary>
	public abstract class CustomNodeCollection : IEnumerable
	{
		private TreeNodeCollection _nodes;

		protected CustomNodeCollection(TreeNodeCollection nodes)
		{
			_nodes = nodes;
		}

		protected int Add(CustomNodeBase node)
		{
			return _nodes.Add(node);
		}

		protected CustomNodeBase Find(int hashCode)
		{
			// A linear scan that returns the first node with the hash code, or null when none has
			// it.
			foreach(CustomNodeBase node in _nodes)
			{
				if(hashCode == (int)node.CustomData)
				{
					return node;
				}
			}
			return null;
		}

		protected CustomNodeBase NodeAt(int index)
		{
			return (CustomNodeBase)_nodes[index];
		}

		public int Count { get { return _nodes.Count; } }

		public void RemoveAt(int index)
		{
			_nodes.RemoveAt(index);
		}

		public void Clear()
		{
			_nodes.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			// Yields TreeNode items, which the foreach loops above cast to the typed node classes.
			return _nodes.GetEnumerator();
		}
	}

	public class TestTargetNodeCollection : CustomNodeCollection
	{
		public TestTargetNodeCollection(TreeNodeCollection nodes) : base(nodes) {}
		/// <summary>
		/// Each typed collection creates the right node kind on Add and casts on lookup; Add
		/// returns the new node's index.
		/// </summary>
		public int Add(string text, int hashCode) { return Add(new TestTargetTreeNode(text, hashCode)); }
		public TestTargetTreeNode this[int index] { get { return (TestTargetTreeNode)NodeAt(index); } }
		public TestTargetTreeNode FindNode(int hashCode) { return (TestTargetTreeNode)Find(hashCode); }
	}

	public class TestSuiteNodeCollection : CustomNodeCollection
	{
		public TestSuiteNodeCollection(TreeNodeCollection nodes) : base(nodes) {}
		public int Add(string text, int hashCode) { return Add(new TestSuiteTreeNode(text, hashCode)); }
		public TestSuiteTreeNode this[int index] { get { return (TestSuiteTreeNode)NodeAt(index); } }
		public TestSuiteTreeNode FindNode(int hashCode) { return (TestSuiteTreeNode)Find(hashCode); }
	}

	public class TestCaseNodeCollection : CustomNodeCollection
	{
		public TestCaseNodeCollection(TreeNodeCollection nodes) : base(nodes) {}
		public int Add(string text, int hashCode) { return Add(new TestCaseTreeNode(text, hashCode)); }
		public TestCaseTreeNode this[int index] { get { return (TestCaseTreeNode)NodeAt(index); } }
		public TestCaseTreeNode FindNode(int hashCode) { return (TestCaseTreeNode)Find(hashCode); }
	}
}
