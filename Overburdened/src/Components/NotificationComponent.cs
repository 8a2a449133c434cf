/*
 * Shows a short floating notification above a map tile: a sprite icon followed by a number or
 * text, which rises, fades out and hides itself. Activate or ActivateText fills in the text, icon
 * and colour and measures the width; Trigger then restarts the timers and makes the sprite and
 * text visible. Three timers run the animation. The raise timer moves the notification upward and
 * then starts the disappear timer, which drives the fade until Deactivate hides everything and
 * sets IsFinished. The trigger timer, running alongside, starts the next notification in a chain
 * so that stacked notifications on one tile appear one after another.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using SolvaRel.Framework;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;

namespace Overburdened.Components
{
	public class NotificationComponent : SolvaRel.Framework.GameComponent, ITriggerable
	{
		const float PositionStartDifference = -4;
		const float PositionEndDifference = 8;
		const int NotificationWidth = 9;
		/// <summary>
		/// The raise timer lasts 0.85 s, longer than the 0.65 s trigger timer, so the next chained
		/// notification starts rising before this one has finished its climb.
		/// </summary>
		readonly TimerComponent timerRaise = new TimerComponent(TimeSpan.FromSeconds(0.85), false, null);
		readonly TimerComponent timerTrigger = new TimerComponent(TimeSpan.FromSeconds(0.65), false, null);
		readonly TimerComponent timerDisappear = new TimerComponent(TimeSpan.FromSeconds(0.5), false, null);

		public NotificationComponent()
		{
			Point = new PointComponent();
			timerRaise.OnComplete = timerTrigger.OnComplete = timerDisappear.OnComplete = TimerComponent.AutoComplete.Stop;
			// Fading starts only once the rise is over; the visible lifetime after Trigger is
			// about 0.85 + 0.5 = 1.35 s.
			timerRaise.OnFinish = t =>
			{
				timerDisappear.Restart();
			};
			timerTrigger.OnFinish = t =>
			{
				// This flag is set before Next is called, so StartNotificationInternal can tell
				// whether a notification appended later must be triggered immediately.
				HasTriggeredNext = true;

				if (Next != null) Next.Trigger();
			};
			timerDisappear.OnFinish = Deactivate;
			// A new component starts as finished and stays that way until an Activate overload
			// clears the flag.
			IsFinished = true;

		}
		public static NotificationComponent CreateEntity(AssetProvider assets)
		{
			var component = new NotificationComponent();
			var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
			component.Sprite = OptionalComponent.Create(new SpriteComponent(spriteSheet, "NotificationGold", new Instance(Vector2.Zero.Wrap())), false);
			var spriteFont = assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);
			component.Text = OptionalComponent.Create(new SpriteTextComponent(spriteFont, new StringBuilder(), new Instance(Vector2.Zero.Wrap())), false);
			component.PrepareEntity();
			return component;
		}
		void PrepareEntity()
		{
			var entity = new Entity();
			entity.AddComponent("Point", Point);
			entity.AddComponent("Raise", timerRaise);
			entity.AddComponent("Trigger", timerTrigger);
			entity.AddComponent("Disappear", timerDisappear);
			entity.AddComponent("Notification", this);
			entity.AddComponent("Sprite", Sprite);
			entity.AddComponent("Text", Text);
		}
		public void Activate(Point coordinate, string sprite, int value, bool signed = true)
		{
			Activate(coordinate, sprite, value, Color.White, signed);
		}
		public void Activate(Point coordinate, string sprite, int value, Color color, bool signed = true)
		{
			// Only the magnitude is appended after the explicit sign. With signed set, -5 becomes
			// "-5", 5 becomes "+5" and 0 becomes "+0".
			var a = Math.Abs(value);
			var textBuilder = Text.Component.Text.ValueBuilder;
			textBuilder.Clear();
			if (signed)
				textBuilder.Append(value < 0 ? '-' : '+');
			textBuilder.Append(a);
			ActivateInternal(coordinate, sprite, color);
		}
		public void ActivateText(Point coordinate, string sprite, string value)
		{
			ActivateText(coordinate, sprite, value, Color.White);
		}
		public void ActivateText(Point coordinate, string sprite, string value, Color color)
		{
			var textBuilder = Text.Component.Text.ValueBuilder;
			textBuilder.Clear();
			textBuilder.Append(value);
			ActivateInternal(coordinate, sprite, color);
		}
		void ActivateInternal(Point coordinate, string sprite, Color color)
		{
			Point.Point = coordinate;
			var source = Sprite.Component.Source;
			Sprite.Component.Source = new SpriteSheetSource(source.SpriteSheet, sprite);
			TextColor = color;
			TextWidth = Text.Component.CalculateHintSize().Width;
			// The width is the icon width plus the text width, halved with integer division: text
			// 12 wide gives (9 + 12) / 2 = 10.
			HalfWidth = (NotificationWidth + TextWidth) / 2;
			UpdateColors(Color.White, TextColor);
			IsFinished = false;
			HasTriggeredNext = false;
		}
		/// <summary>
		/// Triggers the notification to become visible and children to trigger.
		/// </summary>
		public void Trigger()
		{
			// Stopping the fade first means re-triggering a notification that is already fading
			// makes it fully visible and starts it rising again.
			timerDisappear.Stop();
			timerTrigger.Restart();
			timerRaise.Restart();
			// Positions are placed before the sprite and text become visible, so the first drawn
			// frame is already at the start of the rise.
			UpdatePositions();
			Sprite.IsVisible = true;
			Text.IsVisible = true;
		}
		public override void Update(GameTime gameTime)
		{
			UpdatePositions();
			if (timerDisappear.IsStarted)
			{
				// The factor falls from 1 at the start of the fade to 0 when the disappear timer
				// completes.
				var c = 1.0f - Ease.QuadraticOut(timerDisappear.Completion, 0, 1);
				UpdateColors(Color.White.MakeTransparent(c), TextColor.MakeTransparent(c));
			}
		}
		void UpdatePositions()
		{
			var position = PointComponent.PointToTileCorner(Point.Point);
			var positionEnd = position;
			// Subtracting -4 moves the start 4 pixels below the tile corner, and the end sits 8
			// pixels above it, so the rise covers 12 pixels.
			position.Y -= PositionStartDifference;
			positionEnd.Y -= PositionEndDifference;
			if (timerRaise.IsStarted)
			{
				var positionCurrent = Vector2.Lerp(position, positionEnd, Ease.ExponentialOut(timerRaise.Completion, 0, 1));
				UpdatePosition(positionCurrent);
			}
			else UpdatePosition(positionEnd);
		}
		void UpdatePosition(Vector2 position)
		{
			// The combined icon and text are centred on the tile by shifting left by HalfWidth
			// from the tile's horizontal centre. The text follows 9 pixels after the icon and 1
			// pixel lower.
			position.X += (DungeonComponent.TileDimensionsHalf.X - HalfWidth);
			Sprite.Component.Instance.Position.Value = position;
			Text.Component.Instance.Position.Value = new Vector2(position.X + NotificationWidth, position.Y + 1);
		}
		void UpdateColors(Color spriteColor, Color textColor)
		{
			Sprite.Component.Instance.Color = spriteColor;
			Text.Component.Instance.Color = textColor;
		}
		void Deactivate(TimerComponent t)
		{
			Sprite.IsVisible = false;
			Text.IsVisible = false;
			IsFinished = true;
		}
		public void Deactivate()
		{
			timerDisappear.Stop();
			timerTrigger.Stop();
			timerRaise.Stop();
			// The timer argument is not read by the private overload, so a null timer works here.
			Deactivate(default(TimerComponent));
			// Marking the next one as triggered and clearing Next keeps a later append from
			// chaining onto a deactivated notification.
			HasTriggeredNext = true;
			Next = null;
		}
		public PointComponent Point { get; private set; }
		public OptionalComponent<SpriteComponent> Sprite { get; private set; }
		public OptionalComponent<SpriteTextComponent> Text { get; private set; }
		public Color TextColor { get; private set; }
		int TextWidth { get; set; }
		int HalfWidth { get; set; }
		public bool IsFinished { get; private set; }
		public bool HasTriggeredNext { get; private set; }
		public NotificationComponent Next { get; set; }
	}
}
