/*
 * A pooled monster that is configured from a MonsterDescriptor on Activate and cleared again on
 * Deactivate. CreateEntity builds the CreatureComponent and an Entity holding this component and
 * an InteractionComponent, so the same object can be reused for different monster types. When the
 * player interacts with it, a battle starts. When its health's Death event fires, the monster
 * plays a death sound, leaves a corpse and counts the kill. It then either hides and resurrects
 * after a timer, or pays out gold and is removed from the dungeon. Update only advances the
 * resurrect timer.
 */
namespace Overburdened.Components
{
    using System;

    using SolvaRel;
    using SolvaRel.Assets;
    using SolvaRel.Framework;
    using SolvaRel.Graphics;
    using SolvaRel.Physics;
    using SolvaRel.Sound;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Maths;

    using Microsoft.Xna.Framework;

    using Overburdened.Components.Items;
    using Overburdened.Components.Items.Skills;

    public class MonsterComponent : UpdateableComponent
    {
        public const string DefaultName = "Monster";

        public const string EntityKey = "Monster";

        public const string EntityName = EntityKey + "Entity";

        private readonly TimerComponent resurrectTimer;

        private readonly IRandomNumberGenerator rng;

        private readonly AttributeBonusEventContext attributeContext;

        private readonly BonusEventContext bonusContext;

        private readonly InteractionComponent interaction;

        public MonsterComponent()
        {
            this.Name = DefaultName;
            this.resurrectTimer = new TimerComponent
            {
                OnFinish = this.OnResurrect
            };

            // The random number generator comes from the game's service container, so a
            // MonsterComponent can only be built once the game instance and its
            // IRandomNumberService exist.
            this.rng = ((Microsoft.Xna.Framework.Game)SolvaRel.Game.Instance).Services.GetService<IRandomNumberService>();

            // The context is fixed to Luck and reused for every gold-loot trial, so that roll is
            // not allocated per kill.
            this.attributeContext = new AttributeBonusEventContext()
            {
                AttributeType = AttributeType.Luck
            };
            this.bonusContext = new BonusEventContext();

            // Only the first callback is supplied. Interacting with the monster calls
            // InteractWith, and the second slot is left null.
            this.interaction = new InteractionComponent(
                this.InteractWith,
                null);
        }

        public MonsterDescriptor Descriptor
        { get; private set; }

        public CreatureComponent Creature
        { get; private set; }

        public AssetProvider Assets
        { get; private set; }

        private SpriteComponent Corpse
        { get; set; }

        public Action<Point> StayDead
        { get; set; }

        /// <summary>
        /// Creates the component and its entity once. Activate must still be called with a
        /// descriptor before the monster is usable. The creature draws its items from the monster
        /// item database, not the player's.
        /// </summary>
        public static MonsterComponent CreateEntity(
            AssetProvider assets,
            DungeonComponent dungeon)
        {
            var point = new PointComponent();
            var creature = new CreatureComponent(
                assets,
                dungeon,
                dungeon.MonsterDatabase.MonsterItems,
                point);
            var comp = new MonsterComponent()
            {
                Creature = creature,
                Assets = assets
            };

            comp.PrepareEntity();
            return comp;
        }

        private void PrepareEntity()
        {
            var entity = new Entity()
            {
                Name = EntityName
            };

            entity.AddComponent(EntityKey, this, autoConfigure: true);
            entity.AddComponent(
                "Interaction",
                this.interaction,
                autoConfigure: true);

            this.Creature.PrepareEntity(entity);
        }

