// Stand-in for UnityEngine.SceneManagement.Scene: name and build index of a loaded scene.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		readonly int m_BuildIndex;

		internal Scene(string name, int buildIndex)
		{
			m_Name = name;
			m_BuildIndex = buildIndex;
		}

		public string name
		{
			get { return m_Name; }
		}

		public int buildIndex
		{
			get { return m_BuildIndex; }
		}
	}
}
