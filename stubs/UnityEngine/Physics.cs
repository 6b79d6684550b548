// Stand-in for Unity's physics and camera (not Unity's code): real ray casts against box and mesh colliders, a simple falling Rigidbody, a perspective Camera over a fixed screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 rayOrigin;
        private Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get => rayOrigin;
            set => rayOrigin = value;
        }

        public Vector3 direction
        {
            get => rayDirection;
            set => rayDirection = value.normalized;
        }

    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => (object)collider == null ? null : collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        // Tests this collider alone.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Intersect(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        // direction is normalized; a hit needs 0 <= distance <= maxDistance.
        internal virtual bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return false;
        }

        // Slab test of the line origin + t*direction against [min, max]; gives the entry t, its axis and the exit t.
        internal static bool Slab(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float tEnter, out int enterAxis, out float tExit)
        {
            tEnter = float.NegativeInfinity;
            tExit = float.PositiveInfinity;
            enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis];
                if (d == 0)
                {
                    if (o < min[axis] || o > max[axis])
                        return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = axis;
                }
                if (t2 < tExit)
                    tExit = t2;
                if (tEnter > tExit)
                    return false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // The box lies in the transform's local space; the local line keeps the world parameter t.
            Vector3 localOrigin = transform.InverseTransformPoint(origin);
            Vector3 localDirection = transform.InverseTransformPoint(origin + direction) - localOrigin;
            Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            if (!Slab(localOrigin, localDirection, center - half, center + half, out float tEnter, out int axis, out _))
                return false;
            // A ray starting inside the box (tEnter < 0) does not hit it.
            if (axis < 0 || tEnter < 0 || tEnter > maxDistance)
                return false;
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = localDirection[axis] > 0 ? -1 : 1;
            hit.point = origin + direction * tEnter;
            hit.distance = tEnter;
            hit.normal = (transform.rotation * localNormal).normalized;
            hit.collider = this;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // World-space triangles (v0, v0->v1, v0->v2) and their bounds, rebuilt when the mesh or the transform changes.
        private Vector3[] cornerA;
        private Vector3[] edgeB;
        private Vector3[] edgeC;
        private Vector3 boundsMin, boundsMax;
        private Mesh cachedMesh;
        private int cachedVersion;
        private Vector3 cachedPosition, cachedScale;
        private Quaternion cachedRotation;

        private void UpdateCache()
        {
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            Vector3 scale = transform.lossyScale;
            if (cornerA != null && ReferenceEquals(cachedMesh, sharedMesh) && cachedVersion == sharedMesh.version
                && position.Equals(cachedPosition) && scale.Equals(cachedScale)
                && rotation.x == cachedRotation.x && rotation.y == cachedRotation.y
                && rotation.z == cachedRotation.z && rotation.w == cachedRotation.w)
                return;

            cachedMesh = sharedMesh;
            cachedVersion = sharedMesh.version;
            cachedPosition = position;
            cachedRotation = rotation;
            cachedScale = scale;

            Vector3[] local = sharedMesh.vertexData;
            Vector3[] world = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++)
                world[i] = transform.TransformPoint(local[i]);

            int[] tris = sharedMesh.triangleData;
            int count = tris.Length / 3;
            cornerA = new Vector3[count];
            edgeB = new Vector3[count];
            edgeC = new Vector3[count];
            boundsMin = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            boundsMax = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int t = 0; t < count; t++)
            {
                Vector3 a = world[tris[3 * t]], b = world[tris[3 * t + 1]], c = world[tris[3 * t + 2]];
                cornerA[t] = a;
                edgeB[t] = b - a;
                edgeC[t] = c - a;
                Grow(a);
                Grow(b);
                Grow(c);
            }
        }

        private void Grow(Vector3 v)
        {
            boundsMin = new Vector3(Math.Min(boundsMin.x, v.x), Math.Min(boundsMin.y, v.y), Math.Min(boundsMin.z, v.z));
            boundsMax = new Vector3(Math.Max(boundsMax.x, v.x), Math.Max(boundsMax.y, v.y), Math.Max(boundsMax.z, v.z));
        }

        // Rays through a shared vertex or edge (chunk vertices sit on whole numbers) must not slip between triangles.
        private const float Edge = 1e-5f;

        // Two-sided Moller-Trumbore over every triangle; the normal faces against the ray.
        internal override bool Intersect(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if ((object)sharedMesh == null)
                return false;
            UpdateCache();
            if (!Slab(origin, direction, boundsMin, boundsMax, out float tEnter, out _, out float tExit)
                || tExit < 0 || tEnter > maxDistance)
                return false;

            float dx = direction.x, dy = direction.y, dz = direction.z;
            float best = maxDistance;
            int bestIndex = -1;
            for (int i = 0; i < cornerA.Length; i++)
            {
                Vector3 e1 = edgeB[i], e2 = edgeC[i];
                // p = direction x e2
                float px = dy * e2.z - dz * e2.y, py = dz * e2.x - dx * e2.z, pz = dx * e2.y - dy * e2.x;
                float det = e1.x * px + e1.y * py + e1.z * pz;
                if (det > -1e-12f && det < 1e-12f)
                    continue;
                float inv = 1f / det;
                Vector3 a = cornerA[i];
                float sx = origin.x - a.x, sy = origin.y - a.y, sz = origin.z - a.z;
                float u = (sx * px + sy * py + sz * pz) * inv;
                if (u < -Edge || u > 1 + Edge)
                    continue;
                // q = s x e1
                float qx = sy * e1.z - sz * e1.y, qy = sz * e1.x - sx * e1.z, qz = sx * e1.y - sy * e1.x;
                float v = (dx * qx + dy * qy + dz * qz) * inv;
                if (v < -Edge || u + v > 1 + Edge)
                    continue;
                float t = (e2.x * qx + e2.y * qy + e2.z * qz) * inv;
                if (t < 0 || t > best)
                    continue;
                best = t;
                bestIndex = i;
            }
            if (bestIndex < 0)
                return false;

            Vector3 normal = Vector3.Cross(edgeB[bestIndex], edgeC[bestIndex]).normalized;
            // Back faces count as hits here, and the normal is flipped to face the ray. Unity does
            // not report back faces of a mesh collider by default, because
            // Physics.queriesHitBackfaces is false.
            if (Vector3.Dot(normal, direction) > 0)
                normal = -normal;
            hit.point = origin + direction * best;
            hit.distance = best;
            hit.normal = normal;
            hit.collider = this;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
    }

    public static class Physics
    {
        private const float Friction = 0.6f;

        // Every layer except 2, "Ignore Raycast".
        private const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, out _, maxDistance, layerMask, null);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, layerMask, null);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, null);
        }

        // Nearest hit among the enabled colliders on active objects in the mask, skipping those under ignoreRoot.
        private static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, Transform ignoreRoot)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0)
                return false;
            bool found = false;
            float best = maxDistance;
            foreach (GameObject go in GameObject.all)
            {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component component in go.components)
                {
                    if (!(component is Collider collider) || !collider.enabled)
                        continue;
                    if ((object)ignoreRoot != null && IsUnder(collider.transform, ignoreRoot))
                        continue;
                    if (collider.Intersect(origin, dir, best, out RaycastHit hit))
                    {
                        found = true;
                        best = hit.distance;
                        hitInfo = hit;
                    }
                }
            }
            return found;
        }

        private static bool IsUnder(Transform t, Transform root)
        {
            for (; (object)t != null; t = t.parent)
            {
                if (ReferenceEquals(t, root))
                    return true;
            }
            return false;
        }

        // One fixed step for the non-kinematic bodies on active objects: gravity, move, then stand on the ground below.
        internal static void Simulate(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (GameObject go in GameObject.all)
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component component in go.components)
                {
                    if (component is Rigidbody body && !body.isKinematic)
                        bodies.Add(body);
                }
            }

            foreach (Rigidbody body in bodies)
            {
                Vector3 velocity = body.velocity;
                if (body.useGravity)
                    velocity.y -= 9.81f * dt;
                Vector3 oldPosition = body.transform.position;
                Vector3 position = oldPosition + velocity * dt;
                // The ray starts 0.5 above the higher of the old and new positions, so a fast fall does not pass through the ground.
                float top = Math.Max(oldPosition.y, position.y) + 0.5f;
                // Collision here is a single downward ray that sets the body on the ground. Unlike
                // Unity's solver, the body never collides sideways or upward, and it does not push
                // other bodies.
                if (Cast(new Vector3(position.x, top, position.z), Vector3.down, out RaycastHit hit, top - position.y, DefaultRaycastLayers, body.transform))
                {
                    position.y = hit.point.y;
                    if (velocity.y < 0)
                        velocity.y = 0;
                    // Ground friction slows the sliding body, as a default physics material would.
                    Vector3 slide = new Vector3(velocity.x, 0, velocity.z);
                    float slowed = Math.Max(0, slide.magnitude - Friction * 9.81f * dt);
                    slide = slide.normalized * slowed;
                    velocity = new Vector3(slide.x, velocity.y, slide.z);
                }
                body.transform.position = position;
                body.velocity = velocity;
            }
        }
    }

    public struct LayerMask
    {
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            // Only the built-in layer names resolve. A custom name gives -1 here, while Unity
            // returns that layer's index once it is named in the project's layer settings.
            return Array.IndexOf(builtInLayers, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen here is always 1920 by 1080. Unity reports the real size of the game window
        /// or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        // The first enabled Camera on an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.all)
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera")
                        continue;
                    foreach (Component component in go.components)
                    {
                        if (component is Camera camera && camera.enabled)
                            return camera;
                    }
                }
                return null;
            }
        }

        // Half extents of the view at depth 1 (vertical field of view, screen aspect).
        private float TanHalfHeight => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        /// <summary>
        /// The aspect ratio always comes from Screen here. Unity uses the camera's own pixel
        /// rectangle, which depends on its viewport rect and on targetTexture when one is set.
        /// Orthographic projection is not modelled, so orthographicSize has no effect.
        /// </summary>
        private float TanHalfWidth => TanHalfHeight * Screen.width / Screen.height;

        // Screen pixels from the bottom left; the ray starts on the near plane.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float sx = (2 * pos.x / Screen.width - 1) * TanHalfWidth;
            float sy = (2 * pos.y / Screen.height - 1) * TanHalfHeight;
            Quaternion rotation = transform.rotation;
            Vector3 through = rotation * new Vector3(sx, sy, 1);
            return new Ray(transform.position + through * nearClipPlane, through);
        }

        // z is the depth along the camera's forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = (local.x / (local.z * TanHalfWidth) + 1) * 0.5f * Screen.width;
            float y = (local.y / (local.z * TanHalfHeight) + 1) * 0.5f * Screen.height;
            return new Vector3(x, y, local.z);
        }
    }
}
