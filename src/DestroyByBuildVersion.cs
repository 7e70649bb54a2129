/*
 * Destroys its GameObject when AbstractByBuildVersion reports a disabled build version.
 */
using UnityEngine;

public class DestroyByBuildVersion : AbstractByBuildVersion
{
    protected override void HandleDisabledBuildVersion()
    {
        Destroy(gameObject);
    }
}
