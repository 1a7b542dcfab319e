/*
 * Pins the player to a fixed point inside its trigger. On entry, the player is snapped toward
 * prisePos, falling stops, and the IsPlayerOnLadder flag, the Prise animator bool and MGrounded
 * are set. On each stay step the player is held there until Jump releases them with gravity 4
 * restored. A one-second cooldown, started on release or exit, blocks a new grab, so the player
 * can leave after jumping.
 */
using System.Collections;
using Rewired;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Objects.Prise
{
    public class PriseScript : MonoBehaviour
    {
        private static readonly int Prise = Animator.StringToHash("Prise");
        
        public Transform prisePos;
        
        private float _cooldown;
        private Player _player;
        private const int PlayerId = 0;
        

        private void Awake()
        {
            _player = ReInput.players.GetPlayer(PlayerId);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Entry is refused while climbing, during the cooldown, with "updownstone", when
            // CanPlay is false, or while the player IsGrabbed.
            if (!collision.CompareTag("Player") || collision.GetComponent<PlayerSystem>().IsPlayerOnLadder ||
                _cooldown > 0 || collision.GetComponent<StoneSystem>().GetCurrentStone() == "updownstone" ||
                !collision.GetComponent<PlayerScript>().CanPlay || collision.GetComponent<PlayerSystem>().IsGrabbed) return;
            collision.GetComponent<CharacterController2D>().canDoubleJump = true;
            collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = true;
            collision.GetComponent<Animator>().SetBool(Prise, true);
            collision.GetComponent<Rigidbody2D>().velocity =
                new Vector2(collision.GetComponent<Rigidbody2D>().velocity.x, 0.001f);
            collision.GetComponent<Rigidbody2D>().gravityScale = 0;
            // Moves from this object's position toward prisePos by at most 2 units; if prisePos is
            // 1.5 units away the player lands on it, and if it is 3 units away the player stops 2
            // units along.
            collision.transform.position = Vector2.MoveTowards(transform.position, prisePos.position, 2);
            collision.GetComponent<CharacterController2D>().MGrounded = true;
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            // IsPlayerOnLadder serves as the held flag here, so only a player grabbed on entry is
            // pinned on each step.
            if (!collision.CompareTag("Player") || _cooldown > 0 || !collision.GetComponent<PlayerSystem>().IsPlayerOnLadder) return;
            collision.GetComponent<CharacterController2D>().canDoubleJump = true;
            collision.transform.position = Vector2.MoveTowards(transform.position, prisePos.position, 2);
            // The position is reapplied before the Jump check, so the player stays pinned on every
            // step until Jump is pressed.
            if (!_player.GetButtonDown("Jump")) return;
            StartCoroutine(Cooldown());
            collision.GetComponent<Animator>().SetBool(Prise, false);
            collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = false;
            collision.GetComponent<Rigidbody2D>().gravityScale = 4;
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!collision.CompareTag("Player")) return;
            StartCoroutine(Cooldown());
            collision.GetComponent<PlayerSystem>().IsPlayerOnLadder = false;
            collision.GetComponent<Animator>().SetBool(Prise, false);
            collision.GetComponent<Rigidbody2D>().gravityScale = 4;
            collision.GetComponent<CharacterController2D>().canDoubleJump = true;
        }

        /// <summary>
        /// Counts 1 second down by frame time; each new call sets the value back to 1.
        /// </summary>
        private IEnumerator Cooldown()
        {
            _cooldown = 1;
            while (_cooldown > 0)
            {
                _cooldown -= Time.deltaTime;
                yield return null;
            }
        }
    }
}
