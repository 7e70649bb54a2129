/*
 * FXSurface variant that fetches its required PhotonView on Awake for networked use.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class NetworkedFXSurface : FXSurface
{
    [HideInInspector]
    public PhotonView PhotonView;

    protected virtual void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }
}
