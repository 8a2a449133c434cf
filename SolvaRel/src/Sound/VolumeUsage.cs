#region Using Directives
using System;
#endregion

namespace SolvaRel.Sound
{
    /// <summary>
    /// Describes how multiple volumes are to be combined, e.g. in <see cref="AudioCategory"/>.
    /// </summary>
    public enum VolumeUsage
    {
        /// <summary>
        /// Volume should be ignored, i.e. another volume-affecting entity should have priority over its volume.
        /// </summary>
		None,

        /// <summary>
        /// The alternate volume should have priority, i.e. volume going through here will be ignored.
        /// </summary>
		Favor,

        /// <summary>
        /// The minimum of both volumes should be used, i.e. if e.g. this volume is 0.8 and the other (global) volume is 0.5,
        /// combined volume will be 0.5.
        /// </summary>
		Maximum,

        /// <summary>
        /// Volumes should be multiplied, i.e. if e.g. this volume is 0.8 and the other (global) volume is 0.5, combined 
        /// volume will be 0.4.
        /// </summary>
		Multiplier
	}

    /// <summary>
    /// Convenience extension methods for VolumeUsage/.
    /// </summary>
    public static class VolumeUsageExtension
    {
        /// <summary>
        /// Combines a volume using the specified VolumeUsage enum with another volume.
        /// </summary>
        /// <param name="volumeUsage">Volume usage to use to combine the volumes.</param>
        /// <param name="main">Main volume (usually the one which is combined, will be set to result).</param>
        /// <param name="other">Other volume.</param>
        /// <returns>The combined volume level.</returns>
        public static float CombineVolumeLevels(this VolumeUsage volumeUsage, float main, float other) 
        {
		    switch(volumeUsage) 
		    {
		        case VolumeUsage.None:
		            // None keeps this volume and ignores the other one.
		            return main;

		        case VolumeUsage.Favor:
		            return other;

		        // Despite the name Maximum, this takes the lower of the two, e.g. 0.8 and 0.5 give
		        // 0.5.
		        case VolumeUsage.Maximum:
		            return Math.Min(main, other);

		        // e.g. 0.8 * 0.5 = 0.4. Inputs in the range 0 to 1 keep the result in that range.
		        case VolumeUsage.Multiplier:
		            return main * other;
		            
		        default:
		            // Reached only by a value cast from an integer outside the declared members.
		            throw new ArgumentException("Invalid volume usage value!", "volumeUsage");
		    }
		}
	}
}
