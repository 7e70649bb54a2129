// Stand-in for the Addressables library's IResourceLocation (where a located asset is found).
namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
    }
}
