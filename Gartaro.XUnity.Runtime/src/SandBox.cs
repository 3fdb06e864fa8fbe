using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

namespace Gartaro.XUnity.Runtime
{
	/// <summary>
	/// An application domain of its own for one test target: the target's folder is its
	/// application base, and unloading the domain releases the target.
	/// </summary>
	public class SandBox : IDisposable
	{
		private string _path;
		private AppDomain _domain;

		public SandBox(string path, string domainName, string appName)
		{
			_path = Path.GetFullPath(path);

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationName = appName;
			setup.ApplicationBase = Path.GetDirectoryName(_path);
			// Shadow copies leave the target file free to be rebuilt while it is loaded.
			setup.ShadowCopyFiles = "true";
			_domain = AppDomain.CreateDomain(domainName, null, setup);
		}

		/// <summary>
		/// The permission to read the target file, asserted before loading it.
		/// </summary>
		public IPermission IdentityPermission
		{
			get { return new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery, _path); }
		}

		/// <summary>
		/// Creates the locator from the runtime assembly of the given version inside the sandbox,
		/// where it loads the target.
		/// </summary>
		public AssemblyTestLocator InstantiateLocator(Version version)
		{
			Assembly runtime = typeof(AssemblyTestLocator).Assembly;
			if(runtime.GetName().Version != version)
			{
				throw new FileNotFoundException("No X-Unity runtime of version " + version, runtime.GetName().Name);
			}

			return (AssemblyTestLocator)_domain.CreateInstanceFromAndUnwrap(runtime.Location,
				typeof(AssemblyTestLocator).FullName, false, BindingFlags.Public | BindingFlags.Instance,
				null, new object[]{_path}, null, null);
		}

		public void Dispose()
		{
			if(null != _domain)
			{
				AppDomain.Unload(_domain);
				_domain = null;
			}
		}
	}
}
