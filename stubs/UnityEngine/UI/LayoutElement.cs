// Stand-in for UnityEngine.UI.LayoutElement: layout settings kept as data; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private bool m_IgnoreLayout;

		public virtual bool ignoreLayout
		{
			get { return m_IgnoreLayout; }
			set { m_IgnoreLayout = value; }
		}
	}
}
