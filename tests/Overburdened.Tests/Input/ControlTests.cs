/*
 * Each test binds a control handler to one keyboard, mouse and game pad owned by the test class,
 * then feeds them frames through Simulate, each call standing for one frame of held buttons. A
 * press counts only against the previous simulated frame, so the order of the Simulate calls is
 * what each assertion checks.
 */
using System;
using Microsoft.Xna.Framework.Input;
using SolvaRel.Assets;
using SolvaRel.Input;
using Xunit;

namespace Overburdened.Tests.Input
{
	/// <summary>
	/// Controls read from Data/*.xml answer on devices fed with simulated presses, as during a
	/// replay.
	/// </summary>
	public sealed class ControlTests : IDisposable
	{
		private readonly AssetRepository assets = new AssetRepository(GameSession.DataFolder());
		private readonly KeyboardDevice keyboard = new KeyboardDevice();
		private readonly MouseDevice mouse = new MouseDevice();
		private readonly GamePadDevice gamePad = new GamePadDevice();

		public void Dispose ()
		{
			assets.Dispose();
		}

		/// <summary>
		/// Returns the handler itself so loading and binding fit in one expression, as in the tests
		/// below.
		/// </summary>
		private T UseDevices<T> (T handler) where T : ControlHandler
		{
			handler.Keyboard = keyboard;
			handler.Mouse = mouse;
			handler.GamePad = gamePad;
			return handler;
		}

		private static InputDeviceEvent Held (params int[] buttonIds)
		{
			var inputDeviceEvent = new InputDeviceEvent();
			foreach (int buttonId in buttonIds)
				inputDeviceEvent.DefaultDeviceEvents.ButtonEvents.Add(new InputButtonEvent(buttonId));
			return inputDeviceEvent;
		}

		private static InputDeviceEvent HeldOnConnectedPads (params Buttons[] buttons)
		{
			// Pad buttons travel as button events keyed by their Buttons value, like keys keyed by
			// Keys; a connectivity state of 1 goes with them on every call.
			var inputDeviceEvent = Held(Array.ConvertAll(buttons, button => (int)button));
			inputDeviceEvent.DefaultDeviceEvents.StateEvents.Add(new InputStateEvent((int)GamePadDeviceState.Connectivity, 1));
			return inputDeviceEvent;
		}

		[Fact]
		public void TriggerIsPressedByAnyOfItsControlsOnlyInTheFrameOfThePress ()
		{
			ControlTrigger back = UseDevices(assets.Load<ControlTrigger>("ControlsBack.xml").Value);

			keyboard.Simulate(Held((int)Keys.Enter));
			Assert.False(back.IsPressed());

			keyboard.Simulate(Held((int)Keys.Escape));
			Assert.True(back.IsPressed());

			// Still held in the next frame.
			keyboard.Simulate(Held((int)Keys.Escape));
			Assert.False(back.IsPressed());

			// Releasing Escape first shows the press now comes from the pad's B alone.
			keyboard.Simulate(Held());
			gamePad.Simulate(HeldOnConnectedPads(Buttons.B));
			Assert.True(back.IsPressed());
		}

		[Fact]
		public void SchemeAnswersForTheDeviceOfEachAction ()
		{
			ControlScheme scheme = UseDevices(assets.Load<ControlScheme[]>("PlayerControls.xml").Value[0]);

			gamePad.Simulate(HeldOnConnectedPads(Buttons.Y, Buttons.DPadUp));
			Assert.True(scheme.IsPressed("Inventory"));
			// In the first scheme the pad's DPadUp does not count as Up, while the pad's Y does
			// answer Inventory.
			Assert.False(scheme.IsDown("Up"));

			keyboard.Simulate(Held((int)Keys.Up));
			// An empty pad frame releases Y and DPadUp, so Inventory reads as released in this
			// very frame and Up comes from the keyboard only.
			gamePad.Simulate(HeldOnConnectedPads());
			Assert.True(scheme.IsDown("Up"));
			Assert.True(scheme.IsReleased("Inventory"));
		}

		[Fact]
		public void AcceleratorNeedsTheOthersHeldWhenOneIsPressed ()
		{
			var altEnter = UseDevices(new ControlAccelerator(Keys.LeftAlt, Keys.Enter));

			// Enter alone, without Alt held, is no press of the accelerator.
			keyboard.Simulate(Held((int)Keys.Enter));
			Assert.False(altEnter.IsPressed());

			// Alt is held a frame first; Enter, pressed next while Alt stays down, makes the
			// accelerator pressed.
			keyboard.Simulate(Held((int)Keys.LeftAlt));
			keyboard.Simulate(Held((int)Keys.LeftAlt, (int)Keys.Enter));
			Assert.True(altEnter.IsPressed());

			// Both held for another frame give no new press.
			keyboard.Simulate(Held((int)Keys.LeftAlt, (int)Keys.Enter));
			Assert.False(altEnter.IsPressed());
		}
	}
}
