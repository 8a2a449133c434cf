/*
 * Checks the value of a public property or field, reached through a dotted member path, against an
 * expected value, and reads and writes that check as XML. Evaluate walks the path one member at a
 * time by reflection, then hands the last value to one comparison routine chosen by Compare. The
 * XML reader fills Name, Compare and Value in that order, and the writer emits the same attributes
 * so its output can be read back. Convertible values are written as a "value" attribute, while
 * other values are written as a child element deserialized through the type named in "type".
 */
namespace SolvaRel.Diagnostics
{
    #region Namespace Imports

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Reflection;
    using SolvaRel.Utility.Xml;

    #endregion

    /// <summary>
    /// The PropertyCheck aims at performing evaluations against (instance)properties, quite useful for debugging.
    /// </summary>
    public class PropertyCheck : IXmlSerializable
    {
        /// <summary>
        /// Element name in case an explicit value has to be assigned.
        /// </summary>
        private const string ElementValue = "Value";

        /// <summary>
        /// The name of the attribute providing the (property) name information.
        /// </summary>
        private const string AttributeName = "name";

        /// <summary>
        /// The name of the attribute providing the type-name-path, sharp.
        /// </summary>
        private const string AttributeType = "type";

        /// <summary>
        /// The name of the attribute providing the (equals)value to check for.
        /// </summary>
        private const string AttributeValue = "value";

        /// <summary>
        /// The name of the attribute providing the comparison method to evaluate the provided value against the one of the (instance)property.
        /// </summary>
        private const string AttributeCompare = "compare";

        /// <summary>
        /// Shorthand comparison method argument value mappings.
        /// Keys are compared case-invariant.
        /// </summary>
        private static readonly Dictionary<string, Comparison> comparisonShorthand;

        /// <summary>
        /// Only public instance members are found; static and non-public ones are not. No
        /// IgnoreCase flag is given, so member names in the path must match case exactly.
        /// </summary>
        private static readonly BindingFlags AccessBindingFlags = BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// Each message has placeholders: the member or property name, and the object, expected
        /// value or property value involved.
        /// </summary>
        private const string ExceptionMessageNull = "Null object encountered, no public readable instance property exists, with the name \"{0}\"";
        private const string ExceptionMessageProperty = "No public readable instance property, with the name \"{0}\", exists for object {1}!";
        private const string ExceptionMessageField = "Nor public readable instance field, nor property, with the name \"{0}\", exists for object {1}!";
        private const string ExceptionMessageEquals = "Expected {0}, but the value of the \"{1}\" property is {2}!";
        private const string ExceptionMessageNotEquals = "Expected different value than {0}, but the value of the \"{1}\" property is equal!";
        private const string ExceptionMessageValueNotComparable = "Expected value {0}, is not a comparable (not sortable) type!";
        private const string ExceptionMessagePropertyNotComparable = "Expected value {0}, is not comparable (not sortable) with the value of the \"{1}\" property {2}!";
        private const string ExceptionMessageCompareToFailed = "Expected value {0}, is not '{1}', than the value of the \"{2}\" property {3}!";

        /// <summary>
        /// The name parts, path across the object-tree of sub-properties, where each part is the respective property-name.
        /// </summary>
        private string[] properties;

        /// <summary>
        /// The original full-stop separated property-name used to access the (instance)property.
        /// </summary>
        private string name;

        /// <summary>
        /// The comparison method to evaluate the provided value against the one of the (instance)property.
        /// </summary>
        private Comparison compare;

        /// <summary>
        /// Initializes static members of the <see cref="PropertyCheck" /> class.
        /// </summary>
        static PropertyCheck()
        {
            // The keys ignore case, so "lt", "Lt" and "LT" all map to LessThan. Full enum names
            // are not keys here and are parsed separately in ReadXmlComparison.
            comparisonShorthand = new Dictionary<string, Comparison>(StringComparer.InvariantCultureIgnoreCase);
            comparisonShorthand.Add("EQ", Comparison.EqualsTo);
            comparisonShorthand.Add("NE", Comparison.NotEqualsTo);
            comparisonShorthand.Add("LT", Comparison.LessThan);
            comparisonShorthand.Add("GT", Comparison.GreaterThan);
            comparisonShorthand.Add("LE", Comparison.LessThanOrEquals);
            comparisonShorthand.Add("GE", Comparison.GreaterThanOrEquals);
        }

