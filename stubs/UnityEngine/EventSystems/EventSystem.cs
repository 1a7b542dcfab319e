// Stand-in for UnityEngine.EventSystems' EventSystem (current system, selected object, submit): plain code, not the engine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected UI object. current is the most recently enabled event system still enabled (null when
    /// none is). On its first frame after being enabled it selects firstSelectedGameObject if nothing is
    /// selected, as Unity's input module does when it activates. Each frame the current one also does the input
    /// module's move (see Move).
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> Enabled = new List<EventSystem>();

        [SerializeField] private GameObject _firstSelected;
        [System.NonSerialized] private GameObject _currentSelected;
        [System.NonSerialized] private bool _moduleActive;

        public static EventSystem current => Enabled.Count > 0 ? Enabled[Enabled.Count - 1] : null;

        public GameObject firstSelectedGameObject
        {
            get => _firstSelected;
            set => _firstSelected = value;
        }

        /// <summary>The selected object; reads as null once that object is destroyed.</summary>
        public GameObject currentSelectedGameObject => _currentSelected;

        public void SetSelectedGameObject(GameObject selected) => _currentSelected = selected;

        /// <summary>Clicks the selected object (stand-in for the submit input): a Button runs onClick, a Toggle flips.</summary>
        internal bool Submit()
        {
            if (_currentSelected == null || !_currentSelected.activeInHierarchy)
            {
                return false;
            }

            var selectable = _currentSelected.GetComponent<Selectable>();
            if (selectable == null || !selectable.IsInteractable())
            {
                return false;
            }

            selectable.Submit();
            return true;
        }

        private void OnEnable()
        {
            Enabled.Remove(this);
            Enabled.Add(this);
        }

        private void OnDisable()
        {
            Enabled.Remove(this);
            _moduleActive = false;
        }

        private void Update()
        {
            if (current == this)
            {
                Move();
            }

            if (_moduleActive || current != this)
            {
                return;
            }

            _moduleActive = true;
            if (_currentSelected == null && _firstSelected != null)
            {
                SetSelectedGameObject(_firstSelected);
            }
        }

        /// <summary>
        /// The input module's move, with plain navigation in place of Unity's layout-based one: the Up/Down arrows
        /// select the previous/next active, interactable control in the scene's order (the first one when none is
        /// selected); the Left/Right arrows step a selected slider by a tenth of its range, as Slider.OnMove does.
        /// </summary>
        private void Move()
        {
            var slider = _currentSelected == null ? null : _currentSelected.GetComponent<Slider>();
            var sideways = Input.GetKeyDown(KeyCode.RightArrow) ? 1 : Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 0;
            if (slider != null && slider.IsInteractable() && sideways != 0)
            {
                slider.value += sideways * (slider.maxValue - slider.minValue) * 0.1f;
            }

            var step = Input.GetKeyDown(KeyCode.DownArrow) ? 1 : Input.GetKeyDown(KeyCode.UpArrow) ? -1 : 0;
            if (step == 0)
            {
                return;
            }

            var controls = FindObjectsOfType<Selectable>().Where(s => s.IsInteractable()).ToList();
            var index = controls.FindIndex(s => s.gameObject == _currentSelected);
            var next = index < 0 ? 0 : index + step;
            if (next >= 0 && next < controls.Count)
            {
                SetSelectedGameObject(controls[next].gameObject);
            }
        }

        internal static void ResetAll()
        {
            Enabled.Clear();
        }
    }
}
