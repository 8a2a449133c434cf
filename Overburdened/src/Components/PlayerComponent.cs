using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Microsoft.Xna.Framework;
using Overburdened.Components.Items;
using Overburdened.Input;

namespace Overburdened.Components
{
	/// <summary>
	/// Defines the player component, the one and only player.
	/// </summary>
	public class PlayerComponent : SolvaRel.Framework.Component
	{
#region Fields

		/// <summary>
		/// Name of the component. Will be Component.Name.
		/// </summary>
		public const string DefaultName = "Player";

		/// <summary>
		/// Key of the player component within its entity.
		/// </summary>
		public const string EntityKey = "Player";

		/// <summary>
		/// Name of the player entity.
		/// </summary>
		public const string EntityName = "PlayerEntity";

		/// <summary>
		/// Event raised when the end of the level has been reached.
		/// </summary>
		public event Action EndOfLevelReached;

		/// <summary>
		/// Event raised when the amount of gold changed.
		/// </summary>
		public event Action<int> GoldAmountChanged;

		/// <summary>
		/// Event raised when the inventory has been opened.
		/// </summary>
		public event Action InventoryOpened;

		/// <summary>
		/// Triggers when the player stays dead.
		/// </summary>
		public event Action StayDead;

		/// <summary>
		/// Triggers when the player is poisoned for the first time.
		/// </summary>
		public event Action PoisonedForTheFirstTime;

		/// <summary>
		/// Triggers when the player is hallucinating for the first time.
		/// </summary>
		public event Action HallucinatingForTheFirstTime;

		/// <summary>
		/// Triggers when the player has to select an item.
		/// </summary>
		public event Action<int, EntityBase> ItemSelectionRequired;
		
		/// <summary>
		/// 	<para>
		/// 		Key of the gold gained counter in the Counters property.
		///	</para>
		/// </summary>
		public const string CounterKeyGoldGained = "GoldGained";

		/// <summary>
		/// The time a single movement takes.
		/// </summary>
		public static readonly TimeSpan MovementTime = TimeSpan.FromSeconds(0.2);

		/// <summary>
		/// Holds the player's gold.
		/// </summary>
		private int gold;

		/// <summary>
		/// The game's random number generator.
		/// </summary>
		public readonly IRandomNumberGenerator Rng;

		public readonly List<Asset<SoundWave>> MumblingSounds = new List<Asset<SoundWave>>();

#endregion

#region Constructors

		/// <summary>
		/// Initializies a new instance of the <see cref="PlayerComponent" /> class.
		/// </summary>
		public PlayerComponent()
		{
			Name = DefaultName;
			Rng = SolvaRel.Game.Instance.Services.GetService<IRandomNumberService>();
			RightChoice = false;
			OnlyRandomSelection = true;
		}

#endregion

#region Methods

		/// <summary>
		/// Creates an instance of an entity of the player.
		/// </summary>
		/// <param name="assets">The asset provider instance to load the assets from.</param>
		/// <param name="dungeon">The dungeon the player belongs to.</param>
		/// <returns>An instance of <see cref="PlayerComponent" />.</returns>
		public static PlayerComponent CreateEntity(AssetProvider assets, DungeonComponent dungeon)
		{
			MovementComponent movementComponent = new MovementComponent();
			movementComponent.Timer.Interval = MovementTime;

			var result = new PlayerComponent
						 {
							 Controller = new InputControllerComponent(),
							 Movement = movementComponent,
							 Machine = new Machine()
						 };
			// The dungeon gets its player before the creature is built from that same dungeon.
			dungeon.Player = result;

			result.SpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
			result.MoveSounds = assets.Load<SerializableDictionary<string, AssetSource<SoundWave>>>(AssetPaths.Sound.PlayerMoveEffectsXml);
			result.SoundHitWall = assets.Load<SoundWave>(AssetPaths.Sound.PlayerHitWallWav);
			result.SoundDeath = assets.Load<SoundWave>(AssetPaths.Sound.PlayerDeathWav);
			result.SoundScabbardIn = assets.Load<SoundWave>(AssetPaths.Sound.ScabbardInWav);
			result.SoundScabbardOut = assets.Load<SoundWave>(AssetPaths.Sound.ScabbardOutWav);
			result.SoundPhase = assets.Load<SoundWave>(AssetPaths.Sound.Items.DuckWav);

			result.MumblingSounds.Add(assets.Load<SoundWave>(AssetPaths.Sound.PlayerMumble1Wav));
			result.MumblingSounds.Add(assets.Load<SoundWave>(AssetPaths.Sound.PlayerMumble2Wav));
			result.MumblingSounds.Add(assets.Load<SoundWave>(AssetPaths.Sound.PlayerMumble3Wav));
			result.MumblingSounds.Add(assets.Load<SoundWave>(AssetPaths.Sound.PlayerMumble4Wav));

			// PrepareCreature must run first: it sets Creature, which the skills, the entity setup
			// and the sprite flip below all read.
			result.PrepareCreature(assets, dungeon);
			result.PrepareDefaultSkills(assets);
			result.PrepareEntity();
			// PrepareMachine runs after PrepareEntity because each state's OnAdded looks the
			// player up through Machine.Entity, so the machine must already be on the entity.
			result.PrepareMachine();
			result.Movement.SpriteFlip = result.Creature.Flip;

			return result;
		}

