// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Slider, Toggle): plain code, not the engine.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>A UI control that the event system can select and submit.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        /// <summary>Active, enabled and interactable: can be clicked or changed by the player.</summary>
        public bool IsInteractable() => _interactable && isActiveAndEnabled;

        /// <summary>Makes this control the selected object of the current event system.</summary>
        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        /// <summary>What the submit input does to the selected control (stand-in: the event system calls it).</summary>
        internal virtual void Submit()
        {
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        /// <summary>A click: onClick runs if the button is active, enabled and interactable.</summary>
        internal override void Submit()
        {
            if (IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    /// <summary>A value between minValue and maxValue (0..1 by default); every change is clamped.</summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                Set(_value);
            }
        }

        public float value
        {
            get => _value;
            set => Set(value);
        }

        /// <summary>The value as a fraction of the range, 0..1.</summary>
        public float normalizedValue => _maxValue == _minValue ? 0f : (_value - _minValue) / (_maxValue - _minValue);

        /// <summary>Sets the value without calling onValueChanged.</summary>
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify = true)
        {
            // The range may be given upside down; Unity clamps between the smaller and the larger end.
            var low = Math.Min(_minValue, _maxValue);
            var high = Math.Max(_minValue, _maxValue);
            var clamped = Mathf.Clamp(input, low, high);
            if (clamped == _value)
            {
                return;
            }

            _value = clamped;
            if (notify)
            {
                _onValueChanged.Invoke(clamped);
            }
        }
    }

    /// <summary>An on/off switch; a change of isOn calls onValueChanged.</summary>
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn = true;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool notify)
        {
            if (_isOn == value)
            {
                return;
            }

            _isOn = value;
            if (notify)
            {
                _onValueChanged.Invoke(value);
            }
        }

        /// <summary>A click flips the switch if the toggle is active, enabled and interactable.</summary>
        internal override void Submit()
        {
            if (IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }
}
