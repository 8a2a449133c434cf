/*
 * Sets up a fixed diagnostic dungeon in place of the normal one. GenerateDungeon installs a single
 * diagnostic profile and then runs the base generation. GenerateNewDungeon builds the level from a
 * fixed template map using the current profile, then places a smoke effect on the player's point.
 * The profile's chest, pickup and monster lists each hold one entry.
 */
namespace Overburdened.Screens
{
	using System.Diagnostics.CodeAnalysis;
	using Components;
	using SolvaRel;
	using SolvaRel.Assets;
	using SolvaRel.Framework;
	using SolvaRel.Utility;
	using SolvaRel.Utility.Maths;

	/// <summary>
	/// A dungeon play screen specialized for spawning new entities and allowing diagnostics.
	/// </summary>
	public class DiagnosticPlayScreen : DungeonPlayScreen
	{
		protected override void OnEnter()
		{
			base.OnEnter();
		}

		protected override void GenerateDungeon()
		{
			// The profile set is replaced before the base call, so the generation that call starts
			// works with the diagnostic profile and not with whatever set was assigned before.
			Dungeon.Profiles = DiagnosticProfiles;
			base.GenerateDungeon();
		}

		protected override void GenerateNewDungeon()
		{
			DungeonTemplate template = (DungeonTemplate)Assets.Load<DungeonTemplate>("Diagnostics\\DiagnosticDungeon.tmx");
			// The template comes from a fixed asset path, so every new diagnostic dungeon has the
			// same layout.
			Generator.Generate(Assets, template, Dungeon.CurrentProfile);
			// The smoke effect goes at the player's current point, with no flip.
			Dungeon.Effects.CreateEffect(Player.Creature.Point.Point, "Smoke", Flip.None);
		}

		/// <summary>
		/// The diagnostic dungeon profile to be used for generating the diagnostic dungeon for the <see cref="DiagnosticPlayScreen"/>.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complex by nature due to configuration.")]
		[SuppressMessage("Microsoft.Readability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Coupled by nature due to configuration.")]
		private static readonly Asset<DungeonProfile[]> DiagnosticProfiles = Asset.Wrap(new[]
		{
			new DungeonProfile
			{
				// Each weighted list has one entry of weight 1, so every chest, pickup or monster
				// roll picks that entry.
				LevelType = DungeonType.Diagnostic,
				DungeonSetAssetName = AssetPaths.Graphics.Dungeon1Xml,
				ChestProbabilities = new ProbabilitySumList<string>(new[]
				{
					new Probability<string>("Free", 1),
				}),
				PickupProbabilities = new ProbabilitySumList<string>(new[]
				{
					new Probability<string>("Small Gold Sack", 1),
				}),
				MonsterProbabilities = new ProbabilitySumList<string>(new[]
				{
					new Probability<string>("Rat", 1),
				}),
			},
		});
	}
}
