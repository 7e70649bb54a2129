// Stand-in for PlayMaker's action attributes and the enums they take (HutongGames.PlayMaker): they only
// describe the actions for the editor and keep the values given to them.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Lists only the categories used here, while PlayMaker's ActionCategory has many more, such as
    /// Array, Color, Lights, Material and String.
    /// </summary>
    public enum ActionCategory
    {
        ActionGames,
        AI,
        AnimateVariables,
        Animation,
        Audio,
        Camera,
        Character,
        Game,
        GameLogic,
        GUI,
        Input,
        Level,
        Logic,
        Math,
        Network,
        Physics,
        Physics2D,
        StateMachine,
        Timing,
        Transform,
        UI
    }

    /// <summary>
    /// Has only Variable and FsmName, while PlayMaker's UIHint also has hints such as Description,
    /// Layer, Tag and FsmEvent.
    /// </summary>
    public enum UIHint
    {
        Variable,
        FsmName
    }

    /// <summary>
    /// Keeps only GameObject, at the value 3; PlayMaker's VariableType also has kinds such as
    /// Float, Int, Bool and String.
    /// </summary>
    public enum VariableType
    {
        GameObject = 3
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }

        public ActionCategoryAttribute(ActionCategory category)
        {
            Category = category.ToString();
        }

        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint)
        {
            Hint = hint;
        }

        public UIHint Hint { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type objectType)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TitleAttribute : Attribute
    {
        public TitleAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string section)
        {
            Section = section;
        }

        public string Section { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string test)
        {
            Test = test;
        }

        public string Test { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ArrayEditorAttribute : Attribute
    {
        public ArrayEditorAttribute(VariableType variableType, string elementName = "", int fixedSize = 0, int minSize = 0, int maxSize = 65536)
        {
            VariableType = variableType;
            ElementName = elementName;
            FixedSize = fixedSize;
            MinSize = minSize;
            MaxSize = maxSize;
        }

        public VariableType VariableType { get; private set; }

        public string ElementName { get; private set; }

        public int FixedSize { get; private set; }

        public int MinSize { get; private set; }

        public int MaxSize { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayOrderAttribute : Attribute
    {
        public DisplayOrderAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
