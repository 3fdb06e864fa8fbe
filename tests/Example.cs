using System;
using System.IO;

namespace Gartaro.XUnity.Tests
{
	/// <summary>
	/// Paths of the example solution, found above the test assembly.
	/// </summary>
	internal static class Example
	{
		public static string Folder
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while(!Directory.Exists(Path.Combine(dir, "examples")))
				{
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				}
				return Path.Combine(dir, "examples");
			}
		}

		public static string TestAssembly
		{
			get { return Path.Combine(Folder, "Calculator.Tests", "bin", "Debug", "Calculator.Tests.dll"); }
		}
	}
}
