// Stand-in only (not an engine type): prefab assets. There are no asset files, so the start program and tests
// build a prefab in code: PrefabStandIn.Create gives a GameObject that is an asset outside the scene, as a prefab
// is. It and every GameObject under it keep activeSelf but are not live: no Awake/OnEnable/Start/Update, no
// coroutines, not found by Find/FindObjectOfType, not destroyed by scene loads (EngineLoop.Reset destroys them).
// Object.Instantiate of a prefab, or of one of its components, gives a live copy.
namespace UnityEngine
{
    public static class PrefabStandIn
    {
        public static GameObject Create(string name)
        {
            GameObject go = new GameObject(name);
            go.prefabAsset = true;
            return go;
        }
    }
}
