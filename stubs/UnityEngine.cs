// Stand-in for the Unity engine (not served): the members that src/ and the game stand-in call, with one scene and casts against box colliders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static Vector3 down => new Vector3(0, -1, 0);

        public float this[int i]
        {
            // Any index other than 0 or 1 reads or writes z here, whereas Unity throws for indices
            // outside 0 to 2.
            get => i == 0 ? x : i == 1 ? y : z;
            set
            {
                if (i == 0) x = value;
                else if (i == 1) y = value;
                else z = value;
            }
        }

        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity's normalized returns the zero
        /// vector for very small lengths.
        /// </summary>
        public Vector3 normalized => this * (1 / MathF.Sqrt(Dot(this, this)));

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a) => a * -1;

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    // A rotation held as the rotated right, up and forward axes.
    public struct Quaternion(Vector3 right, Vector3 up, Vector3 forward)
    {
        readonly Vector3 right = right, up = up, forward = forward;

        public static Quaternion identity => new Quaternion(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

        public static Quaternion LookRotation(Vector3 forward)
        {
            forward = forward.normalized;
            Vector3 right = Vector3.Cross(new Vector3(0, 1, 0), forward);
            right = Vector3.Dot(right, right) < 1e-6f ? new Vector3(1, 0, 0) : right.normalized;
            return new Quaternion(right, Vector3.Cross(forward, right), forward);
        }

        // Turns each axis about the given one (Rodrigues' formula).
        internal Quaternion Turned(Vector3 axis, float angle)
        {
            axis = axis.normalized;
            float radians = angle * MathF.PI / 180;
            Vector3 Turn(Vector3 v) => v * MathF.Cos(radians) + Vector3.Cross(axis, v) * MathF.Sin(radians) + axis * (Vector3.Dot(axis, v) * (1 - MathF.Cos(radians)));
            return new Quaternion(Turn(right), Turn(up), Turn(forward));
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 v) => rotation.right * v.x + rotation.up * v.y + rotation.forward * v.z;
    }

    public enum Space
    {
        World,
        Self
    }

    public struct LayerMask
    {
        int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Bounds(Vector3 center, Vector3 size)
    {
        public Vector3 center = center, extents = size * 0.5f;
    }

    public class Mesh
    {
        public Bounds bounds;
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point, normal;
        public BoxCollider collider;
    }

    public class Object
    {
        bool destroyed;
        public string name;

        static bool IsNull(Object obj) => obj is null || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only components are copied, shallowly and without Awake being called, and children are
        /// not copied. Unity clones the whole hierarchy and runs Awake on the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// The object is marked and leaves the scene at once, whereas Unity delays destruction
        /// until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            GameObject.scene.Remove(obj as GameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Only an Awake that GetMethod finds on T is run. Unity also calls OnEnable here and
            // Start before the next frame, and this stub does neither.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;

        public Quaternion rotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// This is a plain field: setting it moves nothing and keeps no child list, unlike Unity's
        /// parent, which reparents the object.
        /// </summary>
        public Transform parent;

        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public Vector3 up => rotation * new Vector3(0, 1, 0);

        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            rotation = rotation.Turned(relativeTo == Space.Self ? rotation * axis : axis, angle);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class BoxCollider : Component
    {
        public Vector3 size;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(origin, default, direction, out hitInfo, maxDistance, layerMask);

        // The sphere is swept as its bounding cube.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(origin, new Vector3(radius, radius, radius), direction, out hitInfo, maxDistance, layerMask);

        // The box is swept as the axis-aligned bounds of its turned half extents.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance, int layerMask)
        {
            Vector3 half = default;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = default;
                axis[i] = halfExtents[i];
                axis = orientation * axis;
                half += new Vector3(MathF.Abs(axis.x), MathF.Abs(axis.y), MathF.Abs(axis.z));
            }
            return Cast(center, half, direction, out hitInfo, maxDistance, layerMask);
        }

        // Sweeps a box of the given half extents against the box colliders on the mask's layers, each grown
        // by those half extents (slab test); a collider that the box starts inside is ignored.
        static bool Cast(Vector3 origin, Vector3 half, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            foreach (var gameObject in GameObject.scene)
            {
                var box = gameObject.GetComponent<BoxCollider>();
                if (box == null || (layerMask & 1 << gameObject.layer) == 0)
                {
                    continue;
                }
                Vector3 min = default, max = default;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    // Collider boxes stay on the world axes around the transform position, so the
                    // transform's rotation is ignored, unlike in Unity.
                    min[i] = box.transform.position[i] - box.size[i] / 2;
                    max[i] = min[i] + box.size[i];
                    float t0 = (min[i] - half[i] - origin[i]) / direction[i], t1 = (max[i] + half[i] - origin[i]) / direction[i];
                    if (t0 > t1)
                    {
                        (t0, t1) = (t1, t0);
                    }
                    if (t0 > enter)
                    {
                        enter = t0;
                        axis = i;
                    }
                    exit = MathF.Min(exit, t1);
                }
                if (enter < 0 || enter > exit || enter > maxDistance || hitInfo.collider != null && enter >= hitInfo.distance)
                {
                    continue;
                }
                hitInfo = new RaycastHit { distance = enter, collider = box };
                hitInfo.normal[axis] = -MathF.Sign(direction[axis]);
                for (int i = 0; i < 3; i++)
                {
                    hitInfo.point[i] = Math.Clamp(origin[i] + direction[i] * enter, min[i], max[i]);
                }
            }
            return hitInfo.collider != null;
        }
    }
}
