using Microsoft.Xna.Framework;
using SolvaRel.Utility;


namespace SolvaRel.Graphics
{
    /// <summary>
    /// Represents properties of a GraphicComponent.
    /// </summary>
    public class Instance
    {
        /// <summary>
        /// Default Position.
        /// </summary>
        public static readonly Wrapper<Vector2> DefaultPosition = Wrapper<Vector2>.Instance.Value;
        /// <summary>
        /// Default Rotation.
        /// </summary>
        public static readonly Wrapper<float> DefaultRotation = Wrapper<float>.Instance.Value;
        /// <summary>
        /// Default Scale.
        /// </summary>
        public static readonly Wrapper<Vector2> DefaultScale = Wrapper.Wrap(Vector2.One);


        /// <summary>
        /// Empty Instance.
        /// </summary>
        public static readonly Instance Empty = new Instance();


        #region Constructors

        /// <summary>
        /// Initializes a new instance of Instance.
        /// </summary>
        public Instance()
          : this(position: DefaultPosition)
        {
        }

        /// <summary>
        /// Initializes a new instance of Instance.
        /// </summary>
        /// <param name="position">The initial Position.</param>
        public Instance(Wrapper<Vector2> position)
          : this(position, rotation: DefaultRotation)
        {
        }

        /// <summary>
        /// Initializes a new instance of Instance.
        /// </summary>
        /// <param name="position">The initial Position.</param>
        /// <param name="rotation">The initial Rotation.</param>
        public Instance(Wrapper<Vector2> position, Wrapper<float> rotation)
          : this(position, rotation, scale: DefaultScale)
        {
        }

        /// <summary>
        /// Initializes a new instance of Instance.
        /// </summary>
        /// <param name="position">The initial Position.</param>
        /// <param name="rotation">The initial Rotation.</param>
        /// <param name="scale">The initial Scale.</param>
        public Instance(Wrapper<Vector2> position, Wrapper<float> rotation, Wrapper<Vector2> scale)
          : this(position, rotation, scale, Color.White)
        {
        }

        /// <summary>
        /// Initializes a new instance of Instance.
        /// </summary>
        /// <param name="position">The initial Position.</param>
        /// <param name="rotation">The initial Rotation.</param>
        /// <param name="scale">The initial Scale.</param>
        /// <param name="color">The initial Color.</param>
        /// <param name="flip">The initial Flip.</param>
        /// <param name="depth">The initial Depth.</param>
        /// <param name="frameOffset">The initial FrameOffset.</param>
        public Instance(Wrapper<Vector2> position, Wrapper<float> rotation, Wrapper<Vector2> scale, Color color, Flip flip = Flip.None, float depth = 0.0f, int frameOffset = 0)
        {
            // The wrappers are stored by reference, not copied. Instances built from the defaults
            // therefore share DefaultPosition, DefaultRotation and DefaultScale, so changing the
            // wrapped value through one of them changes it for all of them and for Empty.
            this.Position = position;
            this.Rotation = rotation;
            this.Scale = scale;
            this.Color = color;
            this.Flip = flip;
            // Depth is passed on as the sorting depth, and the default is 0.
            this.Depth = depth;
            // The frame offset defaults to 0, meaning no shift of the frame.
            this.FrameOffset = frameOffset;
        }
        #endregion


        #region Properties

        /// <summary>
        /// The offset (defined in sprite local coordinates). Same reference will always be returned.
        /// </summary>
        public Wrapper<Vector2> Position
        {
            get
            {
                return this.position;
            }
            set
            {
                // Null is rejected so that drawing code can read Position without checking for
                // null.
                Throw.ArgumentNull.IsNull(value, "Position");

                this.position = value;
            }
        }

        /// <summary>
        /// The rotation angle in radians. Same reference will always be returned.
        /// </summary>
        public Wrapper<float> Rotation
        {
            get
            {
                return this.rotation;
            }
            set
            {
                // Null is rejected, just as for Position, so that Rotation can always be read.
                Throw.ArgumentNull.IsNull(value, "Rotation");

                this.rotation = value;
            }
        }

        /// <summary>
        /// The scale vector. Same reference will always be returned.
        /// </summary>
        public Wrapper<Vector2> Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                // Null is rejected. The default scale wraps Vector2.One, so an unscaled instance
                // draws at its natural size.
                Throw.ArgumentNull.IsNull(value, "Scale");

                this.scale = value;
            }
        }

        /// <summary>
        /// The color mask.
        /// </summary>
        public Color Color
        {
            get;
            set;
        }

        /// <summary>
        /// The flip in the texture axes.
        /// </summary>
        public Flip Flip
        {
            get;
            set;
        }

        /// <summary>
        /// The sorting depth.
        /// </summary>
        public float Depth
        {
            get;
            set;
        }

        /// <summary>
        /// The offset of the frame.
        /// </summary>
        public int FrameOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Field for Position.
        /// </summary>
        private Wrapper<Vector2> position;

        /// <summary>
        /// Field for Rotation.
        /// </summary>
        private Wrapper<float> rotation;

        /// <summary>
        /// Field for Scale.
        /// </summary>
        private Wrapper<Vector2> scale;

        #endregion
    }
}
