// Stand-in for UnityEngine's runtime services (Time, Debug, Application, Screen, QualitySettings, Cursor, LayerMask, attributes): plain code, not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => EngineHost.FrameCount;

        internal static void Reset()
        {
            deltaTime = 0;
            unscaledDeltaTime = 0;
            time = 0;
            unscaledTime = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Log.Add(message?.ToString());
        public static void LogWarning(object message) => EngineHost.Log.Add("warning: " + message);
        public static void LogError(object message) => EngineHost.Log.Add("error: " + message);
    }

    public static class Application
    {
        /// <summary>False: the game runs as a build. Tests may set it to run as in the editor.</summary>
        public static bool isEditor { get; set; }

        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static bool fullScreen { get; set; } = true;
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        public static int vSyncCount { get; set; } = 1;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 4;
        public static bool asyncUploadPersistentBuffer { get; set; }

        /// <summary>As in Unity, the level brings its own settings: each level here syncs every vertical blank.</summary>
        public static void SetQualityLevel(int index)
        {
            _level = index;
            vSyncCount = 1;
        }

        public static int GetQualityLevel() => _level;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// Layers by name. Unity's built-in layers keep their indices, "Foreground" is user layer 8 and any other
    /// name gets the next free index the first time it is asked for.
    /// </summary>
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "Foreground", 8 },
        };

        public int value;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }

            if (!Layers.TryGetValue(layerName, out var index))
            {
                index = 9;
                while (Layers.ContainsValue(index))
                {
                    index++;
                }

                Layers[layerName] = index;
            }

            return index;
        }

        public static string LayerToName(int layer)
        {
            foreach (var pair in Layers)
            {
                if (pair.Value == layer)
                {
                    return pair.Key;
                }
            }

            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                var index = NameToLayer(layerName);
                if (index >= 0)
                {
                    mask |= 1 << index;
                }
            }

            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;

        public SpaceAttribute(float height = 8f) => this.height = height;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

        public string oldName { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name) => this.name = name;

        public string name { get; }
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        internal static Scene Active = new Scene("");

        public static Scene GetActiveScene() => Active;

        /// <summary>
        /// Loads a scene over a few frames; an unknown name is logged as an error and gives null, as in Unity.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => EngineHost.LoadSceneAsync(sceneName);

        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string SceneName;

        internal AsyncOperation(string sceneName) => SceneName = sceneName;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}
