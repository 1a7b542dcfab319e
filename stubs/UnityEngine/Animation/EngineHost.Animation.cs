// Stand-in for UnityEngine's animation update: the host's animator step hook and its animator, audio and particle host methods.
using System;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// Runs once a frame after the coroutines: animators and particle systems advance by scaled time, audio by
        /// real time (sound goes on while the game is paused), and what ran out stops playing.
        /// </summary>
        static partial void StepAnimators(float dt)
        {
            Animator.StepAll(dt);
            ParticleSystem.StepAll(dt);
            AudioSource.StepAll(Time.unscaledDeltaTime);
        }

        /// <summary>Attaches a StateMachineBehaviour to a state of the animator, as the controller asset would.</summary>
        public static void AttachStateBehaviour(Animator animator, string state, StateMachineBehaviour behaviour) =>
            animator.AddStateBehaviour(state, behaviour);

        /// <summary>
        /// Adds a transition of the controller asset: once a script sets the trigger, the animator's next step uses
        /// it up and plays the state (its tag is its name); of several set in one frame, the last one set wins. A
        /// bool's transition is taken while the bool is true and no trigger's was.
        /// </summary>
        public static void AddTransition(Animator animator, string parameter, string state) =>
            animator.AddTransition(parameter, state);

        /// <summary>Adds an animation event: the call runs each time the state's normalizedTime crosses the time.</summary>
        public static void AddAnimationEvent(Animator animator, string state, float normalizedTime, Action call) =>
            animator.AddEvent(state, normalizedTime, call);

        /// <summary>
        /// Adds an animation event that calls the named method on every script of the animator's object (any
        /// access, disabled scripts too), as a Unity animation event does; it is kept by the animator's clones.
        /// </summary>
        public static void AddAnimationEvent(Animator animator, string state, float normalizedTime, string functionName) =>
            animator.AddEvent(state, normalizedTime, functionName);

        /// <summary>Makes the animator play a state from the given normalizedTime (0 by default).</summary>
        public static void PlayState(Animator animator, string state, float normalizedTime = 0f) =>
            animator.Play(state, 0, normalizedTime);

        /// <summary>How many times the scripts called SetTrigger with this name on the animator.</summary>
        public static int TriggerCount(Animator animator, string name) => animator.TriggerCount(name);

        /// <summary>
        /// Clears the static state of the animation, audio, particle and UI stand-ins (for Reset: the Rewired
        /// helper's ResetPackages calls it).
        /// </summary>
        internal static void ResetMediaPackages()
        {
            AudioSource.ResetAll();
            ParticleSystem.ResetAll();
            UnityEngine.EventSystems.EventSystem.ResetAll();
        }
    }
}
