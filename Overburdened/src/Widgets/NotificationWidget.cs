/*
 * Base for notice widgets: the constructor makes the host fill its parent and builds a centered,
 * content-sized Frame whose first child is a horizontal scroll background. The background has
 * three pieces cut from the "MenuScroll" sprite: a left cap, a nine-patch center and a mirrored
 * right cap. Each piece draws through its own render instance, and all three are kept in one list.
 * UpdateInstanceColors walks that list, so derived classes can tint the whole scroll in one call.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;

namespace Overburdened.Widgets
{
    /// <summary>
    /// Base for short notices: a full-screen host with a centered frame whose scroll-shaped
    /// background can be tinted as one.
    /// </summary>
    public abstract class NotificationWidget : CompositeWidget
    {
        /// <summary>
        /// Render instances of the three background pieces, kept so UpdateInstanceColors can
        /// recolor them together.
        /// </summary>
        private readonly List<Instance> instances = new List<Instance>();

        public NotificationWidget(AssetProvider assets)
        {
            AutoRefreshLayout = false;
            MeasureTypes      = MeasureTypes.FillParent;

            Frame             = new CompositeWidget
            {
                AutoRefreshLayout = false,
                Alignment         = Alignment.Center,
                MeasureTypes      = MeasureTypes.WrapContent
            };
            Frame.Add(InitializeBackground(assets));
        }

        private ListWidget InitializeBackground(AssetProvider assets)
        {
            var component = new ListWidget
            {
                AutoRefreshLayout   = false,
                Alignment           = Alignment.TopCenter,
                MeasureTypes        = MeasureTypes.WrapContent,

                Orientation         = ListWidgetOrientation.Horizontal
            };

            // Order matters: indexes 0, 1 and 2 are read back below for the left, center and right
            // sprites, so the flipped instance must be added third.
            instances.Add(new Instance());
            instances.Add(new Instance());
            // The right cap reuses the left "MenuScroll" sprite mirrored, so both ends match.
            instances.Add(new Instance
            {
                Flip = Flip.Horizontal
            });

            var widgetsXml = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
            var leftSprite    = new SpriteComponent(widgetsXml, "MenuScroll", instances[0]);
            var centerSprite  = new NinePatchSpriteComponent(widgetsXml, "MenuScroll", instances[1]);
            var rightSprite   = new SpriteComponent(widgetsXml, "MenuScroll", instances[2]);

            component.Add(new SpriteWidget(leftSprite)
            {
                Alignment = Alignment.TopLeft,
            });
            // The center piece is 116 wide by absolute size, with its height measured by wrap
            // content. The nine-patch fills it as the scroll body between the two caps.
            component.Add(new Widget
            {
                AutoRefreshLayout = false,
                Alignment         = Alignment.TopLeft,
                MeasureTypes      = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
                AbsoluteSize      = new Size(116, 0),
                Graphic           = centerSprite,
            });
            component.Add(new SpriteWidget(rightSprite)
            {
                Alignment = Alignment.TopLeft
            });

            return component;
        }

        protected void UpdateInstanceColors(Color color)
        {
            // Each sprite component was built with one of these instances, so setting the color
            // here tints all three background pieces together.
            foreach(var instance in instances)
            {
                instance.Color = color;
            }
        }

        /// <summary>
        /// Set only in the constructor, with the scroll background as its first child.
        /// </summary>
        protected CompositeWidget Frame { get; private set; }
    }
}
