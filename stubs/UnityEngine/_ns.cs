namespace UnityEngine { class __a{} }
namespace UnityEngine.UI { class __a{} }
namespace UnityEngine.EventSystems { class __a{} }
namespace UnityEngine.Assertions { class __a{} }
namespace UnityEngine.SceneManagement { class __a{} }
namespace UnityEngine.Analytics { class __a{} }
namespace UnityEngine.SocialPlatforms { class __a{} }
namespace UnityEngine.Rendering { class __a{} }
