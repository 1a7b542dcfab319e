/*
 * A lever the player pulls with the Attack button while standing in its trigger. A pull opens
 * every controlled object whose name contains "door", lights the linked indicators, posts an XP
 * message and plays the lever's animation and sound. A positive time makes the pull temporary:
 * TimerOnObject counts down, shows the remaining seconds, then closes the doors, dims the lights
 * and makes the lever usable again. With time 0, DeleteObject invokes eventToTrigger and destroys
 * the doors two seconds later. _isAlreadyActive blocks a second pull and keeps the interact hint
 * hidden.
 */
using System.Collections;
using JetBrains.Annotations;
using Sprites._Main_character.Scripts;
using Sprites.Objects.Light_indicator;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Quaternion = UnityEngine.Quaternion;

namespace Sprites.Objects.Lever
{
    public class SimpleLeverScript : MonoBehaviour
    {
        
        [UsedImplicitly]
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Use = Animator.StringToHash("Use");
        private static readonly int Closing = Animator.StringToHash("Closing");
        private static readonly int Reuse = Animator.StringToHash("Reuse");

        public GameObject[] objectsToControl;
        public LightIndicatorScript[] lightsIndicators;
        public UnityEvent eventToTrigger;
        /// <summary>
        /// Seconds left before another far-door arrow may be shown; it is above zero only while
        /// IndicatorCooldown runs.
        /// </summary>
        private float _indicatorCooldown;

        [Header("Timed lever (0 = Not timed)")]
        public float time;
        
        /// <summary>
        /// Set on a pull and cleared only at the end of TimerOnObject, so an untimed lever stays
        /// used for good.
        /// </summary>
        private bool _isAlreadyActive;
        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || _isAlreadyActive) return;
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(true, "lever");
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Acts on the frame Attack is pressed while overlapping; the flag is set at once, so
            // later physics steps do nothing until it is reset.
            if (!other.CompareTag("Player") || !other.GetComponent<PlayerSystem>().GlobalVariables.GetPlayer().GetButtonDown("Attack") || _isAlreadyActive) return;
            _isAlreadyActive = true;
            var doorOpenedNumber = 0;
            var trapdoorOpenedNumber = 0;
            foreach (var g in objectsToControl)
            {
                // Objects are filtered by their lowercased name; anything without "door" is
                // skipped here and also when closing or destroying.
                if (!g.name.ToLower().Contains("door")) continue;
                g.GetComponent<Animator>().SetTrigger(Open);
                g.GetComponent<BoxCollider2D>().enabled = false;
                // Trapdoors add at most 1 to the count however many there are, while each plain
                // door adds 1; two doors and three trapdoors give "opened 3 doors/trapdoors".
                if (g.name.ToLower().Contains("trap")) trapdoorOpenedNumber = 1;
                else doorOpenedNumber++;
                
                // A door 10 or more units away spawns an arrow at the lever pointing toward it.
                // The 5-second cooldown is shared across all doors, so one pull shows at most one
                // arrow.
                if (Vector3.Distance((Vector2) transform.position, (Vector2) g.transform.position) >= 10 && !(_indicatorCooldown > 0))
                {
                    StartCoroutine(IndicatorCooldown());
                    var pos = transform.position;
                    var direction = (Vector2) g.transform.position - (Vector2) pos;
                    direction.Normalize();
                    var gm = Instantiate(other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().indicatorArrow, pos,
                        Quaternion.identity);
                    // rotZ is the direction angle in degrees, and the arrow turns by 270 + rotZ
                    // around z; a door straight to the right (rotZ 0) gives 270.
                    var rotZ = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    gm.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (rotZ + 90)));
                }
            }
            
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.OpenLight());
            var xpSystem = other.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem();
            // With one door and time 5 this reads "opened 1 door/trapdoor for 5 seconds"; with
            // time 0 the timed part is empty.
            xpSystem.NewXpMessage(0, $"opened {doorOpenedNumber + trapdoorOpenedNumber}{(doorOpenedNumber + trapdoorOpenedNumber > 1 ? " doors/trapdoors " : " door/trapdoor ")}{(time > 0 ? "for " + time + " seconds" : "")}");
            GetComponent<Animator>().SetTrigger(Use);
            if (GetComponent<AudioSource>() != null) GetComponent<AudioSource>().Play();
            if (time > 0)
                other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().ShowNewTextDamage(transform,
                    $"closes in {time}", new Color32(195, 178, 215, 255), 10);
            StartCoroutine(time > 0 ? TimerOnObject(other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager()) : DeleteObject(other.GetComponent<PlayerSystem>().GlobalVariables));
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "lever");
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || _isAlreadyActive) return;
            other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "lever");
        }

        /// <summary>
        /// Shows the remaining time every 2 seconds, cast to int; for example, 7.9 seconds left
        /// shows 7.
        /// </summary>
        private IEnumerator TimerOnObject(GameManager gm)
        {
            var textTimer = 2f;
            var timer = time;
            while (timer > 0)
            {
                textTimer -= Time.deltaTime;
                if (textTimer <= 0)
                {
                    gm.ShowNewTextDamage(transform, $"{(int) timer}", new Color32(195, 178, 215, 255), 9);
                    textTimer = 2;
                }
                timer -= Time.deltaTime;
                yield return null;
            }

            foreach (var g in objectsToControl)
            {
                if (!g.name.ToLower().Contains("door")) continue;
                g.GetComponent<Animator>().SetTrigger(Closing);
                g.GetComponent<BoxCollider2D>().enabled = true;
            }
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.CloseLight());

            // The flag is cleared only after the doors start closing, so the lever cannot be
            // pulled again while they are still open.
            _animator.SetTrigger(Reuse);
            _isAlreadyActive = false;
        }

        /// <summary>
        /// eventToTrigger fires at once; the 10 XP message and the destruction of door-named
        /// objects follow 2 seconds later.
        /// </summary>
        private IEnumerator DeleteObject(GlobalVariables globalVariables)
        {
            eventToTrigger.Invoke();
            yield return new WaitForSeconds(2);
            globalVariables.GetXpSystem().NewXpMessage(10, "Door/Trapdoor opened");
            foreach (var g in objectsToControl)
            {
                if (!g.name.ToLower().Contains("door")) continue;
                Destroy(g);
            }
        }
        
        /// <summary>
        /// Starts at 5 and counts down by frame time until it drops below zero; the arrow check
        /// only needs the value to be 0 or less.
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
