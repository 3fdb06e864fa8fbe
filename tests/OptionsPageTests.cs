/*
 * Builds the Properties options page without an IDE and checks its defaults against an emptied
 * settings key, that checkAllTests is enabled only while checkTestAfterBuild is checked, and the
 * values that OnOK writes to the registry.
 */
using System;
using System.Windows.Forms;
using Gartaro.XUnity.TestStudioUI;
using Microsoft.Win32;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class OptionsPageTests
	{
		/// <summary>
		/// Deleting this key first makes the page show its defaults.
		/// </summary>
		private const string SettingsKey = @"Software\Microsoft\VisualStudio\7.0\Addins\XUnity.TestStudio\Settings";

		private static CheckBox Box(Properties page, string name)
		{
			return (CheckBox)page.Controls[name];
		}

		[Fact]
		public void PageShowsDefaultsAndWritesSettings()
		{
			// The test deletes and writes a current-user key, so it runs only while HOME points
			// under /tmp.
			Assert.StartsWith("/tmp/", Environment.GetEnvironmentVariable("HOME"));
			Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
			Properties page = new Properties();
			page.OnAfterCreated(null);
			Assert.False(Box(page, "checkAppendLog").Checked);
			Assert.True(Box(page, "checkClearTasks").Checked);
			Assert.False(Box(page, "checkTestAfterBuild").Checked);
			Assert.False(Box(page, "checkAllTests").Enabled);
			Assert.False(Box(page, "checkDisplayLoadErrors").Checked);
			Assert.Equal("Run tests after a build", Box(page, "checkTestAfterBuild").Text);

			Box(page, "checkTestAfterBuild").Checked = true;
			// Checking "Run tests after a build" enables checkAllTests at once.
			Assert.True(Box(page, "checkAllTests").Enabled);
			Box(page, "checkAllTests").Checked = false;
			Box(page, "checkDisplayLoadErrors").Checked = true;
			page.OnOK();

			RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey);
			// Values are read back as the strings "True" and "False"; AppendToLog is written too,
			// although it was never changed.
			Assert.Equal("True", key.GetValue("TestAfterBuild").ToString());
			Assert.Equal("False", key.GetValue("AllTestsAfterBuild").ToString());
			Assert.Equal("True", key.GetValue("DisplayLoadErrors").ToString());
			Assert.Equal("False", key.GetValue("AppendToLog").ToString());
		}
	}
}
