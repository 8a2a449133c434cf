/*
 * Base for disposable objects. The public Dispose calls the subclass's Dispose(true) at most once,
 * marks the object disposed and suppresses finalization. If that never happens, the finalizer
 * calls Dispose(false) instead. Subclasses call ThrowOnDisposed to guard their members after
 * disposal.
 */
using System;
using System.Xml.Serialization;

namespace SolvaRel.Utility
{
    public abstract class DisposableResource : IDisposable
    {
        protected abstract void Dispose( bool disposing );

        ~DisposableResource()
        {
            if(!IsDisposed)
            {
                Dispose( false );
            }
        }

        protected void ThrowOnDisposed( string message = "" )
        {
            Throw.ObjectDisposed.If( IsDisposed, message );
        }

        public static void Dispose<T>( ref T resource ) where T : class, IDisposable
        {
            resource.Dispose();
            // Clears the caller's variable after disposing it; passing a null resource throws
            // before this line is reached.
            resource = null;
        }

        public void Dispose()
        {
            if(!IsDisposed)
            {
                Dispose( true );
                IsDisposed = true;
                GC.SuppressFinalize( this );
            }
        }

        public static bool IsDisposedPredicate<T>( T disposableResource ) where T : DisposableResource
        {
            return disposableResource.IsDisposed;
        }

        [XmlIgnore]
        public bool IsDisposed { get; private set; }
    }
}