		/// <summary>
		/// Prepares the creature
		/// </summary>
		/// <param name="assets"></param>
		private void PrepareCreature(AssetProvider assets, DungeonComponent dungeon)
		{
			// Creature
			var creature = new CreatureComponent(assets, dungeon, Movement);
			// The creature is activated before its sprite and attributes are set.
			creature.Activate();
			creature.Sprite.Source = new SpriteSheetSource(SpriteSheet, DefaultName);

			var startingAttributes = assets.Load<AttributesComponent>(dungeon.Mode.IsNightmare 
				?	AssetPaths.Entities.PlayerStartingAttributesNightmareXml
				:	AssetPaths.Entities.PlayerStartingAttributesXml);
			
			// Nightmare runs start from a separate attribute file; all other modes share the
			// normal one.
			creature.Attributes.CopyFrom(startingAttributes);
			var health = creature.Health;
			// Health starts at the largest int so that whatever bounds the health component
			// applies decide the real starting value.
			health.Health = int.MaxValue;
			// Death is subscribed here, so it runs for each death the health component reports.
			health.Death += Death;

			// The attack component
			creature.Attack.HitEffect = "Sword";
			creature.Attack.CriticalStrikeEffect = "CriticalStrike";
			creature.Attack.Sound = assets.Load<SoundWave>(AssetPaths.Sound.AttackWav);

			// Prepare the handling of changing health
			creature.Health.HealthChanged += HealthChanged;
			creature.Health.DamageSound = assets.Load<SoundWave>(AssetPaths.Sound.PlayerHurtWav);

			Creature = creature;
			// This one context is reused for every dungeon event the inventory fires for this
			// creature.
			contextDungeon = new ItemEventContext
							 {
								 Creature = creature
							 };
		}

		private void PrepareDefaultSkills(AssetProvider assets)
		{
			var inventory = Creature.Inventory;

			// Both default skills are chance-based with a chance of 1. The dodge reacts to
			// suffering damage and the critical strike to attacking.
			inventory.DefaultSkills.Add(new Items.Skills.DodgeItemEventSkill
			                  {
			                  	EventHandled = Enum<ItemEvent>.GetName(ItemEvent.SufferDamage),
			                  	ChanceBased = true,
			                  	Chance = 1,
			                  	SpriteEffect = "DodgePlayer",
			                  	Sound = assets.Load<SoundWave>(AssetPaths.Sound.EffectMissWav),
			                  });

			inventory.DefaultSkills.Add(new Items.Skills.CriticalStrikeItemEventSkill
			                  {
			                  	EventHandled = Enum<ItemEvent>.GetName(ItemEvent.Attacking),
			                  	ChanceBased = true,
			                  	Chance = 1,
			                  });
		}

		/// <summary>
		/// Prepares the entity
		/// </summary>
		private void PrepareEntity()
		{
			var entity = new Entity();
			entity.Name = EntityName;

			PrepareEntityComponents(entity);
		}

		private void PrepareEntityComponents(Entity entity)
		{
			// The player, controller and machine share one entity with the creature's components,
			// which states reach through Machine.Entity.
			entity.AddComponent(EntityKey, this, true);
			entity.AddComponent("Controller", Controller, true);
			entity.AddComponent("Machine", Machine, true);

			Creature.PrepareEntity(entity);
		}

		/// <summary>
		/// Prepares the machine
		/// </summary>
		private void PrepareMachine()
		{
			Machine.AddStateValue("Idle", new States.PlayerIdle());
			Machine.AddStateValue("HitWall", new States.PlayerHitWall());
			Machine.AddStateValue("Dead", new States.PlayerDead());
			Machine.AddStateValue("Attack", new States.PlayerAttack());
			Machine.AddStateValue("Move", new States.PlayerMove());
			Machine.AddStateValue("Resurrect", new States.PlayerResurrect());

			// The machine starts in Idle, the only state in which TryMoveInDirection does
			// anything.
			Machine.ChangeToStateValue("Idle");
		}

