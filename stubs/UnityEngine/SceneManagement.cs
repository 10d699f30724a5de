// Stand-in for the Unity engine: SceneManager. LoadScene ends the current scene at the end of the
// frame and has the host build the named one.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveSceneName }; }
    }
}
