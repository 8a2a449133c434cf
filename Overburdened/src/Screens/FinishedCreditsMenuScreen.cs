/*
 * Shows a thank-you page and the credits, then enters the FinishedMenu sub-menu when a 10-second
 * timer ends. Once the first 2 seconds have passed, any button down on any input device ends that
 * timer early. Both timers are created once in the constructor, restarted on each OnEnter and
 * advanced by Update every frame.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;
using Overburdened.Input;
using System;

namespace Overburdened.Screens
{
	public class FinishedCreditsMenuScreen : MenuScreen
	{
		private readonly TimerComponent timerMenu;
		private readonly TimerComponent timerMenuImmediate;
		
		public FinishedCreditsMenuScreen()
		{
			// TimerMenuFinished runs when timerMenu finishes, whether it runs out or is ended by
			// Finish, and it enters FinishedMenu.
			timerMenu = new TimerComponent(TimeSpan.FromSeconds(10),false, TimerMenuFinished);
			// This timer has no callback. It only opens the 2-second window after which input may
			// cut the credits short.
			timerMenuImmediate = new TimerComponent(TimeSpan.FromSeconds(2),false);
		}
		
		protected override void OnEnter()
		{
			base.OnEnter();
			
			var root = CreateTitledFrameWidget();
			
			CreateBookHeaderWidget("HeaderFinished");
			
			// PageA
			BookWidget.PageA.Add(CreateTooltipWidget("ThankYou"));
			
			// PageB
			BookWidget.PageB.Add(CreditsMenuScreen.CreateCreditsTooltipWidget());
			
			root.Add(BookWidget);
			root.RefreshLayout();

			RootWidget = root;
			RootDrawable = root;
			RootUpdateable = root;
			
			// Run timer.
			timerMenu.Restart();
			timerMenuImmediate.Restart();
		}
		
		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			timerMenu.Update(gameTime);
			timerMenuImmediate.Update(gameTime);
			
			// Cancel menu timer upon input.
			if(timerMenuImmediate.IsFinished && !timerMenu.IsFinished)
			{
				var game = SolvaRel.Game.Instance;
				
				var devices = game.InputSystem.InputDevices;
				
				foreach(var device in devices)
				{
					if(device.IsAnyButtonDown)
					{
						timerMenu.Finish();
						break;
					}
				}
			}
		}
		
		private void TimerMenuFinished(TimerComponent t)
		{
			EnterSubMenu("FinishedMenu");
		}
	}
}
