// Stand-in for UnityEngine.ICanvasRaycastFilter: lets a component refuse UI raycast hits at a screen point.
namespace UnityEngine
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}
