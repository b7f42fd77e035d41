// Stand-in for Unity's Transform and RectTransform: hierarchy, local and world position, scale, rotation angles.
// World position is the parents' positions plus the local positions scaled by the parents' scales (no rotation of children).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [System.NonSerialized] internal Transform parentTransform;
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null)
            {
                if (newParent == null) gameObject.scene = gameObject.sceneOf;
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(gameObject);
            if (wasActive && !nowActive) Engine.Deactivate(gameObject);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return Vector3.Scale(s, localScale);
            }
        }

        public Vector3 position
        {
            get
            {
                if (parentTransform == null) return localPosition;
                return parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            }
            set
            {
                if (parentTransform == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 s = parentTransform.lossyScale;
                Vector3 d = value - parentTransform.position;
                localPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 eulerAngles
        {
            get { return parentTransform == null ? localEulerAngles : parentTransform.eulerAngles + localEulerAngles; }
            set { localEulerAngles = parentTransform == null ? value : value - parentTransform.eulerAngles; }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(eulerAngles); }
            set { eulerAngles = value.eulerAngles; }
        }

        /// <summary>
        /// Angles are added per axis and wrapped into [0, 360), so -30 becomes 330; Unity composes
        /// the rotation as a quaternion, so the two agree only when turning about one axis.
        /// </summary>
        public void Rotate(Vector3 eulers) { localEulerAngles = Wrap(localEulerAngles + eulers); }

        /// <summary>
        /// The axis times the angle is used as Euler angles, which matches Unity only for a unit x,
        /// y or z axis: (0,1,0) with 90 gives (0,90,0).
        /// </summary>
        public void Rotate(Vector3 axis, float angle) { Rotate(axis * angle); }

        static Vector3 Wrap(Vector3 v) { return new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z)); }

        static float Wrap(float a)
        {
            a %= 360f;
            return a < 0f ? a + 360f : a;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 s = lossyScale;
            Vector3 p = position;
            corners[0] = p + new Vector3(r.xMin * s.x, r.yMin * s.y, 0f);
            corners[1] = p + new Vector3(r.xMin * s.x, r.yMax * s.y, 0f);
            corners[2] = p + new Vector3(r.xMax * s.x, r.yMax * s.y, 0f);
            corners[3] = p + new Vector3(r.xMax * s.x, r.yMin * s.y, 0f);
        }
    }
}
