/*
 * Exposes one default generator through the generator interface, forwarding Next, Reset, Seed,
 * State and Generation to it. The default is either injected, built from a seed, or built with its
 * parameterless constructor. A separate dictionary holds further generators by name; none of the
 * forwarding members use it.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace SolvaRel.Utility.Maths {
	public class RandomNumberService : IRandomNumberService {
		public RandomNumberService(IRandomNumberGenerator @default) {
			this.Default = @default;
		}

		public RandomNumberService(uint seed) {
			this.Default = new RandomNumberGenerator(seed);
		}

		public RandomNumberService() {
			this.Default = new RandomNumberGenerator();
		}


		public int Next() {
			return this.Default.Next();
		}

		public void Reset() {
			this.Default.Reset();
		}


		public uint Seed
		{
			get
			{
				return this.Default.Seed;
			}
			set
			{
				this.Default.Seed = value;
			}
		}

		public int State
		{
			get
			{
				return this.Default.State;
			}
		}

		public ulong Generation
		{
			get
			{
				return this.Default.Generation;
			}
			set
			{
				this.Default.Generation = value;
			}
		}

		public IRandomNumberGenerator Default
		{
			get
			{
				return this.@default;
			}
			set
			{
				// Rejects null through NonNullable.Set, so each constructor also fails on a null
				// argument instead of leaving the forwarding members without a target.
				NonNullable.Set(ref this.@default, value, "Default");
			}
		}

		public IDictionary<string, IRandomNumberGenerator> Generators
		{
			get
			{
				return this.generators;
			}
		}

		private IRandomNumberGenerator @default;
		private readonly Dictionary<string, IRandomNumberGenerator> generators = new Dictionary<string, IRandomNumberGenerator>();
	}
}
