/*
 * Activates once, when a player with CanPlay set overlaps it. It plays the Activate trigger, puts
 * text into the HUD level text, fades in objectLight, and saves this position with the active
 * scene's name through the GameManager. _isColliding is never cleared, so later overlaps do
 * nothing.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace Sprites.Objects.Respawn_Point
{
    public class RespawnPointScript : MonoBehaviour
    {
        private static readonly int Activate = Animator.StringToHash("Activate");
        
        public string text;
        public Light2D objectLight;
        
        private Animator _animator;
        private bool _isColliding;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            if (_isColliding || !collision.CompareTag("Player") || !collision.GetComponent<PlayerScript>().CanPlay) return;
            _isColliding = true;
            var pos = transform.position;
            _animator.SetTrigger(Activate);
            collision.GetComponent<PlayerSystem>().GlobalVariables.GetHud().levelText.text = text;
            StartCoroutine(OpenLight());
            collision.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().SaveInfo(pos.x, pos.y,
                SceneManager.GetActiveScene().name);
        }

        private IEnumerator OpenLight()
        {
            objectLight.enabled = true;
            // Adds 0.1 every 0.1 s until intensity reaches 2; from 0 this takes about 20 steps, or
            // roughly 2 seconds.
            while (objectLight.intensity < 2)
            {
                objectLight.intensity += 0.1f;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
