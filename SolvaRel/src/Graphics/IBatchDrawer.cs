/*
 * Declares a drawer bracketed by Begin and End, reporting whether it is between them.
 */
namespace SolvaRel.Graphics
{
    public interface IBatchDrawer
    {
        void Begin();
        void End();

        bool InBeginEndPair { get; }
    }
}
