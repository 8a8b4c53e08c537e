// Part of the stand-in for the Unity engine: Transform (hierarchy, position and scale; rotation is
// stored but never turns anything) and RectTransform (anchors, pivot, sizeDelta and a computed rect).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Quaternion m_LocalRotation = Quaternion.identity;

        public bool hasChanged { get; set; } = true;

        // ---- position, scale, rotation ----
        public virtual Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, localPosition);
            set => localPosition = m_Parent == null ? value : Div(value - m_Parent.position, m_Parent.lossyScale);
        }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 up { get => Vector3.up; set { } }
        public Vector3 right { get => Vector3.right; set { } }
        public Vector3 forward { get => Vector3.forward; set { } }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }
        public void Translate(Vector3 translation) => position += translation;
        public void Translate(Vector3 translation, Space relativeTo) => position += translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers, Space relativeTo) => Rotate(eulers);
        public void LookAt(Transform target) { }
        public void LookAt(Vector3 worldPosition) { }

        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;
        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(SafeDiv(a.x, b.x), SafeDiv(a.y, b.y), SafeDiv(a.z, b.z));

        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => Div(p - position, lossyScale);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) => Vector3.Scale(lossyScale, v);
        public Vector3 InverseTransformVector(Vector3 v) => Div(v, lossyScale);
        public Vector3 TransformDirection(Vector3 d) => d;
        public Vector3 InverseTransformDirection(Vector3 d) => d;

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }
        public void SetParent(Transform p) => SetParent(p, true);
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
            hasChanged = true;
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
        public int GetSiblingIndex() => m_Parent != null ? m_Parent.children.IndexOf(this) : 0;
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(Mathf.Clamp(index, 0, m_Parent.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }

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
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f);
        float m_Z;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_Z); set { m_AnchoredPosition = value; m_Z = value.z; } }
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
            set { m_AnchoredPosition = (Vector2)value - AnchorReference(); m_Z = value.z; hasChanged = true; }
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

        Vector2 ParentSize => ParentRect != null ? ParentRect.rect.size : Vector2.zero;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 s = m_SizeDelta;
            s[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 amin = m_AnchorMin, amax = m_AnchorMax, sd = m_SizeDelta, ap = m_AnchoredPosition;
            amin[axis] = anchor; amax[axis] = anchor; sd[axis] = size;
            ap[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            m_AnchorMin = amin; m_AnchorMax = amax; m_SizeDelta = sd; m_AnchoredPosition = ap;
        }
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        public void ForceUpdateRectTransforms() { }

        internal void CopyLayout(RectTransform from)
        {
            m_AnchorMin = from.m_AnchorMin; m_AnchorMax = from.m_AnchorMax; m_Pivot = from.m_Pivot;
            m_AnchoredPosition = from.m_AnchoredPosition; m_SizeDelta = from.m_SizeDelta; m_Z = from.m_Z;
        }
    }
}
