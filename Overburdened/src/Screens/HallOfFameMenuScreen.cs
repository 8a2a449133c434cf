/*
 * Lists five Hall of Fame slots and a Back entry, each paired with a tooltip. If StatisticsToSave
 * was set before entry, the slots are save targets: choosing one records the slot index on those
 * statistics, passes them to the ImmortalizeMenu screen and enters it. Otherwise a filled slot
 * opens StatsMenu with that slot's stored statistics, and an empty slot is built with a null
 * select. OnExit clears StatisticsToSave, so save mode lasts for a single visit.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Components;
using System;

namespace Overburdened.Screens
{
	public class HallOfFameMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
			
			var root = CreateTitledFrameWidget();			
			
			CreateBookHeaderWidget("HeaderHallOfFame");			
			
			var backWidget = CreateMenuLabelWidget("Back", Back);
			backWidget.Padding = Padding.ForTop(2);
			var backTooltipWidget = CreateTooltipWidget("HallOfFameBackTooltip");
			
			var list = CreateMenuListWidget();
			list.Padding = Padding.ForTop(16);
			
			// Indexes 0 to 4 are read directly from HallOfFame.Instance.Statistics, so it must
			// hold at least five entries.
			for(int i = 0; i < 5; ++i)
			{
				list.Add(CreateHallOfFameEntryWidget(i));
			}
			
			list.Add(PreparePageBSwapperWidget(backWidget, backTooltipWidget));
			
			list.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			backWidget.RequestFocus();
			
			BookWidget.PageA.Add(list);
			
			root.Add(BookWidget);
			root.Add(CreateBackInputWidget());
			root.RefreshLayout();
			
			RootWidget = root;
			RootDrawable = root;
			RootUpdateable = root;
		}
		
		private Widget CreateHallOfFameEntryWidget(int i)
		{
			// The mode is decided for each entry while OnEnter builds the list, so
			// StatisticsToSave must be set before the screen is entered.
			if(StatisticsToSave != null)
			{
				return CreateHallOfFameSaveEntryWidget(i);
			}
			return CreateHallOfFameLoadEntryWidget(i);
		}
		
		private Widget CreateHallOfFameSaveEntryWidget(int i)
		{
			Widget widget = null;
			Widget tooltipWidget = null;
			
			PlayerStatistics statistic = HallOfFame.Instance.Statistics[i];
			
			if(statistic == null)
			{
				// The empty slot uses the inactive font. Its Select is assigned afterwards, so
				// choosing it still saves into slot i.
				var w = CreateMenuLabelWidget("HallOfFameEmpty", null);
				w.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
				// Each call has its own parameter i, so the lambda keeps the slot index it was
				// built for.
				w.Select = () => SaveStatistics(i);
				widget = w;
				tooltipWidget = CreateTooltipWidget("HallOfFameEmptySaveTooltip");
			}
			else
			{
				var name = statistic.Name;
				widget = CreateEntryTextWidget(name, () => SaveStatistics(i));
				tooltipWidget = CreateTooltipWidget("HallOfFameOverwriteTooltip");
			}
			
			widget.Padding = Padding.ForTop(-2);
			
			return PreparePageBSwapperWidget(widget, tooltipWidget);
		}
		
		private Widget CreateHallOfFameLoadEntryWidget(int i)
		{
			Widget widget = null;
			Widget tooltipWidget = null;
			
			PlayerStatistics statistic = HallOfFame.Instance.Statistics[i];
			
			if(statistic == null)
			{
				var w = CreateMenuLabelWidget("HallOfFameEmpty", null);
				w.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
				widget = w;
				tooltipWidget = CreateTooltipWidget("HallOfFameEmptyTooltip");
			}
			else
			{
				var name = statistic.Name;
				widget = CreateEntryTextWidget(name, () => ShowStatistics(i));
				tooltipWidget = CreateTooltipWidget("HallOfFameStatsTooltip");
			}
			
			widget.Padding = Padding.ForTop(-2);
			
			return PreparePageBSwapperWidget(widget, tooltipWidget);
		}
		
		/// <summary>
		/// Filled slots show the stored name in the active menu font, which sets them apart from
		/// empty slots in the inactive font.
		/// </summary>
		private Widget CreateEntryTextWidget(string name, Func<bool> select)
		{
			var w = CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, (StringProxy)name, select);
			w.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
			return w;
		}
		
		/// <summary>
		/// Sets Index on the shared StatisticsToSave before handing it over, because
		/// ImmortalizeMenuScreen.SaveStatistics writes into that index. ScreenManager must have
		/// "ImmortalizeMenu" registered as an ImmortalizeMenuScreen.
		/// </summary>
		private bool SaveStatistics(int i)
		{
			var screen = ScreenManager.GetStateValue("ImmortalizeMenu") as ImmortalizeMenuScreen;
			
			StatisticsToSave.Index = i;
			screen.StatisticsToSave = StatisticsToSave;
			return EnterSubMenu("ImmortalizeMenu");
		}
		
		/// <summary>
		/// Gives the StatsMenu screen the statistics stored in slot i before entering it.
		/// </summary>
		private bool ShowStatistics(int i)
		{
			var screen = ScreenManager.GetStateValue("StatsMenu") as StatsMenuScreen;
			
			screen.Statistics = HallOfFame.Instance.Statistics[i];
			return EnterSubMenu("StatsMenu");
		}
	
		protected override void OnExit()
		{
			StatisticsToSave = null;
			
			base.OnExit();
		}
		
		public PlayerStatistics StatisticsToSave { get; set; }
	}
}
