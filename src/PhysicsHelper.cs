using UnityEngine;

public static class PhysicsHelper {
    /// <summary>
    /// Calculates the force needed to reach a target speed, taking into account a
    /// grid-relative friction.
    /// </summary>
    /// <param name="targetSpeed">The component targetVelocity.</param>
    /// <param name="friction">The friction negation.</param>
    /// <returns>The calucated force needed to reach the target velocity.</returns>
    public static float CalculateForceNeededToReachSpeed(float targetSpeed, float friction) {
        // Solves the steady state where the applied force exactly replaces what friction removes
        // each step. With a target of 10 and friction 0.2 this gives 10 * 0.2 / 0.8 = 2.5. A
        // friction of 1 divides by zero, and values above 1 flip the sign.
        return (targetSpeed * friction) / (1.0f - friction);
    }

    /// <summary>
    /// Calculates the force needed to reach a target velocity, taking into account a
    /// grid-relative friction.
    /// </summary>
    /// <param name="targetSpeed">The vector targetVelocity.</param>
    /// <param name="friction">The friction negation.</param>
    /// <returns>The calucated force needed to reach the target velocity.</returns>
    public static Vector2 CalculateForceNeededToReachSpeed(Vector2 targetSpeed, Vector2 friction) {
        // Per-axis form of the scalar overload, so each axis may have its own friction. Any axis
        // with friction 1 divides by zero on that component only.
        return (targetSpeed * friction) / (Vector2.one - friction);
    }
}
