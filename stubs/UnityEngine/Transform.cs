// Stand-in for the Unity engine: Transform and RectTransform. Every object carries a RectTransform; a
// position is the parent's position plus the local position scaled by the parent's scale, and a
// screen point is a position (one canvas at the origin, scale 1).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        public Transform parent { get { return parentTransform; } }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        /// <summary>
        /// worldPositionStays is ignored and the local values are kept, which Unity does only when
        /// the argument is false.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Engine.Reparent(this, newParent);
        }

        internal void SetParentRaw(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        // A name or a path of names separated by '/', looked up among the children.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.gameObject.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                if (parentTransform == null) return s;
                Vector3 p = parentTransform.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        /// <summary>
        /// Rotation is ignored in both directions; Unity's position also applies the parents'
        /// rotations.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (parentTransform == null) return localPosition;
                Vector3 p = parentTransform.position;
                Vector3 s = parentTransform.lossyScale;
                Vector3 l = localPosition;
                return new Vector3(p.x + l.x * s.x, p.y + l.y * s.y, p.z + l.z * s.z);
            }
            set
            {
                if (parentTransform == null) { localPosition = value; return; }
                Vector3 p = parentTransform.position;
                Vector3 s = parentTransform.lossyScale;
                localPosition = new Vector3(Div(value.x - p.x, s.x), Div(value.y - p.y, s.y), Div(value.z - p.z, s.z));
            }
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        /// <summary>
        /// Adds the angles axis by axis, which matches Unity's quaternion rotation only for turns
        /// about a single axis.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Vector3 e = localEulerAngles;
            localEulerAngles = new Vector3((e.x + xAngle) % 360f, (e.y + yAngle) % 360f, (e.z + zAngle) % 360f);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // Anchors sit at the parent's centre, so the anchored position is the local position.
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Built from sizeDelta and pivot alone, which equals Unity's rect only when anchorMin
        /// equals anchorMax.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera and the rectangle's rotation are ignored and the result is always true; Unity
        /// can return false.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            Vector3 s = rect.lossyScale;
            localPoint = new Vector2(s.x == 0 ? 0 : (screenPoint.x - p.x) / s.x, s.y == 0 ? 0 : (screenPoint.y - p.y) / s.y);
            return true;
        }
    }

    public class Camera : Behaviour
    {
    }
}
