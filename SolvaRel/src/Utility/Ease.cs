using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SolvaRel.Utility
{
  /// <summary>
  /// Contains the easing functions. Each function takes an amount as first parameter. This amount is a 
  /// value between 0 and 1 (inclusive). The return value will be calculated between the start and end
  /// values resulting in a value between start and end. Bounce and back functions may go out of this start-end bounds.
  /// </summary>
  /// <remarks>
  /// Note: Start and endkeys in camel are for simple conversion from a properties name to a PropertyInfo and are used as is in the Parser.
  /// </remarks>
  public static class Ease
  {
    /// <summary>
    /// The easing functions that apply on the given amount.
    /// </summary>
    public static readonly Dictionary<string, EasingFunction> EasingFunctions;

    /// <summary>
    /// The easing functions that apply only on the given amount (start and end is ignored).
    /// </summary>
    public static readonly Dictionary<string, EasingFunction> EasingFunctionsClamped;

    /// <summary>
    /// Scans this class once, on first use, for every public static method shaped like an easing
    /// function and registers it by its method name in both tables. Adding such a method is enough
    /// to make it reachable by name; a helper with that shape would be registered as well.
    /// </summary>
    static Ease()
    {
      EasingFunctions = new Dictionary<string, EasingFunction>();
      EasingFunctionsClamped = new Dictionary<string, EasingFunction>();

      Type t = typeof(Ease);
      // DeclaredOnly keeps inherited statics out of the scan. Methods of other shapes, such as
      // Clamped, CreateClamped and the private BounceInternal, are filtered out here or by the
      // check below.
      var methodInfos = t.GetMethods(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

      foreach (var methodInfo in methodInfos)
      {
        // Dictionary.Add throws on a duplicate name, so an overload with the same float(float,
        // float, float) shape would fail the static constructor and leave the whole type unusable.
        if (IsEasingFunction(methodInfo))
          RegisterEasingFunction(methodInfo);
      }
    }

    /// <summary>
    /// Determines whether the methods is an easing function.
    /// </summary>
    /// <param name="methodInfo">The method info.</param>
    private static bool IsEasingFunction(System.Reflection.MethodInfo methodInfo)
    {
      // The test uses exact types: a double return or a double parameter excludes the method.
      // Default values on the parameters have no effect on the match.
      Type floatType = typeof(float);

      // Must return a float
      if (methodInfo.ReturnType != floatType)
        return false;

      var parameters = methodInfo.GetParameters();

      // Must have 3 parameters (all declared as floats)
      if (parameters == null || parameters.Length != 3)
        return false;

      foreach (var param in parameters)
      {
        if (param.ParameterType != floatType)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Registers the easing function.
    /// </summary>
    /// <param name="method">The method.</param>
    private static void RegisterEasingFunction(System.Reflection.MethodInfo method)
    {
      string name = method.Name;
      // The method's signature must bind to EasingFunction, otherwise CreateDelegate throws inside
      // the static constructor.
      var func = (EasingFunction)Delegate.CreateDelegate(typeof(EasingFunction), method);
      EasingFunctions.Add(name, func);
      // Each clamped entry wraps the same delegate, so both tables stay in step under one key.
      EasingFunctionsClamped.Add(name, CreateClamped(func));
    }

    /// <summary>
    /// Applies clamping to the given easing function used as EasingFunction.
    /// </summary>
    /// <param name="ease">The ease function.</param>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float Clamped(EasingFunction ease, float amount, float start = 0.0f, float end = 1f)
    {
      // Amounts at or past the ends return start or end directly, so overshooting curves such as
      // Back and Elastic cannot leave the range for amounts outside 0..1, and the curve itself is
      // evaluated only inside 0..1. For example, amount 1.3 with start 10 and end 20 gives 20.
      if (amount <= 0)
        return start;
      if (amount >= 1)
        return end;

      return ease(amount, start, end);
    }
    
    /// <summary>
    /// Creates an clamped easefunction.
    /// </summary>
    /// <param name="ease">The ease function.</param>
    public static EasingFunction CreateClamped(EasingFunction ease)
    {
      // The lambda captures ease, so every call goes through Clamped using the function that was
      // wrapped.
      return (amount, start, end) => Clamped(ease, amount, start, end);
    }

    /// <summary>
    /// Simple linear
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float Linear(float amount, float start = 0.0f, float end = 1f)
    {
      // Maps an eased factor onto start..end; start 10, end 20, amount 0.25 gives 12.5. Amounts
      // outside 0..1 extrapolate. Every other curve returns its result through this method.
      return start + (end - start) * amount;
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuadraticIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(amount * amount, start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuadraticOut(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(1 - (1 - amount) * (1 - amount), start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuadraticInOut(float amount, float start = 0.0f, float end = 1f)
    {
      // This is the smoothstep polynomial 3t²−2t³ rather than a piecewise quadratic. It meets 0.5
      // at amount 0.5, and 0.25 maps to 0.15625.
      float k = amount * amount * (3 - 2 * amount);
      return Linear(k, start, end);
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CubicIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(amount * amount * amount, start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CubicOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k = 1 - amount;
      return Linear(1 - k * k * k, start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CubicInOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k = amount * amount * (3 - 2 * amount);
      // Smoothstep applied a second time gives a steeper middle and flatter ends. At 0.25: the
      // first pass gives 0.15625, the second about 0.0656.
      k = k * k * (3 - 2 * k);
      return Linear(k, start, end);
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuarticIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(amount * amount * amount * amount, start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuarticOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k = amount - 1;
      // (a−1)³·(1−a) equals −(a−1)⁴, so this is 1−(1−a)⁴, the mirror of QuarticIn.
      return Linear(k * k * k * (1 - amount) + 1, start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuarticInOut(float amount, float start = 0.0f, float end = 1f)
    {
      // The two halves meet at 0.5: 8·0.5⁴ = 0.5 and −8·(−0.5)⁴ + 1 = 0.5.
      if (amount < 0.5f)
        return Linear(8 * amount * amount * amount * amount, start, end);
      else
      {
        float k = amount - 1;
        return Linear(-8 * k * k * k * k + 1, start, end);
      }
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuinticIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(amount * amount * amount * amount * amount, start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuinticOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k = amount - 1;
      return Linear(k * k * k * k * k + 1, start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float QuinticInOut(float amount, float start = 0.0f, float end = 1f)
    {
      if (amount < 0.5f)
        return Linear(16 * amount * amount * amount * amount * amount, start, end);
      else
      {
        // Here k runs from −1 to 0 over the second half, so 0.5·k⁵ + 1 climbs from 0.5 to 1.
        float k = 2 * amount - 2;

        return Linear(0.5f * k * k * k * k * k + 1, start, end);
      }
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float SinusoidalIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(1 - (float)Math.Cos(MathHelper.PiOver2 * amount), start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float SinusoidalOut(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear((float)Math.Sin(MathHelper.PiOver2 * amount), start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float SinusoidalInOut(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(0.5f - 0.5f * (float)Math.Cos(MathHelper.Pi * amount), start, end);
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ExponentialIn(float amount, float start = 0.0f, float end = 1f)
    {
      // 2^(10(a−1)) is about 0.000977 at amount 0, not exactly 0, so the curve starts slightly off
      // start. It ends exactly at 1.
      return Linear((float)Math.Pow(2, 10 * (amount - 1)), start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ExponentialOut(float amount, float start = 0.0f, float end = 1f)
    {
      // At amount 1 this gives 1 − 2⁻¹⁰, so it ends slightly short of end. Only the clamped
      // version reaches end exactly.
      return Linear(1 - (float)Math.Pow(2, -10 * amount), start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ExponentialInOut(float amount, float start = 0.0f, float end = 1f)
    {
      // k runs over −1..1, and the halves meet at k = 0 with a value of 0.5.
      float k = amount * 2 - 1;

      return 
        Linear(((k < 0) ? (float)Math.Pow(2, 10 * k) : 2 - (float)Math.Pow(2, -10 * k)) * 0.5f, start, end);
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CircularIn(float amount, float start = 0.0f, float end = 1f)
    {
      // Math.Sqrt of a negative gives NaN, so an amount outside −1..1 yields NaN here, and the
      // clamped version avoids that case.
      return Linear(1 - (float)Math.Sqrt(1 - amount * amount), start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CircularOut(float amount, float start = 0.0f, float end = 1f)
    {
      // (2−a)·a equals 1−(1−a)², so this is the circular curve mirrored; it gives NaN outside
      // 0..2.
      return Linear((float)Math.Sqrt((2 - amount) * amount), start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float CircularInOut(float amount, float start = 0.0f, float end = 1f)
    {
      if (amount < 0.5f)
        return Linear(0.5f * ( 1 - (float)Math.Sqrt(1 - 4 * (amount * amount))), start, end);
      else
        return Linear(0.5f * ((float)Math.Sqrt(-((2 * amount) - 3) * ((2 * amount) - 1)) + 1), start, end);
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BackIn(float amount, float start = 0.0f, float end = 1f)
    {
      // The sine term dips below zero before it rises; at 0.5 the value is 0.125 − 0.5 = −0.375,
      // which goes below start.
      return Linear(amount * amount * amount - amount * (float)Math.Sin(amount * MathHelper.Pi), start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BackOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k = 1 - amount;
      return Linear(1 - (k * k * k - k * (float)Math.Sin(k * MathHelper.Pi)), start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BackInOut(float amount, float start = 0.0f, float end = 1f)
    {
      float k;
      if (amount < 0.5f)
      {
        k = 2 * amount;
        return Linear(0.5f * (k * k * k - k * (float)Math.Sin(k * MathHelper.Pi)), start, end);
      }
      else
      {
        // k equals 2 − 2a, which runs from 1 down to 0 so that the second half mirrors the first.
        k = 1 - (2 * amount - 1);
        return Linear(0.5f * (1 - (k * k * k - k * (float)Math.Sin(k * MathHelper.Pi))) + 0.5f, start, end);
      }
    }

    /// <summary>
    /// Accelerating from zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ElasticIn(float amount, float start = 0.0f, float end = 1f)
    {
      // The sine term ends at sin(6.5π) = 1 when amount is 1, so the curve ends on end, and the
      // 2^(10(a−1)) factor damps the oscillation near the start.
      return Linear((float)Math.Sin(6.5f * MathHelper.Pi * amount) * (float)Math.Pow(2, 10 * (amount - 1)), start, end);
    }

    /// <summary>
    /// Decelerating to zero velocity
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ElasticOut(float amount, float start = 0.0f, float end = 1f)
    {
      // At amount 0, sin(−6.5π) = −1 times 1, plus 1, gives 0, so the curve starts on start and
      // then settles toward 1.
      return Linear((float)Math.Sin(-6.5f * MathHelper.Pi * (amount + 1)) * (float)Math.Pow(2, -10 * amount) + 1, start, end);
    }

    /// <summary>
    /// Acceleration until halfway, then deceleration
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float ElasticInOut(float amount, float start = 0.0f, float end = 1f)
    {
      // Doubling maps each half onto 0..1 for the In and Out style formulas that follow.
      amount *= 2;

      if (amount < 1)
        return Linear(0.5f * (float)Math.Sin(6.5f * MathHelper.Pi * amount) * (float)Math.Pow(2, 10 * (amount - 1)), start, end);
      else
        return Linear(0.5f * ((float)Math.Sin(-6.5f * MathHelper.Pi * (amount - 1 + 1)) * (float)Math.Pow(2, -10 * (amount - 1)) + 2), start, end);
    }

    /// <summary>
    /// Bounce easing in
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BounceIn(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(1 - BounceInternal(1 - amount), start, end);
    }

    /// <summary>
    /// Bounce easing out
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BounceOut(float amount, float start = 0.0f, float end = 1f)
    {
      return Linear(BounceInternal(amount), start, end);
    }

    /// <summary>
    /// Bounce easing in out
    /// </summary>
    /// <param name="amount">The amount.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    public static float BounceInOut(float amount, float start = 0.0f, float end = 1f)
    {
      // Each half uses the 0..1 form of BounceIn or BounceOut, scaled into 0..0.5 or 0.5..1, and
      // only then is the result mapped onto start..end.
      if (amount < 0.5f)
        return Linear(0.5f * BounceIn(amount * 2, 0.0f, 1f), start, end);
      else
        return Linear(0.5f * BounceOut(amount * 2 - 1, 0.0f, 1f) + 0.5f, start, end);
    }

    /// <summary>
    /// A non-clamped bounce easing.
    /// </summary>
    /// <param name="amount">The amount.</param>
    private static float BounceInternal(float amount)
    {
      // These are four parabolic arcs whose breakpoints are 1/2.75 ≈ 0.364, 2/2.75 ≈ 0.727 and
      // 0.9. The first arc reaches about 1 at its breakpoint, and the last arc gives 1 at amount
      // 1.
      float k = amount * amount;
      if (amount < (1 / 2.75f))
        return 7.5625f * k;
      else if (amount < (2 / 2.75f))
        return 9.075f * k - 9.9f * amount + 3.4f;
      else if (amount < 0.9f)
        return 12.066482f * k - 19.635458f * amount + 8.898061f;
      else
        return 10.8f * k - 20.52f * amount + 10.72f;
    }
  }  
}
