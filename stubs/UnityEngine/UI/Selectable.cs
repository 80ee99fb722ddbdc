// Stand-in for UnityEngine.UI.Selectable: an interactable UI element with navigation, colours and sprite states; keeps the list of enabled selectables.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		private static readonly List<Selectable> s_List = new List<Selectable>();

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private SpriteState m_SpriteState;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		public static List<Selectable> allSelectables
		{
			get { return s_List; }
		}

		public Navigation navigation
		{
			get { return m_Navigation; }
			set { m_Navigation = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public SpriteState spriteState
		{
			get { return m_SpriteState; }
			set { m_SpriteState = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			// Only stores the flag in this stub, whereas Unity's setter also deselects this object
			// if it is selected and refreshes its transition state.
			set { m_Interactable = value; }
		}

		// Unset, the graphic is the one on the same object, as Unity picks it when the component is added.
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null)
					m_TargetGraphic = GetComponent<Graphic>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		public Animator animator
		{
			get { return GetComponent<Animator>(); }
		}

		public virtual bool IsInteractable()
		{
			// Ignores parent CanvasGroups, unlike Unity, which also returns false when an
			// enclosing canvas group disallows interaction.
			return m_Interactable;
		}

		// The enabled, interactable selectable with navigation nearest in that direction, as Unity scores it (how far
		// along the direction over the squared distance), from this one's position; null when none lies that way.
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Selectable best = null;
			float bestScore = float.NegativeInfinity;
			foreach (Selectable sel in s_List)
			{
				if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
					continue;
				// Measures between transform pivots in this stub; Unity measures from the point on
				// this rect's edge facing dir to the other selectable's rect centre.
				Vector3 to = sel.transform.position - transform.position;
				float along = Vector3.Dot(dir, to);
				if (along <= 0f)
					continue;
				float score = along / to.sqrMagnitude;
				if (score > bestScore)
				{
					bestScore = score;
					best = sel;
				}
			}
			return best;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_List.Contains(this))
				s_List.Add(this);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			base.OnDisable();
		}
	}

	public struct Navigation
	{
		public enum Mode
		{
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode;

		public static Navigation defaultNavigation
		{
			get { return new Navigation { mode = Mode.Automatic }; }
		}
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}
}
