// Stand-in for Unity's UnityEngine.SceneManagement: scenes are build indices whose content the host registers
// (EngineHost.RegisterScene); loads and unloads happen at the start of the next frame, when their AsyncOperation is done.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal int buildIndex;
        internal string name;
        internal bool loaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData data;
        readonly int index;
        internal Scene(SceneData data, int index) { this.data = data; this.index = index; }
        internal SceneData Data => data;

        public int buildIndex => data?.buildIndex ?? index;
        public string name => data?.name ?? (SceneManager.registered.TryGetValue(index, out var r) ? r.name : null);
        public bool isLoaded => data != null && data.loaded;

        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
        public bool Equals(Scene o) => data == o.data && (data != null || index == o.index);
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => data?.GetHashCode() ?? index;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly SceneData dontDestroy = new SceneData { buildIndex = -1, name = "DontDestroyOnLoad", loaded = true };
        internal static SceneData active;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene(active, -1);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(loaded.FirstOrDefault(s => s.buildIndex == buildIndex), buildIndex);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!registered.TryGetValue(sceneBuildIndex, out var entry))
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            EngineHost.ops.Add(() =>
            {
                SceneData old = active;
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject root in Roots(s => s != dontDestroy)) EngineHost.DestroyNow(root);
                    foreach (SceneData s in loaded) s.loaded = false;
                    loaded.Clear();
                    active = null;
                }
                var scene = new SceneData { buildIndex = sceneBuildIndex, name = entry.name, loaded = true };
                loaded.Add(scene);
                active = active ?? scene;
                EngineHost.Build(scene, entry.build);
                op.Done();
                if (active != old) activeSceneChanged?.Invoke(new Scene(old, -1), new Scene(active, -1));
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            SceneData scene = loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex);
            if (scene == null) throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            EngineHost.ops.Add(() =>
            {
                foreach (GameObject root in Roots(s => s == scene)) EngineHost.DestroyNow(root);
                scene.loaded = false;
                loaded.Remove(scene);
                if (active == scene)
                {
                    active = loaded.LastOrDefault();
                    activeSceneChanged?.Invoke(new Scene(scene, -1), new Scene(active, -1));
                }
                op.Done();
            });
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object is left in its scene without any message here; Unity accepts only
            // root objects and reports an error for any other.
            if (go.transform.parent == null) go.sceneData = scene.Data;
        }

        static GameObject[] Roots(Func<SceneData, bool> which) =>
            EngineHost.objects.Where(o => !o.wasDestroyed && !o.suspended && o.transform.parent == null && which(o.sceneData)).ToArray();

        internal static void Clear()
        {
            registered.Clear();
            loaded.Clear();
            active = null;
            activeSceneChanged = null;
        }
    }
}
