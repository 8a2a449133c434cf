namespace SolvaRel.Widgets.Common
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	using StateIds = StatefulWidget.StateIds;
	
	/// <summary>
	/// Holds one graphic per widget state and draws the one for the current state. The graphic of
	/// a state is the one whose key has the most flags (the highest key) among the keys whose flags
	/// are all set in the state; a key of None only matches the state None. With no match the
	/// DefaultGraphic is used.
	/// </summary>
	public class StatefulGraphic<T> : IScreenSpaceDrawable where T : IScreenSpaceDrawable
	{
		/// <summary>
		/// Shared graphic with no graphics at all, so it draws nothing.
		/// </summary>
		public static readonly Lazy<StatefulGraphic<T>> Empty = new Lazy<StatefulGraphic<T>>();
		
		
		public StatefulGraphic()
		{
			this.StateGraphics = new Dictionary<StateIds, T>();
		}
		
		public void DrawInScreenSpace(GameTime gameTime, Rectangle destination)
		{
			this.CurrentGraphic.DrawInScreenSpace(gameTime, destination);
		}
		
		public Size CalculateHintSize()
		{
			return this.CurrentGraphic.CalculateHintSize();
		}
		
		private T FindGraphic(StateIds stateIds)
		{
			bool found = false;
			StateIds foundStateIds = StateIds.None;
			
			foreach (var stateGraphic in this.StateGraphics)
			{
				if ((stateIds & stateGraphic.Key) == stateGraphic.Key
				    && (stateGraphic.Key != StateIds.None || stateIds == StateIds.None)
				    && (!found || stateGraphic.Key > foundStateIds))
				{
					found = true;
					foundStateIds = stateGraphic.Key;
				}
			}
			
			return found ? this.StateGraphics[foundStateIds] : this.DefaultGraphic;
		}
		
		[XmlIgnore]
		public StateIds CurrentStateIds { get; set; }
		
		/// <summary>
		/// The graphic of the current state; never null, a missing graphic draws nothing.
		/// </summary>
		public IScreenSpaceDrawable CurrentGraphic
		{
			get
			{
				T graphic = this.CurrentGraphicTyped;
				return (graphic != null) ? graphic : NullScreenSpaceDrawable.Instance;
			}
		}
		
		/// <summary>
		/// The graphic of the current state, or null when there is none.
		/// </summary>
		public T CurrentGraphicTyped
		{
			get
			{
				return this.FindGraphic(this.CurrentStateIds);
			}
		}
		
		[XmlIgnore]
		public T DefaultGraphic { get; set; }
		
		[XmlElement("DefaultGraphic")]
		public Widget.XmlSerializableGraphic<T> XmlDefaultGraphic
		{
			get { return new Widget.XmlSerializableGraphic<T>(this.DefaultGraphic); }
			set { this.DefaultGraphic = value.Graphic; }
		}
		
		[XmlIgnore]
		public Dictionary<StateIds, T> StateGraphics { get; private set; }
	}
}
