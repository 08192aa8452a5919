// Stand-in for the Unity engine: namespaces the scripts import but do not use; each needs one type.
namespace UnityEngine.Networking { public class UnityWebRequest { } }
namespace UnityEngine.Video { public class VideoPlayer { } }
namespace UnityEngine.UI.ProceduralImage { public class ProceduralImage { } }
