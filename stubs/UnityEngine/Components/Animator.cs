// Stand-in for UnityEngine.Animator: keeps the controller, parameters and the state asked for; animates nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which warns and changes nothing when the controller has no parameter of that
	/// name, Set calls here store any id, and reads of an unknown id give 0 or false.
	/// </summary>
	public class Animator : Behaviour
	{
		private RuntimeAnimatorController m_Controller;
		private float m_Speed = 1f;
		private AnimatorUpdateMode m_UpdateMode;
		// Parameters in a list of plain entries, so that Instantiate gives the copy its own values.
		private List<Parameter> m_Parameters = new List<Parameter>();
		private string m_StateName = "";
		private float m_StateStartTime;
		private float m_StateExtraTime;

		public Animator()
		{
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		public float speed { get { return m_Speed; } set { m_Speed = value; } }

		public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

		// Playback mode replays a recording; nothing is recorded here.
		public void StartPlayback()
		{
		}

		public bool isInitialized { get { return isActiveAndEnabled && m_Controller != null; } }

		// Unity's hash of a name (CRC-32 of its UTF-8 bytes).
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		private struct Parameter
		{
			public int Id;
			public float Float;
			public int Int;
			public bool Bool;
		}

		private Parameter GetParameter(int id)
		{
			foreach (Parameter p in m_Parameters)
			{
				if (p.Id == id) return p;
			}
			Parameter none = new Parameter();
			none.Id = id;
			return none;
		}

		private void SetParameter(Parameter value)
		{
			for (int i = 0; i < m_Parameters.Count; i++)
			{
				if (m_Parameters[i].Id == value.Id)
				{
					m_Parameters[i] = value;
					return;
				}
			}
			m_Parameters.Add(value);
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value)
		{
			Parameter p = GetParameter(id);
			p.Float = value;
			SetParameter(p);
		}
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return GetParameter(id).Float; }

		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value)
		{
			Parameter p = GetParameter(id);
			p.Int = value;
			SetParameter(p);
		}
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return GetParameter(id).Int; }

		// Bools and triggers share the flag, as in Unity.
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value)
		{
			Parameter p = GetParameter(id);
			p.Bool = value;
			SetParameter(p);
		}
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return GetParameter(id).Bool; }

		public void SetTrigger(string name) { SetBool(StringToHash(name), true); }
		public void SetTrigger(int id) { SetBool(id, true); }
		public void ResetTrigger(string name) { SetBool(StringToHash(name), false); }
		public void ResetTrigger(int id) { SetBool(id, false); }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

		/// <summary>
		/// The layer is ignored and, unlike Unity, no state name is checked. The state's length
		/// comes from the controller clip named like the part after the last dot, else 1 second, so
		/// normalizedTime 0.5 on a 2 s clip starts 1 s in.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime)
		{
			m_StateName = stateName ?? "";
			int dot = m_StateName.LastIndexOf('.');
			if (dot >= 0) m_StateName = m_StateName.Substring(dot + 1);
			m_StateStartTime = Time.time;
			float len = StateLength();
			m_StateExtraTime = float.IsNaN(normalizedTime) || float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * len;
		}

		public void Update(float deltaTime)
		{
			m_StateExtraTime += deltaTime * m_Speed;
		}

		private AnimationClip StateClip()
		{
			if (m_Controller == null) return null;
			foreach (AnimationClip c in m_Controller.animationClips)
			{
				if (c != null && c.name == m_StateName) return c;
			}
			return null;
		}

		private float StateLength()
		{
			AnimationClip clip = StateClip();
			return clip != null && clip.length > 0f ? clip.length : 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			float len = StateLength();
			info.m_Name = StringToHash(m_StateName);
			info.m_FullPath = StringToHash("Base Layer." + m_StateName);
			info.m_Length = len;
			info.m_Speed = m_Speed;
			info.m_NormalizedTime = ((Time.time - m_StateStartTime) * m_Speed + m_StateExtraTime) / len;
			return info;
		}
	}
}
