// Stand-in for the Unity engine (no rendering): Transform, position, rotation, scale and hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Local position, rotation and scale relative to the parent; the world values follow the
    /// whole parent chain (scale included).
    /// </summary>
    public class Transform : Component
    {
        [NonSerialized] internal Vector3 localPositionValue = Vector3.zero;
        [NonSerialized] internal Quaternion localRotationValue = Quaternion.identity;
        [NonSerialized] internal Vector3 localScaleValue = Vector3.one;
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value.Normalized(); }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return (object)parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentTransform == null ? localRotationValue : (parentTransform.rotation * localRotationValue).Normalized(); }
            set
            {
                Quaternion world = value.Normalized();
                localRotationValue = (object)parentTransform == null
                    ? world
                    : (Quaternion.Inverse(parentTransform.rotation) * world).Normalized();
            }
        }

        /// <summary>World rotation as Euler angles, each in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        /// <summary>The world direction of the local z axis.</summary>
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        /// <summary>The world direction of the local x axis.</summary>
        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Transform parent
        {
            get { return parentTransform; }
        }

        /// <summary>Approximate world scale (product of the local scales up the chain).</summary>
        internal Vector3 lossyScale
        {
            get { return (object)parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves this transform under parent (null: to the root). With worldPositionStays the world
        /// position, rotation and scale are kept, otherwise the local values are.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, this))
                return;

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            if ((object)parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = parent;
            if ((object)parent != null)
                parent.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = (object)parent == null ? Vector3.one : parent.lossyScale;
                localScaleValue = new Vector3(
                    SafeDivide(worldScale.x, parentScale.x),
                    SafeDivide(worldScale.y, parentScale.y),
                    SafeDivide(worldScale.z, parentScale.z));
            }

            if ((object)parent != null)
                World.SetSceneKind(gameObject, parent.gameObject.sceneKind);
            World.SyncHierarchy(gameObject);
        }

        /// <summary>True when this is parent or one of its descendants.</summary>
        public bool IsChildOf(Transform parent)
        {
            if ((object)parent == null)
                return false;
            for (Transform current = this; (object)current != null; current = current.parentTransform)
            {
                if (ReferenceEquals(current, parent))
                    return true;
            }
            return false;
        }

        /// <summary>Local point to world space.</summary>
        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return (object)parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        /// <summary>World point to this transform's local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = (object)parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(
                SafeDivide(unrotated.x, localScaleValue.x),
                SafeDivide(unrotated.y, localScaleValue.y),
                SafeDivide(unrotated.z, localScaleValue.z));
        }

        private static float SafeDivide(float value, float divisor)
        {
            return divisor == 0f ? 0f : value / divisor;
        }
    }
}
