/*
 * Shows a picked-up item as a centered stack of its icon, its localized name and its short
 * description, and fades that stack in and out through a FadeInOutComponent. Activate looks up the
 * texts, fills the child widgets, lays them out and starts the fade. From then on Update drives
 * the fade each frame and rewrites every color from its Completion, so colors set elsewhere last
 * only until the next Update. The Appear event sets full colors and plays the item's sound. The
 * Finished event blanks the widget and clears the item, so a later Activate starts from an empty
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Overburdened.Components.Items;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

namespace Overburdened.Widgets
{
    public class ItemPickupWidget : ListWidget
    {
        public const string DefaultName = "ItemPickupWidget";
        public AssetProvider Assets { get; private set; }

        public ItemDescriptor Descriptor { get; private set; }

        public FadeInOutComponent FadeInOut
        {
            get { return fadeInOut; }
        }

        private ItemWidget ItemWidget { get; set; }
        private TextWidget NameWidget { get; set; }
        private TextWidget ShortDescriptionWidget { get; set; }
        private readonly FadeInOutComponent fadeInOut;

        public ItemPickupWidget(AssetProvider assets)
        {
            Name               = DefaultName;
            // Automatic layout is off, so Activate must call RefreshLayout itself after the texts
            // change, or the wrap-content size would keep the previous item's text width.
            AutoRefreshLayout  = false;
            Alignment          = Alignment.Center;
            MeasureTypes       = MeasureTypes.WrapContent;
            Assets             = assets;
            // The icon is added before the two text widgets, so it is the first child of the list,
            // followed by the name and then the description.
            ItemWidget = new ItemWidget(assets) { Alignment = Alignment.TopCenter };
            Add(ItemWidget);
            NameWidget = InitializeTextWidget(OverburdenedGame.TitleFont);
            ShortDescriptionWidget = InitializeTextWidget(OverburdenedGame.DefaultFont);
            // Puts a 2-pixel gap between the name and the description.
            ShortDescriptionWidget.Padding = Padding.ForTop(2);
            // The three timings and AutoHideOnInput go straight to the fade component, which
            // decides how they shape Completion.
            fadeInOut = new FadeInOutComponent(
                TimeSpan.FromSeconds(0.25),
                TimeSpan.FromSeconds(2.5),
                TimeSpan.FromSeconds(1.0))
            {
                AutoHideOnInput = true
            };
            // OnAppear sets the visible colors and the sound; OnFinished resets the widget. Both
            // run only when the fade component raises them.
            fadeInOut.Appear   += OnAppear;
            fadeInOut.Finished += OnFinished;
        }

        private TextWidget InitializeTextWidget(Asset<SolvaRel.Graphics.SpriteFont> fontAsset)
        {
            TextWidget textWidget = new TextWidget(new SpriteTextComponent(fontAsset, new Instance())) { AutoRefreshLayout = false, Alignment = Alignment.TopCenter };
            Add(textWidget);
            return textWidget;
        }

        public void Activate(ItemDescriptor descriptor)
        {
            // Empty strings are the fallback both for a null descriptor and for any key the string
            // table returns null for, so the text widgets never get null.
            string name = "";
            string shortDescription = "";
            if (descriptor != null)
            {
                Settings settings = Settings.Instance.Value;
                // The string table is loaded again on every Activate call, and the item's Name and
                // ShortDescription are used as keys into it.
                FallbackStringTable table = FallbackStringTable.Load(Assets, "Items.resx");
                name = table.GetString(descriptor.Name) ?? name;
                shortDescription = table.GetString(descriptor.ShortDescription) ?? shortDescription;
            }
            // The texts and the descriptor must be in place before RefreshLayout, so the measured
            // size matches what will be shown; the fade starts last.
            Prepare(descriptor, name, shortDescription);
            // Everything starts fully transparent, so nothing shows until the fade's own colors
            // take over in Update.
            UpdateColors(Color.Transparent, Color.Transparent, Color.Transparent);
            RefreshLayout();
            fadeInOut.Activate();
        }

        private void OnAppear()
        {
            ItemDescriptor descriptor = ItemWidget.ItemDescriptor;
            UpdateColors(OverburdenedGame.Colors.Value["MenuFont"], Color.White, (descriptor == null) ? Color.White : descriptor.LevelColor);
            // The check uses Descriptor.Sound, but the asset is loaded by SoundName; nothing plays
            // when there is no descriptor.
            if (Descriptor != null && Descriptor.Sound != null)
            {
                AudioSystem.Play(Assets.Load<SoundWave>(Descriptor.SoundName), OverburdenedGame.CategorySound);
            }
        }

        private void OnFinished()
        {
            UpdateColors(Color.Transparent, Color.Transparent, Color.Transparent);
            // Passing null to Prepare makes ItemWidget switch back to its empty-slot sprite and
            // white border.
            Prepare(null, "", "");
        }

        private void Prepare(ItemDescriptor itemDescriptor, string name, string shortDescription)
        {
            Descriptor = itemDescriptor;
            // Assigning the same descriptor again does nothing in ItemWidget's setter, so
            // re-activating one item keeps its sprite as it is.
            ItemWidget.ItemDescriptor = itemDescriptor;
            NameWidget.Text             = name;
            ShortDescriptionWidget.Text = shortDescription;
        }

        public override void Update(GameTime gameTime)
        {
            fadeInOut.Update(gameTime);
            // The completion is read after Update, so the colors follow this frame's fade state.
            float     completion = fadeInOut.Completion;
            ItemDescriptor descriptor = ItemWidget.ItemDescriptor;
            Color menuFont = OverburdenedGame.Colors.Value["MenuFont"].MakeTransparent(completion);
            // The border uses the item's level color, or white when no item is set, and gets the
            // same transparency as the text and the icon tint.
            UpdateColors(menuFont, Color.White.MakeTransparent(completion), (descriptor == null) ? Color.White.MakeTransparent(completion) : descriptor.LevelColor.MakeTransparent(completion));
        }

        private void UpdateColors(Color font, Color color, Color border)
        {
            UpdateItemWidgetColors(color, border);
            NameWidget           .GraphicSprite.Instance.Color = font;
            ShortDescriptionWidget.GraphicSprite.Instance.Color = font;
        }

        private void UpdateItemWidgetColors(Color color, Color borderColor)
        {
            BorderedSpriteComponent sprite = ItemWidget.BorderedSprite;
            sprite.Instance.Color = color;
            sprite.BorderColor = borderColor;
        }
    }
}
