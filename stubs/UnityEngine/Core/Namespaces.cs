// Stand-in for UnityEngine (Unity engine, not on this machine): the small namespaces the game imports
// (UnityEngine.Profiling, .Assertions, .Pool, .Windows, .EventSystems, .UI).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int maxUsedMemory { get; set; }
    }
}

namespace UnityEngine.Assertions
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Pool
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Windows
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.UI
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour
    {
    }
}
