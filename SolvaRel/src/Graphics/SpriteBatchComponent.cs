using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    /// <summary>
    ///   <c>DrawableComponent</c> enabling dual-hierarchical <c>Begin</c> - <c>End</c> operation.
    /// </summary>
    public class SpriteBatchComponent : DrawableComponent, IBatchDrawer
    {
        /// <summary>
        /// In Deferred mode, sprites are drawn in submission order when End flushes the batch.
        /// </summary>
        public const SpriteSortMode DefaultSpriteSortMode = SpriteSortMode.Deferred;

        /// <summary>
        ///   Prefetched default name used for instances.
        /// </summary>
        public const string DefaultName = "SpriteBatch";
        
        private SpriteBatch spriteBatch;
        private Component drawableComponent;
        private Wrapper<Matrix> transformMatrix;

        /// <summary>
        ///   <c>SpriteSortMode</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public SpriteSortMode SpriteSortMode { get; set; }

        /// <summary>
        ///   <c>BlendState</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public BlendState BlendState { get; set; }

        /// <summary>
        ///   <c>SamplerState</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public SamplerState SamplerState { get; set; }

        /// <summary>
        ///   <c>DepthStencilState</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public DepthStencilState DepthStencilState { get; set; }

        /// <summary>
        ///   <c>RasterizerState</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public RasterizerState RasterizerState { get; set; }

        /// <summary>
        ///   <c>Effect</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public Effect Effect { get; set; }

        /// <summary>
        ///   <c>Wrapper</c> for a <c>Matrix</c> used by the <c>SpriteBatch</c> on call to Begin.
        /// </summary>
        public Wrapper<Matrix> TransformMatrix
        {
            get { return transformMatrix; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "TransformMatrix");
                transformMatrix = value;
            }
        }

        /// <summary>
        ///   Property of the SpriteBatch attached
        /// </summary>
        [XmlIgnore]
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
            // NonNullable.Set keeps the SpriteBatch from being replaced with null.
            set { NonNullable.Set(ref spriteBatch, value); }
        }

        /// <summary>
        ///   Child <c>DrawableComponent</c> invoked in-between a *Begin* - *End* pair.
        /// </summary>
        public Component DrawableComponent
        {
            get { return drawableComponent; }
            set
            {
                // Only components whose Drawable flag is set are accepted.
                Throw.Argument.If(!value.Drawable, "Component must be drawable!", "DrawableComponent");
                drawableComponent = value;
            }
        }

        /// <summary>
        ///   Whether or not a *Begin* - *End* pair is in progress.
        /// </summary>
        public bool InBeginEndPair { get; private set; }

        /// <summary>
        ///   Static type initializer.
        /// </summary>
        static SpriteBatchComponent()
        {
            // Every component built through the constructor shares this one wrapper. Changing its
            // Value changes the transform of all of them, so assign a new wrapper to give one
            // component its own matrix.
            Wrapper<Matrix>.Instance.Value.Value = Matrix.Identity;
        }

        /// <summary>
        ///   Constructs a <c>SpriteBatchlComponent</c> using the given drawable-component.
        /// </summary>
        public SpriteBatchComponent(Component drawableComponent)
            : this(Game.Instance.Services.GetService<SpriteBatch>(), drawableComponent)
        {
        }

        /// <summary>
        ///   Constructs a <c>SpriteBatchlComponent</c> using the given drawable-component and sprite-batch service.
        /// </summary>
        public SpriteBatchComponent(SpriteBatch spriteBatch, Component drawableComponent)
        {
            SpriteBatch = spriteBatch;
            DrawableComponent = drawableComponent;
            SpriteSortMode = DefaultSpriteSortMode;
            // The shared wrapper is stored directly as the same object, not a copy, and bypasses
            // the null check.
            transformMatrix = Wrapper<Matrix>.Instance.Value;
            Name = DefaultName;
        }

        /// <summary>
        ///   Runs the draw-logic of the drawable-component and other logics related to sprite-batching.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The child draws between Begin and End, so its sprites go into this batch. If it
            // calls Begin on this component again, that call throws.
            Begin();
            DrawableComponent.Draw(gameTime);
            End();
        }

        /// <summary>
        ///   Traverses the drawable-component chain.
        /// </summary>
        protected override Component TraverseChildren<T>(
            HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            return DrawableComponent.Traverse(traverseFunction, argument, depth);
        }

        /// <summary>
        ///   Called for starting a sprite-batch that contains list of draw-commands.
        /// </summary>
        public void Begin()
        {
            // The flag allows only one open Begin per component at a time.
            Throw.InvalidOperation.If(InBeginEndPair, "Begin already called!");
            InBeginEndPair = true;
            // TransformMatrix converts implicitly to the wrapped Matrix, read at the moment Begin
            // is called.
            SpriteBatch.Begin(
                SpriteSortMode, BlendState, SamplerState, DepthStencilState, RasterizerState, Effect,
                TransformMatrix);
        }

        /// <summary>
        ///   Called for flushing a sprite-batch onto the graphics-device.
        /// </summary>
        public void End()
        {
            // End without a matching Begin throws before the SpriteBatch is touched.
            Throw.InvalidOperation.If(!InBeginEndPair, "Begin must be called before End!");
            InBeginEndPair = false;
            SpriteBatch.End();
        }
    }
}
