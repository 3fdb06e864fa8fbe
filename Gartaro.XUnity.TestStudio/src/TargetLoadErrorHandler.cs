/*
 * Reports a failure to load a test target to the user through UIManager, with messages taken from
 * the resource manager. Evaluation-version errors are shown every time. Other errors are shown
 * only when the DisplayLoadingErrors setting is on.
 */
using System;
using System.Reflection;
using System.Resources;

using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio
{
	internal class TargetLoadErrorHandler
	{
		private StudioProperties _props;
		private UIManager _uiManager;
		private ResourceManager _resManager;

		internal TargetLoadErrorHandler(StudioProperties props, UIManager uiManager, ResourceManager resManager)
		{
			_props = props;
			_uiManager = uiManager;
			_resManager = resManager;
		}


		public void FailureHandler(Exception e)
		{
			if(e is EvaluationVersionException)
			{
				string errorMessage = _resManager.GetString("strMsgTrialLimitation");
				_uiManager.ShowErrorMessage(errorMessage);
			}
			else if(_props.DisplayLoadingErrors)
			{
				if(e is System.IO.FileNotFoundException)
				{
					System.IO.FileNotFoundException notFoundException = (System.IO.FileNotFoundException)e;
					string errorMessage = _resManager.GetString("strMsgMissingTestTarget");
					// The missing file name, set off by blank lines, fills the {0} slot of the
					// resource message.
					_uiManager.ShowErrorMessage(string.Format(errorMessage, "\r\n\r\n" + notFoundException.FileName + "\r\n\r\n"));
				}
				else
				{
					string errorMessage = _resManager.GetString("strMsgCannotLoadTestHierarchy");
					_uiManager.ShowErrorMessage(string.Format(errorMessage, "\r\n\r\n" + ExtractErrorMessage(e)));
				}
			}
		}
		
		/// <summary>
		/// Unwraps nested reflection wrappers, so
		/// TargetInvocationException(TargetInvocationException(IOException)) yields the
		/// IOException. If the chain ends in null, the exception passed in is returned.
		/// </summary>
		private Exception ExtractFirstChanceException(Exception e)
		{
			if(!(e is TargetInvocationException))
			{
				return e;
			}
			
			Exception currentException = e.InnerException;
			while(null != currentException && currentException is TargetInvocationException)
			{
				currentException = currentException.InnerException;
			}
			
			if(null == currentException)
			{
				return e;
			}
			
			return currentException;
		}

		
		private string ExtractErrorMessage(Exception e)
		{
			Exception toDisplay = ExtractFirstChanceException(e);
			return toDisplay.Message;
		}
	}
}
