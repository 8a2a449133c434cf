/*
 * Pools notification popups and queues the ones that land on the same map tile. A grid stores the
 * first notification of each tile's chain. New notifications are either triggered at once or
 * appended to the end of that chain, and the trigger timer of the notification ahead of them
 * starts them. Update advances every active notification and returns finished ones to the pool,
 * moving each tile's chain head forward.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Framework;
using SolvaRel.Utility;
using SolvaRel.Assets;

namespace Overburdened.Components
{
	public class NotificationSystem : SolvaRel.Framework.GameComponent
	{
		readonly Pool<NotificationComponent> notifications = new Pool<NotificationComponent>(8);
		readonly List<NotificationComponent> recycle = new List<NotificationComponent>();
		/// <summary>
		/// Each cell holds the head of a tile's chain or null. It is indexed directly by tile
		/// coordinates.
		/// </summary>
		readonly Grid2<NotificationComponent> grid = new Grid2<NotificationComponent>(20, 12);

		public NotificationSystem(AssetProvider assets)
		{
			notifications.FactoryMethod = () => NotificationComponent.CreateEntity(assets);
			var settings = Settings.Instance.Value;
			EffectStrings = FallbackStringTable.Load(assets, @"Effects.resx");
		}
		public void StartNotification(Point coordinate, string sprite, int value, bool signed = true)
		{
			StartNotification(coordinate, sprite, value, Color.White, signed);
		}
		public void StartNotification(Point coordinate, string sprite, int value, Color color, bool signed = true)
		{
			var notification = notifications.Activate();
			notification.Activate(coordinate, sprite, value, color, signed);
			StartNotificationInternal(notification, coordinate);
		}
		public void StartNotificationText(Point coordinate, string sprite, string key)
		{
			StartNotificationText(coordinate, sprite, key, Color.White);
		}
		public void StartNotificationText(Point coordinate, string sprite, string key, Color color)
		{
			// A key the string table cannot resolve produces an empty text instead of a null.
			var value = EffectStrings.GetString(key) ?? "";
			var notification = notifications.Activate();
			notification.ActivateText(coordinate, sprite, value, color);
			StartNotificationInternal(notification, coordinate);
		}
		void StartNotificationInternal(NotificationComponent notification, Point coordinate)
		{
			var other = grid[coordinate];
			if (other != null)
			{
				// The walk goes to the tail so that notifications on one tile play in the order
				// they were started.
				while (other.Next != null)
					other = other.Next;
				other.Next = notification;
				// If the tail's trigger timer has already fired, nothing will start this
				// notification later, so it is triggered here.
				if (other.HasTriggeredNext) notification.Trigger();
			}
			else
			{
				grid[coordinate] = notification;
				notification.Trigger();
			}
		}
		public override void Update(GameTime gameTime)
		{
			foreach (var notification in notifications)
			{
				notification.Entity.Update(gameTime);
				if (notification.IsFinished)
					recycle.Add(notification);
			}
			// Finished notifications are gathered first and removed in a second pass, so the pool
			// is not changed while it is being enumerated.
			foreach (var notification in recycle)
			{
				var next = notification.Next;
				notification.Next = null;
				// The finished notification is taken to be its tile's head, so its successor, or
				// null, becomes the new head.
				grid[notification.Point.Point] = next;
				notifications.Recycle(notification);
			}
			recycle.Clear();
		}
		public override void Draw(GameTime gameTime)
		{
			foreach (var notification in notifications)
				notification.Entity.Draw(gameTime);
		}
		public void Clear()
		{
			foreach (var notification in notifications)
				notification.Deactivate();
			notifications.RecycleAll();
			// Every chain is dropped along with the pooled notifications, so later notifications
			// start new chains.
			grid.Items.SetAllValues(null);
		}
		FallbackStringTable EffectStrings { get; set; }
	}
}
