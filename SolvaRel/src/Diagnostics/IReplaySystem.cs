/*
 * Declares a replay controller with start, pause, stop and restart controls, matching state flags,
 * and per-device simulated input events.
 */
using SolvaRel.Input;

namespace SolvaRel.Diagnostics
{
    public interface IReplaySystem
    {
        void Start();
        void Pause();
        void Stop();
        void Restart();

        InputDeviceEvent ProvideSimulationBuffer(int? deviceId, Devices deviceType);

        bool IsStarted { get; }
        bool IsPaused { get; }
        bool IsFinished { get; }
    }
}
