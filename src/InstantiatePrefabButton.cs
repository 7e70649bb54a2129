/*
 * On press, spawns a prefab as a sibling of a chosen root transform and can then destroy that
 * root, replacing one UI piece with another.
 */
using UnityEngine;

public class InstantiatePrefabButton : UIButton
{
    [UnityEngine.Header("Instantiate prefab")]
    [SerializeField]
    private GameObject _prefabToInstantiate;
    [SerializeField]
    private Transform _transformRoot;
    [SerializeField]
    private bool _destroyThis;

    public override void OnButtonPress()
    {
        if (!_prefabToInstantiate)
            return;

        Instantiate(_prefabToInstantiate, _transformRoot.parent);

        if (_destroyThis)
            Destroy(_transformRoot.gameObject);
    }
}
