/*
 * Holds the tests chosen in a solution as a map from target hash code to that target's
 * TestSelection, and turns the whole of it into an XML fragment and back through State.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;

using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// The tests selected in a solution: each test target's hash code to its TestSelection. State
	/// is the whole selection as an XML fragment, as kept in a profile of the solution's test
	/// configuration.
	/// </summary>
	public class SolutionTestSelection : DictionaryBase
	{
		public void Add(int targetHashCode, TestSelection selection)
		{
			Dictionary.Add(targetHashCode, selection);
		}

		public bool Contains(int targetHashCode)
		{
			return Dictionary.Contains(targetHashCode);
		}

		public TestSelection this[int targetHashCode]
		{
			get { return (TestSelection)Dictionary[targetHashCode]; }
		}

		public string State
		{
			get
			{
				StringBuilder state = new StringBuilder();
				foreach(DictionaryEntry target in Dictionary)
				{
					// Writes one target element per target, holding one suite element per selected
					// suite, each holding empty case elements; every element carries its hash
					// code, negative ones included, in a hash attribute. Entries come out in
					// Hashtable order, not the order they were added, which is harmless because
					// the locator sets the running order.
					state.AppendFormat("<target hash=\"{0}\">", target.Key);
					foreach(DictionaryEntry suite in (TestSelection)target.Value)
					{
						state.AppendFormat("<suite hash=\"{0}\">", suite.Key);
						foreach(int testCase in (SelectedTestCases)suite.Value)
						{
							state.AppendFormat("<case hash=\"{0}\"/>", testCase);
						}
						state.Append("</suite>");
					}
					state.Append("</target>");
				}
				return state.ToString();
			}
			set
			{
				// The old selection is cleared before parsing, so malformed state leaves it empty,
				// and a target or suite hash that appears twice makes Add throw.
				Clear();
				XmlDocument document = new XmlDocument();
				// The fragment has no root of its own, so it is wrapped in one; an empty string
				// gives an empty selection.
				document.LoadXml("<state>" + value + "</state>");
				foreach(XmlElement target in document.DocumentElement.ChildNodes)
				{
					TestSelection selection = new TestSelection();
					foreach(XmlElement suite in target.ChildNodes)
					{
						SelectedTestCases cases = new SelectedTestCases(suite.ChildNodes.Count);
						foreach(XmlElement testCase in suite.ChildNodes)
						{
							cases.Add(int.Parse(testCase.GetAttribute("hash")));
						}
						selection.Add(int.Parse(suite.GetAttribute("hash")), cases);
					}
					Add(int.Parse(target.GetAttribute("hash")), selection);
				}
			}
		}
	}
}
