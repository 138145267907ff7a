// Stand-in for Unity's 2D and 3D physics queries. No simulation: Physics2D.GetRayIntersection meets
// the ray with each enabled 2D collider's plane (its z) and tests the point against the shape
// (polygon, box, circle); Physics.Raycast intersects 3D box and sphere colliders. Both honour the
// layer mask and return the nearest hit.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;
        internal abstract bool ContainsLocal(Vector2 p);
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override bool ContainsLocal(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i] + offset, b = points[j] + offset;
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool ContainsLocal(Vector2 p)
        {
            Vector2 d = p - offset;
            return Mathf.Abs(d.x) <= size.x / 2f && Mathf.Abs(d.y) <= size.y / 2f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool ContainsLocal(Vector2 p) { return (p - offset).magnitude <= radius; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || ray.direction.z == 0f) continue;
                float t = (c.transform.position.z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance || t >= best.distance) continue;
                Vector3 point = ray.GetPoint(t);
                if (c.ContainsLocal(c.transform.InverseTransformPoint(point)))
                    best = new RaycastHit2D { collider = c, point = point, distance = t };
            }
            return best.collider != null ? best : new RaycastHit2D();
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        internal abstract bool Intersect(Ray localRay, out float t);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override bool Intersect(Ray r, out float t)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            float[] o = { r.origin.x - center.x, r.origin.y - center.y, r.origin.z - center.z };
            float[] d = { r.direction.x, r.direction.y, r.direction.z };
            float[] h = { size.x / 2f, size.y / 2f, size.z / 2f };
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f) { if (Mathf.Abs(o[i]) > h[i]) { t = 0; return false; } continue; }
                float a = (-h[i] - o[i]) / d[i], b = (h[i] - o[i]) / d[i];
                tmin = Mathf.Max(tmin, Mathf.Min(a, b));
                tmax = Mathf.Min(tmax, Mathf.Max(a, b));
            }
            // When the origin is inside the box, tmin is negative and tmax still gives a hit,
            // whereas Unity's raycasts do not detect colliders that contain the origin.
            t = tmin >= 0 ? tmin : tmax;
            return tmax >= tmin && tmax >= 0;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override bool Intersect(Ray r, out float t)
        {
            Vector3 oc = r.origin - center;
            float b = Vector3.Dot(oc, r.direction), c = oc.sqrMagnitude - radius * radius, disc = b * b - c;
            t = disc < 0 ? 0 : -b - Mathf.Sqrt(disc);
            // Likewise, an origin inside the sphere hits its far side here, which Unity would not
            // report.
            if (t < 0 && disc >= 0) t = -b + Mathf.Sqrt(disc);
            return disc >= 0 && t >= 0;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Transform tr = c.transform;
                // The ray in the collider's local space; its parameter is rescaled to world distance.
                Vector3 o = tr.InverseTransformPoint(ray.origin), e = tr.InverseTransformPoint(ray.origin + ray.direction);
                float scale = (e - o).magnitude;
                if (scale == 0f || !c.Intersect(new Ray(o, e - o), out float t)) continue;
                float dist = t / scale;
                if (dist <= maxDistance && dist < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(dist), distance = dist };
            }
            if (hitInfo.collider == null) hitInfo = new RaycastHit();
            return hitInfo.collider != null;
        }
    }
}
