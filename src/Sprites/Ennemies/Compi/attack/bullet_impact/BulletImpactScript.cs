/*
 * Plays an impact animation, brightens the Light2D components on the object and its children
 * during the first half of the clip and dims them in the second half, then removes the object once
 * the clip has played through.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Ennemies.Compi.attack.bullet_impact
{
    public class BulletImpactScript : MonoBehaviour
    {
        private Animator _animator;
        private Light2D[] _light2Ds;
        
        // Start is called before the first frame update
        void Start()
        {
            _light2Ds = gameObject.GetComponentsInChildren<Light2D>();
            _animator = GetComponent<Animator>();
        }

        // Update is called once per frame
        void Update()
        {
            foreach (var light2D in _light2Ds)
            {
                if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= .5)
                {
                    // Changes by 0.05 per frame, not per second, so peak brightness depends on
                    // frame rate.
                    light2D.intensity+= .05f;
                } else {
                    light2D.intensity-= .05f;
                }
            }


            // normalizedTime passes 1 at the end of the first play, which is when the object is
            // destroyed.
            if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
