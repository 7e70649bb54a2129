/*
 * Sets the Localize term to the description term of each newly linked hat.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class HatDescriptionLabel : AbstractHatDescriptionUIComponent
{
    protected override void LinkHatDescription(HatDescription desc)
    {
        GetComponent<Localize>().SetTerm(desc.Description.mTerm);
    }
}
