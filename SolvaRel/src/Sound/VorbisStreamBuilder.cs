using System;
using System.IO;
using NVorbis;
using SolvaRel.Utility;

namespace SolvaRel.Sound
{
    /// <summary>
    /// Builds a <see cref="VorbisStream"/> for each instance of a streamed <see cref="SoundWave"/>.
    /// </summary>
    public class VorbisStreamBuilder : DisposableResource
    {
        private readonly byte[] data;
        private readonly Stream stream;

        /// <summary>
        /// With copyToMemory the encoded data is read into memory here, so the stream may be closed
        /// afterwards, and every built stream reads its own copy. Without it the builder keeps the
        /// stream, which must stay open while the wave is in use, and disposes it with itself.
        /// </summary>
        public VorbisStreamBuilder(Stream stream, bool copyToMemory)
        {
            Throw.ArgumentNull.IsNull(stream, "stream");

            if (copyToMemory)
            {
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    data = memoryStream.ToArray();
                }
            }
            else
            {
                this.stream = stream;
            }

            StreamSampleSize = VorbisStream.DefaultSampleSize;
        }

        /// <summary>
        /// Length of sound decoded into one buffer of the built streams.
        /// </summary>
        public TimeSpan StreamSampleSize { get; set; }

        /// <summary>
        /// Without a copy the built streams share the kept stream, each reader starting from its
        /// beginning.
        /// </summary>
        public VorbisStream Build()
        {
            if (data == null)
            {
                stream.Position = 0;
            }

            var reader = (data != null)
                ? new VorbisReader(new MemoryStream(data, false), true)
                : new VorbisReader(stream, false);

            return new VorbisStream(reader, StreamSampleSize);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && stream != null)
            {
                stream.Dispose();
            }
        }
    }
}
