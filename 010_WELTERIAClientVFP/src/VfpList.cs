/*
 * VfpList keeps VFP list items in order, and VfpEntityList presents such a list as rows through an
 * entity mapper. Values written with SetValue, AddValue, SetEntity and AddEntity pass through
 * VfpDataMapper.MapFrom. SetObject, SetList, AddObject and AddList store a new empty child and
 * return it, so the caller fills it in place. The typed getters only cast the stored item.
 */
using WELTERIA.Core.Text.Json;
using System.Collections;
using System.Collections.Generic;

namespace WELTERIA.Client.VFP
{
    internal class VfpList : IVfpListWriter, IEnumerable
    {
        private List<object> _list = new List<object>();

        public int Count => _list.Count;

        public object GetData(int index) => _list[index];

        /// <summary>
        /// These casts throw InvalidCastException when the item has another type. MapFrom stores
        /// all numbers as decimal, so GetNumber works for them.
        /// </summary>
        public IVfpObject GetObject(int index) => (IVfpObject)_list[index];

        public IVfpList GetList(int index) => (IVfpList)_list[index];

        public string GetString(int index) => (string)_list[index];

        public decimal? GetNumber(int index) => (decimal?)_list[index];

        public bool? GetBoolean(int index) => (bool?)_list[index];

        /// <summary>
        /// A null item gives null. Otherwise the stored child list is wrapped, not copied, so
        /// entities added through the result land in this list.
        /// </summary>
        public IVfpEntityList GetEntityList(int index, IVfpEntityMapper entityMapper) => GetList(index) != null ? new VfpEntityList((IVfpListWriter)_list[index], entityMapper) : null;

        public object[] GetEntity(int index, IVfpEntityMapper entityMapper) => GetObject(index) != null ? entityMapper.MapFromObj(GetObject(index)) : null;

        public string ToJsonString() => (this as object).JsonSerializeToString();

        /// <summary>
        /// Set methods replace an existing slot: an index at or beyond Count throws
        /// ArgumentOutOfRangeException instead of growing the list.
        /// </summary>
        public IVfpObjectWriter SetObject(int index) => (VfpObject)(_list[index] = new VfpObject());

        public IVfpListWriter SetList(int index) => (VfpList)(_list[index] = new VfpList());

        public IVfpListWriter SetValue(int index, object value) => SetData(index, value);

        /// <summary>
        /// SetList creates and stores the child first, and only then is it wrapped, so the child is
        /// in place even if the caller adds nothing.
        /// </summary>
        public IVfpEntityListWriter SetEntityList(int index, IVfpEntityMapper entityMapper) => new VfpEntityList(SetList(index), entityMapper);

        public IVfpListWriter SetEntity(int index, object[] entityValues, IVfpEntityMapper entityMapper) => SetData(index, entityMapper.MapToObj(entityValues));

        internal IVfpListWriter SetData(int index, object data)
        {
            _list[index] = VfpDataMapper.MapFrom(data);
            return this;
        }

        /// <summary>
        /// New empty children skip MapFrom, which would return them unchanged anyway because
        /// VfpObject and VfpList pass through as they are.
        /// </summary>
        public IVfpObjectWriter AddObject() => this.AddNewDataToList<VfpObject>();

        public IVfpListWriter AddList() => this.AddNewDataToList<VfpList>();

        public IVfpListWriter AddValue(object value) => AddData(value);

        public IVfpEntityListWriter AddEntityList(IVfpEntityMapper entityMapper) => new VfpEntityList(AddList(), entityMapper);

        public IVfpListWriter AddEntity(object[] entityValues, IVfpEntityMapper entityMapper) => AddData(entityMapper.MapToObj(entityValues));

        internal IVfpListWriter AddData(object data)
        {
            _list.Add(VfpDataMapper.MapFrom(data));
            return this;
        }

        private TVfpData AddNewDataToList<TVfpData>() where TVfpData : new()
        {
            var vfpData = new TVfpData();
            _list.Add(vfpData);
            return vfpData;
        }

        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }

    /// <summary>
    /// Row view over an IVfpListWriter that reads each item as an object and converts it to a value
    /// array with the mapper. Count counts every item of the underlying list.
    /// </summary>
    internal class VfpEntityList : IVfpEntityListWriter
    {
        private readonly IVfpListWriter _vfpList;
        private readonly IVfpEntityMapper _entityMapper;

        public int Count => _vfpList.Count;

        public VfpEntityList(IVfpListWriter vfpList, IVfpEntityMapper entityMapper)
        {
            _vfpList = vfpList;
            _entityMapper = entityMapper;
        }

        /// <summary>
        /// Unlike VfpList.GetEntity, a null item is passed on to the mapper instead of giving null.
        /// </summary>
        public object[] GetEntity(int index) => _entityMapper.MapFromObj(_vfpList.GetObject(index));

        public IVfpEntityListWriter AddEntity(object[] entityValues)
        {
            _vfpList.AddEntity(entityValues, _entityMapper);
            return this;
        }
    }
}
