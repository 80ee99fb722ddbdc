using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of the almanach window (a category or a page): opens the entry named as its object.
/// </summary>
public class CYEAlmanachButton : MonoBehaviour
{
	public string TargetHintID
	{
		get { return gameObject.name; }
	}

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	public void OnClick()
	{
		if (CYEAlmanachUI.Get())
		{
			CYEAlmanachUI.Get().ShowAlmanach(TargetHintID);
		}
	}
}
