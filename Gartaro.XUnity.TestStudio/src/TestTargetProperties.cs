/*
 * Copies a test target's path, project name and suite count at construction and exposes them
 * read-only, with Category and Description attributes for property displays and an AutoDual COM
 * interface.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Gartaro.XUnity.TestStudio
{
	[Guid("6FFFA04A-15A4-4cb7-A612-0B4ADEBF8F08")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Description("Test Target Properties")]
	public class TestTargetProperties
	{
		private string _path;
		private string _projectName;
		private int _suites;

		/// <summary>
		/// Values are snapshots, so later changes to the target are not reflected here.
		/// </summary>
		internal TestTargetProperties(TestTarget target)
		{
			_path = target.Path;
			_projectName = target.ProjectName;
			// The suite count is read only from a loaded target; an unloaded one reports 0.
			if (target.Loaded)
			{
				_suites = target.ContainedTests.TestSuites.Count;
			}
			else
			{
				_suites = 0;
			}
		}

		[Description("Physical path to the test target")]
		[Category("General")]
		public string Path
		{
			get { return _path; }
		}

		[Category("General")]
		[Description("Name of the project containing this test target")]
		public string ProjectName
		{
			get { return _projectName; }
		}

		[Description("Number of test suites contained in the test target")]
		[Category("Unit Testing")]
		public int Suites
		{
			get { return _suites; }
		}
	}
}
