/*
 * Wraps the IDE status bar progress indicator. It keeps the title, maximum, current value and
 * visibility in fields and passes them to StatusBar.Progress. Show changes visibility. The
 * property setters change a field and then call Update, which redraws only while the bar is
 * visible, so values set while hidden appear at the next Show(true). The title is a resource
 * string looked up by name.
 */
using System;
using System.Resources;
using System.Reflection;
using EnvDTE;


namespace Gartaro.XUnity.TestStudio
{
	public class ProgressBarWrapper
	{		
		private EnvDTE._DTE _DTEInstance;
		private string _title;
		private int	   _maxValue;
		private int	   _curValue;
		private bool   _visible;
		private ResourceManager _resManager;
		
		/// <summary>
		/// The title is resolved once here. An unknown resource name gives a null title.
		/// </summary>
		public ProgressBarWrapper(EnvDTE._DTE DTEInstance, string titleResName, int maxValue)
		{
			_resManager = new ResourceManager(GlobalStrings.ResourceName, Assembly.GetExecutingAssembly());
			_DTEInstance = DTEInstance;
			_title = _resManager.GetString(titleResName);
			_maxValue = maxValue;
			_curValue = 0;
			_visible = false;
		}

		/// <summary>
		/// Starts with maximum 0, so Show(true) keeps the bar hidden until MaximumValue is set
		/// above zero.
		/// </summary>
		public ProgressBarWrapper(EnvDTE._DTE DTEInstance)
		{
			_resManager = new ResourceManager(GlobalStrings.ResourceName, Assembly.GetExecutingAssembly());
			_DTEInstance = DTEInstance;
			_title = string.Empty;
			_maxValue = 0;
			_curValue = 0;
			_visible = false;
		}

		//
		// The Method Updates the UI:
		// Sets the progress bar value (position) if the progress bar is 
		// visible (i.e. informs the user about the current processing stage).
		//
		private void Update()
		{
			if(_visible)
			{
				_DTEInstance.StatusBar.Progress(_visible, _title, _curValue, _maxValue);
			}
		}

		/// <summary>
		/// Called by Show when the maximum is not positive. A bar that is not showing is left as it
		/// is.
		/// </summary>
		private void ForceHide()
		{
			if(_visible)
			{
				_DTEInstance.StatusBar.Progress(false, string.Empty, 0,0);
				_visible = false;
			}
		}

		#region Public properties and methods
		public void Show(bool show)
		{
			// A bar with no positive maximum cannot show progress, so a request to show it hides
			// it instead.
			if( show && _maxValue <= 0 )
			{
				ForceHide();
			}
			else
			{
				_visible = show;
				_DTEInstance.StatusBar.Progress(_visible, _title, _curValue, _maxValue);
			}
		}
		
		public bool Visible
		{
			get {return _visible;}
			set {	Show(value);}
		}
		
		public string TitleResourceName
		{
			set 
			{
				_title = _resManager.GetString(value);
				Update();				
			}
		}

		public int MaximumValue
		{
			get { return _maxValue;	}
			set 
			{ 
				_maxValue = value; 

				// Lowering the maximum pulls the current value down with it: with current 8 and a
				// new maximum of 5, current becomes 5.
				if(_curValue > _maxValue)
				{
					_curValue = _maxValue;
				}
				Update();				
			}
		}

		public int CurrentValue
		{
			get	{return _curValue;}
			set 
			{
				_curValue = value; 
				// Only the upper bound is enforced: with maximum 10, setting 15 stores 10.
				if(_curValue > _maxValue)
				{
					_curValue = _maxValue;
				}
				Update();								
			}
		}
		#endregion
	}
}
