// Stand-in for PlayMaker's ecosystem selection enums (HutongGames.PlayMaker.Ecosystem.Utils) that the
// game's Owner and MainCameraTarget use.
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
    public enum CameraSelectionOptions
    {
        MainCamera
    }

    public enum OwnerSelectionOptions
    {
    }
}
