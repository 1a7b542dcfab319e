/*
 * Handles climbing inside a trigger area on each physics step the player overlaps it, using
 * Rewired axes for player 0. Full vertical input sets gravity to zero, sets the IsPlayerOnLadder
 * flag and the Echelle animator bool, and moves the body up or down at speed 10. With no vertical
 * input, a climbing player is paused and held in place. Horizontal input or leaving the trigger
 * lets go, restoring gravity 4 and normal animation speed. A player whose StoneSystem reports
 * "updownstone" is ignored by both handlers.
 */
using Rewired;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Objects.Ikea
{
    public class IkeaScript : MonoBehaviour
    {
        /// <summary>
        /// Hash of the animator parameter Echelle, computed once so each SetBool skips the string
        /// lookup.
        /// </summary>
        private static readonly int Echelle = Animator.StringToHash("Echelle");

        private const int PlayerID = 0;
        private Player _player;

        private void Start()
        {
            // The Rewired player is fetched in Start, so _player is null until then.
            _player = ReInput.players.GetPlayer(PlayerID);
        }
        
        private void OnTriggerStay2D(Collider2D collision)
        {
            // Runs on every physics step of overlap, not only on entry, and skips all ladder
            // handling for the "updownstone" stone.
            if (!collision.CompareTag("Player") || collision.GetComponent<StoneSystem>().GetCurrentStone() == "updownstone") return;
            var verticalInput = _player.GetAxisRaw("Ladder Vertical");
            var move = _player.GetAxisRaw("Horizontal Move");
            // Gravity is zeroed on each step before input is read, so every release path below
            // must set it back to 4.
            collision.GetComponent<Rigidbody2D>().gravityScale = 0;
            // Vertical and horizontal input together let go of the ladder, and nothing else runs
            // in that step.
            if (verticalInput != 0 && move != 0)
            {
                collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = false;
                collision.GetComponent<Animator>().speed = 1;
                collision.GetComponent<Rigidbody2D>().gravityScale = 4;
                collision.GetComponent<Animator>().SetBool(Echelle, false);
                return;
            }
            // GetAxisRaw is compared to exactly 1 and -1, so only a full-strength axis climbs; any
            // other value, including partial input, falls to the default branch.
            switch (verticalInput)
            {
                case 1:
                    if (!collision.GetComponent<PlayerSystem>().IsPlayerOnLadder)
                    {
                        collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = true;
                        collision.GetComponent<Animator>().SetBool(Echelle, true);
                    }

                    collision.GetComponent<Animator>().speed = 1;
                    // Velocity is set outright, not added to: horizontal speed becomes 0.001 and
                    // vertical speed becomes 10 (or -10 below).
                    collision.GetComponent<Rigidbody2D>().velocity =
                        new Vector2(0.001f, 10);
                    break;
                case -1:
                    if (!collision.GetComponent<PlayerSystem>().IsPlayerOnLadder)
                    {
                        collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = true;
                        collision.GetComponent<Animator>().SetBool(Echelle, true);
                    }

                    collision.GetComponent<Animator>().speed = 1;
                    collision.GetComponent<Rigidbody2D>().velocity =
                        new Vector2(0.001f, -10);
                    break;
                default:
                {
                    // Climbing with no full vertical input: animation speed 0 freezes the climb
                    // pose and vertical velocity is held near zero, while gravity stays 0 from
                    // above, so the player hangs in place.
                    if (collision.GetComponent<PlayerSystem>().IsPlayerOnLadder)
                    {
                        collision.GetComponent<Animator>().speed = 0;
                        collision.GetComponent<Rigidbody2D>().velocity = new Vector2(collision.GetComponent<Rigidbody2D>().velocity.x, 0.001f);
                        // Horizontal input while hanging lets go in the same way as the
                        // combined-input case.
                        if (move != 0)
                        {
                            collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = false;
                            collision.GetComponent<Animator>().speed = 1;
                            collision.GetComponent<Rigidbody2D>().gravityScale = 4;
                            collision.GetComponent<Animator>().SetBool(Echelle, false);
                        }
                    }
                    else
                    {
                        // Not climbing: gravity 4 and normal animation are restored on every step,
                        // undoing the zeroing done above.
                        collision.GetComponent<Animator>().speed = 1;
                        collision.GetComponent<Rigidbody2D>().gravityScale = 4;
                        collision.GetComponent<Animator>().SetBool(Echelle, false);
                    }

                    break;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            // Leaving releases only a player that was climbing, and not one holding "updownstone".
            if (!collision.CompareTag("Player") || !collision.GetComponent<PlayerSystem>().IsPlayerOnLadder) return;
            if (collision.GetComponent<StoneSystem>().GetCurrentStone() == "updownstone") return;
            collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = false;
            collision.GetComponent<Animator>().speed = 1;
            collision.GetComponent<Rigidbody2D>().gravityScale = 4;
            collision.GetComponent<Animator>().SetBool(Echelle, false);
        }
    }
}
