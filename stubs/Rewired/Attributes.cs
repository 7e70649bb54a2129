// Stand-in for the Rewired input library's attributes: the action id property marker and the
// Rewired.Dev attributes on the generated id constants (plain: they only carry their values).
using System;

namespace Rewired
{
    /// <summary>Marks an int field as holding an action id taken from the given constants class.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type)
        {
        }
    }
}

namespace Rewired.Dev
{
    /// <summary>Describes a generated action id constant. The stand-in reads these to know the actions by name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    /// <summary>Describes a generated player id constant. The stand-in reads these to create its players.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}
