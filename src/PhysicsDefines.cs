/*
 * Centralises the project's physics layer names and builds the layer indices and bitmasks the rest
 * of the code uses for 2D physics queries. Fixed layers are exposed as properties. Team-specific
 * layers, including body, projectile and melee layers, are picked by mapping an EntityTeam to a
 * layer name, then resolving that name with LayerMask.NameToLayer. The "OnlyMask" members give a
 * single-bit mask for one layer. The "CollisionMask" members ask Physics2D which layers that layer
 * collides with in the project's collision matrix. Nothing is cached: every call resolves the
 * names again.
 */
using UnityEngine;
using Photon.Pun;

public class PhysicsDefines
{
    public const string TWOWAYPASSABLE_LAYERNAME = "TwoWayPassable";
    public const string IMPASSABLE_LAYERNAME = "Impassable";
    public const string PLAYERONLY_IMPASSABLE_LAYERNAME = "Impassable - Player Only";
    public const string PHYSICSOBJECT_LAYERNAME = "PhysicsObjects";
    public const string TRIGGERALL_LAYERNAME = "Trigger - All";
    public const string TRIGGERPROJECTILE_LAYERNAME = "Projectile - All";
    public const string WATER_LAYERNAME = "Water";

    /// <summary>
    /// Layer names combined by GetFloorLayerMask. Both names must exist in the project's layer
    /// settings.
    /// </summary>
    public static string[] FLOORLAYERMASK = new string[] { IMPASSABLE_LAYERNAME, TWOWAYPASSABLE_LAYERNAME };

    //Layer Functions
    public static int TwoWayPassableLayer { get { return LayerMask.NameToLayer(TWOWAYPASSABLE_LAYERNAME); } }
    /// <summary>
    /// Shifts 1 by the layer index to get a single-bit mask. For example, layer 9 gives 1 &lt;&lt;
    /// 9 = 512.
    /// </summary>
    public static int TwoWayPassableLayerOnlyMask { get { return 1 << TwoWayPassableLayer; } }
    /// <summary>
    /// LayerMask.NameToLayer returns -1 when no layer has that exact name, so renaming a layer in
    /// the project settings breaks these lookups without any compile error.
    /// </summary>
    public static int ImpassableLayer { get { return LayerMask.NameToLayer(IMPASSABLE_LAYERNAME); } }
    public static int ImpassableLayerOnlyMask { get { return 1 << ImpassableLayer; } }

    public static int PlayerOnlyImpassableLayer { get { return LayerMask.NameToLayer(PLAYERONLY_IMPASSABLE_LAYERNAME); } }
    public static int PlayerOnlyImpassableLayerOnlyMask { get { return 1 << PlayerOnlyImpassableLayer; } }
    public static int PhysicsObjectLayer { get { return LayerMask.NameToLayer(PHYSICSOBJECT_LAYERNAME); } }
    public static int PhysicsObjectLayerOnlyMask { get { return 1 << PhysicsObjectLayer; } }
    /// <summary>
    /// Returns the 2D collision matrix row for this layer: a mask of every layer it is set to
    /// collide with. It is not a single-bit mask.
    /// </summary>
    public static int PhysicsObjectLayerCollisionMask { get { return Physics2D.GetLayerCollisionMask(PhysicsObjectLayer); } }

    public static int TriggerAllLayer {  get { return LayerMask.NameToLayer(TRIGGERALL_LAYERNAME);  } }
    public static int TriggerAllLayerOnlyMask { get { return 1 << TriggerAllLayer; } }
    public static int TriggerAllLayerCollisionMask { get { return Physics2D.GetLayerCollisionMask(TriggerAllLayer); } }

    public static int ProjectileAllLayer { get { return LayerMask.NameToLayer(TRIGGERPROJECTILE_LAYERNAME); } }
    public static int WaterLayer { get { return LayerMask.NameToLayer(WATER_LAYERNAME); } }

    /// <summary>
    /// The returned strings must match the layer names defined in the project exactly. A team value
    /// not listed falls through and returns an empty string.
    /// </summary>
    public static string GetTeamLayerName(EntityTeam team)
    {
        switch (team)
        {
            case EntityTeam.ET_TEAM_0_Environment:
                return "Team 0 - Environment";
            case EntityTeam.ET_TEAM_1_Players:
                return "Team 1 - Players";
            case EntityTeam.ET_TEAM_2_Enemies:
                return "Team 2 - Enemies";
            case EntityTeam.ET_TEAM_3:
                return "Team 3";
            case EntityTeam.ET_TEAM_4:
                return "Team 4";
        }
        return "";
    }

    public static int GetTeamLayer(EntityTeam team)
    {
        return LayerMask.NameToLayer(GetTeamLayerName(team));
    }

    public static int GetTeamLayerCollisionMask(EntityTeam team)
    {
        return Physics2D.GetLayerCollisionMask(GetTeamLayer(team));
    }

