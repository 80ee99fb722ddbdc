using UnityEngine;

/// <summary>
/// 任务目标的状态
/// </summary>
[System.Serializable]
public class CYEMissionGoalState {

	//==========================================================================================================================================

	/// <summary>
	/// 目标名称编号
	/// </summary>
	public string NameID;
}
