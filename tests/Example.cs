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

		/// <summary>
		/// A copy of the example solution, with its outputs but not its intermediate files, in a
		/// temporary folder; its reference to the kit points at the kit in this tree.
		/// </summary>
		public static string Copy()
		{
			string copy = Path.Combine(Path.GetTempPath(), "xunity-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			foreach(string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
			{
				string relative = file.Substring(Folder.Length + 1);
				if(Array.IndexOf(relative.Split(Path.DirectorySeparatorChar), "obj") < 0 && !file.EndsWith(".testconfig"))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, relative)));
					File.Copy(file, Path.Combine(copy, relative));
				}
			}
			string project = Path.Combine(copy, "Calculator.Tests", "Calculator.Tests.csproj");
			File.WriteAllText(project, File.ReadAllText(project).Replace("..\\..\\", Path.GetDirectoryName(Folder) + "/"));
			return copy;
		}

		public static string TestAssembly
		{
			get { return Path.Combine(Folder, "Calculator.Tests", "bin", "Debug", "Calculator.Tests.dll"); }
		}
	}
}
