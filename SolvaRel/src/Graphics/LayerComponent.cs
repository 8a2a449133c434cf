using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Graphics
{
    /// <summary>
    ///   <c>DrawableComponent</c> that simulates a draw-layer.
    /// </summary>
    public class LayerComponent : DrawableComponent
    {
        /// <summary>
        ///   Prefetched default name used for instances.
        /// </summary>
        public const string DefaultName = "Layer";

        /// <summary>
        ///   Default color used for clearing operations.
        /// </summary>
        public static readonly Color DefaultClearColor = Color.RoyalBlue;

        /// <summary>
        /// Never null once set, because the property setter rejects null.
        /// </summary>
        IGraphicsDeviceService graphicsDeviceService;
        Component drawableComponent;

        /// <summary>
        ///   Constructs a <c>LayerComponent</c> from the given parameters.
        /// </summary>
        public LayerComponent(Component drawableComponent, bool autoClear = true, Color? clearColor = null,
            RenderTarget2D renderTarget = null)
            : this(Game.Instance.Services.GetService<IGraphicsDeviceService>(),
                   drawableComponent, autoClear, clearColor, renderTarget)
        {
        }

        /// <summary>
        ///   Constructs a <c>LayerComponent</c> from the given parameters.
        /// </summary>
        public LayerComponent(IGraphicsDeviceService graphicsDeviceService, Component drawableComponent,
            bool autoClear = true, Color? clearColor = null, RenderTarget2D renderTarget = null)
        {
            // The service is assigned first, so a null service fails construction before any other
            // state is stored.
            GraphicsDeviceService = graphicsDeviceService;
            DrawableComponent = drawableComponent;
            RenderTarget = renderTarget;
            AutoClear = autoClear;
            // Color is a struct, so it cannot take a non-default constant as an optional
            // parameter. A nullable is used instead and falls back to DefaultClearColor.
            ClearColor = clearColor ?? DefaultClearColor;
            Name = DefaultName;
        }

        /// <summary>
        ///   Runs the draw-logic of the drawable-component and other logics related to drawing a <c>LayerComponent</c>.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            var graphicsDevice = GraphicsDevice;
            // A null RenderTarget binds the back buffer, so a layer without a target draws
            // straight to the screen.
            graphicsDevice.SetRenderTarget(RenderTarget);
            // Clearing comes after binding, so it clears the target just bound. With AutoClear
            // off, the previous contents stay under the child's drawing.
            if (AutoClear) graphicsDevice.Clear(ClearColor);
            DrawableComponent.Draw(gameTime);
        }

        /// <summary>
        ///   Traverses the drawable-component chain.
        /// </summary>
        protected override Component TraverseChildren<T>(
            HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
        {
            // Traversal is passed to the single child at the same depth, not depth + 1.
            return DrawableComponent.Traverse(traverseFunction, argument, depth);
        }

        /// <summary>
        ///   Called when the <c>LayerComponent</c> is in the process of being disposed.
        /// </summary>
        /// <param name="disposing">
        ///   <c>True</c> if called on *disposal*, else <c>false</c> if called on *finalization*.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The layer owns its render target and releases it only on explicit disposal, not on
            // finalization. Nulling it makes a second Dispose do nothing, and later draws go to
            // the back buffer.
            if (disposing && RenderTarget != null)
            {
                RenderTarget.Dispose();
                RenderTarget = null;
            }
        }

        /// <summary>
        ///   Property of the service-provider that may contain a graphics-device.
        /// </summary>
        [XmlIgnore]
        public IGraphicsDeviceService GraphicsDeviceService
        {
            get { return graphicsDeviceService; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "GraphicsDeviceService");
                graphicsDeviceService = value;
            }
        }

        /// <summary>
        ///   Property of the graphics-device attached.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            // Read through the service on every access and not cached, so a device replaced on the
            // service is picked up.
            get { return GraphicsDeviceService.GraphicsDevice; }
        }

        /// <summary>
        ///   Property of the render-target used for *not* automatically clear the layer.
        /// </summary>
        [XmlIgnore]
        public RenderTarget2D RenderTarget { get; set; }

        /// <summary>
        ///   Property controlling the auto-clear logic of the *clearColor*.
        /// </summary>
        public bool AutoClear { get; set; }

        /// <summary>
        ///   Property controlling the color used for clearing the *renderTarget*.
        /// </summary>
        public Color ClearColor { get; set; }

        /// <summary>
        ///   Property of the drawable component attached.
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
    }
}
