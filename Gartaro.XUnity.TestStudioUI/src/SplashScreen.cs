/*
 * A borderless form kept out of the taskbar, which its caller places by hand, with one status line
 * docked at the bottom.
 */
using System;
using System.Windows.Forms;

namespace Gartaro.XUnity.TestStudioUI
{
	/// <summary>
	/// The window shown while the add-in loads, with a line of status text.
	/// </summary>
	public class SplashScreen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label statusLabel;

		public SplashScreen()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.statusLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Controls.Add(this.statusLabel);
			this.Text = "X-Unity Test Studio";
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		}

		public string StatusText
		{
			get { return this.statusLabel.Text; }
			// Update repaints the label at once, so new text shows even while the loading work
			// keeps messages from being handled.
			set { this.statusLabel.Text = value; this.statusLabel.Update(); }
		}
	}
}
