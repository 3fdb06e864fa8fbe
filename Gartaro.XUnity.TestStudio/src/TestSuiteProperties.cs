/*
 * Gives a read-only snapshot of a test suite's name, test count and implementing class type for
 * property display. The count is fixed at construction. The class is exposed to COM with an
 * automatic dual interface, and the attributes group and describe each property.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Gartaro.XUnity.TestStudio
{
	[Guid("B085C415-6AB0-48db-9A0E-5D0FBB84C56C")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TestSuiteProperties
	{
		private string _name;
		private int    _testCount;
		private string _classTypeName;
	
		internal TestSuiteProperties(Gartaro.XUnity.Runtime.TestSuiteInstance suite)
		{
			_name = suite.Name;
			_testCount = suite.Tests.Count;
			_classTypeName = suite.UnderlyingClassTypeName;
		}
	
		[Category("Unit Testing"),Description("A name of the test suite")]
		public string Name{get{return _name;}}
	
		[Category("Unit Testing"),Description("A number of test cases contained within the test suite")]
		public int TestCases{get{return _testCount;}}
	
		[Category("Auxiliary"),Description("The type name of the class implementing the test suite")]
		public string ClassTypeName{get{return _classTypeName;}}
	}
}
