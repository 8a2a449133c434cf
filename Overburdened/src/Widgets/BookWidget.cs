/*
 * Builds an open-book menu background from one sprite drawn twice, with the second copy flipped
 * horizontally. The two copies are laid out side by side as page widgets that other code can fill.
 * The book wraps its content and sits top-centered below a configurable top padding.
 */
namespace Overburdened.Widgets
{
    using System.Collections.Generic;
    using SolvaRel.Assets;
    using SolvaRel.Graphics;
    using SolvaRel.Utility;
    using SolvaRel.Widgets;
    using Microsoft.Xna.Framework;

    public class BookWidget : ListWidget<CompositeWidget, List<CompositeWidget>>
    {
        public const string DefaultName = "BookWidget";
        public const int DefaultTopPadding = 106;
        public const int MaxUsablePageWidth = 114;

        private const string SpriteKey = "MenuBook";

        public BookWidget(AssetProvider assets, int topPadding = BookWidget.DefaultTopPadding)
        {
            AutoRefreshLayout = false;
            Name = DefaultName;
            MeasureTypesCombined = MeasureType.WrapContent;
            Alignment = Alignment.TopCenter;
            Padding = Padding.ForTop(topPadding);
            Orientation = ListWidgetOrientation.Horizontal;

            var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
            var spriteA = new SpriteComponent(spriteSheet, SpriteKey);
            // The mirrored copy of the same sprite forms the right-hand page.
            var spriteB = new SpriteComponent(spriteSheet, SpriteKey, new Instance { Flip = Flip.Horizontal });

            // The add order matters, because PageA and PageB read the children at indexes 0 and 1.
            Add(CreatePageWidget("PageAWidget", spriteA));
            Add(CreatePageWidget("PageBWidget", spriteB));
        }

        static CompositeWidget CreatePageWidget(string name, SpriteComponent spriteGraphic)
        {
            // Each page takes its absolute size from the sprite's hint size, so the page size
            // follows the artwork.
            var size = spriteGraphic.CalculateHintSize();
            return new CompositeWidget
            {
                AutoRefreshLayout = false,
                Name = name,
                Alignment = Alignment.TopLeft,
                AbsoluteSize = size,
                Graphic = spriteGraphic
            };
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws its own graphic over its bounds, then PageB before PageA, so PageA ends on top
            // wherever the pages overlap.
            this.Graphic.DrawInScreenSpace(gameTime, Bounds);
            PageB.Draw(gameTime);
            PageA.Draw(gameTime);
        }

        public CompositeWidget PageA { get { return this[0]; } }
        public CompositeWidget PageB { get { return this[1]; } }
    }
}
