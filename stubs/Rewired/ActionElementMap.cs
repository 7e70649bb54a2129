// Stand-in for the Rewired input library's ActionElementMap, a binding of an action to a
// controller element (plain: the stand-in loads no maps, so none is ever made).
using UnityEngine;

namespace Rewired
{
    public class ActionElementMap
    {
        internal ActionElementMap()
        {
        }

        public KeyCode keyboardKeyCode { get; }

        public Pole axisContribution { get; }

        public AxisType axisType { get; }

        public ControllerElementType elementType { get; }

        public string elementIdentifierName { get; }
    }
}
