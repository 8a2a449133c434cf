namespace Overburdened.Components
{
	/// <summary>
	/// Types of dungeons to generate
	/// </summary>
	public enum DungeonType
	{
		Normal,
		PickupShop,
		ItemShop,
		Boss,
		/// <summary>
		/// Diagnostic is a dungeon type alongside the playable ones.
		/// </summary>
		Diagnostic
	};
}
