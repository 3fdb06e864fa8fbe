/*
 * Keeps TestTarget instances in a list, raising OnTargetAdded after each Add and
 * OnBeforeTargetRemoved just before a removal. Lookup matches a hash code against each target's
 * GetHashCode, which combines its lowercased project name, unique project name and path. Disposing
 * the collection disposes every held target.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using Gartaro.XUnity.Runtime;

namespace Gartaro.XUnity.TestStudio
{
    public class TestTargetCollection : CollectionBase, IDisposable
    {

        public delegate void TargetAddedDelegate( TestTarget target );
        public event TargetAddedDelegate OnTargetAdded;

        public delegate void TargetRemovedDelegate( TestTarget target );
        public event TargetRemovedDelegate OnBeforeTargetRemoved;

        private bool _disposed = false;

        public TestTargetCollection() { }

        private void CheckIfDisposed()
        {
            if( _disposed )
            {
                throw new ObjectDisposedException( this.GetType().FullName );
            }
        }


        public TestTarget this[int index]
        {
            get
            {
                CheckIfDisposed();
                return (TestTarget) InnerList[index];
            }
        }

        #region Collection Methods

        public void Add( TestTarget target )
        {
            CheckIfDisposed();

            // Adding through InnerList skips the CollectionBase insert hooks, so null and
            // duplicate targets are accepted as they are.
            InnerList.Add( target );

            if( OnTargetAdded != null )
            {
                OnTargetAdded(target);
            }
        }

        /// <summary>
        /// This is a linear scan that returns the first match, so of two targets sharing a hash
        /// code the earlier one wins; null means no match.
        /// </summary>
        public TestTarget FindByTargetHashCode( int hashCode )
        {
            for( int i = 0; i < InnerList.Count; i++ )
            {
                TestTarget currentTarget = (TestTarget) InnerList[i];

                // GetHashCode reads ProjectName, so a disposed target throws
                // ObjectDisposedException here.
                if( hashCode == currentTarget.GetHashCode() )
                {
                    return currentTarget;
                }
            }
            return null;
        }

        #endregion

        // receives notification immediately BEFORE the item has been removed
        protected override void OnRemove( int index, object value )
        {
            // CollectionBase calls this from Remove and RemoveAt; Clear goes through OnClear
            // instead and raises no event.
            if( OnBeforeTargetRemoved != null )
            {
                OnBeforeTargetRemoved( (TestTarget) value );
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {

            // Check to see if Dispose has already been called.
            if(!_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if(disposing)
                {
                    // Dispose managed resources.
                    foreach( TestTarget target in InnerList )
                    {
                        // Targets are disposed but stay in the list, and no removal event is
                        // raised.
                        target.Dispose();
                    }
                }

            }
            _disposed = true;

        }

        /// <summary>
        /// Dispose(false) only marks the collection disposed and leaves the targets alone.
        /// </summary>
        ~TestTargetCollection()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }
        #endregion
    }
}
