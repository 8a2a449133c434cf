using System;
using System.Collections.ObjectModel;

namespace SolvaRel.Input
{
    /// <summary>
    ///   <c>ControlHandler</c> for a combination of <c>Control</c>s such as Alt+Enter.
    /// </summary>
    [Serializable]
    public class ControlAccelerator : ControlHandler
    {
        public readonly ReadOnlyCollection<Control> Controls;

        /// <summary>
        ///   Constructs a <c>ControlAccelerator</c> of the given controls.
        /// </summary>
        public ControlAccelerator(params Control[] controls)
        {
            Controls = new ReadOnlyCollection<Control>((Control[])controls.Clone());
        }

        /// <summary>
        ///   Returns whether all controls are down and one of them has just been pressed, so the
        ///   combination triggers once however its controls were pressed in order.
        /// </summary>
        public bool IsPressed()
        {
            bool anyPressed = false;
            foreach (var control in Controls)
            {
                if (!ControlStateQuery(control, isDownHandler))
                    return false;
                anyPressed |= ControlStateQuery(control, isPressedHandler);
            }
            return anyPressed;
        }
    }
}
