// Stand-in for the EOS C# SDK's custom invite callback info (plain: no native library; src/Epic only names the type).
namespace Epic.OnlineServices.CustomInvites
{
    public struct OnCustomInviteAcceptedCallbackInfo
    {
    }
}
