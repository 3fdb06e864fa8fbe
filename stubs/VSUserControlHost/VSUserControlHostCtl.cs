// Stand-in for VSUserControlHostLib (the VSUserControlHost ActiveX control, not served): a control
// that loads a .NET user control from an assembly and hosts it, docked, inside itself.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VSUserControlHostLib
{
	public interface IVSUserControlHostCtl
	{
		object HostUserControl(string Assembly, string Class);
	}

	[ProgId("VSUserControlHost.VSUserControlHostCtl")]
	public class VSUserControlHostCtl : UserControl, IVSUserControlHostCtl
	{
		public object HostUserControl(string Assembly, string Class)
		{
			Control control = (Control)System.Reflection.Assembly.LoadFrom(Assembly).CreateInstance(Class, false);
			control.Dock = DockStyle.Fill;
			Controls.Add(control);
			return control;
		}
	}
}
