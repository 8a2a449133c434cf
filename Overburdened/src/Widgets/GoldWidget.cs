/*
 * Shows the player's gold as an icon and a number. The number is rewritten with a layout refresh
 * and a change animation whenever the player's gold amount changes.
 */
namespace Overburdened.Widgets
{
    using SolvaRel.Assets;
    using Overburdened.Components;

    public class GoldWidget : IconWidget
    {
        public const string DefaultName = "GoldWidget";

        public GoldWidget(AssetProvider assets, PlayerComponent player)
            : base(assets, "IconGold")
        {
            Name = DefaultName;
            AutoRefreshLayout = false;

            Player = player;
            Player.GoldAmountChanged += GoldAmountChanged;

            UpdateText(Player.Gold);
        }

        void GoldAmountChanged(int oldValue)
        {
            // Reads the current amount from Player instead of taking it from the event argument.
            UpdateTextWithLayout(Player.Gold);
            Text.StartValueChangeAnimation();
        }

        public PlayerComponent Player { get; private set; }
    }
}
