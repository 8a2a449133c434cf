/*
 * Describes an achievement for display and event matching: an external reference, name and
 * description, an optional progress target, the event names that drive it, the time frames tied to
 * it, and whether stopping a time frame resets its counter. Instances come from the validating
 * constructor or from XML through ReadXml, and both paths apply the same rules: there is at least
 * one event name, no name repeats, and TimeFrames is never null. WriteXml leaves out null or false
 * values, and ReadXml accepts child elements in any order, so the fields it writes can be read
 * back.
 */
#region Using Directives
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SolvaRel.Utility.Xml;
using SolvaRel.Utility;
#endregion

namespace SolvaRel.Services
{
	/// <summary>
	/// Descriptor object to store user-side information about an achievement - name, description, etc.
	/// </summary> 
	[Serializable]
	public class AchievementDescriptor: IXmlSerializable
	{
  	    #region Types
  	    
		/// <summary>
		/// Holds the progress target. Its XmlRoot name "ProgressDescription" is the same element
		/// name that the outer descriptor reads and writes, so the cached XmlSerializer in
		/// ReadXmlProperty can handle the nested element directly.
		/// </summary>
		[Serializable]
		[XmlRoot("ProgressDescription")]
		public class Counter: IXmlSerializable
		{
            #region Constants
            private const string ElementMaxValue = "MaxValue";
            private const string ElementFormat = "Format";
  	        private const string ElementIsFlag = "IsFlag";
            #endregion Constants

  	        private int maxValue;
  	        
  	        public int MaxValue
  	        {
  	            get { return maxValue; }
  	            
  	            private set
  	            {
  	                // Zero or a negative value throws here, and this also applies while reading
  	                // XML, because ReadXmlProperties assigns through this setter.
  	                Throw.ArgumentOutOfRange.If(value <= 0, ElementMaxValue, value, "MaxValue must be positive!");
  	                maxValue = value;
  	            }
  	        }
  	        
  	        public string Format { get; set; }
  	        public bool IsFlag { get; private set; }

  	        public Counter(int maxValue, string format = null, bool isFlag = false)
		    {
		        MaxValue = maxValue;
		        Format = format;
		        IsFlag = isFlag;
            }
  	        
  	        /// <summary>
  	        /// Default constructor. 
  	        /// 
  	        /// Initializes counter to maximum value 1 and no format.
  	        /// 
  	        /// 
  	        /// Used by serialization and deserialization methods in this class.
  	        /// </summary>
			public Counter(): this(1) 
			{
			}
			
			#region XML methods

            public XmlSchema GetSchema()
            {
				return null;
			}
			
			public void ReadXml(XmlReader reader)
			{
			    // An empty Counter element cannot carry the required MaxValue child, so it is
			    // rejected at once.
			    if (!reader.ReadNonEmptyStartElement())
			    {
			        reader.ThrowXmlException("Empty Counter element encountered!");
			    }

			    int maxValue;
			    ReadXmlProperties(reader, out maxValue);
			    // The local stays 0 only when no MaxValue element was seen, because a read value
			    // of 0 or less has already thrown in the setter. Without this check, the 1 set by
			    // the default constructor would silently stand.
			    if (maxValue == 0)
			    {
			        reader.ThrowXmlException("Missing XML child element \"{0}\"!", ElementMaxValue);
			    }
			    
				reader.ReadEndElement();
			}

  	        private void ReadXmlProperties(XmlReader reader, out int maxValue)
			{
				maxValue = 0;
				
				// Children are read in any order until the closing tag, which is not an Element
				// node. A repeated element overwrites the earlier value, and an unknown element
				// throws.
				while (reader.NodeType == XmlNodeType.Element)
  			    {
  			        switch(reader.Name)
  			        {
  			            case ElementMaxValue:
  			                // The local is assigned too, so ReadXml can tell that the element was
  			                // present. The property assignment still runs the positive-value
  			                // check.
  			                MaxValue = maxValue = reader.ReadElementContentAsInt();
  			                break;

  			            case ElementFormat:
  			                Format = reader.ReadElementContentAsString();
  			                break;

  			            case ElementIsFlag:
  			                IsFlag = reader.ReadElementContentAsBoolean();
  			                break;
  			                
  			            default:
  			                reader.ThrowInvalidNodeFoundException();
  			                break;
  			        }
  			    }
			}
			
