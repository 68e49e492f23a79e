// Stand-in for the Unity engine: materials, renderers and particle systems. Nothing is drawn; they keep
// their state and log what they do, one line per action.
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
            get { return (Material[])materialList.Clone(); }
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
        private Transform[] planes = new Transform[6];

        public bool isPlaying { get; private set; }

        public CollisionModule collision
        {
            get { return new CollisionModule(this); }
        }

        public void Play()
        {
            isPlaying = true;
            LogAction("play");
        }

        public void Stop()
        {
            isPlaying = false;
            LogAction("stop");
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem system;

            internal CollisionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public void SetPlane(int index, Transform transform)
            {
                system.planes[index] = transform;
            }
        }
    }
}
