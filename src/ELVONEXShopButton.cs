/*
 * A shop entry button whose GameObject name becomes TargetItemID in Start. Clicking it opens
 * CYEShopUI on that ID, and OnHoverObject shows only while this button is the EventSystem's
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CYEShopButton : MonoBehaviour
{
    [HideInInspector]
    public string TargetItemID;

    Button MyButton;

    public GameObject OnHoverObject = null;

    void Awake()
    {
        MyButton = GetComponent<Button>();
    }

    void Start()
    {
        TargetItemID = gameObject.name;
    }
    
    void Update()
    {
        if(MyButton && OnHoverObject)
        {
            GameObject current_selection = EventSystem.current.currentSelectedGameObject;
            OnHoverObject.SetActive(current_selection == gameObject);
        }
    }

    public void OnClick()
    {
        if(CYEShopUI.Get())
        {
            CYEShopUI.Get().ShowShop(TargetItemID);
        }
    }
}