			/// <summary>
			/// Format is written only when it is not null, and IsFlag only when it is true. A
			/// missing element therefore reads back as the default-constructor values of null and
			/// false.
			/// </summary>
			public void WriteXml(XmlWriter writer)
            {  
				//Note, reset/zero values are intentionally ingnored to save space.
				writer.WriteElementString(ElementMaxValue, MaxValue.ToString());
				
				if (Format != null)
				{
					writer.WriteElementString(ElementFormat, Format);
				}
				
				if (IsFlag)
				{
				    // bool.ToString gives "True", but ReadElementContentAsBoolean accepts only the
				    // XML Schema forms such as "true", so the text is lowercased.
				    writer.WriteElementString(ElementIsFlag, IsFlag.ToString().ToLower());
				}
			}

            #endregion
		}
        #endregion

        #region Constants
        private const string ElementName = "Name";
        private const string ElementDescription = "Description";
  	    private const string ElementResetOnTimeFrameStop = "ResetOnTimeFrameStop";

        private const string ElementEventNames = "EventNames";
  	    private const string ElementTimeFrames = "TimeFrames";
  	    private const string ElementProgressDescription = "ProgressDescription";
  	    
  	    /// <summary>
  	    /// These messages are shared by the constructor and ReadXml, so both paths report the same
  	    /// violations.
  	    /// </summary>
  	    private const string ErrorMsgEventNamesCount = 
  	        "An achievement must react to at least one event!";
  	    private const string ErrorMsgEventNamesDistinct =
  	        "Each event to which an achievement reacts must be unique!";

  	    private const string ParamEventNames = "eventNames";
  	    #endregion

		#region Properties

        public string ExternalReference { get; private set; }
        public string Name { get; set; }
  	    public string Description { get; set; }

        public Counter ProgressCounter { get; private set; }
        public bool HasCounter { get { return ProgressCounter != null; } }

        public bool ResetOnTimeFrameStop { get; private set; }
  	    
		public ReadOnlyCollection<string> EventNames { get; private set; }
        public ReadOnlyCollection<string> TimeFrames { get; private set; }
        #endregion

		#region Constructors

		/// <summary>
		/// Throws when eventNames is null or empty or contains duplicates. A null progressCounter
		/// means HasCounter is false, and a null timeFrames becomes an empty list.
		/// </summary>
		public AchievementDescriptor(string externalReference, Counter progressCounter, bool resetOnTimeFrameStop, 
                                     IEnumerable<string> eventNames, IEnumerable<string> timeFrames = null)
		{
		    Throw.ArgumentNull.IsNull(eventNames, ParamEventNames);
            
			ExternalReference = externalReference;
			ProgressCounter = progressCounter;
			ResetOnTimeFrameStop = resetOnTimeFrameStop;
			
			// The sequence is copied, so later changes to the caller's collection do not reach
			// EventNames.
			EventNames = new ReadOnlyCollection<string>(new List<string>(eventNames));

			Throw.Argument.If(EventNames.Count == 0, ErrorMsgEventNamesCount, ParamEventNames);
  	        // For example, {"A","B","A"} gives a count of 3 against 2 distinct names, so this
  	        // throws. Note that the source sequence is enumerated a second time here.
  	        Throw.Argument.If(EventNames.Count != eventNames.Distinct().Count(), 
  	                          ErrorMsgEventNamesDistinct, ParamEventNames);
  	        
  	        var timeFramesList = timeFrames != null ? new List<string>(timeFrames) : new List<string>();
			TimeFrames = new ReadOnlyCollection<string>(timeFramesList);
		}
		
		/// <summary>
        /// Default constructor. Does not initialize achievement properties.
        ///
        /// Used by serialization and deserialization methods in this class.
        /// </summary>
        public AchievementDescriptor()
        {
        }

        #endregion

        #region XML methods

