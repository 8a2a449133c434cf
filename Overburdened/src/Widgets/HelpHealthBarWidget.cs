/*
 * Runs a looping demonstration of a health bar on a throwaway creature with Vitality 10. It
 * removes one health point every 0.75 seconds for eight ticks, then after 1.5 seconds heals all
 * eight at once, waits 3 seconds and starts over. The three timers pass control to each other
 * through their callbacks, and Update must tick all of them.
 */
using System;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;
using Overburdened.Components;

namespace Overburdened.Widgets
{
	/// <summary>
	/// A health bar widget that repeatedly shows damage being taken and healed
	/// </summary>
	public class HelpHealthBarWidget : CompositeWidget
	{
		const int DamageTurns = 8;

		public const string DefaultName = "HelpHealthBarWidget";

		readonly CreatureComponent creature;

		readonly HealthBarWidget healthBarWidget;

		readonly TimerComponent timerDamage, timerHeal, timerRestart;

		public HelpHealthBarWidget(AssetProvider assets)
		{
			Name = DefaultName;
			Alignment = Alignment.TopLeft;
			MeasureTypes = MeasureTypes.WrapContent;

			creature = new CreatureComponent(assets, null, null, new PointComponent());
			creature.Attributes.Vitality = 10;
			healthBarWidget = new HealthBarWidget(assets, creature.Health);

			Add(healthBarWidget);

			// Only timerDamage gets true as its second argument; the other two timers run only
			// after Restart calls from the callbacks.
			timerDamage = new TimerComponent(TimeSpan.FromSeconds(0.75), true, OnDamageFinished, TimerComponent.AutoComplete.Continue);
			timerHeal = new TimerComponent(TimeSpan.FromSeconds(1.5), false, OnHealFinished, TimerComponent.AutoComplete.Continue);
			timerRestart = new TimerComponent(TimeSpan.FromSeconds(3.0), false, OnRestartFinished, TimerComponent.AutoComplete.Continue);

			DamageCounter = DamageTurns;
		}

		void OnDamageFinished(TimerComponent timer)
		{
			creature.Health.Health -= 1;
			if ((DamageCounter -= 1) <= 0)
			{
				timer.Stop();
				timerHeal.Restart();
			}
			else
			{
				// Reset rather than Stop keeps the damage timer going for the next tick until
				// DamageCounter reaches 0.
				timer.Reset();
			}
		}

		void OnHealFinished(TimerComponent timer)
		{
			// Adds back exactly the DamageTurns points removed during the damage phase.
			creature.Health.Health += DamageTurns;
			timer.Stop();
			timerRestart.Restart();
		}

		void OnRestartFinished(TimerComponent timer)
		{
			timer.Stop();
			DamageCounter = DamageTurns;
			timerDamage.Restart();
		}
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			timerDamage.Update(gameTime);
			timerHeal.Update(gameTime);
			timerRestart.Update(gameTime);
		}

		int DamageCounter { get; set; }
	}
}
