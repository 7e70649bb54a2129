/*
 * An aiming component subclass that adds nothing to the inherited behaviour.
 */
using UnityEngine;

public class AIAimingComponent : AimingComponent
{
}
