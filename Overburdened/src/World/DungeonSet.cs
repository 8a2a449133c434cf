/*
 * Pairs a dungeon's tile set, whose setter goes through Asset.NonNullable.Set, with the sprite
 * source for its stairs.
 */
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.World;

namespace Overburdened.World
{
	public class DungeonSet
	{
		private Asset<TileSet> tileSet;
		public AssetSource<TileSet> TileSet
		{
			get { return tileSet; }
			set { Asset.NonNullable.Set( ref tileSet, value ); }
		}

		public SpriteSheetSource StairsSprite { get; set; }
	}
}
