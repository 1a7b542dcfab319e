using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from a clean engine with the example's scene builders registered and empty
    /// preferences; a script that throws fails the test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected GameTest()
        {
            EngineHost.Reset();
            EngineHost.ThrowErrors = true;
            SceneBuilders.Register();
        }

        public void Dispose()
        {
            EngineHost.ThrowErrors = false;
            EngineHost.Reset();
        }

        protected static string ActiveScene => SceneManager.GetActiveScene().name;

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected static GameObject FindObject(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name);

        protected static int Triggers(GameObject go, string name) => EngineHost.TriggerCount(go.GetComponent<Animator>(), name);

        /// <summary>A child object at a local position, as a prefab holds it.</summary>
        protected static Transform Child(GameObject parent, string name, float x, float y, params Type[] components)
        {
            var child = SceneBuilders.Make(name, parent.transform, components).transform;
            child.localPosition = new Vector3(x, y, 0);
            return child;
        }

        /// <summary>Loads a scene through its builder and runs its first frame (Start).</summary>
        protected static void Load(string scene)
        {
            EngineHost.LoadScene(scene);
            EngineHost.Step();
        }
    }
}
