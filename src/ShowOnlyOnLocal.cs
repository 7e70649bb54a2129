/// <summary>
/// After the base SetOwner runs, deactivates this object unless the owner is local.
/// </summary>
public class ShowOnlyOnLocal : OwnedEntityUI
{
    public override void SetOwner(CoreEntity owner) {
        base.SetOwner(owner);
        if (owner.IsLocal == false) {
            this.gameObject.SetActive(false);
        }
    }
}
