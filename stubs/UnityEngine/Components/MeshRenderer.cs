// Stand-in for UnityEngine.MeshRenderer: a renderer of a mesh; keeps what is set, draws nothing.
namespace UnityEngine
{
	public sealed class MeshRenderer : Renderer
	{
		public MeshRenderer()
		{
		}
	}
}
