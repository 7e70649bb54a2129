// Stand-in for the Rewired input library's ReInput (a device stand-in: ready while an InputManager
// component lives; its players come from the generated player id constants, no device is attached
// and the keyboard is the only controller until a test plugs in a gamepad with ConnectJoystick).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Rewired.Dev;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        /// <summary>The System player's id.</summary>
        private const int SystemPlayerId = 9999999;

        private static InputManager _owner;
        private static PlayerHelper _players;
        private static ControllerHelper _controllers;
        private static Dictionary<string, int> _actionIds;
        private static List<KeyValuePair<int, FieldInfo>> _playerFields;

        /// <summary>Counts frames (raised by EngineLoop.FrameStarted); the ...Down/...Up forms are measured with it.</summary>
        internal static int Tick;

        internal static Controller LastActiveController;

        public static bool isReady => _players != null;

        public static PlayerHelper players => _players;

        public static ControllerHelper controllers => _controllers;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        /// <summary>
        /// Never raised in this stub, since no gamepad can be unplugged; Rewired raises it when a
        /// controller disconnects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static void Initialize(InputManager owner)
        {
            if (isReady && _owner)
            {
                return;
            }

            ReadGeneratedConstants();
            _owner = owner;
            LastActiveController = null;
            _controllers = new ControllerHelper();
            List<Player> players = new List<Player>();
            Player system = null;
            foreach (KeyValuePair<int, FieldInfo> entry in _playerFields)
            {
                PlayerIdFieldInfoAttribute info = entry.Value.GetCustomAttribute<PlayerIdFieldInfoAttribute>();
                Player player = new Player(entry.Key, info.friendlyName);
                if (entry.Key == SystemPlayerId)
                {
                    system = player;
                }
                else
                {
                    players.Add(player);
                }
            }

            _players = new PlayerHelper(system ?? new Player(SystemPlayerId, "System"), players);
            EngineLoop.FrameStarted -= OnFrameStarted;
            EngineLoop.FrameStarted += OnFrameStarted;
        }

        /// <summary>
        /// Stand-in only (not in the library): plugs in a gamepad and assigns it to owner (none when null), as the
        /// library's auto-assignment would, then raises ControllerConnectedEvent.
        /// </summary>
        public static Joystick ConnectJoystick(Player owner)
        {
            Joystick joystick = new Joystick(_controllers.Joysticks.Count);
            _controllers.Joysticks.Add(joystick);
            owner?.controllers.AddController(joystick, true);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
            return joystick;
        }

        internal static void Shutdown(InputManager owner)
        {
            if (_owner != owner)
            {
                return;
            }

            EngineLoop.FrameStarted -= OnFrameStarted;
            _owner = null;
            _players = null;
            _controllers = null;
            LastActiveController = null;
        }

        private static void OnFrameStarted()
        {
            Tick++;
            if (_players == null)
            {
                return;
            }

            foreach (Player player in _players.AllPlayers)
            {
                player.Update();
            }
        }

        /// <summary>Looks an action up by the name of its generated id constant.</summary>
        internal static bool TryGetActionId(string actionName, out int actionId)
        {
            actionId = -1;
            return actionName != null && _actionIds != null && _actionIds.TryGetValue(actionName, out actionId);
        }

        /// <summary>
        /// With no input data, the actions and players are those of the generated id constants
        /// (fields marked with the Rewired.Dev attributes) in the assemblies that use this one.
        /// </summary>
        private static void ReadGeneratedConstants()
        {
            if (_actionIds != null)
            {
                return;
            }

            _actionIds = new Dictionary<string, int>();
            _playerFields = new List<KeyValuePair<int, FieldInfo>>();
            string self = typeof(ReInput).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == self))
                {
                    continue;
                }

                foreach (Type type in GetTypes(assembly))
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (field.FieldType != typeof(int))
                        {
                            continue;
                        }

                        if (field.IsDefined(typeof(ActionIdFieldInfoAttribute), false))
                        {
                            _actionIds[field.Name] = (int)field.GetValue(null);
                        }

                        if (field.IsDefined(typeof(PlayerIdFieldInfoAttribute), false))
                        {
                            _playerFields.Add(new KeyValuePair<int, FieldInfo>((int)field.GetValue(null), field));
                        }
                    }
                }
            }

            _playerFields.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        public sealed class PlayerHelper
        {
            internal PlayerHelper(Player systemPlayer, List<Player> players)
            {
                SystemPlayer = systemPlayer;
                Players = new ReadOnlyCollection<Player>(players);
                List<Player> all = new List<Player> { systemPlayer };
                all.AddRange(players);
                AllPlayers = new ReadOnlyCollection<Player>(all);
            }

            /// <summary>The players, without the System player.</summary>
            public IList<Player> Players { get; }

            /// <summary>The System player and the players.</summary>
            public IList<Player> AllPlayers { get; }

            public Player SystemPlayer { get; }

            public int playerCount => Players.Count;

            public Player GetPlayer(int playerId)
            {
                foreach (Player player in AllPlayers)
                {
                    if (player.id == playerId)
                    {
                        return player;
                    }
                }

                return null;
            }

            public IList<Player> GetPlayers()
            {
                return Players;
            }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper()
            {
                Keyboard = new Keyboard();
            }

            public Keyboard Keyboard { get; }

            internal List<Joystick> Joysticks { get; } = new List<Joystick>();

            /// <summary>
            /// Rewired checks the buttons of the attached controllers. This stub instead reports
            /// actions pressed with SetButton on any player, the System player included, and
            /// GetAnyButtonUp below does the same for releases.
            /// </summary>
            public bool GetAnyButtonDown()
            {
                foreach (Player player in _players.AllPlayers)
                {
                    if (player.GetAnyButtonDown())
                    {
                        return true;
                    }
                }

                return false;
            }

            public bool GetAnyButtonUp()
            {
                foreach (Player player in _players.AllPlayers)
                {
                    if (player.GetAnyButtonUp())
                    {
                        return true;
                    }
                }

                return false;
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                foreach (Controller controller in GetControllers(controllerType))
                {
                    if (controller.id == controllerId)
                    {
                        return controller;
                    }
                }

                return null;
            }

            /// <summary>The keyboard for Keyboard, the plugged-in gamepads for Joystick; no other device is attached.</summary>
            public Controller[] GetControllers(ControllerType controllerType)
            {
                if (controllerType == ControllerType.Joystick)
                {
                    return Joysticks.ToArray();
                }

                return controllerType == ControllerType.Keyboard ? new Controller[] { Keyboard } : new Controller[0];
            }

            /// <summary>The controller of the last input set on a player; null when there was none.</summary>
            public Controller GetLastActiveController()
            {
                return LastActiveController;
            }

            /// <summary>The last active controller's type; Keyboard when there was none.</summary>
            public ControllerType GetLastActiveControllerType()
            {
                return LastActiveController != null ? LastActiveController.type : ControllerType.Keyboard;
            }

            public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
            {
                if (controller == null || controller.type != controllerType)
                {
                    return false;
                }

                foreach (Player player in _players.AllPlayers)
                {
                    if (player.controllers.ContainsController(controller))
                    {
                        return true;
                    }
                }

                return false;
            }

            public bool IsControllerAssigned(ControllerType controllerType, int controllerId)
            {
                return IsControllerAssigned(controllerType, GetController(controllerType, controllerId));
            }
        }
    }
}
