/*
 * Holds an ordered list of OpenAccessParameter objects for a command and tracks which collection
 * owns each parameter through its parent reference. Every add, insert or replacement passes
 * through ValidateType and then Validate, which claims the parameter, rejects it if another
 * collection holds it, and gives an empty name a generated "p"-number name. Removal and
 * replacement call ClearParent on the outgoing parameter. GetParameterArray builds the bound array
 * with return values first and numbers its positions from 1. The static wire helpers then work on
 * that array, all filtering on IsVariableLength so that their counts and orders line up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using App.Core;
using ConnectionPooling;

namespace BriveNia.SuiteAnalyticsConnect
{
    /// <summary>
    /// Sealed DbParameterCollection backed by a List of OpenAccessParameter; the untyped base-class
    /// members cast to and from that element type.
    /// </summary>
    public sealed class OpenAccessParameterCollection: DbParameterCollection
    {
        internal const string footprint = "$Revision$";

        /// <summary>
        /// The type is checked before the cast so that a wrong type raises the factory's
        /// parameter-type error. The return value is the new item's index: with two items already
        /// present it returns 2.
        /// </summary>
        public override int Add(object value)
        {
            ValidateType(value);
            // Index -1 means the parameter must not already be in this list, so adding a parameter
            // this collection already owns throws.
            Validate(-1, value);
            parameters.Add((OpenAccessParameter)value);
            return Count - 1;
        }

        public int Add(OpenAccessParameter value)
        {
            return Add((object)value);
        }

        /// <summary>
        /// The true flag makes any call a compile error; AddWithValue builds and adds the parameter
        /// the same way.
        /// </summary>
        [Obsolete("This Add overload is obsolete, use AddWithValue", true)]
        public OpenAccessParameter Add(string parameterName, object value)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, value);
            Add(rv);
            return rv;
        }

        public OpenAccessParameter Add(string parameterName, OpenAccessDbType type)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, type);
            Add(rv);
            return rv;
        }

        public OpenAccessParameter Add(string parameterName, OpenAccessDbType dbType, int size)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, dbType, size);
            Add(rv);
            return rv;
        }

        public OpenAccessParameter Add(string parameterName, OpenAccessDbType dbType, int size, string sourceColumn)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, dbType, size, sourceColumn);
            Add(rv);
            return rv;
        }

        public OpenAccessParameter Add(string parameterName, OpenAccessDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object paramValue)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, paramValue);
            Add(rv);
            return rv;
        }

        /// <summary>
        /// Every element is type-checked before any is added, so one wrong element leaves the
        /// collection unchanged. A Validate failure in the second loop still leaves earlier
        /// elements added.
        /// </summary>
        public override void AddRange(Array values)
        {
            if (null == values)
            {
                throw ExceptionFactory.CreateArgumentNullNamed("values");
            }
            foreach (object value in values)
            {
                ValidateType(value);
            }
            // Casting to DbParameter cannot fail here, because the first loop has already checked
            // each element's type.
            foreach (DbParameter value in values)
            {
                Validate(-1, value);
                parameters.Add((OpenAccessParameter)value);
            }
        }

        public void AddRange(OpenAccessParameter[] values)
        {
            AddRange((Array)values);
        }

        public OpenAccessParameter AddWithValue(string parameterName, object value)
        {
            OpenAccessParameter rv = new OpenAccessParameter(parameterName, value);
            Add(rv);
            return rv;
        }

        /// <summary>
        /// Parents are cleared before the list is emptied, so the released parameters can be added
        /// to another collection afterwards.
        /// </summary>
        public override void Clear()
        {
            List<OpenAccessParameter> parameters  = this.parameters;
            if (null != parameters)
            {
                foreach (OpenAccessParameter item in parameters)
                {
                    item.ClearParent();
                }
                parameters.Clear();
            }
        }

        public override bool Contains(object param)
        {
            return (-1 != IndexOf(param));
        }

        public bool Contains(OpenAccessParameter param)
        {
            return (-1 != IndexOf(param));
        }

        public override bool Contains(string parameterName)
        {
            return (-1 != IndexOf(parameterName));
        }

        /// <summary>
        /// Goes through the non-generic ICollection so untyped arrays such as object[] are
        /// accepted.
        /// </summary>
        public override void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)parameters).CopyTo(array, index);
        }

        public void CopyTo(OpenAccessParameter[] array, int index)
        {
            parameters.CopyTo(array, index);
        }

        public override int Count
        {
            get
            {
                return ((null != parameters) ? parameters.Count : 0);
            }
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.ICollection)parameters).GetEnumerator();
        }

        public override int IndexOf(string parameterName)
        {
            return FindParameterIndex(parameters, parameterName);
        }

        public int IndexOf(OpenAccessParameter value)
        {
            return IndexOf((object)value);
        }

        /// <summary>
        /// Matches by reference, not by name. A null value returns -1, but a non-null value of the
        /// wrong type throws rather than returning -1.
        /// </summary>
        public override int IndexOf(object value)
        {
            if (null != value)
            {
                ValidateType(value);
                List<OpenAccessParameter> parameters = this.parameters;
                if (null != parameters)
                {
                    for (int i = 0, count = parameters.Count; i < count; ++i)
                    {
                        if (value == parameters[i])
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the first parameter whose Direction is ReturnValue, or -1 if there
        /// is none.
        /// </summary>
        internal int IndexOfReturnValue()
        {
            int count = 0;
            foreach (OpenAccessParameter item in this)
            {
                if (ParameterDirection.ReturnValue == item.Direction)
                {
                    return count;
                }
                ++count;
            }
            return -1;
        }
        /// <summary>
        /// Validation is the same as in Add. An out-of-range index is reported by List.Insert only
        /// after Validate has run.
        /// </summary>
        public override void Insert(int index, object value)
        {
            ValidateType(value);
            Validate(-1, value);
            parameters.Insert(index, (OpenAccessParameter)value);
        }

        public void Insert(int index, OpenAccessParameter param)
        {
            Insert(index, (object)param);
        }

        public override bool IsFixedSize
        {
            get
            {
                return ((System.Collections.IList)parameters).IsFixedSize;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return ((System.Collections.IList)parameters).IsReadOnly;
            }
        }

        public override bool IsSynchronized
        {
            get
            {
                return ((System.Collections.ICollection)parameters).IsSynchronized;
            }
        }

        public void Remove(OpenAccessParameter param)
        {
            Remove((object)param);
        }

        /// <summary>
        /// If the parameter is absent, SwapParentReference(null, this) must return this collection,
        /// or the argument error is thrown. The cast is safe because ValidateType has already
        /// rejected null and foreign types.
        /// </summary>
        public override void Remove(object value)
        {
            ValidateType(value);
            int index = IndexOf(value);
            if (-1 != index)
            {
                RemoveIndex(index);
            }
            else if (this != ((OpenAccessParameter)value).SwapParentReference(null, this))
            {
                throw ExceptionFactory.CreateArgumentCollectionType(ItemType, this);
            }
        }

        /// <summary>
        /// The name is resolved with the exact-then-case-insensitive rules of FindParameterIndex.
        /// An unknown name throws the index-out-of-range parameter error.
        /// </summary>
        public override void RemoveAt(string parameterName)
        {
            int count = IndexOf(parameterName);
            if (count < 0)
            {
                throw ExceptionFactory.CreateIndexOutOfRangeParameter(parameterName, this, ItemType);
            }
            RemoveIndex(count);
        }

        public override void RemoveAt(int index)
        {
            ValidateIndex(index);
            RemoveIndex(index);
        }

        /// <summary>
        /// The setter replaces the slot through AddParameter, which validates the new parameter and
        /// releases the old one.
        /// </summary>
        public OpenAccessParameter this[int index]
        {
            get
            {
                return (OpenAccessParameter)GetParameter(index);
            }
            set
            {
                SetParameter(index, value);
            }
        }

        public override object SyncRoot
        {
            get
            {
                return ((System.Collections.ICollection)parameters).SyncRoot;
            }
        }

        /// <summary>
        /// Makes two passes, so an exact match anywhere beats an earlier case-insensitive one. For
        /// ["p1", "P1"] and the name "P1", it returns 1, not 0. A null enumerable returns -1.
        /// </summary>
        internal static int FindParameterIndex(System.Collections.IEnumerable value, string parameterName)
        {
            if(null != value)
            {
                int count = 0;
                foreach (DbParameter item in value)
                {
                    if (0 == ExceptionFactory.CompareExact(parameterName, item.ParameterName))
                    {
                        return count;
                    }
                    ++count;
                }
                count = 0;
                foreach (DbParameter item in value)
                {
                    if (0 == ExceptionFactory.CompareIgnoreCase(parameterName, item.ParameterName))
                    {
                        return count;
                    }
                    ++count;
                }
            }
            return -1;
        }

        /// <summary>
        /// Writes, for row arrayIndex, the value of each fixed-length parameter whose kind is input
        /// or input-output, in array order.
        /// </summary>
        internal static void WriteInputValues(OpenAccessParameter[] parameters, WireWriter writer, int arrayIndex)
        {
            for (int count = 0; count < parameters.Length; ++count)
            {
                OpenAccessParameter param = parameters[count];

                if (param.ParameterKind() == SspBindKind.kSSP_KIND_INPUT ||
                    param.ParameterKind() == SspBindKind.kSSP_KIND_INPUTOUTPUT)
                {
                    // Only parameters for which IsVariableLength is false are written. The same
                    // check filters CountFixedLengthParameters, WriteTypeDescriptors, ReadOutputValues
                    // and HasFixedLengthParameters, so their counts and orders stay aligned.
                    if (!param.IsVariableLength())
                    {
                        param.WriteValueAt(writer, arrayIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Counts fixed-length parameters of every kind. Unlike WriteInputValues and
        /// ReadOutputValues, it does not filter by input or output kind.
        /// </summary>
        internal static int CountFixedLengthParameters(OpenAccessParameter[] parameters)
        {
            int count = 0;
            foreach (OpenAccessParameter value in parameters)
            {
                if (!value.IsVariableLength())
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Writes one type descriptor per fixed-length parameter, in array order, whatever its
        /// direction.
        /// </summary>
        internal static void WriteTypeDescriptors(OpenAccessParameter[] parameters, WireWriter writer)
        {
            for (int count = 0; count < parameters.Length; ++count)
            {
                OpenAccessParameter param = parameters[count];
                if (!param.IsVariableLength())
                {
                    param.WriteTypeDescriptor(writer);
                }
            }
        }

        /// <summary>
        /// Reads values from the reader in array order, one for each fixed-length parameter whose
        /// kind is output or input-output.
        /// </summary>
        internal static void ReadOutputValues(OpenAccessParameter[] parameters, WireReader reader)
        {
            for (int count = 0; count < parameters.Length; ++count)
            {
                OpenAccessParameter param = parameters[count];

                if (param.ParameterKind() == SspBindKind.kSSP_KIND_OUTPUT ||
                    param.ParameterKind() == SspBindKind.kSSP_KIND_INPUTOUTPUT)
                {
                    if (!param.IsVariableLength())
                    {
                        param.ReadOutputValue(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first fixed-length parameter, and false for an empty array.
        /// </summary>
        internal static bool HasFixedLengthParameters(OpenAccessParameter[] parameters)
        {
            foreach (OpenAccessParameter param in parameters)
            {
                if (!param.IsVariableLength())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each return value is inserted at the front and raises boundParameterCount by one, so
        /// return values do not use up the bound limit. Trailing extras are then dropped. Example:
        /// [a Input, r ReturnValue, b Input] with a count of 1 becomes [r, a, b], the count becomes
        /// 2, and b is dropped. Then r gets position 1 and a gets position 2. When there are
        /// several return values, later ones end up ahead of earlier ones.
        /// </summary>
        internal OpenAccessParameter[] GetParameterArray(int boundParameterCount)
        {
            List<OpenAccessParameter> boundParameters = new List<OpenAccessParameter>();
            int position;
            foreach (OpenAccessParameter param in this)
            {
                if (param.Direction == ParameterDirection.ReturnValue)
                {
                    boundParameters.Insert(0, param);
                    ++boundParameterCount;
                }
                else
                {
                    boundParameters.Add(param);
                }
            }
            while (boundParameters.Count > boundParameterCount)
            {
                boundParameters.RemoveAt(boundParameters.Count - 1);
            }

            position = 1;
            foreach (OpenAccessParameter param in boundParameters)
            {
                // Positions are 1-based and are overwritten on each call, so a parameter's
                // position reflects only the most recent array built.
                param.position = position++;
            }
            return boundParameters.ToArray();
        }

        /// <summary>
        /// Any direction other than ReturnValue counts, so a collection holding only Output
        /// parameters also returns true.
        /// </summary>
        internal bool HasInputParameters()
        {
            foreach (OpenAccessParameter param in this)
            {
                if (param.Direction != ParameterDirection.ReturnValue)
                    return true;
            }
            return false;
        }

        internal bool HasReturnValue()
        {
            foreach (OpenAccessParameter param in this)
            {
                if (param.Direction == ParameterDirection.ReturnValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An unknown name yields -1, which ValidateIndex rejects with the count-based index error
        /// rather than a name-based one.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName)
        {
            int index = IndexOf(parameterName);
            return GetParameter(index);
        }

        protected override DbParameter GetParameter(int index)
        {
            ValidateIndex(index);
            return parameters[index];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            ValidateIndex(index);
            AddParameter(index, value);
        }

        /// <summary>
        /// An unknown name throws before anything is replaced. A found name replaces the parameter
        /// at that slot in place.
        /// </summary>
        protected override void SetParameter(string parameterName, DbParameter value)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw ExceptionFactory.CreateIndexOutOfRangeParameter(parameterName, this, ItemType);
            }
            AddParameter(index, value);
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1, so an empty collection rejects every index.
        /// </summary>
        private void ValidateIndex(int index)
        {
            if ((index < 0) || (Count <= index))
            {
                throw ExceptionFactory.CreateIndexOutOfRangeCount(index, this);
            }
        }

        /// <summary>
        /// Passing the slot index to Validate lets a parameter already owned here be set back into
        /// its own slot, but rejects it at any other slot. The old item's parent is cleared only
        /// after the list holds the new one.
        /// </summary>
        private void AddParameter(int index, object value)
        {
            List<OpenAccessParameter> parameters = this.parameters;

            ValidateType(value);
            Validate(index, value);

            OpenAccessParameter item = parameters[index];
            parameters[index] = (OpenAccessParameter)value;
            item.ClearParent();
        }

        private void ValidateType(object value)
        {
            if (null == value)
            {
                throw ExceptionFactory.CreateArgumentNullParameter("value", this, ItemType);
            }
            else if (!ItemType.IsInstanceOfType(value))
            {
                throw ExceptionFactory.CreateParameterTypeException(this, ItemType, value);
            }
        }

        private void Validate(int index, object value)
        {
            if (null == value)
            {
                throw ExceptionFactory.CreateArgumentNullParameter("value", this, ItemType);
            }

            // The returned value is treated as the parameter's existing owner. Null means the
            // parameter was free; a different collection throws; this collection requires the
            // expected index.
            object parent = ((OpenAccessParameter)value).SwapParentReference(this, null);
            if (null != parent)
            {
                if (this != parent)
                {
                    throw ExceptionFactory.CreateParameterCollectionException(ItemType, this);
                }
                if (index != IndexOf(value))
                {
                    throw ExceptionFactory.CreateArgumentParameterCollectionType(ItemType, this);
                }
            }

            // After the ownership check, index is reused as the name counter. With "p1" and "p2"
            // present, it tries p1, then p2, then p3 and assigns p3. Because IndexOf(string) also
            // matches ignoring case, an existing "P1" also blocks p1.
            if (0 == ((System.Data.Common.DbParameter)value).ParameterName.Length)
            {
                String newName;

                index = 1;
                do
                {
                    newName = ParameterNamePrefix + index.ToString(CultureInfo.CurrentCulture);
                    ++index;
                } while (-1 != IndexOf(newName));
                ((System.Data.Common.DbParameter)value).ParameterName = newName;
            }
        }

        /// <summary>
        /// The single element type is used both for instance checks and in every error the factory
        /// builds.
        /// </summary>
        private Type ItemType
        {
            get
            {
                return typeof(OpenAccessParameter);
            }
        }

        private string ParameterNamePrefix
        {
            get
            {
                return "p";
            }
        }

        /// <summary>
        /// The item is read before removal so its parent can be cleared once it is out of the list,
        /// freeing it for another collection.
        /// </summary>
        private void RemoveIndex(int index)
        {
            OpenAccessParameter item = parameters[index];
            parameters.RemoveAt(index);
            item.ClearParent();
        }

        /// <summary>
        /// Backing store whose order is the collection order. Every index, enumeration and CopyTo
        /// operation reads from it.
        /// </summary>
        List<OpenAccessParameter> parameters = new List<OpenAccessParameter>();
        List<string> paramNameList = new List<string>();
    }
}
