/*
 * Walks a ground enemy back and forth, turning at ledges and walls, while pathfinding is switched
 * off. Enabling this component disables AIPath and disabling it re-enables AIPath, so the two
 * modes alternate. Each frame the body moves, then probes for ground below and for a wall ahead
 * from groundCheckerPosition.
 */
using Pathfinding;
using UnityEngine;

namespace Sprites.Ennemies
{
    public class PatrolScript : MonoBehaviour
    {
        [Header("Patrol system")]
        public int patrolSpeed = 5;

        internal bool IsMovingRight = true;
        public Transform groundCheckerPosition;
        private AIPath _aiPath;

        private void Awake()
        {
            _aiPath = GetComponent<AIPath>();
        }

        /// <summary>
        /// Hands movement back to pathfinding when patrolling stops.
        /// </summary>
        private void OnDisable()
        {
            if (_aiPath)
            {
                _aiPath.enabled = true;
            }
        }

        private void OnEnable()
        {
            if (_aiPath)
            {
                _aiPath.enabled = false;
            }

            // The direction is forced to right, so a turn at enable time always faces the body
            // left.
            IsMovingRight = true;
            Vector3 position;
            var isInAir = Physics2D.Raycast(
                (position = groundCheckerPosition.position),
                Vector2.down,
                1f,
                LayerMask.GetMask("Foreground")
            ).collider;

            // The body turns unless there is ground within 1 unit below and no wall within 2 units
            // to the world right.
            if (isInAir && !Physics2D.Raycast((Vector2) position, Vector2.right, 2, LayerMask.GetMask("Foreground")).collider)
                return;
            if (IsMovingRight)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
                IsMovingRight = false;
            }
            else
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
                IsMovingRight = true;
            }
        }

        private void Update()
        {
            // AIPath is disabled again every frame, so a re-enable elsewhere cannot take over
            // while patrol runs.
            if (_aiPath)
            {
                _aiPath.enabled = false;
            }
            // Rightward travel runs at 60% speed except for names containing "Trident". Translate
            // is local, so after the -180 rotation right is world left.
            transform.Translate(Vector2.right * ((IsMovingRight && !name.Contains("Trident") ? patrolSpeed * 0.6f : patrolSpeed) * Time.deltaTime));
            Vector3 position;
            var inAir = Physics2D.Raycast((Vector2)(position = groundCheckerPosition.position), Vector2.down, 1f,
                LayerMask.GetMask("Foreground")).collider;
            var sees = Physics2D.Raycast(position, Vector2.right * (IsMovingRight ? 1 : -1), 1.5f,
                LayerMask.GetMask("Foreground"));

            // The body keeps going only with ground underfoot and no wall within 1.5 units ahead;
            // otherwise it turns.
            if (inAir && !sees.collider)
                return;
            if (IsMovingRight)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
                IsMovingRight = false;
            }
            else
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
                IsMovingRight = true;
            }
        }
    }
}
