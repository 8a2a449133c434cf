/*
 * Shows one creature attribute as an icon plus a number. It recolors and animates the number
 * whenever the creature's own attribute or the inventory's item bonus for that attribute changes.
 * The constructor subscribes to both change events and writes the starting value without a layout
 * pass. Later changes go through AttributeChanged, which rereads the combined value and bonus from
 * the creature rather than using the event arguments.
 */
namespace Overburdened.Widgets
{
    using System.Collections.ObjectModel;
    using SolvaRel.Assets;
    using SolvaRel.Utility;
    using Microsoft.Xna.Framework;
    using Overburdened.Components;

    public class AttributeWidget : IconWidget
    {
        public const string DefaultName = "AttributeWidget";
        /// <summary>
        /// The constructor indexes this list by the attribute's integer value, so its order must
        /// match the enum's value order.
        /// </summary>
        public static readonly ReadOnlyCollection<string> IconSpriteKeys = Enum<AttributeType>.GetNames("Icon", "");

        public static readonly Color ColorNormal = Color.White;
        public static readonly Color ColorBonus = OverburdenedGame.Colors.Value["AttributeBonus"];
        public static readonly Color ColorNegative = OverburdenedGame.Colors.Value["AttributeNegative"];
        
        public AttributeWidget(AssetProvider assets, CreatureComponent creature, AttributeType type) 
            : base(assets, IconSpriteKeys[(int)type])
        {
            Name = string.Format("{0} {1}", DefaultName, Enum<AttributeType>.GetName(type));
            AutoRefreshLayout = false;

            Creature = creature;
            Type = type;

            // Both sources raise the same handler, which ignores the component that fired and
            // recomputes from Creature.
            Creature.Attributes.GetAttributeEvent(Type).Changed += AttributeChanged;
            ItemBonuses.GetAttributeEvent(Type).Changed += AttributeChanged;

            // The first text is written without a layout refresh and keeps the default color.
            UpdateText(Creature.GetAttributeValue(Type));
        }

        void AttributeChanged(AttributesComponent component, AttributeType type, int oldValue, int currentValue)
        {
            int bonus;
            var value = Creature.GetAttributeValue(Type, out bonus);

            UpdateTextWithLayout(value);
            // Color follows the sign of the bonus: 0 gives white, +2 gives the bonus color, and -1
            // gives the negative color.
            Text.GraphicSprite.Instance.Color = (bonus == 0) ? ColorNormal : (bonus > 0) ? ColorBonus : ColorNegative;
            Text.StartValueChangeAnimation();
        }

        public CreatureComponent Creature { get; private set; }
        /// <summary>
        /// Resolved through Creature.Inventory on each read, so the constructor subscribes to
        /// whatever bonus component the inventory holds at that moment.
        /// </summary>
        public AttributesComponent ItemBonuses { get { return Creature.Inventory.ItemAttributeBonuses; } }
        public AttributeType Type { get; private set; }
    }
}
