/*
 * Calls the private static Main through reflection with no arguments, then checks that no game
 * instance exists and that the store service was not initialized.
 */
using System.Reflection;
using Xunit;

namespace Overburdened.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void MainEndsAtTheStoreCheckWithoutCreatingAGame ()
		{
			MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

			main.Invoke(null, new object[] { new string[0] });

			Assert.Null(SolvaRel.Game.Instance);
			Assert.False(SteamService.Instance.IsInitialized);
		}
	}
}
