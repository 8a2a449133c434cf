/*
 * Lets the player type a name of up to eight characters and saves StatisticsToSave to the Hall of
 * Fame under that name. OnEnter resets the text and the caret. It then builds a book page holding
 * the name text, a "|" caret widget and a tooltip, plus a bare focused widget whose Select saves.
 * HandleInput checks the keyboard, sends each pressed key through HandleKeyPress, and then places
 * the caret by padding it to the rendered width of the text before EditIndex. Saving pops two
 * screens and calls OnStatisticsSaved on the GameOverMenuScreen that is then current.
 */
using SolvaRel;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Input;
using System;
using System.Text;

namespace Overburdened.Screens
{
	public class ImmortalizeMenuScreen : MenuScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
			
			// nameEntryBuilder is a field that lasts beyond a single visit, so it and EditIndex
			// are reset on every entry.
			nameEntryBuilder.Clear();
			EditIndex = 0;
			
			var root = CreateTitledFrameWidget();
			
			CreateBookHeaderWidget("HeaderHallOfFame");
			
			var entryWidget = new CompositeWidget();
			entryWidget.AutoRefreshLayout = false;
			entryWidget.MeasureTypes = MeasureTypes.WrapContent;
			entryWidget.Alignment = Alignment.Center;
			
			var nameEntryWidget = CreateNameEntryWidget();
			EditWidget = CreateTextWidgetDefault((StringProxy)"|");
			EditWidget.Alignment = Alignment.TopLeft;
			EditWidget.Padding = Padding.ForTop(2);
			EditWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
			
			entryWidget.Add(nameEntryWidget);
			entryWidget.Add(EditWidget);
			
			BookWidget.PageA.Add(entryWidget);
			
			var tooltipWidget = CreateTooltipWidget("HallOfFameEnterNameTooltip");
			
			BookWidget.PageB.Add(tooltipWidget);
			
			var saveWidget = new Widget(OverburdenedGame.DefaultWidgetStyle);
			saveWidget.Select = SaveStatistics;
			// saveWidget takes focus, and its Select is SaveStatistics.
			saveWidget.RequestFocus();
			
			root.Add(BookWidget);
			root.Add(CreateBackInputWidget());
			root.Add(saveWidget);
			root.RefreshLayout();
			
