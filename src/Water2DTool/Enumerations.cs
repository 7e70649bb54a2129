/*
 * Declares the option sets for the 2D water: surface animation and clipping, wave and obstruction
 * kinds, character controller and buoyancy modes, flow direction, water type, collision detection,
 * ripple sources, simulation update timing and render texture filtering.
 */
namespace Water2DTool
{    
    // Animation Method
    //------------------
    public enum Water2D_AnimationMethod
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so None is 0, which is what an
        /// unset field of this type holds. Inserting or reordering members shifts these values, and
        /// Unity serializes enum fields by number, so saved settings would then load as different
        /// members.
        /// </summary>
        None,
        Follow,        
        Snap,
    }
    // Clipping Method
    //-----------------
    public enum Water2D_ClippingMethod
    {
        Simple,
        Complex,
    }
    // Waves
    public enum Water2D_SurfaceWaves
    {
        None,
        RandomSplashes,
        SineWaves,
    }
    public enum Water2D_SineWaves
    {
        SingleSineWave,
        MultipleSineWaves,
    }
    // Obstructions
    public enum Water2D_ObstructionType
    {
        None,
        DynamicObstruction,
        TextureObstruction,
    }
    // Character Controller Type
    public enum Water2D_CharacterControllerType
    {
        PhysicsBased,
        RaycastBased,
    }
    // Buoyant Force Water Interaction Mode
    public enum Water2D_BuoyantForceMode
    {
        None,
        PhysicsBased,
        Linear,
    }
    // Flow Direction
    public enum Water2D_FlowDirection
    {
        Up,
        Down,
        Left,
        Right,
    }
    // Water Type
    public enum Water2D_Type
    {
        Dynamic,
        Decorative,
    }
    // Collision Detection
    public enum Water2D_CollisionDetectionMode
    {
        RaycastBased,
        BoundsBased,
    }
    // Source Mode
    public enum RippleSourceMode
    {
        WhenMoving,
        RandomInterval,
        FixedInterval
    }
    // Simulation Update Method
    public enum Water2D_RippleSimulationUpdate
    {
        UpdateMethod,
        FixedUpdateMethod,        
    }    


    // RT Filter Mode
    public enum RTFilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }
}
