#region Dependencies

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

#endregion Dependencies

namespace SolvaRel.Utility.Reflection
{
    /// <summary>
    /// Closed information of registered types.
    /// </summary>
    public static class TypeList
    {
        /// <summary>
        /// Internal types loaded handler.
        /// </summary>
        internal static Action<Enumerator> TypesLoadedInternal;

        /// <summary>
        /// Triggered when types were loaded.
        /// </summary>
        public static Action<Enumerator> TypesLoaded;
        
        /// <summary>
        /// Order of discovery; newer assemblies sit at the end so a slice can be copied as "new".
        /// </summary>
        private static readonly List<Assembly> loadedAssemblies = new List<Assembly>();
        private static readonly Stack<Assembly> pendingAssemblies = new Stack<Assembly>();
        /// <summary>
        /// Snapshot read by Types; only replaced with a larger copy, never mutated.
        /// </summary>
        private static Assembly[] assembliesToScan = null;
        /// <summary>
        /// Set while the load handler resolves dependencies.
        /// </summary>
        private static bool processingAssemblies = false;

        static TypeList()
        {
            AppDomain appDomain = AppDomain.CurrentDomain;
            
            // load already loaded assemblies
            foreach (var assembly in appDomain.GetAssemblies()) TryAddPendingAssembly(assembly);

            ProcessPendingAssemblies();
            
            // event triggered when new assemblies load
            appDomain.AssemblyLoad += (sender, args) =>
            {
                // An AssemblyLoad raised while dependencies are being loaded below just queues the
                // assembly; the outer pass processes it.
                if (!processingAssemblies) // main task is to resolve existing assembly type registry
                {
                    int oldCount = loadedAssemblies.Count;

                    processingAssemblies = true;
                    try
                    {
                        TryAddPendingAssembly(args.LoadedAssembly); // update list of loaded assemblies
                        ProcessPendingAssemblies(); // recursivelly navigate all dependancies
                    }
                    finally
                    {
                        processingAssemblies = false;
                    }

                    int count = loadedAssemblies.Count - oldCount;
                    if (count > 0)
                    {
                        // copy last loaded ones to new array which now contains all new assmeblies
                        var newAssemblies = new Assembly[count];
                        loadedAssemblies.CopyTo(oldCount, newAssemblies, 0, count);

                        var typeList = new Enumerator(newAssemblies);
                        
                        // notify everyone
                        if (TypesLoadedInternal != null) TypesLoadedInternal(typeList);
                        if (TypesLoaded != null) TypesLoaded(typeList);
                    }
                }
                else TryAddPendingAssembly(args.LoadedAssembly); // in case dependancy iteration is working, just add to pending assemblies and continue process
            };
        }
        
        // schedules assembly for processing
        private static void TryAddPendingAssembly(Assembly assembly)
        {
            // Framework and tool assemblies are skipped to avoid scanning their many types.
            if(!IsSystemAssembly(assembly.GetName().Name)) 
                AddPendingNonSystemAssembly(assembly);
        }

        private static void AddPendingNonSystemAssembly(Assembly assembly)
        {
            if (!loadedAssemblies.Contains(assembly))
            {
                loadedAssemblies.Add(assembly);
                pendingAssemblies.Push(assembly);
            }
        }

        // iterate dependancies in pending asemblies
        private static void ProcessPendingAssemblies()
        {
            while (pendingAssemblies.Count > 0)
            {
                Assembly assembly = pendingAssemblies.Pop();
                var references = assembly.GetReferencedAssemblies();

                for (int i = 0; i < references.Length; ++i)
                    if(!IsSystemAssembly(references[i].Name)) 
                        AddPendingNonSystemAssembly(Assembly.Load(references[i]));
            }

            // update scan target if loaded more
            if (assembliesToScan == null || assembliesToScan.Length < loadedAssemblies.Count)
                assembliesToScan = loadedAssemblies.ToArray();
        }
        
        /// <summary>
        /// For TypeList subclasses to hook on more efficiently, acquires processing instantly if types
        /// were already loaded.
        /// </summary>
        internal static void AddTypesLoadedHandler(Action<Enumerator> handler)
        {
            TypesLoadedInternal += handler;
            // Called right away with all known types, so a new subscriber never misses earlier
            // assemblies.
            handler(Types); // process already loaded types too
        }

        internal static bool IsSystemAssembly(string name)
        {
            // hack to stop loading all assemblies of MSBuild
            return name == "mscorlib" || name == "System" || name.StartsWith("System.") || name.StartsWith("Microsoft.") ||
                name.StartsWith("Mono.") || name.StartsWith("MonoDevelop.");
        }

        /// <summary>
        /// All types.
        /// </summary>
        public static Enumerator Types { get { return new Enumerator(assembliesToScan); } }

        /// <summary>
        /// Enumerator for the type list. Can be used to simply enumerate all types in a <see cref="TypeList"/>.
        /// </summary>
        [XmlType("TypeListEnumerator")]
        public struct Enumerator : IEnumerator<Type>
        {
            private readonly Assembly[] assemblies;
            private Type[] types;
            private int assemblyIndex;
            private int typeIndex;
            private Type current;

            /// <summary>
            /// Constructs a new enumerator for the given set of assemblies.
            /// </summary>
            /// <param name="loadedAssemblies">Assemblies to enumerate types of.</param>
            public Enumerator(params Assembly[] loadedAssemblies)
            {
                assemblies = loadedAssemblies;
                types = null;
                assemblyIndex = 0;
                typeIndex = 0;
                current = null;

                // initiate first enumerator state
                GetCurrentTypes();
            }

