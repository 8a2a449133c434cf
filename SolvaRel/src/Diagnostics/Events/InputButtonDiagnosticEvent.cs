using System;
using System.Xml.Serialization;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics.Events
{
    /// <summary>
    /// Holds a button down for as many frames as the event lasts; the id is a Keys, MouseButtons
    /// or Buttons value, after the device.
    /// </summary>
    [Serializable]
    public class InputButtonDiagnosticEvent : InputDiagnosticEvent
    {
        /// <inheritdoc/>
        protected override void Simulate( InputDeviceEvent.DeviceEvents deviceEvents )
        {
            deviceEvents.ButtonEvents.Add( new InputButtonEvent( ButtonId ) );
        }

        /// <inheritdoc/>
        public override bool IsSameInput( InputDiagnosticEvent other )
        {
            return base.IsSameInput( other ) && ((InputButtonDiagnosticEvent)other).ButtonId == ButtonId;
        }

        [XmlAttribute( "buttonId" )]
        public int ButtonId { get; set; }
    }
}
