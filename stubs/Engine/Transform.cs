// Stand-in for Unity's Transform and RectTransform: the parent/child hierarchy (children in add order),
// local and world position/rotation/scale through the parents, Find by name or path, Rotate; RectTransform
// with sizeDelta, pivot and the rect they give.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => parentT is null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = parentT is null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT is null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT is null ? value : Inverse(parentT.rotation) * value;
        }

        internal Vector3 lossyScale => parentT is null ? localScl : Mul(parentT.lossyScale, localScl);

        public Transform parent
        {
            get => parentT;
            set => SetParent(value, true);
        }

        internal Transform Root => parentT is null ? this : parentT.Root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentT)) return;
            for (var t = parent; !(t is null); t = t.parentT)
                if (ReferenceEquals(t, this)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScl = parent is null ? ws : Div(ws, parent.lossyScale);
            }
            if (was != go.activeInHierarchy) World.ActivityChanged(go, !was);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var v = localPos + localRot * Mul(localScl, point);
            return parentT is null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var v = parentT is null ? point : parentT.InverseTransformPoint(point);
            return Div(Inverse(localRot) * (v - localPos), localScl);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);

        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t.children.Find(c => c.go.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public Transform FindChild(string name) => Find(name);

        /// <summary>
        /// Iterates a copy of the child list taken when the loop starts, so adding or removing
        /// children inside the loop does not change what it visits. Unity's enumerator instead
        /// reads children by index as it goes.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void CopyLocal(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
            if (this is RectTransform a && from is RectTransform b)
            {
                a.sizeDelta = b.sizeDelta;
                a.pivot = b.pivot;
            }
        }

        // Takes the place of another Transform of the same GameObject (AddComponent<RectTransform>).
        internal void TakeOver(Transform old)
        {
            CopyLocal(old);
            parentT = old.parentT;
            if (!(parentT is null)) parentT.children[parentT.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentT = this;
            old.children.Clear();
            old.parentT = null;
        }

        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));
        static float D(float a, float b) => b == 0f ? 0f : a / b;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This matches Unity only when anchorMin equals anchorMax, since this stub has no anchors.
        /// In Unity, the rect's size is the anchors' span plus sizeDelta.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
