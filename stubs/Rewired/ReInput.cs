// Stand-in for Rewired's input manager (ReInput: players, actions, the user data store): plain code, not the package.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rewired.Data;
using Object = UnityEngine.Object;

namespace Rewired
{
    /// <summary>
    /// The input manager. Its actions and their keyboard elements come from the game's input map,
    /// Input/InputMap.txt next to the game's code (lines "Action=Element"; an action's id is its place among
    /// those lines, from 0). A missing file means no actions and no mappings. The state of each action
    /// (held, down this frame, axis value) is fed by the host through EngineHost.PressAction and friends.
    /// </summary>
    public static class ReInput
    {
        /// <summary>The one player the game's input manager defines.</summary>
        private const int PlayerCount = 1;

        private static List<InputAction> _actions;
        private static readonly Dictionary<string, ActionState> _states = new Dictionary<string, ActionState>();
        private static readonly HashSet<string> _reportedUnknown = new HashSet<string>();
        private static Player[] _players;

        public static PlayerHelper players { get; } = new PlayerHelper();

        public static MappingHelper mapping { get; } = new MappingHelper();

        /// <summary>The data store that keeps the user's maps: the UserDataStore component of the loaded scene, if any.</summary>
        public static UserDataStore userDataStore => Object.FindObjectOfType<UserDataStore>();

        /// <summary>The actions of the input map, in id order.</summary>
        internal static IReadOnlyList<InputAction> Actions => ActionList;

        private static List<InputAction> ActionList => _actions ??= LoadInputMap(DefaultInputMapPath);

        internal static string DefaultInputMapPath => Path.Combine(AppContext.BaseDirectory, "Input", "InputMap.txt");

        internal static Player[] AllPlayers
        {
            get
            {
                if (_players == null)
                {
                    _players = new Player[PlayerCount];
                    for (var i = 0; i < PlayerCount; i++)
                    {
                        _players[i] = new Player(i);
                    }
                }

                return _players;
            }
        }

        /// <summary>Reads an input map: one "Action=Element" a line; blank lines and lines starting with '#' are skipped.</summary>
        internal static List<InputAction> LoadInputMap(string path)
        {
            var actions = new List<InputAction>();
            if (!File.Exists(path))
            {
                return actions;
            }

            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                var equals = line.IndexOf('=');
                var name = (equals < 0 ? line : line.Substring(0, equals)).Trim();
                var element = equals < 0 ? "" : line.Substring(equals + 1).Trim();
                if (name.Length == 0 || actions.Exists(a => a.name == name))
                {
                    continue;
                }

                actions.Add(new InputAction(actions.Count, name, element.Length == 0 ? null : element));
            }

            return actions;
        }

        internal static InputAction FindAction(string name) =>
            name == null ? null : ActionList.Find(a => a.name == name);

        #region Action state (host side)

        private sealed class ActionState
        {
            public bool Held;
            public bool Down;
            public bool ReleaseAtEndOfFrame;
            public float Axis;
        }

        private static ActionState HostState(string action)
        {
            if (FindAction(action) == null)
            {
                throw new ArgumentException($"The input map has no action named '{action}'.", nameof(action));
            }

            if (!_states.TryGetValue(action, out var state))
            {
                state = new ActionState();
                _states[action] = state;
            }

            return state;
        }

        /// <summary>Holds (true) or releases (false) an action's button. Going from released to held makes it down for the next frame.</summary>
        internal static void SetButton(string action, bool held)
        {
            var state = HostState(action);
            if (held && !state.Held)
            {
                state.Down = true;
            }

            state.Held = held;
            state.ReleaseAtEndOfFrame = false;
        }

        /// <summary>A press: the button is down and held in the next frame, then released at that frame's end.</summary>
        internal static void PressButton(string action)
        {
            var state = HostState(action);
            state.Held = true;
            state.Down = true;
            state.ReleaseAtEndOfFrame = true;
        }

        /// <summary>Sets an axis action's raw value (e.g. -1, 0, 1 for a key pair); it stays until set again.</summary>
        internal static void SetAxis(string action, float value) => HostState(action).Axis = value;

        /// <summary>Called at the end of each frame: down flags last one frame, and presses are released.</summary>
        internal static void EndFrame()
        {
            foreach (var state in _states.Values)
            {
                state.Down = false;
                if (state.ReleaseAtEndOfFrame)
                {
                    state.Held = false;
                    state.ReleaseAtEndOfFrame = false;
                }
            }
        }

        /// <summary>Clears all action state, unknown-name reports and players (their maps go back to the input map).</summary>
        internal static void ResetAll()
        {
            _states.Clear();
            _reportedUnknown.Clear();
            _players = null;
        }

        #endregion

        #region Action state (script side)

        /// <summary>True while the action's button is held.</summary>
        internal static bool IsHeld(string action) => Read(action)?.Held ?? false;

        /// <summary>True in the one frame after the action's button went from released to held.</summary>
        internal static bool IsDown(string action) => Read(action)?.Down ?? false;

        internal static float AxisRaw(string action) => Read(action)?.Axis ?? 0f;

        private static ActionState Read(string action)
        {
            if (FindAction(action) == null)
            {
                // As Rewired does for a name that is not an action: an error (once per name here) and no input.
                if (_reportedUnknown.Add(action ?? "(null)"))
                {
                    Debug.LogError($"Rewired: no action named '{action}' exists in the input map.");
                }

                return null;
            }

            return _states.TryGetValue(action, out var state) ? state : null;
        }

        #endregion

        public sealed class PlayerHelper
        {
            internal PlayerHelper()
            {
            }

            /// <summary>The player with that id, or null if the input manager has no such player.</summary>
            public Player GetPlayer(int playerId) =>
                playerId >= 0 && playerId < AllPlayers.Length ? AllPlayers[playerId] : null;
        }

        public sealed class MappingHelper
        {
            internal MappingHelper()
            {
            }

            /// <summary>The action of that name, or null if the input map has none.</summary>
            public InputAction GetAction(string actionName) => FindAction(actionName);
        }
    }

    /// <summary>An action of the input map.</summary>
    public sealed class InputAction
    {
        internal InputAction(int id, string name, string keyboardElement)
        {
            this.id = id;
            this.name = name;
            KeyboardElement = keyboardElement;
        }

        public int id { get; }

        public string name { get; }

        /// <summary>The keyboard element the input map binds to this action (null if none).</summary>
        internal string KeyboardElement { get; }
    }
}
