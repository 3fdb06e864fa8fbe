using System;
using System.Windows.Forms;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// Used to adapt Win32 handles to the Windows Forms IWin32Window interface.
	/// </summary>
	public partial class Win32WindowAdapter
	{
		/// <summary>
		/// Adapts the window of the given handle, such as the IDE's main window.
		/// </summary>
		public Win32WindowAdapter(IntPtr handle)
		{
			_handle = handle;
		}
	}
}