			RootWidget = root;
			RootDrawable = root;
			RootUpdateable = root;
		}
		
		private Widget CreateNameEntryWidget()
		{
			var w =
			new TextWidget(new SpriteTextComponent(
				OverburdenedGame.TitleFont,(StringProxy)nameEntryBuilder,OverburdenedGame.MenuFontInstance));
			w.AutoRefreshLayout = false;
			w.Name = "NameEntryWidget";
			w.Alignment = Alignment.TopLeft;
			return w;
		}
		
		protected override bool HandleInput(GameTime gameTime)
		{
			bool changed = false;
			bool handoverFailed = false;
			
			var keyboard = SolvaRel.Game.Instance.InputSystem.KeyboardDevice;
			// Input / key presses
			if(keyboard.IsAnyButtonDown)
			{
				// Every Keys value is checked, so each key reported pressed this frame is handled,
				// in the order GetValues returns them.
				foreach(Keys key in Enum<Keys>.GetValues())
				{
					if(keyboard.IsPressed(key))
					{
						var keyChanged = HandleKeyPress(key, ref handoverFailed);
						// Once any key reports a change, changed stays true.
						changed = changed ? true : keyChanged;
					}
				}
			}
			
			if(changed)
			{
				var font = OverburdenedGame.TitleFont.Value;
				// Measures the text from 0 up to EditIndex. For example, with "ABC" and EditIndex
				// 2 it measures "AB", and the rounded width becomes the caret's left padding.
				var size = font.CalculateTextWidth((StringProxy)nameEntryBuilder,0,EditIndex,true);
				
				EditWidget.Padding = Padding.ForTopLeft(2, (int)Math.Round(size));
				BookWidget.RefreshLayout();
				
				// The Up effect plays only if no key this frame hit a limit, because a key that
				// did has already played HandoverFailed.
				if(!handoverFailed)
				{
					OverburdenedGame.DefaultWidgetStyle.Effects.Up.Trigger();
				}
				// Returning true skips the base input handling for that frame.
				return true;
			}
			return base.HandleInput(gameTime);
		}
		
		/// <summary>
		/// Caret and delete keys return true even when they hit a limit, in which case they also
		/// flag handoverFailed. The default branch returns true only when it inserts a glyph.
		/// </summary>
		private bool HandleKeyPress(Keys key, ref bool handoverFailed)
		{
			switch(key)
			{
			case Keys.Back:
			{
				if(EditIndex>0)
				{
					// Backspace removes the character before the caret. For example, "ABC" with
					// EditIndex 2 becomes "AC" with EditIndex 1.
					nameEntryBuilder.Remove(EditIndex-1,1);
					--EditIndex;
				}
				else
				{
					HandoverFailed(ref handoverFailed);
				}
				return true;
			}
			case Keys.Delete:
				if(EditIndex<nameEntryBuilder.Length)
				{
					nameEntryBuilder.Remove(EditIndex,1);
				}
				else
				{
					HandoverFailed(ref handoverFailed);
				}
				return true;
			case Keys.Space:
				return InsertCharacter(' ', ref handoverFailed);
			case Keys.Left:
				if(EditIndex>0)
				{
					--EditIndex;
				}
				else
				{
					HandoverFailed(ref handoverFailed);
				}
				return true;
			case Keys.Right:
				if(EditIndex<nameEntryBuilder.Length)
				{
					++EditIndex;
				}
				else
				{
					HandoverFailed(ref handoverFailed);
				}
				return true;
			case Keys.Home:
				return SetFirstEditIndex(ref handoverFailed);
			case Keys.End:
				return SetLastEditIndex(ref handoverFailed);
			case Keys.PageUp:
				return SetFirstEditIndex(ref handoverFailed);
			case Keys.PageDown:
				return SetLastEditIndex(ref handoverFailed);
			default:
				// Only a key that maps to exactly one character, and whose glyph exists in the
				// title font, is inserted. When the name is full, any key reaching this branch
				// flags a failed handover before any mapping is checked.
				if(CanInsertChar)
				{
					var unicode = KeyboardTextInput.KeyCodeToUnicode(key);
					
					if(unicode.Length == 1)
					{
						var titleFont = OverburdenedGame.TitleFont;
						
						if(titleFont.Value.GlyphTable.ContainsKey(unicode[0]))
						{
							InsertCharacter(unicode[0],ref handoverFailed);
							BookWidget.RefreshLayout();
							return true;
						}
					}
				}
				else
				{
					HandoverFailed(ref handoverFailed);
				}
				return false;
			}
		}
		
		private bool InsertCharacter(char c, ref bool handoverFailed)
		{
			if(CanInsertChar)
			{
				// The post-increment inserts at the old caret position and then moves the caret
				// past the new character.
				nameEntryBuilder.Insert(EditIndex++,c);
			}
			else
			{
				HandoverFailed(ref handoverFailed);
			}
			return true;
		}
		
		private bool SetFirstEditIndex(ref bool handoverFailed)
		{
			if(EditIndex>0)
			{
				EditIndex = 0;
			}
			else
			{
				HandoverFailed(ref handoverFailed);
			}
			return true;
		}
		
		private bool SetLastEditIndex(ref bool handoverFailed)
		{
			if(EditIndex<nameEntryBuilder.Length)
			{
				EditIndex = nameEntryBuilder.Length;
			}
			else
			{
				HandoverFailed(ref handoverFailed);
			}
			return true;
		}
		
		private void HandoverFailed(ref bool handoverFailed)
		{
			OverburdenedGame.DefaultWidgetStyle.Effects.HandoverFailed.Trigger();
			handoverFailed = true;
		}
		
		private bool SaveStatistics()
		{
			var effects = OverburdenedGame.DefaultWidgetStyle.Effects;
			
			var name = nameEntryBuilder.ToString();
			// Empty or whitespace-only names are refused with the failure effect, and the screen
			// stays open.
			if(string.IsNullOrWhiteSpace(name))
			{
				effects.HandoverFailed.Trigger();
				return false;
			}
			
			StatisticsToSave.Name = name;
			
			var hallOfFame = HallOfFame.Instance;
			// Writes into the slot index chosen on the Hall of Fame screen, replacing whatever was
			// stored there.
			hallOfFame.Statistics[StatisticsToSave.Index] = StatisticsToSave;
			
			hallOfFame.Save();
			
			// BackSilent:
			ScreenManager.PopState();
			// Together the two pops remove this screen and the one beneath it.
			ScreenManager.PopState();
			
			// The cast result is used directly, so the screen now current must be a
			// GameOverMenuScreen.
			var screen = ScreenManager.CurrentValue as GameOverMenuScreen;
			screen.OnStatisticsSaved();
			
			return true;
		}
		
		protected override void OnExit()
		{
			// StatisticsToSave is cleared as well, so a later save needs it to be set again.
			EditWidget = null;
			
			StatisticsToSave = null;
			
			base.OnExit();
		}

		private readonly StringBuilder nameEntryBuilder = new StringBuilder();
		
		private int EditIndex { get; set; }
		
		private TextWidget EditWidget { get; set; }
		
		/// <summary>
		/// Caps the name at 8 characters. Insertion stops once the length reaches 8.
		/// </summary>
		private bool CanInsertChar { get { return nameEntryBuilder.Length < 8; } }
		
		public PlayerStatistics StatisticsToSave { get; set; }
	}
}
