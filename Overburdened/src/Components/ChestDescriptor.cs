/*
 * Describes one chest type: closed and opened sprite keys, cost to open, item fortunes and a
 * counter key. Setting Name also sets CounterKey, so the name "Iron" gives "ChestIron".
 */
using SolvaRel.Utility.Maths;
using Overburdened.Components.Items;

namespace Overburdened.Components
{
	public class ChestDescriptor : Descriptor
	{
		private string counterKey;
		
		
		
		public string CounterKey
		{
			get { return counterKey; }
		}
		
		public override string Name
		{
			get { return base.Name; }
			set { counterKey = "Chest" + (base.Name = value); }
		}
		
		public string SpriteClosed { get; set; }
		
		public string SpriteOpened { get; set; }
		
		public int CostToOpen { get; set; }
		
        public ProbabilitySumList<ItemFortune> ItemFortunes { get; set; }
	}
}
