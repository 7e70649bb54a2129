// Stand-in for the EOS C# SDK's ProductUserId handle (plain: no native library; src/Epic only names the type).
namespace Epic.OnlineServices
{
    public sealed class ProductUserId
    {
    }
}
