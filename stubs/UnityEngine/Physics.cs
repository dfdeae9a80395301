// A stand-in for the Unity engine: plain physics of sphere colliders over a floor at y = 0, the
// character controller, joints, raycasts, layers and the camera's projection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

public enum ForceMode { Force, Impulse }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic, detectCollisions = true;

    /// <summary>
    /// There is no mass: Force adds force times deltaTime to velocity and Impulse adds the force
    /// itself, as Unity does only for a body of mass 1.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
        velocity += force * (mode == ForceMode.Force ? Time.deltaTime : 1f);

    // Falls off to nothing at the radius; pushes from a point upwardsModifier below the explosion.
    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
    {
        float distance = Vector3.Distance(transform.position, explosionPosition);
        if (explosionRadius <= 0 || distance <= explosionRadius)
            AddForce((transform.position - explosionPosition + Vector3.up * upwardsModifier).normalized
                * (explosionForce * (explosionRadius > 0 ? 1 - distance / explosionRadius : 1)));
    }
}

// Every collider is a sphere about its object's position.
public class Collider : Component
{
    public bool isTrigger;
    public float radius = 0.5f;

    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

    internal Component Body => (Component)attachedRigidbody ?? GetComponentInParent<CharacterController>();

    internal bool Touches(Collider other, float margin = 0) =>
        Vector3.Distance(transform.position, other.transform.position) < radius + other.radius + margin;
}

public class SphereCollider : Collider { }

public class CharacterController : Collider
{
    public void SimpleMove(Vector3 speed)
    {
        Vector3 move = new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
        if (move.sqrMagnitude == 0)
            return;
        // Unlike Unity's SimpleMove, no gravity is applied and colliders don't block the move;
        // overlaps after the move are only reported through OnControllerColliderHit.
        transform.position += move;
        foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => !c.isTrigger && c.Body != this && Touches(c)))
            Engine.SendAll(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = c, moveDirection = move.normalized });
    }
}

public class ControllerColliderHit
{
    public Collider collider;
    public Vector3 moveDirection;
}

public class Collision
{
    public GameObject gameObject;
    public Rigidbody rigidbody;
}

// A linked body keeps its place relative to the joint's object.
public class Joint : Component
{
    public Vector3 anchor;
    Rigidbody body;
    Vector3 offset;

    public Rigidbody connectedBody
    {
        get => body;
        set => (body, offset) = (value, value ? transform.InverseTransformPoint(value.transform.position) : default);
    }

    internal void Hold()
    {
        // The body is placed at its offset and stopped each step, not held by forces as a Unity
        // joint's body is.
        if (body)
            (body.transform.position, body.velocity) = (transform.TransformPoint(offset), Vector3.zero);
    }
}

public struct Ray
{
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction.normalized);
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

    public static int GetMask(params string[] layerNames)
    {
        layers ??= File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
            .Split("layers:")[1].Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('-')).Select(l => l[1..].Trim()).ToArray();
        return layerNames.Select(n => Array.IndexOf(layers, n)).Where(i => i >= 0).Sum(i => 1 << i);
    }
}

public static class Physics
{
    const float Gravity = 9.81f, Friction = 6f, Contact = 0.01f;
    static HashSet<(Collider, Collider)> touching = new();

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
        {
            Vector3 toCentre = c.transform.position - ray.origin;
            float along = Vector3.Dot(toCentre, ray.direction);
            float distance = along - MathF.Sqrt(c.radius * c.radius - toCentre.sqrMagnitude + along * along);
            if (distance >= 0 && distance <= maxDistance)
                (maxDistance, hitInfo) = (distance, new RaycastHit { point = ray.origin + ray.direction * distance, collider = c });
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
                body.transform.position += Vector3.up * -low;
                Vector3 flat = new Vector3(body.velocity.x, 0, body.velocity.z);
                body.velocity = flat - flat.normalized * MathF.Min(flat.magnitude, Friction * dt);
            }
        }
        foreach (Joint joint in Object.FindObjectsOfType<Joint>())
            joint.Hold();

        var now = new HashSet<(Collider, Collider)>();
        foreach (Collider a in colliders)
            foreach (Collider b in colliders.SkipWhile(c => c != a).Skip(1))
            {
                Rigidbody bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                // Colliders of one body don't meet, nor do two that nothing moves.
                if (a.Body == b.Body || bodyA?.detectCollisions == false || bodyB?.detectCollisions == false)
                    continue;
                if (a.isTrigger || b.isTrigger)
                {
                    if (a.Touches(b))
                        now.Add((a, b));
                    continue;
                }
                if (!(bodyA || bodyB) || !a.Touches(b, Contact))
                    continue;
                // Overlapping bodies are pushed apart, coincident ones along x.
                Vector3 gap = b.transform.position - a.transform.position;
                Vector3 shift = (gap.magnitude > 1e-5f ? gap.normalized : Vector3.right) * MathF.Max(0, a.radius + b.radius - gap.magnitude);
                bool moveA = bodyA && !bodyA.isKinematic, moveB = bodyB && !bodyB.isKinematic;
                if (moveA)
                    Push(bodyA, shift * (moveB ? -0.5f : -1f));
                if (moveB)
                    Push(bodyB, shift * (moveA ? 0.5f : 1f));
                Meet(a, b);
                Meet(b, a);
            }

        foreach (var (a, b) in now)
            Trigger(a, b, touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
        foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2))
            Trigger(a, b, "OnTriggerExit");
        touching = now;
    }

    /// <summary>
    /// Only OnCollisionStay is sent, on every step of contact; Unity also sends OnCollisionEnter
    /// and OnCollisionExit.
    /// </summary>
    static void Meet(Collider a, Collider b) =>
        Engine.SendAll(a.gameObject, "OnCollisionStay", new Collision { gameObject = b.gameObject, rigidbody = b.attachedRigidbody });

    static void Trigger(Collider a, Collider b, string message)
    {
        Engine.SendAll(a.gameObject, message, b);
        Engine.SendAll(b.gameObject, message, a);
    }

    static void Push(Rigidbody body, Vector3 shift)
    {
        body.transform.position += shift;
        body.velocity -= shift.normalized * MathF.Min(0, Vector3.Dot(body.velocity, shift.normalized));
    }
}

public class Camera : Behaviour
{
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

    // Orthographic, on a screen of 1280 by 720 pixels, 36 to a unit, centred on the camera.
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        return new Vector3(640 + p.x * 36, 360 + p.y * 36, p.z);
    }
}
