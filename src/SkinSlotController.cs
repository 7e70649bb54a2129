/*
 * Builds the skin shown on a Spine SkeletonGraphic from one skin name per slot (body, weapon,
 * hat). It merges every named skin that exists in the skeleton data into a single generated skin.
 * Awake seeds the slots from the inspector defaults. LinkPlayer subscribes to the owner's loadout
 * events and applies the current class, clan, hat and weapon. Each setter writes one slot and,
 * unless told otherwise, rebuilds the whole combined skin. Weapon changes also drive animation
 * track 1, which either loops the weapon's aiming animation or is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonGraphic))]
public class SkinSlotController : PlayerLoadoutComponent
{
    //Skeleton
    protected SkeletonGraphic _skeletonGraphic;
    /// <summary>
    /// Rebuilt from nothing on every RebuildSkin; it stays null when no slot names a skin found in
    /// the data, and then the skeleton keeps whatever skin it had.
    /// </summary>
    protected Spine.Skin _generatedSkin;
    protected string _defaultAnimation;
    [SpineSkin] public string defaultBodySkin = "";
    [SpineSkin] public string defaultWeaponSkin = "";
    [SpineSkin] public string defaultHatSkin = "";

    //NEW STUFF
    protected SkinSlotDictionary _skinSlots = new SkinSlotDictionary();
    protected CharacterClassId _activeClass = CharacterClassId.FlashGit;
    /// <summary>
    /// Any value of 0 or below, including this initial -1, makes SetCharacterHatIndex show the
    /// class default hat.
    /// </summary>
    protected int _activeHatIndex = -1;
    protected WeaponCategory _selectedWeaponCategory = WeaponCategory.Slugga;
    protected CharacterClanId _activeClan;
    
    private void Awake()
    {
        _skeletonGraphic = GetComponent<SkeletonGraphic>();

        //defaults
        SetSkinOnSlot(SkinSlot.Slot_Body, defaultBodySkin, false);
        SetSkinOnSlot(SkinSlot.Slot_Weapon_0, defaultWeaponSkin);
        SetSkinOnSlot(SkinSlot.Slot_Hat, defaultHatSkin);
    }

    public void SetCharacterClassSkin(CharacterClassId classId)
    {
        _activeClass = classId;

        // The body skin is looked up by class and then by clan, so _activeClan must already hold
        // the player's clan; LinkPlayer sets it before calling here.
        SetSkinOnSlot(SkinSlot.Slot_Body, GlobalReferences.CharacterClasses[_activeClass].ClanSkinDictionary[_activeClan].BodySkin.GetSkin(false));
    }

    public void SetCharacterClanSkin(CharacterClanId clanId)
    {
        _activeClan = clanId;

        SetSkinOnSlot(SkinSlot.Slot_Body, GlobalReferences.CharacterClasses[_activeClass].ClanSkinDictionary[_activeClan].BodySkin.GetSkin(false));
    }

    public void SetCharacterHatIndex(int hatIndex)
    {
        _activeHatIndex = hatIndex;
        // Indices 0 and below use the class default hat; positive indices are resolved by
        // PUNHatReferenceManager.
        if (_activeHatIndex <= 0)
        {
            SetSkinOnSlot(SkinSlot.Slot_Hat, GlobalReferences.CharacterClasses[_activeClass].ClassDefaultHatSkin);
            return;
        }

        SetSkinOnSlot(SkinSlot.Slot_Hat, PUNHatReferenceManager.GetSkinForHatIndex(hatIndex));
    }

    //Will override the _selectedWeaponCategory weapon skin
    public void SetWeaponSkin( Weapon weapon)
    {
        // An empty weapon is replaced by the fallback; if that is also empty, the weapon slot and
        // track 1 are left as they were.
        if (!weapon)
        {
            weapon = SetFallBackWeapon();
        }

        if (!weapon)
        {
            return;
        }

        //now visual
        SetSkinOnSlot(SkinSlot.Slot_Weapon_0, weapon.WeaponAnimations.SkinName);

        if (weapon.WeaponAnimations.AimingAnimation)
        {
            // Track 1 plays on top of the base track and loops until another weapon replaces or
            // clears it.
            _skeletonGraphic.AnimationState.SetAnimation(1, weapon.WeaponAnimations.AimingAnimation.name, true);
        }
        else
        {
            _skeletonGraphic.AnimationState.ClearTrack(1);
        }
    }

    /// <summary>
    /// Only returns a weapon and assigns nothing. It gives the first non-empty entry in
    /// WeaponLoadout's enumeration order, else the melee weapon of the loadout's class (not
    /// _activeClass).
    /// </summary>
    public Weapon SetFallBackWeapon()
    {
        foreach (Weapon weapon in Owner.Loadout.WeaponLoadout.Values)
        {
            if (weapon)
            {
                return weapon;
            }
        }

        return GlobalReferences.CharacterClasses[Owner.Loadout.CharacterClass].MeleeWeapon;
    }

    public void SetWeaponCategory(WeaponCategory weaponCategory)
    {
        // A category absent from the loadout is ignored, and the selected category stays as it
        // was.
        if (Owner.Loadout.WeaponLoadout.ContainsKey(weaponCategory))
        {
            _selectedWeaponCategory = weaponCategory;
            SetWeaponSkin(Owner.Loadout.WeaponLoadout[weaponCategory]);
        }
    }
    
    public void SetSkinOnSlot(SkinSlot slot, string skin, bool rebuild = true)
    {
        // Replaces the slot's previous name; an empty name keeps the slot in the dictionary but
        // makes RebuildSkin skip it.
        _skinSlots[slot] = skin;
        if (rebuild) RebuildSkin();
    }

    protected void RebuildSkin ()
    {
        _generatedSkin = null;
        Spine.SkeletonData data = _skeletonGraphic.skeletonDataAsset.GetSkeletonData(false);
        foreach (KeyValuePair<SkinSlot,string> kp in _skinSlots)
        {
            // Names that are empty or not in the data are skipped silently; e.g. body "a", weapon
            // "" and hat "x" (missing) yield a skin made of "a" alone.
            if (!string.IsNullOrEmpty(kp.Value) && data.FindSkin(kp.Value) != null)
            {
                if (_generatedSkin == null)
                    _generatedSkin = new Spine.Skin("Auto-generated Skin");
                _generatedSkin.AddSkin(data.FindSkin(kp.Value));
            }
        }

        if (_generatedSkin != null)
        {
            _skeletonGraphic.Skeleton.Skin = _generatedSkin;
            // Resets the slots so attachments from the new skin appear, then calls LateUpdate
            // directly so the graphic refreshes at once.
            _skeletonGraphic.Skeleton.SetSlotsToSetupPose();
            _skeletonGraphic.LateUpdate();
        }
    }

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        player.Loadout.OnUpdatedCharacterClass += OnCharacterClassUpdated;
        player.Loadout.OnUpdatedCharacterClan += OnCharacterClanUpdated;
        player.Loadout.OnUpdatedWeaponLoadout += OnLoadoutUpdated;
        player.Loadout.OnUpdatedCharacterHat += OnCharacterHatUpdated;

        // In versus, a class change also runs OnVersusClanUpdated; OnDestroy unsubscribes under
        // the same check, so IsVersus must not change while this object lives.
        if (GameSettings.IsVersus)
        {
            Owner.Loadout.OnUpdatedCharacterClass += OnVersusClanUpdated;
        }

        // The clan is set before the class skin so the body lookup uses this player's clan.
        _activeClan = player.Loadout.Clan;
        SetCharacterClassSkin(player.Loadout.CharacterClass);

        SetCharacterHatIndex((int)player.Loadout.SelectedHat);

        // Applies the weapon of the currently selected category.
        OnLoadoutUpdated();
    }

    /// <summary>
    /// Reapplies the weapon only when every loadout entry is empty, so SetWeaponSkin falls back to
    /// the new class's melee weapon.
    /// </summary>
    void OnVersusClanUpdated(CharacterClassId classId)
    {
        //needs to happen when no weapon is attached, which is the case when the weapon loadouts are changed
        foreach (Weapon weapon in Owner.Loadout.WeaponLoadout.Values)
        {
            if (weapon)
            {
                return;
            }
        }
        OnLoadoutUpdated();
    }

    void OnLoadoutUpdated()
    {
        if (Owner.Loadout.WeaponLoadout.ContainsKey(_selectedWeaponCategory))
        {
            SetWeaponSkin(Owner.Loadout.WeaponLoadout[_selectedWeaponCategory]);
        }
    }
    
    private void OnDestroy()
    {
        // Unsubscribes only while the owner still exists.
        if (Owner)
        {
            Owner.Loadout.OnUpdatedCharacterClass -= OnCharacterClassUpdated;
            Owner.Loadout.OnUpdatedCharacterClan -= OnCharacterClanUpdated;
            Owner.Loadout.OnUpdatedWeaponLoadout -= OnLoadoutUpdated;
            Owner.Loadout.OnUpdatedCharacterHat -= OnCharacterHatUpdated;
            if (GameSettings.IsVersus)
            {
                Owner.Loadout.OnUpdatedCharacterClass -= OnVersusClanUpdated;
            }
        }
    }

    protected void OnCharacterClassUpdated(CharacterClassId classId)
    {
        SetCharacterClassSkin(classId);
    }

    protected void OnCharacterClanUpdated(CharacterClanId clanId)
    {
        SetCharacterClanSkin(clanId);
    }

    protected void OnCharacterHatUpdated(HatDescription hatIndex)
    {
        SetCharacterHatIndex((int)hatIndex);
    }
}
