// Stand-in for the Unity engine: Transform, the place of an object in the hierarchy and in the world
// (local position, rotation and scale relative to the parent; world values through the parents).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentValue;
        private List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        // World scale, ignoring the skew that rotated parents would give.
        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentValue != null)
                {
                    t = t.parentValue;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // Rotates by Euler angles in local space.
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotationValue = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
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
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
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
            replacement.localPositionValue = localPositionValue;
            replacement.localRotationValue = localRotationValue;
            replacement.localScaleValue = localScaleValue;
            replacement.parentValue = parentValue;
            if (parentValue != null)
            {
                parentValue.children[parentValue.children.IndexOf(this)] = replacement;
            }
            replacement.children = children;
            foreach (Transform child in children)
            {
                child.parentValue = replacement;
            }
            children = new List<Transform>();
            parentValue = null;
        }

        internal void DetachAll()
        {
            if (parentValue != null)
            {
                parentValue.children.Remove(this);
                parentValue = null;
            }
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(Divide(unrotated.x, localScaleValue.x), Divide(unrotated.y, localScaleValue.y), Divide(unrotated.z, localScaleValue.z));
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
