using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Input
{
    /// <summary>
    ///   <c>ControlHandler</c> with a list of <c>Control</c>s, any of which triggers it.
    /// </summary>
    [Serializable]
    public class ControlTrigger : ControlHandler, IXmlSerializable
    {
        /// <summary>
        ///   Shared trigger without controls, which is never pressed.
        /// </summary>
        public static readonly Lazy<ControlTrigger> Empty = new Lazy<ControlTrigger>();

        public readonly List<Control> Controls = new List<Control>();

        /// <summary>
        ///   Returns whether any of the controls has been pressed.
        /// </summary>
        public bool IsPressed()
        {
            foreach (var control in Controls)
                if (ControlStateQuery(control, isPressedHandler))
                    return true;
            return false;
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                    Controls.Add(Control.ReadXml(reader));
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var control in Controls)
                control.WriteXml(writer);
        }

        #endregion
    }
}
