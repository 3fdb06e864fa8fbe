// Stand-in for the Visual Studio .NET IDE: devenv.exe [solution.sln] starts the IDE, loads the
// add-in and opens the solution.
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
			DTE dte = new DTE(string.Join(" ", args));
			dte.Form.Show();
			dte.LoadAddIn();
			if(0 < args.Length && args[0].EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
			{
				dte.Form.Run(delegate { dte.OpenSolution(args[0]); });
			}
			Application.Run(dte.Form);
		}
	}
}
