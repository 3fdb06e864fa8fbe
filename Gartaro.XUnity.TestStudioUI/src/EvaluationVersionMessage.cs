/*
 * Builds a fixed modal notice in code: a label filling the form above an OK button.
 */
using System;
using System.Windows.Forms;

namespace Gartaro.XUnity.TestStudioUI
{
	/// <summary>
	/// The dialog telling that this copy is an evaluation version.
	/// </summary>
	public class EvaluationVersionMessage : System.Windows.Forms.Form
	{
		public EvaluationVersionMessage()
		{
			System.Windows.Forms.Label messageLabel = new System.Windows.Forms.Label();
			messageLabel.Text = "This is an evaluation version of X-Unity Test Studio.";
			messageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
			okButton.Text = "OK";
			okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			okButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			// The label is added before the button so that docking lays out the bottom-docked
			// button first and the label fills the space that remains.
			this.Controls.Add(messageLabel);
			this.Controls.Add(okButton);
			// With the button's DialogResult set, pressing Enter or clicking OK closes the dialog
			// with DialogResult.OK when it is shown with ShowDialog.
			this.AcceptButton = okButton;
			this.Text = "X-Unity Test Studio";
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		}
	}
}
