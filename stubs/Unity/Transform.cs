// Stand-in for UnityEngine: written from this mod's calls, not the library itself.
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        Quaternion lr = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation { get => lr; set => lr = Quaternion.Normalize(value); }
        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => SetParent(p, worldPositionStays, true);
        internal void SetParent(Transform p, bool worldPositionStays, bool refresh)
        {
            if (p == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            parentField?.children.Remove(this);
            parentField = p is null || p.destroyed ? null : p;
            parentField?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = parentField ? parentField.lossyScale : Vector3.one;
                localScale = new Vector3(D(ws.x, ps.x), D(ws.y, ps.y), D(ws.z, ps.z));
            }
            if (refresh && gameObject != null && !gameObject.destroyed) gameObject.RefreshActive();
        }
        static float D(float a, float b) => b == 0 ? a : a / b;
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentField) if (t == p) return true; return false; }
        public void SetAsFirstSibling() { if (parentField) { parentField.children.Remove(this); parentField.children.Insert(0, this); } }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform f = null;
                foreach (var c in t.children) if (c && c.name == part) { f = c; break; }
                if (f == null) return null;
                t = f;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        public Vector3 position
        {
            get => parentField ? parentField.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentField ? parentField.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentField ? parentField.rotation * lr : lr;
            set => localRotation = parentField ? Quaternion.Inverse(parentField.rotation) * value : value;
        }
        /// <summary>
        /// lossyScale here multiplies the scales axis by axis and ignores rotations, while Unity's
        /// lossyScale takes rotated parents into account.
        /// </summary>
        public Vector3 lossyScale => parentField ? Vector3.Scale(parentField.lossyScale, localScale) : localScale;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p) { var l = localPosition + lr * Vector3.Scale(localScale, p); return parentField ? parentField.TransformPoint(l) : l; }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentField) p = parentField.InverseTransformPoint(p);
            var v = Quaternion.Inverse(lr) * (p - localPosition);
            return new Vector3(D(v.x, localScale.x), D(v.y, localScale.y), D(v.z, localScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Matrix4x4 localToWorldMatrix => parentField ? parentField.localToWorldMatrix * Matrix4x4.TRS(localPosition, lr, localScale) : Matrix4x4.TRS(localPosition, lr, localScale);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta, pivot = new Vector2(0.5f, 0.5f), offsetMin, offsetMax;
        internal void CopyTo(RectTransform d) { d.anchorMin = anchorMin; d.anchorMax = anchorMax; d.anchoredPosition = anchoredPosition; d.sizeDelta = sizeDelta; d.pivot = pivot; d.offsetMin = offsetMin; d.offsetMax = offsetMax; }
    }
}
