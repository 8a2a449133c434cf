/*
 * Declares an input device that is refreshed by Update, reset by Clear and fed InputDeviceEvent
 * values by Simulate. It answers per-button up, down, released and pressed queries, optionally for
 * one player index.
 */
using Microsoft.Xna.Framework;

namespace SolvaRel.Input
{
    public interface IInputDevice
    {
        void Update();
        void Clear();
        void Simulate(InputDeviceEvent inputDeviceEvent);

        bool IsUp(int buttonId, PlayerIndex? playerIndex = null);
        bool IsDown(int buttonId, PlayerIndex? playerIndex = null);
        bool IsReleased(int buttonId, PlayerIndex? playerIndex = null);
        bool IsPressed(int buttonId, PlayerIndex? playerIndex = null);

        Devices DeviceType { get; }
        bool IsAnyButtonDown { get; }
    }
}
