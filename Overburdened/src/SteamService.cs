/*
 * Wraps Steam API start-up, per-frame callback pumping and shutdown in one shared game-loop task,
 * with IsInitialized gating the callbacks and the shutdown.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using SolvaRel;
using SolvaRel.Diagnostics;
using SolvaRel.Services;
using SolvaRel.Tasking;
using Steamworks;

namespace Overburdened
{
	public class SteamService : GameLoopTask
	{
		public static readonly SteamService Instance = new SteamService();
		public bool IsInitialized { get; private set; }

		private Action<int, StringBuilder> warningMessageHook;

		public Action<int, StringBuilder> WarningMessageHook
		{
			get
			{
				return warningMessageHook;
			}
			set
			{
				SteamClient.SetWarningMessageHook((warningMessageHook = value).Invoke);
			}
		}

		/// <summary>
		/// Returns false when Steam will relaunch the app or the native Steam library is missing.
		/// Otherwise it returns true, and IsInitialized holds whether InitSafe succeeded.
		/// </summary>
		public bool Initialize (AppId_t appId)
		{
			try
			{
				if (SteamAPI.RestartAppIfNecessary(appId))
				{
					return false;
				}
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			IsInitialized = SteamAPI.InitSafe();
			return true;
		}

		public void Shutdown ()
		{
			if (IsInitialized)
			{
				IsInitialized = false;
				SteamAPI.Shutdown();
			}
		}

		public override void EndUpdate (GameTime gameTime)
		{
			if (IsInitialized)
			{
				SteamAPI.RunCallbacks();
			}
		}
	}
}
