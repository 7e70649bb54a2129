/*
 * Asset describing a playable class: its name and icons, default hat skin, skins per clan, the
 * melee and physics projectile weapons, banks and voice lines. ClassComponent instantiates a copy
 * for each entity and calls SetOwner on it before adding the two weapons. Subclasses override
 * SetOwner to hook into the owner.
 */
using System.Collections.Generic;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterClass : ScriptableObject
{
    [Header("Description")] public LocalizedString ClassName;
    public Sprite ClassLargeIcon;
    public Sprite ClassSmallIcon;
    public ClassInfoTooltipParent ClassInfoPrefab;

    [SpineSkin("", "LinkedDataAsset", true, false, false)] public string ClassDefaultHatSkin = "";

    /// <summary>
    /// FormerlySerializedAs makes Unity load data stored under the name KlanSkinDictionary into
    /// this field.
    /// </summary>
    [FormerlySerializedAs("KlanSkinDictionary")]
    public ClanSkinDictionary ClanSkinDictionary;

    /// <summary>
    /// Set by SetOwner, and read by subclass event handlers on this per-entity copy.
    /// </summary>
    protected CoreEntity _owner;
    [Header("Class weapons")] public Weapon MeleeWeapon;
    public PhysicsProjectileWeapon PhysicsProjectileWeapon;

    [Header("Class banks")] public List<string> Banks = new List<string>();
    [Header("Class Voicelines")] public List<VoiceLine> ClassSpecificVoiceLines = new List<VoiceLine>();

    public virtual void SetOwner(CoreEntity newOwner)
    {
        _owner = newOwner;
    }
}

