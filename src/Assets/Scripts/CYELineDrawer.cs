/*
 * Draws a squad's planned path as sprite pieces over the tile grid. SetPath clears the old pieces,
 * then for each vertex picks a prefab named after the directions to its neighbours and adds
 * connector pieces beside diagonal steps. AddSegment styles each piece and, on swamp tiles, shows
 * it through blended copies, one per swamp layer. LateUpdate fades the pieces while NotifyBlinking
 * keeps being called, and it snaps each piece to its tile's sprite position and sorting order. The
 * three lists stay index-aligned, one entry per piece added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CYEUtils;
 
public class CYELineDrawer : MonoBehaviour 
{ 
	public CYE_PLAYER Player = CYE_PLAYER.NONE;
 	public GameObject[] SegmentPrefabs = new GameObject[0];
	public GameObject[] LeftRightSegmentConnectorPrefabs;
	public GameObject[] RightLeftSegmentConnectorPrefabs;
    public Sprite[] SegmentSprites;
	/// <summary>
	/// A 3×3 neighbour grid in row order from top-left, with y up; index 4 is the centre and stands
	/// for no direction.
	/// </summary>
	private Vector3[] PossibleDirections = new Vector3[9];
	private List<GameObject> Segments = new List<GameObject>();
    private List<SpriteRenderer> SegmentSpriteRenderers = new List<SpriteRenderer>();
    private List<CYETileController> SegmentsTiles = new List<CYETileController>();

    /// <summary>
    /// Blinking lasts while TickDoBlinking counts down from 2, so NotifyBlinking must be called
    /// again within two LateUpdates to keep it going.
    /// </summary>
    private bool DoBlinking = false; private int TickDoBlinking = 0;

    /// <summary>
    /// Read only when pieces are created, so it must be set before SetPath.
    /// </summary>
    private bool DeclarationMode = false;
 
 	public class PathVertex {
		public Vector3 Position;
		/// <summary>
		/// A false Correct on the next vertex marks the piece leading to it, and every later piece,
		/// as wrong.
		/// </summary>
		public bool Correct = true;
	} 
 
	void Awake() { 		 
		PossibleDirections = new Vector3[9];
		PossibleDirections[0] = new Vector3(-1, 1, 0);
		PossibleDirections[1] = new Vector3(0, 1, 0);
		PossibleDirections[2] = new Vector3(1, 1, 0); 
		PossibleDirections[3] = new Vector3(-1, 0, 0);
		PossibleDirections[4] = new Vector3(0, 0, 0);
		PossibleDirections[5] = new Vector3(1, 0, 0);
		PossibleDirections[6] = new Vector3(-1, -1, 0);
		PossibleDirections[7] = new Vector3(0, -1, 0);
		PossibleDirections[8] = new Vector3(1, -1, 0);
	}
 
	void Start () { 	
	}

    public void LateUpdate()
    {
        if (DoBlinking)
        {
            // Trace: NotifyBlinking sets 2. The next LateUpdate drops it to 1 and still blinks;
            // the one after drops it to 0, ends blinking and sets alpha back to 1.
            if (TickDoBlinking >= 0)
            {
                TickDoBlinking--;
                if (TickDoBlinking <= 0)
                {
                    DoBlinking = false;
                }
            }

            Color new_color = Color.white;
            // The sine gives a value from 0 to 1, which is mapped below to a target alpha of 0.25
            // to 0.75. At 60 fps the lerp factor clamps to 1, so alpha reaches the target at once.
            float new_flt = 0.5f + 0.5f * Mathf.Sin(CYEMainConfig.Get().PathBlinking * 2f * Mathf.PI);
            float alpha = -1f;

            for (int i = SegmentSpriteRenderers.Count - 1; i >= 0; --i)
            {
                SpriteRenderer sr = SegmentSpriteRenderers[i];
                
                if (sr)
                {
                    // The colour is computed once from the last live renderer, and that whole
                    // colour, not just its alpha, is written to every piece.
                    if (alpha == -1f)
                    {
                        new_color = sr.color;
                        if (DoBlinking)
                            alpha = Mathf.Lerp(new_color.a, new_flt * 0.5f + 0.25f, Mathf.Clamp(Time.deltaTime * 80, 1f / 60f, 1f));
                        else
                            alpha = 1f;
                        new_color.a = alpha;
                    }

                    sr.color = new_color;
                }
            }
        }
		
		
		for( int i = SegmentSpriteRenderers.Count-1; i>=0; --i){
            SpriteRenderer sr = SegmentSpriteRenderers[i];
            if (sr)
            {
				// Each piece is looked up by its current position and moved onto the tile's
				// sprite, ten sorting steps above it, so it follows any offset the tile sprite
				// has.
				CYETileController t = CYEWorldController.Get().GetTileControllerAt(sr.transform.position);
				if (t && t.TileSpriteRender ){
					sr.transform.position = t.TileSpriteRender.transform.position;
					sr.sortingOrder = t.TileSpriteRender.sortingOrder + 10;
				}
			}
		}
    }


    public void SetDeclarationMode(bool mode)
    {
        DeclarationMode = mode;
    }

    public void SetPath( System.Collections.ArrayList path)
    { 
		// DestroyImmediate removes the old pieces at once rather than at the end of the frame.
		for ( int j = 0; j < Segments.Count; j++ ) 
			if ( Segments[j] != null ) 
				DestroyImmediate ( Segments[j] ); 		
 
		Segments.Clear();
        SegmentSpriteRenderers.Clear();
        SegmentsTiles.Clear();


        bool wrongSegments = false; 

		if (path.Count > 1){
			for( int i = 0; i <path.Count; i++ ) { 
				PathVertex v1 = (PathVertex)path[i];
				// Endpoints use themselves as the missing neighbour, which
				// GetSquadPathSegmentPrefab turns into a '-' in the name.
				PathVertex v0 = (i > 0) ? (PathVertex)path[i-1] : v1; 
				PathVertex v2 = (i < path.Count-1) ? (PathVertex)path[i+1] : v1; 
			
				GameObject segmentPrefab = GetSquadPathSegmentPrefab(v0.Position, v1.Position, v2.Position); 
			
				if (segmentPrefab){
					GameObject segment = (GameObject)GameObject.Instantiate(segmentPrefab); 

					segment.transform.position = v1.Position;
					segment.transform.parent = this.gameObject.transform;

                    if ( v2.Correct == false) {
                        wrongSegments = true;
                    }


                   AddSegment(segment, wrongSegments);

                }else{
					Debug.LogError("GetSquadPathSegmentPrefab returned null!" + v0.Position + " v1 " + v1.Position + " v2 " + v2.Position);
				}

				bool LeftRightSegment = false; 
				bool RightLeftSegment = false; 
							
				// A step counts as diagonal when both axes change by more than 0.9. Same-sign
				// differences, up-right or down-left, pick the LeftRight connectors; opposite
				// signs pick RightLeft.
				if (v1.Position.x - v2.Position.x < -0.9f) 
				{ 
					if (v1.Position.y - v2.Position.y < -0.9f) 
					{ 
						LeftRightSegment = true; 
					} 
					else if (v1.Position.y - v2.Position.y > 0.9f) 
					{ 
						RightLeftSegment = true; 
					} 
				} 
				else if (v1.Position.x - v2.Position.x > 0.9f) 
				{ 
					if (v1.Position.y - v2.Position.y > 0.9f) 
					{ 
						LeftRightSegment = true; 
					} 
					else if (v1.Position.y - v2.Position.y < -0.9f)
					{ 
						RightLeftSegment = true; 
					} 
				} 
							
				if (LeftRightSegment) 
				{ 
					// Example: v1 (0,0,0) and v2 (1,1,0) give tilePos (0,1,-0.5), so the loops
					// cover the 2×2 block (0,1), (1,1), (0,0), (1,0) with prefab indices 0 to 3 as
					// top-left, top-right, bottom-left, bottom-right. Each connector array needs
					// four entries, and water tiles get no connector.
					Vector3 tilePos = (v1.Position +  v2.Position) *0.5f - new Vector3(0.5f, -0.5f, 0.5f); 
				
					for( int k = 0; k <= 1; k++ ) { 
						for( int l = 0; l <= 1; l++ ) { 
							Vector3 tilePos1 = tilePos + new Vector3(k,-l,0); 

							CYETileController Tile = CYEWorldController.Get().GetTileControllerAt(tilePos1);
							if (!Tile.IsWater)
                            {
								GameObject segment = (GameObject)GameObject.Instantiate(LeftRightSegmentConnectorPrefabs[k+l*2]); 					
								segment.transform.position = tilePos1;
								segment.transform.parent = this.gameObject.transform;
													
								AddSegment(segment, wrongSegments);
							}
						}	 
					} 
				} 
				
				if (RightLeftSegment) 
				{ 
					Vector3 tilePos = (v1.Position + v2.Position) *0.5f - new Vector3(0.5f, -0.5f, 0.5f); 
				
					for( int k = 0; k <= 1; k++ ) { 
						for( int l = 0; l <= 1; l++ ) { 
							Vector3 tilePos1 = tilePos + new Vector3(k,-l,0);

                            CYETileController Tile = CYEWorldController.Get().GetTileControllerAt(tilePos1);
                            if (!Tile.IsWater)
                            {
								GameObject segment = (GameObject)GameObject.Instantiate(RightLeftSegmentConnectorPrefabs[k+l*2]); 
								segment.transform.position = tilePos1;
								segment.transform.parent = this.gameObject.transform;
                                
								AddSegment(segment, wrongSegments);
							}
						}
					} 				
				} 
			} 
		} 
	}

	private void AddSegment(GameObject segment, bool wrong) { 
        SpriteRenderer S = segment.GetComponent<SpriteRenderer>();

        // Pieces of an unowned path take the sprite named "wrong" plus their current sprite name
        // when SegmentSprites has one; the last match wins.
        if (Player == CYE_PLAYER.NONE && S)
        {
            string d = "wrong" + S.sprite.name;
            int s = SegmentSprites.Length;
            for( int j = 0; j < s; j++ ) {
                if (SegmentSprites[j].name == d)
                {
                    S.sprite = SegmentSprites[j];
                }
            }
        }

        if ( DeclarationMode && S && !wrong) { // this helps the player to understand, which is the confirmed road for the Squad
            S.sortingLayerName = "Over";
            S.color = new Color( 1.5f, 1.5f, 1.5f, 1.0f ); 
        } 
 
		if ( wrong && S ) { 
			S.color = new Color( S.color.r, S.color.g, S.color.b, CYEMainConfig.Get().InputSettings.WrongPathTransparency ); 
		} 

        

        /// MORPH TEST FOR Line
        CYETileController overTIle = CYEWorldController.Get().GetTileControllerAt(segment.transform.position);
        // On a swamp tile the piece is shown through copies, one per swamp layer plus the base
        // tile sprite, and the original renderer is hidden.
        if (overTIle && overTIle.IsSwamp && overTIle.TileSpriteObject ){

			
			SpriteRenderer[] AllSpriteRenderers = overTIle.TileSpriteObject.GetComponentsInChildren<SpriteRenderer>();
			List<SpriteRenderer> SwampLayers = null;
			if (AllSpriteRenderers != null) {

                for (int j = 0; j < AllSpriteRenderers.Length; j++) {
                    SpriteRenderer n = AllSpriteRenderers[j];
                    if (n){
						if ( n.transform.parent == overTIle.TileSpriteObject.transform && n.gameObject != overTIle.TileSpriteObject && n.name.Contains("SwampLayer")   ){
							if (SwampLayers == null)
								SwampLayers = new List<SpriteRenderer>();
							SwampLayers.Add(n);
						}
					}
				}
			}
			
			if (SwampLayers != null && SwampLayers.Count>0){
				SwampLayers.Insert(0, overTIle.TileSpriteRender);
				int count = SwampLayers.Count;

                List<GameObject> spawnedSegments = null;
				int j = 0;
				// Layers are walked from last to first while j counts up, so with the base and two
				// layers the copies get fractions 1/3, 2/3 and, for the base tile, 1.
				for (int t = count - 1; t >= 0; t--){
					SpriteRenderer SwR = SwampLayers[t];

                    GameObject segmentMorphEffect = (GameObject)GameObject.Instantiate(segment);
                    if (segmentMorphEffect){

                        if (spawnedSegments == null)
                            spawnedSegments = new List<GameObject>();
                        spawnedSegments.Add(segmentMorphEffect);

                        SpriteRenderer segmentMorphSR = segmentMorphEffect.GetComponent<SpriteRenderer>();
                        if (segmentMorphSR)
                        {
                            // Copies for the extra layers, unlike the base tile's copy, get -0.5
                            // passed to UpdateMorphSprite and are shifted half a unit down; each
                            // copy sorts one above its layer.
                            bool IsOverLine = SwR != overTIle.TileSpriteRender;
                            CYEWorldController.Get().UpdateMorphSprite(segmentMorphSR, S.sprite, ((float)(j + 1) / count), false, IsOverLine ? -0.5f : 0f);

                            segmentMorphSR.sortingOrder = SwR.sortingOrder + 1;
							if (IsOverLine){
								segmentMorphSR.transform.position -= new Vector3 ( 0f, 0.5f, 0f );
							}

                        }
                    }

					j++;
				}

                // Parenting waits until all copies exist, so each Instantiate(segment) clones the
                // bare piece and not the copies made before it.
                if (spawnedSegments != null)
                {
                    for (int k = 0; k < spawnedSegments.Count; k++)
                    {
                        spawnedSegments[k].transform.parent = S.transform;
                    }
                }

                S.enabled = false;
			}
		}
		
		
		
		
        
		// The disabled original is still recorded, so LateUpdate keeps moving it, and its child
		// copies move with it.
		Segments.Add(segment); 
        SegmentSpriteRenderers.Add(segment.GetComponent<SpriteRenderer>());
        SegmentsTiles.Add(overTIle);
	} 
	 
	public GameObject GetSquadPathSegmentPrefab(Vector3 v1, Vector3 v2, Vector3 v3) { 
		int ind1 = 0, ind2 = 0, ind3 = 0; 
		 
		ind2 = 4;
		 
		// Each neighbour's direction is the grid direction with the largest dot product, and ties
		// go to the later index because of >=. A coincident neighbour gives -1.
		if (v1 == v2) { 
			ind1 = -1; 
		} else { 
			int index1 = -1; 
			float maxCos1 = -1; 
			Vector3 temp = v1 - v2; 
			temp.z = 0; 
			Vector3 dir1 = temp.normalized; 
			for( int i = 0; i < PossibleDirections.Length; i++ ) { 
				if (i == 4) continue; 
				float cos1 = Vector3.Dot(PossibleDirections[i].normalized, dir1); 
				if (cos1 >= maxCos1) { 
					maxCos1 = cos1; 
					index1 = i; 
				} 
			} 
			ind1 = index1; 
		} 
		 
		if (v3 == v2) { 
			ind3 = -1; 
		} else { 
			int index1 = -1; 
			float maxCos1 = -1; 
			Vector3 temp = v3 - v2; 
			temp.z = 0; 
			Vector3 dir1 = temp.normalized; 
			for( int i = 0; i < PossibleDirections.Length; i++ ) { 
				if (i == 4) continue; 
				float cos1 = Vector3.Dot(PossibleDirections[i].normalized, dir1); 
				if (cos1 >= maxCos1) { 
					maxCos1 = cos1; 
					index1 = i; 
				} 
			} 
			 
			ind3 = index1; 
		} 
					
		return GetSquadPathSegmentPrefab(ind1, ind2, ind3);
	} 
 
	public GameObject GetSquadPathSegmentPrefab (int ind1, int ind2, int ind3) { 
		// The name is previous, centre and next, each as a digit or '-'. Example: a first vertex
		// heading right gives "-45", and the reversed "54-" also matches, so one prefab serves
		// both travel directions. Returns null when nothing matches.
		string prefabName = string.Empty;
		if (ind1 >= 0) { 
			prefabName += ind1; 
		} else { 
            prefabName += '-';
        }

		if (ind2 >= 0) { 
			prefabName += ind2; 
		} else { 
            prefabName += '-'; 
        }

		if (ind3 >= 0) { 
			prefabName += ind3; 
		} else { 
            prefabName += '-'; 
        }

        char[] charArray = prefabName.ToCharArray();
        System.Array.Reverse(charArray);
        string reversed = new string(charArray);

        for ( int i = 0 ; i < SegmentPrefabs.Length ; i++ ) { 
            if ( SegmentPrefabs[i] ) {
                if (SegmentPrefabs[i].name == prefabName || SegmentPrefabs[i].name == reversed) {
                    return SegmentPrefabs[i];
                }
            }
        } 
        return null;
    }


    public void NotifyBlinking()
    {
        DoBlinking = true;
        TickDoBlinking = 2;
    }

} 
