/*
 * Builds, once per type argument, dictionaries that map enum member names to values and values
 * back to names, so repeated conversions skip reflection. A miss in either direction throws
 * EnumNameLookupException carrying the enum type.
 */
using System;
using System.Collections.Generic;

namespace ClassicOnlineUpdater
{
	internal static class EnumNameLookup<T>
	{
        /// <summary>
        /// Runs once per closed type T before first use; the indexer assignment lets members that
        /// share one value overwrite each other instead of throwing on a duplicate key.
        /// </summary>
        static EnumNameLookup()
        {
            _nameToEnumLut = new Dictionary<string, T>();
            Type enumType = typeof(T);
            foreach (T value in Enum.GetValues(enumType))
            {
                _nameToEnumLut[Enum.GetName(enumType, value)] = value;
            }
        }

        public static T GetEnum(string name)
        {
            // Matching is case-sensitive, so "Foo" does not find a member named "foo"; a null name
            // throws from ContainsKey.
            if (!_nameToEnumLut.ContainsKey(name))
            {
                throw new EnumNameLookupException(typeof(T), string.Format("Name {0} not found in {1}", name, typeof(T).Name));
            }
            return _nameToEnumLut[name];
        }

        private static Dictionary<string, T> _nameToEnumLut;
	}

	internal static class EnumToName<T>
	{
        static EnumToName()
        {
            _enumToNameLut = new Dictionary<T, string>();
            Type enumType = typeof(T);
            foreach (T value in Enum.GetValues(enumType))
            {
                _enumToNameLut[value] = Enum.GetName(enumType, value);
            }
        }

        public static string GetName(T value)
        {
            // A value with no named member, such as an integer cast to T, lands here and throws.
            if (!_enumToNameLut.ContainsKey(value))
            {
                throw new EnumNameLookupException(typeof(T), string.Format("Enum {0} not found in {1}", value, typeof(T).Name));
            }
            return _enumToNameLut[value];
        }

        private static Dictionary<T, string> _enumToNameLut;
	}

    public class EnumNameLookupException : Exception
    {
        public Type EnumType
        {
            get { return _enumType; }
        }

        public EnumNameLookupException(Type enumType, string message)
            : base(message)
        {
            _enumType = enumType;
        }

        private Type _enumType;
    }
}
