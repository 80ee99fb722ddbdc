using UnityEngine;

/// <summary>
/// 游戏玩法统计
/// </summary>
[System.Serializable]
public class CYEGameplayStatistics {

	//==========================================================================================================================================

	/// <summary>
	/// Visits
	/// </summary>
	public int Visits = 0;

	/// <summary>
	/// 赢了
	/// </summary>
	public int Wins = 0;

	/// <summary>
	/// 输了
	/// </summary>
	public int Loses = 0;

	/// <summary>
	/// 平局了
	/// </summary>
	public int Draws = 0;

	/// <summary>
	/// Single Clicked
	/// </summary>
	public float TotalSingleKills = 0;

	/// <summary>
	/// 点击多次
	/// </summary>
	public float TotalMultiKills = 0;

	/// <summary>
	/// Attacked Enemy
	/// </summary>
	public float EnemyKills = 0;

	/// <summary>
	/// Attacked Me
	/// </summary>
	public float MyKills = 0;

	/// <summary>
	/// Seized Tiles
	/// </summary>
	public int SeizedTiles = 0;

	//==========================================================================================================================================

	/// <summary>
	/// 合并
	/// </summary>
	/// <param name="stat">Stat.</param>
	public bool Merge(CYEGameplayStatistics stat)
	{
		// A null input leaves all counters unchanged and returns false; otherwise the merge always
		// succeeds.
		if (stat == null) {
			return false;
		}

		// Each counter takes the larger value instead of a sum: Wins 3 and 5 gives 5. Merging the
		// same data twice therefore changes nothing.
		Visits = Mathf.Max(Visits, stat.Visits);
		Wins = Mathf.Max(Wins, stat.Wins);
		Loses = Mathf.Max(Loses, stat.Loses);
		Draws = Mathf.Max(Draws, stat.Draws);
		TotalSingleKills = Mathf.Max(TotalSingleKills,  stat.TotalSingleKills);
		TotalMultiKills = Mathf.Max(TotalMultiKills, stat.TotalMultiKills);
		EnemyKills = Mathf.Max(EnemyKills, stat.EnemyKills);
		MyKills = Mathf.Max(MyKills, stat.MyKills);
		SeizedTiles = Mathf.Max(SeizedTiles, stat.SeizedTiles);

		return true;
	}
}