        /// <summary>
        /// Every reference-type setting made here is undone in Deactivate. The Death subscription
        /// in particular must be paired, or a reused monster would run Death twice per kill.
        /// </summary>
        public void Activate(Point coordinate, MonsterDescriptor descriptor)
        {
            Throw.ArgumentNull.IsNull(descriptor, nameof(descriptor));

            this.Creature.Activate();
            this.Creature.Point.Point = coordinate;
            this.Descriptor = descriptor;

            // Set up creature
            this.Creature.Tags = descriptor.Tags;
            // The descriptor's Sprite must be a key in the creature's sprite table.
            this.Creature.Sprite.Sprite = this.Creature.SpriteSheet.Value.SpriteTable[this.Descriptor.Sprite];
            this.Creature.Sprite.BorderColor = descriptor.BorderColor;

            // Each activation faces the monster left or right with even odds.
            this.Creature.Flip.StopFlip(
                this.rng.NextBool(0.5) ? Direction.Left : Direction.Right);
            this.Creature.Attributes.CopyFrom(this.Descriptor.Attributes);
            this.Creature.Health.Health = int.MaxValue;
            this.Creature.Health.Death += this.Death;
            // A descriptor with no ItemLayouts leaves the inventory as it was, which Deactivate
            // left empty.
            this.Descriptor.ItemLayouts?.FillInventory(this.Creature.Inventory, this.rng);

            this.Creature.Attack.HitEffect = this.Descriptor.HitEffect;
            this.Creature.Attack.CriticalStrikeEffect = this.Descriptor.CriticalStrikeEffect;
            // An attack sound is loaded only when the descriptor names one. Otherwise Attack.Sound
            // keeps the null that Deactivate left.
            if (this.Descriptor.SoundAttack != null)
            {
                this.Creature.Attack.Sound = this.Assets.Load<SoundWave>(
                    this.Descriptor.SoundAttack ?? AssetPaths.Sound.AttackWav);
            }

            // The hurt sound falls back to the shared monster hurt sound.
            this.Creature.Health.DamageSound = this.Assets.Load<SoundWave>(
                    this.Descriptor.SoundHurt ?? AssetPaths.Sound.Monsters.MonsterHurtWav);
        }

        public void Deactivate()
        {
            this.Descriptor = null;

            this.Creature.Deactivate();

            // Reset creature
            this.Creature.Tags = Tags.None;
            this.Creature.Sprite.Sprite = Sprite.Empty;
            this.Creature.Flip.StopFlip(null);
            this.Creature.Health.Death -= this.Death;
            this.Creature.Inventory.Clear();
            this.Creature.Attack.HitEffect = null;
            this.Creature.Attack.CriticalStrikeEffect = null;
            this.Creature.Attack.Sound = null;

            // Reset monster
            this.resurrectTimer.Stop();
            this.Corpse = null;
            this.StayDead = null;
        }

        /// <summary>
        /// The player always attacks first, and the battle between the two Attack components uses
        /// the player's Rng. InteractionResult.None is always returned.
        /// </summary>
        private InteractionResult InteractWith(PlayerComponent player)
        {
            player.StartAttacking();

            AttackComponent.StartBattle(player.Creature.Attack, this.Creature.Attack, player.Rng);
            return InteractionResult.None;
        }

