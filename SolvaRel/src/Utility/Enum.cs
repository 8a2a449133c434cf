using System;

using PreSufFixedNames = System.Collections.Generic.Dictionary<
    SolvaRel.Utility.Pair<string, string>,
    System.Collections.ObjectModel.ReadOnlyCollection<string>>;

using MappedNames = System.Collections.Generic.Dictionary<long, string>;

using System.Linq;

using System.Linq.Expressions;

using System.Collections.ObjectModel;

using System.Reflection;

namespace SolvaRel.Utility
{
    public static class Enum<TEnum> where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        private static readonly Type type;
        private static ReadOnlyCollection<TEnum> values = null;
        private static ReadOnlyCollection<string> names = null;
        private static MappedNames mappedNames = null;
        private static PreSufFixedNames preSufFixedNames = null;

        /// <summary>
        /// Lazily used to convert longs to <typeparamref name="TEnum"/>
        /// Uses <see cref="Expression.Convert(Expression, Type)" />
        /// </summary>
        public static readonly Lazy<Func<long, TEnum>> Convert;

        /// <summary>
        /// Lazily used to convert longs to <typeparamref name="TEnum"/>
        /// Uses <see cref="Expression.ConvertChecked(Expression, Type)" />
        /// </summary>
        public static readonly Lazy<Func<long, TEnum>> ConvertChecked;

        /// <summary>
        /// Used to convert <typeparamref name="TEnum"/> to long
        /// </summary>
        public static readonly Func<TEnum, long> ToInt64;

        static Enum()
        {
            type = typeof(TEnum);
            // Checked once per enum type; the generic constraints cannot restrict TEnum to enums.
            Throw.Argument.If(!type.IsEnum, "Type parameter must be an enumerated type!", "T");

            // Compiling an expression is costly, so Convert is only built on first use.
            Convert = new Lazy<Func<long, TEnum>>(() =>
            {
                var param = Expression.Parameter(typeof(long));
                var func = Expression.Lambda<Func<long, TEnum>>(Expression.Convert(param, typeof(TEnum)), param);
                return func.Compile();
            });

            // Checked version throws OverflowException when the long does not fit the enum's
            // underlying type.
            ConvertChecked = new Lazy<Func<long, TEnum>>(() =>
            {
                var param = Expression.Parameter(typeof(long));
                var func = Expression.Lambda<Func<long, TEnum>>(Expression.ConvertChecked(param, typeof(TEnum)), param);
                return func.Compile();
            });

            var paramEnum = Expression.Parameter(typeof(TEnum));
            // Converts without boxing, so any underlying type can be used as a long dictionary
            // key.
            var toInt64 = Expression.Lambda<Func<TEnum, long>>(Expression.Convert(paramEnum, typeof(long)), paramEnum);
            ToInt64 = toInt64.Compile();

            preSufFixedNames = new PreSufFixedNames();
        }

        /// <summary>
        /// Returns a collection of the <typeparamref name="TEnum"/>'s underlying values.
        /// </summary>
        public static ReadOnlyCollection<TEnum> GetValues()
        {
            // Cached on first call; the static fields are filled without locking, so concurrent
            // first calls may each build a copy.
            return values ?? (values = Array.AsReadOnly(System.Enum.GetValues(type) as TEnum[]));
        }

        /// <summary>
        /// Returns a collection of the <typeparamref name="TEnum"/>'s underlying names as strings.
        /// </summary>
        public static ReadOnlyCollection<string> GetNames()
        {
            // Same order as GetValues, which ParseName relies on to map a name index to a value.
            return names ?? (names = Array.AsReadOnly(System.Enum.GetNames(type)));
        }

