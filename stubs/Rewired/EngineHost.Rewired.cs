// Stand-in for Rewired's input feed: the host's calls that press, hold and release actions, and the input-frame and reset hooks of the stand-in.
using Rewired;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Presses an action's button: down (and held) in the next frame, released at that frame's end.</summary>
        public static void PressAction(string action) => ReInput.PressButton(action);

        /// <summary>Holds an action's button from the next frame on (down in that frame) until ReleaseAction.</summary>
        public static void HoldAction(string action) => ReInput.SetButton(action, true);

        public static void ReleaseAction(string action) => ReInput.SetButton(action, false);

        /// <summary>Sets an axis action's raw value (e.g. "Horizontal Move" to 1 for right); it stays until set again.</summary>
        public static void SetAxis(string action, float value) => ReInput.SetAxis(action, value);

        /// <summary>
        /// Binds an action of player 0 to another keyboard element, as the remap screen (ControlMapper) does;
        /// a UserDataStore saves and loads these bindings.
        /// </summary>
        public static void MapActionToKey(string action, string element)
        {
            var inputAction = ReInput.FindAction(action);
            if (inputAction == null)
            {
                throw new System.ArgumentException($"The input map has no action named '{action}'.", nameof(action));
            }

            ReInput.AllPlayers[0].KeyboardMap[inputAction.id] = element;
        }

        static partial void EndInputFrame()
        {
            ReInput.EndFrame();
            Input.EndFrame();
        }

        static partial void ResetPackages()
        {
            ReInput.ResetAll();
            Input.ResetAll();
            DiscordPresence.PresenceManager.Reset();
            Physics2D.ResetState();
            ResetMediaPackages();
        }
    }
}
