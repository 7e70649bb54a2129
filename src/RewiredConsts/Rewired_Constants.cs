/*
 * Gives each input action, action category, controller layout, rule set and player a named integer
 * id, grouped into nested static classes so callers can write Action.Jump or Layout.Joystick.UI
 * instead of a bare number. Action and Player constants also carry Rewired.Dev attributes that
 * pair each id with a category name and a display name. The values follow no order in the source
 * and leave gaps, so an id cannot be inferred from its neighbours. Because they are const, each
 * value is copied into the code that uses it at compile time, so changing one means rebuilding
 * every assembly that reads it.
 */
using System;
using Rewired;

namespace RewiredConsts {
    /// <summary>
    /// Suppresses the CA1724 naming warning for this class. Inside the RewiredConsts namespace,
    /// plain Action resolves to this class before the System.Action delegate brought in by the
    /// using directive.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class Action {
        // User defined constants
        /// <summary>
        /// Gameplay actions
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"AimHorizontal")]
        public const int AimHorizontal = 0;
        /// <summary>
        /// AimHorizontal and AimVertical are 0 and 1, while the two movement axes are 4 and 22, so
        /// paired axes do not get adjacent ids. Ids 2, 3, 14 and 15 are not used anywhere in this
        /// class.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"AimVertical")]
        public const int AimVertical = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"HorizontalMovement")]
        public const int HorizontalMovement = 4;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"VerticalMovement")]
        public const int VerticalMovement = 22;

        /// <summary>
        /// From here on, display names follow a different pattern from field names (Crouch is shown
        /// as Input CROUCH), so neither string can be derived from the other.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input CROUCH")]
        public const int Crouch = 5;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input JUMP")]
        public const int Jump = 6;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input DASH")]
        public const int Dash = 7;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input SHOOT")]
        public const int Shoot = 8;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input NEXT_WEAPON")]
        public const int NextWeapon = 9;
        /// <summary>
        /// NextWeapon is 9 but PreviousWeapon is 18 and is listed between 9 and 10, so the order in
        /// the source says nothing about the numeric order.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input PREVIOUS_WEAPON")]
        public const int PreviousWeapon = 18;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input RELOAD")]
        public const int ReloadWeapon = 10;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input INTERACT")]
        public const int Interact = 11;
        /// <summary>
        /// SecondaryInteract is labelled General LOADOUT rather than after its field name. Its id,
        /// 46, is the highest action id in this class.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"General LOADOUT")]
        public const int SecondaryInteract = 46;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input MELEE_ATTACK")]
        public const int UseMeleeWeapon = 12;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input OPEN_WEAPON_WHEEL")]
        public const int OpenWeaponWheel = 16;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input STIKKBOMB")]
        public const int ThrowGrenade = 17;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Start WAAAGH Left")]
        public const int StartWAAAGHLeft = 19;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Start WAAAGH Right")]
        public const int StartWAAAGHRight = 20;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Input WAAAGH")]
        public const int Start_WAAAGH = 21;
        /// <summary>
        /// EquipSlugga (31) is listed before EquipShoota (30), and EquipBurna (33) after
        /// EquipRokkitlauncha (34). Together the equip ids fill 30 to 34 with no gap.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Game Terms SLUGGA")]
        public const int EquipSlugga = 31;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Game Terms SHOOTA")]
        public const int EquipShoota = 30;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Game Terms BOOMSTIKK")]
        public const int EquipBoomstikk = 32;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Game Terms ROKKITLAUNCHA")]
        public const int EquipRokkitlauncha = 34;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Default", friendlyName = @"Game Terms BURNA")]
        public const int EquipBurna = 33;

        /// <summary>
        /// UI actions
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Go back in your menu")]
        public const int Back = 29;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Horizontal UI Control")]
        public const int UIHorizontal = 35;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Vertical UI Control")]
        public const int UIVertical = 36;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Confirm UI Input")]
        public const int UISubmit = 37;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Comfirm Ready Status")]
        public const int Ready = 38;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Open the hat selection menu")]
        public const int OpenHatMenu = 39;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Open additional settings menu")]
        public const int OpenAdditionalSettings = 40;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Open the next Tab")]
        public const int NextTab = 41;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Opens the Previous Tab")]
        public const int PreviousTab = 42;
        /// <summary>
        /// Pause is in the user interface category, but its id, 13, lies among the gameplay ids.
        /// Category membership comes from categoryName, not from an id range.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Pause the game")]
        public const int Pause = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Switch Input Method")]
        public const int SwitchInputMethod = 43;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Invite friends")]
        public const int FriendInvite = 44;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"User interface actions", friendlyName = @"Kick a player")]
        public const int Kick = 45;

        /// <summary>
        /// Camera actions
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"CamHorizontalMovement")]
        public const int CamHorizontalMovement = 23;
        /// <summary>
        /// The camera actions use categoryName Category0, which has no matching constant in
        /// Category below. Their ids run 23 to 28 without a gap.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"CamVerticalMovement")]
        public const int CamVerticalMovement = 24;
        /// <summary>
        /// CamZoom carries the display name Action0, so its label and field name do not match.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"Action0")]
        public const int CamZoom = 25;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"CamMovementSpeedUp")]
        public const int CamMovementSpeedUp = 26;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"CamMovementSpeedDown")]
        public const int CamMovementSpeedDown = 27;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = @"Category0", friendlyName = @"CamMovementSpeedReset")]
        public const int CamMovementSpeedReset = 28;
    }

    /// <summary>
    /// Category defines only Default, id 0, while the action attributes name three categories as
    /// strings: Default, User interface actions and Category0.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class Category {
        public const int Default = 0;
        // User-defined category constants
    }

    /// <summary>
    /// Layout ids are scoped per controller type. UI is 1 for both joysticks and keyboards, and
    /// Gameplay is 2 for joysticks and keyboards but 1 for the mouse, so a layout id only has
    /// meaning together with its controller class.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class Layout {
        public static class CustomController {
            public const int Default = 0;
            // User-defined layout constants for Custom Controllers
        }
        public static class Joystick {
            // User-defined Layout id constants for Joystick category
            public const int Default = 0;
            public const int UI = 1;
            /// <summary>
            /// UI_SwapConfirmBack takes id 7, while the other joystick layouts use 0 to 3.
            /// </summary>
            public const int UI_SwapConfirmBack = 7;
            public const int Gameplay = 2;
            public const int CameraControl = 3;
        }
        public static class Keyboard {
            // User-defined Layout id constants for Keyboard category
            public const int Default = 0;
            public const int UI = 1;
            public const int Gameplay = 2;
        }
        public static class Mouse {
            // User-defined Layout id constants for Mouse category
            public const int Default = 0;
            public const int Gameplay = 1;
        }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class LayoutManagerRuleSet {
        public const int RuleSet0 = 0;
    }

    /// <summary>
    /// These ids are 0 and 2, with 1 unused. RuleSet0 here is 2, but LayoutManagerRuleSet.RuleSet0
    /// is 0, so the same field name holds different values in the two classes.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class MapEnablerRuleSet {
        public const int CameraPlayer = 0;
        public const int RuleSet0 = 2;
    }

    /// <summary>
    /// Inside this class the constant System hides the System namespace, so any reference to that
    /// namespace in the class body needs the global:: prefix. Its value, 9999999, sits far above
    /// the other player ids, 0 to 4.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public static class Player {
        // User-defined Player id constants
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"System")]
        public const int System = 9999999;
        /// <summary>
        /// Gamepad1 to Gamepad4 take ids 0 to 3 and all share the display name Gamepad, so only the
        /// constant tells them apart. KeyboardAndMouse follows at 4.
        /// </summary>
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"Gamepad")]
        public const int Gamepad1 = 0;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"Gamepad")]
        public const int Gamepad2 = 1;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"Gamepad")]
        public const int Gamepad3 = 2;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"Gamepad")]
        public const int Gamepad4 = 3;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = @"Keyboard & Mouse")]
        public const int KeyboardAndMouse = 4;
    }
}
