// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene, SceneManager, LoadSceneMode and
// UnityEngine.AsyncOperation. A scene is what the host registered for a build index (UnityHost.RegisterScene).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Usable as `yield return op`: the coroutine waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        internal SceneManagement.LoadSceneMode mode;
        internal int frames;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; private set; }
        public string name { get; private set; }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene(-1, "");
        internal static readonly Dictionary<int, KeyValuePair<string, Action>> registered = new Dictionary<int, KeyValuePair<string, Action>>();
        internal static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        internal static int pendingSingle = -1;

        public static Scene GetActiveScene() { return active; }

        // Outside a frame the scene is loaded at once; inside, at the end of the frame.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!Known(sceneBuildIndex))
                return;
            // Loading at once outside a frame differs from Unity, where LoadScene always completes
            // on the next frame.
            if (UnityHost.inFrame)
                pendingSingle = sceneBuildIndex;
            else
                Load(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

        // Progress rises to 0.9 over three frames; the scene is built on the next frame on which allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (!Known(sceneBuildIndex))
                return null;
            AsyncOperation op = new AsyncOperation { sceneIndex = sceneBuildIndex, mode = mode };
            loading.Add(op);
            return op;
        }

        static bool Known(int index)
        {
            if (registered.ContainsKey(index))
                return true;
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        // Called by UnityHost.Step at the start of a frame.
        internal static void AdvanceLoading()
        {
            if (loading.Count == 0)
                return;
            foreach (AsyncOperation op in loading.ToArray())
            {
                if (op.progress < 0.9f)
                {
                    op.frames++;
                    op.progress = op.frames >= 3 ? 0.9f : 0.3f * op.frames;
                }
                else if (op.allowSceneActivation)
                {
                    loading.Remove(op);
                    Load(op.sceneIndex, op.mode);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
        }

        internal static void Load(int index, LoadSceneMode mode)
        {
            KeyValuePair<string, Action> scene = registered[index];
            if (mode == LoadSceneMode.Single)
            {
                UnityHost.DestroyScene(false);
                active = new Scene(index, scene.Key);
            }
            UnityHost.Build(scene.Value);
        }
    }
}
