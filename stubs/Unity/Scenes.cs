// Stand-in for the Unity engine: scenes are builders the host registers by build index; a load
// takes effect at the end of the frame, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public class Scene {
        public int buildIndex;
    }

    public static class SceneManager {
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(int index, LoadSceneMode mode)> pendingLoads = new List<(int, LoadSceneMode)>();
        static readonly List<Scene> pendingUnloads = new List<Scene>();
        internal static Scene building;

        /// <summary>Host: the builder creates the scene's objects; they are activated once it returns.</summary>
        public static void Register(int buildIndex, Action builder) { builders[buildIndex] = builder; }

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => loaded[index];

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) {
            pendingLoads.Add((sceneBuildIndex, mode));
        }

        public static void UnloadSceneAsync(Scene scene) { pendingUnloads.Add(scene); }

        internal static void ApplyLoads() {
            foreach (Scene scene in pendingUnloads.ToArray()) { Unload(scene); }
            pendingUnloads.Clear();
            var loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (var (index, mode) in loads) {
                if (mode == LoadSceneMode.Single) {
                    foreach (Scene scene in loaded.ToArray()) { Unload(scene); }
                }
                Build(index);
            }
        }

        static void Unload(Scene scene) {
            foreach (GameObject go in Engine.objects.ToArray()) {
                if (go.scene == scene) { go.DestroyNow(); }
            }
            loaded.Remove(scene);
        }

        static void Build(int index) {
            Scene scene = new Scene { buildIndex = index };
            loaded.Add(scene);
            building = scene;
            int first = Engine.objects.Count;
            builders[index]();
            building = null;
            // Objects built inactive wake together, in the order they were made, as a scene loads.
            foreach (GameObject go in Engine.objects.GetRange(first, Engine.objects.Count - first)) {
                if (go.scene == scene && !go.awakened) { go.awakened = true; go.SetActive(true); }
            }
        }
    }
}
