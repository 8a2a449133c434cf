/*
 * Draws a health bar over every monster in the dungeon on each Draw, reusing the same two sprite
 * components for all of them. For each monster it first moves the frame sprite, then draws the
 * fill with its source width cut to the monster's share of health.
 */
namespace Overburdened.Components
{
    using System;

    using SolvaRel.Assets;
    using SolvaRel.Framework;
    using SolvaRel.Graphics;
    using SolvaRel.Utility;

    using Microsoft.Xna.Framework;

    public class MonsterHealthBarSystem : DrawableComponent
    {
        private static readonly Vector2 BarOffset = new Vector2(0f, -2f);

        private static readonly Vector2 HealthOffset = new Vector2(2f, 2f);

        public MonsterHealthBarSystem(AssetProvider assets, DungeonComponent dungeon)
        {
            Throw.ArgumentNull.IsNull(dungeon, nameof(dungeon));

            this.Dungeon = dungeon;

            Asset<SpriteSheet> spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
            this.HealthBar = new SpriteComponent(spriteSheet, "MonsterHealthBar", new Instance(Vector2.Zero.Wrap()));
            this.Health = new SpriteComponent(spriteSheet, "MonsterHealth", new Instance(Vector2.Zero.Wrap()));
        }

        public DungeonComponent Dungeon
        { get; private set; }

        private SpriteComponent HealthBar
        { get; set; }

        private SpriteComponent Health
        { get; set; }

        public override void Draw(GameTime gameTime)
        {
            foreach (var monster in this.Dungeon.Monsters)
            {
                this.DrawMonsterHealthBar(gameTime, monster);
            }
        }

        private void DrawMonsterHealthBar(GameTime gameTime, MonsterComponent monster)
        {
            // The bar sits 2 pixels above the corner of the monster's tile, and the fill is offset
            // from the bar by (2,2).
            Vector2 position = PointComponent.PointToTileCorner(monster.Creature.Point.Point);
            position += BarOffset;
            this.HealthBar.Instance.Position.Value = position;

            var health = monster.Creature.Health;
            Rectangle source = this.Health.Sprite.Source.Value;
            // The width is scaled by Health/MaxHealth and rounded. For example, a 12-pixel fill at
            // 5 of 10 health is drawn 6 pixels wide.
            source.Width = (int)Math.Round(
                source.Width * (health.Health / (float)health.MaxHealth));
            source.Location = (position + HealthOffset).ToPoint();

            this.HealthBar.Draw(gameTime);
            this.Health.DrawInScreenSpace(gameTime, source);
        }
    }
}