        /// <summary>
        /// Returns a collection of the <typeparamref name="TEnum"/>'s underlying names as strings getting a prefix and suffix appended
        /// </summary>
        public static ReadOnlyCollection<string> GetNames(string prefix, string suffix)
        {
            // Results are cached per prefix and suffix pair, so repeated calls return the same
            // collection.
            ReadOnlyCollection<string> preSufFix = null;
            var pair = new Pair<string, string>(prefix, suffix);
            if (!preSufFixedNames.TryGetValue(pair, out preSufFix))
            {
                preSufFix = PreSufFixNames(ref pair);
                preSufFixedNames[pair] = preSufFix;
            }
            return preSufFix;
        }

        private static ReadOnlyCollection<string> PreSufFixNames(ref Pair<string, string> preSufFix)
        {
            ReadOnlyCollection<string> namesReference = GetNames();
            string[] namesCopy = new string[namesReference.Count];
            for (int i = 0; i < namesReference.Count; i++)
                namesCopy[i] = String.Format("{0}{1}{2}", preSufFix.Item1, namesReference[i], preSufFix.Item2);
            return Array.AsReadOnly(namesCopy);
        }

        public static string GetName(TEnum value)
        {
            // Built lazily; when several names share one value, the last one written wins.
            if (mappedNames == null)
            {
                var allValues = GetValues();
                mappedNames = new MappedNames(allValues.Count);
                foreach (TEnum val in allValues)
                {
                    mappedNames[Enum<TEnum>.ToInt64(val)] = System.Enum.GetName(type, val);
                }
            }
            string name;
            // Returns null when the value has no name, instead of throwing like Enum.GetName
            // formatting would.
            mappedNames.TryGetValue(ToInt64(value), out name);
            return name;
        }

        /// <summary>
        /// Returns a <typeparamref name="TEnum"/> representing the <paramref name="value"/> string
        /// </summary>
        public static TEnum Parse(string value, bool ignoreCase)
        {
            return (TEnum)System.Enum.Parse(type, value, ignoreCase);
        }

        /// <summary>
        /// Returns a <typeparamref name="TEnum"/> representing the <paramref name="value"/> string
        /// </summary>
        public static TEnum Parse(string value)
        {
            return Parse(value, false);
        }

        /// <summary>
        /// Returns the <typeparamref name="TEnum"/> value corresponding to <paramref name="name"/> if <paramref name="name"/> is the
        /// name of one of the named constants defined in <typeparamref name="TEnum"/> enum. An exception is thrown if name is not a valid named constant.
        /// See <see cref="SolvaRel.Utility.Enum.ParseName(System.Type,string,bool)" />
        /// </summary>
        public static TEnum ParseName(string name)
        {
            Throw.ArgumentNull.IsNull(name, "name");
            // Match is exact and case sensitive, unlike Parse with ignoreCase.
            int index = GetNames().IndexOf(name);
            Throw.Argument.If(index < 0, "Name is not one of the named constants defined for the enumeration.", "name");
            return GetValues()[index];
        }

        public static bool IsDefined(object value)
        {
            return System.Enum.IsDefined(type, value);
        }

        public static bool IsDefinedValue(TEnum value)
        {
            return GetValues().IndexOf(value) != -1;
        }

        public static bool IsDefinedValue(long value)
        {
            // Converted unchecked, so a long that overflows the underlying type wraps before the
            // check.
            return IsDefinedValue(Enum<TEnum>.Convert.Value(value));
        }

        public static void SetDefinedValue(ref TEnum variable, TEnum value, string paramName = "value")
        {
            Throw.ArgumentOutOfRange.If(!IsDefinedValue(value), paramName, value, "Invalid enum value!");
            variable = value;
        }
        public static void SetDefinedValue(ref TEnum variable, long value, string paramName = "value")
        {
            // Converted before validation, so wrapped values that happen to land on a defined
            // value are accepted.
            TEnum result = Enum<TEnum>.Convert.Value(value);
            Throw.ArgumentOutOfRange.If(!IsDefinedValue(result), paramName, value, "Invalid enum value!");
            variable = result;
        }

        /// <summary>
        /// Counts names, so aliases that share a value each count once.
        /// </summary>
        public static int Count
        {
            get
            {
                return GetNames().Count;
            }
        }
    }
}
