/*
 * Blows up a box when Explode is called with the scene's GlobalVariables, as BombScript does. The
 * sprite, collider and light are switched off at once and the explosion particle plays. After the
 * particle finishes, the camera shakes for 0.3 and the box is destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Objects.Box.Breakable
{
    public class BreakableBoxScript : MonoBehaviour
    {
        public ParticleSystem explosionParticle;
        private BoxCollider2D _boxCollider2D;
        private Light2D _light2D;

        private SpriteRenderer _spriteRenderer;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _boxCollider2D = GetComponent<BoxCollider2D>();
            _light2D = GetComponent<Light2D>();
        }

        internal void Explode(GlobalVariables globalVariables)
        {
            StartCoroutine(Explosion(globalVariables));
        }

        private IEnumerator Explosion(GlobalVariables globalVariables)
        {
            _spriteRenderer.enabled = false;
            _boxCollider2D.enabled = false;
            _light2D.enabled = false;

            _boxCollider2D.isTrigger = true;
            explosionParticle.Play();
            while (explosionParticle.isPlaying)
                yield return null;

            globalVariables.CameraShake(.3f);
            Destroy(gameObject, 0f);
        }
    }
}
