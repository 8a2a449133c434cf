/*
 * Declares an untyped Value property that can be read and written.
 */
namespace SolvaRel.Utility
{
    public interface IWrapper
    {
        object Value { get; set; }
    }
}
