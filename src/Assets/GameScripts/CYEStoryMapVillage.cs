using UnityEngine;

/// <summary>
/// Village marker on the story map. Its state comes from the campaign's visited battle whose NameID
/// equals this GameObject's name.
/// </summary>
public class CYEStoryMapVillage : MonoBehaviour {

	// visual parts used for shaking
	GameObject VisualPartsObject;

	// Guard post shows only then this village is not won
	public GameObject GuardPostObject;

	// if village was won, then banner is placed
	public GameObject BannerPrefab;

	// only if village was won
	// then flag appeared
	public GameObject TakeOverFlagObject;

	[HideInInspector]
	public bool IsWon;

	// if village is not won, it should be guarded
	public bool IsGuarded=true;

	// contains image texts and beer image
	public GameObject BeerTributeObject;

	// the inner image of beer tribute
	GameObject BeerImage;

	// storages a reference for labels of beer image
	TextMesh[] BeerCountTexts;

	// cosmetic bouncing animation
	float Bouncing;

	GameObject Banner=null;

	public int BeerTributeQuantity=1;

	// Use this for initialization
	void Start () {
		// storing visual controller
		Transform vpTransform=transform.Find("VisualParts");
		if(vpTransform) {
			VisualPartsObject=vpTransform.gameObject;
		}

		if(!BeerTributeObject) {
			BeerTributeObject=gameObject.transform.FindChild("BeerTribute").gameObject;
		}

		if(BeerTributeObject) {
			if(!BeerImage) {
				BeerImage=BeerTributeObject.transform.FindChild("BeerImage").gameObject;
			}

			if(BeerImage) {
				BeerCountTexts=new TextMesh[2];
				BeerCountTexts[0]=BeerImage.transform.FindChild("Text").GetComponent<TextMesh>();
				BeerCountTexts[1]=BeerImage.transform.FindChild("Text1").GetComponent<TextMesh>();
			}
		}

		if(!GuardPostObject) {
			GuardPostObject=gameObject.transform.FindChild("GuardPost").gameObject;
		}

		// A banner is always instantiated here. A prefab set on this village wins over the config
		// default. It is parented so it follows the village.
		Banner=Instantiate(BannerPrefab?BannerPrefab:CYEMainConfig.Get().GameplaySettings.StoryMapBannerPrefab,transform.position,transform.rotation) as GameObject;
		Banner.transform.parent=transform;

		UpdateVillageState();

	}

	/// <summary>
	/// IsWon starts from false on every call, so a village with no matching battle record shows as
	/// not won.
	/// </summary>
	public void UpdateVillageState() {
		IsWon=false;
		if(CYEGameStateController.Get().CurrentCampaign.VisitedBattles!=null) {
			foreach(CYEBattleState state in CYEGameStateController.Get().CurrentCampaign.VisitedBattles) {
				if(gameObject.name==state.NameID) {
					if(state.WasWon) {
						IsWon=true;
					}

					if(IsWon&&state.BeersToEarn>0) {
						UpdateTexts(""+state.BeersToEarn);

						int existingBeerQuantity=0;

						// Beer icons already parented here count toward BeersToEarn, so repeated
						// calls spawn only the shortfall. Example: BeersToEarn 5 with icons
						// totalling 3 spawns 2.
						foreach(Transform child in transform) {
							
							CYETributeIcon tributeIcon=((Component)child).GetComponent<CYETributeIcon>();

							if(tributeIcon) {
								existingBeerQuantity+=tributeIcon.TributeCount;
							}
						}

						int needToSpawn=state.BeersToEarn-existingBeerQuantity;

						if(needToSpawn>0) {
								CYEWorldController.Get().SpawnNewBeer(transform.position,needToSpawn,transform,state.IsJustWon);
						}

					}




					// Only the first battle record with a matching name is used.
					break;
				}
			}
		}


		// is it should be guard post placed?
		if(GuardPostObject) {
			// The banner's state is read here, before it is switched on further down in this
			// method.
			GuardPostObject.SetActive(IsGuarded&&!IsWon&&(!Banner||!Banner.GetActive()) );
		}

		// if flag is not appeared but village was won - flag should appear
		if(IsWon&&TakeOverFlagObject&&!TakeOverFlagObject.GetActive()) {
			TakeOverFlagObject.SetActive(true);
			

			// PLAYER1 is sent last, so it is the owner the flag ends up with.
			TakeOverFlagObject.BroadcastMessage("SetPlayer",CYE_PLAYER.PLAYER2,SendMessageOptions.DontRequireReceiver);

			TakeOverFlagObject.BroadcastMessage("SetPlayer",CYE_PLAYER.PLAYER1,SendMessageOptions.DontRequireReceiver);
		}

		// Banner - if village was cleared - banner is placed
		if(Banner) {
			Banner.SetActive(true);
			

			// Banner owner is PLAYER1 when won, NEUTRAL when not won and unguarded, PLAYER2 when
			// not won and guarded.
			CYEAnimationSwapper spriteSwapper=Banner.GetComponentInChildren<CYEAnimationSwapper>();

			if(IsWon) {
				if(spriteSwapper) {
					spriteSwapper.SetPlayer(CYE_PLAYER.PLAYER1);
				}
			}
			else {
				if(!IsGuarded) {
					if(spriteSwapper) {
						spriteSwapper.SetPlayer(CYE_PLAYER.NEUTRAL);
					}
				}
				else {
					if(spriteSwapper) {
						spriteSwapper.SetPlayer(CYE_PLAYER.PLAYER2);
					}
				}
			}

		}

	}

	public bool EarnBeerTributes() {
		return false;
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Labels that are inactive in the hierarchy keep their old text.
	/// </summary>
	public void UpdateTexts(string newText) {
		if(BeerCountTexts==null) {
			return;
		}
		for(int i=0;i<BeerCountTexts.Length;++i) {
			
			if(BeerCountTexts[i]&&BeerCountTexts[i].gameObject.activeInHierarchy) {

				BeerCountTexts[i].text=newText;
			}
		}
	}

	void LateUpdate() {
		// Bouncing animation

		Bouncing+=Time.deltaTime*0.75f;
		if(Bouncing>1) {
			--Bouncing;
		}

		// Bouncing wraps in 0..1 about every 1.33 s. The cosine maps it to 0..1, peaking at phase
		// 0.5, which gives a lift of up to 0.1 units.
		float animationMove=Mathf.Cos((Bouncing-0.5f)*Mathf.PI*2)*0.5f+0.5f;

		BeerImage.transform.localPosition=new Vector3(0,animationMove*0.1f,0);

		
	}
}
