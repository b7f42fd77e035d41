// Stand-in for Unity's SceneManager: loading a scene runs the builder that the host registered under its name (as
// Unity instantiates a scene file's content); a loaded scene counts as loaded from the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public enum LocalPhysicsMode { None, Physics2D }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;

        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }

        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode)
        {
            loadSceneMode = mode;
            localPhysicsMode = physicsMode;
        }
    }

    internal class SceneData
    {
        public string name;
        public bool loaded;
        public bool unloaded;
    }

    public struct Scene
    {
        internal SceneData data;

        public string name { get { return data == null ? null : data.name; } }

        public bool isLoaded { get { return data != null && data.loaded && !data.unloaded; } }

        public bool IsValid() { return data != null && !data.unloaded; }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.LiveObjects().Where(go => go.transform.parent == null && go.scene.data == d && d != null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<SceneData> pending = new List<SceneData>();
        static SceneData active;
        static SceneData building;

        /// <summary>Registers what a scene holds: loading the scene runs `build`, and the objects it makes belong to it.</summary>
        public static void RegisterBuilder(string sceneName, Action build) { builders[sceneName] = build; }

        internal static void Reset()
        {
            builders.Clear();
            scenes.Clear();
            pending.Clear();
            active = new SceneData { name = "Untitled", loaded = true };
            scenes.Add(active);
            building = null;
        }

        internal static Scene TargetScene() { return new Scene { data = building ?? active }; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName, new LoadSceneParameters(mode)); }

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return default;
            }
            if (parameters.loadSceneMode == LoadSceneMode.Single)
            {
                foreach (SceneData s in scenes) s.unloaded = true;
                // Old roots are destroyed, and the new scene is built and activated, within this
                // call; in Unity, LoadScene completes in the next frame, so the old objects still
                // exist until then.
                foreach (GameObject go in Engine.LiveObjects().Where(g => g.transform.parent == null)) Engine.DestroyNow(go);
                scenes.Clear();
            }
            var data = new SceneData { name = sceneName };
            scenes.Add(data);
            if (parameters.loadSceneMode == LoadSceneMode.Single) active = data;
            building = data;
            Engine.suspendAwake++;
            try
            {
                build();
            }
            finally
            {
                Engine.suspendAwake--;
                building = null;
            }
            pending.Add(data);
            foreach (GameObject root in new Scene { data = data }.GetRootGameObjects()) Engine.Activate(root);
            return new Scene { data = data };
        }

        internal static void ProcessLoads()
        {
            foreach (SceneData s in pending) s.loaded = true;
            pending.Clear();
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene { data = scenes.FirstOrDefault(s => s.name == name && !s.unloaded) };
        }

        public static Scene GetActiveScene() { return new Scene { data = active }; }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene.data;
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // A child object or an invalid scene is ignored here without any message; Unity
            // reports an error for either.
            if (go.transform.parent == null && scene.IsValid()) go.scene = scene;
        }
    }
}
