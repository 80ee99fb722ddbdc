// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection, whether the pointer is over UI (set by the host, false by default),
// and the keyboard part of Unity's standalone input module.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		private GameObject m_CurrentSelected;
		private bool m_SelectionGuard;

		// The host sets this when the pointer is over a UI element.
		public bool pointerOverGameObject;

		public static EventSystem current
		{
			get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
			set
			{
				s_Systems.Remove(value);
				if (value != null)
					s_Systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public bool alreadySelecting
		{
			get { return m_SelectionGuard; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (m_SelectionGuard || selected == m_CurrentSelected)
				return;
			m_SelectionGuard = true;
			m_CurrentSelected = selected;
			m_SelectionGuard = false;
		}

		public bool IsPointerOverGameObject()
		{
			return pointerOverGameObject;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return pointerOverGameObject;
		}

		// The standalone input module's keyboard part: an arrow key moves the selection to the next selectable in that
		// direction (Selectable.FindSelectable, as its navigation mode allows), Enter or Space submits the selected object.
		protected virtual void Update()
		{
			if (current != this || m_CurrentSelected == null || !m_CurrentSelected.activeInHierarchy)
				return;
			Vector3 dir = Input.GetKeyDown(KeyCode.LeftArrow) ? Vector3.left : Input.GetKeyDown(KeyCode.RightArrow) ? Vector3.right
				: Input.GetKeyDown(KeyCode.UpArrow) ? Vector3.up : Input.GetKeyDown(KeyCode.DownArrow) ? Vector3.down : Vector3.zero;
			UI.Selectable selected = m_CurrentSelected.GetComponent<UI.Selectable>();
			if (dir != Vector3.zero && selected != null && ((int)selected.navigation.mode & (dir.x != 0f ? 1 : 2)) != 0)
			{
				UI.Selectable next = selected.FindSelectable(dir);
				if (next != null)
					next.Select();
			}
			else if (dir == Vector3.zero && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space)))
				ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.submitHandler);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_Systems.Contains(this))
				s_Systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_Systems.Remove(this);
			base.OnDisable();
		}
	}
}
