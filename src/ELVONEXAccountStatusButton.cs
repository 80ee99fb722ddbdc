/*
 * Shows the premium summary message when the button is clicked, activating its object only if one
 * exists and is inactive.
 */
using UnityEngine;

public class CYEAccountStatusButton : MonoBehaviour {

    CYEPremiumSummaryMessage PremiumSummaryMessage;

    public void OnPremiumButtonClick()
    {
        ShowPremiumSummaryMessage();
    }

    public void ShowPremiumSummaryMessage()
    {
        // The message is fetched again on every call.
        PremiumSummaryMessage = CYEPremiumSummaryMessage.Get();
        if (PremiumSummaryMessage && !PremiumSummaryMessage.gameObject.GetActive())
        {
            PremiumSummaryMessage.gameObject.SetActive(true);
        }
    }

}
