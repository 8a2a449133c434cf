using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace SolvaRel.Assets
{
    /// <summary>
    ///   <c>Exception</c> encapsulating an exception caused when loading an asset.
    /// </summary>
    [Serializable]
    public class AssetLoadException : Exception
    {
        /// <summary>
        ///   Construct an asset-load <c>Exception</c> from the given parameters.
        /// </summary>
        public AssetLoadException(string assetName, Type loadType, Exception innerException)
            : base(innerException.Message, innerException)
        {
            // innerException must be non-null, since its Message is read in the base call. The
            // outer message is therefore always the same as the inner one.
            AssetName = assetName;
            LoadType = loadType;
        }

        /// <summary>
        ///   Constructs an asset-load <c>Exception</c> with the given <c>SerializationInfo</c> and the
        ///   <c>StreamingContext</c>.
        /// </summary>
        protected AssetLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // These keys must match the ones GetObjectData writes. A value written under
                // another name would fail to load here.
                AssetName = info.GetString("AssetName");
                LoadType = info.GetValue("LoadType", typeof(Type)) as Type;
            }
        }

        /// <summary>
        ///   Get the object data.
        /// </summary>
        public override void  GetObjectData(SerializationInfo info, StreamingContext context)
        {
 	        // Base exception data is written first, then the asset name and type under their own
 	        // keys.
 	        base.GetObjectData(info, context);
            if (info != null)
            {
                info.AddValue("AssetName", AssetName);
                info.AddValue("LoadType", LoadType);
            }
        }

        /// <summary>
        ///   Factory method that construct an asset load exception using the given configuration.
        /// </summary>
        public static AssetLoadException Create<TLoadType>(string assetName, Exception innerException) where TLoadType : class
        {
            // The load type comes from the generic argument, which is limited to reference types.
            return new AssetLoadException(assetName, typeof(TLoadType), innerException);
        }

        /// <summary>
        ///   Name of the asset (taken from content-manager).
        /// </summary>
        public string AssetName { get; private set; }


        /// <summary>
        ///   Type of the asset (given by generic type-parameter).
        /// </summary>
        public Type LoadType { get; private set; }
    }
}