        /// <summary>
        /// Each argument goes through its property setter, so a blank name or an undefined
        /// Comparison throws at construction.
        /// </summary>
        public PropertyCheck(string name, object value = null, Comparison compare = Comparison.EqualsTo)
        {
            Name = name;
            Value = value;
            Compare = compare;
        }

        /// <summary>
        /// Leaves name, properties and Value unset and compare at EqualsTo until ReadXml assigns
        /// them. Evaluate needs Name to have been set first.
        /// </summary>
        private PropertyCheck()
        {
        }

        /// <summary>
        /// The name of the property or properties to check; in case of sub-properties, the full-stops are used as delimiter.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Null, empty and whitespace-only names are rejected, so properties always holds
                // at least one part.
                Throw.Argument.If(string.IsNullOrWhiteSpace(value), "Name can not be null, nor whitespace!");

                name = value;
                // "Position.X" becomes ["Position", "X"]. All parts except the last are walked,
                // and the last one is the value that gets compared.
                properties = value.Split('.');
            }
        }

        /// <summary>
        /// The value to compare.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The comparison operator of the Comparison type to compare with and verify.
        /// </summary>
        public Comparison Compare
        {
            get
            {
                return compare;
            }
            set
            {
                // Rejects numbers cast to Comparison that match no member. Because of this,
                // EvaluateValue's switch always finds a case.
                Throw.ArgumentOutOfRange.If(!Enum<Comparison>.IsDefinedValue(value), "Compare", value, "Must be a valid 'Comparison' value!");
                compare = value;
            }
        }

        /// <summary>
        /// The possible comparison method.
        /// </summary>
        public enum Comparison
        {
            /// <summary>
            /// Equals comparison operator: ==
            /// </summary>
            EqualsTo = default(int),

            /// <summary>
            /// Not equals comparison operator: !=
            /// </summary>
            NotEqualsTo,

            /// <summary>
            /// Less than comparison operator: &lt;
            /// </summary>
            LessThan,

            /// <summary>
            /// Greater than comparison operator: &gt;
            /// </summary>
            GreaterThan,

            /// <summary>
            /// Less than or equal comparison operator: &lt;=
            /// </summary>
            LessThanOrEquals,

            /// <summary>
            /// Greater than or equal comparison operator: &gt;=
            /// </summary>
            GreaterThanOrEquals,
        }

        /// <summary>
        /// Evaluates the specified object against the description in this instance.
        /// </summary>
        /// <param name="o">The object to evaluate.</param>
        public void Evaluate(object o)
        {
            // Each step replaces o with the member value one level down. If any step yields null,
            // the next GetValue call throws a DiagnosticException that names the missing member.
            for (int i = 0; i < properties.Length - 1; i++)
            {
                o = GetValue(o, properties[i]);
            }
            EvaluateValue(GetValue(o, properties[properties.Length - 1]));
        }

        private object GetValue(object o, string name)
        {
            Throw.Diagnostic.If(o == null, string.Format(ExceptionMessageNull, name));

            Type type = o.GetType();
            // A property takes priority over a field of the same name. The field lookup is reached
            // only when no public instance property exists.
            PropertyInfo propertyInfo = type.GetProperty(name, AccessBindingFlags);
            if (propertyInfo != null)
            {
                // Write-only properties fail here rather than falling through to the field lookup.
                Throw.Diagnostic.If(!propertyInfo.CanRead, string.Format(ExceptionMessageProperty, name, o));

                return propertyInfo.GetValue(o, null);
            }
            FieldInfo fieldInfo = type.GetField(name, AccessBindingFlags);
            Throw.Diagnostic.If(fieldInfo == null, string.Format(ExceptionMessageField, name, o));
            return fieldInfo.GetValue(o);
        }

        private void EvaluateValue(object propertyValue)
        {
            // Every CompareTo case reads as "Value op property value". A result of Value.CompareTo
            // inside the given inclusive range counts as a failure, so LessThan fails on 0 or
            // above and passes only when Value is smaller.
            switch (Compare)
            {
                case Comparison.EqualsTo:
                    EqualsTo(propertyValue, true);
                    return;
                case Comparison.NotEqualsTo:
                    EqualsTo(propertyValue, false);
                    return;
                case Comparison.LessThan:
                    // The ranges use MinValue and MaxValue because CompareTo may return any
                    // negative or positive number, not only -1 and 1.
                    CompareTo(propertyValue, 0, int.MaxValue);
                    return;
                case Comparison.GreaterThan:
                    CompareTo(propertyValue, int.MinValue, 0);
                    return;
                case Comparison.LessThanOrEquals:
                    // LessThanOrEquals fails only on a strictly positive result, which lets
                    // equality (0) pass.
                    CompareTo(propertyValue, 1, int.MaxValue);
                    return;
                case Comparison.GreaterThanOrEquals:
                    // GreaterThanOrEquals fails only on a strictly negative result, which lets
                    // equality (0) pass.
                    CompareTo(propertyValue, int.MinValue, -1);
                    return;
            }
        }

        private void EqualsTo(object propertyValue, bool shouldBeEqual)
        {
            var equal = ValuesEqual(Value, propertyValue);
            // The failure condition flips with shouldBeEqual. A null Value is printed as "null",
            // while a null property value is printed as empty text by string.Format.
            Throw.Diagnostic.If(shouldBeEqual ? !equal : equal, string.Format(shouldBeEqual ? ExceptionMessageEquals : ExceptionMessageNotEquals, Value == null ? "null" : Value.ToString(), Name, propertyValue));
        }

        private bool ValuesEqual(object a, object b)
        {
            // When both sides are enumerable, they are compared element by element. Because of
            // this, int[] {1, 2} equals a List<int> holding 1 and 2.
            var ae = a as IEnumerable;
            var be = b as IEnumerable;
            if (ae != null && be != null)
            {
                return EnumerablesEqual(ae, be);
            }
            // object.Equals treats two nulls as equal. Boxed values of different types are not
            // equal, so an int 5 does not equal a long 5, and the "type" attribute must match the
            // member's type exactly.
            return object.Equals(a, b);
        }

        private bool EnumerablesEqual(IEnumerable a, IEnumerable b)
        {
            var ae = a.GetEnumerator();
            var be = b.GetEnumerator();
            bool aIsValid = ae.MoveNext();
            bool bIsValid = be.MoveNext();
            while (aIsValid && bIsValid)
            {
                // Elements are compared with object.Equals only. Nested collections are therefore
                // not compared element by element.
                if (!object.Equals(ae.Current, be.Current))
                { return false; }

                aIsValid = ae.MoveNext();
                bIsValid = be.MoveNext();
            }
            // Both sequences must run out together, so {1, 2} against {1, 2, 3} is false.
            return !aIsValid && !bIsValid;
        }

        private void CompareTo(object propertyValue, int min, int max)
        {
            var me = Value as IComparable;
            // Value must implement IComparable; a null Value also fails this check.
            Throw.Diagnostic.If(me == null, string.Format(ExceptionMessageValueNotComparable, Value));
            // A null property value is rejected before CompareTo is called, so the comparison
            // always receives an object.
            Throw.Diagnostic.If(propertyValue == null, FormatExceptionMessagePropertyNotComparable(propertyValue));

            int result;
            try
            {
                // CompareTo may throw for a property value of another type. Any exception is
                // wrapped in a DiagnosticException that carries both values and the property name.
                result = me.CompareTo(propertyValue);
            }
            catch (Exception ex)
            {
                throw new DiagnosticException(FormatExceptionMessagePropertyNotComparable(propertyValue), ex);
            }
            // Example with LessThan and Value 5: a property value of 10 gives a negative result,
            // which is outside [0, MaxValue], so the check passes. A property value of 3 gives a
            // positive result, which is inside the range, so it throws.
            Throw.Diagnostic.If(result.InRangeInclusive(min, max), string.Format(ExceptionMessageCompareToFailed, Value, Compare, Name, propertyValue));
        }

        private string FormatExceptionMessagePropertyNotComparable(object propertyValue)
        {
            return string.Format(ExceptionMessagePropertyNotComparable, Value, Name, propertyValue);
        }

        #region IXmlSerializable Implementation

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Name is set through its setter, so a blank attribute is rejected. How the value is
            // read then depends on whether the element has content.
            Name = reader.GetRequiredAttribute(AttributeName);
            ReadXmlComparison(reader);

            if (reader.IsEmptyElement)
            {
                ReadXmlEmpty(reader);
            }
            else
            {
                ReadXmlValue(reader);
            }
        }

        private void ReadXmlComparison(System.Xml.XmlReader reader)
        {
            var attributeValue = reader.GetAttribute(AttributeCompare);
            // TryGetValue writes the field directly, which skips the setter; the shorthand values
            // are always defined, so nothing is lost. On a miss, the text is parsed as a full enum
            // name, and a failure is rethrown as an XML error quoting the attribute.
            if (attributeValue != null)
                if (!comparisonShorthand.TryGetValue(attributeValue, out compare))
                    try
                    {
                        Compare = Enum<Comparison>.ParseName(attributeValue);
                    }
                    catch (Exception ex)
                    {
                        reader.ThrowXmlException(ex, "Invalid Comparison argument value \"{0}\"", attributeValue);
                    }
        }

        private Type ReadXmlType(XmlReader reader)
        {
            var attributeValue = reader.GetRequiredAttribute(AttributeType);
            var type = TypeCache.FindType(attributeValue, false, true);
            if (type == null)
            {
                reader.ThrowXmlException("No matching type found for full-name: \"{0}\"!", attributeValue);
            }
            return type;
        }

        private void ReadXmlValueAttribute(XmlReader reader, Type type)
        {
            var attributeValue = reader.GetAttribute(AttributeValue);
            if (attributeValue != null)
            {
                try
                {
                    // Enums are parsed by name and other types are converted with the invariant
                    // culture. For example, type System.Int32 with value "42" yields a boxed int
                    // 42.
                    Value = type.IsEnum ? Enum.Parse(type, attributeValue) : Convert.ChangeType(attributeValue, type, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    reader.ThrowXmlException(ex, "Could not convert value attribute \"{0}\" to the given type: \"{1}\"!", attributeValue, type.FullName);
                }
            }
        }

        private void ReadXmlEmpty(System.Xml.XmlReader reader)
        {
            // There are three cases. With a type present, the value attribute is optional. With no
            // type and no value, Value stays null. A value without a type is an error.
            if (reader.HasAttirbute(AttributeType))
            {
                var type = ReadXmlType(reader);
                ReadXmlValueAttribute(reader, type);
            }
            else if (reader.HasAttirbute(AttributeValue))
            {
                reader.ThrowXmlException("Missing attribute: \"{0}\"!", AttributeType);
            }

            // On a self-closing element this consumes the whole element, leaving the reader at the
            // next node.
            reader.ReadStartElement();
        }

        private void ReadXmlValue(System.Xml.XmlReader reader)
        {
            // Content requires a type, because the child element is deserialized through that
            // type's cached serializer.
            var type = ReadXmlType(reader);

            var attributeValue = reader.GetAttribute(AttributeValue);
            if (attributeValue != null)
            {
                // A value can come from the attribute or the child element, never both.
                reader.ThrowXmlException("Ambiguous attribute: {0}, \"{1}\"!", AttributeValue, attributeValue);
            }

            reader.ReadStartElement();
            Value = SolvaRel.Utility.Xml.XmlSerializerCache.Instance.Get(type).Deserialize(reader);
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString(AttributeName, Name);
            if (Value != null)
            {
                // The type's full name is written so that ReadXmlType can resolve it when the XML
                // is read back. A null Value writes neither type nor value, which reads back as
                // null.
                writer.WriteAttributeString(AttributeType, Value.GetType().FullName);
            }
            // EqualsTo is left out because an instance read without a "compare" attribute already
            // holds EqualsTo.
            if (Compare != Comparison.EqualsTo)
            {
                // The enum name, such as "LessThan", is written; on reading, it misses the
                // shorthand table and is parsed by ParseName.
                writer.WriteAttributeString(AttributeCompare, Compare.ToString());
            }

            WriteXmlValue(writer);
        }

        private void WriteXmlValue(System.Xml.XmlWriter writer)
        {
            if (Value != null)
            {
                // Numbers, strings, enums and other IConvertible values become an
                // invariant-culture attribute that ReadXmlValueAttribute can parse. All other
                // values are written as a serialized child element, which ReadXmlValue reads back.
                var convertible = Value as IConvertible;
                if (convertible != null)
                {
                    writer.WriteAttributeString(AttributeValue, convertible.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    SolvaRel.Utility.Xml.XmlSerializerCache.Instance.Get(Value.GetType()).Serialize(writer, Value, SolvaRel.Utility.Xml.XmlSerializerCache.EmptyNamespaces);
                }
            }
        }

        #endregion IXmlSerializable Implementation
    }
}
