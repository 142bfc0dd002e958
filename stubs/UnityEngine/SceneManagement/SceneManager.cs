// Stand-in for UnityEngine.SceneManagement: a scene is built by the builder Host registered under its name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public bool isLoaded => name == StandIn.Runtime.ActiveScene;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(StandIn.Runtime.ActiveScene);
        public static void LoadScene(string sceneName) => StandIn.Runtime.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => StandIn.Runtime.RequestScene(sceneName);
    }
}