            /// <summary>
            /// Moves to next type.
            /// </summary>
            /// <returns>True if has type, otherwise false.</returns>
            public bool MoveNext()
            {
                // Null types mean all assemblies are exhausted.
                if (types == null) return false;

                while(typeIndex < types.Length)
                {
                    // Entries can be null when ReflectionTypeLoadException returned only partially
                    // loaded types.
                    if (types[typeIndex] != null)
                    {
                        current = types[typeIndex];

                        ++typeIndex;

                        return true;
                    }

                    ++typeIndex;
                }

                // check next assembly
                ++assemblyIndex;

                // update properties
                GetCurrentTypes();

                // recursivell iterate all assemlbies
                return MoveNext();
            }

            /// <summary>
            /// Resets enumerator.
            /// </summary>
            public void Reset()
            {
                types = null;
                assemblyIndex = 0;
                typeIndex = 0;
                current = null;

                // initiate first enumerator state
                GetCurrentTypes();
            }

            private void GetCurrentTypes()
            {
                types = null;
                typeIndex = 0;

                while (assemblyIndex < assemblies.Length)
                {
                    var assembly = assemblies[assemblyIndex];

                    // Dynamic assemblies do not support GetExportedTypes.
                    if (assembly.IsDynamic)
                        ++assemblyIndex; // go to next automatically (only if types didn't get resolved below)
                    else
                    {
                        // meat is here..
                        GetCurrentTypesFromAssembly(assembly);
                        break;
                    }

                }
            }

            private void GetCurrentTypesFromAssembly(Assembly assembly)
            {
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // loader assemblies can throw this
                    types = e.Types;
                }
            }

            /// <summary>
            /// Current type in enumeration.
            /// </summary>
            public Type Current { get { return current; } }

            object IEnumerator.Current { get { return current; } }

            /// <summary>
            /// No-op deallocation method.
            /// </summary>
            public void Dispose() { }

            /// <summary>
            /// Same instance.
            /// </summary>
            public Enumerator GetEnumerator()
            {
                // Returns a copy of the struct, so enumerating it does not advance this one.
                return this;
            }
        }

        /// <summary>
        /// This class is used to store a set of type data.
        /// </summary>
        public class TypeCache
        {
            /// <summary>
            /// Appended to only; the same type can be added twice if an assembly is scanned twice.
            /// </summary>
            private readonly List<Type> Types = new List<Type>();
            
            /// <summary>
            /// Readonly collection of types.
            /// </summary>
            public readonly ReadOnlyCollection<Type> Readonly;

            internal Action<ReadOnlyCollection<Type>> TypesChangedInternal;

            /// <summary>
            /// Triggerred when types were changed.
            /// </summary>
            public Action<ReadOnlyCollection<Type>> TypesChanged; 

            /// <summary>
            /// Constructs a type cache for using closed TypeList information.
            /// </summary>
            /// <param name="match">A match method to resolve types with, which is basically a type test.</param>
            public TypeCache(Predicate<Type> match)
            {
                Readonly = new ReadOnlyCollection<Type>(Types);

                // Registering also scans existing types, so Readonly is filled before the
                // constructor returns.
                TypeList.AddTypesLoadedHandler(typeList => Cache(typeList, match));
            }

            private void Cache(Enumerator typeList, Predicate<Type> match)
            {
                bool changed = false;

                foreach (var type in typeList)
                    if (match(type))
                    {
                        Types.Add(type);
                        changed = true;
                    }

                if (changed)
                {
                    // Subscribers receive the whole list, not just the types added this time.
                    if (TypesChangedInternal != null) TypesChangedInternal(Readonly);
                    if (TypesChanged != null) TypesChanged(Readonly);
                }
            }
        }

        /// <summary>
        /// Stores a collection of types implementing a certain base type. Without an instance, a closed
        /// type can be used as a modularity filtering for createable types.
        /// </summary>
        /// <typeparam name="TClass">Closed information of type list. Base class the types should derive from.</typeparam>
        public static class SubClassOf<TClass> where TClass : class
        {
            /// <summary>
            /// Type cache for types derived from the class specified via template parameter.
            /// </summary>
            public static readonly TypeCache Types = new TypeList.TypeCache(type => type.IsSubclassOf(typeof(TClass)));
        }

        /// <summary>
        /// Stores a collection of types implementing a certain base type. Without an instance, a closed
        /// type can be used as a modularity filtering for createable types.
        /// </summary>
        /// <typeparam name="TAttribute">Closed information of type list. Base class the types should derive from.</typeparam>
        public static class HasCustomAttribute<TAttribute> where TAttribute : Attribute
        {
            /// <summary>
            /// Type cache for types derived from the class specified via template parameter.
            /// </summary>
            public static readonly TypeCache Types = new TypeCache(type =>
            {
                Attribute[] attributes = Attribute.GetCustomAttributes(type, typeof(TAttribute));

                return attributes != null && attributes.Length > 0;
            });
        }

        /// <summary>
        /// Stores a collection of types implementing a certain interface type. Without an instance, a closed
        /// type can be used as a modularity filtering for createable types.
        /// </summary>
        /// <typeparam name="TInterface">Closed information of type list. Base class the types should derive from.</typeparam>
        public static class ImplementsInterface<TInterface> 
        {
            /// <summary>
            /// Type cache for types derived from the class specified via template parameter.
            /// </summary>
            public static readonly TypeCache Types;

            static ImplementsInterface() 
            {
                Type interfaceType = typeof(TInterface);

                // Throws from the static constructor, so first use surfaces as
                // TypeInitializationException.
                Throw.Argument.If(!interfaceType.IsInterface, "Type parameter must be an interface type!", "TInterface");

                Types = new TypeCache(type =>
                {
                    Type[] interfaces = type.GetInterfaces();

                    return interfaces != null && interfaces.Find(interfaceType);
                });
            }
        }
    }
}
