/*
 * Holds the mutable state of one achievement: whether it is unlocked, plus an optional counter of
 * current and best progress. The internal methods change this state. TryIncrementUnlock advances
 * the counter and derives the unlock flag from it, Reset clears everything, and ResetCounter
 * clears only the current progress. XML reading and writing leave out zero, false and null values
 * and fill them back in from constructor defaults, so an empty element reads as a locked status
 * with no counter.
 */
#region Using Directives
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SolvaRel.Utility.Xml;
using SolvaRel.Utility;
#endregion

namespace SolvaRel.Services
{
    /// <summary>
    /// Stores current status of an achievement (unlocked/locked, current progress, ...).
    /// </summary>
	[Serializable]
	public class AchievementStatus: IXmlSerializable
	{
        #region Constants
        private const string ElementIsUnlocked = "IsUnlocked";
        #endregion

        /// <summary>
        /// The XmlRoot "ProgressCounter" matches the element name that AchievementStatus reads and
        /// writes, so the cached serializer can handle the nested element.
        /// </summary>
        [Serializable]
        [XmlRoot("ProgressCounter")]
        public class Counter: IXmlSerializable
		{
            #region Constants
            private const string ElementValue = "Value";
            private const string ElementBestValue = "BestValue";
            #endregion Constants
		    
		    private int value;
		    private int bestValue;
		    
            public int Value { get { return value; } 
  	            
  	            private set
  	            {
  	                // Progress is never negative.
  	                Throw.ArgumentOutOfRange.If(value < 0, ElementValue, value, "Value must be 0 or positive!");
  	                this.value = value;
  	            }
  	        }

  	        public int BestValue
  	        {
  	            get { return bestValue; }
  	            
  	            private set
  	            {
  	                // The best value may never be below the current one. For example, new
  	                // Counter(5, 3) throws here.
  	                Throw.ArgumentOutOfRange.If(value < Value, ElementBestValue, value,
  	                                            "BestValue must greater than or equal to Value!");
  	                bestValue = value;
  	            }
  	        }

  	        public Counter(int value, int bestValue)
  	        {
  	            Initialize(value, bestValue);
			}

            /// <summary>
  	        /// Used when deserializing this object from XML.
            /// </summary>
  	        public Counter(): this(0, 0) 
			{
			}
			
  	        /// <summary>
  	        /// Value is set first, so the BestValue check compares against the new Value rather
  	        /// than the old one.
  	        /// </summary>
  	        private void Initialize(int value, int bestValue)
  	        {
  	            Value = value;
  	            BestValue = bestValue;
  	        }

  	        /// <summary>
  	        /// Does nothing once Value has reached maxValue. It returns true only when Value
  	        /// actually grew, and it raises BestValue to follow Value.
  	        /// </summary>
  	        internal bool TryIncrement(int maxValue, bool isFlag, int increment)
  	        {
  	            if (Value < maxValue)
  	            {
                    int oldValue = Value;                    
                    
                    // With flags, maxValue acts as a bit mask. For example, with maxValue 7, Value
                    // 1 and increment 4, the result is 5. With increment 8, the result is (1|8)&7
                    // = 1, so nothing changes and the method returns false. Otherwise the sum is
                    // capped: with Value 8, increment 5 and maxValue 10, the result is 10. An int
                    // overflow in the sum gives a negative value, which the setter rejects.
                    if (isFlag) { Value = (Value | increment) & maxValue; }
  	                else        { Value = System.Math.Min(Value + increment, maxValue); }

  	                BestValue = System.Math.Max(BestValue, Value);
  	                return Value > oldValue;
  	            }
  	            
  	            return false;
  	        }
  	        
  	        /// <summary>
  	        /// Resets the progress counter.
  	        /// </summary>
  	        /// <param name="resetBest">Also reset best value?</param>
            internal void Reset(bool resetBest = false)
  	        {
  	            // Value is zeroed first, because BestValue = 0 passes its check only once Value is
  	            // 0.
  	            Value = 0;
  	            if (resetBest) { BestValue = 0; }
  	        }

            #region XML methods

            public XmlSchema GetSchema()
            {
				return null;
			}
			
			public void ReadXml(XmlReader reader)
			{
			    // An empty element leaves the constructor's values of 0 and 0.
			    if (!reader.ReadNonEmptyStartElement()) { return; }

			    ReadXmlProperties(reader);

			    reader.ReadEndElement();
			}

