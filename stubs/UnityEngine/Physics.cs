// A stand-in for the Unity engine: plain physics for sphere colliders, rigidbodies, the character
// controller, joints and raycasts, a floor at y = 0, and the camera's projection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool detectCollisions = true;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += force / mass * (mode == ForceMode.Force ? Time.deltaTime : 1f);

        // The force falls off linearly to nothing at the radius; the direction is taken from a
        // point upwardsModifier below the explosion, which lifts what it pushes.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            float distance = Vector3.Distance(transform.position, explosionPosition);
            if (explosionRadius > 0 && distance > explosionRadius)
                return;
            Vector3 direction = (transform.position - explosionPosition + Vector3.up * upwardsModifier).normalized;
            AddForce(direction * explosionForce * (explosionRadius > 0 ? 1 - distance / explosionRadius : 1));
        }
    }

    /// <summary>
    /// Every collider is a sphere of the given radius about its object's position.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public float radius = 0.5f;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // What moves the collider: its Rigidbody, or the character controller it belongs to.
        internal Component Body => (Component)attachedRigidbody ?? GetComponentInParent<CharacterController>();
    }

    public class SphereCollider : Collider
    {
    }

    public class CharacterController : Collider
    {
        public void SimpleMove(Vector3 speed)
        {
            Vector3 move = new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
            if (move.sqrMagnitude == 0)
                return;
            transform.position += move;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (!c.isTrigger && c.Body != this && Vector3.Distance(c.transform.position, transform.position) < radius + c.radius)
                    Engine.SendAll(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = c, moveDirection = move.normalized });
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 moveDirection;

        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Rigidbody rigidbody;
    }

    /// <summary>
    /// While a body is linked, it keeps its place relative to the joint's object.
    /// </summary>
    public class Joint : Component
    {
        public Vector3 anchor;
        Rigidbody body;
        Vector3 offset;
        Quaternion turn;

        public Rigidbody connectedBody
        {
            get => body;
            set
            {
                body = value;
                if (value)
                {
                    offset = transform.InverseTransformPoint(value.transform.position);
                    turn = Quaternion.Inverse(transform.rotation) * value.transform.rotation;
                }
            }
        }

        internal void Hold()
        {
            if (!body)
                return;
            body.transform.position = transform.TransformPoint(offset);
            body.transform.rotation = transform.rotation * turn;
            body.velocity = Vector3.zero;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;

        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public struct LayerMask
    {
        static string[] layers;
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // Layer names as the project's settings give them, in ProjectSettings/TagManager.asset.
        public static int GetMask(params string[] layerNames)
        {
            layers ??= File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
                .Split("layers:")[1].Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("-")).Select(l => l.Substring(1).Trim()).ToArray();
            return layerNames.Select(n => Array.IndexOf(layers, n)).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | 1 << i);
        }
    }

    public static class Physics
    {
        const float Gravity = 9.81f, Friction = 6f, Contact = 0.01f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The nearest collider on the mask's layers that the ray enters within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                Vector3 toCentre = c.transform.position - ray.origin;
                float along = Vector3.Dot(toCentre, ray.direction);
                float half = c.radius * c.radius - (toCentre.sqrMagnitude - along * along);
                float distance = along - MathF.Sqrt(half);
                if ((layerMask & 1 << c.gameObject.layer) != 0 && half >= 0 && distance >= 0 && distance <= maxDistance)
                {
                    maxDistance = distance;
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, collider = c };
                }
            }
            return !(hitInfo.collider is null);
        }

        internal static void Step(float dt)
        {
            Collider[] colliders = Object.FindObjectsOfType<Collider>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.velocity += Vector3.up * (-Gravity * dt);
                body.transform.position += body.velocity * dt;
                float low = colliders.Where(c => c.attachedRigidbody == body).Select(c => c.transform.position.y - c.radius).DefaultIfEmpty(0).Min();
                if (low < 0)
                {
                    // On the floor: friction slows it to rest.
                    body.transform.position += Vector3.up * -low;
                    Vector3 flat = new Vector3(body.velocity.x, 0, body.velocity.z);
                    body.velocity = flat.magnitude > Friction * dt ? flat - flat.normalized * (Friction * dt) : Vector3.zero;
                }
            }
            foreach (Joint joint in Object.FindObjectsOfType<Joint>())
                joint.Hold();

            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    // Colliders of one body don't meet, nor do two that nothing moves.
                    if (a.Body == b.Body || (bodyA && !bodyA.detectCollisions) || (bodyB && !bodyB.detectCollisions))
                        continue;
                    Vector3 gap = b.transform.position - a.transform.position;
                    float depth = a.radius + b.radius - gap.magnitude;
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (depth > 0)
                            now.Add((a, b));
                        continue;
                    }
                    if (depth < -Contact || !(bodyA || bodyB))
                        continue;
                    // Overlapping bodies are pushed apart; coincident ones along x.
                    Vector3 normal = gap.magnitude > 1e-5f ? gap.normalized : Vector3.right;
                    bool moveA = bodyA && !bodyA.isKinematic, moveB = bodyB && !bodyB.isKinematic;
                    float share = moveA && moveB ? 0.5f : 1f;
                    if (depth > 0 && moveA)
                        Push(bodyA, normal * (-depth * share));
                    if (depth > 0 && moveB)
                        Push(bodyB, normal * (depth * share));
                    Engine.SendAll(a.gameObject, "OnCollisionStay", new Collision { gameObject = b.gameObject, rigidbody = bodyB });
                    Engine.SendAll(b.gameObject, "OnCollisionStay", new Collision { gameObject = a.gameObject, rigidbody = bodyA });
                }

            foreach (var (a, b) in now)
            {
                string message = touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                Engine.SendAll(a.gameObject, message, b);
                Engine.SendAll(b.gameObject, message, a);
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2))
            {
                Engine.SendAll(a.gameObject, "OnTriggerExit", b);
                Engine.SendAll(b.gameObject, "OnTriggerExit", a);
            }
            touching = now;
        }

        // Moves the body out and takes away its speed into what it met.
        static void Push(Rigidbody body, Vector3 shift)
        {
            body.transform.position += shift;
            float into = Vector3.Dot(body.velocity, shift.normalized);
            if (into < 0)
                body.velocity -= shift.normalized * into;
        }
    }

    public class Camera : Behaviour
    {
        // The screen's size in pixels and how many a unit spans: the view is 20 units high.
        const float Width = 1280, Height = 720, PixelsPerUnit = 36;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // An orthographic projection: the camera's position is the screen's centre.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(Width / 2 + p.x * PixelsPerUnit, Height / 2 + p.y * PixelsPerUnit, p.z);
        }
    }
}
