// Stand-in for UnityEngine's Animator (parameters, current state and its time, state behaviours, animation events): plain code, not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An animator without controller assets: the current state is what Play last set (the default state is
    /// "Idle"), its normalizedTime grows by speed x scaled time (a clip lasts 1 s), and parameters are kept by
    /// hash. Triggers stay set until ResetTrigger, or until a transition the host added uses them up; a bool
    /// transition is taken while its bool stays true.
    /// </summary>
    public class Animator : Behaviour
    {
        /// <summary>The state an animator is in before anything is played.</summary>
        public const string DefaultState = "Idle";

        private static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();

        // Runtime state: a clone starts afresh, as a newly instantiated animator does.
        [NonSerialized] private Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [NonSerialized] private Dictionary<int, int> _ints = new Dictionary<int, int>();
        [NonSerialized] private Dictionary<int, int> _triggerCounts = new Dictionary<int, int>();
        [NonSerialized] private string _state = DefaultState;
        [NonSerialized] private float _normalizedTime;
        [NonSerialized] private float _speed = 1f;
        [NonSerialized] private int _playCount;
        [NonSerialized] private List<int> _setTriggers = new List<int>();

        // What the controller asset would hold: copied to clones.
        private List<StateBehaviourEntry> _stateBehaviours = new List<StateBehaviourEntry>();
        private List<AnimationEventEntry> _events = new List<AnimationEventEntry>();
        private Dictionary<int, string> _transitions = new Dictionary<int, string>();

        public float speed
        {
            get => _speed;
            set => _speed = value;
        }

        /// <summary>Deterministic hash of a parameter or state name (32-bit FNV-1a of its UTF-16 code units).</summary>
        public static int StringToHash(string name)
        {
            name ??= "";
            unchecked
            {
                var hash = 2166136261u;
                foreach (var ch in name)
                {
                    hash ^= (byte)ch;
                    hash *= 16777619u;
                    hash ^= (byte)(ch >> 8);
                    hash *= 16777619u;
                }

                var result = (int)hash;
                lock (HashNames)
                {
                    HashNames[result] = name;
                }

                return result;
            }
        }

        /// <summary>The name a hash was made from (stand-in only), or "#hash" when it was never seen.</summary>
        internal static string HashToName(int hash)
        {
            lock (HashNames)
            {
                return HashNames.TryGetValue(hash, out var name) ? name : "#" + hash;
            }
        }

        #region Parameters

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value) => _bools[id] = value;

        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => _bools.TryGetValue(id, out var value) && value;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public void SetFloat(int id, float value) => _floats[id] = value;

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public float GetFloat(int id) => _floats.TryGetValue(id, out var value) ? value : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);

        public void SetInteger(int id, int value) => _ints[id] = value;

        public int GetInteger(string name) => GetInteger(StringToHash(name));

        public int GetInteger(int id) => _ints.TryGetValue(id, out var value) ? value : 0;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
            _bools[id] = true;
            _triggerCounts[id] = TriggerCount(id) + 1;
            _setTriggers.Remove(id);
            _setTriggers.Add(id);
        }

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => _bools[id] = false;

        /// <summary>How many times SetTrigger was called for this name on this animator (stand-in only).</summary>
        internal int TriggerCount(string name) => TriggerCount(StringToHash(name));

        internal int TriggerCount(int id) => _triggerCounts.TryGetValue(id, out var count) ? count : 0;

        #endregion

        #region States

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(_state, _normalizedTime);

        /// <summary>
        /// Makes stateName the current state from normalizedTime (0 unless given). Leaving another state runs the
        /// OnStateExit of that state's behaviours; then the new state's behaviours get OnStateEnter.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            stateName ??= "";
            var previous = _state;
            var leaving = previous != stateName;
            if (leaving)
            {
                var exitInfo = GetCurrentAnimatorStateInfo(0);
                foreach (var entry in _stateBehaviours.ToArray())
                {
                    if (entry.State == previous)
                    {
                        Run(() => entry.Behaviour.OnStateExit(this, exitInfo, 0), "OnStateExit");
                    }
                }
            }

            _state = stateName;
            _normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            _playCount++;
            if (leaving)
            {
                var enterInfo = GetCurrentAnimatorStateInfo(0);
                foreach (var entry in _stateBehaviours.ToArray())
                {
                    if (entry.State == stateName)
                    {
                        Run(() => entry.Behaviour.OnStateEnter(this, enterInfo, 0), "OnStateEnter");
                    }
                }
            }
        }

        /// <summary>Attaches a behaviour to a state, as the controller asset would (stand-in only).</summary>
        internal void AddStateBehaviour(string state, StateMachineBehaviour behaviour)
        {
            if (behaviour == null)
            {
                throw new ArgumentNullException(nameof(behaviour));
            }

            _stateBehaviours.Add(new StateBehaviourEntry(state ?? "", behaviour));
        }

        /// <summary>
        /// A transition of the controller (stand-in only): once the trigger is set, or while the bool is true, the
        /// next step plays the state.
        /// </summary>
        internal void AddTransition(string parameter, string state) => _transitions[StringToHash(parameter)] = state ?? "";

        /// <summary>
        /// Adds an animation event (stand-in only): the call runs once each time the state's normalizedTime
        /// crosses the given time.
        /// </summary>
        internal void AddEvent(string state, float normalizedTime, Action call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }

            _events.Add(new AnimationEventEntry(state ?? "", normalizedTime, call, null));
        }

        /// <summary>
        /// Adds an animation event that calls a method by name on every script of the animator's object, as
        /// Unity's animation events do; unlike a delegate it follows the animator into its clones.
        /// </summary>
        internal void AddEvent(string state, float normalizedTime, string functionName)
        {
            if (string.IsNullOrEmpty(functionName))
            {
                throw new ArgumentException("An animation event needs a function name.", nameof(functionName));
            }

            _events.Add(new AnimationEventEntry(state ?? "", normalizedTime, null, functionName));
        }

        /// <summary>Advances every enabled animator on an active object of the scene by speed x dt.</summary>
        internal static void StepAll(float dt)
        {
            foreach (var animator in FindObjectsOfType<Animator>())
            {
                if (animator && animator.enabled && animator.gameObject.activeInHierarchy)
                {
                    animator.Step(dt);
                }
            }
        }

        /// <summary>Advances this animator's state time and fires the events whose time it crosses.</summary>
        internal void Step(float dt)
        {
            // As a controller's transitions do, the triggers set since the last step are used up; the state of the
            // last one set is played.
            string next = null;
            foreach (var id in _setTriggers)
            {
                if (GetBool(id) && _transitions.TryGetValue(id, out var target))
                {
                    ResetTrigger(id);
                    next = target;
                }
            }

            _setTriggers.Clear();
            // The triggers are used up above, so what is still true here is a bool: its transition, from any
            // state but its own, is taken while it stays true.
            foreach (var transition in _transitions)
            {
                if (next == null && GetBool(transition.Key))
                {
                    next = transition.Value;
                }
            }

            if (next != null && next != _state)
            {
                Play(next);
            }

            var from = _normalizedTime;
            var to = from + _speed * dt;
            _normalizedTime = to;
            if (!(to > from) || _events.Count == 0)
            {
                return;
            }

            // Half-open [from, to): after Play (time 0) every point of the clip is crossed exactly once.
            var state = _state;
            var playCount = _playCount;
            foreach (var e in _events.ToArray())
            {
                if (e.State != state || e.Time < from || e.Time >= to)
                {
                    continue;
                }

                if (e.Call != null)
                {
                    Run(e.Call, "animation event");
                }
                else
                {
                    gameObject.Dispatch(e.Function);
                }

                // An event that played another state, or destroyed or disabled the animator, ends this step.
                if (playCount != _playCount || !this || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
        }

        private void Run(Action call, string what)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogError($"{e.GetType().Name}: {e.Message} ({what} of the animator on {name})\n{e.StackTrace}");
                if (EngineHost.ThrowErrors)
                {
                    throw;
                }
            }
        }

        #endregion

        private sealed class StateBehaviourEntry
        {
            public readonly string State;
            public readonly StateMachineBehaviour Behaviour;

            public StateBehaviourEntry(string state, StateMachineBehaviour behaviour)
            {
                State = state;
                Behaviour = behaviour;
            }
        }

        private sealed class AnimationEventEntry
        {
            public readonly string State;
            public readonly float Time;
            public readonly Action Call;
            public readonly string Function;

            public AnimationEventEntry(string state, float time, Action call, string function)
            {
                State = state;
                Time = time;
                Call = call;
                Function = function;
            }
        }
    }

    /// <summary>What GetCurrentAnimatorStateInfo gives: the state's name (its tag is its name) and time.</summary>
    public struct AnimatorStateInfo
    {
        private const string LayerPrefix = "Base Layer.";

        private readonly string _name;
        private readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name ?? "";
            _normalizedTime = normalizedTime;
        }

        /// <summary>Clip time in loops: 0 at the start, 1 at the end of the first loop (clips last 1 s).</summary>
        public float normalizedTime => _normalizedTime;

        public int shortNameHash => Animator.StringToHash(_name ?? "");

        /// <summary>True for the state's name, alone or with its layer ("Base Layer.Dead").</summary>
        public bool IsName(string name)
        {
            var own = _name ?? "";
            return name == own || name == LayerPrefix + own;
        }

        public bool IsTag(string tag) => tag == (_name ?? "");
    }

    /// <summary>A script attached to an animator state; the host attaches it to a state by name.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
