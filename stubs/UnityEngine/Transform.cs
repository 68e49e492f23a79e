// Stand-in for the Unity engine: Transform, an object's place in the hierarchy and in the world.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentValue;
        private List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // World scale, ignoring the skew that rotated parents would give.
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root => parentValue == null ? this : parentValue.root;

        public int childCount => children.Count;

        /// <summary>
        /// Unity throws a UnityException for an index out of range, while this stub lets the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        // Rotates by Euler angles in local space.
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue)
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.parentValue)
            {
                if (t == this)
                {
                    Debug.LogError("SetParent: a transform cannot be its own parent");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SetParentLocal(parent);
            if (worldPositionStays)
            {
                localScale = Divide(worldScale, parent == null ? Vector3.one : parent.lossyScale);
                rotation = worldRotation;
                position = worldPosition;
            }
        }

        // Changes the parent keeping the local values; an object leaving its root keeps the root's scene.
        internal void SetParentLocal(Transform parent)
        {
            if (parentValue != null)
            {
                GameObject oldRoot = root.gameObject;
                parentValue.children.Remove(this);
                parentValue = null;
                gameObject.sceneRecord = oldRoot.sceneRecord;
            }
            if (parent != null)
            {
                parentValue = parent;
                parent.children.Add(this);
            }
        }

        // Hands this transform's place (values, parent, children) to a replacement (RectTransform).
        internal void MoveTo(Transform replacement)
        {
            replacement.localPosition = localPosition;
            replacement.localRotation = localRotation;
            replacement.localScale = localScale;
            replacement.parentValue = parentValue;
            if (parentValue != null)
            {
                parentValue.children[parentValue.children.IndexOf(this)] = replacement;
            }
            replacement.children = children;
            children.ForEach(child => child.parentValue = replacement);
            children = new List<Transform>();
            parentValue = null;
        }

        /// <summary>
        /// Unity's TransformPoint is public, but here it is private and only the position getter
        /// uses it. It applies this transform's scale, then its rotation and offset, and then each
        /// ancestor in turn up to the root.
        /// </summary>
        private Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }

        /// <summary>
        /// Unity's InverseTransformPoint is public, but here it is private and only the position
        /// setter uses it. It undoes the ancestors from the root down and then this transform, with
        /// Divide turning a zero scale component into 0.
        /// </summary>
        private Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        // Component-wise a / b, with 0 where b is 0.
        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }
}
