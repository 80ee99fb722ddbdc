/*
 * Root of the saved game: volumes and hint display, shown global keys, the almanac, achievements,
 * visited campaigns and global statistics. Merge combines another saved state into this one group
 * of fields at a time. It hands off to the almanac, achievement, campaign and statistics merges,
 * and returns false if any of them reports failure while still finishing the rest. ModifiedTime,
 * CanShowGoalsOnStart, IsStartFromMap and LastChoosedItems are not touched by Merge, so this
 * object keeps its own values for them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 游戏状态
/// </summary>
[System.Serializable]
public class CYEGameState
{

    //==========================================================================================================================================

    /// <summary>
    /// 最近更改时间
    /// </summary>
    public long ModifiedTime = 0;

    /// <summary>
    /// 在关卡开始时显示的提示
    /// </summary>
    public bool ShowHints = true;

    /// <summary>
    /// 已显示的全局物品
    /// </summary>
    public List<string> ShownGlobalStuff = new List<string>();

    /// <summary>
    /// 能显示目标信息于开头
    /// </summary>
    public bool CanShowGoalsOnStart = false;

    /// <summary>
    /// 从地图模式开始
    /// </summary>
    public bool IsStartFromMap = false;

    /// <summary>
    /// 年鉴的状态
    /// </summary>
    public CYEAlmanachState AlmanachState = new CYEAlmanachState();

    /// <summary>
    /// 首次通过手指平稳控制
    /// </summary>
    public bool WasFirstSmoothControllByFinger = false;

    /// <summary>
    /// 获得的成就
    /// </summary>
    public List<ATAchievements.Achievement> Achievements = new List<ATAchievements.Achievement>();

    //==========================================================================================================================================
    #region balance

    /// <summary>
    /// 已访问的活动列表
    /// </summary>
    public List<CYECampaignState> VisitedCampaigns = new List<CYECampaignState>();

    /// <summary>
    /// 游戏统计信息
    /// </summary>
    public CYEGameplayStatistics GlobalStatistics = new CYEGameplayStatistics();

    /// <summary>
    /// SFX Volume(声音的音量)
    /// </summary>
    public float SFXVolume = 1.0f;

    /// <summary>
    /// 音乐音量
    /// </summary>
    public float MusicVolume = 1.0f;

    /// <summary>
    /// 语音声音量
    /// </summary>
    public float VoiceVolume = 1.0f;

    /// <summary>
    /// 上次选择的物品
    /// </summary>
    public List<string> LastChoosedItems = new List<string>();

    #endregion
    //==========================================================================================================================================
    /// <summary>
    /// 合并
    /// </summary>
    /// <param name="state">传入的参数"状态"</param>
    public bool Merge(CYEGameState state)
    {
        #region Can't Process

        // A null input returns false before any field changes.
        if (state == null)
        {
            //object state can not be null
            return false;
        }

        #endregion

        bool ret = true;

        #region Variables

        // Hints stay on if either state has them on.
        ShowHints = ShowHints || state.ShowHints;

        // Each volume keeps the louder of the two: 0.3 here and 0.8 incoming give 0.8, so a lower
        // volume in one state gives way to a higher one in the other.
        SFXVolume = Mathf.Max(SFXVolume, state.SFXVolume);
        MusicVolume = Mathf.Max(MusicVolume, state.MusicVolume);
        VoiceVolume = Mathf.Max(VoiceVolume, state.VoiceVolume);

        WasFirstSmoothControllByFinger = WasFirstSmoothControllByFinger || state.WasFirstSmoothControllByFinger;

        #endregion

        #region Shown Global Stuff

        if (ShownGlobalStuff == null)
        {
            ShownGlobalStuff = new List<string>();
        }

        if (state.ShownGlobalStuff != null)
        {
            foreach (string line in state.ShownGlobalStuff)
            {
                // Only keys not already present are added, so the merge brings in no new
                // duplicates.
                if (ShownGlobalStuff.Contains(line) == false)
                {
                    ShownGlobalStuff.Add(line);
                }
            }
        }

        #endregion

        #region Almanach State

        if (AlmanachState == null)
        {
            AlmanachState = new CYEAlmanachState();
        }

        if (state.AlmanachState != null)
        {
            if (state.AlmanachState.DiscoveredHints != null)
            {
                // Only the incoming hint list is passed on. CYEAlmanachState.Merge returns true in
                // every case, so this branch never sets ret to false.
                if (AlmanachState.Merge(state.AlmanachState.DiscoveredHints) == false)
                {
                    ret = false;
                }
            }
        }

        #endregion

        #region Achievements

        //如果自己的成就列表为空，那么new一个成就列表
        if (Achievements == null)
        {
            Achievements = new List<ATAchievements.Achievement>();
        }

        //若传入参数的成就列表不为空
        if (state.Achievements != null)
        {
            //遍历传入参数的成就列表
            foreach (ATAchievements.Achievement line in state.Achievements)
            {
                // Achievements match by ID only when this side's ID is non-empty. Unmatched
                // achievements, including those with an empty ID, are appended as the incoming
                // instances.
                bool added = false;

                //遍历自己成就列表
                foreach (ATAchievements.Achievement this_line in Achievements)
                {
                    //若自己的某个成就ID长度大于0(或者非空)，且恰好等于传入参数的某个成就ID...
                    if (this_line.ID.Length > 0 && this_line.ID == line.ID)
                    {
                        if (this_line.Merge(line) == false) //若合并失败则返回false
                        {
                            ret = false;
                        }

                        //直接进入下一个循环
                        added = true;
                        break;
                    }
                }

                //如果没有找到，那么把这个传入参数的成就列表里的这个成就添加进我的成就列表
                if (added == false)
                {
                    Achievements.Add(line);
                }
            }
        }

        #endregion

        #region Visited Campaigns

        if (VisitedCampaigns == null)
        {
            VisitedCampaigns = new List<CYECampaignState>();
        }

        if (state.VisitedCampaigns != null)
        {
            foreach (CYECampaignState line in state.VisitedCampaigns)
            {
                bool added = false;

                foreach (CYECampaignState this_line in VisitedCampaigns)
                {
                    // Campaigns match by NameID in the same way. A matched campaign merges all its
                    // nested lists through CYECampaignState.Merge, and the first match ends the
                    // search.
                    if (this_line.NameID.Length > 0 && this_line.NameID == line.NameID)
                    {
                        if (this_line.Merge(line) == false)
                        {
                            ret = false;
                        }
                        added = true;
                        break;
                    }
                }

                if (added == false)
                {
                    // The incoming campaign instance is added as is, so both game states then
                    // refer to the same object.
                    VisitedCampaigns.Add(line);
                }
            }
        }

        #endregion

        #region Statistics

        if (GlobalStatistics == null)
        {
            GlobalStatistics = new CYEGameplayStatistics();
        }

        if (state.GlobalStatistics != null)
        {
            // Statistics keep the larger value of each counter. CYEGameplayStatistics.Merge
            // returns false only for null input, which the check above rules out.
            if (GlobalStatistics.Merge(state.GlobalStatistics) == false)
            {
                ret = false;
            }
        }

        #endregion

        // True unless a nested achievement, campaign or statistics merge returned false.
        return ret;
    }
}
