/*
 * Parses and produces an extended type-name grammar. A trailing "[...]" marks an array, "`n" gives
 * a generic arity, and "{...}" encloses generic argument names. HasGenericArguments and
 * SplitTypeNames break a name like "Dictionary{string, List{int}}" into its parts, and IsArrayType
 * peels off one array suffix at a time. TypeCache.FindType resolves each part recursively.
 * ToPrettyFullName turns a Type back into this grammar, so its output can be parsed again.
 */
using System;
using System.Collections.Generic;

namespace SolvaRel.Utility.Reflection
{
    public static class TypeName
    {
        public static bool IsArrayType(string typeName, out string arrayType, out int rank)
        {
            arrayType = null;
            rank = 0;

            if (typeName.EndsWith("]"))
            {
                // Despite its name, this variable holds the index of the last opening bracket,
                // which starts the outermost array suffix.
                var indexOfLastClosingBracket = typeName.LastIndexOf("[");
                Throw.Argument.If(indexOfLastClosingBracket == -1,
                    "Invalid type name ends with enclosing ']' but no opening '['!",
                    "typeName");

                // Example: "int[][,]" gives arrayType "int[]" and rank specifier ",". TypeCache
                // resolves "int[]" recursively.
                arrayType = typeName.Substring(0, indexOfLastClosingBracket);

                var rankSpecifier = typeName.Substring(indexOfLastClosingBracket + 1,
                    typeName.Length - indexOfLastClosingBracket - 2);
                // Rank starts at 1 and each comma adds one, so "[]" gives 1 and "[,,]" gives 3.
                // Whitespace is skipped, and any other character throws.
                rank++;

                foreach (var n in rankSpecifier)
                {
                    if (!Char.IsWhiteSpace(n))
                    {
                        Throw.Argument.If(n != ',',
                            "Only ',' allowed as an array rank character between '[' and ']'!",
                            "typeName");
                        rank++;
                    }
                }
                return true;
            }
            return false;
        }

        public static bool IsGenericType(string typeName, out int argumentCount)
        {
            argumentCount = 0;

            // Example: "List`1" yields 1. A trailing backquote, or non-digits after it, throws
            // ArgumentException.
            var indexOfLastGenericTypeIndicator = typeName.LastIndexOf('`');
            if (indexOfLastGenericTypeIndicator != -1)
            {
                indexOfLastGenericTypeIndicator++;
                Throw.Argument.If(indexOfLastGenericTypeIndicator == typeName.Length ||
                                  !int.TryParse(typeName.Substring(indexOfLastGenericTypeIndicator,
                                      typeName.Length - indexOfLastGenericTypeIndicator), out argumentCount),
                    "Type name contains the generic type indicator '`', bot no correct argument count follows!",
                    "typeName");
                return true;
            }
            return false;
        }

        public static bool HasGenericArguments(string typeName, out string genericTypeArguments, out string genericType)
        {
            genericTypeArguments = null;
            genericType = null;

            if (typeName.EndsWith("}"))
            {
                // The first opening brace is used, so nested braces stay inside the argument text.
                // Example: "Dictionary{string, List{int}}" gives genericType "Dictionary" and
                // arguments "string, List{int}".
                var indexOfLastGenericArgumentsOpenMarker = typeName.IndexOf('{');
                Throw.Argument.If(indexOfLastGenericArgumentsOpenMarker == -1,
                    "Invalid type name ends with enclosing '}' but no opening '{'!",
                    "typeName");

                genericTypeArguments = typeName.Substring(indexOfLastGenericArgumentsOpenMarker + 1,
                    typeName.Length - indexOfLastGenericArgumentsOpenMarker - 2);
                genericType = typeName.Substring(0, indexOfLastGenericArgumentsOpenMarker);

                return true;
            }
            return false;
        }

