using System;

namespace SolvaRel.Utility
{
    /// <summary>
    ///   Provides wrapping of <c>struct</c>-types to provide *by reference* mutating facade around proxies.
    /// </summary>
    public class Wrapper<T> : IWrapper
    {
        /// <summary>
        /// Lazy with no factory builds the wrapper with the parameterless constructor, so it starts
        /// at default(T). There is one shared instance per closed T, so a change to its Value is
        /// seen by every holder.
        /// </summary>
        static Lazy<Wrapper<T>> instance = new Lazy<Wrapper<T>>();

        /// <summary>
        ///   Static lazy instance preferred for memory efficiency purposes.
        /// </summary>
        public static Lazy<Wrapper<T>> Instance
        {
            get { return instance; }
        }

        /// <summary>
        ///   Constructs the *unwrapped* <c>Wrapper</c> using the *default-value*.
        /// </summary>
        public Wrapper()
            : this(default(T))
        {
        }

        /// <summary>
        ///   Constructs the <c>Wrapper</c> using the given value.
        /// </summary>
        public Wrapper(T value)
        {
            Value = value;
        }

        /// <summary>
        ///   Implicit conversion to the wrapped type.
        /// </summary>
        public static implicit operator T(Wrapper<T> wrapper)
        {
            // The wrapper must be non-null. The wrapped value is returned, which for a struct is a
            // copy.
            return wrapper.Value;
        }

        /// <summary>
        ///   Property of the wrapped value.
        /// </summary>
        object IWrapper.Value
        {
            get
            {
                // Value types are boxed on every read.
                return Value;
            }
            set
            {
                // A value of another type throws InvalidCastException, and null throws when T is a
                // value type.
                Value = (T)value;
            }
        }

        /// <summary>
        ///   Property of the type-safe wrapped value.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    ///   Extension methods proiding wrapping of values.
    /// </summary>
    public static class Wrapper
    {
        /// <summary>
        ///   Wraps the given instance with a <c>Wrapper`1</c>-type.
        /// </summary>
        public static Wrapper<T> Wrap<T>(this T value)
        {
            // Always a new wrapper, never the shared Instance.
            return new Wrapper<T>(value);
        }
    }
}
