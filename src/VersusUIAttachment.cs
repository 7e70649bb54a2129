/*
 * Attaches the versus player UI prefab from the current settings under this object, bound to the
 * same owner. In a campaign level or with no owner, the component removes itself instead.
 */
using UnityEngine;

public class VersusUIAttachment : OwnedEntityUI
{
    protected VersusSettings _settings;

    public override void SetOwner(CoreEntity owner)
    {
        if (LevelManager.Instance is CampaignLevelManager || owner == null)
        {
            Destroy(this);
            return;
        }

        base.SetOwner(owner);

        _settings = VersusSettingsLibrary.GetCurrentSettings();
        if (_settings && _settings.PlayerUI)
        {
            InstantiateUI(_settings.PlayerUI);
        }
    }

    protected void InstantiateUI(OwnedEntityUI versusUI)
    {
        if (versusUI)
        {
            OwnedEntityUI ui = Instantiate(versusUI, transform);
            ui.SetOwner(Owner);
        }
    }
}
