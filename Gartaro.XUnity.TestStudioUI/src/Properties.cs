/*
 * Provides a Visual Studio Tools Options page with five check boxes. OnAfterCreated loads their
 * states from a per-user registry key, and OnOK writes them back. Until OnOK runs, edits live only
 * in the check boxes. The test-after-build box decides whether the all-tests box is enabled, both
 * at load time and through its CheckedChanged handler. The layout, text and tooltips come from the
 * class's resource file in InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using EnvDTE;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Gartaro.XUnity.TestStudioUI
{
	/// <summary>
	/// The GUID and ProgId identify this page to COM; changing them breaks its registration.
	/// </summary>
	[GuidAttribute("6183BF9D-DEBB-4881-9A2D-85D10C1227D8"), ProgId("XUnity.TestStudioProperties")]
	public class Properties : System.Windows.Forms.UserControl, IDTToolsOptionsPage
	{ 
		/// <summary>
		/// Both loading and saving use this key under HKEY_CURRENT_USER. Changing it or any value
		/// name below strands settings that were already stored.
		/// </summary>
		private const string OptionsRegKeyName = @"Software\Microsoft\VisualStudio\7.0\Addins\XUnity.TestStudio\Settings";
		private const string AppendLogValueName = "AppendToLog";
		private const string ClearTasksValueName = "ClearTasks";
		private const string TestAfterBuildValueName = "TestAfterBuild";
		private const string AllTestsAfterBuildValueName= "AllTestsAfterBuild";
		private const string DisplayLoadingErrorsValueName= "DisplayLoadErrors";

		/// <summary>
		/// These check boxes are the only in-memory copy of the settings. The private bool
		/// properties further down read and write them directly.
		/// </summary>
		private System.Windows.Forms.CheckBox checkAppendLog;
		private System.Windows.Forms.CheckBox checkClearTasks;
		private System.Windows.Forms.CheckBox checkTestAfterBuild;
		private System.Windows.Forms.CheckBox checkDisplayLoadErrors;
		private System.Windows.Forms.CheckBox checkAllTests;

		private System.Windows.Forms.ToolTip toolTip;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label logAppendHintLabel;
		private System.Windows.Forms.Label clearTasksHintLabel;
		private System.Windows.Forms.Label runAllTestsHintLabel;
		private System.Windows.Forms.Label displayErrorsHintLabel;

		public Properties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container owns the tooltip, so it is released only on an explicit
			// Dispose and not from the finalizer path.
			if( disposing )
			{
				if (components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Properties));
			this.checkAppendLog = new System.Windows.Forms.CheckBox();
			this.checkClearTasks = new System.Windows.Forms.CheckBox();
			this.checkTestAfterBuild = new System.Windows.Forms.CheckBox();
			this.checkDisplayLoadErrors = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.logAppendHintLabel = new System.Windows.Forms.Label();
			this.clearTasksHintLabel = new System.Windows.Forms.Label();
			this.runAllTestsHintLabel = new System.Windows.Forms.Label();
			this.displayErrorsHintLabel = new System.Windows.Forms.Label();
			this.checkAllTests = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// checkAppendLog
			// 
			this.checkAppendLog.AccessibleDescription = resources.GetString("checkAppendLog.AccessibleDescription");
			this.checkAppendLog.AccessibleName = resources.GetString("checkAppendLog.AccessibleName");
			this.checkAppendLog.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkAppendLog.Anchor")));
			this.checkAppendLog.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkAppendLog.Appearance")));
			this.checkAppendLog.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkAppendLog.BackgroundImage")));
			this.checkAppendLog.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAppendLog.CheckAlign")));
			this.checkAppendLog.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkAppendLog.Dock")));
			this.checkAppendLog.Enabled = ((bool)(resources.GetObject("checkAppendLog.Enabled")));
			this.checkAppendLog.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkAppendLog.FlatStyle")));
			this.checkAppendLog.Font = ((System.Drawing.Font)(resources.GetObject("checkAppendLog.Font")));
			this.checkAppendLog.Image = ((System.Drawing.Image)(resources.GetObject("checkAppendLog.Image")));
			this.checkAppendLog.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAppendLog.ImageAlign")));
			this.checkAppendLog.ImageIndex = ((int)(resources.GetObject("checkAppendLog.ImageIndex")));
			this.checkAppendLog.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkAppendLog.ImeMode")));
			this.checkAppendLog.Location = ((System.Drawing.Point)(resources.GetObject("checkAppendLog.Location")));
			this.checkAppendLog.Name = "checkAppendLog";
			this.checkAppendLog.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkAppendLog.RightToLeft")));
			this.checkAppendLog.Size = ((System.Drawing.Size)(resources.GetObject("checkAppendLog.Size")));
			this.checkAppendLog.TabIndex = ((int)(resources.GetObject("checkAppendLog.TabIndex")));
			this.checkAppendLog.Text = resources.GetString("checkAppendLog.Text");
			this.checkAppendLog.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAppendLog.TextAlign")));
			this.toolTip.SetToolTip(this.checkAppendLog, resources.GetString("checkAppendLog.ToolTip"));
			this.checkAppendLog.Visible = ((bool)(resources.GetObject("checkAppendLog.Visible")));
			// 
			// checkClearTasks
			// 
			this.checkClearTasks.AccessibleDescription = resources.GetString("checkClearTasks.AccessibleDescription");
			this.checkClearTasks.AccessibleName = resources.GetString("checkClearTasks.AccessibleName");
			this.checkClearTasks.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkClearTasks.Anchor")));
			this.checkClearTasks.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkClearTasks.Appearance")));
			this.checkClearTasks.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkClearTasks.BackgroundImage")));
			this.checkClearTasks.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkClearTasks.CheckAlign")));
			this.checkClearTasks.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkClearTasks.Dock")));
			this.checkClearTasks.Enabled = ((bool)(resources.GetObject("checkClearTasks.Enabled")));
			this.checkClearTasks.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkClearTasks.FlatStyle")));
			this.checkClearTasks.Font = ((System.Drawing.Font)(resources.GetObject("checkClearTasks.Font")));
			this.checkClearTasks.Image = ((System.Drawing.Image)(resources.GetObject("checkClearTasks.Image")));
			this.checkClearTasks.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkClearTasks.ImageAlign")));
			this.checkClearTasks.ImageIndex = ((int)(resources.GetObject("checkClearTasks.ImageIndex")));
			this.checkClearTasks.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkClearTasks.ImeMode")));
			this.checkClearTasks.Location = ((System.Drawing.Point)(resources.GetObject("checkClearTasks.Location")));
			this.checkClearTasks.Name = "checkClearTasks";
			this.checkClearTasks.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkClearTasks.RightToLeft")));
			this.checkClearTasks.Size = ((System.Drawing.Size)(resources.GetObject("checkClearTasks.Size")));
			this.checkClearTasks.TabIndex = ((int)(resources.GetObject("checkClearTasks.TabIndex")));
			this.checkClearTasks.Text = resources.GetString("checkClearTasks.Text");
			this.checkClearTasks.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkClearTasks.TextAlign")));
			this.toolTip.SetToolTip(this.checkClearTasks, resources.GetString("checkClearTasks.ToolTip"));
			this.checkClearTasks.Visible = ((bool)(resources.GetObject("checkClearTasks.Visible")));
			// 
			// checkTestAfterBuild
			// 
			this.checkTestAfterBuild.AccessibleDescription = resources.GetString("checkTestAfterBuild.AccessibleDescription");
			this.checkTestAfterBuild.AccessibleName = resources.GetString("checkTestAfterBuild.AccessibleName");
			this.checkTestAfterBuild.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkTestAfterBuild.Anchor")));
			this.checkTestAfterBuild.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkTestAfterBuild.Appearance")));
			this.checkTestAfterBuild.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkTestAfterBuild.BackgroundImage")));
			this.checkTestAfterBuild.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkTestAfterBuild.CheckAlign")));
			this.checkTestAfterBuild.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkTestAfterBuild.Dock")));
			this.checkTestAfterBuild.Enabled = ((bool)(resources.GetObject("checkTestAfterBuild.Enabled")));
			this.checkTestAfterBuild.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkTestAfterBuild.FlatStyle")));
			this.checkTestAfterBuild.Font = ((System.Drawing.Font)(resources.GetObject("checkTestAfterBuild.Font")));
			this.checkTestAfterBuild.Image = ((System.Drawing.Image)(resources.GetObject("checkTestAfterBuild.Image")));
			this.checkTestAfterBuild.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkTestAfterBuild.ImageAlign")));
			this.checkTestAfterBuild.ImageIndex = ((int)(resources.GetObject("checkTestAfterBuild.ImageIndex")));
			this.checkTestAfterBuild.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkTestAfterBuild.ImeMode")));
			this.checkTestAfterBuild.Location = ((System.Drawing.Point)(resources.GetObject("checkTestAfterBuild.Location")));
			this.checkTestAfterBuild.Name = "checkTestAfterBuild";
			this.checkTestAfterBuild.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkTestAfterBuild.RightToLeft")));
			this.checkTestAfterBuild.Size = ((System.Drawing.Size)(resources.GetObject("checkTestAfterBuild.Size")));
			this.checkTestAfterBuild.TabIndex = ((int)(resources.GetObject("checkTestAfterBuild.TabIndex")));
			this.checkTestAfterBuild.Text = resources.GetString("checkTestAfterBuild.Text");
			this.checkTestAfterBuild.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkTestAfterBuild.TextAlign")));
			this.toolTip.SetToolTip(this.checkTestAfterBuild, resources.GetString("checkTestAfterBuild.ToolTip"));
			this.checkTestAfterBuild.Visible = ((bool)(resources.GetObject("checkTestAfterBuild.Visible")));
			this.checkTestAfterBuild.CheckedChanged += new System.EventHandler(this.checkTestAfterBuild_CheckedChanged);
			// 
			// checkDisplayLoadErrors
			// 
			this.checkDisplayLoadErrors.AccessibleDescription = resources.GetString("checkDisplayLoadErrors.AccessibleDescription");
			this.checkDisplayLoadErrors.AccessibleName = resources.GetString("checkDisplayLoadErrors.AccessibleName");
			this.checkDisplayLoadErrors.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkDisplayLoadErrors.Anchor")));
			this.checkDisplayLoadErrors.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkDisplayLoadErrors.Appearance")));
			this.checkDisplayLoadErrors.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkDisplayLoadErrors.BackgroundImage")));
			this.checkDisplayLoadErrors.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkDisplayLoadErrors.CheckAlign")));
			this.checkDisplayLoadErrors.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkDisplayLoadErrors.Dock")));
			this.checkDisplayLoadErrors.Enabled = ((bool)(resources.GetObject("checkDisplayLoadErrors.Enabled")));
			this.checkDisplayLoadErrors.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkDisplayLoadErrors.FlatStyle")));
			this.checkDisplayLoadErrors.Font = ((System.Drawing.Font)(resources.GetObject("checkDisplayLoadErrors.Font")));
			this.checkDisplayLoadErrors.Image = ((System.Drawing.Image)(resources.GetObject("checkDisplayLoadErrors.Image")));
			this.checkDisplayLoadErrors.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkDisplayLoadErrors.ImageAlign")));
			this.checkDisplayLoadErrors.ImageIndex = ((int)(resources.GetObject("checkDisplayLoadErrors.ImageIndex")));
			this.checkDisplayLoadErrors.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkDisplayLoadErrors.ImeMode")));
			this.checkDisplayLoadErrors.Location = ((System.Drawing.Point)(resources.GetObject("checkDisplayLoadErrors.Location")));
			this.checkDisplayLoadErrors.Name = "checkDisplayLoadErrors";
			this.checkDisplayLoadErrors.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkDisplayLoadErrors.RightToLeft")));
			this.checkDisplayLoadErrors.Size = ((System.Drawing.Size)(resources.GetObject("checkDisplayLoadErrors.Size")));
			this.checkDisplayLoadErrors.TabIndex = ((int)(resources.GetObject("checkDisplayLoadErrors.TabIndex")));
			this.checkDisplayLoadErrors.Text = resources.GetString("checkDisplayLoadErrors.Text");
			this.checkDisplayLoadErrors.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkDisplayLoadErrors.TextAlign")));
			this.toolTip.SetToolTip(this.checkDisplayLoadErrors, resources.GetString("checkDisplayLoadErrors.ToolTip"));
			this.checkDisplayLoadErrors.Visible = ((bool)(resources.GetObject("checkDisplayLoadErrors.Visible")));
			// 
			// logAppendHintLabel
			// 
			this.logAppendHintLabel.AccessibleDescription = resources.GetString("logAppendHintLabel.AccessibleDescription");
			this.logAppendHintLabel.AccessibleName = resources.GetString("logAppendHintLabel.AccessibleName");
			this.logAppendHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("logAppendHintLabel.Anchor")));
			this.logAppendHintLabel.AutoSize = ((bool)(resources.GetObject("logAppendHintLabel.AutoSize")));
			this.logAppendHintLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("logAppendHintLabel.Dock")));
			this.logAppendHintLabel.Enabled = ((bool)(resources.GetObject("logAppendHintLabel.Enabled")));
			this.logAppendHintLabel.Font = ((System.Drawing.Font)(resources.GetObject("logAppendHintLabel.Font")));
			this.logAppendHintLabel.Image = ((System.Drawing.Image)(resources.GetObject("logAppendHintLabel.Image")));
			this.logAppendHintLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("logAppendHintLabel.ImageAlign")));
			this.logAppendHintLabel.ImageIndex = ((int)(resources.GetObject("logAppendHintLabel.ImageIndex")));
			this.logAppendHintLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("logAppendHintLabel.ImeMode")));
			this.logAppendHintLabel.Location = ((System.Drawing.Point)(resources.GetObject("logAppendHintLabel.Location")));
			this.logAppendHintLabel.Name = "logAppendHintLabel";
			this.logAppendHintLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("logAppendHintLabel.RightToLeft")));
			this.logAppendHintLabel.Size = ((System.Drawing.Size)(resources.GetObject("logAppendHintLabel.Size")));
			this.logAppendHintLabel.TabIndex = ((int)(resources.GetObject("logAppendHintLabel.TabIndex")));
			this.logAppendHintLabel.Text = resources.GetString("logAppendHintLabel.Text");
			this.logAppendHintLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("logAppendHintLabel.TextAlign")));
			this.toolTip.SetToolTip(this.logAppendHintLabel, resources.GetString("logAppendHintLabel.ToolTip"));
			this.logAppendHintLabel.Visible = ((bool)(resources.GetObject("logAppendHintLabel.Visible")));
			// 
			// clearTasksHintLabel
			// 
			this.clearTasksHintLabel.AccessibleDescription = resources.GetString("clearTasksHintLabel.AccessibleDescription");
			this.clearTasksHintLabel.AccessibleName = resources.GetString("clearTasksHintLabel.AccessibleName");
			this.clearTasksHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("clearTasksHintLabel.Anchor")));
			this.clearTasksHintLabel.AutoSize = ((bool)(resources.GetObject("clearTasksHintLabel.AutoSize")));
			this.clearTasksHintLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("clearTasksHintLabel.Dock")));
			this.clearTasksHintLabel.Enabled = ((bool)(resources.GetObject("clearTasksHintLabel.Enabled")));
			this.clearTasksHintLabel.Font = ((System.Drawing.Font)(resources.GetObject("clearTasksHintLabel.Font")));
			this.clearTasksHintLabel.Image = ((System.Drawing.Image)(resources.GetObject("clearTasksHintLabel.Image")));
			this.clearTasksHintLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("clearTasksHintLabel.ImageAlign")));
			this.clearTasksHintLabel.ImageIndex = ((int)(resources.GetObject("clearTasksHintLabel.ImageIndex")));
			this.clearTasksHintLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("clearTasksHintLabel.ImeMode")));
			this.clearTasksHintLabel.Location = ((System.Drawing.Point)(resources.GetObject("clearTasksHintLabel.Location")));
			this.clearTasksHintLabel.Name = "clearTasksHintLabel";
			this.clearTasksHintLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("clearTasksHintLabel.RightToLeft")));
			this.clearTasksHintLabel.Size = ((System.Drawing.Size)(resources.GetObject("clearTasksHintLabel.Size")));
			this.clearTasksHintLabel.TabIndex = ((int)(resources.GetObject("clearTasksHintLabel.TabIndex")));
			this.clearTasksHintLabel.Text = resources.GetString("clearTasksHintLabel.Text");
			this.clearTasksHintLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("clearTasksHintLabel.TextAlign")));
			this.toolTip.SetToolTip(this.clearTasksHintLabel, resources.GetString("clearTasksHintLabel.ToolTip"));
			this.clearTasksHintLabel.Visible = ((bool)(resources.GetObject("clearTasksHintLabel.Visible")));
			// 
			// runAllTestsHintLabel
			// 
			this.runAllTestsHintLabel.AccessibleDescription = resources.GetString("runAllTestsHintLabel.AccessibleDescription");
			this.runAllTestsHintLabel.AccessibleName = resources.GetString("runAllTestsHintLabel.AccessibleName");
			this.runAllTestsHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("runAllTestsHintLabel.Anchor")));
			this.runAllTestsHintLabel.AutoSize = ((bool)(resources.GetObject("runAllTestsHintLabel.AutoSize")));
			this.runAllTestsHintLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("runAllTestsHintLabel.Dock")));
			this.runAllTestsHintLabel.Enabled = ((bool)(resources.GetObject("runAllTestsHintLabel.Enabled")));
			this.runAllTestsHintLabel.Font = ((System.Drawing.Font)(resources.GetObject("runAllTestsHintLabel.Font")));
			this.runAllTestsHintLabel.Image = ((System.Drawing.Image)(resources.GetObject("runAllTestsHintLabel.Image")));
			this.runAllTestsHintLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("runAllTestsHintLabel.ImageAlign")));
			this.runAllTestsHintLabel.ImageIndex = ((int)(resources.GetObject("runAllTestsHintLabel.ImageIndex")));
			this.runAllTestsHintLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("runAllTestsHintLabel.ImeMode")));
			this.runAllTestsHintLabel.Location = ((System.Drawing.Point)(resources.GetObject("runAllTestsHintLabel.Location")));
			this.runAllTestsHintLabel.Name = "runAllTestsHintLabel";
			this.runAllTestsHintLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("runAllTestsHintLabel.RightToLeft")));
			this.runAllTestsHintLabel.Size = ((System.Drawing.Size)(resources.GetObject("runAllTestsHintLabel.Size")));
			this.runAllTestsHintLabel.TabIndex = ((int)(resources.GetObject("runAllTestsHintLabel.TabIndex")));
			this.runAllTestsHintLabel.Text = resources.GetString("runAllTestsHintLabel.Text");
			this.runAllTestsHintLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("runAllTestsHintLabel.TextAlign")));
			this.toolTip.SetToolTip(this.runAllTestsHintLabel, resources.GetString("runAllTestsHintLabel.ToolTip"));
			this.runAllTestsHintLabel.Visible = ((bool)(resources.GetObject("runAllTestsHintLabel.Visible")));
			// 
			// displayErrorsHintLabel
			// 
			this.displayErrorsHintLabel.AccessibleDescription = resources.GetString("displayErrorsHintLabel.AccessibleDescription");
			this.displayErrorsHintLabel.AccessibleName = resources.GetString("displayErrorsHintLabel.AccessibleName");
			this.displayErrorsHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("displayErrorsHintLabel.Anchor")));
			this.displayErrorsHintLabel.AutoSize = ((bool)(resources.GetObject("displayErrorsHintLabel.AutoSize")));
			this.displayErrorsHintLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("displayErrorsHintLabel.Dock")));
			this.displayErrorsHintLabel.Enabled = ((bool)(resources.GetObject("displayErrorsHintLabel.Enabled")));
			this.displayErrorsHintLabel.Font = ((System.Drawing.Font)(resources.GetObject("displayErrorsHintLabel.Font")));
			this.displayErrorsHintLabel.Image = ((System.Drawing.Image)(resources.GetObject("displayErrorsHintLabel.Image")));
			this.displayErrorsHintLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("displayErrorsHintLabel.ImageAlign")));
			this.displayErrorsHintLabel.ImageIndex = ((int)(resources.GetObject("displayErrorsHintLabel.ImageIndex")));
			this.displayErrorsHintLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("displayErrorsHintLabel.ImeMode")));
			this.displayErrorsHintLabel.Location = ((System.Drawing.Point)(resources.GetObject("displayErrorsHintLabel.Location")));
			this.displayErrorsHintLabel.Name = "displayErrorsHintLabel";
			this.displayErrorsHintLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("displayErrorsHintLabel.RightToLeft")));
			this.displayErrorsHintLabel.Size = ((System.Drawing.Size)(resources.GetObject("displayErrorsHintLabel.Size")));
			this.displayErrorsHintLabel.TabIndex = ((int)(resources.GetObject("displayErrorsHintLabel.TabIndex")));
			this.displayErrorsHintLabel.Text = resources.GetString("displayErrorsHintLabel.Text");
			this.displayErrorsHintLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("displayErrorsHintLabel.TextAlign")));
			this.toolTip.SetToolTip(this.displayErrorsHintLabel, resources.GetString("displayErrorsHintLabel.ToolTip"));
			this.displayErrorsHintLabel.Visible = ((bool)(resources.GetObject("displayErrorsHintLabel.Visible")));
			// 
			// checkAllTests
			// 
			this.checkAllTests.AccessibleDescription = resources.GetString("checkAllTests.AccessibleDescription");
			this.checkAllTests.AccessibleName = resources.GetString("checkAllTests.AccessibleName");
			this.checkAllTests.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("checkAllTests.Anchor")));
			this.checkAllTests.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("checkAllTests.Appearance")));
			this.checkAllTests.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("checkAllTests.BackgroundImage")));
			this.checkAllTests.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAllTests.CheckAlign")));
			this.checkAllTests.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("checkAllTests.Dock")));
			this.checkAllTests.Enabled = ((bool)(resources.GetObject("checkAllTests.Enabled")));
			this.checkAllTests.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("checkAllTests.FlatStyle")));
			this.checkAllTests.Font = ((System.Drawing.Font)(resources.GetObject("checkAllTests.Font")));
			this.checkAllTests.Image = ((System.Drawing.Image)(resources.GetObject("checkAllTests.Image")));
			this.checkAllTests.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAllTests.ImageAlign")));
			this.checkAllTests.ImageIndex = ((int)(resources.GetObject("checkAllTests.ImageIndex")));
			this.checkAllTests.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("checkAllTests.ImeMode")));
			this.checkAllTests.Location = ((System.Drawing.Point)(resources.GetObject("checkAllTests.Location")));
			this.checkAllTests.Name = "checkAllTests";
			this.checkAllTests.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("checkAllTests.RightToLeft")));
			this.checkAllTests.Size = ((System.Drawing.Size)(resources.GetObject("checkAllTests.Size")));
			this.checkAllTests.TabIndex = ((int)(resources.GetObject("checkAllTests.TabIndex")));
			this.checkAllTests.Text = resources.GetString("checkAllTests.Text");
			this.checkAllTests.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("checkAllTests.TextAlign")));
			this.toolTip.SetToolTip(this.checkAllTests, resources.GetString("checkAllTests.ToolTip"));
			this.checkAllTests.Visible = ((bool)(resources.GetObject("checkAllTests.Visible")));
			// 
			// Properties
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.checkAllTests);
			this.Controls.Add(this.displayErrorsHintLabel);
			this.Controls.Add(this.runAllTestsHintLabel);
			this.Controls.Add(this.clearTasksHintLabel);
			this.Controls.Add(this.logAppendHintLabel);
			this.Controls.Add(this.checkDisplayLoadErrors);
			this.Controls.Add(this.checkTestAfterBuild);
			this.Controls.Add(this.checkClearTasks);
			this.Controls.Add(this.checkAppendLog);
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "Properties";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.TabIndex = ((int)(resources.GetObject("$this.TabIndex")));
			this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Loading a setting here sets the visible check box, and saving reads the box, so the page
		/// never holds a separate copy of the values.
		/// </summary>
		private bool AppendToExecutionLog
		{
			get { return checkAppendLog.Checked; }
			set { checkAppendLog.Checked = value; }
		}
		private bool ClearAddedUnitTestingTasks
		{
			get { return checkClearTasks.Checked; }
			set { checkClearTasks.Checked = value; }
		}
		private bool TestAfterBuild
		{
			get { return checkTestAfterBuild.Checked; }
			set { checkTestAfterBuild.Checked = value; }
		}
		private bool AllTestsAfterBuild
		{
			get { return checkAllTests.Checked; }
			set { checkAllTests.Checked = value; }
		}
		private bool DisplayLoadingErrors
		{
			get { return checkDisplayLoadErrors.Checked; }
			set { checkDisplayLoadErrors.Checked = value; }
		}

		/// <summary>
		/// Sets each box from its stored value, or from the default passed to GetValue. For
		/// example, a fresh key gives append-log false and clear-tasks true.
		/// </summary>
		public void OnAfterCreated(DTE DTEInstance)
		{
			RegistryKey rootKey = Registry.CurrentUser;
			// CreateSubKey creates the key if it is absent, so a first run gets the defaults
			// passed to GetValue below.
			RegistryKey key = rootKey.CreateSubKey(OptionsRegKeyName);
			if (key != null)
			{
				object val= key.GetValue(AppendLogValueName, false);
				// OnOK stores each bool as its text ("True"/"False"), which bool.Parse reads back;
				// any other text in the value throws FormatException.
				AppendToExecutionLog = bool.Parse(val.ToString());
				val = key.GetValue(ClearTasksValueName, true);
				ClearAddedUnitTestingTasks = bool.Parse(val.ToString());
				val = key.GetValue(TestAfterBuildValueName, false);
				TestAfterBuild = bool.Parse(val.ToString());
				val = key.GetValue(DisplayLoadingErrorsValueName, false);
				DisplayLoadingErrors = bool.Parse(val.ToString());
				// This defaults to true while TestAfterBuild defaults to false, so on first use
				// "all tests" starts checked but stays disabled until test-after-build is turned
				// on.
				val = key.GetValue(AllTestsAfterBuildValueName, true);
				AllTestsAfterBuild = bool.Parse(val.ToString());

				checkAppendLog.Enabled= true;
				checkClearTasks.Enabled= true;
				checkTestAfterBuild.Enabled= true;
				// Needed because setting TestAfterBuild above raises CheckedChanged only when the
				// value actually changes.
				checkAllTests.Enabled= TestAfterBuild;
				checkDisplayLoadErrors.Enabled= true;
				key.Close();

			}
			else
			{
				// If no key was obtained, every box is disabled so that settings which can't be
				// loaded or saved can't be edited.
				checkAppendLog.Enabled= false;
				checkClearTasks.Enabled= false;
				checkTestAfterBuild.Enabled= false;
				checkAllTests.Enabled= false;
				checkDisplayLoadErrors.Enabled= false;

			}
		}

		/// <summary>
		/// Writes all five values, including the all-tests value while its box is disabled. If
		/// CreateSubKey returns null, nothing is saved and no error is reported.
		/// </summary>
		public void OnOK()
		{
			RegistryKey rootKey = Registry.CurrentUser;
			RegistryKey key = rootKey.CreateSubKey(OptionsRegKeyName);
			if (key != null)
			{
				key.SetValue(AppendLogValueName, AppendToExecutionLog);
				key.SetValue(ClearTasksValueName, ClearAddedUnitTestingTasks);
				key.SetValue(TestAfterBuildValueName, TestAfterBuild);
				key.SetValue(DisplayLoadingErrorsValueName, DisplayLoadingErrors);
				key.SetValue(AllTestsAfterBuildValueName, AllTestsAfterBuild);
				key.Close();

			}
		}

		public void GetProperties(ref object obj)
		{
			// This page exposes no properties object.
			obj=null;
		}

		/// <summary>
		/// Nothing reaches the registry before OnOK, so cancelling needs no rollback.
		/// </summary>
		public void OnCancel()
		{
		}

		public void OnHelp()
		{
		}

		/// <summary>
		/// Only enables or disables checkAllTests; its checked state is kept and still saved by
		/// OnOK.
		/// </summary>
		private void checkTestAfterBuild_CheckedChanged(object sender, System.EventArgs e)
		{
			// For example, unchecking test-after-build leaves all-tests checked but greyed out,
			// and OnOK still stores it as true.
			if (checkTestAfterBuild.Checked)
			{
				checkAllTests.Enabled= true;
			}
			else
			{
				checkAllTests.Enabled= false;
			}
		}
	}
}
