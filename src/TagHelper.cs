/// <summary>
/// Holds tag names as constants so comparisons use one spelling per tag.
/// </summary>
public class TagHelper
{
    public const string SafeArea = "SafeArea";
    public const string ExcludeFromGrid = "ExcludeFromGrid";
    public const string Stairs = "Stairs";
    public const string Obstacle = "Obstacle";
    public const string EntityTag_Player = "Player";
}
