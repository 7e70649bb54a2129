// Stand-in for the EOS C# SDK's Result code (plain: no native library; src/Epic only names the type).
namespace Epic.OnlineServices
{
    public enum Result
    {
    }
}
