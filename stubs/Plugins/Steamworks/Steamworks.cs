// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager component.
// A plain stand-in, as with no Steam client running: Steam is never initialised, nobody is signed in,
// and the stats/achievement calls are taken and do nothing (they answer false).
using UnityEngine;

namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return false;
		}

		public static bool IsSteamRunning()
		{
			return false;
		}
	}

	public static class SteamUserStats
	{
		public static bool SetStat(string name, int data)
		{
			return false;
		}

		public static bool SetAchievement(string name)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}
}

public class SteamManager : MonoBehaviour
{
	public static bool Initialized
	{
		get { return false; }
	}
}
