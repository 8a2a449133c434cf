#region Dependencies

using Microsoft.Xna.Framework;

#endregion Dependencies

namespace SolvaRel.Utility
{
    /// <summary>
    /// Extension methods to <see cref="GameServiceContainer"/>.
    /// </summary>
    public static class ServicesExtension
    {
        /// <summary>
        /// Adds a service to the instance.
        /// </summary>
        /// <typeparam name="T">The type of service to add.</typeparam>
        /// <param name="services">Service container.</param>
        /// <param name="provider">The service provider to be added.</param>
        public static void AddService<T>(this GameServiceContainer services, T provider) where T : class
        {
            // T picks the key, so a provider passed as a base type registers under that base type.
            services.AddService(typeof(T), provider);
        }

        /// <summary>
        /// Gets a service of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of service to get.</typeparam>
        /// <param name="services">Service container.</param>
        public static T GetService<T>(this GameServiceContainer services) where T : class
        {
            // Returns null when missing or when the stored object is not a T.
            return services.GetService(typeof(T)) as T;
        }

        /// <summary>
        /// Removes a service from the instance. If the service hasn't been added, this operation has no effect.
        /// </summary>
        /// <typeparam name="T">The type of service to delete.</typeparam>
        /// <param name="services">Service container.</param>
        public static void RemoveService<T>(this GameServiceContainer services) where T : class
        {
            services.RemoveService(typeof(T));
        }
    }
}
