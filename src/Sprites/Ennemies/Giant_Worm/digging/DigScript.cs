using UnityEngine;

namespace Sprites.Ennemies.Giant_Worm.digging
{
    /// <summary>
    /// Removes the dig hole once its animation has played through once.
    /// </summary>
    public class DigScript : MonoBehaviour
    {
        private Animator _animator;
        // Start is called before the first frame update
        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        // Update is called once per frame
        void Update()
        {
            // normalizedTime reaches 1 at the end of the first loop.
            if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f) Destroy(gameObject, 0f);
        }
    }
}
