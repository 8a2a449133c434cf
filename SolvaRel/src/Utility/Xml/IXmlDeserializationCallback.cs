/*
 * Declares an XML deserialization notification that receives a sender object.
 */
namespace SolvaRel.Utility.Xml
{
    public interface IXmlDeserializationCallback
    {
        void OnXmlDeserialization(object sender);
    }
}
