using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Reflection;
using System.Text;

using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio 
{ 	 	
	/// <summary>
    /// This class is not thread safe (since we want to keep application lags to a minimum)
	/// Most public members will throw the ObjectDisposedException if this instance has
	/// been disposed.
	/// </summary>
	public class TestTarget : IDisposable
	{
		private static readonly string AppName = "X-Unity Test Studio";
        public delegate void TargetLoadDelegate( TestTarget target );
	    public delegate void TargetUnloadDelegate( TestTarget target );

	    private bool _disposed = false;

        private String _path;
        private AssemblyTestLocator _testLocator;
        private SandBox _sandBox;
        private String _projectName;
        private string _projectUniqueName;
        private string _configName;
        private System.DateTime _timeStamp;
        private bool _loaded;

        public event TargetLoadDelegate OnTargetLoaded;
        public event TargetUnloadDelegate OnTargetUnloaded;

		/// <summary>
		/// Nothing is loaded here; Loaded stays false until Load or Reload succeeds.
		/// </summary>
		public TestTarget(String path,String projectName,string projectUniqueName,string configName)
		{
            _path = path;
            _projectName = projectName;
		    _projectUniqueName = projectUniqueName;
		    _configName = configName;
            _loaded = false;
        }

        /// <summary>
        /// This differs from GetHashCode: it is case-sensitive and includes the config name but not
        /// the unique project name, so the two values are never interchangeable.
        /// </summary>
        public int GetOldHashCode()
        {
            return (
                _path +
                _projectName +
                _configName
                ).GetHashCode();
        }

        private DateTime GetCurrentTimeStamp()
        {
            FileInfo targetFile = new FileInfo(_path);
            return targetFile.LastWriteTime;
        }

        private void UpdateTimeStamp()
        {
            _timeStamp = GetCurrentTimeStamp();
        }

        private void CreateSandbox()
        {
            // The sandbox is named from config and project, e.g. "Debug" and "Core.Tests" give
            // "Debug_Core.Tests".
            _sandBox = new SandBox(_path,_configName + "_" + _projectName,AppName );
        }

        /// <summary>
        /// Loads the assembly and instantiates the AssemblyTestLocator
        /// inside the sandbox. 
        /// </summary>
        private void InstantiateLocator()
        {
            _testLocator = _sandBox.InstantiateLocator(new Version(1,3,0,1) );
        }

        private void CheckIfDisposed()
        {
            if( _disposed )
            {
                throw new ObjectDisposedException(this.GetType().FullName );
            }
        }

        private void ReloadTarget()
        {
            try
            {
                CreateSandbox();

               ( (CodeAccessPermission)_sandBox.IdentityPermission).Assert();
                
                InstantiateLocator();
                
                // The timestamp is taken only after the locator was created, so a failed load
                // leaves the previous stamp and Loaded false.
                UpdateTimeStamp();
            
                _loaded = true;

                if( OnTargetLoaded != null )
                {
                    OnTargetLoaded( this );
                }
            }
            catch( TargetInvocationException e )
            {
                /* Rethrow InnerException which is likely to be of interest. */
                Exception e2 = e.InnerException;
                // Nested TargetInvocationExceptions are unwrapped down to the first other
                // exception. If the chain ends in null, the outermost one is rethrown.
                while( e2 is TargetInvocationException )
                {
                    e2 = e2.InnerException;
                }
                if( e2 != null )
                {
                    throw e2;
                }
                throw e;
            }
        }

        /// <summary>
        /// Reloads the target. This method is useful after if the test target has been rebuilt.
        /// Throws a FileNotFoundException if the target Assembly has been deleted
        /// </summary>
        public void Reload()
        {
            CheckIfDisposed();

            // The old sandbox is disposed and OnTargetUnloaded raised before the new one is
            // created.
            UnloadTarget();
            ReloadTarget();
        }

        public void Load()
        {
            CheckIfDisposed();

            // Unlike Reload, OnTargetUnloaded is not raised; only the sandbox of an earlier load
            // is released first.
            if( _sandBox != null )
            {
                _sandBox.Dispose();
            }
            ReloadTarget();
        }

        public void ReloadIfOutdated()
        {
            CheckIfDisposed();

            if( File.Exists( _path ) )
            {
                DateTime currentStamp;

                try
                {
                    currentStamp = GetCurrentTimeStamp();
                }
                catch( FileNotFoundException )
                {
                    UnloadTarget();

                    throw;
                }

                // Only a strictly newer write time reloads. Before the first load _timeStamp is
                // DateTime.MinValue, so any existing file triggers a load.
                if( currentStamp > _timeStamp )
                {
                    UnloadTarget();
                    ReloadTarget();
                }
            }
            else
            {
                // A missing file unloads without throwing. OnTargetUnloaded fires even if nothing
                // was loaded.
                UnloadTarget();
            }
        }

        /// <summary>
        /// This may run when nothing is loaded. The sandbox is disposed only if present, but the
        /// event is raised every time.
        /// </summary>
        private void UnloadTarget()
        {
            _loaded = false;
            _testLocator = null;
            if( _sandBox != null )
            {
                _sandBox.Dispose();
            }
            _sandBox = null;

            if( OnTargetUnloaded != null )
            {
                OnTargetUnloaded( this );
            }
        }

        public void Unload()
        {
            CheckIfDisposed();
            
            UnloadTarget();
        }

        /// <summary>
        /// the location of the test target assembly.
        /// </summary>
        public String Path
        {
            get
            {
                CheckIfDisposed();

                return _path;
            }
        }

        public AssemblyTestLocator ContainedTests
        {
            get
            {
                CheckIfDisposed();

                return _testLocator;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                CheckIfDisposed();

                return _timeStamp;
            }
        }

        /// <summary>
        /// the name of the project associated with this test target as identified by the Visual Studio Solution Explorer.
        /// </summary>
        public String ProjectName
        {
            get
            {
                CheckIfDisposed();

                return _projectName;
            }
        }

        /// <summary>
        /// the name of the unique project associated with this test target as identified by the Visual Studio Solution Explorer.
        /// </summary>
        public String ProjectUniqueName
        {
            get
            {
                 CheckIfDisposed();

                return _projectUniqueName;
            }
        }

        /// <summary>
        /// This has no disposal check; after Dispose(true) it reads false.
        /// </summary>
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
        }

        public TestSuiteInstance FindSuiteByHashCode( int hashCode )
        {
            // There is no disposal check, but a disposed target is unloaded, so this throws
            // InvalidOperationException.
            if( ! _loaded )
            {
                throw new InvalidOperationException("The test target is not loaded");
            }

            if( _testLocator.TestSuites.Contains( hashCode ) )
            {
                return _testLocator.TestSuites.GetByHashCode( hashCode );
            }
            else
            {
                return null;
            }
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            // The ProjectName and ProjectUniqueName getters throw ObjectDisposedException, so
            // hashing a disposed target throws. Matching is case-insensitive and ignores the
            // config name, so Debug and Release targets with the same path hash alike.
            sb.Append( ProjectName.ToLower() );
            sb.Append( ProjectUniqueName.ToLower() );
            sb.Append( _path.ToLower() );

            return sb.ToString().GetHashCode();
        }

		#region IDisposable

		/// <summary>
		/// Implement dispose pattern.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			System.GC.SuppressFinalize(this); //prevent finalization code for this object from executing a second time.
		}

		protected virtual void Dispose( bool disposing )
		{
			// Check to see if Dispose has already been called.
			if ( !_disposed)
			{
				// If disposing equals true, dispose all managed and unmanaged resources.
				if ( disposing)
				{
                    // The finalizer path skips this, so the sandbox is disposed only through
                    // Dispose().
                    UnloadTarget();
                }
			}
			// This is set in both paths, so later calls do nothing.
			_disposed = true;
		}

		~TestTarget()
		{
			// Do not re-create Dispose clean-up code here.
			Dispose( false );
		}

		#endregion
	}
}
