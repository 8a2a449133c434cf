/*
 * Queues unlock notifications and shows them one at a time in a bottom-centred framed panel,
 * inside a widget sized to the logical resolution. NotifyUnlock only enqueues; Update takes the
 * next entry once the inner UnlockWidget's fade has finished, adds the frame back and starts a new
 * fade. The nine-patch background's tint follows the same fade completion. While
 * AllowNotifications is false, nothing is updated or drawn, so queued entries simply wait.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;

namespace Overburdened.Widgets
{
	public class UnlockSystemWidget : CompositeWidget
	{
		public const string DefaultName = "UnlockSystemWidget";

		private struct Notification
		{
			public Asset<Texture2D> Texture;
			public Sprite Sprite;
			public Asset<Texture2D> BorderTexture;
			public Color BorderColor;
		}

		private Instance ninePatchInstance;
		private readonly Queue<Notification> notifications = new Queue<Notification>();

		public UnlockSystemWidget(AssetProvider assets)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			MeasureTypes = MeasureTypes.Absolute;
			AbsoluteSize = OverburdenedGame.LogicalResolution;

			AllowNotifications = true;

			var sheetAsset = assets.Load<SpriteSheet>( AssetPaths.Graphics.WidgetsXml );

			ninePatchInstance = new Instance();
			var ninePatchComponent = new NinePatchSpriteComponent( sheetAsset, "UnlockBackground", ninePatchInstance );
			FrameWidget = new CompositeWidget
			{
				Name = "UnlockBackgroundWidget",
				MeasureTypes = MeasureTypes.WrapContent,
				Alignment = Alignment.BottomCenter,
				Padding = Padding.ForBottom(4),
				Graphic = ninePatchComponent
			};
			UnlockWidget = new UnlockWidget( assets );
			FrameWidget.Add( UnlockWidget );
		}

		public void NotifyUnlock(Asset<Texture2D> texture, Sprite sprite)
		{
			// Passes the shared pixel texture as the border with a transparent colour, so no
			// border shows.
			NotifyUnlock( texture, sprite, Pixel.Instance.Value.Texture, Color.Transparent );
		}

		public void NotifyUnlock(Asset<Texture2D> texture, Sprite sprite, Asset<Texture2D> borderTexture, Color borderColor)
		{
			notifications.Enqueue( new Notification { Texture = texture, Sprite = sprite, BorderTexture = borderTexture, BorderColor = borderColor } );
		}

		public override void Update(GameTime gameTime)
		{
			if (AllowNotifications)
			{
				base.Update( gameTime );

				// Removing the frame before the queue check means a finished fade with an empty
				// queue leaves no frame attached, while a waiting entry re-adds it in the same
				// update.
				if (UnlockWidget.FadeInOut.IsFinished)
					Remove( FrameWidget );

				if ((notifications.Count > 0) && UnlockWidget.FadeInOut.IsFinished)
				{
					Add( FrameWidget );

					Notification notification = notifications.Dequeue();
					UnlockWidget.Activate( notification.Texture, notification.Sprite, notification.BorderTexture, notification.BorderColor );
				}

				ninePatchInstance.Color = Color.White.MakeTransparent( UnlockWidget.FadeInOut.Completion );
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (AllowNotifications)
				base.Draw( gameTime );
		}

		public void ClearNotifications()
		{
			// Drops only waiting entries; a notice already fading keeps running to its end.
			notifications.Clear();
		}

		public bool AllowNotifications { get; set; }
		private CompositeWidget FrameWidget { get; set; }
		private UnlockWidget UnlockWidget { get; set; }
	}
}
