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

        /// <summary>Loads a scene through its builder and runs its first frame (Start).</summary>
        protected static void Load(string scene)
        {
            EngineHost.LoadScene(scene);
            EngineHost.Step();
        }
    }
}
