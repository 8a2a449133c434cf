/*
 * Lists three viewport scaling choices: stretch, letterbox and pixel-perfect.
 */
namespace SolvaRel.Graphics
{
    public enum ViewportScaleMode
    {
        Stretch,
        Letterbox,
        Pixelperfect
    }
}
