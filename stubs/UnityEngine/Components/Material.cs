// Stand-in for UnityEngine.Material: a shader and the property values set on it; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Shader m_Shader;

		// Property values in a list of entries, so that Instantiate gives a copy its own values.
		private List<Property> m_Properties = new List<Property>();

		private struct Property
		{
			public int Id;
			public object Value;
		}

		private Material()
		{
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Properties = new List<Property>(source.m_Properties);
			name = source.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		private int IndexOf(int nameID)
		{
			for (int i = 0; i < m_Properties.Count; i++)
			{
				if (m_Properties[i].Id == nameID) return i;
			}
			return -1;
		}

		private object Get(int nameID)
		{
			int i = IndexOf(nameID);
			return i >= 0 ? m_Properties[i].Value : null;
		}

		private void Set(int nameID, object value)
		{
			Property p = new Property();
			p.Id = nameID;
			p.Value = value;
			int i = IndexOf(nameID);
			if (i >= 0) m_Properties[i] = p;
			else m_Properties.Add(p);
		}

		/// <summary>
		/// Unlike Unity, where this asks the shader, a property counts only once a value has been
		/// set on this material, so an unset _Color gives false.
		/// </summary>
		public bool HasProperty(string name) { return IndexOf(Shader.PropertyToID(name)) >= 0; }
		public bool HasProperty(int nameID) { return IndexOf(nameID) >= 0; }

		public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { Set(nameID, value); }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID)
		{
			object v = Get(nameID);
			return v is float ? (float)v : 0f;
		}

		// Unity keeps ints as floats.
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public int GetInt(int nameID) { return (int)GetFloat(nameID); }

		public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { Set(nameID, value); }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID)
		{
			object v = Get(nameID);
			if (v is Color) return (Color)v;
			if (v is Vector4) return (Vector4)v;
			return nameID == Shader.PropertyToID("_Color") ? Color.white : Color.clear;
		}

		public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID)
		{
			object v = Get(nameID);
			if (v is Vector4) return (Vector4)v;
			if (v is Color) return (Color)v;
			return Vector4.zero;
		}

		public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { Set(nameID, value); }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { return Get(nameID) as Texture; }
	}
}
