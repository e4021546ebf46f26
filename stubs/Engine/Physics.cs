/*
 * Stand-in for the engine's (UnityEngine) physics: box, sphere and capsule colliders, rigidbodies
 * and the ray queries. A rigidbody moves by its velocity, plus gravity when useGravity, plus what
 * AddForce added; a projectile whose path crosses a collider impacts it, and its
 * IProjectileImpactBehavior components hear of it. Queries test the scene's active colliders by
 * layer mask and trigger rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;

namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>What a ray hit: the point on the collider's surface, its normal and the distance along the ray.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>A solid or trigger shape. Queries find it through its closest point to a position.</summary>
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        /// <summary>The point of the shape nearest to a world position; the position itself when inside.</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        protected float ScaleFactor
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 middle = transform.TransformPoint(center);
            float r = radius * ScaleFactor;
            Vector3 offset = position - middle;
            return offset.magnitude <= r ? position : middle + offset.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center;
            Vector3 half = size * 0.5f;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.TransformPoint(clamped + center);
        }
    }

    /// <summary>An upright capsule: a segment along local y with a radius around it.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float half = Mathf.Max(0f, height * 0.5f * Mathf.Abs(s.y) - r) / Mathf.Max(1e-6f, Mathf.Abs(s.y));
            Vector3 top = transform.TransformPoint(center + Vector3.up * half);
            Vector3 bottom = transform.TransformPoint(center - Vector3.up * half);
            Vector3 axis = top - bottom;
            float t = axis.sqrMagnitude < 1e-8f ? 0f : Mathf.Clamp01(Vector3.Dot(position - bottom, axis) / axis.sqrMagnitude);
            Vector3 onAxis = bottom + axis * t;
            Vector3 offset = position - onAxis;
            return offset.magnitude <= r ? position : onAxis + offset.normalized * r;
        }
    }

    /// <summary>A body that physics moves each step.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public CollisionDetectionMode collisionDetectionMode;
        private Vector3 acceleration;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Acceleration:
                    acceleration += force;
                    break;
                case ForceMode.Force:
                    acceleration += force / Mathf.Max(1e-4f, mass);
                    break;
                case ForceMode.Impulse:
                    velocity += force / Mathf.Max(1e-4f, mass);
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        internal Vector3 TakeAcceleration()
        {
            Vector3 taken = acceleration;
            acceleration = Vector3.zero;
            return taken;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(ray, maxDistance, 0f, c => Matches(c, layerMask, queryTriggerInteraction)).ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 line = end - start;
            return line.sqrMagnitude > 1e-8f && RaycastAll(new Ray(start, line), line.magnitude, layerMask, queryTriggerInteraction).Length > 0;
        }

        /// <summary>The active colliders whose shape comes within radius of a point.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Colliders().Where(c => Matches(c, layerMask, queryTriggerInteraction) && (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        private static bool Matches(Collider collider, int layerMask, QueryTriggerInteraction query)
        {
            return (layerMask & (1 << collider.gameObject.layer)) != 0 && !(collider.isTrigger && query == QueryTriggerInteraction.Ignore);
        }

        private static IEnumerable<Collider> Colliders()
        {
            return World.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider>()).Where(c => c.enabled);
        }

        /// <summary>
        /// Sweeps a sphere of the given radius along a ray and reports the first touch on each
        /// accepted collider. The distance from a point to a convex shape is convex along the ray,
        /// so the nearest approach is found by ternary search and the first touch by bisection.
        /// </summary>
        private static IEnumerable<RaycastHit> Cast(Ray ray, float maxDistance, float radius, Func<Collider, bool> accept)
        {
            foreach (Collider collider in Colliders().Where(accept).ToArray())
            {
                Func<float, float> gap = t => (ray.GetPoint(t) - collider.ClosestPoint(ray.GetPoint(t))).magnitude;
                float low = 0f;
                float high = maxDistance;
                for (int i = 0; i < 80; i++)
                {
                    float a = low + (high - low) / 3f;
                    float b = high - (high - low) / 3f;
                    if (gap(a) <= gap(b))
                    {
                        high = b;
                    }
                    else
                    {
                        low = a;
                    }
                }
                float nearest = (low + high) * 0.5f;
                if (gap(0f) <= radius)
                {
                    nearest = 0f;
                }
                else if (gap(nearest) > radius + 1e-4f)
                {
                    continue;
                }
                float first = nearest;
                float from = 0f;
                for (int i = 0; i < 60 && nearest > 0f; i++)
                {
                    float middle = (from + first) * 0.5f;
                    if (gap(middle) <= radius)
                    {
                        first = middle;
                    }
                    else
                    {
                        from = middle;
                    }
                }
                Vector3 before = ray.GetPoint(Mathf.Max(0f, first - 1e-3f));
                Vector3 touch = collider.ClosestPoint(ray.GetPoint(first));
                Vector3 normal = (before - collider.ClosestPoint(before)).normalized;
                yield return new RaycastHit
                {
                    point = radius > 0f ? touch : ray.GetPoint(first),
                    normal = normal.sqrMagnitude > 0.5f ? normal : -ray.direction,
                    distance = first,
                    collider = collider
                };
            }
        }

        /// <summary>
        /// Moves every rigidbody in the scene by one step. One that meets a solid collider on the
        /// world or hurtbox layers stops there, and its impact behaviours are told where and on
        /// what; it then stays put.
        /// </summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody body in World.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Rigidbody>()).ToArray())
            {
                if (!body || body.isKinematic)
                {
                    continue;
                }
                body.velocity += ((body.useGravity ? gravity : Vector3.zero) + body.TakeAcceleration()) * deltaTime;
                Vector3 from = body.transform.position;
                Vector3 step = body.velocity * deltaTime;
                if (step.sqrMagnitude < 1e-10f)
                {
                    continue;
                }
                SphereCollider own = body.GetComponent<SphereCollider>();
                float radius = own ? own.radius * Mathf.Max(Mathf.Abs(body.transform.lossyScale.x), 1e-4f) : 0f;
                RaycastHit[] hits = Cast(new Ray(from, step), step.magnitude, radius, c => Solid(body, c)).OrderBy(h => h.distance).ToArray();
                if (hits.Length == 0)
                {
                    body.transform.position = from + step;
                    continue;
                }
                RaycastHit hit = hits[0];
                body.transform.position = from + step.normalized * hit.distance;
                ProjectileImpactInfo info = new ProjectileImpactInfo
                {
                    collider = hit.collider,
                    estimatedPointOfImpact = hit.point,
                    estimatedImpactNormal = hit.normal
                };
                foreach (IProjectileImpactBehavior behaviour in body.GetComponents<IProjectileImpactBehavior>())
                {
                    if (body)
                    {
                        behaviour.OnProjectileImpact(info);
                    }
                }
                if (body)
                {
                    body.velocity = Vector3.zero;
                    body.isKinematic = true;
                }
            }
        }

        /// <summary>
        /// A rigidbody meets solid world and hurtbox colliders, but not its own, nor those of its
        /// owner or of the owner's team.
        /// </summary>
        private static bool Solid(Rigidbody body, Collider collider)
        {
            if (!Matches(collider, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore) || collider.transform.IsChildOf(body.transform))
            {
                return false;
            }
            ProjectileController controller = body.GetComponent<ProjectileController>();
            GameObject owner = controller ? controller.owner : null;
            if (!owner)
            {
                return true;
            }
            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            return !collider.transform.IsChildOf(owner.transform) && !(hurtBox && hurtBox.teamIndex == TeamComponent.GetObjectTeam(owner));
        }
    }
}
