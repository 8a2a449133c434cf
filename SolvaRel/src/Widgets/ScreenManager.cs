using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Widgets
{
	/// <summary>
	/// The stack of screens. The top screen is updated and drawn, and so is each screen beneath
	/// for as long as the one above asks for it; screens are updated and drawn bottom first.
	/// </summary>
	public class ScreenManager : Automaton<Screen>, IResolutionChangeHandler
	{
		private readonly List<Screen> screens = new List<Screen>();

		/// <summary>
		/// Pops screens until the one added under the key is on top, or the stack is empty.
		/// </summary>
		public void PopStateUntil(string key)
		{
			while (IsActive && KeyValue != key)
			{
				PopStateValue();
			}
		}

		public override void Update(GameTime gameTime)
		{
			CollectScreens(screen => screen.UpdateUnderlaying);
			// The list is filled top first, and a screen may change the stack while it updates.
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				screens[i].Update(gameTime);
			}
			screens.Clear();
		}

		public override void Draw(GameTime gameTime)
		{
			CollectScreens(screen => screen.DrawUnderlaying);
			for (int i = screens.Count - 1; i >= 0; i--)
			{
				screens[i].Draw(gameTime);
			}
			screens.Clear();
		}

		private void CollectScreens(Func<Screen, bool> includesUnderlaying)
		{
			for (int i = StackSize - 1; i >= 0; i--)
			{
				Screen screen = Stack[i].Value;
				screens.Add(screen);
				if (!includesUnderlaying(screen)) break;
			}
		}

		/// <summary>
		/// Passes the change on to the stacked screens that handle it.
		/// </summary>
		public void OnResolutionChanged(Size oldResolution, Size newResolution)
		{
			foreach (var pair in Stack)
			{
				var handler = pair.Value as IResolutionChangeHandler;
				if (handler != null) handler.OnResolutionChanged(oldResolution, newResolution);
			}
		}

		public void OnWindowModeChanged(WindowMode oldWindowMode, WindowMode newWindowMode)
		{
			foreach (var pair in Stack)
			{
				var handler = pair.Value as IResolutionChangeHandler;
				if (handler != null) handler.OnWindowModeChanged(oldWindowMode, newWindowMode);
			}
		}
	}
}
