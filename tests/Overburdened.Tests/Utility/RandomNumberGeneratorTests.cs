/*
 * Checks that a seeded generator repeats its sequence after Reset, that a recorded state restores
 * another generator to carry on from there, and that another seed gives another sequence.
 */
using System.Linq;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests.Utility
{
	public class RandomNumberGeneratorTests
	{
		private static int[] Draw (IRandomNumberGenerator generator, int count)
		{
			return Enumerable.Range(0, count).Select(i => generator.Next()).ToArray();
		}

		[Fact]
		public void SeedAndGenerationRepeatTheSequence ()
		{
			var generator = new RandomNumberGenerator(7);
			int[] sequence = Draw(generator, 5);

			generator.Reset();
			Assert.Equal(sequence, Draw(generator, 5));

			// A replay restores a generator recorded after two draws.
			var replayed = new RandomNumberGenerator(99);
			// The state holding seed 7 and two draws turns the generator seeded 99 into seed 7, so
			// its next three draws match the third to fifth of the sequence.
			new RandomNumberServiceDiagnosticEvent.GeneratorState(7, 2).RestoreTo(replayed);
			Assert.Equal(sequence.Skip(2), Draw(replayed, 3));

			Assert.NotEqual(sequence, Draw(new RandomNumberGenerator(8), 5));
			// More than one distinct value rules out a constant generator, which would pass the
			// repeat checks anyway.
			Assert.True(sequence.Distinct().Count() > 1);
		}
	}
}