		/// <summary>
		/// When reaching the level end.
		/// </summary>
		public void OnEndOfLevelReached()
		{
			var handler = EndOfLevelReached;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// Tells the player's creatures that the player reached the next dungeon. This invokes special skills and items (eg. The Remains)
		/// </summary>
		public void FireNextDungeonReached()
		{
			Creature.Inventory.FireEvent(ItemEvent.NextDungeonReached, contextDungeon);
		}

		/// <summary>
		/// Ccalled after a new dungeon has been loaded to notify the skills that they should prepare for a new dungeon
		/// </summary>
		public void FireNextDungeonEntered()
		{
			Creature.Inventory.FireEvent(ItemEvent.NextDungeonEntered, contextDungeon);
		}

		/// <summary>
		/// Called when the gold amount of the player instance changes.
		/// </summary>
		/// <param name="oldValue">the previous gold amount.</param>
		private void OnGoldAmountChanged(int oldValue)
		{
			var handler = GoldAmountChanged;
			if (handler != null)
			{
				// Handlers receive the previous amount; the new one is read from Gold.
				handler(oldValue);
			}

			var counter = Creature.Counters;
			// The setter only calls this when the value really changed, so difference is never
			// zero here. For example, 10 to 25 adds 15 to GoldGained, and 25 to 5 gives -20, which
			// adds 20 to GoldSpent.
			var difference = Gold - oldValue;
			if (difference > 0)
			{
				counter[CounterKeyGoldGained] += difference;
			}
			else
			{
				counter["GoldSpent"] -= difference;
			}
		}

		/// <summary>
		/// Called when the player's health changes.
		/// </summary>
		/// <param name="oldHealth">The old health.</param>
		/// <param name="newHealth">the new health.</param>
		/// <param name="difference">The difference between old health and new health.</param>
		private void HealthChanged(int oldHealth, int newHealth, int difference)
		{
			// The shake is for damage that leaves the player alive. A drop to zero or below is
			// handled by Death, which uses its own shake.
			if (newHealth < oldHealth
				&& newHealth < Creature.Health.MaxHealth
				&& newHealth > 0)
			{
				OverburdenedGame.StartScreenShake(OverburdenedGame.ShakeDamage);
			}
		}

		/// <summary>
		/// Called when the player dies.
		/// </summary>
		/// <param name="oldHealth">The old health.</param>
		/// <param name="newHealth">The new health.</param>
		/// <param name="difference">The difference between old and new health.</param>
		private void Death(int oldHealth, int newHealth, int difference)
		{
			OverburdenedGame.StartScreenShake(OverburdenedGame.ShakeDeath);
			
			// Resurrected is read before HandleDeath so that JustResurrected can compare against
			// the value from before this death was handled.
			var resurrected = Creature.Resurrected;
			Creature.HandleDeath();

			// Check for resurrected
			if (Creature.JustResurrected(resurrected))
			{
				Machine.ChangeToStateValue("Resurrect");
			}
			else if (!Machine.IsCurrentValue("Dead"))
			{
				var attack = Creature.Attack;
				// The killer is only recorded when the player died in battle against a target that
				// carries a MonsterComponent with a descriptor. Otherwise KilledByMonster keeps
				// its previous value.
				if (attack.InBattle
					&& attack.Target != null)
				{
					var monsterComponent = attack.Target.Entity.GetComponent("Monster") as MonsterComponent;
					if (monsterComponent != null
						&& monsterComponent.Descriptor != null)
					{
						KilledByMonster = monsterComponent.Descriptor.Name;
					}
				}

				Machine.ChangeToStateValue("Dead");

				var stayDead = StayDead;
				if (stayDead != null)
				{
					stayDead();
				}
			}
		}

		/// <summary>
		/// Sheaths or unsheaths the sword.
		/// </summary>
		/// <param name="playSound">True to play sound at the end.</param>
		public void ToggleSword(bool playSound = true)
		{
			if (Creature.Health.IsAlive)
			{
				var sprite = Creature.Sprite;
				// The assignment flips the flag, and the flipped value picks the sprite and sound.
				// A dead player keeps both the flag and the sprite unchanged.
				var inSheathe = (SwordInScabbard = !SwordInScabbard);
				if (inSheathe)
				{
					sprite.Source = new SpriteSheetSource(SpriteSheet, "PlayerSwordInScabbard");
					if (playSound)
					{
						AudioSystem.Play(SoundScabbardIn, OverburdenedGame.CategorySound);
					}
				}
				else
				{
					sprite.Source = new SpriteSheetSource(SpriteSheet, DefaultName);
					if (playSound)
					{
						AudioSystem.Play(SoundScabbardOut, OverburdenedGame.CategorySound);
					}
				}
			}
		}

		public void StartAttacking()
		{
			Machine.ChangeToState("Attack");
		}

		/// <summary>
		/// When the input controller state specifies to open the inventory.
		/// </summary>
		public void OnInventoryOpened()
		{
			var handler = InventoryOpened;
			if (handler != null)
			{
				handler();
			}
		}

		public void TryMoveInDirection(Direction direction)
		{
			// Movement is only accepted while the machine is idle. In any other state the request
			// is dropped.
			var currentStateIdle = Machine.Current as States.PlayerIdle;
			if (currentStateIdle != null)
			{
				currentStateIdle.HandleDirection(SolvaRel.Game.Instance.GameTime, direction);
			}
		}

		public void PlayMoveSound()
		{
			var currentProfile = Creature.Dungeon.CurrentProfile;
			var moveSound = currentProfile.MoveSound;
			// A profile with no move sound, whether null, empty or blank, plays nothing. A
			// non-blank name must exist in MoveSounds, or the lookup fails.
			if (!string.IsNullOrWhiteSpace(moveSound))
			{
				var sound = MoveSounds.Value[moveSound];
				// The pitch varies randomly within ±0.33 so that repeated steps do not sound
				// identical.
				var pitch = OverburdenedGame.AppearanceRng.NextFloatBetween(-0.33f, 0.33f);
				AudioSystem.Play(sound, OverburdenedGame.CategorySound, 1, 0, pitch);
			}
		}

		public bool TryHallucinate()
		{
			var dungeon = Creature.Dungeon;
			var atPoint = Creature.Point.Point;

			// When the player is immune, only the notice is shown. HallucinationsToCreate stays
			// the same and no first-time event fires.
			if (HallucinationImmunity)
			{
				dungeon.Notifications.StartNotificationText(atPoint, "NotificationPoison", "Immune");
				return false;
			}
			// Each successful call adds one more view to create, so calls stack.
			HallucinationsToCreate++;

			dungeon.Effects.CreateEffect(atPoint, "Hallucination", Creature.Flip.Flip);
			dungeon.Notifications.StartNotificationText(atPoint, "NotificationPoison", "Hallucinating");

			// PoisonedForTheFirstTime fires at most once per player instance. The flag is never
			// reset here.
			if (!HasBeenPoisoned)
			{
				HasBeenPoisoned = true;
				var handler = PoisonedForTheFirstTime;
				if (handler != null)
				{
					handler();
				}
			}
			return true;
		}

		public void Hallucinating()
		{
			// HallucinatingForTheFirstTime likewise fires at most once per player instance.
			if (!HasBeenHallucinating)
			{
				HasBeenHallucinating = true;
				var handler = HallucinatingForTheFirstTime;
				if (handler != null)
				{
					handler();
				}
			}
		}

		public Asset<SoundWave> GetRandomMumbleSound()
		{
			// The pick uses the appearance generator, not Rng, so which sound plays does not
			// consume values from the game's own generator.
			return OverburdenedGame.AppearanceRng.NextItem(MumblingSounds);
		}

		/// <summary>
		/// Returns whether a listener was there to take the selection request.
		/// </summary>
		public bool HandleItemSelection(int level, EntityBase entityBase)
		{
			var handler = ItemSelectionRequired;
			if (handler != null)
			{
				handler(level, entityBase);
			}
			return handler != null;
		}
#endregion

		/// <summary>
		/// Context for the item events
		/// </summary>
		private ItemEventContext contextDungeon;

#region Properties

		/// <summary>
		/// The input controller of the player.
		/// </summary>
		public ControllerComponent Controller { get; private set; }

		/// <summary>
		/// The movement of the player
		/// </summary>
		public MovementComponent Movement { get; private set; }

		/// <summary>
		/// Gets the player's state machine.
		/// </summary>
		/// <value>A Machine instance.</value>
		public Machine Machine { get; private set; }

		/// <summary>
		/// Gets the creature component of the player.
		/// </summary>
		/// <value>A CreatureComponent instance.</value>
		public CreatureComponent Creature { get; private set; }

		/// <summary>
		/// Holds the player's sprite sheet.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SpriteSheet}" />.</value>
		public Asset<SpriteSheet> SpriteSheet { get; private set; }

		/// <summary>
		/// Holds the player's move sounds.
		/// </summary>
		public Asset<SerializableDictionary<string, AssetSource<SoundWave>>> MoveSounds { get; private set; }

		/// <summary>
		/// Holds the player's hit wall sound.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SoundWave}" />.</value>
		public Asset<SoundWave> SoundHitWall { get; private set; }

		/// <summary>
		/// Holds the player's death sound.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SoundWave}" />.</value>
		public Asset<SoundWave> SoundDeath { get; private set; }

		/// <summary>
		/// Holds the player's sound for sheathing the sword.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SoundWave}" />.</value>
		public Asset<SoundWave> SoundScabbardIn { get; set; }

		/// <summary>
		/// Holds the player's sound for unsheathing the sword.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SoundWave}" />.</value>
		public Asset<SoundWave> SoundScabbardOut { get; private set; }

		/// <summary>
		/// Holds the player's phase sound.
		/// </summary>
		/// <value>An instance of <see cref="SolvaRel.Assets.Asset{SoundWave}" />.</value>
		public Asset<SoundWave> SoundPhase { get; private set; }

		/// <summary>
		/// Gets or sets the amount of gold of this player instance.
		/// </summary>
		public int Gold
		{
			get { return gold; }
			set
			{
				// Negative amounts throw before anything is stored, so gold and GoldMax never go
				// below zero.
				Throw.ArgumentOutOfRange.If(value < 0, "value", value, "Gold must be positive or zero!");

				var oldValue = gold;
				gold = value;
				// Assigning the same amount raises no event and touches no counter.
				if (oldValue != gold)
				{
					// GoldMax only grows, so spending never lowers it.
					GoldMax = Math.Max(GoldMax, gold);
					OnGoldAmountChanged(oldValue);
				}
			}
		}

		/// <summary>
		/// Gets the maximum of gold the player has or had.
		/// </summary>
		public int GoldMax { get; private set; }

		/// <summary>
		/// Wether the sword is currently in the scabbard or not.
		/// </summary>
		public bool SwordInScabbard { get; private set; }

		/// <summary>
		/// True to allow the player to move through walls.
		/// </summary>
		public bool CanPhaseThroughWalls { get; set; }

		/// <summary>
		/// True to make the player immun to hallucinations.
		/// </summary>
		public bool HallucinationImmunity { get; set; }

		/// <summary>
		/// Amount of views to create until hallucination stops.
		/// </summary>
		public int HallucinationsToCreate { get; set; }

		/// <summary>
		/// True if the player has been poisoned before.
		/// </summary>
		private bool HasBeenPoisoned { get; set; }

		/// <summary>
		/// True if the player has been hallucinating before.
		/// </summary>
		private bool HasBeenHallucinating { get; set; }

		/// <summary>
		/// Whether the player is staying dead.
		/// </summary>
		public bool IsStayingDead
		{
			// The player counts as staying dead exactly while the machine is in the Dead state,
			// and the statistics take WasAlive from this.
			get { return Machine.IsCurrentValue("Dead"); }
		}

		/// <summary>
		/// Holds the name of the monster that killed the player.
		/// </summary>
		public String KilledByMonster
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the pickup that killed the player.
		/// </summary>
		public String KilledByPickup { get; set; }

		/// <summary>
		/// Holds the previous choice.
		/// </summary>
		public bool RightChoice { get; set; }

		/// <summary>
		/// Holds wether only random items will be selected.
		/// </summary>
		public bool OnlyRandomSelection { get; set; }

#endregion
	}

