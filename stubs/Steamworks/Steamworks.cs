// Stand-in for the store client library (Steamworks.NET): no registry here serves it and no store
// client runs on these machines. It holds only the members the game calls. The launch check answers
// as the store does for a copy that the store did not launch, and no client is running; only a
// test's own call may set either answer otherwise. Stats and achievements are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t (uint value)
		{
			m_AppId = value;
		}
	}

	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID (AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}

		public static explicit operator ulong (CGameID id)
		{
			return id.m_GameID;
		}
	}

	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;

		public CSteamID (ulong value)
		{
			m_SteamID = value;
		}

		public bool Equals (CSteamID other)
		{
			return m_SteamID == other.m_SteamID;
		}

		public override bool Equals (object obj)
		{
			return obj is CSteamID && Equals((CSteamID)obj);
		}

		public override int GetHashCode ()
		{
			return m_SteamID.GetHashCode();
		}

		public static bool operator == (CSteamID a, CSteamID b)
		{
			return a.Equals(b);
		}

		public static bool operator != (CSteamID a, CSteamID b)
		{
			return !a.Equals(b);
		}
	}

	public enum EResult
	{
		k_EResultOK = 1,
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
		public CSteamID m_steamIDUser;
	}

	public delegate void SteamAPIWarningMessageHook_t (int nSeverity, StringBuilder pchDebugText);

	public class Callback<T>
	{
		public delegate void DispatchDelegate (T param);

		private readonly DispatchDelegate func;

		private Callback (DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create (DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			SteamAPI.Callbacks.Add(callback);
			return callback;
		}

		internal static void Dispatch (T param)
		{
			foreach (Callback<T> callback in SteamAPI.Callbacks.OfType<Callback<T>>())
			{
				callback.func(param);
			}
		}
	}

	public static class SteamAPI
	{
		/// <summary>Whether the store launched this copy. Stand-in answer: it did not; only a test sets it.</summary>
		public static bool LaunchedByStore { get; set; }

		/// <summary>Whether a store client runs. Stand-in answer: none; only a test sets it.</summary>
		public static bool ClientRunning { get; set; }

		internal static readonly Queue<Action> PendingCallbacks = new Queue<Action>();
		internal static readonly List<object> Callbacks = new List<object>();

		public static bool RestartAppIfNecessary (AppId_t appId)
		{
			return !LaunchedByStore;
		}

		public static bool InitSafe ()
		{
			return ClientRunning;
		}

		/// <summary>Ends the client connection: pending callbacks and registrations are dropped.</summary>
		public static void Shutdown ()
		{
			PendingCallbacks.Clear();
			Callbacks.Clear();
		}

		public static void RunCallbacks ()
		{
			while (PendingCallbacks.Count > 0)
			{
				PendingCallbacks.Dequeue()();
			}
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook (SteamAPIWarningMessageHook_t hook)
		{
			// Without a client there are no warnings to pass to the hook.
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID ()
		{
			return new AppId_t(0u);
		}
	}

	public static class SteamUser
	{
		private static readonly CSteamID SteamId = new CSteamID(1);

		public static bool BLoggedOn ()
		{
			return SteamAPI.ClientRunning;
		}

		public static CSteamID GetSteamID ()
		{
			return SteamId;
		}
	}

	public static class SteamUserStats
	{
		public static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
		public static readonly HashSet<string> Achievements = new HashSet<string>();
		public static int StoreCount { get; private set; }

		public static bool RequestCurrentStats ()
		{
			if (!SteamAPI.ClientRunning)
			{
				return false;
			}
			SteamAPI.PendingCallbacks.Enqueue(() => Callback<UserStatsReceived_t>.Dispatch(
				new UserStatsReceived_t
				{
					m_nGameID = SteamUtils.GetAppID().m_AppId,
					m_eResult = EResult.k_EResultOK,
					m_steamIDUser = SteamUser.GetSteamID(),
				}));
			return true;
		}

		public static bool GetStat (string name, out int value)
		{
			value = 0;
			return SteamAPI.ClientRunning && Stats.TryGetValue(name, out value);
		}

		public static bool SetStat (string name, int value)
		{
			if (!SteamAPI.ClientRunning)
			{
				return false;
			}
			Stats[name] = value;
			return true;
		}

		public static bool GetAchievement (string name, out bool achieved)
		{
			achieved = SteamAPI.ClientRunning && Achievements.Contains(name);
			return SteamAPI.ClientRunning;
		}

		public static bool SetAchievement (string name)
		{
			if (!SteamAPI.ClientRunning)
			{
				return false;
			}
			Achievements.Add(name);
			return true;
		}

		public static bool ResetAllStats (bool achievementsToo)
		{
			if (!SteamAPI.ClientRunning)
			{
				return false;
			}
			Stats.Clear();
			if (achievementsToo)
			{
				Achievements.Clear();
			}
			return true;
		}

		public static bool StoreStats ()
		{
			if (SteamAPI.ClientRunning)
			{
				StoreCount++;
			}
			return SteamAPI.ClientRunning;
		}
	}
}
