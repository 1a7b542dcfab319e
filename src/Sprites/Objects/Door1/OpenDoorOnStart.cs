/*
 * Plays a door's Open animation and disables its box collider as soon as the object wakes, so the
 * door starts out passable.
 */
using UnityEngine;

namespace Sprites.Objects.Door1
{
    public class OpenDoorOnStart : MonoBehaviour
    {
        private static readonly int Open = Animator.StringToHash("Open");

        private void Awake()
        {
            GetComponent<Animator>().SetTrigger(Open);
            GetComponent<BoxCollider2D>().enabled = false;
        }
    }
}
