namespace Overburdened.Components
{
	using Items;
	using Items.Skills;
	using SolvaRel.Assets;
	using SolvaRel.Framework;
	using SolvaRel.Physics;
	using SolvaRel.Sound;
	using SolvaRel.Utility;
	using System;

	/// <summary>
	///		Component that holds the health of a creature and applies the damage it suffers.
	/// </summary>
	public class HealthComponent : Component
	{
		/// <summary>
		///		The default name for this component.
		/// </summary>
		public const string DefaultName = "Health";

		/// <summary>
		///		The key this component is registered within an entity.
		/// </summary>
		public const string EntityKey = "Health";

		/// <summary>
		/// Length of the squash-and-stretch that plays in the hit direction when damage is suffered.
		/// </summary>
		private readonly static TimeSpan StretchDamageInterval = TimeSpan.FromSeconds(0.15);

		/// <summary>
		///		Represents a change of the health or of the maximum health.
		/// </summary>
		/// <param name="oldHealth">The old value.</param>
		/// <param name="newHealth">The new value.</param>
		/// <param name="difference">The new value minus the old value.</param>
		public delegate void HealthChangedHandler(int oldHealth, int newHealth, int difference);

		private readonly AttributeBonusEventContext defendingContext;

		private readonly DamageEventContext damageContext;

		private int health, maxHealth;

		/// <summary>
		///		Initializes a new health component for the given creature.
		/// </summary>
		/// <param name="creature">The creature whose attributes and inventory are already set up.</param>
		/// <param name="health">The starting health, capped by the maximum health.</param>
		public HealthComponent(CreatureComponent creature, int health)
		{
			Name = DefaultName;
			Creature = creature;

			// These contexts are reused for every hit and reset after each event.
			defendingContext = new AttributeBonusEventContext { AttributeType = AttributeType.Defense };
			damageContext = new DamageEventContext();

			// The maximum follows the vitality of the creature plus the vitality its items grant.
			maxHealth = CalculateMaxHealth();
			creature.Attributes.VitalityEvent.Changed += VitalityChanged;
			creature.Inventory.ItemAttributeBonuses.VitalityEvent.Changed += VitalityChanged;

			this.health = Math.Min(health, maxHealth);
		}

		/// <summary>
		///		Raised whenever the health changes.
		/// </summary>
		public event HealthChangedHandler HealthChanged;

		/// <summary>
		///		Raised whenever the maximum health changes.
		/// </summary>
		public event HealthChangedHandler MaxHealthChanged;

		/// <summary>
		///		Raised when the health drops from above zero to zero or below.
		/// </summary>
		public event HealthChangedHandler Death;

		/// <summary>
		///  The creature that is associated with this health component.
		/// </summary>
		public CreatureComponent Creature
		{
			get;
			private set;
		}

		/// <summary>
		///		The current health. It is capped by <see cref="MaxHealth"/> but may drop below zero.
		/// </summary>
		public int Health
		{
			get
			{
				return health;
			}
			set
			{
				int oldHealth = health;
				health = Math.Min(value, maxHealth);
				if (health != oldHealth)
					OnHealthChanged(oldHealth);
			}
		}

		/// <summary>
		///		The maximum health, which equals the creature's total vitality.
		/// </summary>
		public int MaxHealth => maxHealth;

		public bool IsAlive => health > 0;

		/// <summary>
		///		The sound played when damage is suffered.
		/// </summary>
		public Asset<SoundWave> DamageSound
		{
			get;
			set;
		}

		/// <summary>
		///		Applies a melee hit. The Defending event lets items raise the defense that reduces
		///		the attack power, then the damage is suffered, and the attacker is told of the hit
		///		or of the dodge.
		/// </summary>
		/// <param name="attackPower">The attack power of the attacker.</param>
		/// <param name="isCriticalStrike">Whether the hit is a critical strike.</param>
		/// <param name="attacker">The attacking creature.</param>
		/// <returns>The damage dealt, zero when the hit was dodged.</returns>
		public int Damage(int attackPower, bool isCriticalStrike, CreatureComponent attacker)
		{
			defendingContext.SetUp(Creature, attacker);
			Creature.Inventory.FireEvent(ItemEvent.Defending, defendingContext);
			int damage = Attribute.DoDamageReduction(Creature, attackPower, defendingContext);
			defendingContext.Reset();

			bool dodged;
			damage = SufferDamage(damage, isCriticalStrike, attacker, false, out dodged);
			if (dodged)
				attacker.Attack.HandleHitDodged();
			else
				attacker.Attack.HandleDamageInflicted(damage, isCriticalStrike);

			return damage;
		}

		/// <summary>
		///		Suffers the given damage without any damage reduction. The SufferDamage event may
		///		dodge it, except reflected damage, which no dodge skill marks.
		/// </summary>
		/// <returns>The damage suffered, zero when it was dodged.</returns>
		public int HandleDamageSuffered(int damage, bool isCriticalStrike, CreatureComponent source, bool isReflected)
		{
			bool dodged;
			return SufferDamage(damage, isCriticalStrike, source, isReflected, out dodged);
		}

		private int SufferDamage(int damage, bool isCriticalStrike, CreatureComponent source, bool isReflected, out bool dodged)
		{
			damageContext.SetUp(Creature, source, damage, isCriticalStrike);
			damageContext.IsReflected = isReflected;
			Creature.Inventory.FireEvent(ItemEvent.SufferDamage, damageContext);
			dodged = damageContext.Dodged;
			damageContext.Reset();

			if (dodged)
				return 0;

			// The effects play before the health drops, because a death may already deactivate
			// the creature.
			if (Asset.NotNull(DamageSound))
				AudioSystem.Play(DamageSound, OverburdenedGame.CategorySound);

			Direction? direction = Creature.Point.Point.Sub(source.Point.Point).FromFourWayCoordinate();
			if (direction.HasValue)
				ApplyDamageStretchEffect(Creature.Stretch, direction.Value);

			Health -= damage;
			return damage;
		}

		/// <summary>
		///		Squashes the sprite along the direction of a hit.
		/// </summary>
		/// <param name="stretch">The stretch component of the hit sprite.</param>
		/// <param name="direction">The direction the hit travels.</param>
		public static void ApplyDamageStretchEffect(SpriteStretchComponent stretch, Direction direction)
		{
			stretch.Easing = Ease.ExponentialIn;
			stretch.Activate(StretchDamageInterval, direction, -SpriteStretchComponent.DefaultFactor, SpriteStretchComponent.DefaultFactor);
		}

		private int CalculateMaxHealth()
			=> Creature.GetAttributeValue(AttributeType.Vitality);

		private void VitalityChanged(AttributesComponent component, AttributeType type, int oldValue, int currentValue)
		{
			int oldMaxHealth = maxHealth;
			maxHealth = CalculateMaxHealth();

			var handler = MaxHealthChanged;
			if (handler != null)
				handler(oldMaxHealth, maxHealth, maxHealth - oldMaxHealth);

			// A higher maximum adds the gained health, a lower one only caps the health.
			Health = health + Math.Max(maxHealth - oldMaxHealth, 0);
		}

		private void OnHealthChanged(int oldHealth)
		{
			var handler = HealthChanged;
			if (handler != null)
				handler(oldHealth, health, health - oldHealth);

			if (oldHealth > 0 && health <= 0)
			{
				handler = Death;
				if (handler != null)
					handler(oldHealth, health, health - oldHealth);
			}
		}
	}
}
