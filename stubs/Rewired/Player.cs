// Stand-in for the Rewired input library's Player (a device stand-in: no device is attached, so
// nothing is pressed unless a test sets a button or an axis with SetButton/SetAxis).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        /// <summary>Seconds a button must be held for its long press (the stand-in's value).</summary>
        internal const float LongPressSeconds = 1f;

        private sealed class ActionState
        {
            public bool IsButton;
            public float Value;
            public float PreviousValue;
            public int ChangeTick;
            public float PressTime;
            public int LongPressTick = -1;
        }

        private readonly Dictionary<int, ActionState> _actions = new Dictionary<int, ActionState>();
        private readonly List<Action<InputActionEventData>> _inputEventDelegates = new List<Action<InputActionEventData>>();

        internal Player(int id, string descriptiveName)
        {
            this.id = id;
            this.descriptiveName = descriptiveName;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }

        public string descriptiveName { get; }

        public bool isPlaying { get; set; }

        public ControllerHelper controllers { get; }

        // ---- Stand-in only: the test's way to press buttons and move axes ----

        /// <summary>
        /// Stand-in only (not in the library): presses (true) or releases (false) an action of this player.
        /// The state reads back at once; the ...Down/...Up forms read true from this call to the end of
        /// the next frame, so set it between frames (EngineLoop.RunFrame calls).
        /// </summary>
        public void SetButton(int actionId, bool pressed)
        {
            SetValue(actionId, pressed ? 1f : 0f, true);
        }

        /// <summary>Stand-in only (not in the library): sets an axis action of this player (-1..1).</summary>
        public void SetAxis(int actionId, float value)
        {
            SetValue(actionId, Mathf.Clamp(value, -1f, 1f), false);
        }

        private void SetValue(int actionId, float value, bool isButton)
        {
            ActionState state = GetState(actionId, true);
            state.IsButton = isButton;
            if (state.Value == value)
            {
                return;
            }

            if (value > 0f && state.Value <= 0f || value < 0f && state.Value >= 0f)
            {
                state.PressTime = Time.unscaledTime;
                state.LongPressTick = -1;
            }

            state.PreviousValue = state.Value;
            state.Value = value;
            state.ChangeTick = ReInput.Tick;
            if (value != 0f)
            {
                controllers.MarkActive();
            }
        }

        private ActionState GetState(int actionId, bool create)
        {
            ActionState state;
            if (!_actions.TryGetValue(actionId, out state) && create)
            {
                state = new ActionState();
                _actions[actionId] = state;
            }

            return state;
        }

        private ActionState GetState(string actionName)
        {
            int actionId;
            return ReInput.TryGetActionId(actionName, out actionId) ? GetState(actionId, false) : null;
        }

        private static bool ChangedThisFrame(ActionState state)
        {
            return state != null && ReInput.Tick - state.ChangeTick <= 1;
        }

        private static bool IsDown(ActionState state)
        {
            return ChangedThisFrame(state) && state.Value > 0f && state.PreviousValue <= 0f;
        }

        private static bool IsUp(ActionState state)
        {
            return ChangedThisFrame(state) && state.Value <= 0f && state.PreviousValue > 0f;
        }

        // ---- Reading input ----

        public bool GetButton(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return state != null && state.Value > 0f;
        }

        public bool GetButtonDown(int actionId)
        {
            return IsDown(GetState(actionId, false));
        }

        public bool GetButtonDown(string actionName)
        {
            return IsDown(GetState(actionName));
        }

        public bool GetButtonUp(int actionId)
        {
            return IsUp(GetState(actionId, false));
        }

        public bool GetNegativeButtonDown(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return ChangedThisFrame(state) && state.Value < 0f && state.PreviousValue >= 0f;
        }

        /// <summary>True in the frame the button has been held for the long-press time.</summary>
        public bool GetButtonLongPressDown(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return state != null && state.Value > 0f && state.LongPressTick >= 0 && ReInput.Tick == state.LongPressTick;
        }

        /// <summary>True in the frame the button is released after a long press.</summary>
        public bool GetButtonLongPressUp(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return IsUp(state) && state.LongPressTick >= 0;
        }

        /// <summary>True in the frame the button is released before it became a long press.</summary>
        public bool GetButtonShortPressUp(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return IsUp(state) && state.LongPressTick < 0;
        }

        public float GetAxis(int actionId)
        {
            ActionState state = GetState(actionId, false);
            return state != null ? state.Value : 0f;
        }

        public float GetAxis(string actionName)
        {
            ActionState state = GetState(actionName);
            return state != null ? state.Value : 0f;
        }

        /// <summary>True while any action set with SetButton is pressed.</summary>
        public bool GetAnyButton()
        {
            foreach (ActionState state in _actions.Values)
            {
                if (state.IsButton && state.Value > 0f)
                {
                    return true;
                }
            }

            return false;
        }

        internal bool GetAnyButtonDown()
        {
            foreach (ActionState state in _actions.Values)
            {
                if (state.IsButton && IsDown(state))
                {
                    return true;
                }
            }

            return false;
        }

        internal bool GetAnyButtonUp()
        {
            foreach (ActionState state in _actions.Values)
            {
                if (state.IsButton && IsUp(state))
                {
                    return true;
                }
            }

            return false;
        }

        // ---- Input events ----

        public void AddInputEventDelegate(Action<InputActionEventData> callback)
        {
            AddInputEventDelegate(callback, UpdateLoopType.Update);
        }

        /// <summary>
        /// The updateLoop argument is ignored in this stub, so every callback runs from Update at
        /// the start of each frame; in Rewired it picks the update loop, such as Update or
        /// FixedUpdate, that the callback is called in.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop)
        {
            if (callback != null)
            {
                _inputEventDelegates.Add(callback);
            }
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback)
        {
            RemoveInputEventDelegate(callback, UpdateLoopType.Update);
        }

        /// <summary>
        /// The updateLoop argument is ignored here too, so every registration of the callback is
        /// removed; in Rewired it names the update loop that the registration belongs to.
        /// </summary>
        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop)
        {
            _inputEventDelegates.RemoveAll(d => d == callback);
        }

        /// <summary>Called by ReInput at the start of every frame: long presses, then the input event delegates.</summary>
        internal void Update()
        {
            float now = Time.unscaledTime;
            foreach (ActionState state in _actions.Values)
            {
                if (state.Value > 0f && state.LongPressTick < 0 && now - state.PressTime >= LongPressSeconds)
                {
                    state.LongPressTick = ReInput.Tick;
                }
            }

            if (_inputEventDelegates.Count == 0)
            {
                return;
            }

            List<int> actionIds = new List<int>(_actions.Keys);
            foreach (int actionId in actionIds)
            {
                foreach (Action<InputActionEventData> callback in _inputEventDelegates.ToArray())
                {
                    if (_inputEventDelegates.Contains(callback))
                    {
                        callback(new InputActionEventData(this, actionId));
                    }
                }
            }
        }

        /// <summary>The controllers assigned to a player.</summary>
        public sealed class ControllerHelper
        {
            private readonly Player _player;
            private readonly List<Controller> _controllers = new List<Controller>();
            private Controller _lastActive;

            internal ControllerHelper(Player player)
            {
                _player = player;
                maps = new MapHelper();
            }

            public MapHelper maps { get; }

            public IEnumerable<Controller> Controllers => _controllers;

            public IList<Joystick> Joysticks
            {
                get
                {
                    List<Joystick> joysticks = new List<Joystick>();
                    foreach (Controller controller in _controllers)
                    {
                        if (controller is Joystick joystick)
                        {
                            joysticks.Add(joystick);
                        }
                    }

                    return joysticks;
                }
            }

            public int joystickCount => Joysticks.Count;

            public bool hasKeyboard => _controllers.Exists(c => c.type == ControllerType.Keyboard);

            public bool hasMouse => _controllers.Exists(c => c.type == ControllerType.Mouse);

            /// <summary>The one keyboard (hasKeyboard tells whether it is assigned to this player).</summary>
            public Keyboard Keyboard => ReInput.controllers?.Keyboard;

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null)
                {
                    return;
                }

                if (removeFromOtherPlayers && ReInput.players != null)
                {
                    foreach (Player other in ReInput.players.AllPlayers)
                    {
                        if (other != _player)
                        {
                            other.controllers.Remove(controller);
                        }
                    }
                }

                if (!_controllers.Contains(controller))
                {
                    _controllers.Add(controller);
                }
            }

            public bool ContainsController(Controller controller)
            {
                return controller != null && _controllers.Contains(controller);
            }

            public Controller GetLastActiveController()
            {
                return _lastActive;
            }

            private void Remove(Controller controller)
            {
                _controllers.Remove(controller);
                if (_lastActive == controller)
                {
                    _lastActive = null;
                }
            }

            /// <summary>Input set on the player counts as coming from the controller assigned to it last.</summary>
            internal void MarkActive()
            {
                if (_controllers.Count > 0)
                {
                    _lastActive = _controllers[_controllers.Count - 1];
                    ReInput.LastActiveController = _lastActive;
                }
            }
        }

        /// <summary>The player's controller maps (plain: no input data is loaded, so there are none).</summary>
        public sealed class MapHelper
        {
            internal MapHelper()
            {
            }

            public int GetElementMapsWithAction(Controller controller, string actionName, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                results?.Clear();
                return 0;
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps)
            {
                return Array.Empty<ActionElementMap>();
            }

            public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, string actionName, bool skipDisabledMaps)
            {
                return Array.Empty<ActionElementMap>();
            }

            /// <summary>
            /// The body is empty in this stub, so the player's maps stay empty, whereas Rewired
            /// loads the default maps for that controller type from its input data.
            /// </summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
            }
        }
    }
}