	/// <summary>
	/// States of the player.
	/// </summary>
	public class PlayerState : State
	{
		/// <summary>
		/// The effect played on the tile the player phases away from.
		/// </summary>
		public const string EffectPhaseThroughWalls = "PhaseThroughWalls";

#region Methods

		/// <summary>
		/// Is called while the state is added to the state machine.
		/// </summary>
		protected override void OnAdded<TKey>(TKey key)
		{
			base.OnAdded(key);
			// The lookup uses DefaultName while the component is added under EntityKey. It only
			// works because both constants are "Player", so they must be kept equal.
			Player = Machine.Entity.GetComponent(PlayerComponent.DefaultName) as PlayerComponent;
		}

		/// <summary>
		/// Gathers information about a target the player should move.
		/// </summary>
		/// <returns>An instance of <see cref="TargetMovement" />.</returns>
		protected TargetMovement GatherTargetMovementInfo()
		{
			// Every direction is checked against one shared result. A later direction replaces an
			// earlier one by the rules in DetectTargetMovement, and with equal times the later one
			// wins, in the order up, down, left, right.
			var result = TargetMovement.Empty;
			var controller = Player.Controller;

			DetectTargetMovement(controller.IsUp, controller.Up, Direction.Up, ref result);
			DetectTargetMovement(controller.IsDown, controller.Down, Direction.Down, ref result);
			DetectTargetMovement(controller.IsLeft, controller.Left, Direction.Left, ref result);
			DetectTargetMovement(controller.IsRight, controller.Right, Direction.Right, ref result);

			return result;
		}

