// Stand-in for the Visual Studio .NET IDE: the automation objects reach the add-in as the real
// EnvDTE interfaces through DispatchProxy. A call is routed by member name (get_FileName, add_Opened,
// Item, ...) to the stand-in class named after the interface; what it lacks throws
// NotImplementedException.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DevEnv
{
	public class ComProxy : DispatchProxy
	{
		private static readonly ConditionalWeakTable<object, object> Proxies = new ConditionalWeakTable<object, object>();
		private static readonly Assembly[] InteropAssemblies = {
			typeof(EnvDTE.DTE).Assembly, typeof(Microsoft.VisualStudio.VCProjectEngine.VCProject).Assembly };

		public object Target { get; private set; }

		/// <summary>
		/// The proxy of a stand-in object, as the interface it stands in for: the one it names
		/// (IStandIn) or the interop interface named like its class.
		/// </summary>
		public static object Wrap(object target)
		{
			if(null == target || !(target.GetType().Assembly == typeof(ComProxy).Assembly) || target is System.Windows.Forms.Control)
			{
				return target;
			}
			return Proxies.GetValue(target, delegate(object key)
			{
				IStandIn standIn = key as IStandIn;
				Type face = null != standIn ? standIn.Interface : null;
				foreach(Assembly assembly in InteropAssemblies)
				{
					face = face ?? assembly.GetType((assembly == InteropAssemblies[0] ? "EnvDTE." : "Microsoft.VisualStudio.VCProjectEngine.") + key.GetType().Name);
				}
				ComProxy proxy = (ComProxy)typeof(DispatchProxy).GetMethod("Create").MakeGenericMethod(face, typeof(ComProxy)).Invoke(null, null);
				proxy.Target = key;
				return proxy;
			});
		}

		public static object Unwrap(object value)
		{
			ComProxy proxy = value as ComProxy;
			return null != proxy ? proxy.Target : value;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			MethodInfo target = null;
			foreach(MethodInfo candidate in Target.GetType().GetMethods())
			{
				if(candidate.Name == method.Name && candidate.GetParameters().Length == args.Length)
				{
					target = candidate;
				}
			}
			if(null == target)
			{
				throw new NotImplementedException(Target.GetType().Name + "." + method.Name);
			}
			for(int i = 0; i < args.Length; i++)
			{
				args[i] = Unwrap(args[i]);
			}
			object result;
			try
			{
				result = target.Invoke(Target, args);
			}
			catch(TargetInvocationException e)
			{
				throw e.InnerException;
			}
			IEnumerator items = result as IEnumerator;
			return null != items ? new WrappingEnumerator(items) : Wrap(result);
		}

		private class WrappingEnumerator : IEnumerator
		{
			private IEnumerator _items;
			public WrappingEnumerator(IEnumerator items) { _items = items; }
			public object Current { get { return Wrap(_items.Current); } }
			public bool MoveNext() { return _items.MoveNext(); }
			public void Reset() { _items.Reset(); }
		}
	}

	/// <summary>
	/// A stand-in that names the interface it stands in for.
	/// </summary>
	public interface IStandIn
	{
		Type Interface { get; }
	}

	/// <summary>
	/// What the registry does for COM: the assembly that holds the class of a ProgId.
	/// </summary>
	public static class ComRegistry
	{
		public static string AddInPath
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("DEVENV_ADDIN");
				return string.IsNullOrEmpty(setting) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestStudio.dll") : setting;
			}
		}

		public static object CreateObject(string progId)
		{
			string file = "XUnity.TestStudio" == progId ? AddInPath : Path.Combine(Path.GetDirectoryName(AddInPath),
				progId.StartsWith("VSUserControlHost.") ? "VSUserControlHostLib.dll" : "TestStudioUI.dll");
			foreach(Type type in Assembly.LoadFrom(file).GetExportedTypes())
			{
				ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
				if(null != attribute && attribute.Value == progId)
				{
					return Activator.CreateInstance(type);
				}
			}
			throw new COMException("Class not registered: " + progId);
		}
	}
}
