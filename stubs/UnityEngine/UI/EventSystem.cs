// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection and whether the pointer is over UI (set by the host, false by default).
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
