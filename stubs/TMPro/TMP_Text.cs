// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshPro, TextMeshProUGUI): plain code, not the package; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A text: its string, color, font size and whether rich-text tags are read.</summary>
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private bool _richText = true;

        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public float fontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public bool richText
        {
            get => _richText;
            set => _richText = value;
        }

        public void SetText(string sourceText) => text = sourceText;
    }

    /// <summary>A text placed in the world (drawn by a MeshRenderer on the same object).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
