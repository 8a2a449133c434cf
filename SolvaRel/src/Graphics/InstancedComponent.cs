using SolvaRel.Framework;
using SolvaRel.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;


namespace SolvaRel.Graphics
{
    /// <summary>
    /// Represents a wrapper of GraphicComponent that provides multiple instances.
    /// </summary>
    /// <typeparam name="TGraphicComponent">The type of the wrapped GraphicComponent.</typeparam>
    public class InstancedComponent<TGraphicComponent> : ComponentWrapper<TGraphicComponent> where TGraphicComponent : GraphicComponent
    {
        /// <summary>
        /// Default name of InstancedComponent.
        /// </summary>
        public static readonly string DefaultName = "Instanced " + typeof(TGraphicComponent).Name;


        /// <summary>
        /// List of instances.
        /// </summary>
        public readonly List<Instance> Instances = new List<Instance>();

        /// <summary>
        /// Initializes new instance of InstancedComponent to wrap the specified GraphicComponent.
        /// </summary>
        public InstancedComponent(TGraphicComponent graphicComponent)
            : base(graphicComponent)
        {
            // All closed types share one default name built from the wrapped type, for example
            // "Instanced SpriteComponent".
            this.Name = DefaultName;
        }

        /// <summary>
        /// Analogous to GraphicComponent.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The same wrapped component is drawn once for each instance, in list order, so later
            // instances may overlap earlier ones depending on their depth. An empty list draws
            // nothing.
            foreach (var i in this.Instances)
            {
                this.DrawInstance(gameTime, i);
            }
        }

        /// <summary>
        /// Analogous to GraphicComponent.
        /// </summary>
        protected void DrawInstance(GameTime gameTime, Instance instance)
        {
            TGraphicComponent graphicComponent = this.Component;

            // The wrapped component's own Instance is not used here; only the listed instances are
            // drawn.
            graphicComponent.DrawInstance(gameTime, instance);
        }
    }

    /// <summary>
    /// Helper class of InstancedComponent.
    /// </summary>
    public static class InstancedComponent
    {
        /// <summary>
        /// Creates a new InstancedComponent from the specified GraphicComponent.
        /// </summary>
        public static InstancedComponent<TGraphicComponent> Create<TGraphicComponent>(TGraphicComponent graphicComponent) where TGraphicComponent : GraphicComponent
        {
            // This lets the type argument be inferred from the argument instead of being written
            // out.
            return new InstancedComponent<TGraphicComponent>(graphicComponent);
        }
    }
}
