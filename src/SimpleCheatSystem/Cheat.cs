using System;
using UnityEngine.Events;

namespace SimpleCheatSystem
{
    /// <summary>
    /// One cheat code, made by CheatFactory: typing its combo invokes onCheatActivated.
    /// </summary>
    [Serializable]
    public class Cheat
    {
        public string name;
        public string combo;

        // A persistent cheat can be typed again and again; the others work once.
        public bool isPersistent;

        public UnityEvent onCheatActivated;
    }
}
