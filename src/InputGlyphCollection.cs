/*
 * Maps a Rewired action binding to the sprite shown as its input glyph. The static
 * InputGlyphCollection.GetSprite lazily loads a single asset instance, then looks up the binding's
 * element name in a name-keyed generic set. Only when that yields no sprite does it ask the Xbox
 * gamepad set, which resolves the binding through the controller's gamepad template. Any lookup
 * that finds nothing returns null.
 */
using UnityEngine;
using Rewired;
using System;

/// <summary>
/// Sprites keyed by gamepad template positions rather than by element names, so one set can serve
/// any controller that exposes a gamepad template.
/// </summary>
[Serializable]
public class GamepadSpriteCollection
{
    [Header("Right face buttons")]
    public Sprite Bottom1;
    public Sprite Bottom2;
    public Sprite Top1;
    public Sprite Top2;

    [Header("Analog Sticks")]
    public Sprite AnalogStickLeft;
    public Sprite AnalogStickLeftButton;
    public Sprite AnalogStickRight;
    public Sprite AnalogStickRightButton;

    [Header("Directional Pad")]
    public Sprite DirectionalPadUp;
    public Sprite DirectionalPadDown;
    public Sprite DirectionalPadLeft;
    public Sprite DirectionalPadRight;

    [Header("Bumpers and Triggers")]
    public Sprite TriggerLeft;
    public Sprite TriggerRight;
    public Sprite BumperLeft;
    public Sprite BumperRight;

    [Header("Special")]
    public Sprite Center1; //Start / Options
    public Sprite Center2; //Back / Share
    public Sprite Center2_Alternate; //In particular the xbox 360
    public Sprite Center3; //Guide / PS button / Home



    /// <summary>
    /// Returns null when either argument is null, the controller has no gamepad template, or the
    /// binding maps to no template element; otherwise only the first target found is used.
    /// </summary>
    public Sprite GetSprite(ActionElementMap aem, Controller controller)
    {
        if (aem == null || controller == null)
        {
            return null;
        }

            // A controller without a gamepad template gets null here.
            var template = controller.GetTemplate<IGamepadTemplate>();
        if (template == null)
        {
            return null;
        }

        var targetList = new System.Collections.Generic.List<ControllerTemplateElementTarget>();

        // GetElementTargets fills targetList and returns how many targets it found; zero means the
        // binding has no gamepad position.
        if (template.GetElementTargets(aem, targetList) <= 0)
        {
            return null;
        }
        // The element id is compared against each template element in turn and the first match
        // wins; an id matching none of them returns null.
        var targetEl = targetList[0].element.id;

        if (targetEl == template.actionBottomRow1.id) return Bottom1;
        if (targetEl == template.actionBottomRow2.id) return Bottom2;
        if (targetEl == template.actionTopRow1.id) return Top1;
        if (targetEl == template.actionTopRow2.id) return Top2;

        if (targetEl == template.leftBumper.id) return BumperLeft;
        if (targetEl == template.leftTrigger.id) return TriggerLeft;
        if (targetEl == template.rightBumper.id) return BumperRight;
        if (targetEl == template.rightTrigger.id) return TriggerRight;

        if (targetEl == template.center1.id) return Center1;
        if (targetEl == template.center2.id) return Center2;
        if (targetEl == template.center3.id) return Center3;

        // A binding on the stick itself gives the stick sprite, while a binding on the stick's
        // press element gives the stick-button sprite.
        if (targetEl == template.leftStick.id) return AnalogStickLeft;
        if (targetEl == template.rightStick.id) return AnalogStickRight;
        if (targetEl == template.leftStick.press.id) return AnalogStickLeftButton;
        if (targetEl == template.rightStick.press.id) return AnalogStickRightButton;

        if (targetEl == template.dPad.up.id) return DirectionalPadUp;
        if (targetEl == template.dPad.down.id) return DirectionalPadDown;
        if (targetEl == template.dPad.left.id) return DirectionalPadLeft;
        if (targetEl == template.dPad.right.id) return DirectionalPadRight;

        return null;
    }
}

[CreateAssetMenu(fileName = "InputGlyphCollection", menuName = "Custom/InputGlyphCollection asset")]
public class InputGlyphCollection : ScriptableObject
{
    /// <summary>
    /// Name-keyed sprite set whose fields cover Xbox, PlayStation and Switch labels together, so
    /// one switch on the element name serves every controller.
    /// </summary>
    [Serializable]
    public struct GenericSpriteCollection
    {
        public Sprite sprite_A;
        public Sprite sprite_B;
        public Sprite sprite_X;
        public Sprite sprite_Y;

        public Sprite sprite_DpadLeft;
        public Sprite sprite_DpadRight;
        public Sprite sprite_DpadUp;
        public Sprite sprite_DpadDown;
        public Sprite sprite_Dpad;

        public Sprite sprite_RightStickButton;
        public Sprite sprite_LeftStickButton;

        public Sprite sprite_LeftStickX;
        public Sprite sprite_LeftStickY;
        public Sprite sprite_RightStickX;
        public Sprite sprite_RightStickY;

        [Header("Playstation")]
        public Sprite sprite_Circle;
        public Sprite sprite_Cross;
        public Sprite sprite_Square;
        public Sprite sprite_Triangle;

        public Sprite sprite_R1;
        public Sprite sprite_R2;
        public Sprite sprite_L1;
        public Sprite sprite_L2;

        public Sprite sprite_Share;
        public Sprite sprite_Options;
        public Sprite sprite_TouchpadButton;

        [Header("Playstation 5 Extension")]
        public Sprite sprite_PS5_Options;


