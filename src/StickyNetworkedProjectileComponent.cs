/*
 * Latches onto its first valid impact, saving that layer and surface, and parents itself to the
 * hit entity on every client. When destroyed it explodes once by raising OnImpact with the saved
 * data.
 */
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class StickyNetworkedProjectileComponent : NetworkedProjectileComponent
{
    protected int _savedLayer = -1;
    protected FXSurfaceType _savedSurface;

    protected bool _exploded = false;

    public override void DoOnImpact(HealthComponentProxy hitProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, int hitLayer, FXSurface FXLayer)
    {
        // Water is ignored, and once a layer above 0 is saved, later impacts are ignored too.
        if(_savedLayer > 0 || hitLayer == PhysicsDefines.WaterLayer)
        {
            return;
        }

        _savedLayer = hitLayer;
        // Falls back to Default when the hit has no FXSurface.
        _savedSurface = FXLayer ? FXLayer.SurfaceType : FXSurfaceType.Default;

        PhotonView.RPC("RPCStartSticking", RpcTarget.All, impactPos, hitProxy?.HealthComponent.CoreEntity);
    }

    public override void DestroyProjectile()
    {
        base.DestroyProjectile();
        if(!_exploded)
        {
            DoExplosion();
        }
    }

    [PunRPC]
    protected void RPCStartSticking(Vector2 pos, CoreEntity hitEntity)
    {
        if(hitEntity != null)
        {
            transform.SetParent(hitEntity.transform);
        }
    }

    protected void DoExplosion()
    {
        // Set first so DestroyProjectile won't explode again; the impact is raised with no proxy
        // and -transform.right as the normal.
        _exploded = true;
        _onHitEffect?.SpawnFX(transform.position, transform.rotation);
        OnImpact?.Invoke(null, this, transform.position, -transform.right, _savedSurface, _savedLayer);

        base.DestroyProjectile();
    }
}
