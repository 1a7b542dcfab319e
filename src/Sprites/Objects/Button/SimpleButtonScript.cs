using System.Collections;
using Rewired;
using Sprites._Main_character.Scripts;
using Sprites.Objects.Light_indicator;
using UnityEngine;
using UnityEngine.Events;

namespace Sprites.Objects.Button
{
    /// <summary>
    /// Pressure button. A player landing on it opens every door in objectsToControl, and this
    /// happens only once.
    /// </summary>
    public class SimpleButtonScript : MonoBehaviour
    {
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Press = Animator.StringToHash("Press");
        public GameObject[] objectsToControl;
        public LightIndicatorScript[] lightsIndicators;
        public UnityEvent eventToTrigger;
        private float _indicatorCooldown;

        private bool _hasBeenActivated;

        /// <summary>
        /// Entering only shows the help prompt. The press needs IsJumping to be true at the moment
        /// of entry, so walking on does nothing.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //if is from another thing that the other, or has already been activated, stop the function
            if (!other.CompareTag("Player") || _hasBeenActivated) return;

            //activate the player hud with setted InstantiateHelpButton
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(true, "button");
            //control that the player is jumping
            if (!other.GetComponent<Animator>().GetBool(IsJumping)) return;
            // Set before any effect so later triggers, from this player or another, return early.
            _hasBeenActivated = true;
            //deactivate the player hud with setted InstantiateHelpButton
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "button");

            //activate the press animation
            GetComponent<Animator>().SetTrigger(Press);
            //launch every script that are attached with the same UnityEvent
            eventToTrigger.Invoke();

            var doorNum = 0;
            var trapDoorNum = 0;
            //its going to control every GameObject in the gameObject Array
            foreach (var t in objectsToControl)
                //if it concern doors, activate the opening animation and disable the collider so its possible for the player to pass
                if (t.name.ToLower().Contains("door"))
                {
                    t.GetComponent<Animator>().SetTrigger(Open);
                    t.GetComponent<BoxCollider2D>().enabled = false;
                    // Trapdoors count at most once, while regular doors add up.
                    if (t.name.ToLower().Contains("trap"))
                        trapDoorNum = 1;
                    else
                        doorNum++;

                    //if theres a door, its double control to be sure that the door isn't too close to the player  you wouldn't need an arrow to see where is the door indeed
                    //distance between player gameObject and the door that need to be opened
                    if (Vector3.Distance((Vector2) transform.position, (Vector2) t.transform.position) >= 10f &&
                        _indicatorCooldown <= 0)
                    {
                        // StartCoroutine runs IndicatorCooldown up to its first yield at once, so
                        // the cooldown is already 5 for the next door in this loop. That allows at
                        // most one arrow per press.
                        StartCoroutine(IndicatorCooldown());
                        var playerPosition = transform.position;
                        var lookDirection = (Vector2) t.transform.position - (Vector2) playerPosition;
                        lookDirection.Normalize();

                        var indicatorArrowInstance = Instantiate(
                            other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().indicatorArrow,
                            playerPosition, Quaternion.identity);
                        // Example: a door straight to the right gives atan2 0, angle 90 and a z
                        // rotation of 270. A door straight above gives 360.
                        var angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg + 90;
                        indicatorArrowInstance.transform.rotation =
                            Quaternion.Euler(Vector3.forward * (180f + angle));
                    }
                }

            foreach (var lightsIndicator in lightsIndicators) StartCoroutine(lightsIndicator.OpenLight());

            //parameeters: xp value, string that will be displayed
            other.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem().NewXpMessage(0,
                "opened " + (doorNum + trapDoorNum) +
                (doorNum + trapDoorNum > 1 ? " doors/trapdoors " : " door/trapdoor "));
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "button");
            //start the deleting process
            StartCoroutine(DeleteObject(other.GetComponent<PlayerSystem>().GlobalVariables));
        }


        private void OnTriggerExit2D(Collider2D other)
        {
            //if is from another thing that the other, or has already been activated, stop the function
            if (!other.CompareTag("Player") || _hasBeenActivated) return;
            //deactivate the player hud with setted InstantiateHelpButton
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "button");
        }

        /// <summary>
        /// Waits 2 s for the open animation, then awards 10 XP and destroys every door in the
        /// array, near or far.
        /// </summary>
        private IEnumerator DeleteObject(GlobalVariables globalVariables)
        {
            //wait for the animation of openning
            yield return new WaitForSeconds(2f);

            //inform the player that the operation is done
            globalVariables.GetXpSystem().NewXpMessage(10, "Door/Trapdoor opened");

            //destroy every door humm troap door
            foreach (var t in objectsToControl)
                if (t.name.ToLower().Contains("door"))
                    Destroy(t, 0f);
        }

        /// <summary>
        /// Counts down from 5 with frame time, which blocks new arrows for about 5 seconds.
        /// </summary>
        private IEnumerator IndicatorCooldown()
        {
            _indicatorCooldown = 5;
            while (_indicatorCooldown >= 0)
            {
                _indicatorCooldown -= Time.deltaTime;
                yield return null;
            }
        }
    }
}
