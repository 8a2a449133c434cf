/*
 * Wraps one of three character sources (a String, a StringBuilder or an IAdaptor) behind a single
 * read-only view with a length and indexed characters. Each constructor stores its source and
 * picks a matching pair of shared static delegates, so Length and the indexer dispatch without
 * testing which field is set. Equality compares characters across source kinds, so a string and a
 * builder holding the same text are equal. Hashing, ToString, debugger text and XML writing all
 * test the fields in the same order: string, then builder, then adaptor. XML keeps the source kind
 * in a "type" attribute, and ReadXml uses it to restore the matching field and delegates.
 */
namespace SolvaRel.Utility
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  using SolvaRel.Utility.Xml;

  [DebuggerDisplay("{DebuggerDisplay,nq}")]
  public struct StringProxy :
    IEnumerable<Char>,
    IEquatable<StringProxy>,
    IXmlSerializable
  {
    /// <summary>
    /// Name and values of the XML attribute that records the source kind; ReadXml treats a missing
    /// attribute as the string kind.
    /// </summary>
    private const String AttributeType = "type";
    private const String AttributeTypeString = "string";
    private const String AttributeTypeBuilder = "builder";
    private const String AttributeTypeAdaptor = "adaptor";

    /// <summary>
    /// The proxy struct is copied in, but a builder or adaptor it refers to is shared, so changes
    /// made to them during enumeration show through.
    /// </summary>
    [XmlType("StringProxyEnumerator")]
    public struct Enumerator : IEnumerator<Char>
    {
      private readonly StringProxy stringProxy;
      private Int32 index;
      private Char current;

      internal Enumerator(StringProxy stringProxy)
      {
        this.stringProxy = stringProxy;
        this.index = 0;
        this.current = (Char)0;
      }

      #region IEnumerator<Char> Members

      public Boolean MoveNext()
      {
        // Length is read again on every call, so a builder that grows while being enumerated
        // yields its new characters.
        if (this.index != this.stringProxy.Length)
        {
          this.current = this.stringProxy[this.index];
          ++this.index;

          return true;
        }
        else
        {
          return false;
        }
      }

      /// <summary>
      /// After Reset, Current is '\0' until the next MoveNext; after the end it keeps the last
      /// character.
      /// </summary>
      public void Reset()
      {
        this.index = 0;
        this.current = (Char)0;
      }

      public Char Current
      {
        get { return this.current; }
      }

      Object IEnumerator.Current
      {
        get { return this.current; }
      }

      /// <summary>
      /// Nothing to release, because the enumerator only reads through the proxy.
      /// </summary>
      public void Dispose()
      {
      }

      #endregion
    }

    /// <summary>
    /// Lets any other character source plug in; its IsNull lets an adaptor mark the whole proxy as
    /// null.
    /// </summary>
    public interface IAdaptor
    {
      Boolean IsNull { get; }
      Int32 Length { get; }

      Char this[Int32 index] { get; }
    }

    /// <summary>
    /// Created once and shared by every instance, so constructing a proxy allocates no delegates.
    /// </summary>
    private static Func<StringProxy, Int32> getStringLengthFunc = new Func<StringProxy, Int32>(GetStringLength);
    private static Func<StringProxy, Int32> getStringBuilderLengthFunc = new Func<StringProxy, Int32>(GetStringBuilderLength);
    private static Func<StringProxy, Int32> getStringAdaptorLengthFunc = new Func<StringProxy, Int32>(GetStringAdaptorLength);

    private static Func<StringProxy, Int32, Char> getStringCharacterFunc = new Func<StringProxy, Int32, Char>(GetStringCharacter);
    private static Func<StringProxy, Int32, Char> getStringBuilderCharacterFunc = new Func<StringProxy, Int32, Char>(GetStringBuilderCharacter);
    private static Func<StringProxy, Int32, Char> getStringAdaptorCharacterFunc = new Func<StringProxy, Int32, Char>(GetStringAdaptorCharacter);

    private String valueString;
    private StringBuilder valueBuilder;
    private IAdaptor valueAdaptor;

    private Func<StringProxy, Int32> getLengthFunc;
    private Func<StringProxy, Int32, Char> getCharacterFunc;

    /// <summary>
    /// Assigns every field, as a struct constructor must; each public constructor chains here and
    /// then sets its one source field.
    /// </summary>
    private StringProxy(Func<StringProxy, Int32> lengthFunc, Func<StringProxy, Int32, Char> charFunc)
    {
      this.valueString = null;
      this.valueBuilder = null;
      this.valueAdaptor = null;

      this.getLengthFunc = lengthFunc;
      this.getCharacterFunc = charFunc;
    }

    public StringProxy(String valueString) :
      this(getStringLengthFunc, getStringCharacterFunc)
    {
      this.valueString = valueString;
    }

    public StringProxy(StringBuilder valueBuilder) :
      this(getStringBuilderLengthFunc, getStringBuilderCharacterFunc)
    {
      this.valueBuilder = valueBuilder;
    }

    public StringProxy(IAdaptor valueAdaptor) :
      this(getStringAdaptorLengthFunc, getStringAdaptorCharacterFunc)
    {
      this.valueAdaptor = valueAdaptor;
    }

    /// <summary>
    /// Used by ReadXml, which fills a source field on an existing value and must then attach the
    /// delegates that read it.
    /// </summary>
    private void Initialize(Func<StringProxy, Int32> lengthFunc, Func<StringProxy, Int32, Char> charFunc)
    {
      this.getLengthFunc = lengthFunc;
      this.getCharacterFunc = charFunc;
    }

    public override Boolean Equals(Object obj)
    {
      return obj is StringProxy && this.Equals((StringProxy)obj);
    }

    public override Int32 GetHashCode()
    {
      // A builder hashes its current text, matching a string with the same text as Equals
      // requires; a null proxy hashes to 0.
      if (this.valueString != null)
      {
        return this.valueString.GetHashCode();
      }

      if (this.valueBuilder != null)
      {
        return this.valueBuilder.ToString().GetHashCode();
      }

      if (this.valueAdaptor != null)
      {
        return this.valueAdaptor.GetHashCode();
      }

      return 0;
    }

    public override String ToString()
    {
      if (this.valueString != null)
      {
        return this.valueString;
      }

      if (this.valueBuilder != null)
      {
        return this.valueBuilder.ToString();
      }

      if (this.valueAdaptor != null)
      {
        return this.valueAdaptor.ToString();
      }

      // A proxy with no source returns the empty string, so ToString alone cannot tell null from
      // empty.
      return String.Empty;
    }

    public StringProxy.Enumerator GetEnumerator()
    {
      return new StringProxy.Enumerator(this);
    }

    private static Int32 GetStringLength(StringProxy proxy)
    {
      return proxy.valueString.Length;
    }

    private static Int32 GetStringBuilderLength(StringProxy proxy)
    {
      return proxy.valueBuilder.Length;
    }

    private static Int32 GetStringAdaptorLength(StringProxy proxy)
    {
      return proxy.valueAdaptor.Length;
    }

    private static Char GetStringCharacter(StringProxy proxy, Int32 index)
    {
      return proxy.valueString[index];
    }

    private static Char GetStringBuilderCharacter(StringProxy proxy, Int32 index)
    {
      return proxy.valueBuilder[index];
    }

    private static Char GetStringAdaptorCharacter(StringProxy proxy, Int32 index)
    {
      return proxy.valueAdaptor[index];
    }

    /// <summary>
    /// There is no conversion from IAdaptor because C# does not allow user-defined conversions from
    /// an interface type.
    /// </summary>
    public static implicit operator StringProxy(String valueString)
    {
      return new StringProxy(valueString);
    }

    public static implicit operator StringProxy(StringBuilder valueBuilder)
    {
      return new StringProxy(valueBuilder);
    }

    /// <summary>
    /// Compares content through Equals, not references.
    /// </summary>
    public static Boolean operator ==(StringProxy left, StringProxy right)
    {
      return left.Equals(right);
    }

    public static Boolean operator !=(StringProxy left, StringProxy right)
    {
      return !(left == right);
    }

    #region IEnumerable<Char> Members

    IEnumerator<Char> IEnumerable<Char>.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion

    #region IEquatable<StringProxy> Members

    public Boolean Equals(StringProxy other)
    {
      // Non-null proxies compare by content; otherwise they are equal only if both are null. A
      // proxy over "" does not equal one over a null string, but an adaptor reporting IsNull
      // equals a null string.
      if (!this.IsNull && !other.IsNull)
      {
        return this.EqualsCharacterSequence(other);
      }

      return this.IsNull && other.IsNull;
    }

    private Boolean EqualsCharacterSequence(StringProxy other)
    {
      Int32 length = this.Length;
      // Lengths are checked first, so "ab" and a builder holding "abc" differ without reading any
      // character.
      if (length == other.Length)
      {
        for (Int32 i = 0; i < length; ++i)
        {
          if (this[i] != other[i])
          {
            return false;
          }
        }

        return true;
      }
      else
      {
        return false;
      }
    }

    #endregion

    #region IXmlSerializable Members

    /// <summary>
    /// IXmlSerializable allows null here, and no schema is given.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // The attribute sits on the start element, so it must be read before the reader moves past
      // it.
      String type = reader.GetAttribute(AttributeType) ?? AttributeTypeString;

      // Content and the end element are read only when this returns true; otherwise the value is
      // left as it was.
      if (reader.ReadNonEmptyStartElement())
      {
        switch (type)
        {
          case AttributeTypeString:
            this.valueString = reader.ReadContentAsString();
            this.Initialize(getStringLengthFunc, getStringCharacterFunc);
            break;

          case AttributeTypeBuilder:
            this.valueBuilder = new StringBuilder(reader.ReadContentAsString());
            this.Initialize(getStringBuilderLengthFunc, getStringBuilderCharacterFunc);
            break;

          case AttributeTypeAdaptor:
            // Read through the same wrapper type that WriteXml uses to write the adaptor element.
            this.valueAdaptor = XmlSerializableObject<IAdaptor>.ReadXml(reader);
            this.Initialize(getStringAdaptorLengthFunc, getStringAdaptorCharacterFunc);
            break;

          default:
            // Any type value other than the three constants is reported with the attribute name
            // and the value found.
            reader.ThrowXmlException("Invalid \"{0}\" attribute value: {1}", AttributeType, type);
            break;
        }

        reader.ReadEndElement();
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      // A null proxy writes neither the type attribute nor any content.
      if (!this.IsNull)
      {
        if (this.ValueString != null)
        {
          WriteTypeAttribute(writer, AttributeTypeString);
          writer.WriteValue(this.valueString);
        }
        else if (this.ValueBuilder != null)
        {
          WriteTypeAttribute(writer, AttributeTypeBuilder);
          writer.WriteValue(this.ValueBuilder.ToString());
        }
        else if (this.ValueAdaptor != null)
        {
          WriteTypeAttribute(writer, AttributeTypeAdaptor);
          writer.WriteElement(new XmlSerializableObject<IAdaptor>(this.ValueAdaptor));
        }
      }
    }

    private static void WriteTypeAttribute(XmlWriter writer, String type)
    {
      writer.WriteAttributeString(AttributeType, type);
    }

    #endregion

    public Boolean IsNull
    {
      // Null only when the string and builder are unset and the adaptor is absent or says it is
      // null.
      get { return this.valueBuilder == null && this.valueString == null && (this.valueAdaptor == null || this.valueAdaptor.IsNull); }
    }

    public Boolean IsEmpty
    {
      // Length on a proxy over a null string or builder dereferences null inside the delegate, so
      // IsNullOrEmpty tests IsNull first and short-circuits.
      get { return this.Length == 0; }
    }

    public Boolean IsNullOrEmpty
    {
      get { return this.IsNull || this.IsEmpty; }
    }

    public Int32 Length
    {
      // A default value has no delegates, so Length and the indexer need one of the public
      // constructors or ReadXml to have run.
      get { return this.getLengthFunc(this); }
    }

    public Char this[Int32 index]
    {
      get { return this.getCharacterFunc(this, index); }
    }

    public String ValueString
    {
      get { return this.valueString; }
    }

    public StringBuilder ValueBuilder
    {
      get { return this.valueBuilder; }
    }

    public IAdaptor ValueAdaptor
    {
      get { return this.valueAdaptor; }
    }

    /// <summary>
    /// Read by the DebuggerDisplay attribute with nq, so the debugger shows the source kind and its
    /// text.
    /// </summary>
    private String DebuggerDisplay
    {
      get
      {
        if (this.valueString != null)
        {
          return String.Format("string = \"{0}\"", this.valueString);
        }

        if (this.valueBuilder != null)
        {
          return String.Format("StringBuilder = \"{0}\"", this.valueBuilder.ToString());
        }

        if (this.valueAdaptor != null)
        {
          return String.Format("IAdaptor = \"{0}\"", this.valueAdaptor.ToString());
        }

        return "null";
      }
    }
  }
}
