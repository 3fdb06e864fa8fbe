/*
 * Shows a ProjectTargetsMapping as a tree of test targets, suites and cases in a development
 * environment tool window, and keeps that tree in step with the model. Setting Model hooks
 * handlers onto the project collections, each target collection and each target. Those handlers
 * add, rebuild or remove target nodes as projects and targets appear, go, load or unload. Show
 * creates the window and hosts the tree control once, wires its events, then Rebind fills it from
 * the model. Each node keeps the hash code of its runtime object in CustomData, and every lookup
 * from a node back to the model uses those codes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using EnvDTE;
using VSUserControlHostLib;
using Gartaro.XUnity.Runtime;
using Gartaro.XUnity.TestStudioUI;

namespace Gartaro.XUnity.TestStudio
{
	/// <summary>
	/// This class implements Test Hierarchy tool window display.
	/// </summary>
	public class TestTreeView
	{
		#region Private Data
		/// <summary>
		/// Passed to CreateToolWindow as the window's identity; IsTheWindow later finds the window
		/// by comparing ObjectKind with the uppercase copy below.
		/// </summary>
		private static readonly string WindowGUID = "{B3FE0BAF-527E-42b3-9B26-20DF0D75D117}";
		// Guid is translated to uppercase when stored, so this helps to prevent hassle 
		// when comparing
		private static readonly string sourceGUID = WindowGUID.ToUpper();

		/// <summary>
		/// Resource key of the tool window caption, read through _resManager when Show creates the
		/// window.
		/// </summary>
		private static readonly string WindowTitleResName = "strCapHierarchyWindow";

		/// <summary>
		/// ProgID of the host control that CreateToolWindow puts in the window; Show then asks that
		/// host to load the tree control from TestStudioUI.dll.
		/// </summary>
		private static readonly string HostProgID = "VSUserControlHost.VSUserControlHostCtl";

		// Context menu related
		private const string PopupCommandBarID  ="TestHierarcyPopup";
		private const string NavigateItemResName  = "strPopupNavigate";

		/// <summary>
		/// Name and value of the dynamic help context attribute that Show adds when the window has
		/// no attribute of this name yet.
		/// </summary>
		private const string DynaHelpAttrName  ="keyword";
		private const string DynaHelpAttrValue ="XTS.UI.TestHierarchy";

		// Instance of IDE responsible for us
		private _DTE _DTEInstance;
		// Instance of AddIn responsible for us
		private AddIn _AddInInstance;
		
		// Our window instance
		private Window _window;

        /// <summary>
        /// Supplies the context menu handed to the tree control right after it is hosted.
        /// </summary>
        private UIManager _uiManager;

		// Tree control that provides ui to use
		private Gartaro.XUnity.TestStudioUI.TestTree _treeControl;

		// ProjectTargetsMapping instance we're responsible for
		private ProjectTargetsMapping _model;

		/// <summary>
		/// Built once in the constructor and kept, so every attach with += and every detach with -=
		/// uses the same handler instances.
		/// </summary>
		private ProjectTargetsMapping.ProjectAddedDelegate _prjAddedDelegate;
		private ProjectTargetsMapping.ProjectRemovedDelegate _prjRemovedDelegate;
		private TestTargetCollection.TargetAddedDelegate _targetAddedDelegate;
		private TestTargetCollection.TargetRemovedDelegate _targetRemovedDelegate;
		private TestTarget.TargetLoadDelegate _targetLoadDelegate;
		private TestTarget.TargetUnloadDelegate _targetUnloadDelegate;

		// Expansion statuses are stored by the same keys, as target was
		private Hashtable _expansionStatusCache;
		/// <summary>
		/// Keyed by target hash code like the expansion cache; holds a target node's
		/// SelectionStatus saved on unload and put back on the next load.
		/// </summary>
		private Hashtable _selectionStatusCache;

		/// <summary>
		/// Format string from resources, filled in PopulateTargetNode with the test name as {0} and
		/// the developer name as {1} to make case node text.
		/// </summary>
		private readonly string TestCasePattern;
		private static readonly string TestCasePatternResName = "strCapTestCasePattern";
	
		private ResourceManager _resManager;
		#endregion

		/// <summary>
		/// Raised each time the hosted tree reports that the set of checked tests changed.
		/// </summary>
		public event TestSelectionChangedDelegate OnTestSelectionChanged;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dteInst">Instance of automation object</param>
		/// <param name="addInInst">Instance of Automation Add-In</param>
		public TestTreeView(_DTE dteInst, AddIn addInInst, UIManager uiManager)
		{
			// Resources must be loaded here, because the last step of the constructor reads
			// TestCasePattern from them.
			_resManager = new ResourceManager(GlobalStrings.ResourceName, Assembly.GetExecutingAssembly());

			_DTEInstance = dteInst;
			_AddInInstance = addInInst;
            _uiManager = uiManager;
			// No window exists until Show is first called.
			_window = null;

			_expansionStatusCache = new Hashtable();
			_selectionStatusCache = new Hashtable();

			// Handlers are bound here but attached only when Model is set.
			_prjAddedDelegate = new ProjectTargetsMapping.ProjectAddedDelegate(ProjectAddedHandler);
			_prjRemovedDelegate = new ProjectTargetsMapping.ProjectRemovedDelegate(ProjectRemovedHandler);
			_targetAddedDelegate = new TestTargetCollection.TargetAddedDelegate(TargetAddedHandler);
			_targetRemovedDelegate = new TestTargetCollection.TargetRemovedDelegate(TargetRemovedHandler);
			_targetLoadDelegate = new TestTarget.TargetLoadDelegate(TargetLoadedHandler);
			_targetUnloadDelegate = new TestTarget.TargetUnloadDelegate(TargetUnloadedHandler);

			TestCasePattern = _resManager.GetString(TestCasePatternResName);
		}

		#region Event handling stuff
		/// <summary>
		/// The removal event fires before the project leaves the model, so its collection is still
		/// complete when ProjectRemovedHandler detaches from it.
		/// </summary>
		private void AttachProjectEvents()
		{
			_model.OnProjectAdded += _prjAddedDelegate;
			_model.OnBeforeProjectRemoved += _prjRemovedDelegate;
		}

		/// <summary>
		/// Hooks the collection's own add and remove events, then every target already in it, so
		/// targets present before attaching also get load and unload handlers.
		/// </summary>
		private void AttachTargetCollectionEvents(TestTargetCollection col)
		{
			col.OnTargetAdded += _targetAddedDelegate;
			col.OnBeforeTargetRemoved += _targetRemovedDelegate;

			foreach(TestTarget t in col)
			{
				AttachTargetEvents(t);
			}
		}

		private void AttachTargetEvents(TestTarget target)
		{
			target.OnTargetUnloaded += _targetUnloadDelegate;
			target.OnTargetLoaded += _targetLoadDelegate;
		}
		/// <summary>
		/// Mirror of AttachProjectEvents; both model events are removed so an old model no longer
		/// calls into this view.
		/// </summary>
		private void DetachProjectEvents()
		{
			_model.OnBeforeProjectRemoved -= _prjRemovedDelegate;
			_model.OnProjectAdded -= _prjAddedDelegate;
		}

		/// <summary>
		/// Unhooks each target in the collection as well, so a removed project leaves no handler
		/// behind on its targets.
		/// </summary>
		private void DetachTargetCollectionEvents(TestTargetCollection col)
		{
			col.OnBeforeTargetRemoved -= _targetRemovedDelegate;
			col.OnTargetAdded -= _targetAddedDelegate;

			foreach(TestTarget t in col)
			{
				DetachTargetEvents(t);
			}
		}

		private void DetachTargetEvents(TestTarget target)
		{
			target.OnTargetLoaded -= _targetLoadDelegate;
			target.OnTargetUnloaded -= _targetUnloadDelegate;
		}

		/// <summary>
		/// Each entry of the model enumerator holds one TestTargetCollection as its Value; every
		/// collection and the targets in it get handlers.
		/// </summary>
		private void AttachEvents()
		{
			AttachProjectEvents();
			
			IDictionaryEnumerator e = _model.GetEnumerator();
            while(e.MoveNext())
			{
                TestTargetCollection col = (TestTargetCollection)e.Value;
				AttachTargetCollectionEvents(col);
			}
		}

		/// <summary>
		/// Must run while _model still refers to the old model, which is why the Model setter calls
		/// it before replacing the field.
		/// </summary>
		private void DetachEvents()
		{
			DetachProjectEvents();

			IDictionaryEnumerator e = _model.GetEnumerator();
            while(e.MoveNext())
			{
                TestTargetCollection col = (TestTargetCollection)e.Value;
				DetachTargetCollectionEvents(col);
			}
		}
		#endregion

		#region Test Model
		#region Model property
		/// <summary>
		/// property that modifies ProjectTargetsMapping model. 
		/// </summary>
		public ProjectTargetsMapping Model
		{
			// Order matters: detach from the old model, clear the expansion cache, swap, attach to
			// the new one. The tree is not rebuilt here, so callers call Rebind afterwards;
			// setting null leaves nothing attached.
			set
			{
				if(null != _model)
				{
					DetachEvents();
				}

				// clear the cache
				_expansionStatusCache.Clear();

				_model = value;
				
				if(null != _model)
				{
					AttachEvents();
				}
			}
			get
			{
				return _model;
			}
		}
		#endregion
		#endregion

		#region Window stuff
		//since the window kind does not return the guid, but a server determined string, we must translate FROM the guid before
		//we compare, including converting to upper case.

		/// <summary>
		/// Determines wether the window in window belongs to this specific window type
		/// </summary>
		/// <param name="window">window to check</param>
		/// <returns>true, if window is the same, as created by addTestFileViews</returns>
		public bool IsTheWindow(Window window)
		{
			try
			{
				// Both sides are uppercase, so letter case in the GUID does not matter. A window
				// whose ObjectKind throws NotImplementedException counts as not this window.
				return (sourceGUID == window.ObjectKind.ToUpper());
			}
			catch(System.NotImplementedException)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Searches among IDE windows for the window 
		/// created by this class instance
		/// </summary>
		/// <returns>the instance of window if found, null otherwise</returns>
		private Window FindTheWindow()
		{
			// The DTE Windows collection is indexed from 1, so the loop runs from 1 to Count
			// inclusive.
			for(int i=1; i<=_DTEInstance.Windows.Count; i++)
			{
				if(IsTheWindow(_DTEInstance.Windows.Item(i)))
                {
					return _DTEInstance.Windows.Item(i);
				}
			}

			return null;		
		}

		#region Test Targets View
		#region Show & Hide
		/// <summary>
		/// Shows the window. If it wasn't created yet, creates it.
		/// </summary>
		public void Show()
		{
			// An existing window is only activated, and only when it is not already active; any
			// exception from the IDE is ignored and Show returns quietly.
			if(null != _window)
			{
				try
				{
					if(!IsTheWindow(_DTEInstance.ActiveWindow))
						_window.Activate();
				}
				catch(System.Exception)
				{}
				return;
			}

			// try to create the window
			try
			{
				// The wait cursor is reset in the outer finally block on every path, including the
				// early return when hosting fails.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			
				object controlObject = null;
				
				// at certain conditions this step fails and THROWS com exception.
				_window = _DTEInstance.Windows.CreateToolWindow(_AddInInstance, 
					HostProgID, _resManager.GetString(WindowTitleResName), WindowGUID, ref controlObject);

				// Add dynamic help support, if not already done by system
				bool foundContextEntry = false;
				// Looks for an attribute by name only, so the help keyword is added at most once
				// per window.
				foreach(ContextAttribute ca in _window.ContextAttributes)
				{
					if(DynaHelpAttrName == ca.Name)
					{
						foundContextEntry = true;
						break;
					}
				}
			
				if(!foundContextEntry)
				{
					_window.ContextAttributes.Add(DynaHelpAttrName, DynaHelpAttrValue, 
						vsContextAttributeType.vsContextAttributeLookup);
				}
				    
				try
				{
					object image;
					// The tab picture is optional: any failure to load or set it is swallowed and
					// the window is used without it.
					OleImageLoader.LoadResPicture(103, out image);
					_window.SetTabPicture(image);
				}
				catch(System.Exception)
				{
				}

				// controlObject was filled by CreateToolWindow with the host control created from
				// HostProgID.
				IVSUserControlHostCtl host = (IVSUserControlHostCtl)controlObject;

				Assembly testStudioUIAssembly = Assembly.GetExecutingAssembly();
				// Location is the full path of this assembly, so TestStudioUI.dll is expected in
				// the same folder.
				string testStudioUIDir = testStudioUIAssembly.Location;
				string testStudioUIAsmPath = Path.Combine(
					Path.GetDirectoryName(testStudioUIDir), 
					"TestStudioUI.dll");

				// The window is made visible and auto-hide is turned off while the control is
				// hosted; the inner finally turns auto-hide back on even if hosting throws.
				bool oldAutoHides=false;
				try
				{
					_window.Visible = true;
					oldAutoHides = _window.AutoHides;
					if(oldAutoHides)
						_window.AutoHides = false;

					try
					{
						_treeControl = (Gartaro.XUnity.TestStudioUI.TestTree)host.HostUserControl(
							testStudioUIAsmPath,
							"Gartaro.XUnity.TestStudioUI.TestTree");
						_treeControl.PopupMenuEx = _uiManager.CreateHierarchyTreeMenu();
					}
					finally
					{
						if(oldAutoHides)
							_window.AutoHides = true;
					}
				}
				catch(System.Exception e)
				{
					// Any failure while hosting is reported in a message box owned by the IDE main
					// window, and _treeControl is set to null so the rest of Show is skipped.
					Win32WindowAdapter mainWnd = new Win32WindowAdapter(_DTEInstance.MainWindow.HWnd);
			
					MessageBox.Show(mainWnd, string.Format(
						"Failed to host Test Tree Hierarchy control\r\n"+
						"Exception of type {1}: '{0}'.\r\n"+
						"This is unexpected error, please reinstall Test Studio", 
						e.Message,
						e.GetType().FullName),
						"Unexpected error", 
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);

					_treeControl = null;
				}

				// Without a tree the window stays open but empty and no tree events are wired. A
				// later Show returns early because _window is already set.
				if(null == _treeControl)
				{
					return;
				}

				// These handlers are attached once per created window, because this code runs only
				// when _window was null.
				_treeControl.OnTargetNodeSelected += new NodeSelectedDelegate(TargetNodeSelectedHandler);
				_treeControl.OnSuiteNodeSelected += new NodeSelectedDelegate(SuiteNodeSelectedHandler);
				_treeControl.OnCaseNodeSelected += new NodeSelectedDelegate(CaseNodeSelectedHandler);
				_treeControl.OnTestSelectionChanged += new SelectionChangedDelegate(SelectionChangedHandler);
				_treeControl.TestCaseDoubleClick += new TestCaseDoubleClickEventHandler(TestCaseDoubleClickHandler);
				_treeControl.TestSuiteDoubleClick += new TestSuiteDoubleClickEventHandler(TestSuiteDoubleClickHandler);

				// Fills the tree from the current model, then clears whatever the Properties
				// window showed.
				Rebind();
				ResetProps();
			}
			finally
			{			
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}


		/// <summary>
		/// This method controls availability of Treeview control
		/// to prevent changing selection while running tests
		/// </summary>
		/// <param name="enable">shows new value of Enable property</param>
		public void Enable(bool enable)
		{
			// The null check lets callers use Enable before Show or after hosting failed.
			if(null != _treeControl)
			{
				_treeControl.Enabled = enable;
			}
		}

		/// <summary>
		/// Hides the window, if it created it
		/// This does not undock the window.
		/// </summary>
		public void Hide()
		{
			if(null != _window)
			{
				// Only visibility changes; the window and its tree are kept, so a later Show
				// activates the same window.
				_window.Visible = false;
			}
		}

		/// <summary>
		/// Destroys the window, if it created it
		/// </summary>
		public void Close()
		{
			if(null != _window)
			{
				// After this, _window is null and the next Show creates a new window and hosts a
				// new tree control; _treeControl is not cleared here.
				_window.Close(vsSaveChanges.vsSaveChangesYes);
				_window = null;
			}
		}
		#endregion
 
		#region Tree Handling

		#region Properties stuff

		/// <summary>
		/// Forwards the tree's notification to OnTestSelectionChanged listeners, doing nothing when
		/// none are attached.
		/// </summary>
		private void SelectionChangedHandler()
		{
			if(null != OnTestSelectionChanged)
				OnTestSelectionChanged();
		}

		/// <summary>
		/// Hands the objects to the window's selection container, which is what the Properties
		/// window displays; does nothing before the window exists.
		/// </summary>
		private void SetProps(ref object[] props)
		{
			if(null != _window)
			{
				_window.SetSelectionContainer(ref props);
			}
		}

		private void ResetProps()
		{
			// Passing an empty array clears the Properties window.
			object[] empty = new object[]{};
			SetProps(ref empty);
		}
		#endregion

		#region Node Selection
		/// <summary>
		/// A case node's parent is its suite node and the suite's parent is the target node, each
		/// carrying its hash code. The target must be loaded and the suite and case must still be
		/// found by those codes; any miss clears the properties instead.
		/// </summary>
		private void CaseNodeSelectedHandler(CustomNodeBase node)
		{
			int caseHashCode = (int)node.CustomData;
			CustomNodeBase parentSuiteNode = (CustomNodeBase)node.Parent;
			int suiteHashCode = (int)parentSuiteNode.CustomData;
			CustomNodeBase parentTargetNode = (CustomNodeBase)parentSuiteNode.Parent;
			int targetHashCode = (int)parentTargetNode.CustomData;

			TestTarget target = _model.FindTargetByHashCode(targetHashCode);
			if((null != target) && target.Loaded)
			{
                TestSuiteCollection suites = target.ContainedTests.TestSuites;

                if(suites.Contains(suiteHashCode))
				{
                    TestSuiteInstance suite = suites.GetByHashCode(suiteHashCode);
                    if(suite.Tests.Contains(caseHashCode))
                    {
                        TestInstance tc = suite.Tests[caseHashCode];
                        // The case properties also get the class type name of the suite that holds
                        // the test.
                        TestCaseProperties properties = new TestCaseProperties(tc,suite.UnderlyingClassTypeName);

                        object[] props = new object[]{properties};
                        SetProps(ref props);
                    }
                    else
                    {
                        ResetProps();
                    }
				}
				else
				{
					ResetProps();
				}
			}
			else
			{
				ResetProps();
			}
		}

		/// <summary>
		/// A suite node sits one level below its target node; properties show only for a loaded
		/// target that still contains the suite.
		/// </summary>
		private void SuiteNodeSelectedHandler(CustomNodeBase node)
		{
			int suiteHashCode = (int)node.CustomData;
			CustomNodeBase parentNode = (CustomNodeBase)node.Parent;
			int targetHashCode = (int)parentNode.CustomData;

			TestTarget target = _model.FindTargetByHashCode(targetHashCode);
			if((null != target) && target.Loaded)
			{
                Gartaro.XUnity.Runtime.TestSuiteCollection suites = target.ContainedTests.TestSuites;

				if(suites.Contains(suiteHashCode))
				{
					Gartaro.XUnity.Runtime.TestSuiteInstance suite = suites.GetByHashCode(suiteHashCode);
					TestSuiteProperties properties = new TestSuiteProperties(suite);

					object[] props = new object[]{properties};
					SetProps(ref props);
				}
				else
				{
					ResetProps();
				}
			}
			else
			{
				ResetProps();
			}
		}

		/// <summary>
		/// Does nothing when there is no model or window. Unlike suites and cases, a target's
		/// properties are shown even when it is not loaded.
		/// </summary>
		private void TargetNodeSelectedHandler(CustomNodeBase node)
		{
			if((null == _model) || (null == _window))
			{
				return;
			}
			
			int targetHashCode = (int)node.CustomData;
			TestTarget target = _model.FindTargetByHashCode(targetHashCode);

			if(null != target)
			{
				TestTargetProperties properties = new TestTargetProperties(target);

				object[] props = new object[]{properties};
				SetProps(ref props);
			}
			else
			{
				ResetProps();
			}
		}
		#endregion
		#region Node double click support
		/// <summary>
		/// Double-click on a suite opens the source of its class in the target's project; nothing
		/// happens when the target is unloaded or the suite is gone.
		/// </summary>
		private void TestSuiteDoubleClickHandler(CustomNodeBase node)
		{
			if(null == _model)
			{
				return;
			}

			int suiteHashCode = (int)node.CustomData;
			CustomNodeBase parentNode = (CustomNodeBase)node.Parent;
			int targetHashCode = (int)parentNode.CustomData;
			
			TestTarget target = _model.FindTargetByHashCode(targetHashCode);
			if((null != target) && target.Loaded)
			{
				Gartaro.XUnity.Runtime.TestSuiteCollection suites = target.ContainedTests.TestSuites;

				if(suites.Contains(suiteHashCode))
				{
					Gartaro.XUnity.Runtime.TestSuiteInstance suite = suites.GetByHashCode(suiteHashCode);

					SourceNavigator navigator = new SourceNavigator(_DTEInstance);
					navigator.NavigateToClass(target.ProjectUniqueName, suite.UnderlyingClassTypeName);
				}
			}
		}

		/// <summary>
		/// Resolves the same three hash codes as CaseNodeSelectedHandler, then opens the test's
		/// method in its class within the target's project.
		/// </summary>
		private void TestCaseDoubleClickHandler(CustomNodeBase node)
		{
			if(null == _model)
			{
				return;
			}

			int caseHashCode = (int)node.CustomData;
			CustomNodeBase parentSuiteNode = (CustomNodeBase)node.Parent;
			int suiteHashCode = (int)parentSuiteNode.CustomData;
			CustomNodeBase parentTargetNode = (CustomNodeBase)parentSuiteNode.Parent;
			int targetHashCode = (int)parentTargetNode.CustomData;

			TestTarget target = _model.FindTargetByHashCode(targetHashCode);
			if((null != target) && target.Loaded)
			{
				Gartaro.XUnity.Runtime.TestSuiteCollection suites = target.ContainedTests.TestSuites;

				if(suites.Contains(suiteHashCode))
				{
					Gartaro.XUnity.Runtime.TestSuiteInstance suite = suites.GetByHashCode(suiteHashCode);

					if(suite.Tests.Contains(caseHashCode))
					{
                        Gartaro.XUnity.Runtime.TestInstance instance = suite.Tests[caseHashCode];

                        SourceNavigator navigator = new SourceNavigator(_DTEInstance);
                        navigator.NavigateToMethod(target.ProjectUniqueName, suite.UnderlyingClassTypeName, instance.UnderlyingMethodName);
					}
				}
			}
		}
		#endregion
		#endregion

		#region Test Model and Tree handling
		#region Tree Node manipulations
		#region Events handling
		// Collection events
		private void ProjectAddedHandler(TestTargetCollection targets)
		{
			// Collection events are hooked first, so later target events reach this view even
			// before a tree exists.
			AttachTargetCollectionEvents(targets);

			// Without a tree, the targets wait for Rebind when the window is shown.
			if(null != _treeControl)
			{
				// Cycle through all the targets
				foreach(TestTarget t in targets)
				{
					// For a new project the lookup normally finds no node, so RefreshTargetDisplay
					// adds one when the target has tests.
					TestTargetTreeNode node = FindTargetNode(t);
					RefreshTargetDisplay(ref node, t);
				}
			}
		}
	
		/// <summary>
		/// Detaching comes first, then the targets' nodes are removed; RemoveTarget itself does
		/// nothing when no tree is hosted.
		/// </summary>
		private void ProjectRemovedHandler(TestTargetCollection targets)
		{
			DetachTargetCollectionEvents(targets);

			// remove all the targets
            foreach(TestTarget t in targets)
			{
				RemoveTarget(t);
			}
		}

		// target events 
		private void SaveNodeStatus(TestTargetTreeNode node, TestTarget target)
		{
			// A null node means the target has no node in the tree, so nothing is stored. An
			// earlier entry for the same hash code is overwritten.
			if(null != node)
			{
				int hashCode = target.GetHashCode();
			
				if(_expansionStatusCache.Contains(hashCode))
				{
					_expansionStatusCache[hashCode] = node.ExpansionStatus;
				}
				else
				{
					_expansionStatusCache.Add(hashCode, node.ExpansionStatus);
				}

				if(_selectionStatusCache.Contains(hashCode))
				{
					_selectionStatusCache[hashCode] = node.SelectionStatus;
				}
				else
				{
					_selectionStatusCache.Add(hashCode, node.SelectionStatus);
				}
			}							
		}

		/// <summary>
		/// Cached state wins. With no cached expansion, everything is expanded: the whole tree when
		/// it holds a single target node, otherwise only this node. Selection is set only when a
		/// cached value exists.
		/// </summary>
		private void RestoreNodeStatus(TestTargetTreeNode node, TestTarget target)
		{
			if(null != node)
			{
				int hashCode = target.GetHashCode();

				if(_expansionStatusCache.Contains(hashCode))
				{
					node.ExpansionStatus = (TargetNodeExpansionStatus)_expansionStatusCache[hashCode];
				}
				else
				{
					// to solve issue with TREEVIEW in WIN2K platform with IEInstalled (and hence 
					// having comctrl32.dll of version 5.81) the .cs file must be placed in project
					// otherwise app hangs inside of CommCtrl
					if(1 == _treeControl.TestTargetNodes.Count)
					{
						_treeControl.ExpandAll();
					}
					else
					{
					node.ExpandAll();
					}
				}

				if(_selectionStatusCache.Contains(hashCode))
				{
					node.SelectionStatus = (TestSelection)_selectionStatusCache[hashCode];
				}
			}							
		}

		/// <summary>
		/// Looks a node up by the target's hash code, the same key AddTargetNode stores in the
		/// node.
		/// </summary>
		private TestTargetTreeNode FindTargetNode(TestTarget target)
		{
			return _treeControl.TestTargetNodes.FindNode(target.GetHashCode());
		}
        private TestTargetTreeNode FindTargetNode(int hashCode)
        {
            return _treeControl.TestTargetNodes.FindNode(hashCode);
		}
		
		/// <summary>
		/// A target with at least one suite has its node rebuilt: an existing node loses its
		/// suites, or a new node is added and returned through ref, then filled. A target whose
		/// ContainedTests is null or has no suites loses its node, and ref becomes null.
		/// </summary>
		private void RefreshTargetDisplay(ref TestTargetTreeNode node, TestTarget target)
		{
			if(TargetHasAvailableTests(target))
			{
				if(null != node)
				{
					node.TestSuiteNodes.Clear();
				}
				else
				{
					node = AddTargetNode(target);
				}

				PopulateTargetNode(node, target);
			}
			else
			{
				if(null != node)
				{
					_treeControl.TestTargetNodes.RemoveAt(node.Index);
					node = null; // just for sure
				}
			}

			_treeControl.Update(); // assume one node changed the state
		}

		/// <summary>
		/// Load and unload handlers go on first so later state changes of the new target are
		/// tracked.
		/// </summary>
		private void TargetAddedHandler(TestTarget target)
		{
			// Add events
			AttachTargetEvents(target);
		
			if(null != _treeControl)
			{
				TestTargetTreeNode node = FindTargetNode(target);

				RefreshTargetDisplay(ref node, target);
			}
		}
	
		/// <summary>
		/// Runs before the target leaves its collection; after detaching, its node is removed from
		/// the tree.
		/// </summary>
		private void TargetRemovedHandler(TestTarget target)
		{
			// Detach events
			DetachTargetEvents(target);

			RemoveTarget(target);
		}
	
		/// <summary>
		/// The node may be created by RefreshTargetDisplay and comes back through ref, so
		/// RestoreNodeStatus acts on the rebuilt node.
		/// </summary>
		private void TargetLoadedHandler(TestTarget who)
		{
			if(null != _treeControl)
			{
				TestTargetTreeNode node = FindTargetNode(who);

				RefreshTargetDisplay(ref node, who);
			
				// Recover node status
				RestoreNodeStatus(node, who);
			}
		}

		/// <summary>
		/// State is saved before the refresh, because the refresh may clear the node's suites or
		/// remove the node.
		/// </summary>
		private void TargetUnloadedHandler(TestTarget who)
		{
			if(null != _treeControl)
			{
				TestTargetTreeNode node = FindTargetNode(who);

				// Save node status
				SaveNodeStatus(node, who);
				// Refresh display
				RefreshTargetDisplay(ref node, who);
			}		
		}
		#endregion

		#region Plain operations
		/// <summary>
		/// Only the expansion cache entry is dropped together with the node.
		/// </summary>
		private void RemoveTarget(TestTarget target)
		{
			if(null != _treeControl)
			{
				int hashCode = target.GetHashCode();
			
				TestTargetTreeNode node = _treeControl.TestTargetNodes.FindNode(hashCode);

				if(null != node)
				{
					_treeControl.TestTargetNodes.RemoveAt(node.Index);

					if(_expansionStatusCache.Contains(hashCode))
					{
						_expansionStatusCache.Remove(hashCode);
					}
				}
			}
		}

		/// <summary>
		/// Node text is the file name part of target.Path, so a path like C:\build\Tests.dll shows
		/// as Tests.dll. Add returns the index used to fetch the new node.
		/// </summary>
		private TestTargetTreeNode AddTargetNode(TestTarget target)
		{
			int index = _treeControl.TestTargetNodes.Add(
				Path.GetFileName(target.Path),
				target.GetHashCode());
		
			return _treeControl.TestTargetNodes[index];
		}

		/// <summary>
		/// Adds one suite node per suite and one case node per test beneath it, each tagged with
		/// the hash code of its runtime object. Callers first make sure ContainedTests is not null.
		/// </summary>
		private void PopulateTargetNode(TestTargetTreeNode targetNode, TestTarget target)
		{
            TestSuiteTreeNode suiteNode;
            int suiteIndex;
            foreach(Gartaro.XUnity.Runtime.TestSuiteInstance suite in target.ContainedTests.TestSuites)
            {
                suiteIndex = targetNode.TestSuiteNodes.Add(suite.Name,suite.GetHashCode());
                suiteNode = targetNode.TestSuiteNodes[suiteIndex];

                // populate tests
                foreach(Gartaro.XUnity.Runtime.TestInstance test in suite.Tests)
                {
                    suiteNode.TestCaseNodes.Add(
                        string.Format(TestCasePattern,test.TestName,test.DeveloperName),
                        test.GetHashCode());
                }

			}
		}
		#endregion
		#endregion

		#region Model Visualization
		/// <summary>
		/// A null ContainedTests and an empty suite collection both count as having no tests.
		/// </summary>
		private bool TargetHasAvailableTests(TestTarget target)
		{
			return ((null != target.ContainedTests) && 
				(0 < target.ContainedTests.TestSuites.Count));
		}
		
		/// <summary>
		/// This method should be called every time whole model changes and tree should be repopulated
		/// </summary>
		public void Rebind()
		{
			// Does nothing until a tree is hosted; with no model the tree is simply emptied.
			if(null == _treeControl)
			{
				return;
			}

			if(null == _model)
			{
				_treeControl.BeginUpdate();
				_treeControl.Clear();
				_treeControl.EndUpdate();
				return;				
			}

			// Repainting is suspended while the tree is rebuilt; EndUpdate sits in finally so the
			// tree is never left suspended if filling throws. Targets without tests get no node.
			_treeControl.BeginUpdate();
			_treeControl.Clear();
			try
			{
				// Populate tree with items from model with all tests checked
				IDictionaryEnumerator e = _model.GetEnumerator();			
			
				while(e.MoveNext())
				{
                    foreach(TestTarget t in (TestTargetCollection)e.Value)
					{
						if(TargetHasAvailableTests(t))
						{
							TestTargetTreeNode targetNode = AddTargetNode(t);
							
							PopulateTargetNode(targetNode, t);
						}
					}
				}
			}
			finally
			{
				_treeControl.EndUpdate();
			}
		}

		#endregion

		#region Test Selection operations
		/// <summary>
		/// Getter for collection of selected tests for the model
		/// </summary>
		public SolutionTestSelection AllAsSelected
		{
			get
			{
				// Lists every target, suite and case node now in the tree, whatever its check
				// state, keyed by hash codes. The result is empty when no tree is hosted.
				SolutionTestSelection result = new SolutionTestSelection();

				if(null != _treeControl)
				{
					foreach(TestTargetTreeNode target in _treeControl.TestTargetNodes)
					{
						TestSelection testSelection = new TestSelection();

						foreach(TestSuiteTreeNode suite in target.TestSuiteNodes)
						{
							int suiteHashCode = (int)suite.CustomData;

							SelectedTestCases testCaseSelection = new SelectedTestCases(suite.TestCaseNodes.Count);

							foreach(TestCaseTreeNode testCase in suite.TestCaseNodes)
							{
								testCaseSelection.Add((int)testCase.CustomData);
							}

							testSelection.Add(suiteHashCode, testCaseSelection);
						}

						result.Add((int)target.CustomData, testSelection);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Getter and Setter for collection of test for selected all tests
		/// </summary>
		public SolutionTestSelection ActiveSelection
		{
			get
			{
				// Only checked target nodes are included, each with the selection the node itself
				// reports.
				SolutionTestSelection result = new SolutionTestSelection();

				if(null != _treeControl)
				{
					foreach(TestTargetTreeNode target in _treeControl.TestTargetNodes)
					{
						if(target.Checked)
						{
							result.Add(target.ContainedTargetHashCode, target.SelectionStatus);
						}
					}
				}

				return result;
			}

			set
			{
				// Target nodes missing from value are unchecked, suites missing from a target's
				// selection are unchecked, and cases are checked only when listed. Autochecking is
				// locked so each change does not recompute parents; both locks are released in
				// finally.
				try
				{
					// Not only data, but GUI representation must be set
					// in OFIDWrapper there's only almost optimal way of doing that
					_treeControl.BeginUpdate();
					// disable autochecking - significant performance boost
					_treeControl.LockAutoChecking();

					foreach(TestTargetTreeNode target in _treeControl.TestTargetNodes)
					{
						int hashCode = (int)target.CustomData;

						if(value.Contains(hashCode))
						{
							TestSelection sel = value[hashCode];
						
							foreach(TestSuiteTreeNode suite in target.TestSuiteNodes)
							{
								int suiteHashCode = (int)suite.CustomData;

								if(sel.Contains(suiteHashCode))
								{
									SelectedTestCases testCases = sel[suiteHashCode];

									foreach(TestCaseTreeNode testCase in suite.TestCaseNodes)
									{
										int testCaseHashCode = (int)testCase.CustomData;
										if(testCases.Contains(testCaseHashCode))
										{
											testCase.Checked = true;
										}
										else
										{
											testCase.Checked = false;
										}
									}

									suite.Checked = true; // to save computings in definition of selection for target
								}
								else
								{
									suite.Checked = false;
								}
							}

							target.Checked = true; // to save computings in definition of selection for target
						}
						else
						{
							target.Checked = false;
						}
					}
				}
				finally
				{
					_treeControl.UnlockAutoChecking();
					_treeControl.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Getter and Setter for modifying collection of test that shows which nodes in tree are expanded
		/// </summary>
		public TreeExpansionStatus ExpansionStatus
		{
			get
			{
				// One entry per target node, keyed by the hash code it carries.
				TreeExpansionStatus result = new TreeExpansionStatus();

				if(null != _treeControl)
				{
					foreach(TestTargetTreeNode target in _treeControl.TestTargetNodes)
					{
						result.Add((int)target.CustomData, 
							target.ExpansionStatus);
					}
				}

				return result;
			}

			set
			{
				// Only targets present in both the tree and value change; other nodes keep their
				// expansion.
				if(null != _treeControl)
				{
					foreach(TestTargetTreeNode target in _treeControl.TestTargetNodes)
					{
						int hashCode = (int)target.CustomData;

						if(value.Contains(hashCode))
						{
							target.ExpansionStatus = value[hashCode];
						}
					}
				}
			}
		}

		/// <summary>
		/// This getter is used to determine if there are tests selected. 
		/// </summary>
		public bool SelectionAvailable
		{
			get
			{
				// True as soon as one target node is checked; false when no tree is hosted.
				if(null != _treeControl)
				{
					foreach(TestTargetTreeNode node in _treeControl.TestTargetNodes)
					{
						if(node.Checked)
						{
							return true;
						}						
					}
				}

				return false;
			}
		}
		#endregion
		#endregion
		#endregion
		#endregion
	}
}
