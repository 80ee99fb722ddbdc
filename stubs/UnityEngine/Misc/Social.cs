// Stand-in for UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser and GameCenter.GameCenterPlatform: no platform service here, the user is never signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
		bool underage { get; }
	}

	internal class LocalUserNotSignedIn : ILocalUser
	{
		public void Authenticate(Action<bool> callback)
		{
			// This always reports failure. Unity's default local platform, which it uses where no
			// platform service exists, calls back with true.
			if (callback != null)
				callback(false);
		}

		public bool authenticated { get { return false; } }
		public string userName { get { return ""; } }
		public string id { get { return "0"; } }
		public bool underage { get { return false; } }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static readonly ILocalUser s_LocalUser = new LocalUserNotSignedIn();

		public static ILocalUser localUser
		{
			get { return s_LocalUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public static void ShowAchievementsUI()
		{
		}
	}
}