		/// <summary>
		/// Determines wether specified state is pressed and if we can move somewhere when pressed and not by input.
		/// </summary>
		/// <param name="pressed">The pressed state.</param>
		/// <param name="inputState">The input state.</param>
		/// <param name="direction">The direction this input is for.</param>
		/// <param name="existingTarget">The new target data.</param>
		private void DetectTargetMovement(bool pressed, BufferedInputState inputState, Direction direction, ref TargetMovement existingTarget)
		{
			// Only pressed inputs change the target. A direction the player can move to beats any
			// blocked one; between two of the same kind, the smaller elapsed time wins.
			var elapsedTime = inputState.CurrentElapsedTime;
			if (pressed)
			{
				if (CanMoveTowards(direction))
				{
					// A blocked target is replaced by any movable direction, whatever its time.
					if (existingTarget.Pressed
						&& existingTarget.CanMoveTo)
					{
						if (elapsedTime <= existingTarget.ElapsedTime)
						{
							existingTarget.Replace(elapsedTime, direction, true);
						}
					}
					else
					{
						existingTarget.Replace(elapsedTime, direction, true);
					}
				}
				else if (existingTarget.Pressed)
				{
					// A blocked direction never replaces a movable target. It only replaces
					// another blocked one whose elapsed time is not smaller.
					if (!existingTarget.CanMoveTo
						&& elapsedTime <= existingTarget.ElapsedTime)
					{
						existingTarget.Replace(elapsedTime, direction);
					}
				}
				else
				{
					existingTarget.Replace(elapsedTime, direction);
				}
			}
		}

