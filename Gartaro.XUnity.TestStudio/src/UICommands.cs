namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// This structure simply contains UI commands names
	/// </summary>
	public struct UICommands
	{
		/// <summary>
		/// Command names identifying the add-in's commands.
		/// </summary>
		public static readonly string ShowTestHierarchy = "ShowTestHierarchy";
		public static readonly string Run = "RunTests";
		public static readonly string Uninstall = "Uninstall";
	}


	/// <summary>
	/// Manifest resource list
	/// </summary>
	public sealed class ManifestResourceNames
	{
		/// <summary>
		/// Manifest resource name, which must match the embedded bitmap's namespace and file name.
		/// </summary>
		public const string NavigateBitmap = "Gartaro.XUnity.TestStudio.navigate.bmp";

		private ManifestResourceNames()
		{}
	}
}
