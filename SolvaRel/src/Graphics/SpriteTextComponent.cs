using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using Microsoft.Xna.Framework;

namespace SolvaRel.Graphics
{
	/// <summary>
	/// Draws textual data using <see cref="SpriteFont"/> in and instance-based structure.
	/// </summary>
	public class SpriteTextComponent : SpriteGraphicComponent, IXmlDeserializationCallback
	{
		/// <summary>
		/// The default name assigned to every new <see cref="SpriteTextComponent"/>.
		/// </summary>
		public const string DefaultName = "SpriteText";

		SolvaRel.Assets.Asset<SpriteFont> spriteFont;
		StringProxy text;

		/// <summary>
		/// Initializes an instance of <see cref="SpriteTextComponent"/> with a destination graphics
		/// layer, uses <see cref="Graphics.Instance.Empty"/>.
		/// </summary>
		public SpriteTextComponent(Asset<SpriteFont> spriteFont)
			: this(spriteFont, "", Graphics.Instance.Empty) { }

		/// <summary>
		/// Initializes an instance of <see cref="SpriteTextComponent"/> with an instance of
		/// <see cref="Instance"/> (its position and scale affects output).
		/// </summary>
		public SpriteTextComponent(Asset<SpriteFont> spriteFont, Instance instance)
			: this(spriteFont, "", instance) { }

		/// <summary>
		/// Initializes an instance of <see cref="SpriteTextComponent"/> with the <paramref name="text"/>
		/// that is being rendered into the destination layer.
		/// </summary>
		public SpriteTextComponent(Asset<SpriteFont> spriteFont, StringProxy text)
			: this(spriteFont, text, Graphics.Instance.Empty) { }

		/// <summary>
		/// Initializes an instance of <see cref="SpriteTextComponent"/> with an instance of
		/// <see cref="Instance"/> (its position and scale affects output) with text.
		/// </summary>
		public SpriteTextComponent(Asset<SpriteFont> spriteFont, StringProxy text, Instance instance)
			: base(instance)
		{
			// Goes through the property setter, so a null font throws during construction.
			SpriteFont = (AssetSource<SpriteFont>)spriteFont;
			Text = text;
			// Runs after Text is set and resets the Name and AllowKerning defaults. Values set
			// before this point are overwritten.
			Initialize();
		}

		/// <summary>
		/// Initializes an empty instance of <see cref="SpriteTextComponent"/> that can be used
		/// when deserializing an object cache item.
		/// </summary>
		public SpriteTextComponent() : base() => Initialize();

		/// <summary>
		/// Setups this graphics with default values.
		/// </summary> 
		private void Initialize()
		{
			AllowKerning = true;
			Name = DefaultName;
		}

		protected internal override void DrawInstance(GameTime gameTime, Instance instance)
		{
			DrawTextInstance(0, Text.Length, instance);
		}

		/// <summary>
		/// start and length index into Text. A partial draw renders only that range, starting at
		/// the instance position.
		/// </summary>
		protected void DrawTextInstance(int start, int length, Instance instance)
		{
			SpriteFont.Value.DrawText(SpriteBatch, Text, start, length,
				instance.Position, instance.Color, instance.Scale, instance.Depth, AllowKerning);
		}

		protected internal override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
		{
			DrawTextInstanceInScreenSpace(0, Text.Length, instance, destination);
		}

		protected void DrawTextInstanceInScreenSpace(int start, int length, Instance instance, Rectangle destination)
		{
			// Only the top-left of the destination is used. The text is neither clipped nor fitted
			// to the rectangle, and the instance scale still applies.
			SpriteFont.Value.DrawText(SpriteBatch, Text, start, length,
				new Vector2(destination.Left, destination.Top),
				instance.Color, instance.Scale, instance.Depth, AllowKerning);
		}

		public override Size CalculateHintSize()
		{
			// The size is measured unscaled and then multiplied by the scale of the component's
			// own Instance.
			Vector2 textSize = SpriteFont.Value.CalculateTextSize(Text, AllowKerning);
			textSize *= Instance.Scale;
			return textSize.ToSizeClamped();
		}

		/// <summary>
		/// Clears <see cref="Text"/> and releases <see cref="SpriteFont"/>
		/// when <paramref name="disposing"/> is <see langword="true"/>.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				spriteFont = null;

				// Uses an empty, uninitialized proxy instead of going through Text, whose setter
				// would reject it.
				text = new StringProxy();
			}
		}

		/// <summary>
		/// Reapplies the deserialized backing fields through <see cref="SpriteFont"/> and
		/// <see cref="Text"/>, using an empty text if none was read.
		/// </summary>
		public void OnXmlDeserialization(object sender)
		{
			// The backing fields are written directly during deserialization. Passing them back
			// through the setters reapplies the null checks.
			SpriteFont = (AssetSource<SpriteFont>)spriteFont;
			// A missing text becomes an empty string, so the Text setter does not throw.
			Text = text.IsNull ? "" : text;
		}

		public AssetSource<SpriteFont> SpriteFont
		{
			get => (AssetSource<SpriteFont>)spriteFont;
			
			// Rejects null, so draw and measure can read SpriteFont.Value after construction.
			set => Asset.NonNullable.Set(ref spriteFont, (Asset<SpriteFont>)value, nameof(SpriteFont));
		}

		public StringProxy Text
		{
			get => text;

			set
			{
				// Throws on an uninitialized proxy, so the draw and measure calls never receive
				// null text.
				Throw.ArgumentNull.If(value.IsNull, nameof(Text));
				text = value;
			}
		}

		public bool AllowKerning { get; set; }
	}
}
