using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimpleCheatSystem
{
    /// <summary>
    /// Reads the letters typed on the keyboard and, when they end with a cheat's combo, invokes
    /// that cheat. CheatFactory gives the cheats through SetCheatLibrary before adding the engine.
    /// </summary>
    public class CheatEngine : MonoBehaviour
    {
        private static List<Cheat> CheatList = new List<Cheat>();

        private List<Cheat> _cheats;
        private string _typedLetters = "";
        private int _longestCombo;

        public static void SetCheatLibrary(List<Cheat> cheats)
        {
            CheatList = cheats;
        }

        private void Awake()
        {
            // A copy of the library, so a cheat that works once can be taken out of it.
            _cheats = new List<Cheat>(CheatList);
            foreach (var cheat in _cheats)
            {
                if (cheat.combo.Length > _longestCombo)
                {
                    _longestCombo = cheat.combo.Length;
                }
            }
        }

        private void Update()
        {
            // inputString holds the characters typed since the last frame.
            foreach (var letter in Input.inputString)
            {
                switch (letter)
                {
                    // Backspace rubs out the last letter, Enter starts again.
                    case '\b':
                        if (_typedLetters.Length > 0)
                        {
                            _typedLetters = _typedLetters.Substring(0, _typedLetters.Length - 1);
                        }

                        break;
                    case '\n':
                    case '\r':
                        _typedLetters = "";
                        break;
                    default:
                        _typedLetters += char.ToLowerInvariant(letter);
                        break;
                }
            }

            // Only the last letters can end a combo, so older ones are dropped.
            if (_typedLetters.Length > _longestCombo)
            {
                _typedLetters = _typedLetters.Substring(_typedLetters.Length - _longestCombo);
            }

            // Searched from the end, so of two cheats with the same combo the last one added is
            // the one invoked.
            for (var i = _cheats.Count - 1; i >= 0; i--)
            {
                var cheat = _cheats[i];
                if (!_typedLetters.EndsWith(cheat.combo.ToLowerInvariant(), StringComparison.Ordinal))
                {
                    continue;
                }

                _typedLetters = "";
                if (!cheat.isPersistent)
                {
                    _cheats.RemoveAt(i);
                }

                cheat.onCheatActivated.Invoke();
                return;
            }
        }
    }
}
