/*
 * Provides ITriggerable implementations. Triggerable runs a stored delegate, NullTriggerable is a
 * shared instance whose Trigger does nothing, and CompositeTriggerable triggers every element of a
 * collection. A non-generic CompositeTriggerable class offers factory methods for the composite.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolvaRel.Utility
{
    public class Triggerable : ITriggerable
    {
        /// <summary>
        /// Shared no-op used by the parameterless constructor, so Action is never null.
        /// </summary>
        public static readonly Action ActionNone = () => {};

        Action action;

        public Triggerable() : this(ActionNone)
        {
        }

        public Triggerable(Action action)
        {
            Action = action;
        }

        public void Trigger()
        {
            Action();
        }

        /// <summary>
        /// The delegate is left out of XML serialisation.
        /// </summary>
        [XmlIgnore]
        public Action Action
        {
            get { return action; }
            set
            {
                // Rejecting null here is what lets Trigger call Action without a check.
                Throw.ArgumentNull.IsNull(value, "Action", "");
                action = value;
            }
        }
    }
    
    public class NullTriggerable : ITriggerable
    {
        public static readonly NullTriggerable Instance = new NullTriggerable();

        /// <summary>
        /// The private constructor leaves Instance as the only way to get one.
        /// </summary>
        private NullTriggerable() {}
        
        public void Trigger() {}
    }

    public class CompositeTriggerable<TTriggerable, TEnumerable> : ITriggerable
        where TTriggerable : ITriggerable
        where TEnumerable : IEnumerable<TTriggerable>
    {
        TEnumerable triggerables;

        public CompositeTriggerable(TEnumerable triggerables)
        {
            Triggerables = triggerables;
        }

        public void Trigger()
        {
            // Elements fire in enumeration order; an exception stops the remaining ones.
            foreach (var triggerable in Triggerables)
            {
                triggerable.Trigger();
            }
        }

        public TEnumerable Triggerables
        {
            get { return triggerables; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "Triggerables", "");
                triggerables = value;
            }
        }
    }

    public class CompositeTriggerable
    {
        public static CompositeTriggerable<TTriggerable, TEnumerable> Create<TTriggerable, TEnumerable>()
            where TTriggerable : ITriggerable
            where TEnumerable : IEnumerable<TTriggerable>, new()
        {
            // Starts with an empty collection from TEnumerable's parameterless constructor.
            return new CompositeTriggerable<TTriggerable, TEnumerable>(new TEnumerable());
        }

        public static CompositeTriggerable<ITriggerable, TEnumerable> Create<TEnumerable>()
            where TEnumerable : IEnumerable<ITriggerable>, new()
        {
            // Fixes the element type to ITriggerable, so any mix of implementations can be held.
            return new CompositeTriggerable<ITriggerable, TEnumerable>(new TEnumerable());
        }

        public static CompositeTriggerable<ITriggerable, TEnumerable> Create<TEnumerable>(TEnumerable triggerables)
            where TEnumerable : IEnumerable<ITriggerable>
        {
            return new CompositeTriggerable<ITriggerable, TEnumerable>(triggerables);
        }
    }
}
