// Stand-in for UnityEngine.SceneManagement: there are no scene files here, so loading and unloading change nothing.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation { isDone = true };
    }
}
