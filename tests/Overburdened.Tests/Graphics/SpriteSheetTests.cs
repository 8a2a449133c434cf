using System;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using Xunit;

namespace Overburdened.Tests.Graphics
{
	/// <summary>
	/// Loads Data/Sheet.xml through an AssetRepository; its texture needs the graphics device of a
	/// running engine game.
	/// </summary>
	public sealed class SpriteSheetTests : IDisposable
	{
		private readonly SolvaRel.Game game;
		private readonly AssetRepository assets;
		private readonly Asset<SpriteSheet> sheet;

		public SpriteSheetTests ()
		{
			game = new SolvaRel.Game();
			game.RunOneFrame();
			assets = new AssetRepository(GameSession.DataFolder());
			sheet = assets.Load<SpriteSheet>("Sheet.xml");
		}

		public void Dispose ()
		{
			assets.Dispose();
			game.Dispose();
		}

		[Fact]
		public void SheetHoldsSpritesNinePatchesAndAnimations ()
		{
			SpriteSheet value = sheet.Value;

			// The default properties turn cell indices into pixels; an Overwrite entry is taken as written.
			Assert.Equal(new Rectangle(8, 0, 8, 8), value["Walk1"].Source);
			Assert.Equal(new Rectangle(0, 0, 32, 16), value["Whole"].Source);
			Assert.Equal(new Vector2(16, 8), value["Whole"].Origin);
			Assert.Equal(8, value["Walk1"].SizeInPixels.Height);

			SpriteNinePatch frame = value.NinePatchTable["Frame"];
			Assert.Equal(new Rectangle(8, 8, 8, 8), frame.Source);
			Assert.Equal(new[] { 2, 3, 2, 1 }, new[] { frame.Left, frame.Top, frame.Right, frame.Bottom });

			SpriteAnimation walk = value.AnimationTable["Walk"];
			Assert.Same(value["Walk1"], walk[1]);
			Assert.Equal(TimeSpan.FromSeconds(0.1), walk.FrameTime);
			Assert.True(walk.Loop);

			SpriteAnimation hit = value.AnimationTable["Hit"];
			Assert.False(hit.Loop);
			Assert.Equal(new Rectangle(24, 8, 8, 8), hit[1].Source);
			Assert.Equal("Walk", hit.Next.Value.Name);
		}

		[Fact]
		public void AnimationStepsLoopsAndJumpsToItsNext ()
		{
			var animated = new AnimatedSpriteComponent(sheet);
			animated.SelectAnimation("Hit");
			animated.Start();

			Step(animated, 0.1);
			Assert.Equal(1, animated.Frame);

			// Past its last frame the animation that does not loop goes on with Walk at frame 1.
			Step(animated, 0.1);
			Assert.True(animated.IsSelected("Walk"));
			Assert.Equal(1, animated.Frame);

			// Walk loops: frame 4 of two frames shows the first one again.
			Step(animated, 0.3);
			Assert.Equal(4, animated.Frame);
			Assert.Same(sheet.Value["Walk0"], animated.Current[animated.Frame]);
		}

		private static void Step (AnimatedSpriteComponent animated, double seconds)
		{
			var elapsed = TimeSpan.FromSeconds(seconds);
			animated.Update(new GameTime(elapsed, elapsed));
		}
	}
}
