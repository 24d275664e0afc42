/*
 * Maps VFP rows, given as value arrays, to VfpObjects and back, using field names read from a
 * field-structure array at construction. Value i always pairs with field i.
 */
using System;
using System.Linq;

namespace WELTERIA.Client.VFP
{
    internal class VfpEntityMapper : IVfpEntityMapper
    {
        private readonly VfpFieldInfo[] _fieldArr;

        public VfpEntityMapper(object[,] vfpFieldStructure)
        {
            // ToArray forces the lazy extraction, so an unsupported field type throws here in the
            // constructor, not on first use.
            _fieldArr = VfpFieldInfo.ExtractFromStructureArray(vfpFieldStructure).ToArray();
        }

        public IVfpObject MapToObj(object[] vfpValueArr)
        {
            if (vfpValueArr == null) throw new ArgumentNullException(nameof(vfpValueArr));
            if (_fieldArr.Length != vfpValueArr.Length) throw new ArgumentException($"Value array length ({vfpValueArr.Length}) must match the field array length ({_fieldArr.Length}).");

            // Arrays from VFP can start at index 1, so reads are offset by the lower bound; with
            // bounds 1..3, elements 1, 2 and 3 are read for fields 0, 1 and 2.
            var lowerBound = vfpValueArr.GetLowerBound(0);
            var vfpObject = new VfpObject();
            for (int i = 0; i < vfpValueArr.Length; i++)
            {
                vfpObject.SetData(_fieldArr[i].Name, vfpValueArr[lowerBound + i]);
            }
            return vfpObject;
        }

        public object[] MapFromObj(IVfpObject vfpObject) => _fieldArr.Select(f => vfpObject.GetData(f.Name)).ToArray();
    }
}
