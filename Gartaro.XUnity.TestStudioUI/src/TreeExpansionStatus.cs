using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace Gartaro.XUnity.TestStudioUI
{
	/// <summary>
	/// Whether a target node is expanded, and the hash codes of its expanded suites.
	/// </summary>
	public class TargetNodeExpansionStatus
	{
		private bool _expanded;
		private ArrayList _expandedSuites = new ArrayList();

		public TargetNodeExpansionStatus(bool expanded)
		{
			_expanded = expanded;
		}

		public bool Expanded { get { return _expanded; } }
		public ArrayList ExpandedSuites { get { return _expandedSuites; } }
	}

	/// <summary>
	/// The expansion of the test tree, by target hash code. State is the whole status as an XML
	/// fragment, kept in the solution's test configuration.
	/// </summary>
	public class TreeExpansionStatus : DictionaryBase
	{
		public void Add(int targetHashCode, TargetNodeExpansionStatus status)
		{
			Dictionary.Add(targetHashCode, status);
		}

		public bool Contains(int targetHashCode)
		{
			return Dictionary.Contains(targetHashCode);
		}

		public TargetNodeExpansionStatus this[int targetHashCode]
		{
			get { return (TargetNodeExpansionStatus)Dictionary[targetHashCode]; }
		}

		public string State
		{
			get
			{
				StringBuilder state = new StringBuilder();
				foreach(DictionaryEntry entry in Dictionary)
				{
					TargetNodeExpansionStatus status = (TargetNodeExpansionStatus)entry.Value;
					state.AppendFormat("<target hash=\"{0}\" expanded=\"{1}\">", entry.Key, status.Expanded);
					foreach(int suiteHashCode in status.ExpandedSuites)
					{
						state.AppendFormat("<suite hash=\"{0}\"/>", suiteHashCode);
					}
					state.Append("</target>");
				}
				return state.ToString();
			}
			set
			{
				Clear();
				XmlDocument document = new XmlDocument();
				document.LoadXml("<state>" + value + "</state>");
				foreach(XmlElement target in document.DocumentElement.ChildNodes)
				{
					TargetNodeExpansionStatus status = new TargetNodeExpansionStatus(bool.Parse(target.GetAttribute("expanded")));
					foreach(XmlElement suite in target.ChildNodes)
					{
						status.ExpandedSuites.Add(int.Parse(suite.GetAttribute("hash")));
					}
					Add(int.Parse(target.GetAttribute("hash")), status);
				}
			}
		}
	}
}
