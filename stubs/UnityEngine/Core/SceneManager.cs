// Stand-in for UnityEngine.SceneManagement (Unity engine, not on this machine): scenes, built by EngineHost.sceneBuilder.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;

        public string name => sceneName;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { sceneName = EngineHost.activeSceneName };

        public static void LoadScene(string sceneName) => EngineHost.pendingScene = sceneName;
    }
}
