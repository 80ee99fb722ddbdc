/*
 * Keeps a beer tribute icon's life cycle: Awake adds it to the world controller's AllTributeIcons
 * list and makes the sprite, label and shadow fully transparent, and Update fades it in over
 * FadeInTime once the story map has rebuilt. While it is not earned it picks a sorting layer from
 * nearby fade-out tiles and may bob its visual child up and down. EarnThis takes it out of the
 * shared list, detaches it from its parent and starts a delay. When the delay runs out, Update
 * pulls it toward the story map UI beer image, fading it as it nears, and destroys it.
 */
using UnityEngine;

public class CYETributeIcon : MonoBehaviour {

	public GameObject MyVisaualObject;

	// this beer tribute is earned?
	bool isEarned;

	// if the appearance animation must be presented
	// often for stock-like beers we don't need this
	[HideInInspector]
	public bool WithAnimation=true;

	// earn this after some seconds
	float WaitForEarnAnimation;

	// time after creation. needed for appearance animation
	float LifeTimer;

	/// <summary>
	/// -2 marks the jump timer as not yet seeded; the first bobbing frame replaces it with a random
	/// value between -1 and 0, so icons start their hops at different times.
	/// </summary>
	float JumpTimer=-2;

	public string TributeType=string.Empty;

	// fade-in time of creation
	public float FadeInTime=.15f;

	// references for sprite and shadow renderers
	public SpriteRenderer MySpriteRenderer;
	public SpriteRenderer MyShadowRenderer;

	// reference for text
	TextMesh CountText;

	[HideInInspector]
	public CYETileController MyTile;

	/// <summary>
	/// Seconds of delay per step passed to EarnThis; for example 3 steps at 0.1 gives 0.3 s before
	/// the icon starts to fly.
	/// </summary>
	public float MassiveEarnInterval=0.1f;

	// how many beers are stored in this icon
	[HideInInspector]
	public int TributeCount=1;

	// y-axis position before "Earn" was called
	float YPosBeforeEarn;

	/// <summary>
	/// Awake overwrites this with the shadow's own alpha, so the fade-in and the fly-away scale to
	/// that opacity rather than to full opacity.
	/// </summary>
	float DefaultShadowOpacity=.5f;

	CYEParabolicMove MyParabolicMove;

	/// <summary>
	/// These two let Update skip tile lookups when the icon has not moved since the last frame; the
	/// first frame always counts as moved.
	/// </summary>
	bool WasFirstUpdate;
	Vector3 PrevPos=Vector3.zero;

	void Awake() {
		CYEWorldController.Get().AllTributeIcons.Add(this);

		CountText=GetComponentInChildren<TextMesh>();

		if(!MySpriteRenderer) {
			MySpriteRenderer=GetComponent<SpriteRenderer>();
		}

		if(MySpriteRenderer) {
			// Alpha starts at zero so the icon stays invisible until the fade-in in Update raises
			// it.
			MySpriteRenderer.color=new Color(MySpriteRenderer.color.r,MySpriteRenderer.color.g,MySpriteRenderer.color.b,0);
		}

		if(CountText) {
			CountText.color=new Color(CountText.color.r,CountText.color.g,CountText.color.b,0);
		}

		if(MyShadowRenderer) {
			DefaultShadowOpacity=MyShadowRenderer.color.a;
			MyShadowRenderer.color=new Color(MyShadowRenderer.color.r,MyShadowRenderer.color.g,MyShadowRenderer.color.b,0);
		}
		

		// Ground height used to keep the shadow low while the icon flies; EarnThis records it
		// again at the moment of earning.
		YPosBeforeEarn=transform.position.y;

		MyParabolicMove=GetComponent<CYEParabolicMove>();
	}

	void OnDestroy() {
		if(CYEWorldController.Get()) {
			CYEWorldController.Get().AllTributeIcons.Remove(this);
		}
	}

