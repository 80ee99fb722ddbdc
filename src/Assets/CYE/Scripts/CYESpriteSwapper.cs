/*
 * Shows one of four sprites depending on which player owns the tile under the object. Start reads
 * the owner once from the world controller unless SetPlayer already ran. SetPlayer marks setup as
 * done so a later Start does not override it. The SpriteRenderer is changed only while
 * ForceUpdateVis is true.
 */
using UnityEngine;

public class CYESpriteSwapper : MonoBehaviour {
    public Sprite Player1Sprite;
    public Sprite Player2Sprite;
    public Sprite NeutralSprite;
	public Sprite NoneSprite;

	private CYE_PLAYER Player = CYE_PLAYER.NONE;

	[HideInInspector]
	public bool ForceUpdateVis = true;

    private bool WasStart = false;

    void Awake(){
	}

	// Use this for initialization
	void Start () {
        if (!WasStart)
        {
            CYETileController tileC = CYEWorldController.Get().GetTileControllerAt(this.transform.position);
            if(tileC)
            {
                SetPlayer(tileC.Player);
            }

        }
        WasStart = true;
    }
	
	/// <summary>
	/// Destroys the whole GameObject, not just this component.
	/// </summary>
	void KillMyself () {
		Destroy (this.gameObject);
	}

	void UpdateVis(){
		SpriteRenderer t = this.gameObject.GetComponent<SpriteRenderer>();
		switch(this.Player){
		case CYE_PLAYER.PLAYER1:
			t.sprite = this.Player1Sprite;
			break;
		case CYE_PLAYER.PLAYER2:
			t.sprite = this.Player2Sprite;
			break;
		case CYE_PLAYER.NONE:
			t.sprite = this.NoneSprite;
			break;
		case CYE_PLAYER.NEUTRAL:
			t.sprite = this.NeutralSprite;
			break;

		}
	}

	public void SetPlayer(CYE_PLAYER Player)
    {
	    WasStart = true;
		this.Player = Player;

		if(ForceUpdateVis)
        {
			UpdateVis();
		}
	}
}
