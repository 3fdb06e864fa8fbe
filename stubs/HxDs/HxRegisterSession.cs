// Stand-in for Interop.HxDs, the MS Help 2 registration service (not served): a session registers
// help namespaces, help file sets and plug-ins into parent namespaces inside a transaction, which
// CommitTransaction applies and RevertTransaction drops. What is committed is kept, one line per
// registration, in HxDs/registrations.txt under the user's application data folder, so that a
// later process sees it.
using System;
using System.Collections;
using System.IO;

namespace Interop.HxDs
{
	public enum HxRegisterSession_InterfaceType
	{
		HxRegisterSession_IHxRegister,
		HxRegisterSession_IHxPlugIn
	}

	public interface IHxRegister
	{
		void RegisterNamespace(string bstrNamespace, string bstrCollection, string bstrDescription);
		void RegisterHelpFileSet(string bstrNamespace, string bstrId, int LangId, string bstrHelpFile,
			string bstrIndexFile, string bstrQueryFile, string bstrAttrFile, int lHelpFileSize,
			int lIndexFileSize, int lQueryFileSize, int lAttrFileSize);
		void RemoveNamespace(string bstrNamespace);
	}

	public interface IHxPlugIn
	{
		void RegisterHelpPlugIn(string bstrProductNamespace, string bstrProductHxt, string bstrNamespace,
			string bstrHxt, string bstrHxa, int options);
		void RemoveHelpPlugIn(string bstrProductNamespace, string bstrProductHxt, string bstrNamespace,
			string bstrHxt, string bstrHxa);
	}

	public class HxRegisterSessionClass : IHxRegister, IHxPlugIn
	{
		/// <summary>
		/// Where committed registrations are kept.
		/// </summary>
		public static string StorePath
		{
			get
			{
				return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HxDs"), "registrations.txt");
			}
		}

		// Each change waiting for the commit: a line to add ("+") or a key whose lines go ("-").
		private ArrayList _pending;

		public string CreateTransaction(string bstrTransactionId)
		{
			_pending = new ArrayList();
			return Guid.NewGuid().ToString("B");
		}

		public object GetRegistrationObject(HxRegisterSession_InterfaceType type)
		{
			return this;
		}

		public void RegisterNamespace(string bstrNamespace, string bstrCollection, string bstrDescription)
		{
			Change("-", "Namespace\t" + bstrNamespace + "\t");
			Change("+", string.Join("\t", new string[] { "Namespace", bstrNamespace, bstrCollection, bstrDescription }));
		}

		/// <summary>
		/// This stub stores only the namespace, id, language, help file and index file; the query
		/// and attribute files and all four sizes are dropped, whereas Help 2 registers the query
		/// and attribute files with the file set.
		/// </summary>
		public void RegisterHelpFileSet(string bstrNamespace, string bstrId, int LangId, string bstrHelpFile,
			string bstrIndexFile, string bstrQueryFile, string bstrAttrFile, int lHelpFileSize,
			int lIndexFileSize, int lQueryFileSize, int lAttrFileSize)
		{
			string key = "FileSet\t" + bstrNamespace + "\t" + bstrId + "\t" + LangId + "\t";
			Change("-", key);
			Change("+", key + bstrHelpFile + "\t" + bstrIndexFile);
		}

		public void RemoveNamespace(string bstrNamespace)
		{
			Change("-", "Namespace\t" + bstrNamespace + "\t");
			Change("-", "FileSet\t" + bstrNamespace + "\t");
		}

		public void RegisterHelpPlugIn(string bstrProductNamespace, string bstrProductHxt, string bstrNamespace,
			string bstrHxt, string bstrHxa, int options)
		{
			string key = "PlugIn\t" + bstrProductNamespace + "\t" + bstrNamespace + "\t";
			Change("-", key);
			Change("+", key + bstrProductHxt + "\t" + bstrHxt + "\t" + bstrHxa);
		}

		public void RemoveHelpPlugIn(string bstrProductNamespace, string bstrProductHxt, string bstrNamespace,
			string bstrHxt, string bstrHxa)
		{
			Change("-", "PlugIn\t" + bstrProductNamespace + "\t" + bstrNamespace + "\t");
		}

		private void Change(string kind, string line)
		{
			if(null == _pending)
			{
				throw new InvalidOperationException("No transaction was created");
			}
			_pending.Add(kind + line);
		}

		public void CommitTransaction()
		{
			ArrayList lines = new ArrayList();
			if(File.Exists(StorePath))
			{
				lines.AddRange(File.ReadAllLines(StorePath));
			}
			foreach(string change in _pending)
			{
				string line = change.Substring(1);
				if('+' == change[0])
				{
					lines.Add(line);
				}
				else
				{
					for(int i = lines.Count - 1; i >= 0; i--)
					{
						if(((string)lines[i]).StartsWith(line))
						{
							lines.RemoveAt(i);
						}
					}
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
			File.WriteAllLines(StorePath, (string[])lines.ToArray(typeof(string)));
			_pending = null;
		}

		public void RevertTransaction()
		{
			_pending = null;
		}
	}
}
