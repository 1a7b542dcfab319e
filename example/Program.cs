// The start: does the host's part for the game's scripts. It registers a builder for each scene, loads
// "Launch Screen" and runs commands read from standard input, one a line, printing what the screen shows.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Main runs the read loop, Run turns one line into EngineHost calls, and Screen renders the
    /// live text objects as a report. All three act on state held by EngineHost, which Main reads
    /// again after every accepted command.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed once at start, and again after "unknown command; " for each line Run rejects.
        /// </summary>
        private const string Help =
            "commands, one a line: a number (seconds to wait), a key (Return, JoystickButton0, ...), an action " +
            "(Jump, Attack, Bow, Dash, View, Pause, ...), hold/release <key or action>, axis <action> <value>, " +
            "type <letters>, submit, joystick <name>, focus on|off, quit";

        /// <summary>
        /// Always returns 0. The loop ends at the end of input, at a "quit" line, or once a command
        /// has set EngineHost.QuitRequested, which is tested before the next line is read.
        /// </summary>
        public static int Main(string[] args)
        {
            // The preferences file is chosen before any scene is registered or loaded.
            var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            EngineHost.UsePreferencesFile(Path.Combine(home, "platformer", "prefs.txt"));
            // Registration comes before LoadScene, which names "Launch Screen", one of the
            // registered scenes.
            SceneBuilders.Register();
            EngineHost.LoadScene("Launch Screen");
            Console.WriteLine(Help);
            Console.Write(Screen());
            string line;
            // These count the log entries and opened URLs already dealt with. Each round prints
            // only what lies past them, then catches up. Log entries from loading the launch
            // screen are counted here and never printed, while opened starts at 0. Example: with 3
            // entries logged, a command that adds 2 prints those 2 and leaves logged at 5.
            var logged = EngineHost.Log.Count;
            var opened = 0;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // Blank lines are skipped with no echo and no new screen.
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line == "quit")
                {
                    break;
                }

                Console.WriteLine("> " + line);
                // A rejected line prints no screen and leaves both counts alone, so anything new
                // shows after the next accepted command.
                if (!Run(line))
                {
                    Console.WriteLine("unknown command; " + Help);
                    continue;
                }

                Console.Write(Screen());
                foreach (var entry in EngineHost.Log.Skip(logged))
                {
                    Console.WriteLine("log: " + entry);
                }

                logged = EngineHost.Log.Count;
                foreach (var url in EngineHost.OpenedUrls.Skip(opened))
                {
                    Console.WriteLine("opened URL: " + url);
                }

                opened = EngineHost.OpenedUrls.Count;
            }

            return 0;
        }

        /// <summary>Runs one command; false when it is not one.</summary>
        public static bool Run(string line)
        {
            // The split gives at most two parts, the first word and everything after it, so "hold
            // Ladder Vertical" keeps "Ladder Vertical" whole as rest.
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            // Numbers are tested first, on the whole line and with the invariant culture. So "0.5"
            // waits half a second in any locale, and a plain "2" waits instead of being read as a
            // numeric KeyCode. No Step follows a wait, unlike every other command.
            if (float.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
            {
                EngineHost.Wait(seconds);
                return true;
            }

            switch (words[0])
            {
                case "hold":
                case "release":
                    var held = words[0] == "hold";
                    // Enum.TryParse here is case-sensitive. A word that is not a KeyCode name is
                    // passed on as an action without checking it against SceneBuilders.Actions.
                    if (Enum.TryParse<KeyCode>(rest, out var heldKey))
                    {
                        if (held) EngineHost.HoldKey(heldKey);
                        else EngineHost.ReleaseKey(heldKey);
                    }
                    else if (held) EngineHost.HoldAction(rest);
                    else EngineHost.ReleaseAction(rest);

                    EngineHost.Step();
                    return true;
                case "axis":
                    // The last word is the value and the words before it name the action, so "axis
                    // Horizontal Move -1" sets "Horizontal Move" to -1. A value that is not a
                    // number makes float.Parse throw instead of Run returning false.
                    var parts = rest.Split(' ');
                    EngineHost.SetAxis(string.Join(" ", parts.Take(parts.Length - 1)),
                        float.Parse(parts.Last(), CultureInfo.InvariantCulture));
                    EngineHost.Step();
                    return true;
                case "type":
                    EngineHost.TypeText(rest);
                    EngineHost.Step();
                    return true;
                case "submit":
                    EngineHost.Submit();
                    EngineHost.Step();
                    return true;
                case "joystick":
                    // An empty rest clears the joystick list; otherwise the whole rest, spaces
                    // included, is one name.
                    EngineHost.SetJoystickNames(rest.Length == 0 ? new string[0] : new[] { rest });
                    EngineHost.Step();
                    return true;
                case "focus":
                    // Only the exact word "off" clears focus; "focus" alone or any other word sets
                    // it.
                    EngineHost.SetFocus(rest != "off");
                    EngineHost.Step();
                    return true;
            }

            // A name that is a KeyCode is pressed as that key, even when an action has the same
            // name.
            if (Enum.TryParse<KeyCode>(line, out var key) && !int.TryParse(line, out _))
            {
                EngineHost.PressKey(key);
                EngineHost.Step();
                return true;
            }

            // This is the last fallback: only names listed in SceneBuilders.Actions, matched
            // exactly, count, and anything else is unknown.
            if (!SceneBuilders.Actions.Contains(line))
            {
                return false;
            }

            EngineHost.PressAction(line);
            EngineHost.Step();
            return true;
        }

        /// <summary>What the screen would show: the scene, the texts of active text objects, the selected element.</summary>
        public static string Screen()
        {
            // The header line comes first; each text follows indented by two spaces, in the order
            // FindObjectsOfType returns them.
            var text = "scene: " + SceneManager.GetActiveScene().name + "\n";
            foreach (var t in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                // FindObjectsOfType leaves out inactive objects. Disabled components and empty
                // texts are skipped too, and line breaks become " / " so each object fits on one
                // line.
                if (t.enabled && !string.IsNullOrEmpty(t.text))
                {
                    text += $"  {t.gameObject.name}: {t.text.Replace("\n", " / ")}\n";
                }
            }

            // In a scene without an EventSystem, current is null and no selected line is added.
            var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            if (selected != null)
            {
                text += "  selected: " + selected.name + "\n";
            }

            return text;
        }
    }
}
