// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are the setups the host
// registers with Engine.RegisterScene; a load runs at the start of the next frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(Engine.activeScene);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Engine.Schedule(() => Engine.LoadScene(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return Engine.Schedule(() => Engine.UnloadScene(sceneName));
        }
    }
}
