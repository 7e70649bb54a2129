// Stand-in for the Rewired input library's controllers (plain: no device is attached; the
// keyboard is the only controller and no joystick is ever connected).
using System;

namespace Rewired
{
    public abstract class Controller
    {
        internal Controller(int id, ControllerType type)
        {
            this.id = id;
            this.type = type;
        }

        internal int id { get; }

        public ControllerType type { get; }

        /// <summary>The stand-in has no controller templates: answers null.</summary>
        public T GetTemplate<T>() where T : class, IControllerTemplate
        {
            return null;
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, ControllerType.Keyboard)
        {
        }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id) : base(id, ControllerType.Joystick)
        {
        }

        public bool supportsVibration => false;

        public int vibrationMotorCount => 0;

        public void SetVibration(int motorIndex, float motorLevel)
        {
        }

        public void StopVibration()
        {
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public Controller controller { get; }
    }
}
