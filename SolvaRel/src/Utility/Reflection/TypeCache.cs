using System;
using System.Collections.Generic;
using System.Reflection;

namespace SolvaRel.Utility.Reflection
{
    /// <summary>
    /// Resolves type names against every assembly loaded in the current AppDomain. Only successful
    /// lookups are cached, so a name that is not found is searched again on each call.
    /// </summary>
    public static class TypeCache
    {
        readonly static Dictionary<string, Type> cache;
        // Should not track assemblies using WeakReference because it increases complexity and cost of implementation.
        // By limiting the loaded assemblies initially and when a new one is loaded, we are not necessarily dependent
        // upon saving a reference to the assembly.
        readonly static List<Assembly> loadedAssemblies;

        static TypeCache()
        {
            cache = new Dictionary<string, Type>();
            loadedAssemblies = new List<Assembly>();
            var currentDomain = AppDomain.CurrentDomain;
            loadedAssemblies.AddRange(currentDomain.GetAssemblies());
            // Keeps the assembly list current as new assemblies load. The Contains check keeps
            // each assembly listed only once.
            currentDomain.AssemblyLoad += (sender, args) =>
            {
                if (args.LoadedAssembly != null)
                {
                    if (!loadedAssemblies.Contains(args.LoadedAssembly))
                    {
                        loadedAssemblies.Add(args.LoadedAssembly);
                    }
                }
            };
        }

        public static Type FindType(string name, bool throwOnError=true, bool allowAliases=true)
        {
            Type type;

            // Usability Feature: Includes support for built-in type aliases like int or bool
            if (TryGetCachedTyped(name, allowAliases, out type))
            {
                return type;
            }

            // Usability Feature: Supports built-in array types (even nested arrays) like string[][,][] where
            // .NET normally rejects unbounded array type names
            string arrayType;
            int rank;
            // Arrays are tested before generics so that a trailing rank is peeled first. For
            // example, "List{int}[]" becomes an array of "List{int}".
            if (TypeName.IsArrayType(name, out arrayType, out rank))
            {
                return FindArrayType(name, arrayType, rank, throwOnError, allowAliases);
            }

            // Usability Feature: Extended grammar for naming of generic types supports nesting brackets and spaces
            // in argument types names, as well as name of the generic type in leading position. Moreover, generic
            // types can aleo take another argument type names for arguments or have array rank definitions.
            string genericTypeArguments;
            string genericType;
            if (TypeName.HasGenericArguments(name, out genericTypeArguments, out genericType))
            {
                return FindGenericType(name, genericTypeArguments, genericType, throwOnError, allowAliases);
            }
            
            // This is a plain name. The first loaded assembly that knows it wins.
            return FindTypeInternal(name, throwOnError);
        }

        /// <summary>
        /// throwOnError false only suppresses the not-found TypeLoadException. Malformed names
        /// still go through the TypeName parsing checks.
        /// </summary>
        public static bool TryFindType(string name, bool allowAliases, out Type type)
        {
            type = FindType(name, false, allowAliases);
            return type != null;
        }

        public static bool TryFindType(string name, out Type type)
        {
            return TryFindType(name, true, out type);
        }

        static bool TryGetCachedTyped(string name, bool allowAliases, out Type type)
        {
            if (allowAliases && TypeAlias.BuiltInAliases.TryGetValue(name, out type))
            {
                return true;
            }
            if (cache.TryGetValue(name, out type))
            {
                return true;
            }
            return false;
        }

        static Type FindArrayType(string name, string arrayType, int rank, bool throwOnError, bool allowAliases)
        {
            var type = FindType(arrayType, throwOnError, allowAliases);
            if (type != null)
            {
                // Rank 1 uses MakeArrayType() to get a vector such as int[]. MakeArrayType(1)
                // would give the distinct multi-dimensional int[*] type.
                type = rank > 1 ? type.MakeArrayType(rank) : type.MakeArrayType();
                cache[name] = type;
            }
            return type;
        }

        static Type FindGenericType(string name, string genericTypeArguments, string genericType, bool throwOnError,
            bool allowAliases)
        {
            var typeNames = TypeName.SplitTypeNames(genericTypeArguments);
            var types = new Type[typeNames.Length];
            for (var i = 0; i < typeNames.Length; i++)
            {
                types[i] = FindType(typeNames[i], throwOnError, allowAliases);
                if (types[i] == null)
                {
                    return null;
                }
            }

            // The definition is looked up by its CLR arity name. For example, "Dictionary{string,
            // int}" is found as "Dictionary`2".
            var type = FindType(genericType + '`' + typeNames.Length, throwOnError, allowAliases);
            if (type != null)
            {
                // Cached under the full requested spelling, so a repeated lookup skips parsing and
                // argument resolution.
                cache[name] = type = type.MakeGenericType(types);
            }
            return type;
        }

        static Type FindTypeInternal(string name, bool throwOnError)
        {
            foreach (var assembly in loadedAssemblies)
            {
                var type = assembly.GetType(name, false, false);
                if (type != null)
                {
                    return cache[name] = type;
                }
            }

            ThrowTypeLoadOnError(name, throwOnError);
            return null;
        }

        static void ThrowTypeLoadOnError(string name, bool throwOnError)
        {
            if (throwOnError)
            {
                throw new TypeLoadException(String.Format("The type \"{0}\" cannot be found!", name));
            }
        }
    }
}
