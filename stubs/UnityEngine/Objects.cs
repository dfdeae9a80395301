// A stand-in for the Unity engine: objects, components and the transform hierarchy, in plain form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    // A destroyed or missing object tests false and equals null.
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = original.Clone(null);
        copy.name += "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        Engine.Wake(copy);
        return copy;
    }

    public static void Destroy(Object obj) => Engine.doomed.Add(obj);
    public static T[] FindObjectsOfType<T>() => Engine.objects.Where(g => !g.asset && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
}

public enum PrimitiveType { Sphere }

public class GameObject : Object
{
    public string tag = "Untagged";
    public int layer;
    internal readonly List<Component> components = new();
    internal bool asset;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        Engine.objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    public Transform transform => (Transform)components[0];

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var primitive = new GameObject(type.ToString());
        // A sphere gets only a SphereCollider here; Unity's CreatePrimitive also adds a MeshFilter
        // and a MeshRenderer.
        primitive.AddComponent<SphereCollider>();
        return primitive;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        Engine.Wake(this);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInParent<T>() =>
        GetComponent<T>() is T found ? found : transform.parent ? transform.parent.gameObject.GetComponentInParent<T>() : default;

    /// <summary>
    /// Inactive children are included, while Unity's GetComponentsInChildren skips them unless
    /// includeInactive is true.
    /// </summary>
    public T[] GetComponentsInChildren<T>() =>
        components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();

    public void SetActive(bool value)
    {
        // Only wakes scripts not yet awake; Unity also sends OnDisable when deactivating and
        // OnEnable on every reactivation.
        activeSelf = value;
        Engine.Wake(this);
    }

    internal GameObject Clone(Transform parent)
    {
        var copy = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
        copy.transform.SetParent(parent);
        (copy.transform.localPosition, copy.transform.localRotation) = (transform.localPosition, transform.localRotation);
        foreach (Component c in components.Skip(1))
        {
            // MemberwiseClone copies fields shallowly, so a field naming another object of the
            // original hierarchy still names it, where Unity's Instantiate points such references
            // at the copies.
            var k = (Component)c.Copy();
            (k.gameObject, k.awake, k.started) = (copy, false, false);
            copy.components.Add(k);
        }
        foreach (GameObject child in transform.children)
            child.Clone(copy.transform);
        return copy;
    }
}

public class Component : Object
{
    internal bool awake, started;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
    internal object Copy() => MemberwiseClone();
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new()
    {
        var instance = new T();
        // Serialized lists start empty, as the engine's serializer leaves them.
        foreach (FieldInfo f in typeof(T).GetFields(Engine.AnyMember))
            if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.FieldType.IsGenericType
                && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(instance) == null)
                f.SetValue(instance, Activator.CreateInstance(f.FieldType));
        return instance;
    }
}

public class SerializeField : Attribute { }

public class CreateAssetMenuAttribute : Attribute
{
    public string fileName, menuName;
    public int order;
}

public class Transform : Component, IEnumerable
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    internal readonly List<GameObject> children = new();

    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent ? parent.TransformPoint(localPosition) : localPosition;
        set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation
    {
        get => parent ? parent.rotation * localRotation : localRotation;
        set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
    }

    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 point)
    {
        point = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parent ? parent.TransformPoint(point) : point;
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        point = Quaternion.Inverse(localRotation) * ((parent ? parent.InverseTransformPoint(point) : point) - localPosition);
        return new Vector3(point.x / localScale.x, point.y / localScale.y, point.z / localScale.z);
    }

    public void SetParent(Transform newParent)
    {
        (Vector3 p, Quaternion r) = (position, rotation);
        parent?.children.Remove(gameObject);
        parent = newParent;
        newParent?.children.Add(gameObject);
        (position, rotation) = (p, r);
    }

    public bool IsChildOf(Transform ancestor) => this == ancestor || (parent && parent.IsChildOf(ancestor));

    public IEnumerator GetEnumerator() => children.Select(c => c.transform).GetEnumerator();
}
