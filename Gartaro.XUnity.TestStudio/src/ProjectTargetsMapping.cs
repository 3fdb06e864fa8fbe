/*
 * Maps project unique names to their TestTargetCollection and owns those collections. Removing an
 * entry, clearing, or disposing raises OnBeforeProjectRemoved for each affected collection and
 * then disposes it. Adding raises OnProjectAdded after the entry is stored. After disposal, the
 * members that call CheckIfDisposed throw ObjectDisposedException. Lookup helpers search every
 * collection for a target, or count targets that loaded with at least one suite.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Gartaro.XUnity.TestStudio
{
	public class ProjectTargetsMapping : DictionaryBase
	{
		public delegate void ProjectAddedDelegate (TestTargetCollection targets);
		public delegate void ProjectRemovedDelegate (TestTargetCollection targets);
		private ProjectAddedDelegate   OnAdd;
		private ProjectRemovedDelegate OnRemove;
		
		public event ProjectAddedDelegate OnProjectAdded
		{
			// The Synchronized accessors lock on this instance while subscribers are added or
			// removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{	OnAdd+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {OnAdd-=value;}
		} 
		
		public event ProjectRemovedDelegate OnBeforeProjectRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { OnRemove += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {OnRemove -=value;}
		}
		
		private bool _disposed = false;
		
		public ProjectTargetsMapping()
			:base()
		{}

		private void CheckIfDisposed()
		{
			if(_disposed)
				throw new ObjectDisposedException(GetType().FullName);
		}


		public TestTargetCollection this[string projectUniqueName]
		{
			get
			{
				CheckIfDisposed();
				// Returns null when the project name is absent.
				return (TestTargetCollection)Dictionary[projectUniqueName];
			}
		}
		
		public bool Contains(string projectUniqueName)
		{
			CheckIfDisposed();
			return Dictionary.Contains(projectUniqueName);
		}
		
		public void Add(string projectUniqueName, TestTargetCollection targets)
		{
			CheckIfDisposed();
			// A duplicate name throws ArgumentException here, before the event fires.
			Dictionary.Add(projectUniqueName, targets);
			if(null != OnAdd)
				OnAdd(targets);
		}

		public void Remove(string projectUniqueName)
		{
			CheckIfDisposed();
			// Unknown names are ignored.
			if(Dictionary.Contains(projectUniqueName))
			{
				TestTargetCollection content = (TestTargetCollection)Dictionary[projectUniqueName];
				// Subscribers see the collection before it is disposed and before its entry is
				// removed.
				if(null != OnRemove)
					OnRemove(content);
				content.Dispose();
				content = null;
				Dictionary.Remove(projectUniqueName);
			}
		}

		/// <summary>
		/// Does not remove entries. DictionaryBase.Clear empties the table after OnClear returns.
		/// </summary>
		private void DisposeContent()
		{
			IDictionaryEnumerator enumerator = Dictionary.GetEnumerator();

			while(enumerator.MoveNext())
			{
				if(null != OnRemove)
					OnRemove((TestTargetCollection)enumerator.Value);
				((TestTargetCollection)enumerator.Value).Dispose();
			}
		}

		protected override void OnClear()
		{
			CheckIfDisposed();
			DisposeContent();
		}
		
		/// <summary>
		/// Returns the first match in hashtable enumeration order, or null if no collection holds
		/// the target.
		/// </summary>
		public TestTarget FindTargetByHashCode(int targetHashCode)
		{
			IDictionaryEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext())
			{
				TestTargetCollection collectionValue = (TestTargetCollection)enumerator.Value;
				TestTarget targetValue = collectionValue.FindByTargetHashCode(targetHashCode);
				if (null != targetValue)
				{
					return targetValue;
				}
			}
			
			return null;
		}

		
		public int CountOfTargetsWithTests
		{
			get
			{
				int count = 0;
				IDictionaryEnumerator enumerator = GetEnumerator();
				while(enumerator.MoveNext())
				{
					TestTargetCollection targets = (TestTargetCollection)enumerator.Value;
					if(0 != targets.Count)
					{
						foreach(TestTarget target in targets)
						{
							// A target counts only if it is loaded and has at least one test
							// suite.
							if(target.Loaded && target.ContainedTests.TestSuites.Count>0)
								++count;
						}
					}
				}
				return count;
			}
		}


		#region IDisposable implementation

		protected virtual void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				// The finalizer passes false, so contents are disposed only by Dispose(true).
				if(disposing)
				{
					// Release managed resources here:
					
					DisposeContent();
				}

				// There are no unmanaged resources
			}
			_disposed = true;
		}
		
		~ProjectTargetsMapping()
		{
			Dispose(false);
		}
		#endregion
	}
}
