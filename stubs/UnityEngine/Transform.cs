// Stand-in for Unity's Transform and RectTransform: a parent chain of local positions and scales.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get;
            private set;
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            // Parent rotation is left out here, unlike Unity, whose world position turns with each
            // parent's rotation.
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(localPosition, parent.lossyScale); }
            set
            {
                if(parent == null)
                {
                    localPosition = value;
                    return;
                }
                var scale = parent.lossyScale;
                var offset = value - parent.position;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, scale.z == 0f ? 0f : offset.z / scale.z);
            }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            var wasActive = gameObject.activeInHierarchy;
            if(parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if(parent != null)
            {
                parent.children.Add(this);
            }
            if(worldPositionStays)
            {
                position = world;
            }
            if(gameObject.activeInHierarchy != wasActive)
            {
                Engine.Activate(gameObject, !wasActive);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 offsetMin;

        public Vector2 anchoredPosition
        {
            // anchoredPosition is plain localPosition in this stub, unlike Unity, where it is
            // measured from the anchors.
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
