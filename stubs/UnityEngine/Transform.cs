// Stand-in for the Unity engine (UnityEngine.CoreModule): Transform, the parent/child tree with
// local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value.Normalized(); hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);
        public Quaternion rotation
        {
            get => parentRef == null ? localRot : parentRef.rotation * localRot;
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }
        public Vector3 position
        {
            get => parentRef == null ? localPos : parentRef.TransformPoint(localPos);
            set => localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        /// <summary>
        /// Scaling by lossyScale and then rotating matches Unity only without skew. Under a rotated
        /// parent with non-uniform scale, Unity's full matrix maps points differently.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        /// <summary>Moves this transform under another without engine messages (used while building hierarchies).</summary>
        internal void AttachTo(Transform newParent)
        {
            if (parentRef != null) parentRef.children.Remove(this);
            else gameObject?.scene_.RemoveRoot(gameObject);
            parentRef = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            var oldScene = gameObject.scene;
            AttachTo(p);
            if (p == null)
            {
                gameObject.scene_ = oldScene;
                if (oldScene.IsValid()) oldScene.AddRoot(gameObject);
            }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) StandIn.Engine.Activate(gameObject);
            else if (wasActive && !nowActive) StandIn.Engine.Deactivate(gameObject);
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true;
            return false;
        }

        /// <summary>Puts a RectTransform in this transform's place, keeping parent, children and
        /// local values (what adding a UI component does to an object).</summary>
        internal RectTransform BecomeRect()
        {
            var rt = new RectTransform();
            Transform t = rt;
            t.localPos = localPos; t.localRot = localRot; t.localScl = localScl;
            t.parentRef = parentRef;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(this)] = rt;
            foreach (Transform c in children) { c.parentRef = rt; t.children.Add(c); }
            children.Clear();
            parentRef = null;
            GameObject go = gameObject;
            rt.gameObjectRef = go;
            go.components[go.components.IndexOf(this)] = rt;
            destroyed = true;
            return rt;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// These rect values are plain independent properties here. Setting one never changes the
        /// others or localPosition, unlike Unity, where anchors, offsets, sizeDelta and
        /// anchoredPosition are derived from one another.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        internal void CopyRect(RectTransform o)
        {
            anchoredPosition = o.anchoredPosition; sizeDelta = o.sizeDelta; anchorMin = o.anchorMin; anchorMax = o.anchorMax;
            pivot = o.pivot; offsetMin = o.offsetMin; offsetMax = o.offsetMax;
        }
    }
}
