/*
 * Turns each row of a VFP field-structure array into a name and a .NET type, reading the name and
 * the type letter at fixed column offsets from the array's lower bounds. Rows are produced lazily,
 * so errors appear only when the result is enumerated.
 */
using System;
using System.Collections.Generic;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// Represents a field info extracted from a 2-dimensional array that comes from VFP's AFIELDS(laFields) function.
    /// </summary>
    public class VfpFieldInfo
    {
        /// <summary>
        /// Column offsets within a field row, added to the lower bound of the second dimension.
        /// </summary>
        private const int FIELDINFO_NAME = 0;
        private const int FIELDINFO_TYPE = 1;

        public string Name { get; }

        public Type Type { get; }

        public VfpFieldInfo(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Extracts a field info from a 2-dimensional array that comes from VFP's AFIELDS(laFields) function.
        /// </summary>
        public static IEnumerable<VfpFieldInfo> ExtractFromStructureArray(object[,] vfpFieldStructure)
        {
            var lowerBoundForFieldRecord = vfpFieldStructure.GetLowerBound(0);
            var lowerBoundForFieldInfo = vfpFieldStructure.GetLowerBound(1);
            // Each row is one field; a 1-based array with 3 rows reads rows 1, 2 and 3.
            var fieldCount = vfpFieldStructure.GetLength(0);
            for (int i = 0; i < fieldCount; i++)
            {
                // The cast throws InvalidCastException if the cell holds something other than a
                // string.
                var fieldName = (string)vfpFieldStructure[lowerBoundForFieldRecord + i, lowerBoundForFieldInfo + FIELDINFO_NAME];
                var fieldType = (string)vfpFieldStructure[lowerBoundForFieldRecord + i, lowerBoundForFieldInfo + FIELDINFO_TYPE];

                switch (fieldType)
                {
                    case "C":
                    case "M":
                        yield return new VfpFieldInfo(fieldName, typeof(string));
                        break;

                    case "D":
                    case "T":
                        yield return new VfpFieldInfo(fieldName, typeof(DateTime));
                        break;

                    case "N":
                        yield return new VfpFieldInfo(fieldName, typeof(decimal));
                        break;

                    case "I":
                        yield return new VfpFieldInfo(fieldName, typeof(int));
                        break;

                    case "L":
                        yield return new VfpFieldInfo(fieldName, typeof(bool));
                        break;

                    default:
                        // Any other letter, or a null type cell, throws. In that case the message
                        // also reads the cells at offsets 2 and 3, so each row needs at least four
                        // columns.
                        throw new ArgumentException($"Unsupported field type ({fieldName}, {fieldType}, {vfpFieldStructure[lowerBoundForFieldRecord + i, lowerBoundForFieldInfo + 2]}, {vfpFieldStructure[lowerBoundForFieldRecord + i, lowerBoundForFieldInfo + 3]})");
                }
            }
        }
    }
}
