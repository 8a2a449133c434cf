/*
 * Plain data holding a shake's length in seconds, maximum distance and frequency.
 */
namespace Overburdened.Components
{
	public struct ShakeProperties
	{
		public float Seconds;
		public float MaxDistance;
		public float Frequency;
	}
}
