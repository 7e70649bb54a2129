/*
 * Sets the Localize term to the name term of each newly linked hat.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class HatNameLabel : AbstractHatDescriptionUIComponent
{
    protected override void LinkHatDescription(HatDescription desc)
    {
        GetComponent<Localize>().SetTerm(desc.Name.mTerm);
    }
}
