/*
 * Starts exception logging and initialises the Steam service, returning at once if that fails;
 * otherwise it runs the game until it closes, then shuts the service down.
 */
namespace Overburdened {
  using Steamworks;
  using System;

  public static class Program {
    public static readonly AppId_t AppId = new AppId_t(0u);

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main(string[] args) {
      ExceptionLogger.Initialize();

      if (!SteamService.Instance.Initialize(AppId)) {
        return;
      }

      using (var game = new OverburdenedGame()) {
        game.Run();
      }

      SteamService.Instance.Shutdown();
    }
  }
}
