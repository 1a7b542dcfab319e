using Rewired;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites._Main_character.Controller_scripts.Scripts.Player
{
    /// <summary>
    /// Reads the player's run, jump and dash inputs and hands them to the CharacterController2D on
    /// the same object. Cinematics, knock-backs and throws take control away through isPlayerAlive.
    /// </summary>
    public class PlayerMovement : MonoBehaviour
    {
        private static readonly int Speed = Animator.StringToHash("Speed");

        private const int PlayerId = 0;
        private Rewired.Player _player;
        private GlobalVariables _globalVariables;
        private CharacterController2D _characterController2D;
        private PlayerScript _playerScript;
        private Animator _animator;

        // PlayerSystem sets it every frame: 43 on land, 33 in water, doubled by the speedstone.
        [Header("Movement")] public float runSpeed = 43f;

        // False while the player must not move: cinematics, knock-back, throw, death.
        public bool isPlayerAlive = true;

        private float _horizontalMove;
        private bool _jump;
        private bool _dash;

        private void Awake()
        {
            _player = ReInput.players.GetPlayer(PlayerId);
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _characterController2D = GetComponent<CharacterController2D>();
            _playerScript = GetComponent<PlayerScript>();
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (_globalVariables.GetPauseScreen().IsGameInPause())
            {
                return;
            }

            // Without control nothing is read, and the animator is left to whoever moves the
            // player (a cinematic sets its own Speed).
            if (!isPlayerAlive || !_playerScript.CanPlay)
            {
                _horizontalMove = 0;
                _jump = false;
                _dash = false;
                return;
            }

            _horizontalMove = _player.GetAxisRaw("Horizontal Move") * runSpeed;
            _animator.SetFloat(Speed, Mathf.Abs(_horizontalMove));

            // The player faces where he runs; the sign of the x scale is the facing everywhere
            // else (bow, push back, dash).
            if (_horizontalMove != 0)
            {
                transform.localScale = new Vector3(Mathf.Sign(_horizontalMove) * Mathf.Abs(transform.localScale.x),
                    transform.localScale.y, transform.localScale.z);
            }

            // Presses are kept until the next physics step uses them.
            if (_player.GetButtonDown("Jump"))
            {
                _jump = true;
            }

            if (_player.GetButtonDown("Dash"))
            {
                _dash = true;
            }
        }

        private void FixedUpdate()
        {
            if (!isPlayerAlive || !_playerScript.CanPlay)
            {
                return;
            }

            // Inside FixedUpdate, deltaTime is the physics step (0.02 s), so 43 gives a move of
            // 0.86 per step, which the controller runs at 8.6 units per second.
            _characterController2D.Move(_horizontalMove * Time.deltaTime, _jump, _dash);
            _jump = false;
            _dash = false;
        }
    }
}
