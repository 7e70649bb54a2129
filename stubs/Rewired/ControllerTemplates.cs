// Stand-in for the Rewired input library's controller templates (plain: no controller has a
// template, so these are only the shapes the game's code reads).
using System.Collections.Generic;

namespace Rewired
{
    public interface IControllerTemplate
    {
        int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results);
    }

    public interface IControllerTemplateElement
    {
        int id { get; }
    }

    public interface IControllerTemplateButton : IControllerTemplateElement
    {
    }

    public interface IControllerTemplateAxis : IControllerTemplateElement
    {
    }

    public interface IControllerTemplateThumbStick : IControllerTemplateElement
    {
        IControllerTemplateButton press { get; }
    }

    public interface IControllerTemplateDPad : IControllerTemplateElement
    {
        IControllerTemplateButton up { get; }
        IControllerTemplateButton down { get; }
        IControllerTemplateButton left { get; }
        IControllerTemplateButton right { get; }
    }

    public interface IGamepadTemplate : IControllerTemplate
    {
        IControllerTemplateButton actionBottomRow1 { get; }
        IControllerTemplateButton actionBottomRow2 { get; }
        IControllerTemplateButton actionTopRow1 { get; }
        IControllerTemplateButton actionTopRow2 { get; }
        IControllerTemplateButton leftBumper { get; }
        IControllerTemplateAxis leftTrigger { get; }
        IControllerTemplateButton rightBumper { get; }
        IControllerTemplateAxis rightTrigger { get; }
        IControllerTemplateButton center1 { get; }
        IControllerTemplateButton center2 { get; }
        IControllerTemplateButton center3 { get; }
        IControllerTemplateThumbStick leftStick { get; }
        IControllerTemplateThumbStick rightStick { get; }
        IControllerTemplateDPad dPad { get; }
    }

    /// <summary>
    /// element has no setter and no initializer, so it is always null in this stub; Rewired fills
    /// it with the template element that was found.
    /// </summary>
    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element { get; }
    }
}
