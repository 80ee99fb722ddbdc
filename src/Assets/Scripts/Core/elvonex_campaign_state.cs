/*
 * Holds one campaign's saved progress: unlock and finish flags, respect points and beers, the last
 * world-map position, shown-stuff keys, and lists of visited battles, shop items and owned items.
 * Merge folds another state with the same NameID into this one. Flags are widened with OR and
 * counters keep the larger value. The position is taken from the other state only while this one
 * still has its z of 666 or zero x and y. Each list is joined by name, and any nested merge that
 * returns false makes the whole call return false while the rest of the merge still runs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 竞选状态
/// </summary>
[System.Serializable]
public class CYECampaignState
{

    //==========================================================================================================================================

    /// <summary>
    /// 竞选名称编号
    /// </summary>
    public string NameID;

    /// <summary>
    /// 被解锁
    /// </summary>
    public bool IsUnlocked = false;

    /// <summary>
    /// 是刚刚解锁的
    /// </summary>
    public bool IsJustUnlocked = false;

    /// <summary>
    /// 完成(Completed)
    /// </summary>
    public bool IsFinished = false;

    /// <summary>
    /// 是刚刚完成的
    /// </summary>
    public bool IsJustFinished = false;

    /// <summary>
    /// 是要显示的，已经展示
    /// </summary>
    public List<string> ShownStuff = new List<string>();

    /// <summary>
    /// 这个活动目前得到的军阶分数
    /// </summary>
    public int RespectPoints = 0;

    /// <summary>
    /// Note: 实际上不再需要判定了，因为 WasJustWon 在每个战役的GameState
    /// </summary>
    public int LastRespectPoints = 0;

    /// <summary>
    /// 这个活动目前得到啤酒的数量
    /// </summary>
    public int BeerCount = 0;

    /// <summary>
    /// Note: 不再需要，因为 WasJustWon 在每个战役的Gamestate
    /// </summary>
    public int LastBeerCount = 0;

    /// <summary>
    /// 获取最后一次在世界地图上的玩家位置
    /// </summary>
    public Vector3 LastWorldMapPlayerPos = new Vector3(0.0f, 0.0f, 666.0f);

    /// <summary>
    /// 当前故事战斗
    /// </summary>
    public bool IsCurrentStoryBattle = false;

    /// <summary>
    /// 当前战役的名字编号
    /// </summary>
    public string CurrentBattleNameID = string.Empty;

    /// <summary>
    /// 访问过的战斗列表
    /// </summary>
    public List<CYEBattleState> VisitedBattles = new List<CYEBattleState>();

    /// <summary>
    /// 商店物品列表
    /// </summary>
    public List<CYEShopItemState> ShopItems = new List<CYEShopItemState>();

    /// <summary>
    /// 我的物品
    /// </summary>
    public List<CYEMyItemState> MyItems = new List<CYEMyItemState>();

    //==========================================================================================================================================

    /// <summary>
    /// 合并
    /// </summary>
    /// <param name="state">传入的参数"状态"</param>
    public bool Merge(CYECampaignState state)
    {
        #region Can't Process

        //传入的参数为空则直接返回false
        if (state == null)
        {
            return false;
        }

        #endregion

        bool ret = true;

        #region Variables

        //传入的参数的名称编号和当前对象的名称编号不同则直接返回false
        if (NameID != state.NameID)
        {
            // Different campaigns are never combined, and this check runs before any field is
            // written, so a mismatch leaves this object unchanged.
            return false;
        }

        // Flags only widen: once either side is unlocked or finished, the result is too, and
        // nothing here clears them.
        IsUnlocked = IsUnlocked || state.IsUnlocked;
        IsJustUnlocked = IsJustUnlocked || state.IsJustUnlocked;

        IsFinished = IsFinished || state.IsFinished;
        IsJustFinished = IsJustFinished || state.IsJustFinished;

        // Counters take the larger value rather than the sum, so merging the same state twice
        // gives the same result. For example, 40 and 55 respect points give 55.
        RespectPoints = Mathf.Max(RespectPoints, state.RespectPoints);
        BeerCount = Mathf.Max(BeerCount, state.BeerCount);

        #endregion

        #region Last Player Position

        //如果 最后一次在世界地图上的玩家位置 的 z值 恰好等于666 或者 x坐标值为0 且 y坐标值为0 ...
        if (LastWorldMapPlayerPos.z == 666.0f || LastWorldMapPlayerPos.x == 0.0f && LastWorldMapPlayerPos.y == 0.0f)
        {
            //那么取得 传入的参数的 最后一次在世界地图上的玩家位置
            LastWorldMapPlayerPos = state.LastWorldMapPlayerPos;
        }

        #endregion

        #region Shown Stuff

        //如果 已经被显示的物品列表 为空...
        if (ShownStuff == null)
        {
            //那么new一个物品列表(已被显示的物品列表)
            ShownStuff = new List<string>();
        }

        //传入的参数 的 已经被显示的物品列表 有效时...
        if (state.ShownStuff != null)
        {
            //遍历这个已经被显示的物品列表
            foreach (string line in state.ShownStuff)
            {
                //当前对象未包含该物品时
                if (ShownStuff.Contains(line) == false)
                {
                    //将它添加到 当前对象 的 已经被显示的物品列表
                    ShownStuff.Add(line);
                }
            }
        }

        #endregion

        #region Visited Battles

        //如果访问过的战斗列表 为空...
        if (VisitedBattles == null)
        {
            //那么new一个战斗列表
            VisitedBattles = new List<CYEBattleState>();
        }

        // Battles match by NameID only when this side's NameID is non-empty, so a battle with an
        // empty name is always appended and never merged.
        if (state.VisitedBattles != null)
        {
            //遍历传入参数拥有的访问过的战斗列表
            foreach (CYEBattleState line in state.VisitedBattles)
            {
                bool added = false;

                //遍历当前对象拥有的 访问过的战斗列表
                foreach (CYEBattleState this_line in VisitedBattles)
                {
                    //当前对象的某场战斗的名称编号长度大于0(非空)，且跟传入参数的某场战斗的名称编号相同，则...
                    if (this_line.NameID.Length > 0 && this_line.NameID == line.NameID)
                    {
                        // A matched battle is merged in place, which also joins its achieved goals
                        // and merges its statistics.
                        if (this_line.Merge(line) == false)
                        {
                            ret = false;
                        }

                        //直接进入下一个循环
                        added = true;
                        // The search stops at the first match, so if this list already holds two
                        // battles with the same name, only the first is updated.
                        break;
                    }
                }

                //如果没有找到，则将当前对象的 访问过的战斗列表 添加该战斗对象
                if (added == false)
                {
                    // The incoming battle object itself is appended, not a copy, so both campaign
                    // states refer to that instance afterwards.
                    VisitedBattles.Add(line);
                }
            }
        }

        #endregion

        #region Shops

        //如果商店物品列表为空...
        if (ShopItems == null)
        {
            //那么new一个 商店物品
            ShopItems = new List<CYEShopItemState>();
        }

        // Shop items use the same match-or-append join, but here the non-empty check is made on
        // the incoming item's NameID instead of this side's.
        if (state.ShopItems != null)
        {
            //遍历传入参数的商店物品列表
            foreach (CYEShopItemState line in state.ShopItems)
            {
                bool added = false;

                //遍历当前对象的 商店物品列表
                foreach (CYEShopItemState this_line in ShopItems)
                {
                    //传入参数的某个商店物品的名称编号 长度大于0(非空)，且跟当前对象的某个物品的名称编号相同...
                    if (line.NameID.Length > 0 && line.NameID == this_line.NameID)
                    {
                        // CYEShopItemState.Merge keeps the larger available quantity and ORs the
                        // fresh-delivery flag.
                        if (this_line.Merge(line) == false)
                        {
                            ret = false;
                        }

                        //直接进入下一个循环
                        added = true;
                        break;
                    }
                }

                //如果没有找到，则将当前对象的 商店物品列表 添加该物品对象
                if (added == false)
                {
                    ShopItems.Add(line);
                }
            }
        }

        #endregion

        #region My Items

        //如果我拥有的物品列表为空...
        if (MyItems == null)
        {
            //那么new一个 我拥有的物品
            MyItems = new List<CYEMyItemState>();
        }

        // Owned items follow the same rule as shop items, again checking that the incoming NameID
        // is non-empty.
        if (state.MyItems != null)
        {
            //遍历传入参数的 我拥有的物品列表
            foreach (CYEMyItemState line in state.MyItems)
            {
                bool added = false;

                foreach (CYEMyItemState this_line in MyItems)
                {
                    if (line.NameID.Length > 0 && line.NameID == this_line.NameID)
                    {
                        // CYEMyItemState.Merge keeps the larger quantity, so 3 here and 5 incoming
                        // gives 5.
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
                    // Unmatched owned items are added as the incoming instances, and this includes
                    // every item with an empty NameID.
                    MyItems.Add(line);
                }
            }
        }

        #endregion

        // The result is false only if a nested battle, shop or item merge reported false. A null
        // or mismatched input already returned false above.
        return ret;
    }
}
