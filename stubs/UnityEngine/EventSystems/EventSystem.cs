// Stand-in for UnityEngine.EventSystems' EventSystem (current system, selected object, submit): plain code, not the engine.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selected UI object. current is the most recently enabled event system still enabled (null when
    /// none is). On its first frame after being enabled it selects firstSelectedGameObject if nothing is
    /// selected, as Unity's input module does when it activates.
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

        internal static void ResetAll()
        {
            Enabled.Clear();
        }
    }
}
