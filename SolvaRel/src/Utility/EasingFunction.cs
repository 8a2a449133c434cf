namespace SolvaRel.Utility
{
    /// <summary>
    /// Defines an easing function to interpolate between <i>start</i> and <i>end</i> based on a provided normalized <i>amount</i>.
    /// </summary>
    public delegate float EasingFunction(float amount, float start = 0.0f, float end = 1.0f);
}
