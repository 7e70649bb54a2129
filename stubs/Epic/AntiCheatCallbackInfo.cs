// Stand-in for the EOS C# SDK's anti-cheat callback infos (plain: no native library; src/Epic only names the types).
namespace Epic.OnlineServices.AntiCheatCommon
{
    public struct OnMessageToClientCallbackInfo
    {
    }

    public struct OnClientAuthStatusChangedCallbackInfo
    {
    }

    public struct OnClientActionRequiredCallbackInfo
    {
    }
}

namespace Epic.OnlineServices.AntiCheatClient
{
    public struct OnMessageToServerCallbackInfo
    {
    }
}
