namespace SolvaRel.Utility;

using Microsoft.Xna.Framework;
using System;

[Serializable]
public struct Size : IEquatable<Size>
{
   /// <summary>
   /// Calling ExpandToFit on this readonly field changes only a copy, so Zero stays 0×0.
   /// </summary>
   public static readonly Size Zero = default;

   private int width, height;

   public Size(int width, int height)
   {
      // A struct constructor must assign every field before it can call the property setters,
      // which then apply the negative checks.
      this.width = this.height = 0;
      Width = width;
      Height = height;
   }

   public override bool Equals(object obj)
   {
      return obj is Size size && Equals(size);
   }

   public override int GetHashCode()
   {
      // Swapped sizes collide: {3,5} and {5,3} both hash to 3^5 = 6.
      int hash = Width;
      return hash.GetHashCode() ^ Height.GetHashCode();
   }

   public override string ToString()
   {
      return string.Format("{{Width:{0} Height:{1}}}", Width, Height);
   }

   /// <summary>
   /// Expands this Size object's width and height if the given Size object's width/height is bigger.
   /// </summary>
   /// <param name="other">The other Size object.</param>
   public void ExpandToFit(Size other)
   {
      ExpandToFit(other.Width, other.Height);
   }

   /// <summary>
   /// Expands this Size object's width and height if the given width/height is bigger.
   /// </summary>
   /// <param name="width">The width to fit.</param>
   /// <param name="height">The height to fit.</param>
   public void ExpandToFit(int width, int height)
   {
      ExpandWidthToFit(width);
      ExpandHeightToFit(height);
   }

   /// <summary>
   /// Expands this Size object's width if the given width is bigger.
   /// </summary>
   /// <param name="width">The width to fit.</param>
   public void ExpandWidthToFit(int width)
   {
      // The size never shrinks, and a negative argument never throws, because Math.Max keeps the
      // current non-negative width.
      Width = Math.Max(Width, width);
   }

   /// <summary>
   /// Expands this Size object's height if the given height is bigger.
   /// </summary>
   /// <param name="height">The height to fit.</param>
   public void ExpandHeightToFit(int height)
   {
      Height = Math.Max(Height, height);
   }

   /// <summary>
   /// Converts to Vector2.
   /// </summary>
   /// <returns>The converted Vector2.</returns>
   public Vector2 ToVector2()
   {
      return new Vector2(Width, Height);
   }

   public static bool operator ==(Size left, Size right)
   {
      return left.Equals(right);
   }

   public static bool operator !=(Size left, Size right)
   {
      return !(left == right);
   }

   public bool Equals(Size other)
   {
      return Width == other.Width && Height == other.Height;
   }

   /// <summary>
   /// Width of the resource.
   /// </summary>
   public int Width
   {
      get => width;
      set
      {
         Throw.ArgumentOutOfRange.If(value < 0, nameof(Width), value, "Width can not be negative!");
         width = value;
      }
   }

   /// <summary>
   /// Height of the resource.
   /// </summary>
   public int Height
   {
      get => height;
      set
      {
         Throw.ArgumentOutOfRange.If(value < 0, nameof(Height), value, "Height can not be negative!");
         height = value;
      }
   }

   /// <summary>
   /// Checking != 0 is the same as &gt; 0, because the setters never allow negative values.
   /// </summary>
   public bool BothDimensionsPositive => Width != 0 && Height != 0;
}
