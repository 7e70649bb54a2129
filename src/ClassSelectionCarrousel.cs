/*
 * Carousel over every CharacterClassId that writes the chosen class into the owner's loadout.
 * LinkPlayer fills the options from the enum and sets the index from the loadout's current class.
 * It then listens for later loadout changes and for the owner's left and right UI input. Input
 * only steps the carousel while the event system's selected object is this carousel or one of its
 * children.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClassSelectionCarrousel : UICarousel
{
    public SkinSlotController PlayerCharacterRepresentation;

    [SerializeField]
    private EventSystem _localEventSystem;


    protected override void LinkPlayer(ZENMERENPlayer owner)
    {
        base.LinkPlayer(owner);

        _options = Enum.GetValues(typeof(CharacterClassId));
        _loadoutManager.OnUpdatedCharacterClass += UpdateClass;
        UpdateClass(_loadoutManager.CharacterClass);

        if (!_localEventSystem)
        {
            // With no event system assigned, the one current at link time is used for the
            // selection check.
            _localEventSystem = EventSystem.current;
        }


        Owner.InputComponent.OnUIHorizontalRight += Selectnext;
        Owner.InputComponent.OnUIHorizontalLeft += SelectPrevious;
    }

    public void Selectnext(ZENMERENPlayer inputPlayer)
    {
        if (_localEventSystem.enabled && _localEventSystem.currentSelectedGameObject && _localEventSystem.currentSelectedGameObject.transform.IsChildOf(transform))
        {
            Next();
        }
    }

    public void SelectPrevious(ZENMERENPlayer inputPlayer)
    {
        if (_localEventSystem.enabled && _localEventSystem.currentSelectedGameObject && _localEventSystem.currentSelectedGameObject.transform.IsChildOf(transform))
        {
            Prev();
        }
    }

    protected override void Next()
    {
        base.Next();

        Owner.Loadout.SetSelectedClass((CharacterClassId)_options.GetValue(_index));
    }

    protected override void Prev()
    {
        base.Prev();

        Owner.Loadout.SetSelectedClass((CharacterClassId)_options.GetValue(_index));
    }

    protected void UpdateClass(CharacterClassId id)
    {
        // Array.IndexOf returns -1 for a class that is not among the options.
        _index = Array.IndexOf(_options, id);
    }

    private void OnDestroy()
    {
        if (Owner)
        {
            Owner.InputComponent.OnUIHorizontalRight -= Selectnext;
            Owner.InputComponent.OnUIHorizontalLeft -= SelectPrevious;
        }
    }

}
