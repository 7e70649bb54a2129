// Stand-in for the Unity engine's namespaces that src/ imports but takes no type from
// (UnityEngine.Assertions, UnityEngine.Assertions.Must, UnityEngine.Device, UnityEngine.SocialPlatforms).
// A namespace exists only through a type, so each holds one empty type of the engine's.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions
    {
    }
}

namespace UnityEngine.Device
{
    public static class SystemInfo
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}
