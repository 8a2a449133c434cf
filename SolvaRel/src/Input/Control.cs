using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using Microsoft.Xna.Framework.Input;
using System;
using System.Xml;
using InvalidOperation = SolvaRel.Utility.Throw.InvalidOperation;
using InvalidCast    = SolvaRel.Utility.Throw.InvalidCast;

namespace SolvaRel.Input
{
	/// <summary>
	/// Represents the key/button/control used for a specific action.
	/// Inputs defined as <see cref="Control"/> instance consist of a <see cref="Device"/> and
	/// a button value.
	/// </summary>
	[Serializable]
	public struct Control : IEquatable<Control>
	{

		private const string ElementName = "Control";

		private const string DeviceAttributeName = "device";
		private const string ValueAttributeName  = "value";
		// see input manager
		internal const string ActionAttributeName = "action";

		/// <summary>
		/// The fields are readonly, so a Control never changes after construction. default(Control)
		/// has device 0 and value 0.
		/// </summary>
		readonly Devices device;
		readonly int     value;

		/// <inheritdoc cref="Control"/>
		public Control (Keys key)
		{
			device = Devices.Keyboard;

			value = (int) key;
		}
		
		/// <inheritdoc cref="Control"/>
		public Control (MouseButtons mouseButton)
		{
			device = Devices.Mouse;

			value = (int) mouseButton;
		}

		/// <inheritdoc cref="Control"/>
		public Control (Buttons gamepadButton)
		{
			device = Devices.GamePad;

			this.value = (int) gamepadButton;
		}

		/// <summary>
		/// Throws before an explicit cast could read the value as another device's enum.
		/// </summary>
		void CheckCastOperation (Devices device) 
			=> InvalidCast.If(Device != device, 
				"Controls can only be cast to the appropriate Devices button type!");

		/// <summary>
		/// Constructs a <see cref="Control"/> instance from the given XML data.
		/// </summary>
		public static Control ReadXml (XmlReader reader)
		{
			reader.RequireStartElement (ElementName);

			// Both attributes are read while the reader is still on the start tag, because
			// ReadStartElement and ReadString move it past the attributes.
			var valueAttribute = reader.GetAttribute (ValueAttributeName);
			var deviceAttribute = reader.GetAttribute (DeviceAttributeName);

			// A missing device attribute falls back to the Devices value 0.
			var device = deviceAttribute != null ? Enum<Devices>.ParseName (deviceAttribute) : 0;

			Control control;

			// The value comes either from the attribute of an empty element or from the element's
			// text, never from both.
			if (reader.IsEmptyElement) {
				InvalidOperation.If (valueAttribute == null, "Invalid XML, attribute missing (value)!");
					
				control = ParseValueFromString ((Devices) device, valueAttribute);
				// An empty element has no end tag, so consuming the start element finishes it.
				reader.ReadStartElement ();
			}
			else {
				// A value in the attribute and in the text would be ambiguous, so this is
				// rejected.
				InvalidOperation.If (valueAttribute != null, "Invalid XML, ambiguous value definition!");

				control = ParseValueFromString ((Devices) device, reader.ReadString ());
				reader.ReadEndElement ();
			}

			return control;
		}

		/// <summary>
		/// Names are parsed into the enum that matches the device. The implicit conversions then
		/// set the device from that enum type.
		/// </summary>
		static Control ParseValueFromString (Devices device, string value)
		{
			switch (device) {
				case Devices.Keyboard: return (Control) Enum<Keys>.ParseName (value);
				case Devices.Mouse:    return (Control) Enum<MouseButtons>.ParseName (value);
				case Devices.GamePad:  return (Control) Enum<Buttons>.ParseName (value);

				// Any Devices value other than the three handled ones fails here. This includes a
				// defaulted 0 that names none of them.
				default: throw new InvalidOperationException ("Unknown Device value: " + device);
			}
		}

		/// <summary>
		/// Writes the <see cref="Control"/> instance to the given writer as XML data.
		/// </summary>
		public void WriteXml (XmlWriter writer, string action = null)
		{
			writer.WriteStartElement (ElementName);

			if (action != null)
				writer.WriteAttributeString (ActionAttributeName, action);

			// Only the attribute form is ever written, and ReadXml reads it back through its
			// empty-element branch. ReadXml does not read the action attribute.
			writer.WriteAttributeString (DeviceAttributeName, this.device.ToString ());
			writer.WriteAttributeString (ValueAttributeName,  ValueToString ());

			writer.WriteEndElement ();
		}

		/// <inheritdoc/>
		public override bool Equals (object obj) 
			=> obj is Control && Equals ((Control) obj);

		/// <inheritdoc/>
		public override int GetHashCode () => ((int) this.Device << 8) ^ value;

		/// <inheritdoc/>
		public override string ToString () => $"{ValueToString ()} ({device})";

		/// <summary>
		/// Produces the enum name, which ReadXml parses back by name.
		/// </summary>
		string ValueToString ()
		{
			switch (device) {
				case Devices.Keyboard: return ((Keys) value).ToString ();
				case Devices.Mouse:    return ((MouseButtons) value).ToString ();
				case Devices.GamePad:  return ((Buttons) value).ToString ();

				default: throw new InvalidOperationException ("Unknown Device value: " + device);
			}
		}

		/// <inheritdoc/>
		public bool Equals (Control other) => this.Device == other.Device && value == other.value;

		/// <summary>
		/// Converts a control instance to the appropriate key value.
		/// Throws InvalidCastException if <see cref="Device"/> value != Keyboard.
		/// This cast acts as replacement of the <see cref="Device"/> accessor.
		/// </summary>
		public static explicit operator Keys (Control control)
		{
			control.CheckCastOperation (Devices.Keyboard);
			return (Keys) control.value;
		}

		/// <summary>
		/// Converts a control instance to the appropriate key value.
		/// Throws InvalidCastException if <see cref="Device"/> value != Mouse.
		/// This cast acts as replacement of the <see cref="Device"/> accessor.
		/// </summary>
		public static explicit operator MouseButtons (Control control)
		{
			control.CheckCastOperation (Devices.Mouse);
			return (MouseButtons) control.value;
		}

		/// <summary>
		/// Converts a control instance to the appropriate key value.
		/// Throws InvalidCastException if <see cref="Device"/> value != GamePad.
		/// This cast acts as replacement of the <see cref="Device"/> accessor.
		/// </summary>
		public static explicit operator Buttons (Control control)
		{
			control.CheckCastOperation (Devices.GamePad);
			return (Buttons) control.value;
		}

		// conversions to control
		/// <inheritdoc cref="Control(Keys)"/> 
		public static implicit operator Control (Keys key) => new Control (key);
		
		/// <inheritdoc cref="Control(MouseButtons)"/> 
		public static implicit operator Control (MouseButtons mouseButton) => new Control (mouseButton);
		
		/// <inheritdoc cref="Control(Buttons)"/> 
		public static implicit operator Control (Buttons gamepadButton) => new Control (gamepadButton);

		/// <inheritdoc/>
		public static bool operator == (Control left, Control right) => left.Equals (right);

		/// <inheritdoc/>
		public static bool operator != (Control left, Control right) => !(left == right);

		/*
		 * for correct serialization there is no autoproperty used.
		 */
		/// <summary>
		/// Gets the input device this control uses.
		/// </summary>
		public Devices Device => device;

	}
}
