/*
 * The map-side half of a setup slot. It snaps onto the tile grid, registers with its tile and with
 * CYEWorldController.AllSetupSlots, and shows the name, count and sprite that
 * CYESetupPhaseButtonsController pushes into it. Each frame it works out emptiness from Quantity,
 * picks its default or assigned sprite, tints by selection and hover, and hides from every player
 * but the current one.
 */
using UnityEngine;

public class CYESetupSlotController : CYEStaticObjectController
{
    [HideInInspector]
    public Sprite NewSprite = null;
    [HideInInspector]
    public bool isHover = false;
    [HideInInspector]
    public bool isSelected = false;
    [HideInInspector]
    public bool isFree = true;
    
    public Color DefaultColor = new Color(1f, 0.75f, 0.2f, 1f);
    public Color HoverColor = new Color(0.8f, 1f, 1f, 1f);
    public Color SelectedColor = new Color(0f, 1f, 0f, 1f);

    int Quantity = 0;
    GameObject AssignedPrefab = null;
    TextMesh SetupName = null;
    TextMesh SetupCount = null;
    float BlinkingDelta = 0f;
    Sprite DefaultSprite = null;

    void Start()
    {
        base.Start();
        transform.position = CYEWorldController.Get().SnapToEveryTile(gameObject.transform.position);

        // The two TextMesh children are found by their placeholder text, so they must still read
        // "Name" and "Count" when Start runs.
        TextMesh[] AllTextElements = GetComponentsInChildren<TextMesh>();
        foreach (TextMesh text_element in AllTextElements)
        {
            if(text_element.text.Equals("Name"))
            {
                SetupName = text_element;
            }
            else if (text_element.text.Equals("Count"))
            {
                SetupCount = text_element;
            }
        }

        SpriteRenderer MyRenderer = gameObject.transform.gameObject.GetComponent<SpriteRenderer>();
        if (MyRenderer)
        {
            // The sprite present at Start is what a free slot falls back to.
            DefaultSprite = MyRenderer.sprite;
        }

        // Paired with OnSetupSlotExit in OnDestroy.
        MyTile.OnSetupSlotEnter(this);
    }
    
    void OnEnable()
    {
        CYEWorldController.Get().AllSetupSlots.Add(this);
    }

    void OnDisable()
    {
        // Removal is skipped when CYEWorldController.Get() yields nothing.
        if (CYEWorldController.Get())
        {
            CYEWorldController.Get().AllSetupSlots.Remove(this);
        }
    }

    void Update()
    {
        if (!CYEMainSetupPhaseController.Get())
        {
            return;
        }

        // The slot is free at quantity 0; a free slot hides both texts, shows DefaultSprite and
        // forgets its prefab.
        isFree = (Quantity <= 0);

        SetupName.GetComponent<Renderer>().enabled = !isFree;
        SetupCount.GetComponent<Renderer>().enabled = !isFree;

        SpriteRenderer MyRenderer = gameObject.transform.gameObject.GetComponent<SpriteRenderer>();

        if (isFree)
        {
            MyRenderer.sprite = DefaultSprite;
            AssignedPrefab = null;
        }
        else
        {
            MyRenderer.sprite = NewSprite;
        }

        if (BlinkingDelta > 1f)
        {
            BlinkingDelta -= 1f;
        }
        float alpha = 1f;
        bool is_slot_selected_but_not_this = (CYEMainSetupPhaseController.Get().CurrentSelectedSlot != null && !isSelected);

        // The selected colour takes priority over hover, and hover over the default colour.
        if (isSelected)
        {
            MyRenderer.color = new Color(SelectedColor.r, SelectedColor.g, SelectedColor.b, alpha);
        }
        else if (isHover)
        {
            MyRenderer.color = new Color(HoverColor.r, HoverColor.g, HoverColor.b, alpha);
        }
        else
        {
            MyRenderer.color = new Color(DefaultColor.r, DefaultColor.g, DefaultColor.b, (is_slot_selected_but_not_this) ? (0.5f + 0.5f*alpha) : alpha);
        }

        BlinkingDelta += Time.unscaledDeltaTime * 0.8f;

        // Only slots on tiles of the current player are drawn.
        if(MyTile.Player != CYEMainSetupPhaseController.Get().CurrentPlayer)
        {
            if (MyRenderer.enabled)
            {
                MyRenderer.enabled = false;
            }
        }
        else
        {
            if (!MyRenderer.enabled)
            {
                MyRenderer.enabled = true;
            }
        }
    }

    public void AssignNewPrefab(GameObject new_prefab)
    {
        AssignedPrefab = new_prefab;
    }

    public GameObject GetAssignedPrefab()
    {
        return AssignedPrefab;
    }

    public void SetName(string new_name)
    {
        SetupName.text = new_name;
    }

    public void SetQuantity(int new_count)
    {
        // Clamped before display. E.g. 1200 shows as 999, and -3 shows as 0, which also marks the
        // slot free.
        Quantity = Mathf.Clamp(new_count, 0, 999);
        SetupCount.text = Quantity.ToString();
    }

    public int GetQuantity()
    {
        return Quantity;
    }

    public void SetNewSprite(Sprite new_sprite)
    {
        NewSprite = new_sprite;
    }

    void OnDestroy()
    {
        if (MyTile)
        {
            MyTile.OnSetupSlotExit(this);
        }
    }
}
