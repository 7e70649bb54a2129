/*
 * Wraps an Addressables AssetReference for a scene so it can be serialized. It reports whether the
 * reference exists and has a valid runtime key.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[System.Serializable]
public class SceneReference : ISerializationCallbackReceiver
{
    [SerializeField]
    private AssetReference sceneAssetReference;

    public AssetReference SceneAssetReference
    {
        get => sceneAssetReference;
        set => sceneAssetReference = value;
    }

    /// <summary>
    /// False when no reference is set or its runtime key is invalid.
    /// </summary>
    public bool IsValid => sceneAssetReference != null && sceneAssetReference.RuntimeKeyIsValid();

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
    }
    
    /// Constructors
	public SceneReference(){}

    /// <summary>
    /// Builds the reference from an asset GUID string.
    /// </summary>
    public SceneReference(string guid)
    {
        SceneAssetReference = new AssetReference(guid);
    }
}
