/*
 * Keeps a particle system renderer's sorting order in step with its position so that objects lower
 * on screen draw in front. Awake sets an order from the raw position. Start finds the tile beneath
 * once, looking past any parent whose name contains "Visual". Update recomputes the order only
 * when x, y or AddZToSorting changes, and subtracts the tile sprite's and visual parent's local y
 * offsets so the order follows ground level rather than drawn height. For example, at (3, 2.5)
 * with AddZToSorting 0, the order is -2500 - 1000000 - 3 = -1002503.
 */
using UnityEngine;

public class CYEParticleSorter : MonoBehaviour {

	private Vector3 CurrentPosition;
	private CYETileController MyTileUnder = null;
	private GameObject VisualParentObject = null;
	private bool IsRend = false;
	[HideInInspector]
	public ParticleSystemRenderer Rend;
	[HideInInspector]
	public Vector3 PreviousPosition = new Vector3(-666,-666,-666);
	[HideInInspector]
	public bool ForceUpdateForInvisible = false;
	private float CurrentSortingOrder;
	public float AddZToSorting;
	private float PrevAddZToSorting;
	public bool SnapToGround;

	[HideInInspector]
	public bool WasStart;

	/// <summary>
	/// Awake clears WasStart, so this chain makes Start look up the tile again before Update runs.
	/// </summary>
	public void RefreshForEditor () {
		Awake ();
		Start ();
		Update ();
	}

	void Awake() {
		this.Rend = this.gameObject.GetComponent<ParticleSystemRenderer>();
		if (this.Rend) {
			this.IsRend = true;
			this.Rend.sortingOrder = -(int)((this.transform.position.y + this.AddZToSorting)*1000.0f)-1000000;
			this.Rend.sortingOrder += -(int)this.transform.position.x;
		} else {
			this.IsRend = false;
		}

		this.WasStart = false;
	}

	void Start () {
		
		// WasStart limits the tile lookup to one run, and Update calls Start itself if it has not
		// run yet.
		if(!this.WasStart) {
            Vector3 TargetPosition = this.transform.position;
            Transform parentTransform = transform.parent;
            while (parentTransform != null) {
                // The first ancestor whose name contains "Visual" is kept for its local y offset.
                // Its own parent's position is used for the tile lookup, so the lookup ignores the
                // visual object's drawing offset.
                if (parentTransform.name.Contains("Visual")) {
                    VisualParentObject = parentTransform.gameObject;
                    TargetPosition = parentTransform.parent.transform.position;
                    break;
                }
                parentTransform = parentTransform.parent;
            }
            CYETileController tileController = CYEWorldController.Get ().GetTileControllerAt (TargetPosition);
			// When no tile is found, the previous MyTileUnder is kept.
			if(tileController) {
				this.MyTileUnder = tileController;
			}
		}

		this.WasStart = true;
	}

	/// <summary>
	/// Treats the sorter's edge points as a polyline in its local space and returns the negated,
	/// linearly interpolated y of the segment whose x range (p1.x, p2.x] holds this object's x.
	/// With points (0,0) and (2,1) and x=1, A=0.5 and the result is -0.5. It returns 0 when the
	/// sorter is missing or inactive, has fewer than two points, or x lies outside them.
	/// </summary>
	private float GetOffsetByEdge(CYESpriteSorter sorter) {
		float offsetEdge = 0.0f;
		if (sorter && sorter.isActiveAndEnabled) {
			if(sorter.PointsOfResortingEdges.Count > 1) {
				for (int e = 1; e < sorter.PointsOfResortingEdges.Count; ++e) {
					Vector3 p1 = sorter.transform.position + sorter.PointsOfResortingEdges[e - 1];
					Vector3 p2 = sorter.transform.position + sorter.PointsOfResortingEdges[e];
					if (this.transform.position.x > p1.x && this.transform.position.x <= p2.x) {
						float FF = p2.x - p1.x;
						float DD = p2.y - p1.y;
						float A = (this.transform.position.x - p1.x) / FF;
						offsetEdge -= sorter.PointsOfResortingEdges [e - 1].y + DD * A;					
						break;
					}
				}
			}
		}
		return offsetEdge;
	}

	public void Update () {
        // Particles that are not visible are skipped unless ForceUpdateForInvisible is set.
        if (!this.IsRend || (!ForceUpdateForInvisible && !Rend.isVisible)) {
			return;
		}


		if (!this.WasStart) {
			this.Start ();
		}
		this.CurrentPosition = this.transform.position;
		// z is ignored here. Unless the object starts exactly at x=-666, y=-666, the first visible
		// Update recomputes the order.
		if (this.PreviousPosition.x != this.CurrentPosition.x ||
		    this.PreviousPosition.y != this.CurrentPosition.y ||
		    this.PrevAddZToSorting != this.AddZToSorting) {

			float offsetBottom = 0.0f;
			float offsetEdge = 0.0f;

			// Snapped particles sort by the tile instead of by their own position. Tile Position.y
			// 3 with a sprite local y of 0.2 gives (0.5+2.8)*1000, so the order is -1003300 minus
			// the tile sprite's x.
			if (this.SnapToGround && this.MyTileUnder && this.MyTileUnder.TileSpriteRender) {
				this.CurrentSortingOrder = -(int)(((0.5f + (this.MyTileUnder.Position.y - this.MyTileUnder.TileSpriteRender.transform.localPosition.y)) + this.AddZToSorting) * 1000.0f) - 1000000;
				this.CurrentSortingOrder += -(int)this.MyTileUnder.TileSpriteRender.transform.position.x;
			} else {
				float tileOffset = 0.0f;
				float visualOffset = 0.0f;
				if (this.MyTileUnder && this.MyTileUnder.TileSpriteRender) { 
					tileOffset = -this.MyTileUnder.TileSpriteRender.transform.localPosition.y;
				}

				if(this.VisualParentObject) {
					visualOffset = -this.VisualParentObject.transform.localPosition.y;
				}

				this.CurrentSortingOrder = -(int)((this.CurrentPosition.y + tileOffset + visualOffset + this.AddZToSorting + offsetBottom + offsetEdge) * 1000.0f) - 1000000;
				this.CurrentSortingOrder += -(int)this.CurrentPosition.x;
			}


			this.Rend.sortingOrder = (int)this.CurrentSortingOrder;
			this.PreviousPosition = this.CurrentPosition;
			this.PrevAddZToSorting = this.AddZToSorting;
		}
	}

	/// <summary>
	/// Assigning a new tile does not recompute the order by itself; the new tile takes effect at
	/// the next change of position or AddZToSorting.
	/// </summary>
	public CYETileController TileUnder {
		get { return this.MyTileUnder; }
		set { this.MyTileUnder = value; }
	}
}
