// Stand-in for the UI input module's submit: the host's click on the selected UI control.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// Presses submit on the current event system: the selected Button runs onClick, a selected Toggle flips.
        /// False when nothing active, enabled and interactable is selected.
        /// </summary>
        public static bool Submit() => EventSystem.current != null && EventSystem.current.Submit();

        /// <summary>The selected UI object of the current event system, or null.</summary>
        public static GameObject SelectedUiObject() =>
            EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
    }
}
