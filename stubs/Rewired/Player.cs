// Stand-in for Rewired's Player (button and axis queries, the player's keyboard map): plain code, not the package.
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>
    /// A player: reads the actions' state the host feeds, and owns the keyboard map (action id -> element
    /// name), which starts as the input map and can be changed (remap) and saved/loaded by a UserDataStore.
    /// </summary>
    public sealed class Player
    {
        internal readonly Dictionary<int, string> KeyboardMap = new Dictionary<int, string>();

        internal Player(int id)
        {
            Id = id;
            controllers = new ControllerHelper(this);
            foreach (var action in ReInput.Actions)
            {
                if (action.KeyboardElement != null)
                {
                    KeyboardMap[action.id] = action.KeyboardElement;
                }
            }
        }

        internal int Id { get; }

        public ControllerHelper controllers { get; }

        /// <summary>True only in the frame after the action's button was pressed.</summary>
        public bool GetButtonDown(string actionName) => ReInput.IsDown(actionName);

        /// <summary>The action's raw axis value as the host set it (0 until set).</summary>
        public float GetAxisRaw(string actionName) => ReInput.AxisRaw(actionName);

        /// <summary>
        /// True while a press of the action is going on, from the frame it went down until the frame it is
        /// released. PlayerSystem.BowAttack waits in a loop while this is true and shoots once the press ends,
        /// so a one-frame press shoots at the end of the wind-up and a hold shoots on release.
        /// </summary>
        public bool GetButtonShortPress(string actionName) => ReInput.IsHeld(actionName);

        /// <summary>
        /// True every frame the action's button is held after a press (down frame included). PlayerSystem
        /// widens the view while "View" is held this way and eases it back once released.
        /// </summary>
        public bool GetButtonSinglePressHold(string actionName) => ReInput.IsHeld(actionName);

        public sealed class ControllerHelper
        {
            internal ControllerHelper(Player player)
            {
                maps = new MapHelper(player);
            }

            public MapHelper maps { get; }

            public sealed class MapHelper
            {
                private readonly Player _player;

                internal MapHelper(Player player) => _player = player;

                /// <summary>
                /// The first element mapped to the action in the player's maps (here the keyboard map, the only
                /// one; all its maps are enabled, so skipDisabled changes nothing), or null if none is.
                /// </summary>
                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabled) =>
                    _player.KeyboardMap.TryGetValue(actionId, out var element)
                        ? new ActionElementMap(actionId, element)
                        : null;
            }
        }
    }

    /// <summary>One binding of a map: an action to a controller element.</summary>
    public sealed class ActionElementMap
    {
        internal ActionElementMap(int actionId, string elementIdentifierName)
        {
            ActionId = actionId;
            this.elementIdentifierName = elementIdentifierName;
        }

        internal int ActionId { get; }

        /// <summary>The element's name as the glyph table knows it, e.g. "Space" or "Left Shift".</summary>
        public string elementIdentifierName { get; }
    }
}
