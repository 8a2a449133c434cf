namespace SolvaRel.Sound
{
    /// <summary>
    /// Helpers for decoded Vorbis data.
    /// </summary>
    public static class VorbisExtension
    {
        /// <summary>
        /// Converts the first samples of the decoded floats (-1 to 1) into 16-bit little-endian
        /// PCM, two bytes a sample, e.g. 0.5 becomes 16383. Values outside the range are clipped.
        /// </summary>
        public static void VorbisToPCM(int samples, float[] src, byte[] dst)
        {
            for (int i = 0; i < samples; i++)
            {
                var value = (short)(Microsoft.Xna.Framework.MathHelper.Clamp(src[i], -1f, 1f) * short.MaxValue);

                dst[i * 2] = (byte)value;
                dst[i * 2 + 1] = (byte)(value >> 8);
            }
        }
    }
}
