using UnityEngine;

namespace Sprites.Objects.Conveyer
{
    public class ConveyorScript : MonoBehaviour
    {
        public bool facingRight;

        /// <summary>
        /// The sprite is mirrored only here, once, from the inspector value of facingRight.
        /// </summary>
        private void Awake()
        {
            var localScale = transform.localScale;

            if (facingRight)
                transform.localScale = new Vector2(-localScale.x, localScale.y);
        }

        public void ChangeFacing()
        {
            facingRight = !facingRight;
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            //If the object that has collided has ther ith Player, Ennemy, Sleepy or Bomb tag. Then it will move in the direction its facing 
            if (!collision.CompareTag("Player") && !collision.CompareTag("Ennemy") && !collision.CompareTag("Sleepy") &&
                !collision.CompareTag("Bomb")) return;
            // Translate uses local axes and moves 0.05 units per physics step while the object
            // stays inside, so push speed follows the fixed timestep.
            if (facingRight)
                collision.gameObject.transform.Translate(Vector2.right * 0.05f);
            else
                collision.gameObject.transform.Translate(Vector2.left * 0.05f);
        }
    }
}
