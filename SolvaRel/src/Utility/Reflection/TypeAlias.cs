/*
 * Maps the C# keyword aliases of built-in types to their System.Type objects and back, building
 * both read-only tables once in the static constructor. The reverse table is filled from the
 * forward one, so the two hold the same fifteen pairs.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Collections;

namespace SolvaRel.Utility.Reflection
{
    public static class TypeAlias
    {
        public static readonly ReadOnlyDictionary<string, Type> BuiltInAliases;
        public static readonly ReadOnlyDictionary<Type, string> BuiltInTypes;

        static TypeAlias()
        {
            BuiltInAliases = new Dictionary<string, Type>
                {
                    {"bool", typeof (bool)},
                    {"byte", typeof (byte)},
                    {"sbyte", typeof (sbyte)},
                    {"char", typeof (char)},
                    {"decimal", typeof (decimal)},
                    {"float", typeof (float)},
                    {"double", typeof (double)},
                    {"int", typeof (int)},
                    {"uint", typeof (uint)},
                    {"long", typeof (long)},
                    {"ulong", typeof (ulong)},
                    {"short", typeof (short)},
                    {"ushort", typeof (ushort)},
                    {"object", typeof (object)},
                    {"string", typeof (string)}
                }.AsReadOnly();
            // Pre-sizing with the forward table's count fits exactly one entry per alias.
            Dictionary<Type, string> types = new Dictionary<Type, string>(BuiltInAliases.Count);
            foreach (KeyValuePair<string, Type> pair in BuiltInAliases)
            {
                // Dictionary.Add throws on a repeated key, so every alias must name a distinct
                // type for this inversion to succeed.
                types.Add(pair.Value, pair.Key);
            }
            BuiltInTypes = types.AsReadOnly();
        }
    }
}
