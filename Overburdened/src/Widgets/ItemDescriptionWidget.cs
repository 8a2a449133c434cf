/*
 * Builds a vertical item description panel: an optional slot-type caption, an optional item icon,
 * a localized name and long description, and up to five attribute icons split over two horizontal
 * rows. The constructor creates every child widget once. RefreshDescription then empties the panel
 * and re-adds only the children that apply, so the same widgets are reused on each call. Each
 * attribute value is written into its icon's own string builder and colored by its sign with one
 * of two static color instances.
 */
using System.Runtime.CompilerServices;
using System.Text;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using Attribute = Overburdened.Components.Attribute;

namespace Overburdened.Widgets
{
    public class ItemDescriptionWidget : ListWidget
    {
        public const string DefaultName = "ItemDescriptionWidget";

        public static readonly Instance AttributeInstanceBonus;
        public static readonly Instance AttributeInstancePenalty;

        /// <summary>
        /// Paddings that RefreshDescription swaps onto the name and description text, depending on
        /// whether the item icon is shown above them.
        /// </summary>
        private static readonly Padding TextWidgetDefaultPadding;
        private static readonly Padding TextWidgetWithoutItemPadding;

        /// <summary>
        /// Runs once before the first use of the type, so the two color keys must already be
        /// present in OverburdenedGame.Colors at that point.
        /// </summary>
        static ItemDescriptionWidget()
        {
            TextWidgetDefaultPadding = Padding.ForVertical(-2, 4);
            TextWidgetWithoutItemPadding = Padding.ForBottom(4);

            AttributeInstanceBonus = new Instance
            {
                Color = OverburdenedGame.Colors.Value["InventoryAttributeBonus"]
            };
            AttributeInstancePenalty = new Instance
            {
                Color = OverburdenedGame.Colors.Value["InventoryAttributePenalty"]
            };
        }

        /// <summary>
        /// Creates all child widgets up front; none of them is added here, because
        /// RefreshDescription decides which ones appear and in what order.
        /// </summary>
        public ItemDescriptionWidget(AssetProvider assets)
        {
            AutoRefreshLayout  = false;
            Name               = DefaultName;

            Alignment          = Alignment.TopCenter;
            MeasureTypes       = MeasureTypes.WrapContent;

            Orientation        = ListWidgetOrientation.Vertical;
            ChildWidgetDistance = 2;

            Assets = assets;
            var defaultFont = OverburdenedGame.DefaultFont;
            var titleFont   = OverburdenedGame.TitleFont;

            // The type caption uses an unconstrained text component, while the name and
            // description below are constrained to 114 and 106 units.
            TypeWidget = CreateTopCenterAlignedText(defaultFont);

            ItemWidget = new ItemWidget(assets)
            {
                Alignment = Alignment.TopCenter,
                Padding = Padding.ForAll(-2)
            };

            NameWidget = CreateTopCenterAlignedText(titleFont, new ConstrainedSpriteTextComponent(titleFont, 114, OverburdenedGame.MenuFontInstance));

            DescriptionWidget = CreateTopCenterAlignedText(defaultFont, new ConstrainedSpriteTextComponent(defaultFont, 106, OverburdenedGame.MenuFontInstance));

            FirstAttributeListWidget = CreateAttributeListWidget();
            SecondAttributeListWidget = CreateAttributeListWidget();

            // The five attribute icons live as long as the panel and are moved between the two
            // rows on each refresh.
            AttributeAttackWidget = CreateAttributeIconWidget(assets, AttributeType.Attack);
            AttributeDefenseWidget = CreateAttributeIconWidget(assets, AttributeType.Defense);
            AttributeVitalityWidget = CreateAttributeIconWidget(assets, AttributeType.Vitality);
            AttributeSpeedWidget = CreateAttributeIconWidget(assets, AttributeType.Speed);
            AttributeLuckWidget = CreateAttributeIconWidget(assets, AttributeType.Luck);
        }

        /// <summary>
        /// When spriteText is null, a plain SpriteTextComponent is built from font; otherwise the
        /// given component is used and the font argument plays no part.
        /// </summary>
        private TextWidget CreateTopCenterAlignedText(Asset<SpriteFont> font, SpriteTextComponent spriteText = null)
        {
            return new TextWidget(spriteText ?? new SpriteTextComponent(font, OverburdenedGame.MenuFontInstance))
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter
            };
        }

        private ListWidget CreateAttributeListWidget()
        {
            return new ListWidget
            {
                AutoRefreshLayout = false,
                Alignment = Alignment.TopCenter,
                MeasureTypes = MeasureTypes.WrapContent,

                Orientation = ListWidgetOrientation.Horizontal,
                ChildWidgetDistance = 6
            };
        }

        /// <summary>
        /// Points a substring component at the window of value that starts at start and spans
        /// length characters.
        /// </summary>
        private static void UpdateTextSubString(SpriteTextSubStringComponent text, StringProxy value, int start, int length)
        {
            text.Text = value;
            text.Start = start;
            text.Length = length;
        }

        /// <summary>
        /// The attribute type is cast to int to index Attribute.NotificationMapping, so that
        /// mapping must be ordered like the AttributeType values. The icon's text is set to
        /// top-left with no padding so it sits right after the icon.
        /// </summary>
        private IconWidget CreateAttributeIconWidget(AssetProvider assets, AttributeType attributeType)
        {
            var iconWidget = new IconWidget(assets, Attribute.NotificationMapping[(int) attributeType])
            {
                MeasureTypes = MeasureTypes.WrapContent
            };
            var text = iconWidget.Text;
            text.Alignment = Alignment.TopLeft;
            text.Padding = Padding.None;
            return iconWidget;
        }

