// Stand-in for UnityEngine's Transform and RectTransform (not the real engine): a parent/child tree with local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lpos, lscale = Vector3.one;
        internal Quaternion lrot = Quaternion.identity;

        public Vector3 localPosition { get => lpos; set => lpos = value; }
        public Quaternion localRotation { get => lrot; set => lrot = value.normalized; }
        public Vector3 localScale { get => lscale; set => lscale = value; }
        public Vector3 position
        {
            get => par != null ? par.TransformPoint(lpos) : lpos;
            set => lpos = par != null ? par.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => par != null ? par.rotation * lrot : lrot;
            set => lrot = (par != null ? Quaternion.Inverse(par.rotation) * value : value).normalized;
        }
        /// <summary>
        /// Multiplies the scales component by component and ignores rotation. With a rotated,
        /// non-uniformly scaled parent, Unity's lossyScale differs.
        /// </summary>
        public Vector3 lossyScale => par != null ? Vector3.Scale(par.lossyScale, lscale) : lscale;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.par != null) t = t.par; return t; } }
        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale, s = p != null ? p.lossyScale : Vector3.one;
            Quaternion wr = rotation;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; lscale = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z)); }
            Engine.Refresh(gameObject);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 x = lpos + lrot * Vector3.Scale(lscale, p);
            return par != null ? par.TransformPoint(x) : x;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 x = Quaternion.Inverse(lrot) * ((par != null ? par.InverseTransformPoint(p) : p) - lpos);
            return new Vector3(Div(x.x, lscale.x), Div(x.y, lscale.y), Div(x.z, lscale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public bool IsChildOf(Transform t) { for (var x = this; x != null; x = x.par) if (x == t) return true; return false; }
        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var seg in path.Split('/'))
            {
                cur = cur.kids.Find(k => !k.destroyed && k.name == seg);
                if (cur == null) return null;
            }
            return cur;
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100f, 100f);
        /// <summary>
        /// Reads and writes the local x and y directly in this stub. Unity measures
        /// anchoredPosition from the anchor reference point, so anchors and pivot change it.
        /// </summary>
        public Vector2 anchoredPosition { get => lpos; set => lpos = new Vector3(value.x, value.y, lpos.z); }
    }
}
