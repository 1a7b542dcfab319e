/*
 * A pressure plate pressed by the player, an object named "Mobile box", or an arrow. Each entry
 * opens every controlled door-named object, lights the indicators, and may spawn an arrow pointing
 * to a far door. _numberOfObjects counts what rests on the plate, and doors and lights close when
 * the last player or box leaves. An arrow is stopped on the plate and undoes its own count on
 * entry, so it opens the doors without changing the count. DesactivatePressurePlate closes
 * everything without checking the count.
 */
using System.Collections;
using JetBrains.Annotations;
using Sprites._Main_character.Bow.Arrow;
using Sprites.Objects.Light_indicator;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sprites.Objects.Pressure_Plate
{
    public class SimplePressurePlateScript : MonoBehaviour
    {
        [UsedImplicitly]
        private static readonly int Active = Animator.StringToHash("Active");
        private static readonly int Closing = Animator.StringToHash("Closing");
        private static readonly int Open = Animator.StringToHash("Open");
        
        public GameObject[] objectsToControl;
        public LightIndicatorScript[] lightsIndicators;
        private GameObject _indicatorArrow;
        private float _indicatorCooldown;
        
        private Animator _animator;
        private int _numberOfObjects;

        private void Awake()
        {
            // The arrow prefab is taken once from the first GameManager found, so one must exist
            // when this plate wakes.
            _indicatorArrow = FindObjectOfType<GameManager>().indicatorArrow;
            _animator = GetComponent<Animator>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The player is matched by tag; boxes and arrows are matched by substrings of their
            // object names.
            if (!other.CompareTag("Player") && !other.name.Contains("Mobile box") && !other.name.Contains("Arrow")) return;
            _animator.SetBool(Active, true);
            _numberOfObjects++;
            
            foreach (var g in objectsToControl)
            {
                if (!g.name.ToLower().Contains("door")) continue;
                g.GetComponent<Animator>().SetTrigger(Open);
                g.GetComponent<BoxCollider2D>().enabled = false;
                // The same 5-second arrow cooldown as the lever, kept separately for each plate.
                if (Vector3.Distance((Vector2) transform.position, (Vector2) g.transform.position) >= 10 && !(_indicatorCooldown > 0))
                {
                    StartCoroutine(IndicatorCooldown());
                    var pos = transform.position;
                    var direction = (Vector2) g.transform.position - (Vector2) pos;
                    direction.Normalize();
                    var gm = Instantiate(_indicatorArrow, pos, Quaternion.identity);
                    var rotZ = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    gm.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (rotZ + 90)));
                }
            }

            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.OpenLight());

            // From here only arrows continue: the arrow stops moving and floats, and the increment
            // above is undone.
            if (!other.name.Contains("Arrow")) return;
            other.GetComponent<Rigidbody2D>().gravityScale = 0;
            other.GetComponent<ArrowScript>().CanMove = false;
            _numberOfObjects--;
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            // Arrows are not matched here, which keeps the count balanced because their increment
            // was already undone on entry.
            if (!collision.CompareTag("Player") && !collision.name.Contains("Mobile box")) return;
            _numberOfObjects--;
            // Doors close only when the count reaches 0 or below; with a player and a box on the
            // plate, the first exit leaves 1 and nothing closes.
            if (_numberOfObjects > 0) return;
            _animator.SetBool(Active, false);
            foreach (var g in objectsToControl)
            {
                if (!g.name.ToLower().Contains("door")) continue;
                g.GetComponent<Animator>().SetTrigger(Closing);
                g.GetComponent<BoxCollider2D>().enabled = true;
            }
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.CloseLight());
        }

        /// <summary>
        /// Closes doors and lights and resets the Active bool, but leaves _numberOfObjects as it
        /// is.
        /// </summary>
        public void DesactivatePressurePlate()
        {
            _animator.SetBool(Active, false);
            foreach (var g in objectsToControl)
            {
                if (!g.name.ToLower().Contains("door")) continue;
                g.GetComponent<Animator>().SetTrigger(Closing);
                g.GetComponent<BoxCollider2D>().enabled = true;
            }
            foreach (var lightIndicator in lightsIndicators) StartCoroutine(lightIndicator.CloseLight());
        }
        
        /// <summary>
        /// Counts 5 seconds down by frame time; a new arrow can appear once the value is 0 or less.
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
