/*
 * Holds VFP data under case-insensitive string keys as an object node. Typed getters read entries
 * back with direct casts. The Set methods either store a value after passing it through
 * VfpDataMapper.MapFrom or create a child object or list in place. Entity methods convert between
 * flat value arrays and objects through an IVfpEntityMapper. The non-generic IDictionary members
 * forward to the same dictionary, so writes through them skip the mapping.
 */
using WELTERIA.Core.Text.Json;
using WELTERIA.Core.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WELTERIA.Client.VFP
{
    internal class VfpObject : IVfpObjectWriter
        , IDictionary
    {
        #region Private Members
        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "Name" and "NAME" are one entry, and a later write
        /// replaces an earlier one.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Fields
        /// <summary>
        /// Builds a new array on each read, so the result does not change when entries are added
        /// later.
        /// </summary>
        public string[] Keys => _data.Keys.ToArray();
        #endregion

        #region Public Methods
        public bool ContainsKey(string key) => _data.ContainsKey(key);

        /// <summary>
        /// A missing key throws KeyNotFoundException from the dictionary indexer, and so do the
        /// typed getters below.
        /// </summary>
        public object GetData(string key) => _data[key];

        public IVfpObject GetObject(string key) => (IVfpObject)_data[key];

        public IVfpList GetList(string key) => (IVfpList)_data[key];

        public string GetString(string key) => (string)_data[key];

        /// <summary>
        /// Unboxing accepts only a stored decimal or null; any other numeric type throws
        /// InvalidCastException.
        /// </summary>
        public decimal? GetNumber(string key) => (decimal?)_data[key];

        public bool? GetBoolean(string key) => (bool?)_data[key];

        /// <summary>
        /// A null entry yields null. The same entry is then cast to IVfpListWriter, so the stored
        /// list must implement both interfaces.
        /// </summary>
        public IVfpEntityList GetEntityList(string key, IVfpEntityMapper entityMapper)
        {
            var list = GetList(key);
            if (list != null)
                return new VfpEntityList((IVfpListWriter)_data[key], entityMapper);
            return null;
        }

        public object[] GetEntity(string key, IVfpEntityMapper entityMapper)
        {
            var obj = GetObject(key);
            if (obj != null)
                return entityMapper.MapFromObj(obj);
            return null;
        }

        public string ToJsonString() => this.JsonSerializeToString();

        /// <summary>
        /// Overwrites any existing entry and returns the new child so the caller can fill it.
        /// </summary>
        public IVfpObjectWriter SetObject(string key) => (IVfpObjectWriter)(_data[key] = new VfpObject());
        public IVfpListWriter SetList(string key) => (IVfpListWriter)(_data[key] = new VfpList());
        public IVfpObjectWriter SetValue(string key, object value) => SetData(key, value);
        public IVfpEntityListWriter SetEntityList(string key, IVfpEntityMapper entityMapper) => new VfpEntityList(SetList(key), entityMapper);
        /// <summary>
        /// The mapper turns the value array into an object, which is then stored through SetData.
        /// </summary>
        public IVfpObjectWriter SetEntity(string key, object[] entityValues, IVfpEntityMapper entityMapper) => SetData(key, entityMapper.MapToObj(entityValues));

        /// <summary>
        /// Typed value writes end here, so stored values are normalized by VfpDataMapper.MapFrom.
        /// Returns this for chaining.
        /// </summary>
        internal IVfpObjectWriter SetData(string key, object data)
        {
            _data[key] = VfpDataMapper.MapFrom(data);
            return this;
        }
        #endregion

        #region IDictionary Explicit Implementations
        ICollection IDictionary.Keys => ((IDictionary)_data).Keys;

        ICollection IDictionary.Values => ((IDictionary)_data).Values;

        bool IDictionary.IsReadOnly => ((IDictionary)_data).IsReadOnly;

        bool IDictionary.IsFixedSize => ((IDictionary)_data).IsFixedSize;

        int ICollection.Count => ((ICollection)_data).Count;

        object ICollection.SyncRoot => ((ICollection)_data).SyncRoot;

        bool ICollection.IsSynchronized => ((ICollection)_data).IsSynchronized;

        /// <summary>
        /// Reads and writes the dictionary directly, without the MapFrom step that SetData applies.
        /// </summary>
        object IDictionary.this[object key] { get => ((IDictionary)_data)[key]; set => ((IDictionary)_data)[key] = value; }

        bool IDictionary.Contains(object key) => ((IDictionary)_data).Contains(key);

        void IDictionary.Add(object key, object value) => ((IDictionary)_data).Add(key, value);
        void IDictionary.Clear() => ((IDictionary)_data).Clear();

        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)_data).GetEnumerator();

        void IDictionary.Remove(object key) => ((IDictionary)_data).Remove(key);

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_data).CopyTo(array, index);
        #endregion

        #region IEnumerable Explicit Implementations
        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_data).GetEnumerator();
        #endregion
    }
}
