/*
 * Sends an expanding wave out from this object's position. Each frame it blends the
 * SubsidenceByExplodeImpact of every enterable tile within MaxRadius toward an oscillating offset,
 * and it destroys itself once the radius passes twice MaxRadius.
 */
using UnityEngine;

public class CYEExplodeImpactEffect : MonoBehaviour {

	float WavePhase;
	public float MaxRadius=4;
	public float WaveAmplitude=0.25f;
	public float WaveSpeed=1;
	public float WavePhaseSpeed=1;

	float CurrentRadius;

	void OnEnable() {
		CurrentRadius=0;
		WavePhase=0;
	}

	void Update () {
		CurrentRadius+=Time.deltaTime*WaveSpeed;
		WavePhase+=Time.deltaTime*WavePhaseSpeed;

		if(CurrentRadius>MaxRadius*2) {
			Destroy (this.gameObject);
		}
		else {
			if(MaxRadius>0) {
				myPosition=transform.position;

				for(int tileIndex=0,tilesLength=CYEWorldController.Get().AllTiles.Length;tileIndex<tilesLength;++tileIndex) {
					CYETileController tileController=CYEWorldController.Get().AllTiles[tileIndex];

					if(!tileController.IsRealEnterable) {
						continue;
					}

					float distanceToTheCenter=(tileController.Position-myPosition).magnitude;
					if(distanceToTheCenter<=CurrentRadius&&distanceToTheCenter<=MaxRadius) {
						// Worked case with MaxRadius 4 and a tile 2 units out: (0.25+0.75×2)/4 =
						// 0.4375. With the front at radius 3, the 1-unit gap halves this to about
						// 0.219, and the sign flip gives -0.219.
						float morphingRate=Mathf.Abs((0.25f+0.75f*(MaxRadius-distanceToTheCenter))/MaxRadius);

						morphingRate*=1-Mathf.Clamp(Mathf.Abs(CurrentRadius-distanceToTheCenter),0,2)/2;

						morphingRate=Mathf.Clamp(-morphingRate,-1,1);

						float subsidence=Mathf.Sin(WavePhase*(morphingRate*0.1f+0.9f)+distanceToTheCenter)*Mathf.PI*WaveAmplitude*morphingRate;

						// Tiles within half a unit of the centre get only 30% of the offset, but
						// blend toward it faster.
						if(distanceToTheCenter<=0.5f) {
							tileController.SubsidenceByExplodeImpact=Mathf.Lerp(tileController.SubsidenceByExplodeImpact,subsidence*0.3f,Mathf.Clamp(Time.deltaTime*25,0,1));
						}
						else {

							tileController.SubsidenceByExplodeImpact=Mathf.Lerp(tileController.SubsidenceByExplodeImpact,subsidence,Mathf.Clamp(Time.deltaTime*10,0,1));
						}
					}

				}
			}
		}
	}

	Vector3 myPosition=Vector3.zero;
}
