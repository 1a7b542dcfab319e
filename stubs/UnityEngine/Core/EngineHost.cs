// Stand-in for the Unity player loop and scene loading, with the host API that starts and drives it: plain code, not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the stand-in: it registers scene builders, loads scenes, steps frames and feeds
    /// input. A frame: Start of new scripts, FixedUpdate steps of 0.02 s of scaled time (each followed by the
    /// physics step), Update, coroutines, animators, LateUpdate, end of input frame, pending destroys.
    /// </summary>
    public static partial class EngineHost
    {
        /// <summary>Real seconds one frame lasts (50 frames a second).</summary>
        public const float FrameTime = 0.02f;

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> Destroys = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static readonly List<Component> PendingAwake = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _building;
        private static float _fixedTime;
        private static AsyncOperation _loading;

        /// <summary>What Debug.Log and the engine's own errors wrote, oldest first.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>URLs that Application.OpenURL was asked to open (nothing is opened).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Set by Application.Quit: the host's loop ends.</summary>
        public static bool QuitRequested { get; internal set; }

        public static int FrameCount { get; private set; }

        static partial void StepPhysics(float dt);
        static partial void StepAnimators(float dt);
        static partial void EndInputFrame();
        static partial void ResetPackages();

        #region Scenes

        /// <summary>Registers the builder that creates the objects of a scene, as the scene file would.</summary>
        public static void RegisterScene(string sceneName, Action builder) => Builders[sceneName] = builder;

        public static bool HasScene(string sceneName) => Builders.ContainsKey(sceneName);

        /// <summary>Loads a scene at once: the old scene's objects go, the builder runs, then Awake and OnEnable.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!Builders.TryGetValue(sceneName, out var builder))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }

            // This loop destroys every registered object, prefabs included, and the new scene is
            // built before this call returns; in Unity a scene load finishes in the next frame,
            // leaves prefab assets alone and keeps objects marked DontDestroyOnLoad.
            foreach (var go in Objects.ToArray())
            {
                DestroyNow(go);
            }

            Destroys.Clear();
            SceneManager.Active = new Scene(sceneName);
            Build(builder);
        }

        internal static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }

            _loading = new AsyncOperation(sceneName);
            return _loading;
        }

        private static void StepLoading()
        {
            if (_loading == null)
            {
                return;
            }

            // Progress rises by 0.3 a frame up to 0.9, then the next frame swaps the scenes.
            if (_loading.progress < 0.9f)
            {
                _loading.progress = Math.Min(0.9f, _loading.progress + 0.3f);
                return;
            }

            var operation = _loading;
            _loading = null;
            LoadScene(operation.SceneName);
            operation.progress = 1f;
            operation.isDone = true;
        }

        /// <summary>
        /// Runs a block that creates objects, as a scene or prefab would hold them: Awake and OnEnable of the
        /// new components wait until the block ends, so the block can wire their fields first.
        /// </summary>
        public static void Build(Action block)
        {
            BeginBuild();
            try
            {
                block();
            }
            finally
            {
                EndBuild();
            }
        }

        /// <summary>Creates an object kept out of the scene, to be cloned by Instantiate.</summary>
        public static GameObject Prefab(string prefabName, params Type[] components)
        {
            var go = new GameObject(prefabName);
            go.IsPrefab = true;
            foreach (var type in components)
            {
                go.AddComponent(type);
            }

            return go;
        }

        /// <summary>Makes an object and its children a prefab: out of the scene, cloned by Instantiate.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (var o in Subtree(go))
            {
                o.IsPrefab = true;
                PendingAwake.RemoveAll(c => c.gameObject == o);
            }

            return go;
        }

        internal static void BeginBuild() => _building++;

        internal static void EndBuild()
        {
            if (--_building > 0)
            {
                return;
            }

            while (PendingAwake.Count > 0)
            {
                var batch = PendingAwake.ToArray();
                PendingAwake.Clear();
                foreach (var c in batch)
                {
                    if (c is MonoBehaviour mb && !mb.IsDestroyed && !mb.gameObject.IsPrefab && mb.gameObject.activeInHierarchy)
                    {
                        AwakeAndEnable(mb);
                    }
                    else if (c is AudioSource source && !source.IsDestroyed && !source.gameObject.IsPrefab)
                    {
                        source.Awake();
                    }
                }
            }
        }

        #endregion

        #region Objects and lifecycle

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() =>
            Objects.Where(go => !go.IsDestroyed && !go.IsPrefab).ToArray();

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.Children.ToArray())
            {
                foreach (var go in Subtree(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() => SceneObjects()
            .SelectMany(go => go.Components.OfType<MonoBehaviour>().ToArray());

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour || c is AudioSource) || c.gameObject.IsPrefab)
            {
                return;
            }

            if (_building > 0)
            {
                PendingAwake.Add(c);
            }
            else if (c is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(mb);
            }
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                Call(mb, "Awake");
            }

            if (mb.enabled && !mb.EnableSent && !mb.IsDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.EnableSent = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.Components.Where(c => c is MonoBehaviour || c is AudioSource).ToArray())
            {
                if (_building > 0)
                {
                    if (!PendingAwake.Contains(c))
                    {
                        PendingAwake.Add(c);
                    }
                }
                else if (c is MonoBehaviour mb)
                {
                    AwakeAndEnable(mb);
                }
                else
                {
                    ((AudioSource)c).Awake();
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var mb in go.Components.OfType<MonoBehaviour>().ToArray())
            {
                StopCoroutines(mb);
                if (mb.EnableSent)
                {
                    mb.EnableSent = false;
                    Call(mb, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.Awoken || mb.IsDestroyed || !mb.gameObject.activeInHierarchy || mb.gameObject.IsPrefab)
            {
                return;
            }

            if (mb.enabled && !mb.EnableSent)
            {
                mb.EnableSent = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.EnableSent)
            {
                mb.EnableSent = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            Destroys.Add((target, Time.time + delay));
        }

        /// <summary>
        /// No OnDestroy message is sent here, only OnDisable to scripts that had their OnEnable;
        /// Unity also calls OnDestroy on each destroyed script whose Awake ran.
        /// </summary>
        internal static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }

            if (target is GameObject go)
            {
                foreach (var o in Subtree(go).Reverse().ToArray())
                {
                    if (!o.IsPrefab && o.activeInHierarchy)
                    {
                        Deactivate(o);
                    }

                    foreach (var c in o.Components)
                    {
                        c.IsDestroyed = true;
                    }

                    o.IsDestroyed = true;
                    Objects.Remove(o);
                }

                go.transform.parent?.Children.Remove(go.transform);
            }
            else if (target is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.EnableSent)
                    {
                        mb.EnableSent = false;
                        Call(mb, "OnDisable");
                    }
                }

                c.IsDestroyed = true;
                c.gameObject.Components.Remove(c);
            }
            else
            {
                target.IsDestroyed = true;
            }
        }

        /// <summary>Calls a message method (any access, declared on the type or a base type) if it has one.</summary>
        internal static void Call(MonoBehaviour mb, string method, params object[] args)
        {
            var type = mb.GetType();
            if (!Methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                }

                Methods[(type, method)] = info;
            }

            if (info == null)
            {
                return;
            }

            try
            {
                var result = info.Invoke(mb, args);
                // Any message whose method returns an IEnumerator runs here as a coroutine,
                // Update, FixedUpdate and LateUpdate included; Unity lets only some messages, such
                // as Start, be coroutines and reports an error for the others.
                if (result is IEnumerator routine)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException?.GetType().Name}: {e.InnerException?.Message} ({type.Name}.{method})\n{e.InnerException?.StackTrace}");
                if (ThrowErrors)
                {
                    throw e.InnerException ?? e;
                }
            }
        }

        /// <summary>
        /// When true (tests), an exception in a script goes on to the caller; otherwise it is logged and the frame
        /// goes on, as in Unity.
        /// </summary>
        public static bool ThrowErrors { get; set; }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in Coroutines.Where(c => c.Owner == owner).ToArray())
            {
                c.Stop();
            }
        }

        private static void StepCoroutines()
        {
            foreach (var c in Coroutines.ToArray())
            {
                if (!c.Done && c.Owner.gameObject != null && (c.Owner.IsDestroyed || !c.Owner.gameObject.activeInHierarchy))
                {
                    c.Stop();
                }

                if (!c.Done && c.Ready())
                {
                    c.Resume();
                }
            }

            Coroutines.RemoveAll(c => c.Done);
        }

        #endregion

        #region Frames

        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames = 1)
        {
            for (var i = 0; i < frames && !QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames for the given real seconds (at least one frame).</summary>
        public static void Wait(float seconds) => Step(Math.Max(1, (int)Math.Round(seconds / FrameTime)));

        private static void Frame()
        {
            FrameCount++;
            Time.unscaledDeltaTime = FrameTime;
            // Every frame counts as exactly FrameTime of real time, so unscaledDeltaTime is always
            // 0.02 and deltaTime is 0.02 × timeScale (0.01 at timeScale 0.5); Unity measures the
            // real time since the last frame.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameTime;

            foreach (var mb in Behaviours())
            {
                if (!mb.Started && Live(mb))
                {
                    mb.Started = true;
                    Call(mb, "Start");
                }
            }

            _fixedTime += Time.deltaTime;
            var frameDelta = Time.deltaTime;
            // The fixed steps a frame may run have no cap here: at timeScale 10 a frame adds 0.2 s
            // and runs 10 FixedUpdate steps, and larger scales run more; Unity limits the time one
            // frame may add with Time.maximumDeltaTime.
            while (_fixedTime >= Time.fixedDeltaTime - 1e-6f)
            {
                _fixedTime -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                // Inside FixedUpdate, Time.deltaTime becomes fixedDeltaTime as in Unity, but
                // Time.time keeps the value already advanced for the whole frame; Unity gives
                // Time.fixedTime there.
                Send("FixedUpdate");
                StepPhysics(Time.fixedDeltaTime);
            }

            Time.deltaTime = frameDelta;
            Send("Update");
            StepCoroutines();
            StepAnimators(Time.deltaTime);
            Send("LateUpdate");
            StepLoading();
            EndInputFrame();

            foreach (var d in Destroys.ToArray())
            {
                if (d.time <= Time.time + 1e-5f)
                {
                    Destroys.Remove(d);
                    DestroyNow(d.target);
                }
            }
        }

        private static bool Live(MonoBehaviour mb) => !mb.IsDestroyed && mb.Awoken && mb.enabled && mb.gameObject.activeInHierarchy;

        private static void Send(string message)
        {
            foreach (var mb in Behaviours())
            {
                if (mb.Started && Live(mb))
                {
                    Call(mb, message);
                }
            }
        }

        /// <summary>Tells every script that the window gained or lost focus (OnApplicationFocus).</summary>
        public static void SetFocus(bool hasFocus)
        {
            foreach (var mb in Behaviours())
            {
                if (Live(mb))
                {
                    Call(mb, "OnApplicationFocus", hasFocus);
                }
            }
        }

        #endregion

        #region Input

        /// <summary>Presses a key: down in the next frame, then released.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Holds a key down until ReleaseKey.</summary>
        public static void HoldKey(KeyCode key) => Input.Hold(key, true);

        public static void ReleaseKey(KeyCode key) => Input.Hold(key, false);

        /// <summary>Letters typed on the keyboard, seen as Input.inputString in the next frame.</summary>
        public static void TypeText(string text) => Input.Type(text);

        /// <summary>The names of the joysticks plugged in, as Input.GetJoystickNames gives them.</summary>
        public static void SetJoystickNames(params string[] names) => Input.JoystickNames = names;

        #endregion

        /// <summary>Clears everything (tests): objects, scenes, time, input, preferences kept in memory only.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
            {
                DestroyNow(go);
            }

            Objects.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            Builders.Clear();
            PendingAwake.Clear();
            Log.Clear();
            OpenedUrls.Clear();
            _building = 0;
            _fixedTime = 0;
            _loading = null;
            QuitRequested = false;
            FrameCount = 0;
            Time.Reset();
            Random.InitState(1);
            Application.isEditor = false;
            PlayerPrefs.Use(null);
            SceneManager.Active = new Scene("");
            ResetPackages();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSecondsRealtime(float seconds) => Seconds = seconds;
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private int _yieldFrame;
        private float _resumeAt;
        private bool _realtime;
        private Coroutine _waitFor;

        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal void Stop() => Done = true;

        internal bool Ready()
        {
            if (_yieldFrame >= EngineHost.FrameCount)
            {
                return false;
            }

            if (_waitFor != null)
            {
                return _waitFor.Done;
            }

            return (_realtime ? Time.unscaledTime : Time.time) >= _resumeAt - 1e-5f;
        }

        internal void Resume()
        {
            _waitFor = null;
            _resumeAt = 0;
            _realtime = false;
            while (!Done && _stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Done = true;
                    Debug.LogError($"{e.GetType().Name}: {e.Message} (coroutine of {Owner.GetType().Name})\n{e.StackTrace}");
                    if (EngineHost.ThrowErrors)
                    {
                        throw;
                    }

                    return;
                }

                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        _resumeAt = Time.time + wait.Seconds;
                        break;
                    case WaitForSecondsRealtime wait:
                        _realtime = true;
                        _resumeAt = Time.unscaledTime + wait.Seconds;
                        break;
                    case Coroutine other:
                        _waitFor = other;
                        break;
                }

                _yieldFrame = EngineHost.FrameCount;
                return;
            }

            Done = true;
        }
    }
}
