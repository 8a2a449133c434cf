namespace Overburdened.Components
{
	using Items;
	using Items.Skills;
	using SolvaRel;
	using SolvaRel.Assets;
	using SolvaRel.Framework;
	using SolvaRel.Physics;
	using SolvaRel.Sound;
	using SolvaRel.Utility;
	using SolvaRel.Utility.Maths;
	using System;
	using Microsoft.Xna.Framework;

	/// <summary>
	///		Component that handles the melee combat related things.
	/// </summary>
	public class AttackComponent : UpdateableComponent
	{
		/// <summary>
		///		The default name for this component.
		/// </summary>
		public const string DefaultName = "Attack";

		/// <summary>
		///		The key this component is registered within an entity.
		/// </summary>
		public const string EntityKey = "Attack";

		/// <summary>
		/// Fraction of the distance to the target tile that the attacker lunges before the hit
		/// lands. The retreat scales this same distance back down to zero.
		/// </summary>
		public const float AttackDistance = 0.66f;

		/// <summary>
		///		How much time has to pass to make a full movement towards the target while attacking.
		/// </summary>
		public const double SecondsAttack = 0.075;

		/// <summary>
		///		How much time has to pass to return back to the attacker's old position.
		/// </summary>
		public const double SecondsRetreat = 0.25;

		/// <summary>
		/// Length of the squash-and-stretch that plays in the attack direction when a lunge begins.
		/// </summary>
		private readonly static TimeSpan StretchAttackInterval = TimeSpan.FromSeconds(0.15);

		private readonly TimerComponent timerAttack, timerRetreat = new TimerComponent();

		private readonly AttributeBonusEventContext initiativeContext;

		private readonly BattleEventContext attackContext;

		private readonly DamageEventContext damageContext;

		private readonly ItemEventContext creatureKillContext;

		/// <summary>
		/// Backing fields, so the setters can mask each flag with its matching immunity.
		/// </summary>
		private bool interrupted, inFear;

		/// <summary>
		///		Initializes a new attack component for the given creature.
		/// </summary>
		/// <param name="creature">The creature that performs the attacks.</param>
		public AttackComponent(CreatureComponent creature)
		{
			Name = DefaultName;
			Creature = creature;

			// Both timers are created stopped. StartAttacking and StartRetreating restart them for
			// each strike.
			timerAttack = new TimerComponent(TimeSpan.FromSeconds(SecondsAttack), false, null, default(TimerComponent.AutoComplete));
			timerRetreat = new TimerComponent(TimeSpan.FromSeconds(SecondsRetreat), false, null, default(TimerComponent.AutoComplete));

			// These contexts are reused for every event so no allocation happens per strike. Each
			// one is reset after its event so bonuses from one strike do not leak into the next.
			initiativeContext = new AttributeBonusEventContext { AttributeType = AttributeType.Speed };
			attackContext = new BattleEventContext { AttributeType = AttributeType.Attack };
			damageContext = new DamageEventContext();
			creatureKillContext = new ItemEventContext();
		}

		/// <summary>
		///		Starts a melee battle between the attackers.
		/// </summary>
		/// <param name="a">Melee attacker one.</param>
		/// <param name="b">Melee attacker two.</param>
		/// <param name="rng">The rng to use in the first move distribution.</param>
		public static void StartBattle(AttackComponent a, AttackComponent b, IRandomNumberGenerator rng)
		{
			// Both sides enter the battle state before initiative is decided, because the
			// initiative events read Target, which StartBattle sets.
			a.StartBattle(b.Creature);
			b.StartBattle(a.Creature);

			// Turns both sprites to face each other before the first lunge.
			UpdateBattleSpriteFlip(a.Creature, b.Creature);

			// Speed decides the opening strike only when neither side has AlwaysInitiate.
			if (!a.AlwaysInitiate && !b.AlwaysInitiate)
			{
				StartBattleBasedOnSpeed(a, b, rng);
				return;
			}

			StartBattleAlwaysInitiate(a, b, rng);
		}

		private static void StartBattleBasedOnSpeed(AttackComponent a, AttackComponent b, IRandomNumberGenerator rng)
		{
			// The higher initiative strikes first. A tie falls back to a luck trial.
			int result = a.DetermineInitiative().CompareTo(b.DetermineInitiative());
			if (result < 0)
			{
				b.StartAttacking();
				return;
			}

			if (result > 0)
			{
				a.StartAttacking();
				return;
			}

			StartBattleDoLuckTrial(a, b, rng);
		}

		private static void StartBattleAlwaysInitiate(AttackComponent a, AttackComponent b, IRandomNumberGenerator rng)
		{
			// The results are discarded. The calls still fire the Initiative item events for both
			// sides, just as on the speed path.
			a.DetermineInitiative();
			b.DetermineInitiative();

			// When both sides always initiate, the flags cancel out and luck decides.
			if (a.AlwaysInitiate && b.AlwaysInitiate)
			{
				StartBattleDoLuckTrial(a, b, rng);
				return;
			}

			if (a.AlwaysInitiate)
				a.StartAttacking();
			else
				b.StartAttacking();
		}

		private static void UpdateBattleSpriteFlip(CreatureComponent a, CreatureComponent b)
		{
			Point aPoint = a.Point.Point, bPoint = b.Point.Point;

			a.Flip.LastDirection = FromCoordinate(a.Flip.LastDirection, bPoint.Sub(aPoint));
			b.Flip.LastDirection = FromCoordinate(b.Flip.LastDirection, aPoint.Sub(bPoint));
		}

		/// <summary>
		/// Keeps the previous facing when the offset maps to none of the four directions, so the
		/// sprite does not flip for such offsets.
		/// </summary>
		private static Direction? FromCoordinate(Direction? lastDirection, Point coordinate)
		{
			Direction? currentDirection = coordinate.FromFourWayCoordinate();
			if (!currentDirection.HasValue)
				return lastDirection;

			return currentDirection.GetValueOrDefault();
		}

		private static void StartBattleDoLuckTrial(AttackComponent a, AttackComponent b, IRandomNumberGenerator rng)
		{
			int luckA = a.DetermineInitiativeLuck(rng), luckB = b.DetermineInitiativeLuck(rng);
			// Equal luck results go to a, the first argument.
			if (luckA >= luckB)
				a.StartAttacking();
			else
				b.StartAttacking();
		}

		/// <summary>
		/// Resets the per-battle flags. Fear held at battle start is latched into
		/// StartedBattleInFear and InFear is cleared, so fear gained later in the battle is tracked
		/// separately.
		/// </summary>
		private void StartBattle(CreatureComponent target)
		{
			InBattle = true;

			Canceled = Interrupted = false;
			StartedBattleInFear = InFear;
			InFear = Jab = InJab = false;

			Target = target;
			// The target tile is captured once. The lunge, the hit effect and the attack direction
			// use this point even if the target moves.
			TargetPoint = Target.Point.Point;
		}

		private int DetermineInitiative()
		{
			// The shared context is filled for this event only and reset afterwards, so speed
			// bonuses do not carry into a later luck trial.
			initiativeContext.Creature = Creature;
			initiativeContext.Target = Target;
			initiativeContext.AttributeType = AttributeType.Speed;

			Creature.Inventory.FireEvent(ItemEvent.Initiative, initiativeContext);
			int attributeValue = Attribute.DetermineInitiative(Creature, initiativeContext);

			initiativeContext.Reset();

			return attributeValue;
		}

		private int DetermineInitiativeLuck(IRandomNumberGenerator rng)
		{
			initiativeContext.Creature = Creature;
			initiativeContext.Target = Target;
			initiativeContext.AttributeType = AttributeType.Luck;

			Creature.Inventory.FireEvent(ItemEvent.Initiative, initiativeContext);
			int attributeValue = Attribute.DoLuckTrial(Creature, rng, initiativeContext);

			initiativeContext.Reset();

			return attributeValue;
		}

		/// <summary>
		/// initiative is true for the opening strike. A counterstrike passes false, and a jab
		/// passes on the current value. Interruption only stops strikes made without initiative.
		/// </summary>
		public void StartAttacking(bool initiative = true)
		{
			Initiative = initiative;

			bool interrupted = IsAttackInterrupted, feared = HandleFear();
			// A skipped strike plays no animation and deals no hit. It still goes through
			// HandleAttackFinished, so the battle continues or ends as usual.
			if (interrupted || feared || Canceled)
			{
				HandleAttackFinished();
				return;
			}

			// Only one phase runs at a time, so the retreat is stopped when a new lunge starts.
			timerAttack.Restart();
			timerRetreat.Stop();

			Direction? attackDirection = AttackDirection;
			if (attackDirection.HasValue)
			{
				SpriteStretchComponent stretch = Creature.Stretch;
				stretch.Easing = Ease.ExponentialOut;
                Creature.Stretch.Activate(StretchAttackInterval, attackDirection.Value, 0.25f, -0.25f);
			}
		}

		/// <summary>
		/// Fear from the battle start skips every strike of this creature until StopBattling. Fear
		/// gained mid-battle skips one strike and is then consumed.
		/// </summary>
		private bool HandleFear()
		{
			if (StartedBattleInFear)
				return true;

			bool isInFear = InFear;
			InFear = false;
			return isInFear;
		}

		public override void Update(GameTime gameTime)
		{
			// Retreat is updated before attack. When the attack finishes this frame, the freshly
			// restarted retreat timer first advances on the next frame.
			timerRetreat.Update(gameTime);
			if (timerRetreat.IsStarted)
				UpdateRetreating();

			timerAttack.Update(gameTime);
			if (timerAttack.IsStarted)
				UpdateAttacking();
		}

		private void UpdateAttacking()
		{
			if (timerAttack.IsFinished)
			{
				// A miss is assumed first. HandleDamageInflicted clears HitMissed and
				// HandleHitDodged sets HitDodged if they are reported while HitTarget runs.
				HitMissed = true;
				HitDodged = false;

				int damage;
				bool isCriticalStrike;
				HitTarget(out damage, out isCriticalStrike);
				if (HitMissed)
					PlayMissEffects();
				else
				{
					PlayHitEffects(damage, isCriticalStrike);
					HandleCreatureKilled();
				}
				StartRetreating();
				return;
			}

			// The cubic ease-in makes the lunge accelerate. At half time the offset is 0.125 *
			// 0.66 = 0.0825 of the distance to the target.
			float completion = Ease.CubicIn(timerAttack.Completion, 0, 1) * AttackDistance;
			Vector2 current, direction;
			CalculateDirection(out current, out direction);
			Creature.Point.Position.Value = current + (completion * direction);
		}

		private void HitTarget(out int damage, out bool isCriticalStrike)
		{
			damage = 0;
			isCriticalStrike = false;

			// Counters are keyed by the event's name.
			Creature.Counters[Enum<ItemEvent>.GetName(ItemEvent.Attacking)]++;

			attackContext.SetUp(Creature, Target);
			Creature.Inventory.FireEvent(ItemEvent.Attacking, attackContext);
			// Item handlers may mark the hit as missed during the event. Damage is applied only
			// when they do not.
			if (!attackContext.HitMissed)
			{
				isCriticalStrike = attackContext.IsCriticalStrike;
				damage = Target.Health.Damage(Attribute.DetermineAttackPower(Creature, attackContext),
					isCriticalStrike, Creature);
			}
			attackContext.Reset();
		}

		public void HandleDamageInflicted(int damage, bool isCriticalStrike)
		{
			HitMissed = false;

			damageContext.SetUp(Creature, Target, damage, isCriticalStrike);
			Creature.Inventory.FireEvent(ItemEvent.InflictDamage, damageContext);
			damageContext.Reset();
		}

		public void HandleHitDodged()
			=> HitDodged = true;

		private void PlayMissEffects()
		{
			// A dodged hit shows no "Missed" text.
			if (!HitDodged)
				Creature.Dungeon.Notifications.StartNotificationText(Creature.Point.Point, "NotificationMiss", "Missed");
		}

		private void PlayHitEffects(int damage, bool isCriticalStrike)
		{
			// A critical strike uses CriticalStrikeEffect and falls back to HitEffect when it is
			// null. When both are null, no effect plays.
			string effect = isCriticalStrike ? CriticalStrikeEffect ?? HitEffect : HitEffect;
			if (effect != null)
				Creature.Dungeon.Effects.CreateEffect(TargetPoint, effect, Creature.Flip.TargetFlip);

			if (Asset.NotNull(Sound))
			{
				AudioSystem.Play(Sound, OverburdenedGame.CategorySound, 1f, 0f,
					OverburdenedGame.AppearanceRng.NextFloatBetween(-0.5f, 0.5f));
			}

			if (isCriticalStrike)
				StartDamageNotification(Target, damage, OverburdenedGame.Colors.Value["CriticalStrikeNotification"]);
			else
				StartDamageNotification(Target, damage);
		}

		/// <summary>
		///		Instantiates a new damage notification at the target's location.
		/// </summary>
		/// <param name="target">The creature that suffered the damage.</param>
		/// <param name="damage">The amount of damage that is going to be displayed within the notification.</param>
		public static void StartDamageNotification(CreatureComponent target, int damage)
			=> StartDamageNotification(target, damage, Color.White);

		/// <summary>
		///		Instantiates a new damage notification at the target's location.
		/// </summary>
		/// <param name="target">The creature that suffered the damage.</param>
		/// <param name="damage">The amount of damage that is going to be displayed within the notification.</param>
		/// <param name="color">The color of the damage that is going to be displayed within the notification.</param>
		public static void StartDamageNotification(CreatureComponent target, int damage, Color color)
		{
			target.Dungeon.Notifications.StartNotification(target.Point.Point, "NotificationDamage", damage, color, false);
		}

		private void HandleCreatureKilled()
		{
			// Kill events and the kill counter fire only after a non-missed hit leaves the target
			// dead.
			if (!Target.Health.IsAlive)
			{
				var itemEvent = ItemEvent.CreatureKilled;
				creatureKillContext.SetUp(Creature, Target);
				Creature.Inventory.FireEvent(itemEvent, creatureKillContext);
				creatureKillContext.Reset();

				Creature.Counters[Enum<ItemEvent>.GetName(itemEvent)]++;
			}
		}

		private void StartRetreating()
		{
			timerAttack.Stop();

			// A canceled strike skips the retreat animation.
			if (Canceled)
			{
				HandleAttackFinished();
				return;
			}

			timerRetreat.Restart();
		}

		private void UpdateRetreating()
		{
			if (timerRetreat.IsFinished)
			{
				HandleAttackFinished();
				return;
			}

			// The attacker is moving back: AttackDistance scaled by the part of the retreat time that is left,
			// yielding a continuous interpolation backwards.
			float completion = timerRetreat.Completion;
			Vector2 current, direction;
			CalculateDirection(out current, out direction);
			Creature.Point.Position.Value = current + (((1f - completion) * AttackDistance) * direction);
		}

		private void HandleAttackFinished()
		{
			// Snaps back to the tile centre so no partial lunge offset remains.
			Creature.Point.Position.Value = PointComponent.PointToPosition(Creature.Point.Point);

			timerRetreat.Stop();

			// A jab lets the same creature strike again, keeping its Initiative, and InJab marks
			// that follow-up. Otherwise the initiator's target counterstrikes without initiative.
			// After that counter, Initiative is false, so the battle ends: one strike per side
			// plus jabs.
			if (Jab && !Canceled)
			{
				Jab = false;
				InJab = true;
				HandleBattleContinued(Creature, Initiative);
			}
			else if (Initiative && !Canceled)
				HandleBattleContinued(Target);
			else
				HandleBattleFinished();
		}

		private void HandleBattleContinued(CreatureComponent nextAttacker, bool initiative = false)
		{
			// Reflected damage is applied to this creature before the next strike, so it may die
			// here and hand over no further turn.
			CreatureComponent current = Target;

			HandleReflectedDamage();
			if (Canceled)
			{
				if (current.Health.IsAlive)
					current.Attack.StopBattling();
				StopBattling();

				return;
			}

			// The next strike happens only while both creatures live. If this creature died, the
			// surviving target is stopped. If the target died, only this creature is stopped.
			if (current.Health.IsAlive)
			{
				if (Creature.Health.IsAlive)
				{
					nextAttacker.Attack.StartAttacking(initiative);
					return;
				}
				else
					current.Attack.StopBattling();

			}
			else
				StopBattling();
		}

		private void HandleBattleFinished()
		{
			// Only a living target is stopped here.
			if (Target != null && Target.Health.IsAlive)
				Target.Attack.StopBattling();

			HandleReflectedDamage();
			StopBattling();
		}

		private void HandleReflectedDamage()
		{
			// Reflected damage gathered during the turn is applied once, at turn end, with the
			// target as its source, and is then cleared.
			if (ReflectedDamage > 0)
			{
				int damage = Creature.Health.HandleDamageSuffered(ReflectedDamage, false, Target, true);
				StartDamageNotification(Creature, damage, OverburdenedGame.Colors.Value["ReflectedDamageNotification"]);
				ReflectedDamage = 0;
			}
		}

		private void CalculateDirection(out Vector2 current, out Vector2 direction)
		{
			// Both positions come from tile points, not the animated position, so the offsets
			// never accumulate from frame to frame.
			Vector2 other = PointComponent.PointToPosition(TargetPoint);

			current = PointComponent.PointToPosition(Creature.Point.Point);
			direction = other - current;
		}

		/// <summary>
		///		Stops the attack, how ever far it went, and sets the creature into a idle state.
		/// </summary>
		public void StopBattling()
		{
			// InFear and Interrupted are not reset here. StartBattle resets them at the next
			// battle.
			Canceled = false;
			Initiative = false;
			Target = null;

			timerAttack.Stop();
			timerRetreat.Stop();

			StartedBattleInFear = false;
			Jab = false;
			InJab = false;
			InBattle = false;
		}

		/// <summary>
		///  The creature that is associated with this attack component.
		/// </summary>
		public CreatureComponent Creature
		{
			get;
			private set;
		}

		/// <summary>
		///		Always perform the first strike.
		/// </summary>
		public bool AlwaysInitiate
		{
			get;
			set;
		}

		/// <summary>
		///		If the attack component is performing the first strike.
		/// </summary>
		public bool Initiative
		{
			get;
			private set;
		}

		/// <summary>
		///		The target of the attack.
		/// </summary>
		public CreatureComponent Target
		{
			get;
			private set;
		}

		private Point TargetPoint
		{
			get;
			set;
		}

		public bool InBattle
		{
			get;
			private set;
		}

		/// <summary>
		///		Indicates if the attacker is currently attacking.
		/// </summary>
		public bool IsAttacking => timerAttack.IsStarted || timerRetreat.IsStarted;

		/// <summary>
		///		The direction the attack is currently performed.
		/// </summary>
		public Direction? AttackDirection
		{
			get
			{
				// Based on the target tile stored at battle start.
				Point currentPoint = TargetPoint, attackerPoint = Creature.Point.Point;
				return FromCoordinate(Creature.Flip.LastDirection, currentPoint.Sub(attackerPoint));
			}
		}

		/// <summary>
		///		An effect of the creature's dungeon that will be played on the defender.
		/// </summary>
		public string HitEffect
		{
			get;
			set;
		}

		/// <summary>
		///		An effect of the creature's dungeon that will be played on the defender on a critical strike.
		/// </summary>
		public string CriticalStrikeEffect
		{
			get;
			set;
		}

		/// <summary>
		///		The amount of reflected damage that is collected after a battle.
		/// </summary>
		public int ReflectedDamage
		{
			get;
			set;
		}

		/// <summary>
		///		Indicates if the last hit was missed.
		/// </summary>
		public bool HitMissed
		{
			get;
			private set;
		}

		public bool HitDodged
		{
			get;
			private set;
		}

		/// <summary>
		///		Can the battle be canceled during the animation?
		/// </summary>
		public bool Canceled
		{
			get;
			set;
		}

		/// <summary>
		///		The battle has been interrupted by an inflicter and no <see cref="Initiative"/> has been granted
		///		to the <see cref="Creature"/>.
		/// </summary>
		public bool Interrupted
		{
			// The setter masks the value with InterruptImmunity at assignment time. Immunity
			// granted later does not clear an interruption that was already set.
			get
			{
				return interrupted;
			}
			set
			{
				interrupted = value && !InterruptImmunity;
			}
		}

		/// <summary>
		///		Set to <c>true</c> to make this attack immune to interruptions.
		/// </summary>
		public bool InterruptImmunity
		{
			get;
			set;
		}

		/// <summary>
		///		Returns a value indicating if this attack is interrupted.
		/// </summary>
		private bool IsAttackInterrupted => !Initiative && Interrupted;

		/// <summary>
		///		Gets a value indicating if the component is feared.
		///		Frightened creatures skip their next attack.
		/// </summary>
		public bool InFear
		{
			get
			{
				return inFear;
			}
			// The setter masks the value with FearImmunity at assignment time. Immunity granted
			// later does not clear fear that was already set.
			set
			{
				inFear = value && !FearImmunity;
			}
		}

		public bool StartedBattleInFear
		{
			get;
			private set;
		}

		/// <summary>
		///		Set to <c>true</c> to make this attack immune to fear.
		/// </summary>
		public bool FearImmunity
		{
			get;
			set;
		}

		/// <summary>
		///		Queues another attack by the same creature after the current one.
		/// </summary>
		public bool Jab
		{
			get;
			set;
		}

		public bool InJab
		{
			get;
			private set;
		}

		public Asset<SoundWave> Sound
		{
			get;
			set;
		}
	}
}
