// Stand-in for Rewired's user data stores (saving and loading the players' maps through PlayerPrefs): plain code, not the package.
using UnityEngine;

namespace Rewired.Data
{
    /// <summary>A component that saves and loads the user's input maps.</summary>
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();

        public abstract void Load();
    }

    /// <summary>
    /// Keeps each player's keyboard map in PlayerPrefs: one string key an action,
    /// "Rewired.Player{id}.Keyboard.{action}", holding the element name. Load changes only the actions that
    /// have a saved key.
    /// </summary>
    public class UserDataStorePlayerPrefs : UserDataStore
    {
        internal static string Key(Player player, InputAction action) => $"Rewired.Player{player.Id}.Keyboard.{action.name}";

        public override void Save()
        {
            foreach (var player in ReInput.AllPlayers)
            {
                foreach (var action in ReInput.Actions)
                {
                    if (player.KeyboardMap.TryGetValue(action.id, out var element))
                    {
                        PlayerPrefs.SetString(Key(player, action), element);
                    }
                    else
                    {
                        PlayerPrefs.DeleteKey(Key(player, action));
                    }
                }
            }

            PlayerPrefs.Save();
        }

        public override void Load()
        {
            foreach (var player in ReInput.AllPlayers)
            {
                foreach (var action in ReInput.Actions)
                {
                    var key = Key(player, action);
                    if (PlayerPrefs.HasKey(key))
                    {
                        player.KeyboardMap[action.id] = PlayerPrefs.GetString(key);
                    }
                }
            }
        }
    }
}
