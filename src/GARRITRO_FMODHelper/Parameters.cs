/*
 * Keeps parameter names as string constants so every caller uses the same spelling.
 */
namespace GARRITRO_FMODHelper
{
    public class Parameters
    {
        public const string ToWaaagh = "ToWaaagh";
        public const string ToCombat = "ToCombat";

        /// <summary>
        /// This constant's value differs from its name.
        /// </summary>
        public const string ToLyrics = "Param_SixShooters_Lyrics";

        public const string IsMoving = "IsMoving";
    }
}
