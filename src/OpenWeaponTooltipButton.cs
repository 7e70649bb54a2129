/*
 * Opens a weapon info panel for one weapon category, first removing any tooltip panels under the
 * target transform. After Awake, the button is interactable only when the linked owner is local
 * and the parent carousel has reported at least one option. The owner comes from a parent
 * LobbyPlayer or PlayerInformationCard, and the option count arrives through the carousel's
 * OnWeaponOptionsChanged event.
 */
using System.Linq;
using UnityEngine;

public class OpenWeaponTooltipButton : UIButton
{
    public WeaponCategory TooltipCategory = WeaponCategory.Shoota;
    public Transform InfoPanelTargetTransform;
    public WeaponInfoPanelLoadoutSync InfoPanelPrefab;

    public ZENMERENPlayer Owner { get; protected set; }

    protected GameObject            _currentOpenTooltip;

    protected WeaponSelectionCarousel _weaponCarousel;

    protected int _cachedWeaponOptionsCount = 0;

    protected override void Awake() {
        base.Awake();
        // This first state depends on unlocked weapons only; a later link or options event
        // overwrites it.
        _button.interactable = ProfileManager.UnlockedWeapons.Any( wp => wp && wp.Category == TooltipCategory );

        _weaponCarousel = GetComponentInParent<WeaponSelectionCarousel>();

        LobbyPlayer lobbyPlayer = GetComponentInParent<LobbyPlayer>();
        PlayerInformationCard playerInformationCard = GetComponentInParent<PlayerInformationCard>();

        if ( lobbyPlayer ) {
            OnLinkPlayer( lobbyPlayer.Owner );
            lobbyPlayer.OwnerAssignedEvent += OnLinkPlayer;
        }

        if ( playerInformationCard ) {
            OnLinkPlayer( playerInformationCard.LinkedPlayer );
        }

        if ( _weaponCarousel ) {
            _weaponCarousel.OnWeaponOptionsChanged += OnWeaponOptionsChanged;
        }
    }

    private void OnLinkPlayer( ZENMERENPlayer newPlayer ) {
        if ( Owner == newPlayer )
            return;

        Owner = newPlayer;
        // The cached count stays 0 until the carousel reports, so a newly linked local player's
        // button stays disabled until then.
        _button.interactable = newPlayer.IsLocal && _cachedWeaponOptionsCount > 0;
    }

    public override void OnButtonPress() {
        //Close out all other weapon info panels first
        for ( int i = 0; i < InfoPanelTargetTransform.childCount; i++ ) {
            // Destroy takes effect at the end of the frame, so the child count and indices stay
            // stable during this loop.
            if ( InfoPanelTargetTransform.GetChild( i ).GetComponent<TooltipParent>() )
                Destroy( InfoPanelTargetTransform.GetChild( i ).gameObject );
        }

        WeaponInfoPanelLoadoutSync infoPanel = Instantiate( InfoPanelPrefab, InfoPanelTargetTransform );
        infoPanel.SetCategory( TooltipCategory );
        _currentOpenTooltip = infoPanel.gameObject;
    }

    protected void OnWeaponOptionsChanged( int weaponOptions ) {
        _cachedWeaponOptionsCount = weaponOptions;

        _button.interactable = Owner && Owner.IsLocal && weaponOptions > 0;
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        if ( _weaponCarousel ) {
            _weaponCarousel.OnWeaponOptionsChanged -= OnWeaponOptionsChanged;
        }
    }
}
