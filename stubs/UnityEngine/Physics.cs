// Stand-in for UnityEngine's physics (no engine here, no dynamics): bodies do not move by
// themselves and joints only hold their targets. A BoxCollider is a unit cube scaled by its
// transform; OverlapBox and Raycast query the live colliders of active scene objects.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class ConfigurableJoint : Joint
    {
        public Quaternion targetRotation = Quaternion.identity;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        private const float Contact = 1e-4f;

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Vector3[] axes = Axes(orientation);
            var hits = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                Vector3 otherCenter = c.transform.position;
                Vector3 otherHalf = Half(c.transform);
                Vector3[] otherAxes = Axes(c.transform.rotation);
                var tests = new List<Vector3>(axes);
                tests.AddRange(otherAxes);
                foreach (Vector3 a in axes)
                {
                    foreach (Vector3 b in otherAxes)
                    {
                        Vector3 cross = Vector3.Cross(a, b);
                        if (cross.sqrMagnitude > 1e-8f)
                        {
                            tests.Add(cross.normalized);
                        }
                    }
                }
                if (tests.TrueForAll(axis => Projection(axes, halfExtents, axis) + Projection(otherAxes, otherHalf, axis) - Mathf.Abs(Vector3.Dot(otherCenter - center, axis)) > Contact))
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }

        /// <summary>
        /// The nearest box that the ray enters within maxDistance; a box holding the origin is not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider c in Colliders(~0))
            {
                Quaternion inverse = Quaternion.Inverse(c.transform.rotation);
                Vector3 o = inverse * (origin - c.transform.position);
                Vector3 d = inverse * dir;
                Vector3 h = Half(c.transform);
                float near = float.NegativeInfinity;
                float far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                    float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                    if (Mathf.Abs(di) < 1e-9f)
                    {
                        if (Mathf.Abs(oi) > hi)
                        {
                            far = float.NegativeInfinity;
                        }
                        continue;
                    }
                    float t1 = (-hi - oi) / di;
                    float t2 = (hi - oi) / di;
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near <= far && near >= 0f && near <= maxDistance && (!found || near < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = near, point = origin + dir * near };
                }
            }
            return found;
        }

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }

        private static Vector3 Half(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
        }

        private static Vector3[] Axes(Quaternion rotation)
        {
            return new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
        }

        private static float Projection(Vector3[] axes, Vector3 half, Vector3 axis)
        {
            return half.x * Mathf.Abs(Vector3.Dot(axes[0], axis)) + half.y * Mathf.Abs(Vector3.Dot(axes[1], axis)) + half.z * Mathf.Abs(Vector3.Dot(axes[2], axis));
        }
    }
}
