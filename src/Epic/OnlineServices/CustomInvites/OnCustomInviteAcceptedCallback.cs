/*
 * Declares only the public invite-accepted callback; no Cdecl pointer delegate appears here.
 */
namespace Epic.OnlineServices.CustomInvites
{
	public delegate void OnCustomInviteAcceptedCallback(OnCustomInviteAcceptedCallbackInfo data);
}
