/*
 * Builds a vertical panel that shows one monster's localized name, its attack, defense, vitality
 * and speed values with icons, a gold reward range, and a localized description. The constructor
 * creates every child widget once but does not attach them. RefreshDescription clears the panel,
 * rewrites the text of those same widgets and adds them back in name, properties, description
 * order. A null descriptor leaves the panel empty. Numbers are written straight into each icon
 * widget's StringBuilder, so no new text objects are made on refresh.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Attribute = Overburdened.Components.Attribute;

namespace Overburdened.Widgets
{
	public class MonsterDescriptionWidget : ListWidget
	{
		public AssetProvider Assets { get; private set; }
		public Descriptor MonsterDescriptor { get; private set; }

		public const string DefaultName = "MonsterDescriptionWidget";
		/// <summary>
		/// The constructor sets no icon color; every icon text this class creates points at this
		/// single static instance instead. A color change made through any of those icons therefore
		/// shows on all of them.
		/// </summary>
		private static readonly Instance AttributeInstance = new Instance { Color = OverburdenedGame.Colors.Value["InventoryAttributeBonus"] };

		public MonsterDescriptionWidget(AssetProvider assets)
		{
			Name = MonsterDescriptionWidget.DefaultName;
			AutoRefreshLayout = false;
			MeasureTypes = MeasureTypes.WrapContent;
			Alignment = Alignment.TopCenter;
			Padding = Padding.ForTop(12);

			this.Orientation = ListWidgetOrientation.Vertical;
			this.ChildWidgetDistance = 8;

			this.Assets = assets;

			// The name and description widgets are created here but attached only by
			// RefreshDescription, so a freshly built panel has no visible children.
			this.NameWidget = new TextWidget(new SpriteTextComponent(OverburdenedGame.TitleFont, "", OverburdenedGame.MenuFontInstance))
			{
				Name = "NameWidget",
				AutoRefreshLayout = false,
				Alignment = Alignment.TopCenter,
			};

			this.InitializeAttributeListsWidget(assets);

			this.DescriptionWidget = new TextWidget(new ConstrainedSpriteTextComponent(
				OverburdenedGame.DefaultFont, 106, OverburdenedGame.MenuFontInstance))
			{
				Name = "DescriptionWidget",
				AutoRefreshLayout = false,
				Alignment = Alignment.TopCenter,
			};
		}
		/// <summary>
		/// Builds the properties block. Attack and defense form one horizontal row, and vitality
		/// and speed form a second row. Those two rows are stacked in a list whose orientation is
		/// switched to vertical. That stack then sits in the horizontal PropertiesWidget to the
		/// left of the gold icon.
		/// </summary>
		private void InitializeAttributeListsWidget(AssetProvider assets)
		{
			this.AttributeAttackWidget = this.CreateAttributeIconWidget(assets, AttributeType.Attack);
			this.AttributeDefenseWidget = this.CreateAttributeIconWidget(assets, AttributeType.Defense);
			this.AttributeVitalityWidget = this.CreateAttributeIconWidget(assets, AttributeType.Vitality);
			this.AttributeSpeedWidget = this.CreateAttributeIconWidget(assets, AttributeType.Speed);

			var attributeListWidget1 = this.CreateAttributeListWidget();
			attributeListWidget1.Add(this.AttributeAttackWidget);
			attributeListWidget1.Add(this.AttributeDefenseWidget);

			var attributeListWidget2 = this.CreateAttributeListWidget();
			attributeListWidget2.Add(this.AttributeVitalityWidget);
			attributeListWidget2.Add(this.AttributeSpeedWidget);

			this.GoldWidget = this.CreateIconWidget(assets, "NotificationGold");
			this.GoldWidget.Alignment = Alignment.CenterLeft;

			var horzAttributeListWidget = this.CreateAttributeListWidget();
			horzAttributeListWidget.Orientation = ListWidgetOrientation.Vertical;
			horzAttributeListWidget.Add(attributeListWidget1);
			horzAttributeListWidget.Add(attributeListWidget2);

			this.PropertiesWidget = this.CreateAttributeListWidget();
			this.PropertiesWidget.Alignment = Alignment.TopCenter;
			this.PropertiesWidget.Add(horzAttributeListWidget);
			this.PropertiesWidget.Add(this.GoldWidget);
		}

		/// <summary>
		/// Common defaults for every nested list: horizontal, wrap-content, top-left, with 8
		/// between children. Callers override orientation or alignment afterwards where the layout
		/// needs it.
		/// </summary>
		private ListWidget CreateAttributeListWidget()
		{
			var listWidget = new ListWidget();
			listWidget.AutoRefreshLayout = false;
			listWidget.Alignment = Alignment.TopLeft;
			listWidget.MeasureTypes = MeasureTypes.WrapContent;
			listWidget.Orientation = ListWidgetOrientation.Horizontal;
			listWidget.ChildWidgetDistance = 8;
			return listWidget;
		}

		private IconWidget CreateAttributeIconWidget(AssetProvider assets, AttributeType attributeType)
		{
			// The mapping is indexed by the enum's integer value, so its entries must follow the
			// AttributeType order.
			return this.CreateIconWidget(assets, Attribute.NotificationMapping[(Int32)attributeType]);
		}

		private IconWidget CreateIconWidget(AssetProvider assets, String sprite)
		{
			var iconWidget = new IconWidget(assets, sprite);
			iconWidget.MeasureTypes = MeasureTypes.WrapContent;

			var textWidget = iconWidget.Text;
			textWidget.Alignment = Alignment.TopLeft;
			textWidget.Padding = Padding.None;
			// Shares the static color instance rather than giving each icon its own.
			textWidget.GraphicSprite.Instance = MonsterDescriptionWidget.AttributeInstance;

			return iconWidget;
		}

		/// <summary>
		/// Rebuilds the panel for the given monster. It must be called before anything is shown,
		/// because the constructor attaches no children.
		/// </summary>
		public void RefreshDescription(MonsterDescriptor descriptor)
		{
			// Clearing first lets the same child widgets be re-added on every refresh without
			// ending up in the list twice.
			this.Clear();

			// The descriptor is stored even when it is null, so MonsterDescriptor always reflects
			// the last request.
			if ((this.MonsterDescriptor = descriptor) != null)
			{
				Settings settings = Settings.Instance.Value;

				// The string table is loaded again on every refresh. Both the name and the
				// description keys are looked up in it.
				var table = FallbackStringTable.Load(this.Assets, "Monsters.resx");

				// name
				this.NameWidget.Text = table.GetString(descriptor.NameKey);
				this.Add(this.NameWidget);

				// properties
				var attributes = descriptor.Attributes;
				this.RefreshAttributeWidget(this.AttributeAttackWidget, attributes.Attack);
				this.RefreshAttributeWidget(this.AttributeDefenseWidget, attributes.Defense);
				this.RefreshAttributeWidget(this.AttributeVitalityWidget, attributes.Vitality);
				this.RefreshAttributeWidget(this.AttributeSpeedWidget, attributes.Speed);

				var goldBonus = descriptor.GoldBonus;
				StringBuilder goldBuilder = this.GoldWidget.Builder;
				goldBuilder.Clear();

				// For example, a gold bonus with Min 5 and Max 12 renders as "5-12", while a
				// scalar bonus of 5 renders as just "5".
				goldBuilder.Append(goldBonus.Min);
				if (!goldBonus.IsScalar)
				{
					goldBuilder.Append('-');
					goldBuilder.Append(goldBonus.Max);
				}

				// This add sits between the name and the description adds, so the properties block
				// appears between them vertically.
				this.Add(this.PropertiesWidget);

				// description
				this.DescriptionWidget.Text = table.GetString(descriptor.DescriptionKey);
				this.Add(this.DescriptionWidget);
			}
		}

		/// <summary>
		/// Clears the builder before appending. Without that, the previous monster's digits would
		/// stay in front of the new value.
		/// </summary>
		private void RefreshAttributeWidget(IconWidget attributeWidget, Int32 attributeValue)
		{
			StringBuilder builder = attributeWidget.Builder;
			builder.Clear();
			builder.Append(attributeValue);
		}

#region Attribute Widget

		/// <summary>
		/// All of these are assigned once while the panel is built and are reused by every refresh.
		/// </summary>
		private TextWidget NameWidget { get; set; }

		private ListWidget PropertiesWidget { get; set; }
		private IconWidget AttributeAttackWidget { get; set; }
		private IconWidget AttributeDefenseWidget { get; set; }
		private IconWidget AttributeVitalityWidget { get; set; }
		private IconWidget AttributeSpeedWidget { get; set; }
		private IconWidget GoldWidget { get; set; }

		private TextWidget DescriptionWidget { get; set; }

#endregion
	}
}
