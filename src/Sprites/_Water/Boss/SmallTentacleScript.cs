using System.Collections;
using UnityEngine;

namespace Sprites._Water.Boss
{
    /// <summary>
    /// The water boss's small tentacle ("Tentacle" in its name, so EnnemySystem gives it no Hit
    /// animation). Level3Cinematics makes it strike at the end of the fight.
    /// </summary>
    public class SmallTentacleScript : MonoBehaviour
    {
        private static readonly int AttackTrigger = Animator.StringToHash("Attack");

        // Seconds from the start of the strike until it lands.
        private const float StrikeTime = 1f;

        /// <summary>
        /// One strike: the tentacle shows and plays its attack; when it lands, the camera shakes if
        /// shakeCamera is set. Runs as a coroutine of the caller, so it also runs while the
        /// tentacle is hidden.
        /// </summary>
        public IEnumerator Attack(bool shakeCamera)
        {
            gameObject.SetActive(true);
            GetComponent<Animator>().SetTrigger(AttackTrigger);
            yield return new WaitForSeconds(StrikeTime);

            if (shakeCamera)
            {
                FindObjectOfType<GlobalVariables>().CameraShake(0.5f);
            }
        }
    }
}
