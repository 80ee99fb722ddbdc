// Names its object after the text it shows (Prefix + text), so the host can click one of several same buttons by name,
// e.g. the squad count buttons "SendCount_5" of the people-to-send menu.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class HostNameByText : MonoBehaviour
	{
		public string Prefix = string.Empty;

		void LateUpdate()
		{
			Text text = GetComponentInChildren<Text>();
			if (text)
			{
				gameObject.name = Prefix + text.text;
			}
		}
	}
}
