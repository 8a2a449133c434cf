/*
 * Reads the weighted list in Data/TypeSwap.xml and checks that each value picks an item by
 * cumulative weight, and that removing the entry at the index a pick reports lowers the sum.
 */
using System.IO;
using System.Linq;
using System.Xml;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Xml;
using Xunit;

namespace Overburdened.Tests.Utility
{
	public class ProbabilitySumListTests
	{
		private static ProbabilitySumList<string> Read (string name)
		{
			using (XmlReader reader = XmlReaderExtension.CreateIgnoreCommentsAndWhitespace(Path.Combine(GameSession.DataFolder(), name)))
			{
				return (ProbabilitySumList<string>)XmlSerializerCache.Instance.Get<ProbabilitySumList<string>>().Deserialize(reader);
			}
		}

		[Fact]
		public void ListReadFromXmlSelectsEachItemAsOftenAsItsWeight ()
		{
			ProbabilitySumList<string> typeSwap = Read("TypeSwap.xml");

			Assert.Equal(4u, typeSwap.ProbabilitySum);
			// Cumulative weights split the values 0 to 3: 0 falls within Gold's weight, 1 to 3
			// within Health's.
			Assert.Equal(new[] { "Gold", "Health", "Health", "Health" },
				Enumerable.Range(0, 4).Select(value => typeSwap.SelectProbableItem((uint)value)));

			// The shop takes chosen items out; the sum follows.
			int index;
			typeSwap.SelectProbableItem(1, out index);
			Assert.Equal(2, index);
			typeSwap.RemoveAt(index);
			// Removing the entry found for value 1 takes its whole weight out, so the sum drops
			// from 4 to 1.
			Assert.Equal(1u, typeSwap.ProbabilitySum);
			// With Gold the only weight left, any seed picks Gold.
			Assert.Equal("Gold", new RandomNumberGenerator(3).NextProbableItem(typeSwap));
		}
	}
}
