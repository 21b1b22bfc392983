// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement, AsyncOperation)
// (engine not available here). Scenes are built by code the player registers with Host.RegisterScene.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal float progressValue;
        internal bool done;
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone => done;
        public float progress => progressValue;
        public int priority { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{

    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName ?? "";
        /// <summary>
        /// A fixed Assets/Scenes folder is assumed here, whereas Unity returns the scene's real
        /// asset path.
        /// </summary>
        public string path => "Assets/Scenes/" + name + ".unity";
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object o) => o is Scene s && s.name == name;
        public override int GetHashCode() => name.GetHashCode();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(World.activeScene);
        public static void LoadScene(string sceneName) => World.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!World.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation { sceneName = sceneName };
            World.asyncOps.Add(op);
            return op;
        }
    }
}
