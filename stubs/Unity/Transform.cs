// Stand-in for the Unity engine (Transform and RectTransform; world = parent world + parent lossy scale * local, no rotation).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 lossyScale
        {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, m_LocalPosition); }
            set { m_LocalPosition = (object)m_Parent == null ? value : Divide(value - m_Parent.position, m_Parent.lossyScale); }
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
        }

        public Transform parent { get { return m_Parent; } }

        public int childCount { get { return m_Children.Count; } }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        /// <summary>Moves under parent as its last child; worldPositionStays keeps world position and scale.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: " + name + " cannot become a child of its own descendant " + parent.name);
                return;
            }
            if (parent == m_Parent) return;
            Vector3 pos = position, scale = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            Link(parent);
            if (worldPositionStays)
            {
                position = pos;
                m_LocalScale = (object)m_Parent == null ? scale : Divide(scale, m_Parent.lossyScale);
            }
            Host.ActivationChanged(m_GameObject, wasActive);
        }

        /// <summary>The list this transform sits in: its parent's children, the scene roots, or none (a prefab template root).</summary>
        internal List<Transform> Siblings
        {
            get { return (object)m_Parent != null ? m_Parent.m_Children : m_GameObject.m_InScene ? Host.roots : null; }
        }

        internal void Link(Transform parent)
        {
            Siblings?.Remove(this);
            m_Parent = parent;
            Siblings?.Add(this);
        }

        internal void Unlink()
        {
            Siblings?.Remove(this);
            m_Parent = null;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; (object)t != null; t = t.m_Parent)
                if (t == parent) return true;
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Siblings;
            if (list == null) return;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>Last sibling = drawn on top of its siblings.</summary>
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>The child at a name path ("Body/Cat"), inactive ones included.</summary>
        public Transform Find(string n)
        {
            return Host.FindPath(this, n.Split('/'), 0, false);
        }

        /// <summary>Moves by translation along the object's axes (no rotation: the world axes).</summary>
        public void Translate(Vector3 translation) { position = position + translation; }
    }

    /// <summary>anchoredPosition is localPosition.xy (anchors at the parent's pivot); rect is (-pivot*size, size).</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
        public Rect rect { get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); } }

        /// <summary>The rect on screen: world position - pivot*size*lossyScale, size*lossyScale.</summary>
        internal Rect screenRect
        {
            get
            {
                Vector3 p = position, s = lossyScale;
                float w = m_SizeDelta.x * s.x, h = m_SizeDelta.y * s.y;
                return new Rect(p.x - m_Pivot.x * w, p.y - m_Pivot.y * h, w, h);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rect's local space (relative to its pivot).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position, s = rect.lossyScale;
            localPoint = new Vector2(s.x != 0 ? (screenPoint.x - p.x) / s.x : 0, s.y != 0 ? (screenPoint.y - p.y) / s.y : 0);
            return true;
        }
    }
}
