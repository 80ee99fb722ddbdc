using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Water of the world (component on the world object): keeps the texture the reflections are rendered into, sized to
/// the screen by TextureScale, the scale between screen pixels and that texture, and the sprites reflected in water.
/// </summary>
public class CYEWaterRender : MonoBehaviour
{
	private static CYEWaterRender Instance;

	public bool RenderToTexture = true;
	public float TextureScale = 0.5f;

	[HideInInspector]
	public Texture2D RenderTargetTexture;
	[HideInInspector]
	public Vector2 ScaleMult = Vector2.one;

	private Dictionary<SpriteRenderer, CYESpriteSorter> SpritesToMirror = new Dictionary<SpriteRenderer, CYESpriteSorter>();

	// The water of the current world, while it is enabled.
	public static CYEWaterRender Get()
	{
		return Instance;
	}

	void OnEnable()
	{
		Instance = this;
		ReBuildTextureTarget();
	}

	void OnDisable()
	{
		// Cleared only if it still points to this object, so a newer water enabled in the meantime
		// keeps the slot.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (RenderTargetTexture)
		{
			Destroy(RenderTargetTexture);
			RenderTargetTexture = null;
		}
	}

	/// <summary>
	/// Makes the target texture match the screen size again (after a resize) and updates ScaleMult.
	/// </summary>
	public void ReBuildTextureTarget()
	{
		// Max(1, …) keeps the texture at least 1x1 even with a tiny TextureScale or a zero screen
		// size.
		int width = Mathf.Max(1, Mathf.RoundToInt(Screen.width * TextureScale));
		int height = Mathf.Max(1, Mathf.RoundToInt(Screen.height * TextureScale));

		if (RenderToTexture)
		{
			if (!RenderTargetTexture || RenderTargetTexture.width != width || RenderTargetTexture.height != height)
			{
				if (RenderTargetTexture)
				{
					Destroy(RenderTargetTexture);
				}
				RenderTargetTexture = new Texture2D(width, height);
			}
		}

		// ScaleMult uses the rounded texture size, not TextureScale itself. A 1919-pixel-wide
		// screen at 0.5 gives a 960-pixel texture and a factor of about 0.5003.
		ScaleMult = new Vector2((float)width / Mathf.Max(1, Screen.width), (float)height / Mathf.Max(1, Screen.height));
	}

	public void AddSpriteToMirror(SpriteRenderer sprite, CYESpriteSorter sorter)
	{
		if (sprite)
		{
			SpritesToMirror[sprite] = sorter;
		}
	}

	public void RemoveSpriteToMirror(SpriteRenderer sprite)
	{
		// ReferenceEquals is used instead of Unity's null test, so an already destroyed sprite can
		// still be removed from the dictionary.
		if (!ReferenceEquals(sprite, null))
		{
			SpritesToMirror.Remove(sprite);
		}
	}
}
