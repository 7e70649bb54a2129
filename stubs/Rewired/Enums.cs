// Stand-in for the Rewired input library's enumerations that the game's code names.
namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick,
        Custom
    }

    public enum ControllerElementType
    {
        Button
    }

    public enum AxisType
    {
        Normal
    }

    public enum Pole
    {
        Positive,
        Negative
    }

    /// <summary>The update loop in which input event delegates are called.</summary>
    public enum UpdateLoopType
    {
        Update
    }
}