		/// <summary>
		/// Determines whether it is possible to move towards the target with the specified direction.
		/// </summary>
		/// <param name="direction">The direction to move.</param>
		/// <returns>true for allowed, false otherwise.</returns>
		protected bool CanMoveTowards(Direction direction)
		{
			return CanMoveTowards(Player.Creature.Dungeon, Player.Movement.Point, direction);
		}

		/// <summary>
		/// Determines whether it is possible to move towards the target with the specified direction.
		/// </summary>
		/// <param name="dungeon">The current dungeon.</param>
		/// <param name="from">The point to check.</param>
		/// <param name="direction">The direction to move.</param>
		/// <returns>true for allowed, false otherwise.</returns>
		public static bool CanMoveTowards(DungeonComponent dungeon, Point from, Direction direction)
		{
			var target = MovementComponent.CalculateTarget(from, direction);
			// The target tile must be inside the dungeon and not be a wall.
			return dungeon.IsValidTile(target) && !dungeon.IsWallTile(target);
		}

		/// <summary>
		/// Overridden to update the input controller with the appropriate input information of the game.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			var controller = Player.Controller;
			// The open-inventory event is raised on every update in which the controller reports
			// the inventory input, for any player state that calls this base method.
			if (controller.IsInventory)
			{
				Player.OnInventoryOpened();
			}
		}

		protected void HandleDeath()
		{
			var sprite = Player.Creature.Sprite;
			var source = sprite.Source;
			// The current sheet is kept and only the frame changes to "PlayerDead".
			sprite.Source = new SpriteSheetSource(source.SpriteSheet, "PlayerDead");
			AudioSystem.Play(Player.SoundDeath, OverburdenedGame.CategorySound);
		}
#endregion

		public PlayerComponent Player { get; private set; }

		/// <summary>
		/// Gathers information about a target to move the player to.
		/// </summary>
		public struct TargetMovement
		{
			/// <summary>
			/// True if any key has been pressed resulting in this movement target.
			/// </summary>
			public bool Pressed;

			/// <summary>
			/// The time of key press.
			/// </summary>
			public TimeSpan ElapsedTime;

			/// <summary>
			/// The direction to move.
			/// </summary>
			public Direction Direction;

			/// <summary>
			/// True if player can move this direction.
			/// </summary>
			public bool CanMoveTo;

