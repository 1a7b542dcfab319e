/*
 * Plays the AudioSource on the scene's GameManager object the first time anything enters this
 * object's 2D trigger; the flag makes every later entry a no-op.
 */
using UnityEngine;

namespace Scenes.History.Music
{
    public class StartAmbianceMusicScript : MonoBehaviour
    {
        private bool _isColliding;
        
        
        
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (_isColliding)
            {
                return;
            }
            
            _isColliding = true;

            FindObjectOfType<GameManager>().gameObject.GetComponent<AudioSource>().Play();
        }
    }
}
