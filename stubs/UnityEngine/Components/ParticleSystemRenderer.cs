// Stand-in for UnityEngine.ParticleSystemRenderer: the renderer of a ParticleSystem; draws nothing.
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderer()
		{
		}
	}
}
