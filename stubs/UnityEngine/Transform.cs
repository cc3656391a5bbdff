// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform, a real hierarchy with
// local position, rotation and scale, and world values through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        Quaternion localRot = Quaternion.identity;
        public Quaternion localRotation { get => localRot; set => localRot = value.Normalized(); }
        public Vector3 localScale { get; set; } = Vector3.one;

        public override Transform transform => this;
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }

        internal void CopyFrom(Transform other)
        {
            parentTransform = other.parentTransform;
            children = other.children;
            foreach (var c in children) c.parentTransform = this;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
            localPosition = other.localPosition;
            localRot = other.localRot;
            localScale = other.localScale;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRot * Vector3.Scale(localScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            Engine.Reparented(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        /// <summary>
        /// Only direct children are matched by name, so a path such as "a/b" finds nothing here,
        /// unlike Unity, which follows the path down the hierarchy.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(Vector3 euler, Space space)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRotation = localRot * Quaternion.AngleAxis(angle, axis);
    }

    public enum Space { World, Self }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
