/*
 * Base for the small counters: a fixed-size horizontal row of an icon sprite followed by a numeric
 * text. Subclasses write numbers through UpdateText, which edits the text's value builder in
 * place. They use UpdateTextWithLayout when the new width must also be remeasured.
 */
namespace Overburdened.Widgets
{
    using System.Text;
    using SolvaRel.Assets;
    using SolvaRel.Graphics;
    using SolvaRel.Utility;
    using SolvaRel.Widgets;
    using SolvaRel.Widgets.Common;

    public class IconWidget : ListWidget
    {
        public const string DefaultName = "IconWidget";
        public static readonly Size FixedSize = new Size(48, 24);
        /// <summary>
        /// Leaves 6 px of space to the right of the number.
        /// </summary>
        public static readonly Padding TextPadding = Padding.ForRight(6);

        public IconWidget(AssetProvider assets, string sprite)
            : this(assets, sprite, AssetPaths.Fonts.FontTinyXml)
        {
        }

        public IconWidget(AssetProvider assets, string sprite, string font)
        {
            Name = DefaultName;

            // Layout refresh stays off while the children are added and is turned back on at the
            // end of the constructor.
            AutoRefreshLayout = false;
            Alignment = Alignment.TopLeft;
            AbsoluteSize = FixedSize;
            Orientation = ListWidgetOrientation.Horizontal;

            var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
            Icon = new SpriteWidget(new SpriteComponent(spriteSheet, sprite))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopLeft
            };
            Add(Icon);

            var spriteFont = assets.Load<SpriteFont>(font);
            Text = new ValueTextWidget(spriteFont);
            Text.Padding = TextPadding;
            Add(Text);

            AutoRefreshLayout = true;
        }

        protected void UpdateTextWithLayout(int value)
        {
            UpdateText(value);
            Text.RefreshLayout();
        }

        protected void UpdateText(int value)
        {
            // Replaces the builder's content with the decimal form of the value, so 1234 becomes
            // "1234". No layout refresh happens here, so a change in width shows only after a
            // later refresh.
            Builder.Clear();
            Builder.Append(value);
        }

        public SpriteWidget Icon { get; private set; }
        public ValueTextWidget Text { get; private set; }
        public StringBuilder Builder { get { return Text.Text.ValueBuilder; } }
    }
}
