using System;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// Represents the signature of a method that is notified when a failure occurs during hierarchy scanning.
	/// </summary>
	public delegate void HierarchyScanningFailureDelegate(Exception e);

	/// <summary>
	/// Represents the category of a task represented in the task window.
	/// </summary>
	public enum TaskCategories
	{
		/// <summary>
		/// Numeric values are fixed; AddTask maps each one to its own task subcategory, icon and
		/// priority, and only TestError and TestFailure get medium priority.
		/// </summary>
		TestError = 0,
		TestFailure = 1,
		TestCriticalError = 2,
		SuiteInitializationFailure = 3,
		SuiteInitializationCriticalError = 4,
		SuiteUninitializationFailure = 5,
		SuiteUninitializationCriticalError = 6,
	}
	
	/// <summary>
	/// Represents the signature of a method that can be used to add tasks to the task list.
	/// </summary>
	public delegate void TaskAdditionDelegate(string description, TaskCategories category, string fileName, int lineNum);

	/// <summary>
	/// Represents the signature of a method that can be used for receiving test results in a test results window.
	/// </summary>
	public delegate void OutputMessageDelegate(string message);	

	/// <summary>
	/// Provides details about the status of the test execution.
	/// </summary>
	public delegate void ProgressDelegate(int progressValue);

	/// <summary>
	/// Notified when the select items in the tree view change.
	/// </summary>
	public delegate void TestSelectionChangedDelegate();
}
