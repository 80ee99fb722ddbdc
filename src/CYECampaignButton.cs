/*
 * Loads the campaign map named in CampaignMapName through the game state.
 */
using UnityEngine;

public class CYECampaignButton : MonoBehaviour {

	public string CampaignMapName;
	
	public void StartCampaing()
	{
		CYEGameStateController.Get().LoadCampaign(CampaignMapName);
	}
}