			/// <summary>
			/// Replaces the values of the target movement.
			/// </summary>
			/// <param name="elapsedTime">The time the key has been pressed.</param>
			/// <param name="direction">The direction to move.</param>
			/// <param name="canMoveTo">True if the target is a valid target.</param>
			public void Replace(TimeSpan elapsedTime, Direction direction, bool canMoveTo = false)
			{
				// Any replacement marks the target as pressed. canMoveTo defaults to false, so
				// callers must pass true for reachable directions.
				Pressed = true;
				ElapsedTime = elapsedTime;
				Direction = direction;
				CanMoveTo = canMoveTo;
			}

			/// <summary>
			/// Empty is not pressed and carries the largest possible time, so the first pressed
			/// direction always takes its place.
			/// </summary>
			public static readonly TargetMovement Empty = new TargetMovement
															{
																Pressed = false,
																ElapsedTime = TimeSpan.MaxValue,
																CanMoveTo = false,
																Direction = Direction.None
															};
		}
	}

	/// <summary>
	/// Contains information about a player.
	/// </summary>
	public class PlayerStatistics
	{
		/// <summary>
		/// Backing field for <see cref="Name" />.
		/// </summary>
		private string name;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlayerStatistics" /> class.
		/// </summary>
		public PlayerStatistics() { Inventory = new List<string>(); Attributes = new AttributesComponent {Name = null}; }

		/// <summary>
		/// Collects all the statistical data required for the player profile.
		/// </summary>
		/// <param name="player">The player instance to collect from.</param>
		/// <param name="dungeon">The dungeon instance to collect from.</param>
		/// <returns>An instance of <see cref="PlayerStatistics" /> with the collected data.</returns>
		public static PlayerStatistics Collect(PlayerComponent player, DungeonComponent dungeon)
		{
			var result = new PlayerStatistics();

			// The story data is collected first and only reads state. The parts are independent,
			// since each fills its own properties.
			result.CollectStory(player, dungeon);
			result.CollectGeneral(player, dungeon);
			result.CollectAttributes(player);
			result.CollectInventory(player);

			return result;
		}

		/// <summary>
		/// Collect the story data.
		/// </summary>
		/// <param name="player">The player instance to collect from.</param>
		/// <param name="dungeon">The dungeon instance to collect from.</param>
		private void CollectStory(PlayerComponent player, DungeonComponent dungeon)
		{
			var profile = dungeon.CurrentProfile;

			ReachedId = profile.NameResumeId;
			ReachedIndex = profile.NameIndex;
			// WasAlive is the opposite of IsStayingDead, so a player who was resurrected counts as
			// alive.
			WasAlive = !player.IsStayingDead;
			KilledByMonster = player.KilledByMonster;
			KilledByPickup = player.KilledByPickup;
			RightChoice = player.RightChoice;
			WasNightmare = dungeon.Mode.IsNightmare;
			WasTreasury = dungeon.Mode.IsTreasury;
		}

		/// <summary>
		/// Collect the general statistic data.
		/// </summary>
		/// <param name="player">The player instance to collect from.</param>
		/// <param name="dungeon">The dungeon instance to collect from.</param>
		private void CollectGeneral(PlayerComponent player, DungeonComponent dungeon)
		{
			var counters = player.Creature.Counters;
			// Gold here is the total gained over the run, not the amount held at the end.
			Gold = counters[PlayerComponent.CounterKeyGoldGained];

			var pickups = dungeon.PickupDatabase.Descriptors.Value;
			// Each total sums the per-descriptor counters from its database. Descriptors missing
			// from the database are not counted.
			foreach(var pickup in pickups)
			{
				Pickups += counters[pickup.CounterKey];
			}

			var chests = dungeon.ChestDatabase.Descriptors.Value;
			foreach (var chest in chests)
			{
				Chests += counters[chest.CounterKey];
			}

			var monsters = dungeon.MonsterDatabase.Descriptors.Value;
			foreach (var monster in monsters)
			{
				Kills += counters[monster.CounterKey];
			}

			// Spent reads the "Shopping" counter, not the "GoldSpent" counter kept by the player.
			Spent = counters["Shopping"];
		}

		/// <summary>
		/// Collects all the attributes the player has.
		/// </summary>
		/// <param name="player">The player instance to collect from.</param>
		private void CollectAttributes(PlayerComponent player)
		{
			// Attributes and Inventory have public setters and can be set to null, so the
			// collectors recreate them before filling.
			if (Attributes == null)
			{
				Attributes = new AttributesComponent {Name = null};
			}

			// Every attribute type is written, so values already in Attributes are overwritten.
			foreach (var attribute in Enum<AttributeType>.GetValues())
			{
				Attributes.SetAttributeValue(attribute, player.Creature.GetAttributeValue(attribute));
			}
		}

