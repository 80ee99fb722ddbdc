// Stand-in for Unity Standard Assets' UnityStandardAssets.ImageEffects.PostEffectsBase, the base of the
// camera image effects. A plain holder: the game only switches the effects on and off (enabled);
// nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
	}
}
