// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): plain code, not the engine; only runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The listener list shared by the event types. Clone gives an event with the same listeners, for a copy of
    /// the component that holds it (as Unity copies an event's inspector listeners with its object).
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase : ICloneable
    {
        private protected List<Delegate> Listeners = new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        public object Clone()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.Listeners = new List<Delegate>(Listeners);
            return copy;
        }

        private protected void Add(Delegate listener)
        {
            if (listener != null)
            {
                Listeners.Add(listener);
            }
        }

        private protected void Remove(Delegate listener) => Listeners.RemoveAll(d => d.Equals(listener));
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        /// <summary>Calls the listeners in the order they were added; listeners added meanwhile wait for the next Invoke.</summary>
        public void Invoke()
        {
            foreach (var listener in Listeners.ToArray())
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners.ToArray())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