  	        private void ReadXmlProperties(XmlReader reader)
			{
				// The values are gathered into locals and applied through Initialize, so the
				// BestValue ≥ Value check runs once on the final pair, whatever the element order.
				// A missing element counts as 0, which matches how the writer leaves out zeros.
				int value = 0, bestValue = 0;
			    
				while (reader.NodeType == XmlNodeType.Element)
  			    {
  			        switch(reader.Name)
  			        {
  			            case ElementValue:
  			                value = reader.ReadElementContentAsInt();
  			                break;
  			                
  			            case ElementBestValue:
  			                bestValue = reader.ReadElementContentAsInt();
  			                break;

  			            default:
  			                reader.ThrowInvalidNodeFoundException();
  			                break;
  			        }
  			    }

				Initialize(value, bestValue);
			}
			
			public void WriteXml(XmlWriter writer)
            {  
			    WriteXmlValueElement(writer, ElementValue,     Value);
			    WriteXmlValueElement(writer, ElementBestValue, BestValue);
			}

  	        private void WriteXmlValueElement(XmlWriter writer, string name, int value)
  	        {
			    // Zero is left out, and the reader restores it as the default. Because BestValue ≥
			    // Value, a nonzero Value always has a written BestValue.
			    if (value != 0)
			    {
			        writer.WriteStartElement(name);
			        writer.WriteValue(value);
			        writer.WriteEndElement();
			    }
  	        }
  	        #endregion
		}

        public string ExternalReference { get; private set; }
  	    public bool IsUnlocked  { get; private set; }
		public Counter ProgressCounter { get; private set; }
		public bool HasCounter { get { return ProgressCounter != null; } }

		public AchievementStatus(string externalReference, bool isUnlocked = false, Counter progressCounter = null)
		{
		    ExternalReference = externalReference;
		    IsUnlocked = isUnlocked;
		    ProgressCounter = progressCounter;
		}

        /// <summary>
        /// Default constructor. Does not initialize achievement properties.
        ///
        /// Used by serialization and deserialization methods in this class.
        /// </summary>
        public AchievementStatus(): this(null, false, null) 
        {
        }
        
        internal void Unlock() { IsUnlocked = true; }
  	    
  	    /// <summary>
  	    /// Requires a counter, since ProgressCounter is dereferenced without a check. For example,
  	    /// with maxValue 10, Value 9 and increment 1, progress becomes true and the status unlocks.
  	    /// </summary>
  	    internal bool TryIncrementUnlock(int maxValue, bool isFlag, int increment, out bool progress)
  	    {
  	        progress = ProgressCounter.TryIncrement(maxValue, isFlag, increment);
  	        // The flag is assigned on every call, so a value below maxValue sets IsUnlocked to
  	        // false.
  	        return IsUnlocked = ProgressCounter.Value == maxValue;
		}

  	    internal void Reset() 
  	    {
  	        IsUnlocked = false;
  	        ResetCounter(true);
  	    }
  	    
  	    /// <summary>
  	    /// Does nothing without a counter. By default it keeps BestValue and clears only the
  	    /// current progress.
  	    /// </summary>
  	    internal void ResetCounter(bool resetBest = false)
  	    {
  	        if (HasCounter) { ProgressCounter.Reset(resetBest); }
  	    }
  	    
  	    #region XML methods
  	    
        public XmlSchema GetSchema()
        {
			return null;
		}
		
		public void ReadXml(XmlReader reader)
		{
		    // An empty element leaves the constructor defaults: no reference, locked and no
		    // counter.
		    if (!reader.ReadNonEmptyStartElement()) { return; }

		    ReadXmlProperties(reader);

		    reader.ReadEndElement();
		}

  	    private void ReadXmlProperties(XmlReader reader)
		{
			while (reader.NodeType == XmlNodeType.Element)
  			{
  			    switch(reader.Name)
                {
                    case "ExternalReference":
                        ExternalReference = reader.ReadElementContentAsString();
                        break;
  			            
  			        case "ProgressCounter":
  			            ProgressCounter = XmlSerializerCache.Instance.Get<Counter>().Deserialize(reader) 
                                          as Counter;
  			            break;
  			            
  			        case ElementIsUnlocked:
  			            IsUnlocked = reader.ReadElementContentAsBoolean();
  			            break;

  			        default:
  			            reader.ThrowInvalidNodeFoundException();
  			            break;
  			    }
  			}
		}
		
		/// <summary>
		/// Each member is written only when it differs from the default-constructor value, and an
		/// unknown child throws when read back.
		/// </summary>
		public void WriteXml(XmlWriter writer)
        {  
			if (ExternalReference != null)
			{
				writer.WriteElementString("ExternalReference", ExternalReference);
			}
			
			if (IsUnlocked)
			{
			    writer.WriteElementString(ElementIsUnlocked, IsUnlocked.ToString().ToLower());
			}

			if (ProgressCounter != null)
			{
			    writer.WriteSerializableElement(ProgressCounter, "ProgressCounter");
			}
		}

        #endregion
	}
}
