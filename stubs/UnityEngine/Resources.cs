// Stand-in for the Unity engine: Resources, returning the assets the host added with Engine.AddResource.
namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Engine.LoadResource(path);
    }
}
