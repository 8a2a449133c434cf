namespace Overburdened.Components
{
    using SolvaRel;
    using SolvaRel.Framework;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Maths;
    using System;

    /// <summary>
    ///		Component containing all <see cref="IAttributes"/> values of its containing entity.
    /// </summary>
    public class AttributesComponent : Component, IAttributes
    {
        /// <summary>
        ///		The default name for this component.
        /// </summary>
        public const string DefaultName = "Attributes";

        /// <summary>
        ///		The key this component is registered within an entity.
        /// </summary>
        public const string EntityKey = "Attributes";

        /// <summary>
        /// Both arrays are indexed by the int value of AttributeType. One event object per type is
        /// created up front, so subscribers attach to instances that never change.
        /// </summary>
        private readonly int[] attributeValues;
        private readonly AttributeEvent[] attributeEvents;
        private readonly IRandomNumberGenerator rng;

        /// <summary>
        ///		Initializes a new instance of an <see cref="AttributesComponent"/> class.
        /// </summary>
        public AttributesComponent()
        {
            Name = DefaultName;
            attributeValues = new int[Enum<AttributeType>.Count];
            attributeEvents = new AttributeEvent[Enum<AttributeType>.Count];

            foreach (AttributeType attibuteType in Enum<AttributeType>.GetValues())
                attributeEvents[(int)attibuteType] = new AttributeEvent(this, attibuteType);

            rng = SolvaRel.Game.Instance.Services.GetService<IRandomNumberService>();
        }

        /// <summary>
        ///		Copies all values from the source to this instance.
        /// </summary>
        /// <param name="source">The source attributes component to copy all values from.</param>
        public void CopyFrom(AttributesComponent source)
        {
            // Goes through OverwriteAttributeValue so a change event fires for every value that
            // differs.
            foreach (AttributeType attibuteType in Enum<AttributeType>.GetValues())
                OverwriteAttributeValue(attibuteType, source.RetrieveAttributeValue(attibuteType));
        }

        public int Attack
        {
            get
            {
                return RetrieveAttributeValue(AttributeType.Attack);
            }
            set
            {
                OverwriteAttributeValue(AttributeType.Attack, value);
            }
        }

        public AttributeEvent AttackEvent
        {
            get
            {
                return RetrieveAttributeEvent(AttributeType.Attack);
            }
        }

        public int Defense
        {
            get
            {
                return RetrieveAttributeValue(AttributeType.Defense);
            }
            set
            {
                OverwriteAttributeValue(AttributeType.Defense, value);
            }
        }

        public AttributeEvent DefenseEvent
        {
            get
            {
                return RetrieveAttributeEvent(AttributeType.Defense);
            }
        }

        public int Vitality
        {
            get
            {
                return RetrieveAttributeValue(AttributeType.Vitality);
            }
            set
            {
                OverwriteAttributeValue(AttributeType.Vitality, value);
            }
        }

        public AttributeEvent VitalityEvent
        {
            get
            {
                return RetrieveAttributeEvent(AttributeType.Vitality);
            }
        }

        public int Speed
        {
            get
            {
                return RetrieveAttributeValue(AttributeType.Speed);
            }
            set
            {
                OverwriteAttributeValue(AttributeType.Speed, value);
            }
        }

        public AttributeEvent SpeedEvent
        {
            get
            {
                return RetrieveAttributeEvent(AttributeType.Speed);
            }
        }

        public int Luck
        {
            get
            {
                return RetrieveAttributeValue(AttributeType.Luck);
            }
            set
            {
                OverwriteAttributeValue(AttributeType.Luck, value);
            }
        }

        public AttributeEvent LuckEvent
        {
            get
            {
                return RetrieveAttributeEvent(AttributeType.Luck);
            }
        }

        /// <summary>
        /// The public accessors validate the type. The private ones, used by the typed properties,
        /// skip the check.
        /// </summary>
        public int GetAttributeValue(AttributeType attributeType)
        {
            ThrowOnUndefinedAttributeType(attributeType);

            return RetrieveAttributeValue(attributeType);
        }

        private int RetrieveAttributeValue(AttributeType attributeType)
            => attributeValues[(int)attributeType];

        public void SetAttributeValue(AttributeType attributeType, int value)
        {
            ThrowOnUndefinedAttributeType(attributeType);

            OverwriteAttributeValue(attributeType, value);
        }

        private void OverwriteAttributeValue(AttributeType attributeType, int value)
        {
            int index = (int)attributeType;
            int oldValue = attributeValues[index];

            // The event fires only when the value actually changes. The value is stored first,
            // because OnChanged reads the current value back from the array.
            if (oldValue != value)
            {
                attributeValues[index] = value;
                attributeEvents[index].OnChanged(oldValue);
            }
        }

        public AttributeEvent GetAttributeEvent(AttributeType attributeType)
        {
            ThrowOnUndefinedAttributeType(attributeType);

            return RetrieveAttributeEvent(attributeType);
        }

        private AttributeEvent RetrieveAttributeEvent(AttributeType attributeType)
            => attributeEvents[(int)attributeType];

        private static void ThrowOnUndefinedAttributeType(AttributeType attributeType)
        {
            Throw.ArgumentOutOfRange.If(!Enum<AttributeType>.IsDefinedValue(attributeType),
                "attributeType", attributeType, "Not a valid AttributeType enum value!");
        }

        /// <summary>
        ///		Represents a change in an attribute value.
        /// </summary>
        /// <param name="component">The attribute component that holds all changed attribute values.</param>
        /// <param name="type">The attribute type that raised the event.</param>
        /// <param name="oldValue">The old attribute value.</param>
        /// <param name="currentValue">The current attribute value.</param>
        public delegate void AttributeChanged(AttributesComponent component, AttributeType type, int oldValue, int currentValue);

        /// <summary>
        ///		A container for a single attribute event in <see cref="AttributesComponent"/>.
        /// </summary>
        public class AttributeEvent
        {
            private AttributeChanged changed;

            /// <summary>
            ///		Represents the component that contains this event.
            /// </summary>
            public readonly AttributesComponent Component;

            /// <summary>
            ///		Represents the attribute type that corresponds this event.
            /// </summary>
            public readonly AttributeType Type;

            public event AttributeChanged Changed
            {
                add
                {
                    // Lock-free add: the combined delegate is retried until no concurrent change
                    // happened between the read and the exchange.
                    AttributeChanged comparand, ev = changed;
                    do
                    {
                        comparand = ev;
                        AttributeChanged value2 = (AttributeChanged)System.Delegate.Combine(comparand, value);
                        ev = System.Threading.Interlocked.CompareExchange(ref changed, value2, comparand);
                    } while (ev != comparand);
                }
                remove
                {
                    // Lock-free remove, with the same retry loop as add.
                    AttributeChanged comparand, ev = changed;
                    do
                    {
                        comparand = ev;
                        AttributeChanged value2 = (AttributeChanged)System.Delegate.Remove(comparand, value);
                        ev = System.Threading.Interlocked.CompareExchange(ref changed, value2, comparand);
                    } while (ev != comparand);
                }
            }

            /// <summary>
            ///		Instantiates a new attribute event for the given attribute component and attribute type.
            /// </summary>
            /// <param name="component">The attribute component that contains this event.</param>
            /// <param name="type">The attribute type used for this event.</param>
            public AttributeEvent(AttributesComponent component, AttributeType type)
            {
                Throw.ArgumentNull.IsNull(component, "component", "");

                Component = component;
                // Rejects an undefined AttributeType value.
                Enum<AttributeType>.SetDefinedValue(ref Type, type, "type");
            }

            /// <summary>
            ///		Called when an attribute value changes.
            /// </summary>
            /// <param name="oldValue">The previous attribute value.</param>
            public void OnChanged(int oldValue)
            {
                // Nothing happens when no handler is attached.
                if (changed != null)
                    changed(Component, Type, oldValue, Component.RetrieveAttributeValue(Type));
            }
        }
    }
}
