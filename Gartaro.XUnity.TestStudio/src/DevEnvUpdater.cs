using System;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Gartaro.XUnity.TestStudio 
{
	[RunInstaller(true)]
	public class DevEnvUpdater : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Used to get the MSVS.NET (devenv.exe) install directory path.
		/// </summary>
		private const string VSNET_BASE_KEY = @"Software\Microsoft\VisualStudio\{0}";

		/// <summary>
		/// Used to get the X-Unity.TestStudio add-in registration key.
		/// </summary>
		private const string XUNITY_BASE_KEY =
			@"Software\Microsoft\VisualStudio\{0}\AddIns\XUnity.TestStudio";

		/// <summary>
		/// Used to identify the backup help collection for VS.NET 2002 and 2003
		/// when customized F1 fails.
		/// </summary>
		private const string HELP_NAMESPACE = "Gartaro.XUnity.1033";

		/// <summary>
		/// Self-descriptive namespace description.
		/// </summary>
		private const string COLLECTION_DESC = "X-Unity Documentation";

		/// <summary>
		/// Where the help collection is installed in the file system.
		/// </summary>
		private const string HELP_PATH = @"Help\1033";

		/// <summary>
		/// The name of the documentation file collection.
		/// </summary>
		private const string COLLECTION_FILE = "X-Unity.HxC";

		/// <summary>
		/// The name of the help collection.
		/// </summary>
		private const string COLLECTION_ID = "XUnityDocumentation";

		/// <summary>
		/// The name of the search store.
		/// </summary>
		private const string HXS_FILE = "x-unity.HxS";

		/// <summary>
		/// The name of the F1 context index file.
		/// </summary>
		private const string HXI_FILE = "x-unity.HxI";

		/// <summary>
		/// The name of the X-Unity.TestStudio help attributes file.
		/// </summary>
		private const string HXA_FILE = "X-Unity.HxA";

		/// <summary>
		/// The name of the X-Unity.TestStudio help branch file (Table of Contents).
		/// </summary>
		private const string HXT_FILE = "X-Unity.HxT";

		/// <summary>
		/// The name of the parent panel for X-Unity.TestStudio.
		/// </summary>
		private const string PARENT_HXT_FILE = "vscc.hxt";

		/// <summary>
		/// Support media identifier: 0 -help only supported from hard-drive.
		/// </summary>
		private const int MEDIA_ID = 0;

		/// <summary>
		/// Support for locale that represents current language culture info.
		/// </summary>
		private const int LANG_ID = 1033;

		/// <summary>
		/// Human-readable error message to be displayed in case the MSVS.NET install
		/// path is not discoverable in the registry hive.
		/// </summary>
		private const string ERR_INSTALLDIR =
			"Cannot read the InstallDir value from the {0} registry key.";
		
		/// <summary>
		/// Conventional value that holds the MSVS.NET install directory path.
		/// </summary>
		private const string VAL_INSTALLDIR = "InstallDir";

		/// <summary>
		/// VS.NET 2002
		/// </summary>
		private const string PARENT_NS_2002 = "MS.VSCC";

		/// <summary>
		/// VS.NET 2003
		/// </summary>
		private const string PARENT_NS_2003 = "MS.VSCC.2003";

		/// <summary>
		/// Short name of the add-in shell-integration.
		/// </summary>
		private const string ADDIN_NAME = "XUnity.TestStudio";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DevEnvUpdater()
		{
			// This call is required by the Designer.
			InitializeComponent();
			
			// Help is registered after files are installed and removed before they are
			// uninstalled, while the help files still exist on disk.
			base.AfterInstall += new InstallEventHandler(AfterInstallHandler);
			base.BeforeUninstall += new InstallEventHandler(
				UIUninstallEventHandler);
		}

		/// <summary>
		/// Returns true if the add-in uninstall command is available in the
		/// given version of Visual Studio.
		/// </summary>
		/// <param name="ideVersion"></param>
		/// <returns></returns>
		private bool IsUninstallCommandAvailable(string ideVersion) 
		{
			Type typeIDispatch = null;
			object objIDispatch = null;
			EnvDTE.DTE integratedIDEDTE = null;

			try 
			{
				// Visual Studio automation object type.
				typeIDispatch = ("7.0" == ideVersion) ? 
					Type.GetTypeFromProgID("VisualStudio.DTE.7") 
					: Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
			
				// The development environment is not installed on the target 
				// machine: it must solely because the MSI merge module failed.
				if (null == typeIDispatch) 
				{
					return false;
				}
                
				// Retreive the object.
				objIDispatch = Activator.CreateInstance(typeIDispatch, true);
				integratedIDEDTE = (EnvDTE.DTE) objIDispatch;

				// Initialize the automation for the development environment.
				integratedIDEDTE.SuppressUI = true;
				// The automation instance must stay invisible, because this check runs during
				// setup and no IDE window should reach the user.
				integratedIDEDTE.MainWindow.Visible = false;

				EnvDTE.Command cmdUninstall = null;
				try 
				{
					// Commands.Item throws when the name is unknown. The outer catch turns that
					// into false.
					cmdUninstall = integratedIDEDTE.Commands.Item(ADDIN_NAME + ".Uninstall", -1);

					// It is available.
					if (cmdUninstall.IsAvailable) 
					{
						return true;
					}
					// It is unavailable: most probably it was not required the 
					// integration.
					return false;
				}
				finally 
				{
					if (null != cmdUninstall) 
					{
						Marshal.ReleaseComObject(cmdUninstall);
						cmdUninstall = null;
					}
				}
			}
			catch
			{
				// Any failure counts as "command not available", including COM activation, a
				// missing command or a cast error. This lets uninstall continue without the UI
				// cleanup instead of aborting the installer.
				return false;
			}
			finally 
			{
				integratedIDEDTE = null;
				if (null != objIDispatch) 
				{
					// Releasing the DTE reference lets the hidden devenv process end. The forced
					// collection then finalizes any runtime callable wrappers still held.
					Marshal.ReleaseComObject(objIDispatch);
				}
				objIDispatch = null;
				GC.Collect();
				
			}
		}

		/// <summary>
		/// Removes the Visual Studio UI integration with the addin by issuing the 
		/// uninstall through the Commands collection.
		/// </summary>
		/// <param name="ideVersion"></param>
		/// <returns></returns>
		private bool CleanUpIDE(string ideVersion) 
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(
				string.Format(VSNET_BASE_KEY, ideVersion));

			if (null == rk) 
			{
				return false;
			}

			object dir = rk.GetValue(VAL_INSTALLDIR);
			rk.Close();

			// The development environment is not installed on the target machine: 
			// it must solely because the MSI merge module failed.
			if (null == dir) 
			{
				return false;
			}

			// The command-line cleanup is launched only when the hidden automation instance
			// reports the Uninstall command as available. Otherwise nothing is started and false
			// is returned.
			if (IsUninstallCommandAvailable(ideVersion)) 
			{
				ProcessStartInfo pInfo = new ProcessStartInfo(
					Path.Combine(dir.ToString(), "devenv.exe"),
					string.Format("/command \"{0}.Uninstall UIOnly\"", ADDIN_NAME));
				pInfo.WindowStyle = ProcessWindowStyle.Hidden;
				Process p = new Process();
				p.StartInfo = pInfo;
				p.Start();
				// Waiting keeps the help removal that follows from running while devenv still has
				// the add-in loaded. It also keeps the 7.0 and 7.1 cleanups one after the other.
				p.WaitForExit();
				p.Close();
				return true;
			}

			return false;
		}

		private bool IsIntegratedWith(string ideVersion) 
		{
			string baseKey = string.Format(XUNITY_BASE_KEY, ideVersion);
			
			RegistryKey rk = Registry.CurrentUser.OpenSubKey(baseKey);
			if (null == rk) 
			{
				rk = Registry.LocalMachine.OpenSubKey(baseKey);
				if (null == rk) 
				{
					return false;
				}
				rk.Close();
				return true;
			}
			rk.Close();
			return true;
		}

		/// <summary>
		/// Returns the file path for the integrator parent help file.
		/// </summary>
		/// <param name="ideVersion"></param>
		/// <returns></returns>
		private string GetParentHxT(string ideVersion) 
		{
			string key = string.Format(VSNET_BASE_KEY, ideVersion);
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
			if (null == rk) 
			{
				throw new InstallException(
					string.Format(ERR_INSTALLDIR, key));
			}
			
			// A missing value reads as the empty default, so an absent value and an empty one both
			// raise InstallException.
			string dir = rk.GetValue(VAL_INSTALLDIR, string.Empty).ToString();
			rk.Close();

			// No installed IDE for the desired version?
			if (string.Empty == dir) 
			{
				throw new InstallException(
					string.Format(ERR_INSTALLDIR, key));
			}
			
			// The parent table-of-contents file lives directly in the IDE's InstallDir.
			return Path.Combine(dir, PARENT_HXT_FILE);
		}

		/// <summary>
		/// Installs documentation collection for use within visual studio.
		/// </summary>
		/// <param name="helpDir">Path to the help collection directory.</param>
		/// <param name="install70">Integrate docs with VS.NET 2002.</param>
		/// <param name="install71">Integrate docs with VS.NET 2003.</param>
		private void InstallHelp(string helpDir, bool install70, bool install71) 
		{
			// Create the transaction
			Interop.HxDs.HxRegisterSessionClass session = null;
			Interop.HxDs.IHxRegister register = null;
			Interop.HxDs.IHxPlugIn plugin = null;
			try 
			{
				session = new Interop.HxDs.HxRegisterSessionClass();
				string transactionID = string.Empty;
				// The session keeps every registration below in one transaction. Any exception
				// outside the per-IDE plug-in blocks reverts all of it and is rethrown, so setup
				// fails as a whole.
				transactionID = session.CreateTransaction(transactionID);

				register = (Interop.HxDs.IHxRegister)
					session.GetRegistrationObject(
					Interop.HxDs.HxRegisterSession_InterfaceType
					.HxRegisterSession_IHxRegister);

				// Register the collection.
				register.RegisterNamespace(HELP_NAMESPACE,
					Path.Combine(helpDir, COLLECTION_FILE), COLLECTION_DESC);

				// Register the help set
				register.RegisterHelpFileSet(HELP_NAMESPACE, COLLECTION_ID, LANG_ID,
					Path.Combine(helpDir, HXS_FILE),
					Path.Combine(helpDir, HXI_FILE),
					string.Empty, string.Empty, MEDIA_ID,
					MEDIA_ID, MEDIA_ID, MEDIA_ID);

				plugin = (Interop.HxDs.IHxPlugIn)session.GetRegistrationObject(
					Interop.HxDs.HxRegisterSession_InterfaceType
					.HxRegisterSession_IHxPlugIn);

				// Plug-in our documents for VS.NET 2002
				if (install70) 
				{
					// A failure to plug into one IDE's table of contents is ignored, so the
					// namespace stays registered for the other IDE. GetParentHxT also throws here
					// when that IDE has no InstallDir.
					try 
					{
						plugin.RegisterHelpPlugIn(PARENT_NS_2002,
							GetParentHxT("7.0"), HELP_NAMESPACE,
							Path.Combine(helpDir, HXT_FILE),
							Path.Combine(helpDir, HXA_FILE), 0);
					}
					catch (Exception) 
					{}
				}
			
				// Plug-in our documents for VS.NET 2003
				if (install71) 
				{
					try 
					{
						plugin.RegisterHelpPlugIn(PARENT_NS_2003,
							GetParentHxT("7.1"), HELP_NAMESPACE,
							Path.Combine(helpDir, HXT_FILE),
							Path.Combine(helpDir, HXA_FILE), 0);
					}
					catch (Exception) 
					{}
				}
				
				// The commit is reached only after the namespace and file set are registered.
				// Plug-in failures do not stop it.
				session.CommitTransaction();
			}
			catch (Exception) 
			{
				if (session != null) 
				{
					session.RevertTransaction();
				}
				throw;
			}
			finally 
			{
				if (register != null) 
				{
					Marshal.ReleaseComObject(register);
					register = null;
				}
				if (plugin != null) 
				{
					Marshal.ReleaseComObject(plugin);
					plugin = null;
				}
				if (session != null) 
				{
					Marshal.ReleaseComObject(session);
					session = null;
				}
			}
		}

		/// <summary>
		/// Undoes the help integration on uninstalling the add-in.
		/// </summary>
		/// <param name="helpDir">Help directory path.</param>
		private void UninstallHelp(string helpDir) 
		{
			// Create the transaction
			Interop.HxDs.HxRegisterSessionClass session = null;
			Interop.HxDs.IHxRegister register = null;
			Interop.HxDs.IHxPlugIn plugin = null;
			try 
			{
				session = new Interop.HxDs.HxRegisterSessionClass();
				string transactionID = string.Empty;
				transactionID = session.CreateTransaction(transactionID);

				register = (Interop.HxDs.IHxRegister)
					session.GetRegistrationObject(
					Interop.HxDs.HxRegisterSession_InterfaceType
					.HxRegisterSession_IHxRegister);

				plugin = (Interop.HxDs.IHxPlugIn)session.GetRegistrationObject(
					Interop.HxDs.HxRegisterSession_InterfaceType
					.HxRegisterSession_IHxPlugIn);

				// Plug-off the X-Unity from VS.NET 2002
				try 
				{
					plugin.RemoveHelpPlugIn(PARENT_NS_2002, 
						GetParentHxT("7.0"), HELP_NAMESPACE,
						Path.Combine(helpDir, HXT_FILE),
						Path.Combine(helpDir, HXA_FILE));
				}
				catch (Exception) 
				{
				}
				
				// Plug-off the X-Unity from VS.NET 2003
				try 
				{
					plugin.RemoveHelpPlugIn(PARENT_NS_2003, 
						GetParentHxT("7.1"), HELP_NAMESPACE,
						Path.Combine(helpDir, HXT_FILE),
						Path.Combine(helpDir, HXA_FILE));
				}
				catch (Exception) 
				{
				}

				// Unregister the help namespace.
				register.RemoveNamespace(HELP_NAMESPACE);
				
				// Finally commit the transaction
				session.CommitTransaction();
			}
			catch (Exception) 
			{
				if (session != null) 
				{
					session.RevertTransaction();
				}
				throw;
			}
			finally 
			{
				if (register != null) 
				{
					Marshal.ReleaseComObject(register);
					register = null;
				}
				if (plugin != null) 
				{
					Marshal.ReleaseComObject(plugin);
					plugin = null;
				}
				if (session != null) 
				{
					Marshal.ReleaseComObject(session);
					session = null;
				}
			}
		}

		public void AfterInstallHandler(object sender, InstallEventArgs e) 
		{
			string targetDir = this.Context.Parameters["TARGETDIR"];

			// An IDE version gets the table-of-contents plug-in only if the add-in key exists
			// under the current user or the local machine for that version.
			bool install70 = this.IsIntegratedWith("7.0");
			bool install71 = this.IsIntegratedWith("7.1");
			// The help directory is TARGETDIR joined with Help\1033. For example, C:\Apps\X plus
			// Help\1033 gives C:\Apps\X\Help\1033.
			this.InstallHelp(Path.Combine(targetDir, HELP_PATH), install70,
				install71);
		}

		public void UIUninstallEventHandler(object sender, InstallEventArgs e) 
		{
			// The IDE UI cleanup runs before the help removal, and its result is ignored. A
			// version that is not installed returns false and is skipped.
			this.CleanUpIDE("7.0");
			this.CleanUpIDE("7.1");
			
			string targetDir = this.Context.Parameters["TARGETDIR"];
			this.UninstallHelp(Path.Combine(targetDir, HELP_PATH));
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
