/*
 * Runs a paged premium-purchase dialog backed by the Soomla store. Get finds the instance under
 * whichever UI root exists, checking the main menu, then the story map, then the in-game UI; after
 * OnApplicationQuit it stops searching. Enabling the dialog starts the store's background billing
 * service, shows the first page and remembers the selected UI object. Disabling it stops the
 * service, re-enables the buttons and restores that selection. Start resolves localization and
 * rich-text presets for every Text on the pages once. The buy and restore handlers check the item
 * balance first and set the game state's TimeToNextCheckPremium to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random=UnityEngine.Random;
using Soomla.Store;

public class CYEPremiumSummaryMessage : MonoBehaviour {

    public Button RestoreButton;
    public GameObject RestoreButtonSeparator;
    public Button BuyButton;
    public Button NoButton;
    public Button NextPageButton;

    public List<GameObject> Pages = new List<GameObject>();

    /// <summary>
    /// -1 means no page is shown; ShowNextPage raises it to 0.
    /// </summary>
    int CurrentPage = -1;

    /// <summary>
    /// Static, so all instances share it; it holds the object that was selected before the dialog
    /// opened.
    /// </summary>
    static UnityEngine.GameObject LastSelectedObject;
    bool RevertLastSelectionAfterGone = true;

    static CYEPremiumSummaryMessage m_Instance;
    /// <summary>
    /// Set to false on application quit so Get stops searching during shutdown; OnDestroy, Awake
    /// and ResetInstance set it back to true.
    /// </summary>
    public static bool CanFindInstance = true;
    public static bool WasQuit;

    public static CYEPremiumSummaryMessage Get()
    {
        if (!WasQuit)
        {
	        if (CanFindInstance && !m_Instance)
	        {
		        if (CYEMainMenuUI.Get())
		        {
			        // Includes inactive children, so a hidden dialog is still found; the first
			        // match is used.
			        CYEPremiumSummaryMessage[] list = CYEMainMenuUI.Get().GetComponentsInChildren<CYEPremiumSummaryMessage>(true);
			        if (list != null && list.Length > 0)
					{
						m_Instance = list[0];
					}
		        }
				else if (CYEStoryMapUI.Get())
				{
					CYEPremiumSummaryMessage[] list = CYEStoryMapUI.Get().GetComponentsInChildren<CYEPremiumSummaryMessage>(true);
			        if (list != null && list.Length > 0)
					{
						m_Instance = list[0];
					}
				}
				else if (CYEIngameUI.Get())
				{
					CYEPremiumSummaryMessage[] list = CYEIngameUI.Get().GetComponentsInChildren<CYEPremiumSummaryMessage>(true);
			        if (list != null && list.Length > 0)
					{
						m_Instance = list[0];
					}
				}
	        }
        }
        return m_Instance;
    }

    public static void ResetInstance()
    {
        m_Instance = null;
        CanFindInstance = true;
    }

    void OnDestroy()
    {
        CanFindInstance = true;
    }

    void OnApplicationQuit()
    {
	    CanFindInstance = false;
        WasQuit = true;
        m_Instance = null;
    }

	void Awake()
	{
		m_Instance = this;
        CanFindInstance = true;

		// The restore button and its separator are hidden on every platform except iPhone.
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			if (RestoreButton) RestoreButton.gameObject.SetActive(false);
			if (RestoreButtonSeparator) RestoreButtonSeparator.SetActive(false);
		}
	}

	void Start()
	{
		foreach (GameObject page in Pages)
		{
			if (page)
			{
				Text[] objects = page.GetComponentsInChildren<Text>(true);
				foreach (Text item in objects)
				{
					if (item)
					{
						// Starts from the text set in the editor, which is used when there is no
						// enabled Localize component.
						string NeededString = item.text;
						I2.Loc.Localize LItem = item.GetComponent<I2.Loc.Localize>();
						if (LItem)
						{
							if (LItem.enabled == true)
							{
								NeededString = I2.Loc.ScriptLocalization.Get(LItem.Term);
								// Disabled once its term has been resolved here; the resolved
								// string is written below.
								LItem.enabled = false;
							}
						}

						// An empty result leaves the existing text in place.
						if (NeededString.Length > 0) item.text = NeededString;

						// Replaces preset codes with rich-text markup in the localized string.
						NeededString = CYEMainConfig.Get().GraphicsSettings.RichTextPresets.ReplaceInText(NeededString);

						if (NeededString.Length > 0) item.text = NeededString;
					}
				}
			}
		}
	}

	void OnEnable()
    {
		if (CYEPlatformController.Get() && CYEPlatformController.Get().SoomlaEnabled)
		{
			// The background billing service runs only while the dialog is enabled; OnDisable
			// stops it.
			if (SoomlaStore.Initialized) SoomlaStore.StartIabServiceInBg();
			else Debug.LogError("Store is not Initialized!");
		}

        CurrentPage = -1;
        ShowNextPage(); // Включаем пером страницу с описанием

        // Saved so that OnDisable can return focus to it.
        if (EventSystem.current) LastSelectedObject = EventSystem.current.currentSelectedGameObject;

    }

    void OnDisable()
    {
		if (CYEPlatformController.Get() && CYEPlatformController.Get().SoomlaEnabled)
		{
			if (SoomlaStore.Initialized) SoomlaStore.StopIabServiceInBg();
			else Debug.LogError("Store is not Initialized!");
		}

		// Buttons disabled during this showing because the item was already owned are re-enabled
		// for the next one.
		if (BuyButton) BuyButton.interactable = true;
		if (RestoreButton) RestoreButton.interactable = true;
        CurrentPage = -1;
        // Focus is restored only if the saved object is still active in the hierarchy.
        if (RevertLastSelectionAfterGone && LastSelectedObject && LastSelectedObject.activeInHierarchy && EventSystem.current) EventSystem.current.SetSelectedGameObject(LastSelectedObject);

    }

    public void OnBuyButtonClick()
    {
	    if (CYEPlatformController.Get() && CYEPlatformController.Get().SoomlaEnabled)
		{
			if (SoomlaStore.Initialized == true)
			{
				// A positive balance means the item is already owned, so the purchase is skipped
				// and the button disabled.
				int Balance = StoreInventory.GetItemBalance("premium_status_ID");
				if (Balance > 0)
				{
					Debug.Log("Premium account was already buyed.");
					if (BuyButton) BuyButton.interactable = false;
				}
				else
				{
					StoreInventory.BuyItem("premium_status_ID", "Thank You!");
					CYEGameStateController.Get().TimeToNextCheckPremium = 0f;
				}

			}
			else
			{
				Debug.LogError("Store is not Initialized!");
		    }
		}
    }

	public void OnRestoreButtonClick()
    {
		if (CYEPlatformController.Get() && CYEPlatformController.Get().SoomlaEnabled)
		{
			if (SoomlaStore.Initialized)
			{
				int Balance = StoreInventory.GetItemBalance("premium_status_ID");
				if (Balance > 0)
				{
					Debug.Log("Premium account was already buyed.");
					if (RestoreButton) RestoreButton.interactable = false;
				}
				// The restore still runs when the item is owned; in that case only the button is
				// disabled.
				SoomlaStore.RestoreTransactions();
	            CYEGameStateController.Get().TimeToNextCheckPremium = 0f;
			}
			else
			{
				Debug.LogError("Store is not Initialized!");
		    }
		}
    }

    public void ShowNextPage()
    {
        ++CurrentPage;
        // Clamping keeps the last page shown when the player presses Next on it; with three pages,
        // index 2 stays 2.
        CurrentPage = Mathf.Clamp(CurrentPage, 0, Pages.Count - 1);

        foreach (var page in Pages)
        {
            if (page) page.SetActive(false);
        }

        if (Pages.Count > 0)
        {
            if (Pages[CurrentPage]) Pages[CurrentPage].SetActive(true);
        }

        // Next is disabled on the last page.
        NextPageButton.interactable = CurrentPage < (Pages.Count - 1);
    }

    public void ShowPrevPage()
    {
        --CurrentPage;
        // Going back from page 0 stays on page 0.
        CurrentPage = Mathf.Clamp(CurrentPage, 0, Pages.Count - 1);

        foreach (var page in Pages)
        {
            if (page) page.SetActive(false);
        }

        if (Pages.Count > 0)
        {
            if (Pages[CurrentPage]) Pages[CurrentPage].SetActive(true);
        }

        NextPageButton.interactable = CurrentPage < (Pages.Count - 1);
    }

}
