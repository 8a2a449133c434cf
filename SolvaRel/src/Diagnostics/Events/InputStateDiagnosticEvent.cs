using System;
using System.Xml.Serialization;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics.Events
{
    /// <summary>
    /// Sets a device state for as many frames as the event lasts; the id is a MouseDeviceState or
    /// GamePadDeviceState value, after the device.
    /// </summary>
    [Serializable]
    public class InputStateDiagnosticEvent : InputDiagnosticEvent
    {
        /// <inheritdoc/>
        protected override void Simulate( InputDeviceEvent.DeviceEvents deviceEvents )
        {
            deviceEvents.StateEvents.Add( new InputStateEvent( StateId, Value ) );
        }

        /// <inheritdoc/>
        public override bool IsSameInput( InputDiagnosticEvent other )
        {
            InputStateDiagnosticEvent otherState = other as InputStateDiagnosticEvent;
            return base.IsSameInput( other ) && otherState.StateId == StateId && otherState.Value == Value;
        }

        [XmlAttribute( "stateId" )]
        public int StateId { get; set; }

        [XmlAttribute( "value" )]
        public int Value { get; set; }
    }
}