	// Use this for initialization
	void Start () {
		if(CountText) {
			// hiding labels if count equals single tribute
			if(TributeCount!=1) {
				CountText.text=TributeCount.ToString();
			}
			else {
				CountText.gameObject.SetActive(false);
			}
		}

		CYESpriteSorter spriteSorter=null;

		if(MySpriteRenderer) {
			spriteSorter=MySpriteRenderer.GetComponent<CYESpriteSorter>();
		}
		else {
			spriteSorter=GetComponent<CYESpriteSorter>();
		}

		if(spriteSorter) {
			spriteSorter.SetIsBeerTributeIcon();
		}


	}

	public void EarnThis(int massiveEarnIntervals=0) {
		// Later calls are ignored, so the delay, list removal and detach happen only once.
		if(!isEarned) {
			isEarned=true;

			WaitForEarnAnimation=massiveEarnIntervals*MassiveEarnInterval;

			// Once out of the list and detached, the icon is no longer among its old parent's
			// children, which is where CYEStoryMapVillage.UpdateVillageState sums TributeCount.
			CYEWorldController.Get().AllTributeIcons.Remove(this);

			transform.parent=null;

			YPosBeforeEarn=transform.position.y;

		}
	}

	// Update is called once per frame
	void Update () {

		// Until the story map's first rebuild nothing runs, neither the fade-in nor the earn
		// flight.
		if(!CYEWorldController.Get().StoryMapController.WasFirstRebuild) {
			return;
		}

		bool isSprite=(MySpriteRenderer!=null);

		bool wasSamePosition=(WasFirstUpdate&&PrevPos==transform.position);
		if(isSprite) {
			if(!MyTile||!wasSamePosition) {
				MyTile=CYEWorldController.Get().GetTileControllerAt(transform.position);
			}

			if(!wasSamePosition) {
				bool isOverFade=false;

				// Checks the 3x3 block around the icon. The first fade-out tile whose centre is
				// closer than 0.99 units moves the sprite to the "Over2" layer, and setting deltaX
				// and deltaY to 2 before the break ends both loops.
				for(int deltaX=-1;deltaX<=1;++deltaX) {
					for(int deltaY=-1;deltaY<=1;++deltaY) {
						
						CYETileController tileController=CYEWorldController.Get().GetTileControllerAt(transform.position+new Vector3(deltaX,deltaY,0));

						if(tileController&&tileController.FadeOutTile) {
							if((tileController.transform.position-transform.position).magnitude<0.99f) {
								isOverFade=true;
								deltaX=2;
								deltaY=2;
								break;
							}
						}

					}
				}

				if(isOverFade) {
					MySpriteRenderer.sortingLayerName="Over2";
				}
				else {
					MySpriteRenderer.sortingLayerName="Default";
				}
			}

			PrevPos=transform.position;

		}


		if(isEarned) {
			// Unscaled time keeps the delay and the flight going even when Time.timeScale is zero.
			WaitForEarnAnimation-=Time.unscaledDeltaTime;

			if(WaitForEarnAnimation<=0) {

				CYEParabolicMove parabolicMove=MyParabolicMove;

				if(parabolicMove) {
					parabolicMove.enabled=false;
				}

				bool mayDestroy=true;

				Vector3 destination=Vector3.zero;

				// User interface version
				if(CYEStoryMapUI.Get()&&CYEStoryMapUI.Get().BeerImage) {
					// While a UI beer image exists, the icon lives until it reaches that image;
					// with no image, mayDestroy stays true and the icon is destroyed in the frame
					// its delay runs out.
					mayDestroy=false;
					
					// Turns the UI image's screen position into a world point, then keeps the
					// icon's own z so only x and y are chased.
					destination=Camera.main.ScreenToWorldPoint(CYEStoryMapUI.Get().BeerImage.transform.position);
					destination.z=transform.position.z;

					// Each frame covers a fixed share of the remaining gap, about 13% at 60 fps (8
					// × 1/60), so the icon slows down as it closes in.
					transform.position=Vector3.Lerp(transform.position,destination,Mathf.Min(Time.unscaledDeltaTime)*8);

					float distance=(transform.position-destination).magnitude;

					// Inside 2 units the alpha equals distance/2; for example, 1 unit away gives
					// 0.5, and it nears 0 on arrival.
					float alphaChangeLag=2;

					if(isSprite&&distance<alphaChangeLag) {
						MySpriteRenderer.color=new Color(MySpriteRenderer.color.r,MySpriteRenderer.color.g,MySpriteRenderer.color.b,distance/alphaChangeLag);

						CountText.color=new Color(CountText.color.r,CountText.color.g,CountText.color.b,distance/alphaChangeLag);

						if(MyShadowRenderer) {
							// The shadow is eased toward a height 80% at the ground and 20% at the
							// icon. Its alpha also drops as the icon pulls away from it, reaching
							// zero at a 2.5-unit gap.
							MyShadowRenderer.transform.position=Vector3.Lerp(MyShadowRenderer.transform.position,
								                                            new Vector3(MyShadowRenderer.transform.position.x,
								transform.position.y*0.2f+YPosBeforeEarn*0.8f,
								transform.position.z),Time.deltaTime);

							MyShadowRenderer.color=new Color(MyShadowRenderer.color.r,MyShadowRenderer.color.g,MyShadowRenderer.color.b,DefaultShadowOpacity*(distance/alphaChangeLag)*(1-Mathf.Clamp((MyShadowRenderer.transform.position-transform.position).magnitude/2.5f,0,1)));
						}
					}

					if(distance<0.05f) {
						mayDestroy=true;
					}
				}

				if(mayDestroy) {
					Destroy(gameObject);
				}

			}
		}

		else {
			
			if(LifeTimer<FadeInTime) {
				// With animation off, LifeTimer jumps straight to FadeInTime, so the icon shows at
				// full alpha in a single frame.
				if(!WithAnimation) {
					if(LifeTimer<FadeInTime) {
						LifeTimer=FadeInTime;
					}
				}
				// The step is capped at 1/30 s, so one long frame can't skip most of the fade.
				LifeTimer+=Mathf.Min(Time.deltaTime,1/30.0f);
			
				if(isSprite) {
					// Ease-out curve 1-(1-t)²: with FadeInTime 0.15 and LifeTimer 0.075, t is 0.5
					// and alpha is 0.75.
					float fadeInValue=1-Mathf.Pow(1-Mathf.Clamp(LifeTimer,0,FadeInTime)/FadeInTime,2);

					MySpriteRenderer.color=new Color(MySpriteRenderer.color.r,MySpriteRenderer.color.g,MySpriteRenderer.color.b,fadeInValue);

					CountText.color=new Color(CountText.color.r,CountText.color.g,CountText.color.b,fadeInValue);

					if(MyShadowRenderer) {
						MyShadowRenderer.color=new Color(MyShadowRenderer.color.r,MyShadowRenderer.color.g,MyShadowRenderer.color.b,DefaultShadowOpacity*fadeInValue);
					}
					
				}
			}

			// Bobbing runs only when the sprite sits on a separate child object and no parabolic
			// move is attached; the local offset below then moves only that child.
			if(isSprite&&MySpriteRenderer.gameObject!=gameObject) {
				CYEParabolicMove parabolicMove=MyParabolicMove;

				if(!parabolicMove) {

					
					// Seeding with the instance ID makes Random.value below the same for this icon
					// each time, and it resets the shared Random seed on every such frame.
					Random.seed=GetInstanceID();

					if(JumpTimer==-2) {
						JumpTimer=-Random.value;
					}

					// The timer grows by 2 per second. The clamped sine gives a 0.5 s hop of up to
					// 0.2 units while the timer is between 0 and 1, then 0.5 s at rest while the
					// sine is negative.
					JumpTimer+=Time.deltaTime*2;

					if(JumpTimer>0) {
						float normalHeight=Mathf.Clamp(Mathf.Sin(JumpTimer*Mathf.PI),0,1);

						if(MyVisaualObject) {
							MyVisaualObject.transform.localPosition=new Vector3(0,normalHeight*0.2f,0);
						}
						else {
							MySpriteRenderer.transform.localPosition=new Vector3(0,normalHeight*0.2f,0);
						}

					}
				}
			}
		}

		WasFirstUpdate=true;
	}
}
