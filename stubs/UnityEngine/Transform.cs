// Stand-in for UnityEngine.Transform, RectTransform and Space: the parent/child tree with sibling
// order, and local and world position/rotation/scale computed through the parent chain.
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        // ---- tree ----
        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var a = p; a != null; a = a.parentT)
                if (a == this) { Debug.LogError("Can't make " + name + " a child of its own descendant " + p.name); return; }
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            Attach(p, -1);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.RefreshActive(gameObject);
        }

        internal void Attach(Transform p, int index)
        {
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) { if (index < 0 || index > p.children.Count) p.children.Add(this); else p.children.Insert(index, this); }
        }

        /// <summary>Used when a RectTransform replaces the plain Transform of an object.</summary>
        internal void TakeOver(Transform old)
        {
            localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
            if (old.parentT != null) { int i = old.parentT.children.IndexOf(old); old.parentT.children[i] = this; parentT = old.parentT; }
            foreach (var c in old.children) { c.parentT = this; children.Add(c); }
        }

        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }

        /// <summary>A descendant by name or "A/B" path (inactive ones included), or null.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetSiblingIndex(int index) { if (parentT != null) Attach(parentT, index < 0 ? 0 : index); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (parentT != null) Attach(parentT, -1); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // ---- local placement ----
        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        // ---- world placement ----
        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
            set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT == null ? localScl : Mul(parentT.lossyScale, localScl); } }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPos + localRot * Mul(localScl, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentT == null ? p : parentT.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRot = localRot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    }

    /// <summary>A UI object's Transform with a size (sizeDelta) about a pivot; rect is in local space.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Unity adds the parent's size between the anchors to sizeDelta. This stub has no anchors,
        /// so rect is sized by sizeDelta alone, which matches Unity only when both anchors meet at
        /// one point.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        /// <summary>World corners: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null or shorter-than-four array throws here, while Unity logs an error and
            // returns.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3((r.x + r.width), r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3((r.x + r.width), r.yMin, 0f));
        }
    }
}
