// Stand-in for UnityEngine.UI's graphics (Graphic, Image): plain code, not the engine; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>A UI element that would be drawn: its color (white by default).</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }
}
