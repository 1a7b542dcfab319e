using UnityEngine;
using UnityEngine.Events;

namespace Sprites._Jungle._Boss
{
    /// <summary>
    /// The jungle floor boss ("Jungle Boss" in its EnnemySystem). Its health, hits and death go
    /// through EnnemySystem; Level2Cinematics starts it once it has dropped in.
    /// </summary>
    public class JungleBossIa : MonoBehaviour
    {
        // Set by Level2Cinematics at the end of the boss entrance.
        internal bool HasBossStarted;

        // Invoked by EnnemySystem when the boss dies.
        [Header("Events")] public UnityEvent dieEvent;
    }
}
