// Part of the stand-in for the Unity engine: Transform (hierarchy, position and scale; rotation is
// stored but never turns anything) and RectTransform (anchors, pivot, sizeDelta and a computed rect).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Quaternion m_LocalRotation = Quaternion.identity;

        // ---- position, scale, rotation ----
        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 position
        {
            // The parent's rotation is never applied, so with a rotated parent the world position
            // differs from Unity, which turns the local position by the parent's rotation before
            // adding it.
            get => m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition);
            set => localPosition = m_Parent == null ? value : Div(value - m_Parent.position, m_Parent.lossyScale);
        }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;
        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(SafeDiv(a.x, b.x), SafeDiv(a.y, b.y), SafeDiv(a.z, b.z));

        /// <summary>
        /// Ignores rotation in the same way, so it only inverts position and scale, unlike Unity's
        /// InverseTransformPoint.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 p) => Div(p - position, lossyScale);

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.m_Destroyed) p = null;
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "': it would create a cycle.");
                return;
            }
            Vector3 worldPos = position, worldScale = lossyScale;
            Quaternion worldRot = rotation;
            m_Parent?.children.Remove(this);
            m_Parent = p;
            if (p != null)
            {
                p.children.Add(this);
                if (gameObject.sceneHandle != p.gameObject.sceneHandle) gameObject.SetSceneRecursive(p.gameObject.sceneHandle);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                m_LocalScale = p == null ? worldScale : Div(worldScale, p.lossyScale);
                rotation = worldRot;
            }
            Engine.SyncHierarchy(gameObject);
        }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = t.m_Parent;
                else foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // When AddComponent<RectTransform> replaces this Transform.
        internal void ReplaceWith(Transform t)
        {
            t.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.children[m_Parent.children.IndexOf(this)] = t;
            foreach (var c in children) { c.m_Parent = t; t.children.Add(c); }
            children.Clear();
            t.m_LocalScale = m_LocalScale;
            t.m_LocalRotation = m_LocalRotation;
            t.localPosition = m_LocalPosition;
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f);
        float m_Z;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        RectTransform ParentRect => m_Parent as RectTransform;

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                Vector2 size = m_SizeDelta;
                if (pr != null) size += Vector2.Scale(m_AnchorMax - m_AnchorMin, pr.rect.size);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Where the anchored position is measured from, in the parent's local space.
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            if (pr == null) return Vector2.zero;
            Rect r = pr.rect;
            Vector2 a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return r.min + Vector2.Scale(r.size, a);
        }

        public override Vector3 localPosition
        {
            get { var p = AnchorReference() + m_AnchoredPosition; return new Vector3(p.x, p.y, m_Z); }
            set { m_AnchoredPosition = (Vector2)value - AnchorReference(); m_Z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
            }
        }

        internal void CopyLayout(RectTransform from)
        {
            m_AnchorMin = from.m_AnchorMin; m_AnchorMax = from.m_AnchorMax; m_Pivot = from.m_Pivot;
            m_AnchoredPosition = from.m_AnchoredPosition; m_SizeDelta = from.m_SizeDelta; m_Z = from.m_Z;
        }
    }
}
