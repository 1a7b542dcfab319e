/*
 * Drops a bomb prefab from this object every delayBetweenBombs seconds and triggers the Drop
 * animation each time, but only while the player is within 100 units. Awake finds the PlayerSystem
 * once and starts the countdown at the full delay.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Objects.Bomb
{
    public class BombGeneratorScript : MonoBehaviour
    {
        private static readonly int Drop = Animator.StringToHash("Drop");
        public GameObject bomb;
        public float delayBetweenBombs;
        private float _currentDelay;
        private Animator _animator;
        private float _distanceToPlayer;

        private PlayerSystem _playerSystem;

        private void Awake()
        {
            _playerSystem = FindObjectOfType<PlayerSystem>();
            _animator = GetComponent<Animator>();
            _currentDelay = delayBetweenBombs;
        }


        private void Update()
        {
            _distanceToPlayer =
                Vector3.Distance((Vector2) transform.position, (Vector2) _playerSystem.transform.position);

            // Beyond 100 units the countdown pauses rather than resets, so once the player comes
            // back in range the generator continues with whatever time it had left.
            if (_distanceToPlayer > 100) return;

            _currentDelay -= Time.deltaTime;

            if (!(_currentDelay <= 0f)) return;
            _animator.SetTrigger(Drop);
            Instantiate(bomb, transform.position, Quaternion.identity);
            // With delayBetweenBombs 2, for example, a player in range sees one bomb about every 2
            // seconds.
            _currentDelay = delayBetweenBombs;
        }
    }
}
