/*
 * Reads the add-in's boolean settings once from a per-user registry key at construction and
 * exposes them as read-only properties. Values absent from the key take built-in defaults: clear
 * tasks and all tests after build default to true, and the others to false.
 */
using System;
using System.Resources;
using Microsoft.Win32;

namespace Gartaro.XUnity.TestStudio
{
	internal class StudioProperties
	{
		private const string OptionsRegKeyName = @"Software\Microsoft\VisualStudio\7.0\Addins\XUnity.TestStudio\Settings";
		private const string AppendLogValueName = "AppendToLog";
		private const string ClearTasksValueName = "ClearTasks";
		private const string TestAfterBuildValueName = "TestAfterBuild";
		private const string AllTestsAfterBuildValueName = "AllTestsAfterBuild";
		private const string DisplayLoadingErrorsValueName = "DisplayLoadErrors";
		
		private bool _appendLog;
		private bool _clearTasks;
		private bool _testAfterBuild;
		private bool _allTestsAfterBuild;
		private bool _displayLoadErrors;

		internal StudioProperties()
		{
			// CreateSubKey opens the key or creates it when it is missing, so a first run gets the
			// defaults.
			RegistryKey optionsKey = Registry.CurrentUser.CreateSubKey(OptionsRegKeyName);
			if(null != optionsKey)
			{
				bool defaultValue = false;
				// Each value is read as text and parsed, so it must be stored as True or False. A
				// numeric 1 reads as "1", and bool.Parse throws FormatException on it.
				object booleanData = optionsKey.GetValue(AppendLogValueName, defaultValue);
				_appendLog = bool.Parse(booleanData.ToString());
				defaultValue = true;
				booleanData = optionsKey.GetValue(ClearTasksValueName, defaultValue);
				_clearTasks = bool.Parse(booleanData.ToString());
				defaultValue = false;
				booleanData = optionsKey.GetValue(TestAfterBuildValueName, defaultValue);
				_testAfterBuild = bool.Parse(booleanData.ToString());
				defaultValue = true;
				booleanData = optionsKey.GetValue(AllTestsAfterBuildValueName, defaultValue);
				_allTestsAfterBuild = bool.Parse(booleanData.ToString());
				defaultValue = false;
				booleanData = optionsKey.GetValue(DisplayLoadingErrorsValueName, defaultValue);
				_displayLoadErrors = bool.Parse(booleanData.ToString());
				optionsKey.Close();
			}
			else
			{
				// Raised when CreateSubKey returns null because the key could not be opened or
				// created.
				throw new System.InvalidOperationException("Cannot access the registry to read Test Studio settings");
			}
		}
		
		internal bool AppendToLogFile
		{get{return _appendLog;}}
		
		internal bool ClearTasks
		{get{return _clearTasks;}}
		
		internal bool TestAfterBuild
		{get{return _testAfterBuild;}}
		
		internal bool AllTestsAfterBuild
		{get{return _allTestsAfterBuild;}}
		
		internal bool DisplayLoadingErrors
		{get{return _displayLoadErrors;}}
	}
}
