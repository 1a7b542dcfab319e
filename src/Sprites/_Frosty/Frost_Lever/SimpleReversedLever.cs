/*
 * Runs a lever that starts its doors and trapdoors open and closes them when the player presses
 * Attack inside its trigger. With time above 0 they reopen after that many seconds and the lever
 * becomes usable again; with 0 it fires its event and destroys the door objects two seconds later,
 * staying used. Only objects whose names contain "door" are driven, and the light indicators
 * switch on at close and off at reopen. A help prompt shows while the player stands by a usable
 * lever.
 */
using System.Collections;
using Scenes.History._4___Frosty_Falls;
using Sprites._Frosty.Gargoyle;
using Sprites._Main_character.Scripts;
using Sprites.Objects.Light_indicator;
using UnityEngine;
using UnityEngine.Events;

namespace Sprites._Frosty.Frost_Lever
{
    public class SimpleReversedLever : MonoBehaviour
    {
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Use = Animator.StringToHash("Use");
        private static readonly int Closing = Animator.StringToHash("Closing");
        private static readonly int Reuse = Animator.StringToHash("Reuse");

        /// <summary>
        /// Every entry needs an Animator and a BoxCollider2D, since Awake fetches both; open means
        /// the Open trigger with the collider off.
        /// </summary>
        public GameObject[] objectsToControl;
        public LightIndicatorScript[] lightsIndicators;
        public UnityEvent eventToTrigger;
        
        /// <summary>
        /// Above 0 while the 5 second arrow cooldown runs, blocking new direction arrows.
        /// </summary>
        private float _indicatorCooldown;
        
        [Header("Timed lever (0 = Not timed)")] public float time;
        
        private bool _isAlreadyActive;
        private Animator _animator;


        private void Awake()
        {
            _animator = GetComponent<Animator>();

            foreach (var item in objectsToControl)
            {
                item.GetComponent<Animator>().SetTrigger(Open);
                item.GetComponent<BoxCollider2D>().enabled = false;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The help prompt is shown only while _isAlreadyActive is false, that is, while the
            // lever can be used.
            if (!other.CompareTag("Player") || _isAlreadyActive) return;
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(true, "lever");
        }
        
        private void OnTriggerStay2D(Collider2D other)
        {
            // GetButtonDown is true only on the press frame, so one press uses the lever once;
            // _isAlreadyActive blocks repeats until a timed reset.
            if (!other.CompareTag("Player") || !other.GetComponent<PlayerSystem>().GlobalVariables.GetPlayer().GetButtonDown("Attack") || _isAlreadyActive) return;
            
            _isAlreadyActive = true;
            var doorCount = 0;
            var trapCount = 0;
            
            foreach (var item in objectsToControl)
            {
                if (item.name.ToLower().Contains("door"))
                {
                    // Only doors 10 or more units away get an arrow. IndicatorCooldown runs to its
                    // first yield inside StartCoroutine, setting the cooldown to 5 at once, so at
                    // most one arrow appears per use even with several far doors.
                    if (Vector2.Distance(transform.position, item.transform.position) >= 10 && _indicatorCooldown <= 0)
                    {
                        StartCoroutine(IndicatorCooldown());
                    
                        var objectPosition = transform.position;
                        var dir = (Vector2)item.transform.position - (Vector2)objectPosition;
                        dir.Normalize();
                        
                        var indicatorArrow = Instantiate(other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().indicatorArrow, objectPosition, Quaternion.identity);
                        var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                        // The arrow turns by the direction angle plus 270 degrees: a door straight
                        // to the right (0) gives 270, one straight above (90) gives 360.
                        indicatorArrow.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
                    }
                    
                    item.GetComponent<Animator>().SetTrigger(Closing);
                    item.GetComponent<BoxCollider2D>().enabled = true;

                    // Names with "trap" add one in total however many there are; the rest add one
                    // each. Two doors and a trapdoor with time 5 read "closed 3 doors/trapdoors
                    // for 5 seconds".
                    if (item.name.ToLower().Contains("trap")) trapCount = 1;
                    else doorCount += 1;
                }
            }
            
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.OpenLight());
            
            other.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem().NewXpMessage(0, "closed " + (doorCount + trapCount) + (doorCount + trapCount > 1 ? " doors/trapdoors " : " door/trapdoor ") + (time > 0 ? "for " + time.ToString() + " seconds" : ""));
            
            _animator.SetTrigger(Use);

            if (GetComponent<AudioSource>() != null) GetComponent<AudioSource>().Play();
            // Timed levers reopen later; untimed ones take the one-way removal path.
            StartCoroutine(time > 0 ? TimerOnObject() : DeleteObject(other.GetComponent<PlayerSystem>().GlobalVariables));
                
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "lever");
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || _isAlreadyActive) return;
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "lever");
        }

        /// <summary>
        /// Counts down frame by frame, then reopens the doors, turns the lights off and clears
        /// _isAlreadyActive so the lever works again.
        /// </summary>
        private IEnumerator TimerOnObject()
        {
            var timer = time;

            while (timer > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            
            foreach (var item in objectsToControl)
            {
                if (item.name.ToLower().Contains("door"))
                {
                    item.GetComponent<Animator>().SetTrigger(Open);
                    item.GetComponent<BoxCollider2D>().enabled = false;
                }
            }
            
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.CloseLight());
            
            _animator.SetTrigger(Reuse);
            _isAlreadyActive = false;
        }

        /// <summary>
        /// Fires the event at once, then after 2 seconds grants 10 XP and destroys every door
        /// object; _isAlreadyActive stays true, so the lever is spent.
        /// </summary>
        private IEnumerator DeleteObject(GlobalVariables globalVariables)
        {
            eventToTrigger.Invoke();
            
            yield return new WaitForSeconds(2f);
            globalVariables.GetXpSystem().NewXpMessage(10, "Door/Trapdoor closed");
            
            foreach (var item in objectsToControl) if (item.name.ToLower().Contains("door")) Destroy(item, 0f);
        }
        
        /// <summary>
        /// Runs for 5 seconds and loops while at or above 0, so it ends slightly negative, which
        /// the check in OnTriggerStay2D treats as expired.
        /// </summary>
        private IEnumerator IndicatorCooldown() //Empêche les indicateurs de milles abords
        {
            _indicatorCooldown = 5f;
            
            while (_indicatorCooldown >= 0)
            {
                _indicatorCooldown -= Time.deltaTime;
                yield return null;
            }
        }
    }
}