        public static string[] SplitTypeNames(string genericTypeParams)
        {
            var result = new List<string>();
            // Brace depth and bracket depth are tracked separately; a comma splits only when both
            // are zero.
            var nestingLevel = 0;
            var typeArgumentsNestingLevel = 0;
            var startIndex = 0;

            for (var i = 0; i < genericTypeParams.Length; i++)
            {
                switch (genericTypeParams[i])
                {
                    case '\\':
                        // Ignore escaped characters
                        continue;
                    case '|':
                        // Ignore '|' characters
                        continue;
                    case '{':
                        nestingLevel++;
                        continue;
                    case '}':
                        ThrowGenericTypeParamsArgumentIf(--nestingLevel < 0, "dangling enclosing '}'!");
                        continue;
                    case '[':
                        // Only one level of square brackets is allowed inside an argument list.
                        ThrowGenericTypeParamsArgumentIf(++typeArgumentsNestingLevel > 1, "nested opening '['!");
                        continue;
                    case ']':
                        ThrowGenericTypeParamsArgumentIf(--typeArgumentsNestingLevel < 0, "dangling enclosing ']'!");
                        continue;
                    case ',':
                        if (nestingLevel != 0 || typeArgumentsNestingLevel != 0)
                        {
                            continue;
                        }
                        // Example: "string, List{int, bool}, int[,]" splits into "string",
                        // "List{int, bool}" and "int[,]".
                        SplitTypeName(genericTypeParams, result, startIndex, i);
                        startIndex = i + 1;
                        break;
                }
            }

            // Adds the final name after the last splitting comma.
            SplitTypeName(genericTypeParams, result, startIndex, genericTypeParams.Length);

            return result.ToArray();
        }

        static void ThrowGenericTypeParamsArgumentIf(bool condition, string message)
        {
            if (condition)
            {
                throw new ArgumentException("Invalid type name list contains " + message, "genericTypeParams");
            }
        }

        static void SplitTypeName(string genericTypeParams, List<string> typeNames, int lastStartIndex, int index)
        {
            var typeName = genericTypeParams.Substring(lastStartIndex, index - lastStartIndex).Trim();
            // Empty pieces throw, such as those from an empty list, a leading or trailing comma,
            // or two commas in a row.
            Throw.Argument.If(typeName == "", "Invalid type name list contains empty type name!", "genericTypeParams");
            typeNames.Add(typeName);
        }

        public static string ToPrettyFullName(this Type type, bool allowAliases=true)
        {
            // Array suffixes are stripped first and type is replaced by the innermost element
            // type.
            var arrayTypeName = ArrayTypeToPrettyFullName(ref type, allowAliases);
            var typeName = type.FullName;

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                var genericArgumentsTypeName = GenericArgumentsToPrettyFullName(type, allowAliases);

                var indexOfGenericTypeIndicator = typeName.IndexOf('`');
                // The arity suffix and everything after it in FullName are replaced with the brace
                // form. Example: List<int> becomes "System.Collections.Generic.List{int}".
                arrayTypeName = typeName.Substring(0, indexOfGenericTypeIndicator)
                    + genericArgumentsTypeName + arrayTypeName;
            }
            else
            {
                string alias;
                // Aliases come from TypeAlias.BuiltInTypes and apply only to non-generic types and
                // generic definitions.
                if (allowAliases && TypeAlias.BuiltInTypes.TryGetValue(type, out alias))
                {
                    typeName = alias;
                }
                arrayTypeName = typeName + arrayTypeName;
            }

            return arrayTypeName;
        }

        static string ArrayTypeToPrettyFullName(ref Type type, bool allowAliases = true)
        {
            var result = "";
            while (type.IsArray)
            {
                var rank = type.GetArrayRank();
                type = type.GetElementType();
                // Each new suffix is prepended, matching Type.FullName order. Example: a
                // one-dimensional array of two-dimensional int arrays yields "[,][]", which
                // IsArrayType peels back from the right.
                result = '[' + new string(',', rank - 1) + ']' + result;
            }
            return result;
        }

        static string GenericArgumentsToPrettyFullName(Type type, bool allowAliases = true)
        {
            var result = "";
            var genericArguments = type.GetGenericArguments();
            for (var i = 0; i < genericArguments.Length; i++)
            {
                if (i > 0)
                {
                    result += ", ";
                }
                // Each argument is rendered recursively, so nested generics and arrays keep the
                // same grammar.
                result += genericArguments[i].ToPrettyFullName(allowAliases);
            }
            return "{" + result + "}";
        }
    }
}
