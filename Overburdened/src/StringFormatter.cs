/*
 * A write-only IFormatter that stores an object as the UTF-8 bytes of its ToString() text.
 * Deserialize and the surrogate, binder and context properties all throw NotSupportedException.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Text;

namespace Overburdened
{
    public class StringFormatter : IFormatter
    {
        public object Deserialize(Stream serializationStream)
        {
            throw new NotSupportedException();
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            if (serializationStream.CanWrite)
            {
                // GetBytes adds no byte-order mark, and a non-writable stream is skipped without
                // an error.
                var data = Encoding.UTF8.GetBytes(graph.ToString());
                serializationStream.Write(data, 0, data.Length);
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public SerializationBinder Binder
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public StreamingContext Context
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
