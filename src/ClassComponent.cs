/*
 * Sets up an entity's character class on client start. It reads the class and clan from the
 * owner's loadout, tags the entity with both, instantiates a copy of the matching asset from
 * GlobalReferences, binds it with SetOwner, and adds its melee and projectile weapons. It also
 * exposes the class skins, the ids and OnAbilityActivated, which classes raise. ResetForReuse
 * clears the class and listeners for pooled reuse.
 */
using UnityEngine;

public class ClassComponent : EntitySubComponent
{
    protected CharacterClanId _activeClan;
    /// <summary>
    /// Stays FlashGit, and the clan stays at its default, when StartClient runs without an owner.
    /// </summary>
    protected CharacterClassId _activeClass = CharacterClassId.FlashGit;
    public CharacterClass CharacterClass { get; protected set; }

    public delegate void OnAbilityActivatedEvent();

    public OnAbilityActivatedEvent OnAbilityActivated;

    protected override void StartClient()
    {
        base.StartClient();
        if (HasOwner)
        {
            _activeClass = Owner.Loadout.CharacterClass;
            _activeClan = Owner.Loadout.Clan;

            AddTag(_activeClass.ToString());
            AddTag(_activeClan.ToString());

            if (GlobalReferences.CharacterClasses.ContainsKey(_activeClass))
            {
                // Instantiate gives each entity its own copy, so _owner and the event
                // subscriptions set in SetOwner are not written into the shared asset.
                CharacterClass = Instantiate(GlobalReferences.CharacterClasses[_activeClass]);
                // SetOwner runs before the weapons are added, so subclass hooks such as the
                // weapon-switch subscription are in place first.
                CharacterClass.SetOwner(CoreEntity);
                WeaponManagerComponent.AddWeaponToArsenal(CharacterClass.MeleeWeapon);
                WeaponManagerComponent.AddWeaponToArsenal(CharacterClass.PhysicsProjectileWeapon);
            }
        }
    }

    public SkinSet GetActiveClassSkinSet()
    {
        // Returns an empty SkinSet when no class was created or the clan has no entry.
        if (!CharacterClass || !CharacterClass.ClanSkinDictionary.ContainsKey(_activeClan))
        {
            return new SkinSet();
        }

        return CharacterClass.ClanSkinDictionary[_activeClan];
    }

    public CharacterClassId GetCharacterClassId()
    {
        return _activeClass;
    }

    public CharacterClanId GetCharacterClanId()
    {
        return _activeClan;
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();

        // Cleared so a reused component does not keep old listeners or the old class. The class
        // and clan ids persist until StartClient runs with an owner.
        OnAbilityActivated = null;
        CharacterClass = null;
    }
}
