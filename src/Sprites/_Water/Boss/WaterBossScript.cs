using UnityEngine;
using UnityEngine.Events;

namespace Sprites._Water.Boss
{
    /// <summary>
    /// The water floor boss (its object is named "Water Boss"). Its health, hits and death go
    /// through EnnemySystem; Level3Cinematics starts it and, at the end, makes its small tentacle
    /// strike.
    /// </summary>
    public class WaterBossScript : MonoBehaviour
    {
        // Set by Level3Cinematics once the boss has shown its anger.
        internal bool HasBossStarted;

        // Invoked by EnnemySystem when the boss dies.
        [Header("Events")] public UnityEvent dieEvent;

        // Carries the SmallTentacleScript that strikes in the end cinematic.
        [Header("Tentacles")] public GameObject smallTentacle;
    }
}