		/// <summary>
		/// Collects the inventory the player has.
		/// </summary>
		/// <param name="player">The player instance to collect from.</param>
		private void CollectInventory(PlayerComponent player)
		{
			if (Inventory == null)
			{
				Inventory = new List<string>();
			}

			// Only item types whose slot holds a descriptor are listed. Items are stored by name,
			// one per occupied type.
			foreach(var itemType in Enum<Items.ItemType>.GetValues())
			{
				var itemDescriptor = player.Creature.Inventory[itemType];
				if (itemDescriptor != null)
				{
					Inventory.Add(itemDescriptor.Name);
				}
			}
		}

		public void FillInventory(InventoryComponent inventoryComponent)
		{
			if (Inventory != null)
			{
				var database = OverburdenedGame.ItemDatabase.IndexingByName;
				foreach (var item in Inventory)
				{
					// Null names and names missing from the item database are skipped. If two
					// names share a type, the later one in the list stays in that slot.
					if (item != null
						&& database.ContainsKey(item))
					{
						var itemDescriptor = database[item];
						inventoryComponent[itemDescriptor.Type] = itemDescriptor;
					}
				}

				// After a refill, no item counts as freshly picked up.
				inventoryComponent.LastPickedUp = null;
			}
		}

		/// <summary>
		/// Gets the value of a given attribute.
		/// </summary>
		/// <param name="attributeType"></param>
		/// <returns></returns>
		public int GetAttributeValue(AttributeType attributeType)
		{
			// With no attributes, every attribute reads as zero.
			if (Attributes == null)
			{
				return 0;
			}
			return Attributes.GetAttributeValue(attributeType);
		}

		/// <summary>
		/// Gets or sets the name of the player.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Names longer than 8 characters are cut, so "Adventurer" is stored as "Adventur".
				// Null is kept as null.
				if ((name = value) != null && name.Length > 8)
				{
					name = name.Substring(0, 8);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID given by <see cref="DungeonProfile.NameResumeId" />.
		/// </summary>
		public string ReachedId { get; set; }

		/// <summary>
		/// Gets or sets the index given by <see cref="DungeonProfile.NameIndex" />.
		/// </summary>
		public int ReachedIndex { get; set; }

		/// <summary>
		/// Gets or sets if the player has been alive at the end.
		/// </summary>
		public bool WasAlive { get; set; }

		/// <summary>
		/// Gets or sets the monster type the player has been killed by.
		/// </summary>
		public string KilledByMonster { get; set; }

		/// <summary>
		/// Gets or sets the pickup the player has been killed by.
		/// </summary>
		public string KilledByPickup { get; set; }

		/// <summary>
		/// Holds the previous choice.
		/// </summary>
		public bool RightChoice { get; set; }

		/// <summary>
		/// Gets or sets wether the last game was played in nightmare mode.
		/// </summary>
		/// <value>
		/// True if the last game was played in nightmare mode, otherwise false.
		/// </value>
		public bool WasNightmare { get; set; }

		/// <summary>
		/// Gets or sets wether the last game was played in treasury mode.
		/// </summary>
		/// <value>
		/// True if the last game was played in treasury mode, otherwise false.
		/// </value>
		public bool WasTreasury { get; set; }

		/// <summary>
		/// Gets wether the last game was played in normal mode.
		/// </summary>
		/// <value>
		/// True if the last game was played neither in nightmare nor in treasury mode, otherwise false.
		/// </value>
		[System.Xml.Serialization.XmlIgnore]
		public bool WasNormalMode
		{
			// This value is derived from the two stored flags, so it is left out of XML
			// serialization.
			get { return !WasNightmare && !WasTreasury;  }
		}

		/// <summary>
		/// Gets or sets the amount of gold the player collected.
		/// </summary>
		public int Gold { get; set; }

		/// <summary>
		/// Gets or sets the amount of pickups the player collected.
		/// </summary>
		public int Pickups { get; set; }

		/// <summary>
		/// Gets or sets the amount of chests the player collected.
		/// </summary>
		public int Chests { get; set; }

		/// <summary>
		/// Gets or sets the amount of monsters the player killed.
		/// </summary>
		public int Kills { get; set; }

		/// <summary>
		/// Gets or sets the amount of gold spent on shopping.
		/// </summary>
		public int Spent { get; set; }

		/// <summary>
		/// Gets or sets the player's attributes.
		/// </summary>
		public AttributesComponent Attributes { get; set; }

		/// <summary>
		/// Gets or sets all the inventory IDs.
		/// </summary>
		public List<string> Inventory { get; set; }

		public int Index { get; set; }
	}
}
