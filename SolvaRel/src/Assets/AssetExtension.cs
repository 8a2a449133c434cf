namespace SolvaRel.Assets
{
  /// <summary>
  /// Extension forms of the static helpers on <see cref="Asset"/>.
  /// </summary>
  public static class AssetExtension
  {
    public static Asset<T> Wrap<T>(this T value, string name)
      where T : class
    {
      return Asset.Wrap(value, name);
    }

    public static bool Null<T>(this Asset<T> asset)
      where T : class
    {
      return Asset.Null(asset);
    }

    public static bool NotNull<T>(this Asset<T> asset)
      where T : class
    {
      return Asset.NotNull(asset);
    }
  }
}
