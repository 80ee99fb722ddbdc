using UnityEngine;

public class ELVONEXAccountStatusButton : MonoBehaviour {

    ELVONEXPremiumSummaryMessage PremiumSummaryMessage;

    public void OnPremiumButtonClick()
    {
        ShowPremiumSummaryMessage();
    }

    public void ShowPremiumSummaryMessage()
    {
        PremiumSummaryMessage = ELVONEXPremiumSummaryMessage.Get();
        if (PremiumSummaryMessage && !PremiumSummaryMessage.gameObject.GetActive())
        {
            PremiumSummaryMessage.gameObject.SetActive(true);
        }
    }

}
