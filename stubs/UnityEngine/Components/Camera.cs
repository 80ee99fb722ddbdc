// Stand-in for UnityEngine.Camera and CameraClearFlags: screen/viewport/world conversions computed for real
// from the camera's transform (orthographic, or perspective from fieldOfView); renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public sealed class Camera : Behaviour
	{
		// Every camera made, in order; destroyed ones are dropped when met.
		private static readonly List<Camera> s_Cameras = new List<Camera>();

		// The scenes of this game are 2D, so a camera starts orthographic.
		private bool m_Orthographic = true;
		private float m_OrthographicSize = 5f;
		private float m_FieldOfView = 60f;
		private float m_NearClipPlane = 0.3f;
		private float m_FarClipPlane = 1000f;
		private float m_Aspect;
		private bool m_AspectSet;
		private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		private int m_CullingMask = -1;
		private float m_Depth;
		private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

		public Camera()
		{
			s_Cameras.Add(this);
		}

		// Enabled cameras on active scene objects (not prefab templates).
		private static List<Camera> Enabled()
		{
			List<Camera> list = new List<Camera>();
			for (int i = 0; i < s_Cameras.Count; i++)
			{
				Camera c = s_Cameras[i];
				if (c == null)
				{
					s_Cameras.RemoveAt(i);
					i--;
					continue;
				}
				if (c.isActiveAndEnabled && !c.gameObject.m_IsAsset) list.Add(c);
			}
			return list;
		}

		// The enabled camera tagged "MainCamera", else the first enabled camera.
		public static Camera main
		{
			get
			{
				List<Camera> enabled = Enabled();
				foreach (Camera c in enabled)
				{
					if (c.CompareTag("MainCamera")) return c;
				}
				// Unlike Unity, whose Camera.main is null when no enabled camera is tagged
				// MainCamera, this falls back to the first enabled camera in creation order.
				return enabled.Count > 0 ? enabled[0] : null;
			}
		}

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

		// Width over height of the pixel rect unless set.
		public float aspect
		{
			get
			{
				if (m_AspectSet) return m_Aspect;
				int h = pixelHeight;
				return h > 0 ? (float)pixelWidth / h : 1f;
			}
			set
			{
				m_Aspect = value;
				m_AspectSet = true;
			}
		}

		public void ResetAspect()
		{
			m_AspectSet = false;
		}

		// Normalized viewport rect on the screen.
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

		public Rect pixelRect
		{
			get
			{
				float w = Screen.width, h = Screen.height;
				return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
			}
			set
			{
				float w = Screen.width, h = Screen.height;
				m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		// Half the visible height at the given distance in front of the camera.
		private float HalfHeightAt(float distance)
		{
			if (m_Orthographic) return m_OrthographicSize;
			return distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfH = HalfHeightAt(local.z);
			float halfW = halfH * aspect;
			if (halfH == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (2f * halfW) + 0.5f, local.y / (2f * halfH) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float halfH = HalfHeightAt(position.z);
			float halfW = halfH * aspect;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return t.position + t.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float w = r.width != 0f ? r.width : 1f;
			float h = r.height != 0f ? r.height : 1f;
			return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Transform t = transform;
			if (m_Orthographic)
			{
				Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
				return new Ray(origin, t.rotation * Vector3.forward);
			}
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			return new Ray(near, near - t.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}
