// Stand-in for the Visual Studio .NET IDE: its windows (tool windows, the Task List, the Output
// window, text editors), the status bar and the opening of files.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EnvDTE;

namespace DevEnv
{
	public class Windows : IEnumerable
	{
		private DTE _dte;
		private ArrayList _windows = new ArrayList();

		public Windows(DTE dte)
		{
			_dte = dte;
		}

		internal Window Active { get; set; }

		public int Count { get { return _windows.Count; } }

		/// <summary>
		/// A window by its 1-based index or by its kind.
		/// </summary>
		public Window Item(object index)
		{
			if(index is int)
			{
				return (Window)_windows[(int)index - 1];
			}
			foreach(Window window in _windows)
			{
				if(string.Equals(window.ObjectKind, (string)index, StringComparison.OrdinalIgnoreCase))
				{
					return window;
				}
			}
			throw new ArgumentException("No window of kind " + index);
		}

		internal Window Add(Window window)
		{
			_windows.Add(window);
			return window;
		}

		internal void Remove(Window window)
		{
			_windows.Remove(window);
		}

		/// <summary>
		/// Creates a tool window that hosts the control of the ProgId.
		/// </summary>
		public Window CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj)
		{
			Control control = (Control)ComRegistry.CreateObject(ProgID);
			DocObj = control;
			Window window = Add(new Window(_dte, GuidPosition.ToUpperInvariant(), Caption, null, control));
			_dte.Form.AddToolWindow(window);
			return window;
		}

