/*
 * Draws one inventory item in a fixed 24 by 24 cell. The cell holds the item's sprite from the
 * items sheet with a border tinted by its level color, a slot placeholder when it is empty, and,
 * when a creature is given and the item uses charges, the creature's remaining charge count in the
 * top-right corner. Assigning ItemDescriptor swaps the sprite, the border and the charge display
 * in one place, and the constructor passes its own argument through that setter.
 * StartPickupAnimation sets the sprite's scale to zero and restarts a 0.3 second timer. Update
 * grows the scale while the timer runs, and Draw centers the scaled sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;
using Overburdened.Components.Items;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

namespace Overburdened.Widgets
{
    public class ItemWidget : SpriteWidget
    {
        public const string DefaultName = "ItemWidget";
        public Asset<SpriteSheet> SpriteSheet { get; private set; }
        public BorderedSpriteComponent BorderedSprite { get; private set; }

        public ItemDescriptor ItemDescriptor
        {
            get { return itemDescriptor; }
            set
            {
                ItemDescriptor oldDescriptor = itemDescriptor;
                itemDescriptor = value;
                // Work happens only when the descriptor differs from the previous one, so repeated
                // assignments of the same item skip the sprite rebuild and the layout refresh.
                if (oldDescriptor != value)
                {
                    if (itemDescriptor != null)
                    {
                        // Charges are drawn only when there is a creature to read counters from.
                        // This also keeps DrawChargesText from touching chargesText, which exists
                        // only when a creature was given.
                        DrawCharges            = (Creature != null) && itemDescriptor.ChargeBased;
                        GraphicSprite.Source   = new SpriteSheetSource(SpriteSheet, itemDescriptor.Sprite);
                        BorderedSprite.BorderColor = itemDescriptor.LevelColor;
                    }
                    else
                    {
                        DrawCharges = false;
                        InitializeEmptyItemSprite();
                    }
                    RefreshLayout();
                }
            }
        }

        private bool DrawCharges { get; set; }

        public ItemType?                       SlotType  { get; private set; }
        private SpriteComponent         SlotSprite       { get; set; }
        /// <summary>
        /// Runs the pickup scale animation; see StartPickupAnimation and Update.
        /// </summary>
        private readonly TimerComponent pickupTimer;
        public readonly CreatureComponent Creature;
        private readonly SpriteTextComponent chargesText;
        private ItemDescriptor      itemDescriptor;
        private readonly Color      fullyChargedColor;
        private readonly Color      noChargesLeftColor;

        public ItemWidget(AssetProvider assets,ItemDescriptor itemDescriptor = null,CreatureComponent creature = null,ItemType? slotType = null)
        {
            Name              = DefaultName;
            this.AutoRefreshLayout = false;
            this.Alignment = SolvaRel.Widgets.Alignment.TopLeft;
            SpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml);
            Asset<Texture2D> slotSpriteSheet = assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
            // BorderedSprite and GraphicSprite refer to the same component, so tint, border and
            // scale changes through either name affect the drawn item sprite.
            GraphicSprite     = BorderedSprite = new BorderedSpriteComponent(SpriteSheet.Value.Texture, slotSpriteSheet, Sprite.Empty, new Instance { Scale = new Wrapper<Vector2>(Vector2.One) });
            // When the timer ends, OnPickupTimerFinished snaps the scale back to exactly one.
            pickupTimer       = new TimerComponent(TimeSpan.FromSeconds(0.3), false, OnPickupTimerFinished, TimerComponent.AutoComplete.Pause);
            // Creature must be assigned before the ItemDescriptor setter runs at the end of the
            // constructor, because the setter reads it to decide DrawCharges.
            Creature = creature;
            if (creature != null)
            {
                fullyChargedColor  = OverburdenedGame.Colors.Value["FullyCharged"];
                noChargesLeftColor = OverburdenedGame.Colors.Value["NoChargesLeft"];
                Asset<SolvaRel.Graphics.SpriteFont> fontAsset = assets.Load<SolvaRel.Graphics.SpriteFont>(AssetPaths.Fonts.FontTinyXml);
                chargesText        = new SpriteTextComponent(fontAsset,new System.Text.StringBuilder(), new Instance());
            }
            SlotType          = slotType;
            Asset<SpriteSheet> slotSpriteSheetAsset = assets.Load<SpriteSheet>(AssetPaths.Graphics.SlotsXml);
            // The slot placeholder is looked up by the enum name of the slot type, or by "None"
            // when no slot type is given.
            SlotSprite        = new SpriteComponent(slotSpriteSheetAsset, slotType.HasValue ? Enum<ItemType>.GetName(slotType.Value) : "None");
            // The field starts as null, so a null argument counts as no change. The setter then
            // does nothing and the empty sprite from the constructor stays.
            ItemDescriptor    = itemDescriptor;
        }

        /// <summary>
        /// The cell is always 24 by 24, whatever the constraints.
        /// </summary>
        protected override Size MeasureContents(MeasureConstraints constraints,Size size)
        {
            return new Size(24, 24);
        }

        private void InitializeEmptyItemSprite()
        {
            GraphicSprite.Texture = SpriteSheet.Value.Texture;
            GraphicSprite.Sprite  = Sprite.Empty;
            BorderedSprite.BorderColor = Color.White;
        }

        public void StartPickupAnimation()
        {
            BorderedSprite.Instance.Scale.Value = Vector2.Zero;
            pickupTimer.Restart();
        }

        private void OnPickupTimerFinished(TimerComponent t)
        {
            BorderedSprite.Instance.Scale.Value = Vector2.One;
        }

        public override void Update(GameTime gameTime)
        {
            pickupTimer.Update(gameTime);
            if (pickupTimer.IsStarted)
            {
                float completion = Ease.BackInOut(pickupTimer.Completion, 0f, 1f);
                // The eased value is squared before the lerp, so growth starts slowly; an eased
                // value of 0.5 gives a scale of 0.25.
                BorderedSprite.Instance.Scale.Value = Vector2.Lerp(Vector2.Zero, Vector2.One, completion * completion);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle bounds = Bounds;
            Graphic.DrawInScreenSpace(gameTime,bounds);
            if (ItemDescriptor == null)
            {
                SlotSprite.DrawInScreenSpace(gameTime,bounds);
            }
            Vector2 scale   = BorderedSprite.Instance.Scale.Value;
            Rectangle area  = bounds;
                // The scaled rectangle is centered in the bounds: with 24 by 24 bounds and a scale
                // of 0.5 it is 12 by 12, shifted by (24 - 12) / 2 = 6 on each axis.
                area.Width  = (int)Math.Round(area.Width  * scale.X);
                area.Height = (int)Math.Round(area.Height * scale.Y);
                area.X     += (Bounds.Width  - area.Width)  / 2;
                area.Y     += (Bounds.Height - area.Height) / 2;
            GraphicSprite.DrawInScreenSpace(gameTime,area);
            // Charges are drawn last so they sit on top of the sprite.
            DrawChargesText(gameTime);
        }

        private void DrawChargesText(GameTime gameTime)
        {
            // The count is hidden while the pickup animation runs.
            if (DrawCharges && !pickupTimer.IsStarted)
            {
                int charges = Creature.Counters[ItemDescriptor.ChargeCounter];
                // The component's own StringBuilder is cleared and refilled, rather than replaced,
                // so it shows only this frame's count.
                System.Text.StringBuilder builder = chargesText.Text.ValueBuilder;
                builder.Clear();
                builder.Append(charges);
                Size size     = chargesText.CalculateHintSize();
                Rectangle area = Bounds;
                    // Right-aligns the text with a 2-pixel margin from the right edge and moves it
                    // 4 pixels down.
                    area.X     = area.Right - size.Width;
                    area.X     -= 2;
                    area.Y    += 4;
                // The color moves from the no-charges color toward the fully-charged color in
                // proportion to the charges left; 1 charge out of 4 sits a quarter of the way.
                chargesText.Instance.Color = Color.Lerp(noChargesLeftColor, fullyChargedColor, charges / (float) ItemDescriptor.ChargesMax);
                chargesText.DrawInScreenSpace(gameTime,area);
            }
        }
    }
}
