/*
 * Fires the missile prefab on a timer while the player is within 30 units. Each frame Update
 * counts the reload down, but only while the player is in range. When the reload reaches zero it
 * draws a new delay, spawns the missile at missilePos and plays the attached AudioSource.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Frosty.Gargoyle
{
    public class GargoyleIa : MonoBehaviour
    {
        public GameObject missile;
        public Transform missilePos;
        public float reloadTime;

        private GlobalVariables _globalVariables;
        private float _currentReloadTime;
        private float _distanceToPlayer;
        private AudioSource _audioSource;
        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _audioSource = GetComponent<AudioSource>();
            _currentReloadTime = reloadTime;
        }
        
        void Update()
        {
            _distanceToPlayer = Vector2.Distance(transform.position, _globalVariables.GetPlayerGameObject().transform.position);
            if (_distanceToPlayer > 30f)
            {
                return;
            }
            _currentReloadTime -= Time.deltaTime;
            
            if (!(_currentReloadTime <= 0f)) { return; }
            // With reloadTime 5 the next delay falls between 3 and 7 seconds, and beyond 30 units
            // the countdown pauses instead of restarting.
            _currentReloadTime = Random.Range(reloadTime - 2, reloadTime + 2);
            Instantiate(missile, missilePos.position, Quaternion.identity);
            _audioSource.Play();
        }
    }
}
