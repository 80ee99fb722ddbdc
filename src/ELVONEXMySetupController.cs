/*
 * Drives one selectable item box in the setup-phase choice list. On wake it binds its child
 * "Amount" text and "Image". On click it becomes CYEMainSetupPhaseController's
 * CurrentSelectedItemBox and asks the controller to fill the current slot with MySetupPrefab. The
 * quantity returned by SetupSelectedSlot goes into SetCount, which clamps it, shows it and reports
 * it back through UpdateChoosenNumber. LateUpdate restyles the box every frame from the shared
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYEMySetupController : MonoBehaviour
{
    /// <summary>
    /// Kept in 0..99 by SetCount, and shown instead whenever SetupSelectedSlot returns a negative
    /// value.
    /// </summary>
    public int AvailableCount = 0;
    bool CanBeClicked = false;

    [HideInInspector]
    public GameObject MySetupPrefab = null;
    [HideInInspector]
    public Image SetupImage;

    Selectable MySelectable = null;
    string MyName = null;
    Text MySetupNameTextElement = null;
    Text MySetupCountTextElement = null;
    Text MySetupAmountTextElement = null;

    void Awake()
    {
        // The true argument includes inactive children, and if several are named "Amount" the last
        // one found is kept.
        Text[] AllSetupTexts = gameObject.GetComponentsInChildren<Text>(true);
        foreach (Text SetupText in AllSetupTexts)
        {
            if (SetupText.name.Equals("Amount"))
            {
                MySetupAmountTextElement = SetupText;
            }
        }
        if(MySetupAmountTextElement)
            MySetupAmountTextElement.text = string.Empty;

        Image[] AllImages = GetComponentsInChildren<Image>();
        foreach (Image image in AllImages)
        {
            // Only active children are searched here, and the first child named "Image" wins;
            // LateUpdate dims its alpha.
            if (image.name == "Image")
            {
                SetupImage = image;
                break;
            }
        }

        MySelectable = gameObject.GetComponent<Selectable>();

        // Starts from the GameObject name and a count of 0; no name text is bound unless this box
        // is already the selected one.
        Ini(name, 0);
    }

    public void OnClick()
    {
        bool set_prefab = false;

        // Clicking the box that is already selected skips the slot swap and only re-queries the
        // slot with 0.
        if (CYEMainSetupPhaseController.Get() && CYEMainSetupPhaseController.Get().CurrentSelectedItemBox != this)
        {
            if (CYEMainSetupPhaseController.Get().CurrentSelectedSlot && CYEMainSetupPhaseController.Get().CurrentSelectedSlot.AssignedSetupPhaseItemData == null)
            {
                set_prefab = true;
            }
            // Swapping the slot to a different prefab returns its stock first. E.g. the slot holds
            // 3 and its item data has AvailableQuantity 2: the data goes to 5, the slot drops to 0
            // and the previously selected box shows 5.
            if (CYEMainSetupPhaseController.Get().CurrentSelectedSlot && CYEMainSetupPhaseController.Get().CurrentSelectedSlot.AssignedSetupPhaseItemData != null && CYEMainSetupPhaseController.Get().CurrentSelectedSlot.GetAssignedPrefab() != MySetupPrefab)
            {
                set_prefab = true;
                //Do not setup here count of prefabs because it will be recalculated after setup phase
                CYEMainSetupPhaseController.Get().CurrentSelectedSlot.AssignedSetupPhaseItemData.AvailableQuantity += CYEMainSetupPhaseController.Get().CurrentSelectedSlot.GetQuantity();
                CYEMainSetupPhaseController.Get().CurrentSelectedSlot.SetQuantity(0);
                //Refresh item box
                if (CYEMainSetupPhaseController.Get().CurrentSelectedItemBox)
                {
                    CYEMainSetupPhaseController.Get().CurrentSelectedItemBox.SetCount(CYEMainSetupPhaseController.Get().CurrentSelectedSlot.AssignedSetupPhaseItemData.AvailableQuantity);
                }
            }

            // Must precede SetName below, because SetName only binds IB_ChoosenName while this box
            // is the selected one.
            CYEMainSetupPhaseController.Get().CurrentSelectedItemBox = this;
        }

        SetName(MyName);

        int ret_quantity = 0;
        // A new or changed slot is set up with 999999, a re-click of this box with 0.
        if (set_prefab)
        {
            ret_quantity = CYEMainSetupPhaseController.Get().SetupSelectedSlot(MySetupPrefab, 999999);
        }
        else
        {
            ret_quantity = CYEMainSetupPhaseController.Get().SetupSelectedSlot(MySetupPrefab, 0);
        }
        // A negative result keeps the current AvailableCount, which is re-clamped and re-reported
        // to the controller.
        if (ret_quantity >= 0)
        {
            SetCount(ret_quantity);
        }
        else
        {
            SetCount(AvailableCount);
        }
    }

    void OnDestroy()
    {
           
    }

    public void Ini(string new_name, int new_count)
    {
        SetName(new_name);
        SetCount(new_count);
    }

    void LateUpdate()
    {
        if(MySelectable && CYEMainSetupPhaseController.Get())
        {
            ColorBlock MyColorBlock = MySelectable.colors;
            // The selected box uses its pressed colour for the normal and highlighted states;
            // other boxes copy those two colours from CB_ItemBoxPrefab's Selectable.
            if(CYEMainSetupPhaseController.Get().CurrentSelectedItemBox && CYEMainSetupPhaseController.Get().CurrentSelectedItemBox == this)
            {
                MyColorBlock.normalColor = MyColorBlock.pressedColor;
                MyColorBlock.highlightedColor = MyColorBlock.pressedColor;
            }
            else if(CYEMainSetupPhaseController.Get().CB_ItemBoxPrefab)
            {
                Selectable PrefabSelectable = CYEMainSetupPhaseController.Get().CB_ItemBoxPrefab.GetComponent<Selectable>();
                if(PrefabSelectable)
                {
                    MyColorBlock.normalColor = PrefabSelectable.colors.normalColor;
                    MyColorBlock.highlightedColor = PrefabSelectable.colors.highlightedColor;
                }
            }
            MySelectable.colors = MyColorBlock;

            // A non-interactable box draws its image and amount text at one third opacity.
            float custom_alpha = (MySelectable.interactable) ? 1.0f : 0.333f;
            if(SetupImage)
            {
                Color my_color = SetupImage.color;
                my_color.a = custom_alpha;
                SetupImage.color = my_color;
            }
            if(MySetupAmountTextElement)
            {
                Color my_color = MySetupAmountTextElement.color;
                my_color.a = custom_alpha;
                MySetupAmountTextElement.color = my_color;
            }
        }
    }

    public void SetName(string new_name)
    {        
        // Only the selected box writes to the controller's shared name text; other boxes just keep
        // the name until they are clicked.
        if(CYEMainSetupPhaseController.Get() && CYEMainSetupPhaseController.Get().CurrentSelectedItemBox == this)
        {
            MySetupNameTextElement = CYEMainSetupPhaseController.Get().IB_ChoosenName;
        }
        else
        {
            MySetupNameTextElement = null;
        }

        MyName = new_name;
        if (MySetupNameTextElement)
        {
            MySetupNameTextElement.text = MyName;
        }
    }

    public void SetCount(int new_count)
    {
        AvailableCount = Mathf.Clamp(new_count, 0, 99);
        SetVisibleCount(AvailableCount);
    }

    public void SetVisibleCount(int new_vis_count)
    {
        // Clamped again because callers may pass any value; zero and negatives both show "0".
        new_vis_count = Mathf.Clamp(new_vis_count, 0, 99);
        string my_string = "0";
        if(new_vis_count > 0)
        {
            my_string = new_vis_count.ToString();
        }

        if (MySetupAmountTextElement)
        {
            MySetupAmountTextElement.text = my_string;
        }

        // Runs for whichever box updates its count, selected or not.
        if(CYEMainSetupPhaseController.Get())
            CYEMainSetupPhaseController.Get().UpdateChoosenNumber(new_vis_count);
    }
}
