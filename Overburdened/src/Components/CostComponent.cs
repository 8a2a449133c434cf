/*
 * Shows a price label made of a coin sprite and a number, placed relative to a world position and
 * recolored on each update by whether the linked player's gold covers the cost. Activate stores
 * the cost, lays out the two child components and sets their visibility. Update reads Player.Gold
 * whenever the cost is positive, so a player must be set by then. Draw forwards to both children.
 * CalculateReducedCost applies flat and percentage reductions and clamps the result at zero.
 */
using System;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Overburdened.Components
{
  public class CostComponent : SolvaRel.Framework.GameComponent
  {
    public const string DefaultName = "Cost";
    public const string EntityKey = "Cost";
    public const int CoinWidth = 9;

    public static readonly Color CostNormalColor = OverburdenedGame.Colors.Value["CostTextNormal"];
    public static readonly Color CostExpensiveColor = OverburdenedGame.Colors.Value["CostTextExpensive"];

    public int Cost { get; private set; }

    public bool HasCost
    {
      get { return Cost > 0; }
    }

    public PlayerComponent Player { get; private set; }

    private OptionalComponent<SpriteComponent> CostSprite { get; set; }

    private OptionalComponent<SpriteTextComponent> CostText { get; set; }

    public CostComponent(AssetProvider assets)
    {
      Name = DefaultName;
      Asset<SpriteSheet> spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
      // Both children start at zero positions; Activate moves them before they are shown.
      CostSprite = OptionalComponent.Create(new SpriteComponent(spriteSheet, "Cost", new Instance(Vector2.Zero.Wrap())));
      CostText = OptionalComponent.Create(new SpriteTextComponent(assets.Load<SolvaRel.Graphics.SpriteFont>(AssetPaths.Fonts.FontTinyXml), new StringBuilder(), new Instance(Vector2.Zero.Wrap()) { Color = CostNormalColor }));
    }

    public void Activate(int cost, Vector2 worldPosition, PlayerComponent player, int verticalOffset = 3)
    {
      Cost = cost;
      // A zero or negative cost skips the layout, leaving the previous text and positions in place
      // but hidden.
      if (HasCost)
      {
        SpriteComponent spriteComponent = CostSprite.Component;
        SpriteTextComponent spriteTextComponent = CostText.Component;
        StringBuilder text = spriteTextComponent.Text.ValueBuilder;

        text.Clear();
        text.Append(Cost);

        // The label width is the measured number plus the coin, so the coin and the digits are
        // centered as one unit.
        int textWidth = spriteTextComponent.CalculateHintSize().Width;
        textWidth += CoinWidth;

        // Integer division centers the label within 24 units and moves it up by verticalOffset;
        // e.g. a text width of 6 gives 15, and (24 - 15) / 2 = 4.
        Vector2 localPosition = new Vector2((24 - textWidth) / 2, -verticalOffset);
        Vector2 position = worldPosition + localPosition;

        spriteComponent.Instance.Position.Value = position;
        // The text starts CoinWidth to the right of the coin and is also shifted by minus
        // TileDimensionsHalf, an offset the coin sprite does not get.
        spriteTextComponent.Instance.Position.Value = position + new Vector2(CoinWidth, 0) - DungeonComponent.TileDimensionsHalf;
      }
      SetVisibility(HasCost);

      Player = player;
    }

    public void Deactivate()
    {
      Player = null;
    }

    public void SetVisibility(bool isVisible)
    {
      CostSprite.IsVisible = isVisible;
      CostText.IsVisible = isVisible;
    }

    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
      if (HasCost)
      {
        // Recomputed every frame so the color follows gold changes while the label stays active:
        // normal when gold is at least the cost, otherwise the expensive color.
        CostText.Component.Instance.Color = Player.Gold >= Cost
          ? CostNormalColor
          : CostExpensiveColor;
      }
    }

    public override void Draw(GameTime gameTime)
    {
      CostSprite.Draw(gameTime);
      CostText.Draw(gameTime);
    }

    /// <summary>
    /// Reductions are passed negated to Bonus.Apply, and Math.Max keeps the result from going below
    /// zero.
    /// </summary>
    public static int CalculateReducedCost(int cost, int costReduced, int costReducedPercentage)
    {
      return Math.Max(0, Bonus.Apply(cost, -costReduced, -costReducedPercentage));
    }
  }
}
