// Stand-in for UnityEngine.RectTransform: a Transform with anchors, pivot and size; its rect and anchored position are computed from them and the parent's rect.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		// Changing anchors or pivot keeps the anchored position, as in Unity.
		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set
			{
				Vector2 pos = anchoredPosition;
				m_AnchorMin = value;
				anchoredPosition = pos;
			}
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set
			{
				Vector2 pos = anchoredPosition;
				m_AnchorMax = value;
				anchoredPosition = pos;
			}
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set
			{
				Vector2 pos = anchoredPosition;
				m_Pivot = value;
				anchoredPosition = pos;
			}
		}

		// The pivot's position relative to the anchor reference point (the anchors interpolated by the pivot).
		public Vector2 anchoredPosition
		{
			get
			{
				// Only localPosition is stored, so resizing the parent shifts the anchored
				// position in this stub, whereas Unity keeps the anchored position and moves the
				// child.
				Vector3 local = localPosition;
				return new Vector2(local.x, local.y) - AnchorReference();
			}
			set
			{
				Vector2 reference = AnchorReference();
				localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		// The rectangle in local space, around the pivot.
		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentSize());
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Vector2 delta = m_SizeDelta;
			delta[i] = size - ParentSize()[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = delta;
		}

		// Bottom-left, top-left, top-right, bottom-right corners in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			// A null or short array is ignored silently in this stub; Unity logs an error for it.
			if (fourCornersArray == null || fourCornersArray.Length < 4)
				return;
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		private Vector2 ParentSize()
		{
			RectTransform parentRect = parent as RectTransform;
			return parentRect != null ? parentRect.rect.size : Vector2.zero;
		}

		private Vector2 AnchorReference()
		{
			RectTransform parentRect = parent as RectTransform;
			if (parentRect == null)
				return Vector2.zero;
			Rect r = parentRect.rect;
			return r.min + Vector2.Scale(m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot), r.size);
		}
	}
}
