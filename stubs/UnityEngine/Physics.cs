// Stand-in for the game engine's (Unity's) 2D physics, 3D ray casts and camera: dynamic bodies move
// and fall, circles bounce off box walls, trigger contacts reach the scripts, rays find the nearest
// collider. Plain geometry, no rotation or scale; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float gravityScale = 1f;
        public float mass = 1f;
        public Vector2 velocity;

        /// <summary>Force acts for one fixed step: velocity changes by force / mass x fixedDeltaTime.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!isKinematic)
            {
                velocity += force / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f);
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>Distance along the unit direction where the ray enters, 0 when it starts inside.</summary>
        internal abstract float Enter(Vector2 origin, Vector2 direction);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Enter(Vector2 origin, Vector2 direction)
        {
            Vector2 o = origin - (Vector2)transform.position;
            float b = Vector2.Dot(o, direction);
            float c = Vector2.Dot(o, o) - radius * radius;
            if (c <= 0)
            {
                return 0;
            }
            float disc = b * b - c;
            float t = -b - Mathf.Sqrt(Math.Max(disc, 0));
            return disc < 0 || t < 0 ? float.PositiveInfinity : t;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal Vector2 Closest(Vector2 p)
        {
            Vector2 c = transform.position;
            return new Vector2(Mathf.Clamp(p.x, c.x - size.x / 2, c.x + size.x / 2), Mathf.Clamp(p.y, c.y - size.y / 2, c.y + size.y / 2));
        }

        internal override float Enter(Vector2 origin, Vector2 direction)
        {
            return Physics.Slab(origin, direction, transform.position, size, float.PositiveInfinity);
        }
    }

    /// <summary>
    /// Unlike Unity, this stub gives RaycastHit2D no implicit conversion to bool, so a miss can
    /// only be told by a null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        internal static readonly HashSet<Tuple<Collider2D, Collider2D>> contacts = new HashSet<Tuple<Collider2D, Collider2D>>();

        /// <summary>The nearest enabled 2D collider on the ray, triggers included.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var hit = new RaycastHit2D { distance = float.PositiveInfinity };
            Vector2 unit = direction.normalized;
            foreach (Collider2D c in Live())
            {
                float t = c.Enter(origin, unit);
                if (t <= distance && t < hit.distance)
                {
                    hit = new RaycastHit2D { collider = c, distance = t, point = origin + unit * t };
                }
            }
            return hit;
        }

        private static List<Collider2D> Live()
        {
            return new List<Collider2D>(Object.FindObjectsOfType<Collider2D>()).FindAll(c => c.enabled);
        }

        private static bool Overlaps(Collider2D a, Collider2D b)
        {
            var circleA = a as CircleCollider2D;
            var circleB = b as CircleCollider2D;
            if (circleA != null && circleB != null)
            {
                return Vector2.Distance(a.transform.position, b.transform.position) < circleA.radius + circleB.radius;
            }
            if (circleA == null && circleB == null)
            {
                var boxA = (BoxCollider2D)a;
                var boxB = (BoxCollider2D)b;
                Vector2 d = a.transform.position - b.transform.position;
                return Math.Abs(d.x) < (boxA.size.x + boxB.size.x) / 2 && Math.Abs(d.y) < (boxA.size.y + boxB.size.y) / 2;
            }
            CircleCollider2D circle = circleA ?? circleB;
            var box = (BoxCollider2D)(circleA == null ? a : b);
            Vector2 center = circle.transform.position;
            return Vector2.Distance(center, box.Closest(center)) < circle.radius;
        }

        /// <summary>
        /// Moves dynamic bodies under gravity, bounces their circles off solid boxes, then sends
        /// OnTriggerEnter2D to both objects of each pair that has just begun to overlap a trigger.
        /// </summary>
        internal static void Step(float dt)
        {
            List<Collider2D> colliders = Live();
            List<BoxCollider2D> walls = colliders.ConvertAll(c => c as BoxCollider2D).FindAll(c => c != null && !c.isTrigger);
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body.isKinematic)
                {
                    continue;
                }
                body.velocity += gravity * body.gravityScale * dt;
                body.transform.position += (Vector3)(body.velocity * dt);
                foreach (CircleCollider2D circle in body.GetComponents<CircleCollider2D>())
                {
                    if (!circle.enabled || circle.isTrigger)
                    {
                        continue;
                    }
                    foreach (BoxCollider2D wall in walls)
                    {
                        Bounce(body, circle, wall);
                    }
                }
            }
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            var entering = new List<Tuple<Collider2D, Collider2D>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    // Unity sends trigger messages only when at least one of the two objects has a
                    // Rigidbody2D. This stub reports any overlapping pair that includes a trigger,
                    // even two colliders with no body. It also never sends OnTriggerStay2D or
                    // OnTriggerExit2D.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlaps(a, b))
                    {
                        var pair = Tuple.Create(a, b);
                        now.Add(pair);
                        if (!contacts.Contains(pair))
                        {
                            entering.Add(pair);
                        }
                    }
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);
            foreach (Tuple<Collider2D, Collider2D> pair in entering)
            {
                Trigger(pair.Item1, pair.Item2);
                Trigger(pair.Item2, pair.Item1);
            }
        }

        private static void Trigger(Collider2D receiver, Collider2D other)
        {
            foreach (MonoBehaviour b in receiver.GetComponents<MonoBehaviour>())
            {
                if (!b.destroyed && !other.destroyed && !receiver.destroyed)
                {
                    Engine.Send(b, "OnTriggerEnter2D", other);
                }
            }
        }

        private static void Bounce(Rigidbody2D body, CircleCollider2D circle, BoxCollider2D wall)
        {
            Vector2 center = circle.transform.position;
            Vector2 away = center - wall.Closest(center);
            float distance = away.magnitude;
            if (distance >= circle.radius)
            {
                return;
            }
            Vector2 normal = distance > 0 ? away / distance : new Vector2(Mathf.Sign(center.x - wall.transform.position.x), 0);
            body.transform.position += (Vector3)(normal * (circle.radius - distance));
            float along = Vector2.Dot(body.velocity, normal);
            if (along < 0)
            {
                // The velocity is reflected in full, so every hit on a wall is perfectly elastic.
                // In Unity the default bounciness is 0, so a body without a bouncy physics
                // material does not rebound this way.
                body.velocity -= normal * (2 * along);
            }
        }
    }

    public class BoxCollider : Behaviour
    {
        public Vector3 size = Vector3.one;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public BoxCollider collider;
        public Vector3 point;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled 3D box collider on the ray within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                float t = Slab(ray.origin, ray.direction, box.transform.position, box.size, box.size.z);
                // A ray that starts inside a box gets t of 0 from Slab and hits that box here.
                // Unity's 3D Raycast does not report colliders that contain the ray's origin.
                if (box.enabled && t <= maxDistance && t < best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = box, point = ray.origin + ray.direction * t };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Entry distance of a ray into an axis-aligned box, infinity when it misses.</summary>
        internal static float Slab(Vector3 origin, Vector3 direction, Vector3 center, Vector3 size, float depth)
        {
            float near = 0;
            float far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] c = { center.x, center.y, center.z };
            float[] half = { size.x / 2, size.y / 2, depth / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < c[i] - half[i] || o[i] > c[i] + half[i])
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (c[i] - half[i] - o[i]) / d[i];
                float t2 = (c[i] + half[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : float.PositiveInfinity;
        }
    }

    /// <summary>An orthographic camera: orthographicSize is half the view's height in world units.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Array.Find(Object.FindObjectsOfType<Camera>(), c => c.enabled && c.tag == "MainCamera"); }
        }

        private float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * HalfWidth, c.y + (p.y / Screen.height * 2 - 1) * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3(((w.x - c.x) / HalfWidth + 1) / 2 * Screen.width, ((w.y - c.y) / orthographicSize + 1) / 2 * Screen.height, w.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward);
        }
    }
}
