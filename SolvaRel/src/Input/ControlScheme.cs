using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Input
{
    /// <summary>
    ///   <c>ControlHandler</c> propagator that maps action keys to corresponding <c>Control</c>s.
    /// </summary>
    [Serializable]
    public class ControlScheme : ControlHandler, IXmlSerializable
    {
        private const string ElementName = "ControlScheme";
        /// <summary>
        /// The field is readonly, but its contents are not. Lookups use the default case-sensitive
        /// string comparison.
        /// </summary>
        public readonly Dictionary<string, Control> Controls = new Dictionary<string, Control>();

        /// <summary>
        ///   Constructs an *unset* <c>ControlScheme</c>.
        /// </summary>
        public ControlScheme()
        {
        }

        /// <summary>
        ///   Constructs a <c>ControlScheme</c> with the given device.
        /// </summary>
        public ControlScheme(
            KeyboardDevice keyboard, MouseDevice mouse, GamePadDevice gamepad = null, PlayerIndex? playerIndex = null)
            : base(keyboard, mouse, gamepad, playerIndex)
        {
        }

        /// <summary>
        ///   Returns whether or not the control state up has been applied.
        /// </summary>
        public bool IsUp(string action)
        {
            return ActionStateQuery(action, isUpHandler);
        }

        /// <summary>
        ///   Returns whether or not the control state is down.
        /// </summary>
        public bool IsDown(string action)
        {
            return ActionStateQuery(action, isDownHandler);
        }

        /// <summary>
        ///   Rreturns whether or not the control state has been released.
        /// </summary>
        public bool IsReleased(string action)
        {
            return ActionStateQuery(action, isReleasedHandler);
        }

        /// <summary>
        ///   Returns whether or not the control state is pressed.
        /// </summary>
        public bool IsPressed(string action)
        {
            return ActionStateQuery(action, isPressedHandler);
        }

        private bool ActionStateQuery(
            string action, Tuple<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>> stateHandler)
        {
            Control control;
            // An action with no mapped Control returns false instead of throwing.
            return Controls.TryGetValue(action, out control) && ControlStateQuery(control, stateHandler);
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the usual IXmlSerializable convention; no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Children are read only when the start element is reported as non-empty.
            if (reader.ReadNonEmptyStartElement())
            {
                // Each Control.ReadXml call must move the reader past its element, or this loop
                // never reaches the end tag. A repeated action attribute makes Dictionary.Add
                // throw.
                while (reader.NodeType != XmlNodeType.EndElement)
                    Controls.Add(reader.GetAttribute("action"), Control.ReadXml(reader));
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only the controls are written, each tagged with its action key. The enclosing
            // element is written by the caller.
            if (Controls.Count > 0)
                foreach (var kv in Controls)
                    kv.Value.WriteXml(writer, kv.Key);
        }

        #endregion
    }
}
