// Stand-in for DarkTonic's Master Audio (namespace DarkTonic.MasterAudio). The game only imports the
// namespace (in two *_Old_ files) and calls nothing from it, so this is the bare component type.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
	}
}
