/*
 * Declares callbacks that receive the old and new values when the resolution or window mode
 * changes.
 */
using SolvaRel.Utility;

namespace SolvaRel
{
    public interface IResolutionChangeHandler
    {
        void OnResolutionChanged(Size oldResolution, Size newResolution);
        void OnWindowModeChanged(WindowMode oldWindowMode, WindowMode newWindowMode);
    }
}
