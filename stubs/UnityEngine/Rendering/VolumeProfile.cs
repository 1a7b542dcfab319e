// Stand-in for the render pipeline's volume framework (profiles holding post-processing overrides): plain code, not the engine.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A profile: the list of override components it holds (each of one type at most).</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The held component of type T, if any.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
            {
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            }

            component = null;
            return false;
        }

        /// <summary>Adds a new component of type T (builders); a profile holds one of a type, so a second is refused.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            if (TryGet<T>(out _))
            {
                throw new System.InvalidOperationException($"The profile already holds a {typeof(T).Name}.");
            }

            var component = new T();
            components.Add(component);
            return component;
        }
    }

    /// <summary>An override of a profile; an inactive one has no effect.</summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class FloatParameter
    {
        public FloatParameter(float value) => this.value = value;

        public float value { get; set; }
    }
}
