// Names its object after the text it shows (Prefix + text of its child Text, or of the child Text named TextName),
// so the host can click one of several same buttons by name: the squad count buttons "SendCount_5" of the
// people-to-send menu, the inventory bar's item buttons "Item_Landmine".
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class HostNameByText : MonoBehaviour
	{
		public string Prefix = string.Empty;
		public string TextName = string.Empty;

		void LateUpdate()
		{
			foreach (Text text in GetComponentsInChildren<Text>(true))
			{
				if (TextName.Length == 0 || text.name == TextName)
				{
					gameObject.name = Prefix + text.text;
					return;
				}
			}
		}
	}
}