        public XmlSchema GetSchema()
        {
			return null;
		}
		
		public void ReadXml(XmlReader reader)
		{
		    // An empty descriptor element cannot contain the required EventNames, so this reports
		    // that element as missing.
		    if (!reader.ReadNonEmptyStartElement())
		    {
		        reader.ThrowXmlException("Missing XML child element \"{0}\"!", ElementEventNames);
		    }
			ReadXmlProperties(reader);
				
			// These checks run after all children are read and repeat the constructor's rules,
			// because XML bypasses the constructor.
			if (EventNames == null || EventNames.Count == 0)
			{
				reader.ThrowXmlException(ErrorMsgEventNamesCount);
			}
			
  	        if (EventNames.Count != EventNames.Distinct().Count()) 
  	        {
  	            reader.ThrowXmlException(ErrorMsgEventNamesDistinct);
  	        }

  	        // When TimeFrames is absent, it becomes an empty collection, so callers never see
  	        // null, as with the constructor.
  	        if (TimeFrames == null) { TimeFrames = new ReadOnlyCollection<string>(new List<string>()); }

            reader.ReadEndElement();
		}

  	    private void ReadXmlProperties(XmlReader reader)
		{
			while (reader.NodeType == XmlNodeType.Element)
			{
			    ReadXmlProperty(reader);
			}
		}

  	    private void ReadXmlProperty(XmlReader reader)
		{
            switch(reader.Name)
            {
                case "ExternalReference":
                    ExternalReference = reader.ReadElementContentAsString();
                    break;

                case ElementProgressDescription:
                    // An element that does not deserialize to a Counter leaves ProgressCounter
                    // null through the "as" cast, and HasCounter then reports false.
                    ProgressCounter = XmlSerializerCache.Instance.Get<Counter>().Deserialize(reader) 
                                      as Counter;
                    break;

                case ElementName:
                    Name = reader.ReadElementContentAsString();
                    break;
    
                case ElementDescription:
                    Description = reader.ReadElementContentAsString();
                    break;

                case ElementResetOnTimeFrameStop:
                    ResetOnTimeFrameStop = reader.ReadElementContentAsBoolean();
                    break;
    
                case ElementEventNames:
                    // Each occurrence replaces the whole collection, so a repeated EventNames
                    // element keeps only its last list.
                    EventNames = new ReadOnlyCollection<string>(reader.ReadElementContentAsList<string>());
                    break;
    
                case ElementTimeFrames:
                    TimeFrames = new ReadOnlyCollection<string>(reader.ReadElementContentAsList<string>());
                    break;
    
                default: 
                    reader.ThrowInvalidNodeFoundException();
                    break;
            }
        }

  	    /// <summary>
  	    /// The order written is ExternalReference, ProgressDescription, Name, Description,
  	    /// ResetOnTimeFrameStop, EventNames, TimeFrames. Null text, a null counter and a false flag
  	    /// are left out.
  	    /// </summary>
  	    public void WriteXml(XmlWriter writer)
        {  
			WriteXmlText(writer, "ExternalReference", ExternalReference);
			
			if (ProgressCounter != null) 
			{
				writer.WriteSerializableElement(ProgressCounter, ElementProgressDescription);
			}
			
			WriteXmlText(writer, ElementName, Name);
			WriteXmlText(writer, ElementDescription, Description);

			if (ResetOnTimeFrameStop)
			{
			    writer.WriteElementString(ElementResetOnTimeFrameStop, ResetOnTimeFrameStop.ToString().ToLower());
			}
			
			//Copy is necessary here since otherwise .NET uses ReadOnlyCollection for serialization
			//(which we don't have).
			writer.WriteListElement(new List<string>(EventNames), ElementEventNames, false);
			writer.WriteListElement(new List<string>(TimeFrames), ElementTimeFrames, true);
		}
		
		/// <summary>
		/// Skips null text, so an unset Name or Description produces no element and reads back as
		/// null.
		/// </summary>
		private void WriteXmlText(XmlWriter writer, string name, string text)
        {
			if (text != null)
			{
				writer.WriteElementString(name, text);
			}
		}

        #endregion
	}
}
