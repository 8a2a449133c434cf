/*
 * Base class for item skills that react to named events. HandleEvent passes on only when the event
 * name is listed in EventsHandled and the context has the required type. OnHandleEvent then
 * checks, in order, that there is a creature to affect, the tag requirements, the chance roll and
 * the remaining charges. Last it calls the subclass's TakeEffect. Only when TakeEffect reports
 * success is a charge spent and the sprite effect and sound played. Picking up an item sets up the
 * charge counter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Reflection;
using SolvaRel.Sound;
using Microsoft.Xna.Framework;
using Overburdened.Components.Items.Skills;

namespace Overburdened.Components.Items
{
    public abstract class ItemEventSkill
    {
        /// <summary>
        /// A set, so the same event name listed twice is handled once.
        /// </summary>
        private HashSet<string> eventsHandled = new HashSet<string>();
        private int chance = 100;
        private TagRequirements creatureTags = TagRequirements.None;
        private TagRequirements targetTags = TagRequirements.None;

        public HashSet<string> EventsHandled { get { return eventsHandled; } set { NonNullable.Set(ref eventsHandled, value); } }
        /// <summary>
        /// Write-only: each assignment adds one more event name, so several EventHandled elements
        /// register several events. Reading it throws.
        /// </summary>
        public string EventHandled { get { throw new InvalidOperationException(); } set { eventsHandled.Add(value); } }

        // Target determination
        public bool AffectsTarget { get; set; }

        // Chance determination
        public bool ChanceBased { get; set; }
        /// <summary>
        /// Clamped to 0–100, so a value of 150 is stored as 100 and -5 as 0.
        /// </summary>
        public int Chance { get { return chance; } set { chance = value.Clamp(0, 100); } }
        /// <summary>
        /// If true, high luck will result in lower chance of
        /// triggering the skill,
        /// otherwise high luck results in triggering the skill.
        /// </summary>
        public bool ChanceReversed { get; set; }

        // Creature and target tag requirements
        public TagRequirements CreatureTags { get { return creatureTags; } set { NonNullable.Set(ref creatureTags, value); } }
        public TagRequirements TargetTags { get { return targetTags; } set { NonNullable.Set(ref targetTags, value); } }

        // Sprite and sound effect
        [XmlElement(IsNullable = true)] public string SpriteEffect { get; set; }
        public bool DisableSpriteEffectFlip { get; set; }
        public AssetSource<SoundWave> Sound { get; set; }

        // Charges
        public bool ChargeBased { get; set; }
        public int ChargesMax { get; set; }
        public string ChargeCounter { get; set; }

        // Event context type requirement
        [XmlIgnore] public Type RequiredEventContextType { get; set; }
        /// <summary>
        /// String form of RequiredEventContextType for serialization. Setting it resolves the name
        /// with FindType, using ItemEventContext's name as the second argument, and null clears the
        /// requirement.
        /// </summary>
        public string RequiredEventContextTypeString
        {
            get
            {
                return (RequiredEventContextType != null) ?
                    (TypeName.ToPrettyFullName(RequiredEventContextType, true)) :
                    (null);
            }
            set
            {
                RequiredEventContextType = (value != null) ?
                    (XmlItemEventSkill.FindType(value, typeof(ItemEventContext).Name)) :
                    (null);
            }
        }

        protected ItemEventSkill()
        {
        }

        #region Handlers
        
        #region Item event handlers

        public virtual void HandleItemPickup(CreatureComponent creature)
        {
            InitializePickupCharges(creature);
        }

        /// <summary>
        /// Charges are set up only for charge-based skills when there is a creature. The counter
        /// named by ChargeCounter is given ChargesMax through InitNonExistentCounter.
        /// </summary>
        protected void InitializePickupCharges(CreatureComponent creature)
        {
            if (ChargeBased && creature != null)
            {
                creature.Counters.InitNonExistentCounter(ChargeCounter, ChargesMax);
            }
        }

        public virtual void HandleItemDrop(CreatureComponent creature)
        {
        }

        #endregion

        #region Event handler

        public void HandleEvent(string name, ItemEventContext context)
        {
            if (EventsHandled.Contains(name) && RequiredEventContextTypeMet(context))
            {
                OnHandleEvent(name, context);
            }
        }

        private bool RequiredEventContextTypeMet(ItemEventContext context)
        {
            // A null required type accepts any context. Otherwise the context's runtime type must
            // be the required type or derive from it.
            return RequiredEventContextType == null ||
                    RequiredEventContextType.IsAssignableFrom(context.GetType());
        }

        protected void OnHandleEvent(string name, ItemEventContext context)
        {
            var creature = context.Creature;
            var target = context.Target;
            // AffectsTarget chooses which creature receives the effect. Tags are still checked
            // against both Creature and Target.
            var targetToAffect = AffectsTarget ? target : creature;
            // The && chain stops at the first failure, so the luck roll happens only after the tag
            // checks pass. TakeEffect, which can change the context, runs only when every earlier
            // check has passed.
            if (targetToAffect != null && creature != null &&
                CreatureAndTargetTagRequirementsMet(creature, target) &&
                HasChanceToTakeEffect(creature, context) &&
                HasChargesToTakeEffect(creature) &&
                TakeEffect(name, targetToAffect, context))
            {
                // Spending a charge, the sprite effect and the sound all depend on TakeEffect
                // returning true.
                RemoveCharge(creature);
                TriggerSpriteEffect(targetToAffect);
                PlaySoundEffect(targetToAffect);
            }
        }

        private bool CreatureAndTargetTagRequirementsMet(CreatureComponent creature, CreatureComponent target)
        {
            return CreatureTags.RequirementsMet(creature) && TargetTags.RequirementsMet(target);
        }

        protected bool HasChanceToTakeEffect(CreatureComponent creature, ItemEventContext context)
        {
            // Skills that are not chance-based always pass this step.
            return !ChanceBased || CalculateChanceToTakeEffect(creature, context, Chance, ChanceReversed);
        }

        protected static bool CalculateChanceToTakeEffect(CreatureComponent creature, ItemEventContext context, int chance, bool chanceReversed = false)
        {
            int luckTrial = Attribute.DoLuckTrial(creature, context.Rng);
            // With chance 30, a normal skill needs a luck trial above 70, while a reversed one
            // needs a trial below 30.
            return (!chanceReversed) ? (luckTrial > 100 - chance) : (luckTrial < chance);
        }

        private bool HasChargesToTakeEffect(CreatureComponent creature)
        {
            // Needs at least one charge left. Non-charge skills skip the counter lookup.
            return !ChargeBased || creature.Counters[ChargeCounter] > 0;
        }

        protected void RemoveCharge(CreatureComponent creature)
        {
            if (ChargeBased)
            {
                creature.Counters[ChargeCounter]--;
            }
        }

        protected virtual bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            // The base skill never reports success, so without an override nothing after
            // TakeEffect ever happens.
            return false;
        }

        protected void TriggerSpriteEffect(CreatureComponent affectedCreature)
        {
            TriggerSpriteEffect(SpriteEffect, DisableSpriteEffectFlip, affectedCreature, affectedCreature.Flip);
        }

        protected static void TriggerSpriteEffect(string spriteEffect, bool disableFlip, CreatureComponent creature, SpriteFlipComponent creatureFlip)
        {
            if (spriteEffect != null)
            {
                // The effect copies the creature's TargetFlip unless flipping is disabled, in
                // which case it uses Flip.None.
                Flip spriteEffectFlip = (disableFlip) ? (Flip.None) : (creatureFlip.TargetFlip);
                creature.Dungeon.Effects.CreateEffect(creature.Point.Point, spriteEffect, spriteEffectFlip);
            }
        }

        protected void PlaySoundEffect(CreatureComponent affectedCreature)
        {
            var sound = Sound.Asset;
            // Playing is skipped when the sound asset is null.
            if (Asset.NotNull(sound))
            {
                AudioSystem.Play(sound, OverburdenedGame.CategorySound, 1, 0, 0);
            }
        }

        #endregion

        protected int DetermineAmount(CreatureComponent creature, ItemEventContext context, Range<int> amount)
        {
            // A scalar range returns its Min without a luck trial. A wider range is resolved by a
            // luck trial over it.
            if (!amount.IsScalar)
            {
                return Attribute.DoLuckTrialForRange(creature, context.Rng, amount);
            }
            else
            {
                return amount.Min;
            }
        }

        protected int DeterminePercentageAmount(CreatureComponent creature, ItemEventContext context, Range<int> amount, bool isPercentage, int maxValue)
        {
            var returnAmount = DetermineAmount(creature, context, amount);
            if (isPercentage)
            {
                // For example, a rolled 25 with maxValue 80 gives 20, and 33 of 10 gives 3.3,
                // which rounds to 3.
                returnAmount = (int)Math.Round(maxValue * (returnAmount / 100f));
            }
            return returnAmount;
        }

        protected CreatureComponent RetrieveTarget(ItemEventContext context)
        {
            // Returns the creature opposite the affected one: Creature when AffectsTarget is set,
            // and Target otherwise.
            return RetrieveCreature(context, !AffectsTarget);
        }

        private CreatureComponent RetrieveCreature(ItemEventContext context, bool reverse)
        {
            return (!reverse) ? (context.Creature) : (context.Target);
        }

        #endregion
    }
}
