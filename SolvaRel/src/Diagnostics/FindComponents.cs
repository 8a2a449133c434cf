namespace SolvaRel.Diagnostics
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using SolvaRel.Framework;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Xml;

    #endregion

    /// <summary>
    /// Contains not only the name-path, from whence the component should be found, but also additional tasks to perform evaluation on the  found instance; thus forming a firm dependency tree.
    /// </summary>
    public class FindComponents
    {
        /// <summary>
        /// The default delimiter between names in a name-path are assuming this value.
        /// </summary>
        public const char DefaultDelimiter = '/';

        /// <summary>
        /// A default search entry point, in case no path is specified, this default tree is assumed.
        /// </summary>
        private static readonly string[] emptyPath = new string[] { null };

        /// <summary>
        /// Exception message for results not matching the specified result count, should the search indeed be performed.
        /// </summary>
        private const string ExceptionMessageResultCount = "Expected {0} resulting components for name \"{1}\", but found {2}!";

        /// <summary>
        /// Exception message for a missing component along the named-path.
        /// </summary>
        private const string ExceptionFindPathNullComponent = "No component found for path \"{0}\", while searching for \"{1}\"!";

        /// <summary>
        /// The name used to pattern match components on.
        /// If a path is specified, this acts as the last component-name in the named-path.
        /// </summary>
        private string name;

        /// <summary>
        /// Contains the actual named-path, where each component-name is an entry in the array.
        /// </summary>
        private string[] path = emptyPath;

        /// <summary>
        /// Delimiter between component name-strings along the component tree-search.
        /// Usually /, which is similar to HDD directory named-paths.
        /// </summary>
        private char delimiter = DefaultDelimiter;

        /// <summary>
        /// The number of matches the search must produce; a mismatch throws. 0 asserts that nothing
        /// is found.
        /// </summary>
        private int resultCount = 1;

        /// <summary>
        /// Utility result list, it grows automatically until no more space is  needed&#8212; should that happen, space will always remain following that peek.
        /// </summary>
        private readonly List<Component> findResult = new List<Component>();

        /// <summary>
        /// Both lists are run against every found component, property checks first, then nested
        /// searches rooted at that component.
        /// </summary>
        private List<PropertyCheck> propertyChecks = new List<PropertyCheck>();
        private List<FindComponents> findSubComponents = new List<FindComponents>();

        /// <summary>
        /// Initializes a new instance of the FindComponents class.
        /// </summary>
        public FindComponents()
        {
            // Composition searches drop duplicate matches unless distinct is turned off in XML.
            Distinct = true;
        }

        /// <summary>
        /// Finds the with the name from the overall entry point, which is usually _Game.Instance.
        /// </summary>
        public void Find()
        {
            // A multi-part name such as "A/B/C" walks the tree from "A"; a single name searches
            // directly from the game.
            if (path.Length > 1)
            {
                FindPath(Game.Instance.Find(path[0]));
                return;
            }

            if (Composition)
            {
                Game.Instance.Find(Name, findResult);
                CheckComposition(findResult);
            }
            else
            {
                CheckSingular(Game.Instance.Find(Name));
            }
        }

        /// <summary>
        /// Finds the component with the name provided, in the given root component's sub-tree.
        /// </summary>
        /// <param name="root">The component all sub-tree searches are started from.</param>
        public void Find(Component root)
        {
            if (path.Length > 1)
            {
                FindPath(root.Find(path[0]));
                return;
            }

            FindInternal(root, Name);
        }

        /// <summary>
        /// Steps through the middle path parts, each from the previous match. For "A/B/C" the loop
        /// visits "B", and the last part "C" is searched with the full result checks.
        /// </summary>
        private void FindPath(Component root)
        {
            // The loop stops one short of the last part, so that the last part goes through
            // FindInternal and gets counted.
            int stop = path.Length - 1;
            for (int i = 1; i < stop; i++)
            {
                // Checked before stepping further down; a null root here means the prefix
                // path[0..i-1] found nothing.
                EvalFindPath(root, i);
                root = root.Find(path[i]);
            }
            EvalFindPath(root, stop);
            FindInternal(root, path[stop]);
        }

        private void EvalFindPath(Component root, int index)
        {
            if (root == null)
                throw new DiagnosticException(string.Format(ExceptionFindPathNullComponent, string.Join(Delimiter, path, 0, index), Name));
        }

        private void FindInternal(Component root, string name)
        {
            if (Composition)
            {
                // The results are appended to the shared findResult list, which CheckComposition
                // clears afterwards so the next search starts empty.
                root.Find(name, findResult);
                CheckComposition(findResult);
            }
            else
            {
                CheckSingular(root.Find(name));
            }
        }

        private void CheckSingular(Component component)
        {
            if (ResultCount == 0)
            {
                // With an expected count of 0, any match fails, and nothing is checked on a null
                // component.
                EvalResultCount(component == null ? 0 : 1);
            }
            else
            {
                // A single-result search can only find 0 or 1 components, so a found component is
                // counted as ResultCount: any resultCount above 0 then passes whenever something
                // is found.
                EvalResultCount(component == null ? 0 : ResultCount);
                Check(component);
            }
        }

        private void CheckComposition(List<Component> components)
        {
            // Distinct may return a new list; findResult itself is still cleared below.
            components = PrepareComposition(components);

            // The count is compared after de-duplication, so duplicates do not count toward
            // resultCount.
            EvalResultCount(components.Count);

            foreach (var component in components)
            {
                Check(component);
            }

            // Reached only if every check passed; a throw from a check leaves earlier results in
            // findResult.
            findResult.Clear();
        }

        private void EvalResultCount(int countFound)
        {
            Throw.Diagnostic.If(ResultCount != countFound, string.Format(ExceptionMessageResultCount, ResultCount, Name, countFound));
        }

        private List<Component> PrepareComposition(List<Component> composition)
        {
            if (Distinct && composition.Count > 1)
                return composition.Distinct().ToList<Component>();
            return composition;
        }

        private void Check(Component component)
        {
            CheckProperties(component);
            FindSubComponentsOf(component);
        }

        private void CheckProperties(Component component)
        {
            foreach (var propertyCheck in PropertyChecks)
                propertyCheck.Evaluate(component);
        }

        private void FindSubComponentsOf(Component component)
        {
            foreach (var findSubComponent in FindSubComponents)
                findSubComponent.Find(component);
        }

        #region XML Serialization Helpers
        /// <summary>
        /// The ShouldSerialize methods follow the XmlSerializer naming convention and omit values
        /// equal to what a freshly constructed instance already holds.
        /// </summary>
        public bool ShouldSerializePropertyChecks()
        {
            return PropertyChecks.Count > 0;
        }

        public bool ShouldSerializeFindSubComponents()
        {
            return FindSubComponents.Count > 0;
        }

        public bool ShouldSerializeComposition()
        {
            return Composition;
        }

        public bool ShouldSerializeDistinct()
        {
            // Distinct only matters for composition searches, and true is the constructor default,
            // so only false is written.
            return Composition && !Distinct;
        }

        public bool ShouldSerializeResultCount()
        {
            // A single-result search defaults to 1 and only reads 0 differently, so the count is
            // written only for compositions or for 0.
            return Composition || ResultCount == 0;
        }

        public bool ShouldSerializeDelimiter()
        {
            return delimiter != DefaultDelimiter;
        }
        #endregion

        #region WYSIWYG Properties
        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Assigning null resets the path to the single null entry, which makes Find search
                // by a null name from the root.
                if ((name = value) != null)
                { path = value.Split(delimiter); }
                else
                { path = emptyPath; }
            }
        }

        [XmlAttribute("delimiter")]
        public string Delimiter
        {
            get
            {
                return delimiter.ToString();
            }
            set
            {
                // Convert.ToChar throws unless the string is exactly one character. The path is
                // split again, so the result does not depend on whether the XML sets the name or
                // the delimiter first.
                delimiter = Convert.ToChar(value);
                if (name != null)
                { path = name.Split(delimiter); }
            }
        }

        [XmlAttribute("composition")]
        public bool Composition
        {
            get;
            set;
        }

        [XmlAttribute("distinct")]
        public bool Distinct
        {
            get;
            set;
        }

        [XmlAttribute("resultCount")]
        public int ResultCount
        {
            get
            {
                return resultCount;
            }
            set
            {
                // 0 is allowed and means "must not be found".
                Throw.ArgumentOutOfRange.If(value < 0, "ResultCount", value, "Value must be positive or zero");
                resultCount = value;
            }
        }

        public List<PropertyCheck> PropertyChecks
        {
            get
            {
                return propertyChecks;
            }
            set
            {
                // Null lists are rejected so that Check can iterate without null tests.
                Throw.ArgumentNull.IsNull(value, "PropertyChecks", "");
                propertyChecks = value;
            }
        }
        public List<FindComponents> FindSubComponents
        {
            get
            {
                return findSubComponents;
            }
            set
            {
                Throw.ArgumentNull.IsNull(value, "FindSubComponents", "");
                findSubComponents = value;
            }
        }
        #endregion
    }
}
