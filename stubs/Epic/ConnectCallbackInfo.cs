// Stand-in for the EOS C# SDK's Connect callback infos (plain: no native library; src/Epic only names the types).
namespace Epic.OnlineServices.Connect
{
    public struct QueryProductUserIdMappingsCallbackInfo
    {
    }

    public struct LoginStatusChangedCallbackInfo
    {
    }

    public struct DeleteDeviceIdCallbackInfo
    {
    }

    public struct CreateUserCallbackInfo
    {
    }

    public struct TransferDeviceIdAccountCallbackInfo
    {
    }

    public struct UnlinkAccountCallbackInfo
    {
    }

    public struct VerifyIdTokenCallbackInfo
    {
    }

    public struct AuthExpirationCallbackInfo
    {
    }

    public struct LoginCallbackInfo
    {
    }

    public struct QueryExternalAccountMappingsCallbackInfo
    {
    }

    public struct LinkAccountCallbackInfo
    {
    }

    public struct CreateDeviceIdCallbackInfo
    {
    }
}
