/*
 * Flies a body back and forth horizontally and reverses it when either of two short rays, cast one
 * unit above and one unit below its centre, hits the Foreground layer. OnEnable runs one check,
 * then Update moves the body each frame and repeats the check in the direction of travel.
 * isMovingRight and the y rotation always change together.
 */
using UnityEngine;

namespace Sprites.Ennemies
{
    public class AirPatrolScript : MonoBehaviour
    {
        [Header("Patrol system")]
        public int patrolSpeed = 5;

        internal bool isMovingRight = true;

        private void OnEnable()
        {
            var tr = transform;
            var trPos = tr.position;
            // The enable-time probe always points at world right with length 3, whatever
            // isMovingRight holds, so only a wall on the right triggers a turn here.
            var hit = Physics2D.Raycast(new Vector2(trPos.x, trPos.y - 1), Vector2.right, 3,
                LayerMask.GetMask("Foreground"));
            var hit2 = Physics2D.Raycast(new Vector2(trPos.x, trPos.y + 1), Vector2.right, 3,
                LayerMask.GetMask("Foreground"));

            if (!hit.collider && !hit2.collider)
            {
                return;
            }

            if (isMovingRight)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
                isMovingRight = false;
            }
            else
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
                isMovingRight = true;
            }
        }

        private void Update()
        {
            var tr = transform;
            // Translate uses local space, so after the -180 y rotation right means world left.
            // Rightward travel runs at 60%: with patrolSpeed 5 the body moves 3 units per second
            // right and 5 left.
            tr.Translate(Vector2.right * ((isMovingRight ? patrolSpeed * 0.6f : patrolSpeed) * Time.deltaTime));
            var trPos = tr.position;
            // The probe is shorter than the enable-time one (2.5) and follows the travel
            // direction, so a hit means a wall lies ahead.
            var hit = Physics2D.Raycast(new Vector2(trPos.x, trPos.y - 1), Vector2.right * (isMovingRight ? 1 : -1),
                2.5f,
                LayerMask.GetMask("Foreground"));
            var hit2 = Physics2D.Raycast(new Vector2(trPos.x, trPos.y + 1), Vector2.right * (isMovingRight ? 1 : -1),
                2.5f,
                LayerMask.GetMask("Foreground"));

            if (!hit.collider && !hit2.collider)
            {
                return;
            }

            if (isMovingRight)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
                isMovingRight = false;
            }
            else
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
                isMovingRight = true;
            }
        }
    }
}
