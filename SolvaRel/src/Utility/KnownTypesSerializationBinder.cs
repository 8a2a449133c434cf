using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace SolvaRel.Utility
{
    /// <summary>
    ///   <c>SerializationBinder</c> that lets a binary formatter build only the types of the given assemblies, enums,
    ///   primitive values, strings, and the lists, dictionaries and nullables of such types. Any other type a stream
    ///   names throws, so a changed file can't make the formatter create it.
    /// </summary>
    public class KnownTypesSerializationBinder : SerializationBinder
    {
        private static readonly HashSet<Type> GenericDefinitions = new HashSet<Type>(
            new[] { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Nullable<>) }.Concat(
                // The default comparers a dictionary writes along with its entries.
                new[] { "Generic", "Object", "Enum" }.Select(name => typeof(object).Assembly.GetType("System.Collections.Generic." + name + "EqualityComparer`1", true))));

        private readonly Assembly[] assemblies;

        public KnownTypesSerializationBinder(params Assembly[] assemblies)
        {
            this.assemblies = assemblies;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsKnown(type))
            {
                throw new SerializationException(string.Format("The data may not hold the type {0}.", type));
            }
            return type;
        }

        private bool IsKnown(Type type)
        {
            if (type.IsArray)
            {
                return IsKnown(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                return (IsOwn(type) || GenericDefinitions.Contains(type.GetGenericTypeDefinition())) && type.GetGenericArguments().All(IsKnown);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || IsOwn(type);
        }

        /// <summary>
        ///   The core library's other types are never taken as the data's own, even when its assembly is given.
        /// </summary>
        private bool IsOwn(Type type)
        {
            return type.Assembly != typeof(object).Assembly && assemblies.Contains(type.Assembly);
        }
    }
}
