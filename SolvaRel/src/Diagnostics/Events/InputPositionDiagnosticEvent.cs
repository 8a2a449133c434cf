using System;
using System.Xml.Serialization;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics.Events
{
    /// <summary>
    /// Sets an axis position, from -1 to 1, for as many frames as the event lasts; the id is a
    /// GamePadDeviceAxis value.
    /// </summary>
    [Serializable]
    public class InputPositionDiagnosticEvent : InputDiagnosticEvent
    {
        /// <inheritdoc/>
        protected override void Simulate( InputDeviceEvent.DeviceEvents deviceEvents )
        {
            deviceEvents.PositionEvents.Add( new InputPositionEvent( AxisId, Value ) );
        }

        /// <inheritdoc/>
        public override bool IsSameInput( InputDiagnosticEvent other )
        {
            InputPositionDiagnosticEvent otherPosition = other as InputPositionDiagnosticEvent;
            return base.IsSameInput( other ) && otherPosition.AxisId == AxisId && otherPosition.Value == Value;
        }

        [XmlAttribute( "axisId" )]
        public int AxisId { get; set; }

        [XmlAttribute( "value" )]
        public float Value { get; set; }
    }
}
