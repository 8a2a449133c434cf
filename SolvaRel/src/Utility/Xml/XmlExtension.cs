/*
 * Holds the element names Item, Key and Value, used for dictionary entries in XML.
 */
using SolvaRel.Framework;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Utility.Xml
{
    public static class XmlExtension
    {
        public const string ElementDictionaryItem = "Item";
        public const string ElementDictionaryKey = "Key";
        public const string ElementDictionaryValue = "Value";
    }
}
