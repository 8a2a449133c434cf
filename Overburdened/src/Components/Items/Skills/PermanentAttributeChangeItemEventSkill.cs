/*
 * Permanently changes one attribute of the affected creature when its item event fires and, by
 * default, shows a floating notification of the change. The amount is drawn from the Change range
 * and can be treated as a percentage of the current value. A zero amount leaves everything
 * unchanged and reports no effect.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("PermanentAttributeChange")]
    public class PermanentAttributeChangeItemEventSkill : ItemEventSkill
    {
        public PermanentAttributeChangeItemEventSkill()
        {
            // Notifications are on unless the setting is turned off.
            Notification = true;
        }

        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature,
            ItemEventContext context)
        {
            AttributesComponent attributes = affectedCreature.Attributes;
            int originalValue = attributes.GetAttributeValue(AttributeType);
            int value = DetermineAmount(affectedCreature, context, Change);
            if (IsPercentage)
            {
                // In percentage mode, the drawn amount is turned into an absolute change relative
                // to the attribute's value before the change.
                value = Bonus.IntegerPercentage(originalValue, value);
            }

            if (value != 0)
            {
                // The change is added, so a value of 20 with an amount of 3 becomes 23; a negative
                // amount lowers the value.
                originalValue += value;
                attributes.SetAttributeValue(AttributeType, originalValue);

                if (Notification)
                {
                    var notificationClr = Microsoft.Xna.Framework.Color.White;
                    // Without a colour name the notification stays white; a colour name that is
                    // set is looked up in the game's colour table.
                    if (NotificationColor != null)
                    {
                        notificationClr = OverburdenedGame.Colors.Value[NotificationColor];
                    }

                    affectedCreature.Dungeon.Notifications.StartNotification(
                        affectedCreature.Point.Point,
                        Attribute.NotificationMapping[(int)AttributeType],
                        value,
                        notificationClr
                    );
                }

                return true;
            }

            return false;
        }

        public AttributeType AttributeType { get; set; }

        public bool IsPercentage { get; set; }

        public Range<int> Change { get; set; }

        public bool Notification { get; set; }

        public string NotificationColor { get; set; }
    }
}
