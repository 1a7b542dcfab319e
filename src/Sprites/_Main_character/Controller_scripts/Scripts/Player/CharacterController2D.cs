using System.Collections;
using UnityEngine;

namespace Sprites._Main_character.Controller_scripts.Scripts.Player
{
    /// <summary>
    /// Moves the player's body: run, jump from the ground, one more jump in the air, and dash.
    /// PlayerMovement calls Move every physics step; hazards call it once to knock the player back.
    /// </summary>
    public class CharacterController2D : MonoBehaviour
    {
        private static readonly int IsJumping = Animator.StringToHash("IsJumping");
        private static readonly int IsDashing = Animator.StringToHash("IsDashing");

        // Radius of the circle under the feet that looks for the ground.
        private const float GroundedRadius = 0.2f;
        // Part of the way to the target speed the body goes each physics step.
        private const float MovementSmoothing = 0.2f;
        private const float DashTime = 0.1f;
        private const float DashCooldown = 0.5f;

        // Upward force of a jump; PlayerSystem sets 1000 on land and 600 in water.
        [Header("Jump")] public float m_JumpForce = 1000f;

        // One more jump is left in the air. Landing gives it back, and so does a ledge.
        public bool canDoubleJump = true;

        // Where the feet are; the ground is anything on the "Foreground" layer under it.
        public Transform groundCheck;

        // Dash speed, in the same unit as Move: 10 gives 100 units per second. PlayerSystem sets
        // 10 on land and 4.2 in water.
        [Header("Dash")] public float mDashForce = 10f;

        // On the ground. A ledge sets it too, so the player can jump off it.
        internal bool MGrounded;

        private Rigidbody2D _rigidbody2D;
        private Animator _animator;
        private readonly Collider2D[] _groundColliders = new Collider2D[1];
        private int _groundMask;
        private bool _isDashing;
        private bool _canDash = true;

        internal Vector2 Velocity => _rigidbody2D.velocity;

        private void Awake()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _animator = GetComponent<Animator>();
            _groundMask = LayerMask.GetMask("Foreground");
        }

        private void FixedUpdate()
        {
            var wasGrounded = MGrounded;
            // A body still going up is not grounded, so the feet leaving the floor just after a
            // jump do not count as a landing.
            MGrounded = _rigidbody2D.velocity.y <= 0.01f &&
                        Physics2D.OverlapCircleNonAlloc(groundCheck.position, GroundedRadius, _groundColliders,
                            _groundMask) > 0;

            if (!MGrounded || wasGrounded)
            {
                return;
            }

            // Landing ends the jump and gives the double jump back.
            _animator.SetBool(IsJumping, false);
            canDoubleJump = true;
        }

        /// <summary>
        /// One physics step of movement. move is the distance PlayerMovement gives for the step
        /// (runSpeed x input x 0.02 s), and the body runs toward ten times it per second. Hazards
        /// knock the player back with Move(10 or -10, true, false): a shove of about 20 units per
        /// second, and a jump.
        /// </summary>
        public void Move(float move, bool jump, bool dash)
        {
            if (dash && _canDash)
            {
                StartCoroutine(Dash());
            }

            // A dash goes straight ahead, where the player faces, until it ends.
            if (_isDashing)
            {
                _rigidbody2D.velocity = new Vector2(Mathf.Sign(transform.localScale.x) * mDashForce * 10f, 0);
                return;
            }

            // The body goes a fifth of the way to the target speed each step, so running starts
            // and stops smoothly and a knock-back fades out.
            var targetVelocity = new Vector2(move * 10f, _rigidbody2D.velocity.y);
            _rigidbody2D.velocity = Vector3.Lerp(_rigidbody2D.velocity, targetVelocity, MovementSmoothing);

            if (!jump)
            {
                return;
            }

            if (MGrounded)
            {
                MGrounded = false;
            }
            else if (canDoubleJump)
            {
                canDoubleJump = false;
            }
            else
            {
                return;
            }

            // The fall is stopped first, so the jump in the air is as high as the one from the
            // ground. A force of 1000 over one step gives 20 units per second upward.
            _rigidbody2D.velocity = new Vector2(_rigidbody2D.velocity.x, 0);
            _rigidbody2D.AddForce(new Vector2(0f, m_JumpForce));
            _animator.SetBool(IsJumping, true);
        }

        private IEnumerator Dash()
        {
            _canDash = false;
            _isDashing = true;
            _animator.SetBool(IsDashing, true);
            yield return new WaitForSeconds(DashTime);
            // The dash stops dead, so the player does not slide on at dash speed.
            _rigidbody2D.velocity = new Vector2(0, _rigidbody2D.velocity.y);
            _isDashing = false;
            _animator.SetBool(IsDashing, false);
            // A new dash only after this pause.
            yield return new WaitForSeconds(DashCooldown);
            _canDash = true;
        }
    }
}
