// Stand-in for the Visual Studio .NET IDE: devenv.exe [solution.sln] starts the IDE, loads the
// add-in and opens the solution; devenv.exe /command "<command> [arguments]" runs the command once
// the add-in is loaded. The stand-in Windows Installer (msiexec.exe) beside it is put on the PATH.
using System;
using System.Windows.Forms;

namespace DevEnv
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			DTE dte = new DTE(string.Join(" ", args));
			dte.Form.Show();
			dte.LoadAddIn();
			if(0 < args.Length && args[0].EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
			{
				dte.Form.Run(delegate { dte.OpenSolution(args[0]); });
			}
			if(2 == args.Length && "/command" == args[0].ToLowerInvariant())
			{
				string[] command = args[1].Split(new char[] { ' ' }, 2);
				dte.Form.Run(delegate { dte.ExecuteCommand(command[0], 2 == command.Length ? command[1] : string.Empty); });
			}
			if(dte.Form.IsDisposed)
			{
				return;
			}
			Application.Run(dte.Form);
		}
	}
}
