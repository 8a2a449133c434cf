using SolvaRel.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using System;
using System.Xml.Serialization;

namespace SolvaRel.Graphics
{
	/// <summary>
	/// Describes a component which can be drawn with an <see cref="Instance"/>.
	/// </summary>
	public abstract class GraphicComponent : DrawableComponent, IScreenSpaceDrawable
	{
		/// <summary>
		/// Creates a new graphic component.
		/// </summary>
		public GraphicComponent() : this(Instance.Empty)
		{
		}

		/// <summary>
		/// Creates a new graphic component for the given <see cref="Instance"/>.
		/// </summary>
		/// <param name="instance">The <see cref="Instance"/>.</param>
		public GraphicComponent(Instance instance)
		{
			// Goes through the property, so a null instance throws in the constructor.
			Instance = instance;
		}

		/// <summary>
		/// Draws this graphic component.
		/// Don't override this method directly, override <see cref="DrawInstance(GameTime, Instance)"/> instead.
		/// </summary>
		/// <param name="gameTime">A snapshot of the timing values for the current frame.</param>
		public sealed override void Draw(GameTime gameTime)
		{
			// Sealed so every draw goes through DrawInstance with the current Instance.
			DrawInstance(gameTime, Instance);
		}

		/// <summary>
		/// Draws this graphic component for the given <see cref="Instance"/>.
		/// </summary>
		/// <param name="gameTime">A snapshot of the timing values for the current frame.</param>
		/// <param name="instance">The <see cref="Instance"/>.</param>
		protected internal virtual void DrawInstance(GameTime gameTime, Instance instance)
		{
			// Subclasses that can be drawn must override this; the base only throws.
			throw new NotSupportedException("Drawing a graphic component is not supported in the default implementation");
		}

		/// <inheritdoc/>
		public void DrawInScreenSpace(GameTime gameTime, Rectangle destination)
		{
			DrawInstanceInScreenSpace(gameTime, Instance, destination);
		}

		/// <summary>
		/// Draws this graphic component for the given <see cref="Instance"/> in screen space.
		/// </summary>
		/// <param name="gameTime">A snapshot of the timing values for the current frame.</param>
		/// <param name="instance">The <see cref="Instance"/>.</param>
		/// <param name="destination">
		/// The rectangle on the screen where the sprite will be stretched to if you remove <see cref="Instance.Position"/> and <see cref="Instance.Scale"/> from the process.
		/// But some graphic component types may not for example have an important alpha so only the center of the sprite will be stretched to this rectangle.
		/// </param>
		protected internal virtual void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
		{
			// Subclasses that support screen space must override this, or DrawInScreenSpace
			// throws.
			throw new NotSupportedException("Drawing a graphic component in screen space is not supported in the default implementation");
		}

		/// <inheritdoc/>
		public virtual Size CalculateHintSize()
		{
			// Layout code calling this on a type that does not override it gets an exception, not
			// a default size.
			throw new NotSupportedException("Calculating a screen space size \"hint\" for the graphic component is not supported in the default implementation");
		}

		/// <summary>
		/// Checked by XML serialization by name convention, so the instance is written only when it
		/// differs from Instance.Empty.
		/// </summary>
		public bool ShouldSerializeInstance()
		{
			return Instance != Instance.Empty;
		}

		/// <summary>
		/// Gets or sets the <see cref="Instance"/> of this graphic component.
		/// </summary>
		public Instance Instance
		{
			get
			{
				return instance;
			}
			set
			{
				// Null is rejected so that Draw and DrawInScreenSpace can pass Instance on without
				// checks.
				Throw.ArgumentNull.IsNull(value, "Instance");
				instance = value;
			}
		}

		Instance instance;
	}
}
