using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 战役状态
/// </summary>
[System.Serializable]
public class CYEBattleState {

	//==========================================================================================================================================

	/// <summary>
	/// 战役名称编号
	/// </summary>
	public string NameID;

	/// <summary>
	/// 战役赢了字段
	/// </summary>
	public bool WasWon = false; //When default state created when someone enter battle by clicking on map this shouldnt be overridden by the gamestate button controller if it was already when !InBattle (true,-1)

    /// <summary>
    /// 是否战役刚刚赢了
    /// </summary>
	public bool IsJustWon = false;

	//==========================================================================================================================================

	/// <summary>
	/// 前一个军阶点数
	/// </summary>
	public int PrevRespectPoints = 0;

	/// <summary>
	/// 获得的军阶点数
	/// </summary>
	public int ObtainedRespectPoints = 0;

	/// <summary>
	/// 总共获得的已完成的目标列表
	/// </summary>
	public List<CYEMissionGoalState> AchievedGoals = new List<CYEMissionGoalState>();

	/// <summary>
	/// 啤酒总共赚
	/// </summary>
	public int TotalEarnedBeers = 0;

	/// <summary>
	/// 啤酒需要来拯救
	/// </summary>
	public int BeersToEarn = 0;

	/// <summary>
	/// 统计判断
	/// </summary>
	public CYEGameplayStatistics Statistics = new CYEGameplayStatistics();

	//==========================================================================================================================================

    /// <summary>
    /// 合并
    /// </summary>
    /// <param name="battle">传入的参数"战役"</param>
	public bool Merge(CYEBattleState battle)
	{
        //传入的战役无效则返回false
		if (battle == null) {
			return false;
		}

        //传入的战役的名称编号和自己的名称编号不同则直接返回false
		if (NameID != battle.NameID) {
			// Only states of the same battle are combined; on a mismatch nothing changes and false
			// is returned.
			return false;
		}

		bool ret = true;

		//自己没有赢而传入的战役赢了
        if (WasWon == false && battle.WasWon) 
		{
			// Both won flags are taken over only when this side has not won yet. Once WasWon is
			// set here, an incoming IsJustWon is ignored.
			WasWon = WasWon || battle.WasWon;
			IsJustWon = IsJustWon || battle.IsJustWon;
		}

		// Counters take the larger value, so a merge never lowers progress. PrevRespectPoints
		// keeps this side's value.
		ObtainedRespectPoints = Mathf.Max(ObtainedRespectPoints, battle.ObtainedRespectPoints);

		TotalEarnedBeers = Mathf.Max(TotalEarnedBeers, battle.TotalEarnedBeers);
		BeersToEarn = Mathf.Max(BeersToEarn, battle.BeersToEarn);

		if (AchievedGoals == null)
		{
			AchievedGoals = new List<CYEMissionGoalState>();
		}

        //传入的战役有效 传入战役的已完成的目标列表有效
        if (battle.AchievedGoals != null) 
		{
            //遍历传入战役的每个已完成目标
            foreach (CYEMissionGoalState g in battle.AchievedGoals) 
			{
				// A goal with an empty NameID never counts as a duplicate and is always appended.
				bool added = false;

                //遍历自己的每个已完成目标
                foreach (CYEMissionGoalState ag in AchievedGoals) 
				{
                    //传入战役的已完成目标的名称编号长度大于0(非空)，且传入战役的已完成目标的名称编号和自己的某个已完成目标名称编号相同...
                    if (g.NameID.Length > 0 && g.NameID == ag.NameID) 
					{
                        //直接进入下一个循环
						added = true;
						break;
					}
				}

                //传入战役的某个已完成目标的名称编号和自己已完成目标的名称编号都不同时执行下面代码块（这是为了使已完成目标列表不重复）
                if (added == false) 
				{
                    // The incoming goal object is added as is, so both states then hold the same
                    // instance.
                    AchievedGoals.Add(g);
				}
			}
		}

		if (Statistics == null)
		{
			Statistics = new CYEGameplayStatistics();
		}

		if (battle.Statistics != null) 
		{
            //传入战役统计信息有效时，执行合并操作
            if (Statistics.Merge(battle.Statistics) == false) 
			{
				// The result is false only when the statistics merge reports a failure.
				ret = false;
			}
		}

		return ret;
	}
	
	/// <summary>
	/// 设置赢
	/// </summary>
	public void SetWon()
	{
		// Only the first win sets IsJustWon and tells the mission controller; later calls change
		// nothing.
		if (!WasWon) // I didn't won
		{
			WasWon = true;
			IsJustWon = true;

            //通知任务控制器战役刚刚赢了
			if (CYEMissionController.Get())
			{
				CYEMissionController.Get().BattleIsJustWon = true;
			}
		}

	}
}
