/*
 * Draws one achievement as a bordered sprite, named after the achievement's descriptor. Unlocked
 * achievements use the trophy sheet's own texture and the TrophyUnlocked border colour, while
 * locked ones load a separate trophies texture and use the Trophy colour. In both cases the sprite
 * rectangle is looked up in the trophy sheet's table by the descriptor name, so that name has to
 * be a key there.
 */
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Services;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;

namespace Overburdened.Widgets
{
	public class TrophyWidget : SpriteWidget
	{
		public const string DefaultName = "TrophyWidget_{0}";

		public TrophyWidget(AssetProvider assets, Achievement achievement)
		{
			Name = string.Format( DefaultName, achievement.Descriptor.Name );

			Alignment = Alignment.TopLeft;

			Achievement = achievement;

			var spriteSheetAsset = assets.Load<SpriteSheet>( AssetPaths.Graphics.TrophiesXml );
			var itemBorderAsset = assets.Load<Texture2D>( AssetPaths.Graphics.TrophiesBordersPng );

			Asset<Texture2D> trophyAsset;
			Color colorAvailable;
			if (achievement.Status.IsUnlocked)
			{
				trophyAsset = spriteSheetAsset.Value.Texture;
				colorAvailable = OverburdenedGame.Colors.Value["TrophyUnlocked"];
			}
			else
			{
				trophyAsset = assets.Load<Texture2D>( AssetPaths.Graphics.TrophiesPng );
				colorAvailable = OverburdenedGame.Colors.Value["Trophy"];
			}

			BorderedSpriteComponent bordered = new BorderedSpriteComponent( trophyAsset, itemBorderAsset, spriteSheetAsset.Value.SpriteTable[achievement.Descriptor.Name] );
			bordered.BorderColor = colorAvailable;
			GraphicSprite = bordered;
		}

		public Achievement Achievement { get; private set; }
	}
}
