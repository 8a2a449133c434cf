using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics.Events
{
    /// <summary>
    /// Base of the recorded input events: on every replayed frame it hands its input to the
    /// simulation buffer of its device, which the replay system passes to the device.
    /// </summary>
    [Serializable]
    public abstract class InputDiagnosticEvent : DiagnosticEvent
    {
        #region Overridden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            // Without a device id the input goes to the first device of the type; without a
            // player index it goes to every player.
            InputDeviceEvent inputDeviceEvent = replaySystem.ProvideSimulationBuffer( DeviceId, Device );
            Simulate( inputDeviceEvent.ProvideDeviceEvents( PlayerIndex ) );

            return ContinueDurationBasedReplay( startFrame, currentFrame );
        }
        #endregion

        /// <summary>
        /// Adds this event's input to the events of one frame.
        /// </summary>
        protected abstract void Simulate( InputDeviceEvent.DeviceEvents deviceEvents );

        /// <summary>
        /// True if the other event gives the same input to the same device and player, so a
        /// recording can lengthen this event instead of adding the other.
        /// </summary>
        public virtual bool IsSameInput( InputDiagnosticEvent other )
        {
            return other.GetType() == GetType() && other.Device == Device && other.DeviceId == DeviceId && other.PlayerIndex == PlayerIndex;
        }

        [XmlAttribute( "device" )]
        public Devices Device { get; set; }

        /// <summary>
        /// The index of the device in the input system, or null for the first device of the type.
        /// </summary>
        [XmlIgnore]
        public int? DeviceId { get; set; }

        [XmlAttribute( "deviceId" )]
        public int DeviceIdValue
        {
            get { return DeviceId.Value; }
            set { DeviceId = value; }
        }

        public bool ShouldSerializeDeviceIdValue()
        {
            return DeviceId != null;
        }

        /// <summary>
        /// The player whose input this is, or null for the input of every player.
        /// </summary>
        [XmlIgnore]
        public PlayerIndex? PlayerIndex { get; set; }

        [XmlAttribute( "playerIndex" )]
        public PlayerIndex PlayerIndexValue
        {
            get { return PlayerIndex.Value; }
            set { PlayerIndex = value; }
        }

        public bool ShouldSerializePlayerIndexValue()
        {
            return PlayerIndex != null;
        }
    }
}
