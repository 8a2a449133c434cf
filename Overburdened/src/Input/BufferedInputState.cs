/*
 * Holds one button's pressed flag, with how long it has kept its current state and how long the
 * state before that lasted.
 */
using System;

namespace Overburdened.Input
{
	public struct BufferedInputState
	{
		private bool pressed;
		private TimeSpan currentElapsedTime, previousElapsedTime;
		
		public void Update(bool pressed, TimeSpan elapsedTime)
		{
			// For example, a button held for 300 ms and then released on a 16 ms frame gets a
			// previous time of 300 ms, and its current time restarts at 16 ms.
			if (this.pressed == pressed)
				this.currentElapsedTime += elapsedTime;
			else
			{
				this.previousElapsedTime = this.currentElapsedTime;
				this.currentElapsedTime = elapsedTime;
			}

			this.pressed = pressed;
		}

		
		#region Pressed (property)
		public bool Pressed
		{
			get { return this.pressed; }
		}
		#endregion
		#region CurrentElapsedTime (property)
		public TimeSpan CurrentElapsedTime
		{
			get { return this.currentElapsedTime; }
		}
		#endregion
		#region PreviousElapsedTime (property)
		public TimeSpan PreviousElapsedTime
		{
			get { return this.previousElapsedTime; }
		}
		#endregion
	}
}
