/*
 * Holds an exception's or info message's errors in an ArrayList that grows only through the
 * internal AddError, in arrival order. Outside code reads them by index, count or enumeration.
 */
using System;
using System.Collections;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// The errors and warnings of one OpenAccessException or info message, in the order received.
    /// </summary>
    public sealed class OpenAccessErrorCollection : ICollection
    {
        private ArrayList errors_ = new ArrayList();

        internal OpenAccessErrorCollection()
        {
        }

        public OpenAccessError this[int index]
        {
            // The cast holds because AddError accepts only OpenAccessError; an index outside
            // 0..Count-1 makes ArrayList throw.
            get { return (OpenAccessError)errors_[index]; }
        }

        public int Count
        {
            get { return errors_.Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Not synchronized, so callers that share it lock on this instance.
            get { return this; }
        }

        internal void AddError(OpenAccessError error)
        {
            errors_.Add(error);
        }

        public void CopyTo(Array array, int index)
        {
            errors_.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return errors_.GetEnumerator();
        }
    }
}
