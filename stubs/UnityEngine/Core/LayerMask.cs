// Stand-in for the Unity engine's LayerMask. The project's layer table is not part of src/: this keeps a fixed
// table with the engine's built-in layers and the layer names the game's code asks for; unknown names give -1.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] layerNames = BuildTable();

        [SerializeField]
        private int m_Mask;

        private static string[] BuildTable()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] user =
            {
                "TwoWayPassable", "Impassable", "Impassable - Player Only", "PhysicsObjects", "Trigger - All", "Projectile - All",
                "Team 0 - Environment", "Team 1 - Players", "Team 2 - Enemies", "Team 3", "Team 4",
                "Team 0 - Environment Projectiles", "Team 1 - Player Projectiles", "Team 2 - Enemy Projectiles", "Team 3 - Projectiles", "Team 4 - Projectiles",
                "Team 0 - Environment Melee", "Team 1 - Player Melee", "Team 2 - Enemy Melee", "Team 3 - Melee", "Team 4 - Melee"
            };
            for (int i = 0; i < user.Length; i++)
            {
                names[8 + i] = user[i];
            }
            return names;
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layerNames, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : "";
        }

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = default(LayerMask);
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
