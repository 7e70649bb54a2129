// Stand-in for the EOS C# SDK's Auth callback infos (plain: no native library; src/Epic only names the types).
namespace Epic.OnlineServices.Auth
{
    public struct DeletePersistentAuthCallbackInfo
    {
    }

    public struct LoginStatusChangedCallbackInfo
    {
    }

    public struct QueryIdTokenCallbackInfo
    {
    }

    public struct LogoutCallbackInfo
    {
    }

    public struct VerifyIdTokenCallbackInfo
    {
    }

    public struct LoginCallbackInfo
    {
    }

    public struct LinkAccountCallbackInfo
    {
    }

    public struct VerifyUserAuthCallbackInfo
    {
    }
}
