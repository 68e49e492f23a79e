// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are registered by the host
// (Engine.RegisterScene); loads and unloads take effect at the start of the next frame, in call order.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly Engine.SceneRecord record;

        internal Scene(Engine.SceneRecord record)
        {
            this.record = record;
        }

        public string name => record?.name;

        public int buildIndex => record == null ? -1 : record.buildIndex;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = Engine.BuildIndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.QueueSceneOperation(index, true, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.SceneCount)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.QueueSceneOperation(sceneBuildIndex, true, mode);
        }

        /// <summary>
        /// Unity's UnloadSceneAsync returns an AsyncOperation, but this stub returns nothing. A
        /// name that the host has not registered queues no unload.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName)
        {
            int index = Engine.BuildIndexOf(sceneName);
            if (index >= 0)
            {
                Engine.QueueSceneOperation(index, false, LoadSceneMode.Single);
            }
        }

        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);
    }
}
