/*
 * Reports the signed-in Galaxy user's persona name as the account name, or a fixed placeholder
 * when nobody is signed in.
 */
using Photon.Pun;
using Photon.Realtime;
using Galaxy.Api;
using UnityEngine;

public static class AccountManager
{

    public static string AccountName
    {
        get
        {
            if (GalaxyInstance.User().SignedIn())
            {
                return GalaxyInstance.Friends().GetPersonaName();
            }
            return "Not Signed In";
        }
    }
}
