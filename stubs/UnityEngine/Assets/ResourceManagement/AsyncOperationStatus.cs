// Stand-in for the Addressables library's AsyncOperationStatus (state of a load handle).
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
