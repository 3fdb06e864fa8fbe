/*
 * Installs and uninstalls the add-in through Msiexec.Program.Main against the registry and the
 * help store, and runs the Uninstall command in an IDE started from the command line. The registry
 * keys written here decide which IDEs get help registered.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class InstallerTests
	{
		[Fact]
		public void InstallRegistersHelpForRegisteredIdesAndUninstallRemovesIt()
		{
			// The test deletes and writes registry keys, so it runs only while MONO_REGISTRY_PATH
			// points under /tmp.
			Assert.StartsWith("/tmp/", Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
			string folder = Path.Combine(Path.GetTempPath(), "xunity-install-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VisualStudio\7.0\AddIns\XUnity.TestStudio", false);
			// Only 7.1 has the add-in registered for the current user, although 7.0 and 7.1 both
			// get install folders; the expected plug-in line therefore names only vs71.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\7.1\AddIns\XUnity.TestStudio");
			Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\7.0").SetValue("InstallDir", Path.Combine(folder, "vs70"));
			Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\7.1").SetValue("InstallDir", Path.Combine(folder, "vs71"));
			string addIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestStudio.dll");
			string help = Path.Combine(folder, "Help\\1033");

			// On Mono the installer's last release of the registration object fails after the commit.
			Assert.Equal(1603, Msiexec.Program.Main(new[] { "/i", addIn, "TARGETDIR=" + folder }));
			// One tab-separated line per registration: the namespace, its file set, and its
			// plug-in into the 7.1 collection.
			Assert.Equal(new[] {
				"Namespace\tGartaro.XUnity.1033\t" + Path.Combine(help, "X-Unity.HxC") + "\tX-Unity Documentation",
				"FileSet\tGartaro.XUnity.1033\tXUnityDocumentation\t1033\t" + Path.Combine(help, "x-unity.HxS") + "\t" + Path.Combine(help, "x-unity.HxI"),
				"PlugIn\tMS.VSCC.2003\tGartaro.XUnity.1033\t" + Path.Combine(folder, "vs71", "vscc.hxt") + "\t" + Path.Combine(help, "X-Unity.HxT") + "\t" + Path.Combine(help, "X-Unity.HxA") },
				File.ReadAllLines(Interop.HxDs.HxRegisterSessionClass.StorePath));

			Assert.Equal(1603, Msiexec.Program.Main(new[] { "/x", "{80FC39AE-FBFE-4783-9C62-9662D92C71D3}" }));
			Assert.Empty(File.ReadAllLines(Interop.HxDs.HxRegisterSessionClass.StorePath));
			// A second removal returns 1605, the Windows Installer code for a product that is not
			// installed, which shows the first removal took effect.
			Assert.Equal(1605, Msiexec.Program.Main(new[] { "/x", "{80FC39AE-FBFE-4783-9C62-9662D92C71D3}" }));
		}

		[Fact]
		public void UninstallInCommandLineModeRemovesCommandsAndExits()
		{
			Ide.Settings();
			// Started with /command, ShowTestHierarchy is unavailable from the start.
			using(Ide ide = new Ide("/command \"XUnity.TestStudio.Uninstall UIOnly\""))
			using(Dialogs dialogs = new Dialogs())
			{
				Assert.False(ide.Dte.Commands.Item("XUnity.TestStudio.ShowTestHierarchy", -1).IsAvailable);
				ide.Run("XUnity.TestStudio.Uninstall", "UIOnly");

				Assert.Equal(0, ide.Dte.Commands.Count);
				Assert.True(ide.Dte.Form.IsDisposed);
				// On Mono the release of the command bar fails after its buttons went: the bar stays, empty.
				Assert.Equal(0, ide.Dte.CommandBars["X-Unity Test Studio"].Controls.Count);
				// Exactly one dialog is expected, and it reports the command bar removal.
				Assert.Single(dialogs.Messages, m => m.StartsWith("Failed to remove X-Unity Test Studio command bar."));
			}
		}
	}
}