        /// <summary>
        /// Children are added in a fixed order: type caption, item icon, name, description, first
        /// attribute row, second attribute row. A null itemType skips the caption; a null
        /// descriptor leaves at most the caption.
        /// </summary>
        public void RefreshDescription(ItemDescriptor descriptor, ItemType? itemType, bool showItem = false)
        {
            Clear();

            // The attribute icons are children of the two rows, not of the panel, so the rows need
            // their own Clear before the icons are shared out again.
            FirstAttributeListWidget.Clear();
            SecondAttributeListWidget.Clear();

            if (itemType != null)
            {
                // The caption is looked up in Slots.resx under the enum member's name.
                var text = OverburdenedScreen.LoadLocalizedString(Assets, "Slots.resx", Enum<ItemType>.GetName(itemType.Value));
                UpdateTextWidget(TypeWidget, text);
            }
            // Descriptor is assigned even when null, so the property always reflects the latest
            // call.
            if ((Descriptor = descriptor) != null)
            {
                if (showItem)
                {
                    ItemWidget.ItemDescriptor = descriptor;
                    Add(ItemWidget);

                    NameWidget.Padding = TextWidgetDefaultPadding;
                    DescriptionWidget.Padding = TextWidgetDefaultPadding;
                }
                else
                {
                    NameWidget.Padding = TextWidgetWithoutItemPadding;
                    DescriptionWidget.Padding = TextWidgetWithoutItemPadding;
                }

                // The item name prefers the NameDescription entry, falls back to the Name entry
                // and ends on an empty string; a missing long description also becomes empty.
                var itemsFallbackStringTable = FallbackStringTable.Load(Assets, "Items.resx");

                var nameDescription = itemsFallbackStringTable.GetString(descriptor.NameDescription);
                if (nameDescription == null)
                {
                    nameDescription = itemsFallbackStringTable.GetString(descriptor.Name);
                }
                UpdateTextWidget(NameWidget, nameDescription ?? "");
                UpdateTextWidget(DescriptionWidget, itemsFallbackStringTable.GetString(descriptor.LongDescription) ?? "");

                var attributes = descriptor.Attributes;

                // Attributes are handled in this fixed order, and the first three nonzero ones
                // fill the first row. For example, Attack 2, Defense 0, Vitality -1, Speed 3 and
                // Luck 1 give "+2 -1 +3" in the first row and "+1" in the second.
                RefreshAttributeWidget(AttributeAttackWidget, attributes.Attack);
                RefreshAttributeWidget(AttributeDefenseWidget, attributes.Defense);
                RefreshAttributeWidget(AttributeVitalityWidget, attributes.Vitality);
                RefreshAttributeWidget(AttributeSpeedWidget, attributes.Speed);
                RefreshAttributeWidget(AttributeLuckWidget, attributes.Luck);

                // Both rows are added even when empty.
                Add(FirstAttributeListWidget);
                Add(SecondAttributeListWidget);
            }
        }

        /// <summary>
        /// Each call appends the widget as the panel's next child, so the order of calls sets the
        /// on-screen order.
        /// </summary>
        private void UpdateTextWidget(TextWidget textWidget, StringProxy text)
        {
            textWidget.Text = text;
            Add(textWidget);
        }

        /// <summary>
        /// A zero value is skipped and its icon stays out of both rows. A positive value gets a "+"
        /// prefix and the bonus color. A negative value gets the penalty color, and its minus sign
        /// comes from appending the int itself, so -3 shows as "-3".
        /// </summary>
        private void RefreshAttributeWidget(IconWidget attributeWidget, int attributeValue)
        {
            if (attributeValue != 0)
            {
                // The builder keeps the previous refresh's text, so it is cleared before the new
                // value is written.
                var builder = attributeWidget.Builder;
                builder.Clear();

                if (attributeValue > 0)
                {
                    builder.Append('+');
                    attributeWidget.Text.GraphicSprite.Instance = AttributeInstanceBonus;
                }
                else
                {
                    attributeWidget.Text.GraphicSprite.Instance = AttributeInstancePenalty;
                }
                builder.Append(attributeValue);

                if (FirstAttributeListWidget.Count < 3)
                {
                    FirstAttributeListWidget.Add(attributeWidget);
                }
                else
                {
                    SecondAttributeListWidget.Add(attributeWidget);
                }
            }
        }

        public AssetProvider Assets { get; private set; }
        public ItemDescriptor Descriptor { get; private set; }

        private TextWidget TypeWidget { get; set; }

        private ItemWidget ItemWidget { get; set; }
        private TextWidget NameWidget { get; set; }
        private TextWidget DescriptionWidget { get; set; }

        private ListWidget FirstAttributeListWidget { get; set; }
        private ListWidget SecondAttributeListWidget { get; set; }

        private IconWidget AttributeAttackWidget { get; set; }
        private IconWidget AttributeDefenseWidget { get; set; }
        private IconWidget AttributeVitalityWidget { get; set; }
        private IconWidget AttributeSpeedWidget { get; set; }
        private IconWidget AttributeLuckWidget { get; set; }
    }
}
