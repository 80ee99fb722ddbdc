/*
 * Swaps an Image's sprite to NewSprite, remembering the replaced sprite in OldSprite and
 * optionally resizing to native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class CYESwapImageSprite : MonoBehaviour
{
	private Image MyImage;

	[HideInInspector]
	public Sprite OldSprite;
	public Sprite NewSprite;

	public bool UpdateNativeSize = true;

	void Awake()
	{
		MyImage = GetComponent<Image>();
		UpdateOldSprite();
	}

	public void UpdateOldSprite()
	{
		if (MyImage)
			OldSprite = MyImage.sprite;
	}

	public void SetNewSprite(Sprite newSprite)
	{
		NewSprite = newSprite;
	}

	public void SwapSprite()
	{
		if (MyImage)
		{
			// OldSprite changes only on a real change, so repeated swaps keep the earlier sprite.
			if (NewSprite != MyImage.sprite)
			{
				UpdateOldSprite();
			}
			MyImage.sprite = NewSprite;
			if (UpdateNativeSize && MyImage.sprite)
				MyImage.SetNativeSize();
		}
	}
}
