using System;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// Defines an abstract wrapper for a project in Visual Studio.NET.
	/// </summary>
	public interface IProjectAdapter 
	{
		string Name { get; }
		string UniqueName { get; }	
		string OutputPath { get; }	
		/// <summary>
		/// Paired with GetTargetPath, whose index selects one of these target files.
		/// </summary>
		System.Array TargetFiles { get; }	
		string GetTargetPath(int targetIndex);
	}
}
