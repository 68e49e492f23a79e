// Stand-in for the Unity engine: materials, renderers and particle systems. Nothing is drawn; they log
// what they do, one line per action.
namespace UnityEngine
{
    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        private Material[] materialList = new Material[0];

        // A copy of the array, as in the engine: assign the changed array back.
        public Material[] materials
        {
            get => (Material[])materialList.Clone();
            set
            {
                materialList = value == null ? new Material[0] : (Material[])value.Clone();
                LogAction("materials " + string.Join(", ", System.Array.ConvertAll(materialList, m => m == null ? "none" : m.name)));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        public CollisionModule collision => new CollisionModule();

        public void Play() => LogAction("play");

        // Collision planes make no difference here.
        public struct CollisionModule
        {
            public void SetPlane(int index, Transform transform)
            {
            }
        }
    }
}
