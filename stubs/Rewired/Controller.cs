// Stand-in for the Rewired input library's controllers (plain: no device is attached; the
// keyboard is the only controller until a test plugs in a gamepad with ReInput.ConnectJoystick).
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

    /// <summary>A gamepad with two vibration motors, which keep the level they were last set to.</summary>
    public sealed class Joystick : Controller
    {
        private readonly float[] _motorLevels = new float[2];

        internal Joystick(int id) : base(id, ControllerType.Joystick)
        {
        }

        public bool supportsVibration => true;

        public int vibrationMotorCount => _motorLevels.Length;

        public void SetVibration(int motorIndex, float motorLevel)
        {
            _motorLevels[motorIndex] = motorLevel;
        }

        public void StopVibration()
        {
            Array.Clear(_motorLevels, 0, _motorLevels.Length);
        }

        /// <summary>Stand-in only (not in the library): the level a motor was last set to.</summary>
        public float GetVibration(int motorIndex)
        {
            return _motorLevels[motorIndex];
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }

        public Controller controller { get; }
    }
}