        private void Death(int oldHealth, int newHealth, int difference)
        {
            // Resurrected is read before HandleDeath, because JustResurrected compares it with the
            // state after HandleDeath to decide whether this death leads to a resurrection.
            bool wasResurrected = this.Creature.Resurrected;
            this.Creature.HandleDeath();

            // Play death sound
            Asset<SoundWave> deathSound = this.LoadDeathSound();
            // The sound is skipped while the same wave is still playing, so several monsters dying
            // together do not stack the same sound.
            if (!AudioSystem.IsPlaying(deathSound))
            {
                AudioSystem.Play(deathSound, OverburdenedGame.CategorySound);
            }

            var dungeon = this.Creature.Dungeon;
            this.Corpse = dungeon.CreateCorpse(
                this.Creature.Point.Point,
                this.Descriptor.SpriteCorpse,
                this.Creature.Flip.Flip);

            this.Creature.Attack.StopBattling();

            var player = dungeon.Player;
            // CounterKey is "Monster" plus the descriptor name, so kills are counted per type. The
            // count goes up on every death, including one that is followed by a resurrection.
            player.Creature.Counters[this.Descriptor.CounterKey] += 1;
            if (this.Creature.JustResurrected(wasResurrected))
            {
                // The Sprite component is reconfigured with false, false here, and OnResurrect
                // later reconfigures it with false, true.
                this.Entity.ConfigureComponent("Sprite", false, false);

                this.resurrectTimer.Restart();
                // The timer is restarted before the interval is assigned from the descriptor. The
                // default resurrect time is 0.6 seconds.
                this.resurrectTimer.Interval = TimeSpan.FromSeconds(this.Descriptor.ResurrectTimeInSeconds);

                if (player.Creature.Health.IsAlive)
                {
                    // Adjusted only while the player lives. OnResurrect applies the opposite
                    // change under the same check.
                    ++player.Controller.IsActiveCounter;
                }
            }
            else
            {
                this.HandlePlayerLootGold();
                OverburdenedGame.TryUnlockMonster(this.Descriptor.UnlockKillEvent);

                // The point and the StayDead callback are read before RemoveMonster. If that call
                // leads to Deactivate, StayDead is null afterwards and the point would belong to a
                // monster that has been reset.
                Point point = this.Creature.Point.Point;
                var node = this.StayDead;
                dungeon.RemoveMonster(this);
                node?.Invoke(point);
            }
        }

        /// <summary>
        /// Falls back to the hurt sound, so a monster with no SoundDeath sounds the same when hurt
        /// and when killed.
        /// </summary>
        private Asset<SoundWave> LoadDeathSound()
        {
            return this.Assets.Load<SoundWave>(
                this.Descriptor.SoundDeath ?? AssetPaths.Sound.Monsters.MonsterHurtWav);
        }

        /// <summary>
        /// Gold is awarded only while the player is alive. The descriptor's GoldBonus range goes
        /// through a luck trial, and the result is then passed through the player's GoldLoot bonus
        /// event. The total is added even when it is zero, but a notification appears only for a
        /// positive amount.
        /// </summary>
        private void HandlePlayerLootGold()
        {
            var dungeon = this.Creature.Dungeon;
            var player = dungeon.Player;
            var playerCreature = player.Creature;

            if (playerCreature.Health.IsAlive)
            {
                int gold = Attribute.DoLuckTrialEventForBonusValue(
                    playerCreature,
                    ItemEvent.GoldLoot,
                    this.rng,
                    this.Descriptor.GoldBonus,
                    this.attributeContext);
                gold = Bonus.DoBonusEvent(playerCreature, ItemEvent.GoldLoot, gold, this.bonusContext);
                player.Gold += gold;

                if (gold > 0)
                {
                    dungeon.Notifications.StartNotification(
                        playerCreature.Point.Point,
                        "NotificationGold",
                        gold);
                }
            }
        }

        /// <summary>
        /// Reverses the hidden state set in Death: it removes the corpse, restores health to
        /// ResurrectHealth and shows the sprite again. It plays the resurrect sound, or the death
        /// sound when there is none, and stops the timer so that it fires once.
        /// </summary>
        private void OnResurrect(TimerComponent t)
        {
            var dungeon = this.Creature.Dungeon;
            dungeon.RemoveCorpse(this.Corpse);
            this.Corpse = null;

            this.Creature.Health.Health = this.Creature.ResurrectHealth;
            this.Entity.ConfigureComponent("Sprite", false, true);
            if (this.Descriptor.SoundResurrect != null)
            {
                AudioSystem.Play(
                    this.Assets.Load<SoundWave>(this.Descriptor.SoundResurrect),
                    OverburdenedGame.CategorySound);
            }
            else
            {
                AudioSystem.Play(this.LoadDeathSound(), OverburdenedGame.CategorySound);
            }

            var player = dungeon.Player;
            if (player.Creature.Health.IsAlive)
            {
                --player.Controller.IsActiveCounter;
            }

            t.Stop();
        }

        public override void Update(GameTime gameTime)
        {
            this.resurrectTimer.Update(gameTime);
        }
    }
}
