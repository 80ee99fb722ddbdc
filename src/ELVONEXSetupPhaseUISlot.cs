/*
 * A category button in a setup slot's row. Clicking it opens CYEMainSetupPhaseController's choice
 * box for ItemsCategoryToShow, and every frame its pad navigation is switched off while the Button
 * isn't interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYESetupPhaseUISlot : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged to ShowChoiceBox.
    /// </summary>
    public string ItemsCategoryToShow = string.Empty;

    Button MyButton = null;

    void Awake()
    {
        MyButton = GetComponent<Button>();
    }
    
    public void OnClick()
    {
        CYEMainSetupPhaseController.Get().ShowChoiceBox(ItemsCategoryToShow);
    }

    void Update()
    {
        if(MyButton)
        {
            if(MyButton.interactable)
            {
                Navigation MyNavigation = MyButton.navigation;
                MyNavigation.mode = Navigation.Mode.Automatic;
                MyButton.navigation = MyNavigation;
            }
            else
            {
                Navigation MyNavigation = MyButton.navigation;
                MyNavigation.mode = Navigation.Mode.None;
                MyButton.navigation = MyNavigation;
            }
        }
    }
}
