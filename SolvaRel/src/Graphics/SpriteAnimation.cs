using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using SolvaRel.Graphics.Loaders;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Graphics
{
    /// <summary>
    /// Frames of a sprite sheet shown one after another, each for <see cref="FrameTime"/>. A sheet
    /// holds it in its AnimationTable as
    /// <code>
    /// &lt;SpriteAnimation framesPerSec="8" loop="false"&gt;
    ///   &lt;Frame&gt;Walk0&lt;/Frame&gt;                  (a key of a SpriteTable read before this table)
    ///   &lt;Sprite&gt;&lt;Source&gt;…&lt;/Source&gt;&lt;/Sprite&gt;   (or a sprite of its own, the sheet's defaults applied)
    ///   &lt;Next name="Idle" frame="0"/&gt;         (optional, followed when a non-looping animation ends)
    /// &lt;/SpriteAnimation&gt;
    /// </code>
    /// </summary>
    public class SpriteAnimation
    {
        /// <summary>
        /// The animation and its frame to go on with.
        /// </summary>
        public struct Jump
        {
            public string Name;
            public int Frame;

            public Jump(string name, int frame)
            {
                Name = name;
                Frame = frame;
            }
        }

        /// <summary>
        /// Starts with no frames, looping, and a frame time that never ends.
        /// </summary>
        public SpriteAnimation()
        {
            Frames = new List<Sprite>();
            FrameTime = TimeSpan.MaxValue;
            Loop = true;
        }

        public List<Sprite> Frames { get; private set; }

        public TimeSpan FrameTime { get; set; }

        public bool Loop { get; set; }

        public Jump? Next { get; set; }

        public int FrameCount
        {
            get { return Frames.Count; }
        }

        public int LastFrameIndex
        {
            get { return Frames.Count - 1; }
        }

        /// <summary>
        /// The index wraps around, so a looping animation can count its frames on without end,
        /// e.g. frame 5 of 4 frames is frame 1.
        /// </summary>
        public Sprite this[int index]
        {
            get { return Frames[index % Frames.Count]; }
        }

        /// <summary>
        /// Time from the given frame to the end of the last one; a frame past the end counts as
        /// the last, as AnimatedSpriteComponent starts it there.
        /// </summary>
        public TimeSpan CalculateDuration(int startingFrame)
        {
            return TimeSpan.FromTicks(FrameTime.Ticks * (FrameCount - Math.Min(startingFrame, LastFrameIndex)));
        }

        /// <summary>
        /// Reads the whole SpriteAnimation element, its end tag included.
        /// </summary>
        internal void ReadXmlInternal(XmlReader reader, ref SpriteSheetAssetLoader.SpriteSheetContext context)
        {
            FrameTime = TimeSpan.FromSeconds(1 / float.Parse(reader.GetRequiredAttribute("framesPerSec"), CultureInfo.InvariantCulture));
            Loop = reader.GetAttributeConverted("loop", true);

            if (reader.ReadNonEmptyStartElement())
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "Frame":
                            Frames.Add(context.Instance.SpriteTable[reader.ReadElementContentAsString()]);
                            break;

                        case "Sprite":
                            var sprite = reader.ReadElement<Sprite>();
                            context.Properties.Apply(sprite);
                            Frames.Add(sprite);
                            break;

                        case "Next":
                            Next = new Jump(reader.GetRequiredAttribute("name"), reader.GetAttributeConverted("frame", 0));
                            reader.Skip();
                            break;

                        default:
                            reader.ThrowInvalidNodeFoundException();
                            break;
                    }
                }

                reader.ReadEndElement();
            }
        }
    }
}