		public IEnumerator GetEnumerator()
		{
			return _windows.GetEnumerator();
		}
	}

	public class Window
	{
		private DTE _dte;

		public Window(DTE dte, string kind, string caption, object content, Control control)
		{
			_dte = dte;
			ObjectKind = kind;
			Caption = caption;
			Object = content;
			Control = control;
			ContextAttributes = new ContextAttributes();
		}

		public string ObjectKind { get; private set; }
		public string Caption { get; private set; }
		public object Object { get; private set; }
		public object Selection { get; internal set; }
		public Control Control { get; private set; }
		public ContextAttributes ContextAttributes { get; private set; }
		public bool AutoHides { get; set; }
		public IntPtr HWnd { get { return Control.Handle; } }
		public int Left { get { return Control.Left; } }
		public int Top { get { return Control.Top; } }
		public int Width { get { return Control.Width; } }
		public int Height { get { return Control.Height; } }

		public bool Visible
		{
			get { return Control.Visible; }
			// Setting false is ignored, so the window stays shown; in Visual Studio it hides the
			// window.
			set { if(value) Activate(); }
		}

		public void Activate()
		{
			_dte.Windows.Active = this;
			_dte.Form.ShowWindow(this);
		}

		public void Close(vsSaveChanges SaveChanges)
		{
			// SaveChanges is ignored and nothing is saved or asked, unlike Visual Studio.
			_dte.Windows.Remove(this);
			_dte.Form.RemoveWindow(this);
		}

		/// <summary>
		/// An empty body in this stub: Visual Studio sets the tab's icon.
		/// </summary>
		public void SetTabPicture(object Picture)
		{
		}

		/// <summary>
		/// The objects whose properties the Properties window shows.
		/// </summary>
		public void SetSelectionContainer(ref object[] Objects)
		{
			_dte.Form.PropertyGrid.SelectedObjects = Objects;
		}
	}

	public class ContextAttributes : IEnumerable
	{
		private ArrayList _attributes = new ArrayList();

		public ContextAttribute Add(string AttributeName, string AttributeValue, vsContextAttributeType Type)
		{
			// Only the name is kept; the value and type are dropped, whereas Visual Studio stores
			// them with the attribute.
			ContextAttribute attribute = new ContextAttribute(AttributeName);
			_attributes.Add(attribute);
			return attribute;
		}

		public IEnumerator GetEnumerator()
		{
			return _attributes.GetEnumerator();
		}
	}

	public class ContextAttribute
	{
		public ContextAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class TaskList
	{
		public TaskList(DTE dte)
		{
			TaskItems = new TaskItems(dte);
		}

		public TaskItems TaskItems { get; private set; }
	}

	public class TaskItems : IEnumerable
	{
		private DTE _dte;
		private ArrayList _items = new ArrayList();

		public TaskItems(DTE dte)
		{
			_dte = dte;
		}

		public int Count { get { return _items.Count; } }

		public TaskItem Item(object index)
		{
			return (TaskItem)_items[(int)index - 1];
		}

		public TaskItem Add(string Category, string SubCategory, string Description, vsTaskPriority Priority,
			object Icon, bool Checkable, string File, int Line, bool CanUserDelete, bool FlushItem)
		{
			// Subcategory, priority, icon, checkable and delete flags are dropped; Visual Studio
			// uses them.
			TaskItem item = new TaskItem(this, Category, Description, File, Line);
			_items.Add(item);
			_dte.Form.RefreshTasks(_items);
			return item;
		}

		internal void Remove(TaskItem item)
		{
			_items.Remove(item);
			_dte.Form.RefreshTasks(_items);
		}

		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class TaskItem
	{
		private TaskItems _items;

		public TaskItem(TaskItems items, string category, string description, string fileName, int line)
		{
			_items = items;
			Category = category;
			Description = description;
			FileName = fileName;
			Line = line;
		}

		public string Category { get; private set; }
		public string Description { get; private set; }
		public string FileName { get; private set; }
		public int Line { get; private set; }

		public void Delete()
		{
			_items.Remove(this);
		}
	}

	public class OutputWindow
	{
		private DTE _dte;

		public OutputWindow(DTE dte)
		{
			_dte = dte;
			OutputWindowPanes = new OutputWindowPanes(dte);
		}

		public Window Parent { get; internal set; }
		public OutputWindowPanes OutputWindowPanes { get; private set; }

		internal OutputWindowPane Item(string name)
		{
			try
			{
				return OutputWindowPanes.Item(name);
			}
			catch(ArgumentException)
			{
				return OutputWindowPanes.Add(name);
			}
		}
	}

	public class OutputWindowPanes : IEnumerable
	{
		private DTE _dte;
		private ArrayList _panes = new ArrayList();

		public OutputWindowPanes(DTE dte)
		{
			_dte = dte;
		}

		public OutputWindowPane Item(object index)
		{
			foreach(OutputWindowPane pane in _panes)
			{
				if(pane.Name == (string)index)
				{
					return pane;
				}
			}
			throw new ArgumentException("No output pane named " + index);
		}

		public OutputWindowPane Add(string Name)
		{
			OutputWindowPane pane = new OutputWindowPane(_dte, Name);
			_panes.Add(pane);
			_dte.Form.AddPane(pane);
			return pane;
		}

		public IEnumerator GetEnumerator()
		{
			return _panes.GetEnumerator();
		}
	}

	public class OutputWindowPane
	{
		private DTE _dte;
		private StringBuilder _text = new StringBuilder();

		public OutputWindowPane(DTE dte, string name)
		{
			_dte = dte;
			Name = name;
		}

		public string Name { get; private set; }
		public string Text { get { return _text.ToString(); } }

		public void OutputString(string Text)
		{
			_text.Append(Text);
			_dte.Form.ShowPaneText(this);
		}

		public void Clear()
		{
			_text.Length = 0;
			_dte.Form.ShowPaneText(this);
		}

		public void Activate()
		{
			_dte.Form.ShowPane(this);
		}
	}

	public class StatusBar
	{
		private MainForm _form;

		public StatusBar(MainForm form)
		{
			_form = form;
		}

		public string Text
		{
			get { return _form.StatusLabel.Text; }
			set { _form.StatusLabel.Text = value; }
		}

		public void Progress(bool InProgress, string Label, int AmountCompleted, int Total)
		{
			_form.ShowProgress(InProgress, Label, AmountCompleted, Total);
		}
	}

	public class ItemOperations
	{
		private DTE _dte;

		public ItemOperations(DTE dte)
		{
			_dte = dte;
		}

		/// <summary>
		/// Opens a file in a text window, or brings up the one already open.
		/// </summary>
		public Window OpenFile(string FileName, string ViewKind)
		{
			string path = Path.GetFullPath(FileName);
			foreach(Window open in _dte.Windows)
			{
				if(open.Object is TextWindow && ((TextWindow)open.Object).FileName == path)
				{
					open.Activate();
					return open;
				}
			}
			TextBox editor = new TextBox();
			editor.Multiline = true;
			// The text is read-only, unlike Visual Studio's editor, and ViewKind is ignored.
			editor.ReadOnly = true;
			editor.ScrollBars = ScrollBars.Both;
			editor.WordWrap = false;
			editor.HideSelection = false;
			editor.Text = File.ReadAllText(path).Replace("\r\n", "\n").Replace("\n", "\r\n");
			TextSelection selection = new TextSelection(editor);
			Window window = _dte.Windows.Add(new Window(_dte, Constants.vsDocumentKindText, Path.GetFileName(path), new TextWindow(path, selection), editor));
			window.Selection = selection;
			_dte.Form.AddDocument(window);
			window.Activate();
			return window;
		}
	}

	public class TextWindow
	{
		public TextWindow(string fileName, TextSelection selection)
		{
			FileName = fileName;
			ActivePane = new TextPane(selection);
		}

		public string FileName { get; private set; }
		public TextPane ActivePane { get; private set; }
	}

	public class TextPane
	{
		public TextPane(TextSelection selection)
		{
			Selection = selection;
		}

		public TextSelection Selection { get; private set; }

		public bool TryToShow(TextPoint Point, vsPaneShowHow How, object PointOrCount)
		{
			// Returns true without scrolling, whereas Visual Studio brings the point into view.
			return true;
		}
	}

	public class TextSelection
	{
		private TextBox _editor;

		public TextSelection(TextBox editor)
		{
			_editor = editor;
			CurrentLine = 1;
		}

		public int CurrentLine { get; private set; }
		public VirtualPoint AnchorPoint { get { return new VirtualPoint(CurrentLine); } }

		/// <summary>
		/// Puts the caret at the start of a 1-based line.
		/// </summary>
		public void GotoLine(int Line, bool Select)
		{
			// Select is ignored: the line is always selected, whereas Visual Studio only moves the
			// caret when Select is false.
			CurrentLine = Line;
			int line = Math.Max(0, Math.Min(Line - 1, _editor.Lines.Length - 1));
			int index = _editor.GetFirstCharIndexFromLine(line);
			// The line is highlighted, so that it can be seen.
			_editor.Select(Math.Max(0, index), index < 0 ? 0 : _editor.Lines[line].Length);
			_editor.ScrollToCaret();
		}

		/// <summary>
		/// An empty body in this stub: Visual Studio moves the caret to the line's start.
		/// </summary>
		public void StartOfLine(vsStartOfLineOptions Where, bool Extend)
		{
		}
	}

	public class TextPoint
	{
		public TextPoint(int line)
		{
			Line = line;
		}

		public int Line { get; private set; }

		public bool TryToShow(vsPaneShowHow How, object PointOrCount)
		{
			return true;
		}
	}

	public class VirtualPoint : TextPoint
	{
		public VirtualPoint(int line) : base(line)
		{
		}
	}
}
