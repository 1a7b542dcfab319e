using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// TriggerBoxScript class
/// This class is in charge of detecting the collisions w/ specific gameObject. Mostly for tutorial purposes.
/// </summary>
// ReSharper disable once CheckNamespace
public class TriggerBoxScript : MonoBehaviour
{
    public UnityEvent whatToDo;
    private bool _hasCollided;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player") || _hasCollided)
        {
            return;
        }

        // Set before invoking, so another entry during the 0.2 s before destruction does nothing.
        _hasCollided = true;
        whatToDo.Invoke();
        Destroy(gameObject, 0.2f);
    }
}
