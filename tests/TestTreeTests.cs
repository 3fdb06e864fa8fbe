/*
 * Tests how a TestTree propagates check marks and restores saved selection and expansion, on a
 * tree of one target with two suites of two cases each. CreateTree builds that fixed tree, Checks
 * renders every node's checked state as a string of letters, and each fact changes checks and
 * compares the string with the expected one. The second fact locks auto-checking first, so
 * propagation and the change event are expected only after unlocking.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Gartaro.XUnity.Runtime;
using Gartaro.XUnity.TestStudioUI;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class TestTreeTests
	{
		/// <summary>
		/// A tree with one target of two suites, each with two cases.
		/// </summary>
		private static TestTree CreateTree()
		{
			TestTree tree = new TestTree();
			// Add returns the new node's index, used to fetch it; the number passed with each name
			// gives the target 1, the suites 10 and 20, and their cases 11, 12, 21 and 22.
			TestTargetTreeNode target = tree.TestTargetNodes[tree.TestTargetNodes.Add("Tests.dll", 1)];
			for(int suite = 10; suite <= 20; suite += 10)
			{
				TestSuiteTreeNode suiteNode = target.TestSuiteNodes[target.TestSuiteNodes.Add("Suite" + suite, suite)];
				suiteNode.TestCaseNodes.Add("a", suite + 1);
				suiteNode.TestCaseNodes.Add("b", suite + 2);
			}
			tree.CreateControl();
			return tree;
		}

		/// <summary>
		/// Uppercase means checked and lowercase unchecked, in order target, suite, that suite's
		/// cases; for example "TScCSCC" has only the first suite's first case unchecked.
		/// </summary>
		private static string Checks(TestTree tree)
		{
			TestTargetTreeNode target = tree.TestTargetNodes[0];
			return (target.Checked ? "T" : "t") + string.Concat(target.TestSuiteNodes.Cast<TestSuiteTreeNode>().Select(s =>
				(s.Checked ? "S" : "s") + string.Concat(s.TestCaseNodes.Cast<TreeNode>().Select(c => c.Checked ? "C" : "c"))));
		}

		[Fact]
		public void AutoCheckingAndStatusRoundTrip()
		{
			TestTree tree = CreateTree();
			int changes = 0;
			tree.OnTestSelectionChanged += () => changes++;
			TestTargetTreeNode target = tree.TestTargetNodes[0];
			Assert.Equal("TSCCSCC", Checks(tree));

			target.TestSuiteNodes[0].TestCaseNodes[0].Checked = false;
			Assert.Equal("TScCSCC", Checks(tree));
			target.TestSuiteNodes[0].TestCaseNodes[1].Checked = false;
			Assert.Equal("TsccSCC", Checks(tree));
			target.TestSuiteNodes[1].Checked = false;
			// With no checked suite left, the target is expected to become unchecked too.
			Assert.Equal("tscc" + "scc", Checks(tree));
			target.Checked = true;
			Assert.Equal("TSCCSCC", Checks(tree));
			// One event is expected per assignment made here, not per node that the assignment
			// changes.
			Assert.Equal(4, changes);

			target.TestSuiteNodes[0].TestCaseNodes[1].Checked = false;
			target.TestSuiteNodes[1].Checked = false;
			target.TestSuiteNodes[0].Expand();
			TestSelection selection = target.SelectionStatus;
			TreeExpansionStatus expansion = new TreeExpansionStatus();
			expansion.Add(target.ContainedTargetHashCode, target.ExpansionStatus);

			TestTree restored = CreateTree();
			TreeExpansionStatus read = new TreeExpansionStatus();
			// Copying State into a fresh status stands for writing the expansion out and reading
			// it back.
			read.State = expansion.State;
			restored.TestTargetNodes[0].ExpansionStatus = read[1];
			restored.TestTargetNodes[0].SelectionStatus = selection;
			Assert.Equal("TSCcscc", Checks(restored));
			Assert.True(restored.TestTargetNodes[0].TestSuiteNodes[0].IsExpanded);
			Assert.False(restored.TestTargetNodes[0].TestSuiteNodes[1].IsExpanded);
			Assert.False(restored.TestTargetNodes[0].IsExpanded);
		}

		[Fact]
		public void LockedTreeDoesNotPropagateAndAnnouncesOnce()
		{
			TestTree tree = CreateTree();
			int changes = 0;
			tree.OnTestSelectionChanged += () => changes++;
			tree.LockAutoChecking();
			tree.TestTargetNodes[0].TestSuiteNodes[0].Checked = false;
			tree.TestTargetNodes[0].TestSuiteNodes[1].TestCaseNodes[0].Checked = false;
			Assert.Equal("TsCCScC", Checks(tree));
			Assert.Equal(0, changes);
			tree.UnlockAutoChecking();
			// On unlock, the unchecked suite's cases follow it, and a single event covers both
			// changes made while locked.
			Assert.Equal("TsccScC", Checks(tree));
			Assert.Equal(1, changes);
		}
	}
}
