// Stand-in for Trollpants CloudOnce (namespaces Trollpants.CloudOnce and Trollpants.CloudOnce.Internal):
// Cloud (sign-in, the achievements and cloud-save services), CloudPrefs (cloud-save values) and the
// Achievements class that names the game's achievements (read by reflection in ATMobileMethods: one
// static property per achievement ID).
// A plain stand-in for a sign-in/cloud service: never signed in; SignIn does not succeed; the
// achievement and save calls are taken and do nothing; the overlay is not shown; CloudPrefs answers
// the empty string.
namespace Trollpants.CloudOnce.Internal
{
	public class UnifiedAchievement
	{
		public string ID { get; private set; }

		public UnifiedAchievement(string id)
		{
			ID = id;
		}
	}

	public class AchievementsService
	{
		public void IncrementAchievement(string id, double currentProgress, double goal)
		{
		}

		public void RevealAchievement(string id)
		{
		}

		public void UnlockAchievement(string id)
		{
		}

		public void ShowOverlay()
		{
		}
	}

	public class StorageService
	{
		public void Save()
		{
		}
	}
}

namespace Trollpants.CloudOnce
{
	using Trollpants.CloudOnce.Internal;

	public static class Cloud
	{
		static readonly AchievementsService achievements = new AchievementsService();
		static readonly StorageService storage = new StorageService();

		public static bool IsSignedIn
		{
			get { return false; }
		}

		public static void SignIn()
		{
		}

		public static AchievementsService Achievements
		{
			get { return achievements; }
		}

		public static StorageService Storage
		{
			get { return storage; }
		}
	}

	// Cloud save values: nothing reaches a cloud; a read answers the empty string.
	public static class CloudPrefs
	{
		public static void SetString(string key, string value)
		{
		}

		public static string GetString(string key)
		{
			return string.Empty;
		}
	}

	// The achievement IDs the game's code unlocks or increments (and the two step achievements of
	// ATAchievements' database).
	public static class Achievements
	{
		static readonly UnifiedAchievement explodeYourEnemies = new UnifiedAchievement("EXPLODE_YOUR_ENEMIES");
		static readonly UnifiedAchievement gangbang = new UnifiedAchievement("GANGBANG");
		static readonly UnifiedAchievement hitemWithEconomy = new UnifiedAchievement("HITEM_WITH_ECONOMY");
		static readonly UnifiedAchievement firstBeer = new UnifiedAchievement("FIRST_BEER");
		static readonly UnifiedAchievement playingDirty = new UnifiedAchievement("PLAYING_DIRTY");
		static readonly UnifiedAchievement charlieSheen = new UnifiedAchievement("CHARLIE_SHEEN");
		static readonly UnifiedAchievement totalRespect = new UnifiedAchievement("TOTAL_RESPECT");
		static readonly UnifiedAchievement totalBeer = new UnifiedAchievement("TOTAL_BEER");

		public static UnifiedAchievement EXPLODE_YOUR_ENEMIES { get { return explodeYourEnemies; } }
		public static UnifiedAchievement GANGBANG { get { return gangbang; } }
		public static UnifiedAchievement HITEM_WITH_ECONOMY { get { return hitemWithEconomy; } }
		public static UnifiedAchievement FIRST_BEER { get { return firstBeer; } }
		public static UnifiedAchievement PLAYING_DIRTY { get { return playingDirty; } }
		public static UnifiedAchievement CHARLIE_SHEEN { get { return charlieSheen; } }
		public static UnifiedAchievement TOTAL_RESPECT { get { return totalRespect; } }
		public static UnifiedAchievement TOTAL_BEER { get { return totalBeer; } }
	}
}
