// Stand-in for Microsoft.Office.Core (office.dll, not served): the command bars, their controls and
// the enumerations that the add-in uses. Plain classes that hold their state; the stand-in IDE
// (stubs/DevEnv) draws them. Controls are indexed from 1, as in Office.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
	public enum MsoBarPosition { msoBarTop, msoBarPopup }

	public enum MsoButtonStyle { msoButtonIcon, msoButtonIconAndCaption }

	public enum MsoControlType { msoControlButton }

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	/// <summary>
	/// The bars of the application, by name or by 1-based index.
	/// </summary>
	public class CommandBars : IEnumerable
	{
		private ArrayList _bars = new ArrayList();

		public int Count { get { return _bars.Count; } }

		public CommandBar this[object index]
		{
			get
			{
				if(index is int)
				{
					return (CommandBar)_bars[(int)index - 1];
				}
				foreach(CommandBar bar in _bars)
				{
					if(bar.Name == (string)index)
					{
						return bar;
					}
				}
				throw new ArgumentException("No command bar named " + index);
			}
		}

		public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
		{
			CommandBar bar = new CommandBar(this, (string)Name, (MsoBarPosition)Position);
			_bars.Add(bar);
			return bar;
		}

		internal void Remove(CommandBar bar)
		{
			_bars.Remove(bar);
		}

		public IEnumerator GetEnumerator()
		{
			return _bars.GetEnumerator();
		}
	}

	public class CommandBar
	{
		private CommandBars _parent;
		private string _name;
		private CommandBarControls _controls = new CommandBarControls();

		internal CommandBar(CommandBars parent, string name, MsoBarPosition position)
		{
			_parent = parent;
			_name = name;
			Position = position;
			Visible = true;
		}

		public string Name { get { return _name; } }
		public bool Visible { get; set; }
		public MsoBarPosition Position { get; set; }
		public int RowIndex { get; set; }
		public CommandBarControls Controls { get { return _controls; } }

		public void Delete()
		{
			_parent.Remove(this);
		}

		/// <summary>
		/// Shows the bar as a context menu at the mouse pointer; a chosen item is executed.
		/// </summary>
		public void ShowPopup(object x, object y)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			foreach(CommandBarControl control in _controls)
			{
				CommandBarControl item = control;
				menu.Items.Add(item.Caption, null, delegate { item.Execute(); });
			}
			menu.Show(Cursor.Position);
		}
	}

	public class CommandBarControls : IEnumerable
	{
		private ArrayList _controls = new ArrayList();

		public int Count { get { return _controls.Count; } }

		public CommandBarControl this[object index]
		{
			get { return (CommandBarControl)_controls[(int)index - 1]; }
		}

		/// <summary>
		/// Adds a button, at the 1-based position Before when one is given.
		/// </summary>
		public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			CommandBarButton button = new CommandBarButton(this);
			if(Before is int && (int)Before <= _controls.Count)
			{
				_controls.Insert((int)Before - 1, button);
			}
			else
			{
				_controls.Add(button);
			}
			return button;
		}

		internal void Remove(CommandBarControl control)
		{
			_controls.Remove(control);
		}

		public IEnumerator GetEnumerator()
		{
			return _controls.GetEnumerator();
		}
	}

	public class CommandBarControl
	{
		private CommandBarControls _parent;

		internal CommandBarControl(CommandBarControls parent)
		{
			_parent = parent;
		}

		public string Caption { get; set; }

		public void Delete(object Temporary)
		{
			_parent.Remove(this);
		}

		public virtual void Execute()
		{
		}
	}

	public class CommandBarButton : CommandBarControl
	{
		internal CommandBarButton(CommandBarControls parent) : base(parent)
		{
		}

		public MsoButtonStyle Style { get; set; }
		public stdole.IPictureDisp Picture { get; set; }
		public stdole.IPictureDisp Mask { get; set; }

		public event _CommandBarButtonEvents_ClickEventHandler Click;

		/// <summary>
		/// Clicks the button.
		/// </summary>
		public override void Execute()
		{
			bool cancelDefault = false;
			if(null != Click)
			{
				Click(this, ref cancelDefault);
			}
		}
	}
}
