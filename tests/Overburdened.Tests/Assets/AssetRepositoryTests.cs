using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Overburdened.Tests.Diagnostics;
using SolvaRel.Assets;
using SolvaRel.Assets.Loaders;
using SolvaRel.Diagnostics;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Utility.Maths;
using Xunit;

using Pickups = SolvaRel.Collections.SerializableDictionary<string, SolvaRel.Assets.AssetSource<SolvaRel.Utility.Maths.ProbabilitySumList<string>>>;

namespace Overburdened.Tests.Assets
{
	public sealed class AssetRepositoryTests : IDisposable
	{
		private readonly AssetRepository assets = new AssetRepository(GameSession.DataFolder());

		public void Dispose ()
		{
			assets.Dispose();
		}

		[Fact]
		public void XmlFileReadsItsItemsAndTheSharedAssetBesideIt ()
		{
			// The sprite font loader takes .xml at a higher priority, but only for fonts.
			Assert.IsType<XmlAssetLoader>(AssetLoaderResolver.GetLoaderFor<Pickups>("xml"));

			Asset<Pickups> pickups = assets.Load<Pickups>("Tables/Pickups.xml");

			// "Weights.xml" is not in the root folder, so it is found beside Pickups.xml and cached
			// under that path as a shared asset.
			Asset<ProbabilitySumList<string>> weights = assets.Load<ProbabilitySumList<string>>("Tables/Weights.xml");
			Assert.Same(weights, pickups.Value["Wood"].Asset);
			Assert.Contains(weights, pickups.Shared);
			Assert.Equal(3u, weights.Value.ProbabilitySum);

			Assert.Equal(2, pickups.Value.Count);
			Assert.Equal("Large Health Potion", pickups.Value["Gold"].Value[0].Item);
		}

		[Fact]
		public void BinaryFileBuildsTheEngineTypeItHoldsAndRefusesAnother ()
		{
			foreach (var (name, value) in new (string, object)[] { ("Strip.bin", new EventStrip()), ("Note.bin", new DiagnosticsTests.NoteEvent()) })
				using (FileStream stream = File.Create(GameSession.DataFile(name)))
					new BinaryFormatter().Serialize(stream, value);

			using (AssetRepository output = new AssetRepository(AppContext.BaseDirectory))
			{
				Assert.IsType<EventStrip>(output.Load<DiagnosticEvent>("Strip.bin").Value);
				// An event from outside the engine is not built, though it is a DiagnosticEvent.
				AssetLoadException refused = Assert.Throws<AssetLoadException>(() => output.Load<DiagnosticEvent>("Note.bin"));
				Assert.IsType<SerializationException>(refused.InnerException);
			}
		}
	}
}
