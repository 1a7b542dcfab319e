// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour): plain code, not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";

        /// <summary>Set when the object is destroyed; from then on it compares equal to null, as in Unity.</summary>
        internal bool IsDestroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        public static implicit operator bool(Object o) => !IsNull(o);

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Returns the bare name, whereas Unity's ToString also appends the type in parentheses,
        /// for example "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        #region Instantiate and Destroy

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent)
            where T : Object => Clone(original, parent, position, rotation);

        private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation)
            where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // Anything other than a GameObject or component throws here. Unity can also
                // instantiate other objects, such as ScriptableObjects.
                throw new ArgumentException("Only GameObjects and components can be instantiated.");
            }

            var copy = ObjectCloner.Clone(sourceObject, parent, position, rotation);
            if (original is GameObject)
            {
                return copy.Root as T;
            }

            return copy.Map[original] as T;
        }

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }

            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        #endregion

        #region Find

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only GameObjects in the scene and their components are searched, so ScriptableObjects
        /// are never found. Unity's search also covers loaded ScriptableObjects. Inactive objects
        /// are skipped, as in Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineHost.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }

                if (go is T asT)
                {
                    found.Add(asT);
                }

                foreach (var c in go.Components)
                {
                    if (c is T t && !c.IsDestroyed)
                    {
                        found.Add(t);
                    }
                }
            }

            return found.ToArray();
        }

        #endregion
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>Prefabs are kept out of the scene: not updated, not found, only cloned.</summary>
        internal bool IsPrefab;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Components.Add(transform);
            EngineHost.Register(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted. Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted. Unity only allows layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy =>
            _activeSelf && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            var wasActive = activeInHierarchy;
            _activeSelf = value;
            var isActive = activeInHierarchy;
            if (wasActive == isActive || IsPrefab)
            {
                return;
            }

            foreach (var go in EngineHost.Subtree(this))
            {
                if (isActive && go.activeInHierarchy)
                {
                    EngineHost.Activate(go);
                }
                else if (!isActive && (go == this || go._activeSelf))
                {
                    EngineHost.Deactivate(go);
                }
            }
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// RequireComponent and DisallowMultipleComponent attributes are ignored. Unity adds the
        /// required components first and refuses a second copy of a disallowed one.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            ObjectCloner.FillSerialized(component);
            component.Attach(this);
            Components.Add(component);
            EngineHost.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)Components.FirstOrDefault(c => c is T && !c.IsDestroyed);

        public T[] GetComponents<T>() => Components.Where(c => c is T && !c.IsDestroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => EngineHost.Subtree(this)
            .Where(go => includeInactive || go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<T>())
            .ToArray();

        /// <summary>
        /// Inactive objects are searched too. Unity's GetComponentInParent without an
        /// includeInactive argument skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }

            return default;
        }

        #endregion

        /// <summary>
        /// Calls the named method (any access) on every MonoBehaviour of this object, disabled ones too, as
        /// Unity does with its physics messages. Nothing happens once the object is destroyed.
        /// </summary>
        internal void Dispatch(string method, params object[] args)
        {
            foreach (var c in Components.ToArray())
            {
                if (IsDestroyed)
                {
                    return;
                }

                if (c is MonoBehaviour mb && !mb.IsDestroyed)
                {
                    EngineHost.Call(mb, method, args);
                }
            }
        }

        /// <summary>
        /// Nothing is checked about the object's active state. Unity does not send messages to
        /// inactive objects, and by default it logs an error when no script has the method.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            Dispatch(methodName, value == null ? Array.Empty<object>() : new[] { value });
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        internal virtual void Attach(GameObject owner) => _gameObject = owner;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public bool CompareTag(string value) => _gameObject.CompareTag(value);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                EngineHost.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;

        internal void SetEnabledSilently(bool value) => _enabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;
        internal bool EnableSent;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
    }

    /// <summary>
    /// The body is empty, so there is no CreateInstance here as there is in Unity.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    /// <summary>
    /// Deep copy of a GameObject hierarchy for Instantiate. Serialized fields are copied (public ones and
    /// [SerializeField]); references that point into the copied hierarchy are pointed at the copies.
    /// </summary>
    internal static class ObjectCloner
    {
        internal sealed class Copy
        {
            public GameObject Root;
            public readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>();
        }

        internal static Copy Clone(GameObject source, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var copy = new Copy();
            EngineHost.BeginBuild();
            try
            {
                copy.Root = CloneTree(source, copy);
                copy.Root.name = source.name + "(Clone)";
                if (parent != null)
                {
                    copy.Root.transform.SetParent(parent, false);
                }

                if (position.HasValue)
                {
                    copy.Root.transform.position = position.Value;
                }
                else if (parent == null)
                {
                    copy.Root.transform.position = source.transform.position;
                }

                if (rotation.HasValue)
                {
                    copy.Root.transform.rotation = rotation.Value;
                }
                else if (parent == null)
                {
                    copy.Root.transform.rotation = source.transform.rotation;
                }

                foreach (var pair in copy.Map)
                {
                    if (pair.Key is Component from)
                    {
                        CopyFields(from, (Component)pair.Value, copy);
                    }
                }
            }
            finally
            {
                EngineHost.EndBuild();
            }

            return copy;
        }

        private static GameObject CloneTree(GameObject source, Copy copy)
        {
            var target = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf)
            {
                target.SetActive(false);
            }

            copy.Map[source] = target;
            copy.Map[source.transform] = target.transform;
            target.transform.localPosition = source.transform.localPosition;
            target.transform.localRotation = source.transform.localRotation;
            target.transform.localScale = source.transform.localScale;
            foreach (var c in source.Components)
            {
                if (c is Transform || c.IsDestroyed)
                {
                    continue;
                }

                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.Attach(target);
                target.Components.Add(made);
                copy.Map[c] = made;
                if (c is Behaviour b)
                {
                    ((Behaviour)made).SetEnabledSilently(b.enabled);
                }

                EngineHost.ComponentAdded(made);
            }

            foreach (var child in source.transform.Children.ToArray())
            {
                var childCopy = CloneTree(child.gameObject, copy);
                childCopy.transform.SetParent(target.transform, false);
            }

            return target;
        }

        /// <summary>
        /// As Unity's serializer does, a script's serialized fields are never null: strings are empty, arrays and
        /// lists are empty, events and serializable classes are new.
        /// </summary>
        internal static void FillSerialized(Component component)
        {
            if (!(component is MonoBehaviour))
            {
                return;
            }

            for (var type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly ||
                        field.GetValue(component) != null)
                    {
                        continue;
                    }

                    var fieldType = field.FieldType;
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(component, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (!typeof(Object).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && !fieldType.IsInterface &&
                             (Attribute.IsDefined(fieldType, typeof(SerializableAttribute)) || typeof(Events.UnityEventBase).IsAssignableFrom(fieldType) ||
                              fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) &&
                             fieldType.GetConstructor(Type.EmptyTypes) != null && !fieldType.IsSubclassOf(typeof(Delegate)))
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType));
                    }
                }
            }
        }

        private static void CopyFields(Component from, Component to, Copy copy)
        {
            if (from is Transform)
            {
                return;
            }

            var engineType = !(from is MonoBehaviour) || from.GetType().Assembly == typeof(Object).Assembly;
            for (var type = from.GetType(); type != null && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !(serialized || engineType))
                    {
                        continue;
                    }

                    field.SetValue(to, CopyValue(field.GetValue(from), copy));
                }
            }
        }

        private static object CopyValue(object value, Copy copy)
        {
            switch (value)
            {
                case Events.UnityEventBase unityEvent:
                    return unityEvent.Clone();
                case Object o:
                    return copy.Map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (var i = 0; i < newArray.Length; i++)
                    {
                        newArray.SetValue(CopyValue(newArray.GetValue(i), copy), i);
                    }

                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(CopyValue(item, copy));
                    }

                    return newList;
                case IDictionary dictionary when value.GetType().IsGenericType:
                    // Dictionaries get a shallow copy, with keys and values not remapped into the
                    // clone. Unity does not serialize dictionaries, so its Instantiate leaves them
                    // as the clone's own constructor made them.
                    return Activator.CreateInstance(value.GetType(), dictionary);
                default:
                    return value;
            }
        }
    }
}
