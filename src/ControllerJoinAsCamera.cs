using Rewired;
using UnityEngine.SceneManagement;

/// <summary>
/// Hot-join manager that ignores controllers not yet assigned to a player.
/// </summary>
public class ControllerJoinAsCamera : LocalHotjoinManager
{
    public override void ListenToNonPlayerController(InputActionEventData data)
    {
        // does nothing meaning it will not listen if other players on the same scren using gamepad
    }
}
