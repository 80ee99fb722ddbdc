// Stand-in for UnityEngine.UI.InputField: the typed text, set by the host; the field never takes keyboard focus here.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[SerializeField] private string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public bool isFocused
		{
			get { return false; }
		}
	}
}