    public static int GetTeamLayerOnlyMask(EntityTeam team)
    {
        return 1 << GetTeamLayer(team);
    }

    /// <summary>
    /// Follows the same pattern as GetTeamLayerName, with each team's projectile layer name.
    /// GetTeamMeleeLayerName below does the same for melee layers.
    /// </summary>
    public static string GetTeamProjectileLayerName(EntityTeam team)
    {
        switch (team)
        {
            case EntityTeam.ET_TEAM_0_Environment:
                return "Team 0 - Environment Projectiles";
            case EntityTeam.ET_TEAM_1_Players:
                return "Team 1 - Player Projectiles";
            case EntityTeam.ET_TEAM_2_Enemies:
                return "Team 2 - Enemy Projectiles";
            case EntityTeam.ET_TEAM_3:
                return "Team 3 - Projectiles";
            case EntityTeam.ET_TEAM_4:
                return "Team 4 - Projectiles";
        }
        return "";
    }

    public static string GetTeamMeleeLayerName(EntityTeam team)
    {
        switch (team)
        {
            case EntityTeam.ET_TEAM_0_Environment:
                return "Team 0 - Environment Melee";
            case EntityTeam.ET_TEAM_1_Players:
                return "Team 1 - Player Melee";
            case EntityTeam.ET_TEAM_2_Enemies:
                return "Team 2 - Enemy Melee";
            case EntityTeam.ET_TEAM_3:
                return "Team 3 - Melee";
            case EntityTeam.ET_TEAM_4:
                return "Team 4 - Melee";
        }
        return "";
    }

    public static int GetTeamProjectileLayer(EntityTeam team)
    {
        return LayerMask.NameToLayer(GetTeamProjectileLayerName(team));
    }

    public static int GetTeamMeleeLayer(EntityTeam team)
    {
        return LayerMask.NameToLayer(GetTeamMeleeLayerName(team));
    }

    public static int GetTeamProjectileLayerCollisionMask(EntityTeam team)
    {
        return Physics2D.GetLayerCollisionMask(GetTeamProjectileLayer(team));
    }

    public static int GetTeamProjectileLayerOnlyMask(EntityTeam team)
    {
        return 1 << GetTeamProjectileLayer(team);
    }

    public static int GetTeamMeleeLayerCollisionMask(EntityTeam team)
    {
        return Physics2D.GetLayerCollisionMask(GetTeamMeleeLayer(team));
    }

    public static int GetTeamMeleeLayerOnlyMask(EntityTeam team)
    {
        return 1 << GetTeamMeleeLayer(team);
    }

    /// <summary>
    /// Combines the five team body layers into one mask with OR. For example, if those layers are 8
    /// to 12, the result has bits 8 through 12 set (7936).
    /// </summary>
    public static int GetAllTeamsLayerMask()
    {
        return
        GetTeamLayerOnlyMask(EntityTeam.ET_TEAM_0_Environment) |
        GetTeamLayerOnlyMask(EntityTeam.ET_TEAM_1_Players) |
        GetTeamLayerOnlyMask(EntityTeam.ET_TEAM_2_Enemies) |
        GetTeamLayerOnlyMask(EntityTeam.ET_TEAM_3) |
        GetTeamLayerOnlyMask(EntityTeam.ET_TEAM_4);
    }

    /// <summary>
    /// XOR clears the given team's bit from the all-teams mask. With team layers 8 to 12 and
    /// players on layer 9, 7936 ^ 512 gives 7424, which is layers 8, 10, 11 and 12.
    /// </summary>
    public static int GetOpposingTeamsLayerMask(EntityTeam team)
    {
        return GetAllTeamsLayerMask() ^ GetTeamLayerOnlyMask(team);
    }

    /// <summary>
    /// Compares the layer against each of the five team projectile layers in turn. The fixed
    /// "Projectile - All" layer is not included.
    /// </summary>
    public static bool IsProjectileLayer(int layer)
    {
        return layer == GetTeamProjectileLayer(EntityTeam.ET_TEAM_0_Environment) ||
        layer == GetTeamProjectileLayer(EntityTeam.ET_TEAM_1_Players) ||
        layer == GetTeamProjectileLayer(EntityTeam.ET_TEAM_2_Enemies) ||
        layer == GetTeamProjectileLayer(EntityTeam.ET_TEAM_3) ||
        layer == GetTeamProjectileLayer(EntityTeam.ET_TEAM_4);
    }

    /// <summary>
    /// LayerMask.GetMask ORs the bits of every name in FLOORLAYERMASK, so a raycast with this mask
    /// hits both the impassable and the two-way passable layers.
    /// </summary>
    public static int GetFloorLayerMask()
    {
        return LayerMask.GetMask(FLOORLAYERMASK);
    }
}
