// Stand-in for Windows Installer (msiexec.exe). "msiexec /i <assembly> TARGETDIR=<folder>" installs
// the product: it records the product (the assembly and its TARGETDIR, under the product code of the
// X-Unity Test Studio package) in msiexec/products.txt under the user's application data folder, then
// runs the assembly's installer classes (RunInstaller) as an MSI custom action does, with the context
// /TARGETDIR=<folder>: Install, then Commit. "msiexec /x <product code>" runs Uninstall of the
// recorded product with the same parameters, then forgets it. A failing custom action is reported
// with its message, and the exit code is 1603.
// Mono's System.Configuration.Install is partly a stub: Installer.Install, Commit and Uninstall raise
// none of the installer's events, and InstallContext keeps the "/" in parameter names; so the
// stand-in raises the events and sets TARGETDIR itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace Msiexec
{
	public static class Program
	{
		public const string ProductCode = "{80FC39AE-FBFE-4783-9C62-9662D92C71D3}";

		public static string Products
		{
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "msiexec"), "products.txt"); }
		}

		public static int Main(string[] args)
		{
			try
			{
				if(3 == args.Length && "/i" == args[0].ToLowerInvariant() && args[2].StartsWith("TARGETDIR=", StringComparison.OrdinalIgnoreCase))
				{
					string assembly = Path.GetFullPath(args[1]);
					string targetDir = args[2].Substring("TARGETDIR=".Length);
					Directory.CreateDirectory(Path.GetDirectoryName(Products));
					File.WriteAllText(Products, ProductCode + "\t" + assembly + "\t" + targetDir + Environment.NewLine);
					RunInstallers(assembly, targetDir, true);
					return 0;
				}
				if(2 == args.Length && "/x" == args[0].ToLowerInvariant())
				{
					string[] product = File.Exists(Products) ? File.ReadAllText(Products).TrimEnd().Split('\t') : new string[0];
					if(3 != product.Length || !string.Equals(product[0], args[1], StringComparison.OrdinalIgnoreCase))
					{
						Console.Error.WriteLine("This action is only valid for products that are currently installed.");
						return 1605;
					}
					File.Delete(Products);
					RunInstallers(product[1], product[2], false);
					return 0;
				}
				Console.Error.WriteLine("Usage: msiexec /i <assembly> TARGETDIR=<folder> | msiexec /x <product code>");
				return 1639;
			}
			catch(Exception e)
			{
				while(e is TargetInvocationException && null != e.InnerException)
				{
					e = e.InnerException;
				}
				Console.Error.WriteLine("Error 1001. " + e.Message);
				return 1603;
			}
		}

		private static void RunInstallers(string assembly, string targetDir, bool install)
		{
			foreach(Type type in Assembly.LoadFrom(assembly).GetExportedTypes())
			{
				RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
				if(typeof(Installer).IsAssignableFrom(type) && null != run && run.RunInstaller)
				{
					Installer installer = (Installer)Activator.CreateInstance(type);
					installer.Context = new InstallContext(null, new string[] { "/TARGETDIR=" + targetDir });
					installer.Context.Parameters["TARGETDIR"] = targetDir;
					IDictionary state = new Hashtable();
					if(install)
					{
						Raise(installer, "OnBeforeInstall", state);
						installer.Install(state);
						Raise(installer, "OnAfterInstall", state);
						Raise(installer, "OnBeforeCommit", state);
						installer.Commit(state);
						Raise(installer, "OnAfterCommit", state);
					}
					else
					{
						Raise(installer, "OnBeforeUninstall", state);
						installer.Uninstall(state);
						Raise(installer, "OnAfterUninstall", state);
					}
				}
			}
		}

		private static void Raise(Installer installer, string handler, IDictionary state)
		{
			typeof(Installer).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
		}
	}
}
