/// <summary>
/// Fixed list of teams to avoid allocating a new enum value array on each call.
/// </summary>
public class EnumValueCollections
{
    /// <summary>
    /// All entity teams. Cache this instead of calling ZENMEREN.Enums.GetValuesFromEnum<EntityTeam>() all the time
    /// </summary>
    public static readonly EntityTeam[] ENTITY_TEAMS = new EntityTeam[]
    {
        EntityTeam.ET_TEAM_0_Environment, 
        EntityTeam.ET_TEAM_1_Players,
        EntityTeam.ET_TEAM_2_Enemies,
        EntityTeam.ET_TEAM_3,
        EntityTeam.ET_TEAM_4
    };
}
