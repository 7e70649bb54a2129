// Stand-in for the Rewired input library's Rewired.Data namespace: src imports it but uses none of
// its types, so it holds only this empty internal class, which makes the namespace exist.
namespace Rewired.Data
{
    internal static class DataNamespace
    {
    }
}