        [Header("XBox")]
        public Sprite sprite_LeftShoulder;
        public Sprite sprite_RightShoulder;
        public Sprite sprite_LeftTrigger;
        public Sprite sprite_RightTrigger;

        public Sprite sprite_Back;
        public Sprite sprite_Start;

        [Header("Switch")]
        public Sprite sprite_L;
        public Sprite sprite_R;
        public Sprite sprite_ZL;
        public Sprite sprite_ZR;

        public Sprite sprite_PlusButton;
        public Sprite sprite_MinusButton;

        public Sprite sprite_UpButton;
        public Sprite sprite_DownButton;
        public Sprite sprite_LeftButton;
        public Sprite sprite_RightButton;

        /// <summary>
        /// Matching is exact and case-sensitive; any other name, including null, falls through to
        /// return null.
        /// </summary>
        public Sprite GetSprite(string elementName)
        {
            switch (elementName)
            {
                case "A":
                    return sprite_A;
                case "B":
                    return sprite_B;
                case "X":
                    return sprite_X;
                case "Y":
                    return sprite_Y;

                case "R1":
                    return sprite_R1;
                case "R2":
                    return sprite_R2;
                case "L1":
                    return sprite_L1;
                case "L2":
                    return sprite_L2;

                case "Circle":
                    return sprite_Circle;
                case "Cross":
                    return sprite_Cross;
                case "Square":
                    return sprite_Square;
                case "Triangle":
                    return sprite_Triangle;

                case "Left Shoulder":
                    return sprite_LeftShoulder;
                case "Right Shoulder":
                    return sprite_RightShoulder;
                case "Left Trigger":
                    return sprite_LeftTrigger;
                case "Right Trigger":
                    return sprite_RightTrigger;

                case "L":
                    return sprite_L;
                case "R":
                    return sprite_R;
                case "ZL":
                    return sprite_ZL;
                case "ZR":
                    return sprite_ZR;


                case "D-Pad Right":
                    return sprite_DpadRight;
                case "D-Pad Left":
                    return sprite_DpadLeft;
                case "D-Pad Up":
                    return sprite_DpadUp;
                case "D-Pad Down":
                    return sprite_DpadDown;

                // Axis-style d-pad names map onto directions: X- to left, X+ to right, Y- to up
                // and Y+ to down.
                case "D-Pad X-":
                    return sprite_DpadLeft;
                case "D-Pad X+":
                    return sprite_DpadRight;
                case "D-Pad Y-":
                    return sprite_DpadUp;
                case "D-Pad Y+":
                    return sprite_DpadDown;

                // The whole d-pad has its own sprite, separate from the four directions.
                case "D-Pad":
                    return sprite_Dpad;

                case "Left Stick Button":
                    return sprite_LeftStickButton;
                case "Left Stick X":
                    return sprite_LeftStickX;
                case "Left Stick Y":
                    return sprite_LeftStickY;
                case "Right Stick Button":
                    return sprite_RightStickButton;
                case "Right Stick X":
                    return sprite_RightStickX;
                case "Right Stick Y":
                    return sprite_RightStickY;

                case "Share":
                    return sprite_Share;
                case "Options":
                    return sprite_Options;

                case "Back":
                    return sprite_Back;
                case "Start":
                    return sprite_Start;

                case "+ Button":
                    return sprite_PlusButton;
                case "- Button":
                    return sprite_MinusButton;
                case "Up Button":
                    return sprite_UpButton;
                case "Down Button":
                    return sprite_DownButton;
                case "Left Button":
                    return sprite_LeftButton;
                case "Right Button":
                    return sprite_RightButton;

                case "Touchpad Button":
                    return sprite_TouchpadButton;
            }

            return null;
        }
    }

    /// <summary>
    /// Cached asset instance shared by all static lookups; it stays null until Initialize loads it.
    /// </summary>
    private static InputGlyphCollection _instance;

    [SerializeField] protected GenericSpriteCollection _genericSpriteCollection;

    /// <summary>
    /// Each set is created in its field initializer, so it exists even on a fresh asset.
    /// </summary>
    [SerializeField] protected GamepadSpriteCollection _playstationSpriteCollection = new GamepadSpriteCollection();
    [SerializeField] protected GamepadSpriteCollection _xBoxSpriteCollection = new GamepadSpriteCollection();
    [SerializeField] protected GamepadSpriteCollection _nintendoSwitchSpriteCollection = new GamepadSpriteCollection();

    /// <summary>
    /// Loading happens only while no instance is cached, so if loading yields null, each later call
    /// tries again.
    /// </summary>
    private static InputGlyphCollection Initialize()
    {
        if(_instance == null)
        {
            _instance = AddressableUtility.InstantiateForceLoad<InputGlyphCollection>(ManagerReferences.InputglyphCollectionAssetReference);     
        }

        return _instance;
    }

    public static Sprite GetSprite(ActionElementMap elementIdentifierID, Controller controller) //Most generic because it has MORE information
    {
        Initialize();

        // Without a loaded asset, no glyph is returned.
        if(!_instance)
        {
            return null;
        }

        //Generic/Keyboard sprites are always the same, no matter the controller or keyboard
        Sprite sprite = _instance._genericSpriteCollection.GetSprite(elementIdentifierID.elementIdentifierName);

        // A generic sprite found by name wins even for a gamepad; for example, a binding named "A"
        // returns sprite_A without consulting the template.
        if(sprite)
        {
            return sprite;
        }

        // Only the Xbox position set is consulted as the fallback, whatever the controller.
        return _instance._xBoxSpriteCollection.GetSprite(elementIdentifierID, controller);
    }
}
