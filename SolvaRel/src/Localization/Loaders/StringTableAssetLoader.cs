using System.Xml;
using SolvaRel.Assets;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Localization.Loaders
{
    /// <summary>
    /// Reads the data elements of a .resx file into a <see cref="StringTable"/>: the name
    /// attribute, the value and the optional comment.
    /// </summary>
    [AssetLoader("resx", Allowed = new[] { typeof(StringTable) })]
    public class StringTableAssetLoader : AssetLoader
    {
        private const string ElementData = "data";
        private const string ElementValue = "value";
        private const string ElementComment = "comment";

        private const string AttributeName = "name";

        protected override object Load<T>(ref Context<T> context)
        {
            using (var reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                var stringTable = new StringTable();

                // The header, schema and metadata elements of a .resx file are passed over; the
                // schema's elements are named "xsd:element", so only real data elements match.
                while (reader.ReadToFollowing(ElementData))
                {
                    string name = reader.GetRequiredAttribute(AttributeName);
                    string value = null;
                    string comment = null;

                    if (reader.ReadNonEmptyStartElement())
                    {
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            switch (reader.Name)
                            {
                                case ElementValue:
                                    value = reader.ReadElementContentAsString();
                                    break;

                                case ElementComment:
                                    comment = reader.ReadElementContentAsString();
                                    break;

                                default:
                                    reader.ThrowInvalidNodeFoundException();
                                    break;
                            }
                        }
                    }

                    stringTable.Add(name, value, comment);
                }

                return stringTable;
            }
        }
    }
}
