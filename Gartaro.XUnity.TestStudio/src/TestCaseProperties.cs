/*
 * Gives a read-only snapshot of one test case for property display: name, developer, suite class
 * type and method name, copied at construction. The Category and Description attributes group and
 * label each property. The class is exposed to COM with an automatic dual interface.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio
{
	[Guid("9429E8BE-1406-459b-9121-7A4B358B72F4")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TestCaseProperties
	{
		private string _testName;
		private string _testDeveloper;
		private string _testSuiteClassType;
		private string _testMethodName;
		
		internal TestCaseProperties(TestInstance test, string suiteTypeName)
		{
			_testName = test.TestName;
			_testDeveloper = test.DeveloperName;
			_testSuiteClassType = suiteTypeName;
			_testMethodName = test.UnderlyingMethodName;
		}
		
		[Category("Unit Testing"),Description("The name of the test case")]
		public string Name{get{return _testName;}}
		
		[Category("Unit Testing"),Description("The name of the test case developer")]
		public string DeveloperName{get{return _testDeveloper;}}
		
		[Category("Auxiliary"),Description("The type name of the class implementing the test suite")]
		public string ClassType{get{return _testSuiteClassType;}}
		
		[Category("Auxiliary"),Description("The name of the method implementing the test case")]
		public string MethodName{get{return _testMethodName;}}
	}
}
