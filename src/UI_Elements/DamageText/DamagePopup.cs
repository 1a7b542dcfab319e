/*
 * Spawns a popup 0.8 units above its start, draws it on the UI sorting layer, drifts it up and
 * sideways each frame, and destroys it after two seconds.
 */
using UnityEngine;

namespace UI_Elements.DamageText
{
    public class DamagePopup : MonoBehaviour
    {
        private float _r;

        private void Start()
        {
            // Sideways speed in units per second, between -4 and 4. Update adds this to a fixed
            // upward speed of 8.
            _r = Random.Range(-4f, 4f);
            transform.position = new Vector3(transform.position.x, transform.position.y + 0.8f);
            GetComponent<MeshRenderer>().sortingLayerName = "UI";
            GetComponent<MeshRenderer>().sortingOrder = 500;
            Destroy(gameObject, 2);
        }

        // Update is called once per frame
        private void Update()
        {
            transform.position = new Vector2(transform.position.x + Time.deltaTime * _r,
                transform.position.y + Time.deltaTime * 8);
        }
    }
}
