// Stand-in for UnityEngine.UI.GraphicRaycaster: finds the raycast-target graphics under it whose rect holds the pointer (screen-space canvas: world units are pixels).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : UIBehaviour
	{
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Vector3[] corners = new Vector3[4];
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>())
			{
				if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null)
					continue;
				graphic.rectTransform.GetWorldCorners(corners);
				Vector2 p = eventData.position;
				if (p.x < Mathf.Min(corners[0].x, corners[2].x) || p.x > Mathf.Max(corners[0].x, corners[2].x)
					|| p.y < Mathf.Min(corners[0].y, corners[2].y) || p.y > Mathf.Max(corners[0].y, corners[2].y))
					continue;
				if (!PassesFilters(graphic.gameObject, p))
					continue;
				// Results carry only the gameObject and come in hierarchy order, unlike Unity,
				// which also fills depth, distance and module and sorts hits by depth, topmost
				// first.
				resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject });
			}
		}

		private static bool PassesFilters(GameObject go, Vector2 point)
		{
			foreach (Component component in go.GetComponents<Component>())
			{
				ICanvasRaycastFilter filter = component as ICanvasRaycastFilter;
				Behaviour behaviour = component as Behaviour;
				if (filter == null || (behaviour != null && !behaviour.enabled))
					continue;
				if (!filter.IsRaycastLocationValid(point, null))
					return false;
			}
			return true;
		}
	}
}
