using System;
using System.Collections;

namespace Gartaro.XUnity.Runtime
{
	/// <summary>
	/// The suites of one target to run, by suite hash code, each with its selected test cases.
	/// </summary>
	[Serializable]
	public class TestSelection : DictionaryBase
	{
		public void Add(int suiteHashCode, SelectedTestCases testCases)
		{
			Dictionary.Add(suiteHashCode, testCases);
		}

		public bool Contains(int suiteHashCode)
		{
			return Dictionary.Contains(suiteHashCode);
		}

		public SelectedTestCases this[int suiteHashCode]
		{
			get { return (SelectedTestCases)Dictionary[suiteHashCode]; }
		}
	}

	/// <summary>
	/// The hash codes of the selected test cases of one suite.
	/// </summary>
	[Serializable]
	public class SelectedTestCases : CollectionBase
	{
		public SelectedTestCases(int capacity) : base(capacity)
		{
		}

		public void Add(int testHashCode)
		{
			InnerList.Add(testHashCode);
		}

		public bool Contains(int testHashCode)
		{
			return InnerList.Contains(testHashCode);
		}
	}
}
