// Stand-in for the Rewired input library's Rewired.Data namespace (plain: the stand-in loads no
// input data, so there are no actions, maps or layouts beyond the generated id constants).
namespace Rewired.Data
{
    /// <summary>The input data an InputManager holds; the stand-in has none to hold.</summary>
    public class UserData
    {
    }
}
