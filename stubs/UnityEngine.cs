// Stand-in for UnityEngine (Unity's engine; no registry serves it): only the members the game's
// scripts call, doing their plain work in memory. Colliders are spheres; nothing is rendered or
// animated, and rigidbodies keep their velocity without moving. Host.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

#region Objects and components

public class Object
{
    public string name;
    internal bool destroyed;

    // A destroyed or missing object is false.
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

    public static void Destroy(Object obj)
    {
        // Destruction takes effect at once here, so the object tests false right after the call.
        // Unity defers destruction to the end of the current frame.
        obj.destroyed = true;
        if (obj is GameObject gameObject)
        {
            gameObject.components.ForEach(component => component.destroyed = true);
            gameObject.transform.children.ForEach(child => Destroy(child.gameObject));
        }
    }

    /// <summary>
    /// This stub casts to GameObject, so passing a component throws. Unity accepts a component and
    /// keeps its GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keptOnLoad = true;
}

public class GameObject : Object
{
    internal static readonly List<GameObject> All = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    internal bool keptOnLoad;
    public int layer;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        All.Add(this);
    }

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault(component => component);

    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

    public T[] GetComponentsInChildren<T>() where T : Component
    {
        return components.OfType<T>().Where(component => component)
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    // Animation events arrive this way: the method is found however private.
    public void SendMessage(string methodName, object value = null)
    {
        // A message that no behaviour has a method for does nothing here. Unity, by default, logs
        // an error when a message has no receiver.
        foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(behaviour => behaviour).ToList())
        {
            Host.Call(behaviour, methodName, value);
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>().FirstOrDefault();
    public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
    public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    // Runs at once to its first yield; Host.Frame resumes it.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine(this, routine);
        Coroutine.Running.Add(coroutine);
        coroutine.Step();
        return coroutine;
    }

    public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;
}

public class Coroutine
{
    internal static readonly List<Coroutine> Running = new List<Coroutine>();
    private readonly MonoBehaviour _owner;
    private readonly IEnumerator _routine;
    private float _resumeAt;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) => (_owner, _routine) = (owner, routine);

    internal void Resume()
    {
        done |= !_owner;
        if (!done && Time.time >= _resumeAt)
        {
            Step();
        }
    }

    internal void Step()
    {
        done |= !_routine.MoveNext();
        _resumeAt = Time.time + ((_routine.Current as WaitForSeconds)?.seconds ?? 0f);
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// Position and a facing of yaw (about Y) and pitch (about X); children follow their parent's moves and turns.
public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    private Transform _parent;
    private Vector3 _position;
    private float _yaw, _pitch;

    public Transform parent
    {
        get => _parent;
        set
        {
            _parent?.children.Remove(this);
            _parent = value;
            _parent?.children.Add(this);
        }
    }

    public Vector3 position
    {
        get => _position;
        set => Move(value - _position);
    }

    public Vector3 forward
    {
        get
        {
            double yaw = _yaw * Math.PI / 180, pitch = _pitch * Math.PI / 180;
            return new Vector3((float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)-Math.Sin(pitch), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
        }
        set
        {
            Vector3 direction = value.normalized;
            Turn(_position, (float)(Math.Atan2(direction.x, direction.z) * 180 / Math.PI) - _yaw, (float)(-Math.Asin(direction.y) * 180 / Math.PI) - _pitch);
        }
    }

    /// <summary>
    /// This stub ignores the z angle. Unity would roll the transform about that axis.
    /// </summary>
    public void Rotate(Vector3 eulers) => Turn(_position, eulers.y, eulers.x);

    private void Move(Vector3 offset)
    {
        _position += offset;
        children.ForEach(child => child.Move(offset));
    }

    private void Turn(Vector3 pivot, float yaw, float pitch)
    {
        _yaw += yaw;
        _pitch += pitch;
        Vector3 offset = _position - pivot;
        double angle = yaw * Math.PI / 180;
        // In this stub, the positions of the transform and its children swing about the pivot by
        // yaw only. In Unity, a pitch moves them too.
        _position = pivot + new Vector3((float)(offset.x * Math.Cos(angle) + offset.z * Math.Sin(angle)), offset.y, (float)(offset.z * Math.Cos(angle) - offset.x * Math.Sin(angle)));
        children.ForEach(child => child.Turn(pivot, yaw, pitch));
    }
}

#endregion

#region Values

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 down => new Vector3(0f, -1f, 0f);
    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : new Vector3();

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static float Angle(Vector3 from, Vector3 to) => (float)(Math.Acos(Math.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * 180 / Math.PI);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public struct Color
{
    public float r, g, b, a;

    public static Color green => new Color { g = 1f, a = 1f };
}

public enum KeyCode { Q, E }

public enum ForceMode { Impulse }

#endregion

#region Engine services

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
}

public static class Random
{
    private static readonly System.Random Generator = new System.Random();

    /// <summary>
    /// The float range in this stub never returns its maximum. Unity's float Range includes it.
    /// </summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Generator.NextDouble() * (maxInclusive - minInclusive);
    public static int Range(int minInclusive, int maxExclusive) => Generator.Next(minInclusive, maxExclusive);
}

public static class Input
{
    internal static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
    internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

    public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    /// <summary>
    /// An axis that was never set reads 0 in this stub. Unity throws for an axis that is not set
    /// up.
    /// </summary>
    public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float value) ? value : 0f;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

// Nothing is drawn.
public static class Gizmos
{
    public static Color color;

    public static void DrawWireSphere(Vector3 center, float radius) { }
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute { }

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max) { }
}

#endregion

#region Physics, rendering, animation

public class Camera : Behaviour
{
    /// <summary>
    /// This stub returns the first enabled camera. Unity returns the first enabled camera tagged
    /// MainCamera.
    /// </summary>
    public static Camera main => Host.Live<Camera>().FirstOrDefault(camera => camera.enabled);
}

public class Collider : Behaviour
{
    public float radius = 0.5f;
    public bool isTrigger;

    public Vector3 ClosestPoint(Vector3 position)
    {
        Vector3 offset = position - transform.position;
        return offset.magnitude <= radius ? position : transform.position + offset.normalized * radius;
    }

    internal bool Touches(Vector3 center, float otherRadius) => Vector3.Distance(center, transform.position) <= radius + otherRadius;
}

public struct RaycastHit { }

public static class Physics
{
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => Colliders(layerMask).Where(collider => collider.Touches(position, radius)).ToArray();

    // A ray that starts inside a collider does not hit it. No caller reads the hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = new RaycastHit();
        direction = direction.normalized;
        return Colliders(layerMask).Any(collider =>
        {
            Vector3 toCenter = collider.transform.position - origin;
            float along = Vector3.Dot(toCenter, direction);
            float halfChordSquared = collider.radius * collider.radius - (Vector3.Dot(toCenter, toCenter) - along * along);
            float distance = along - (float)Math.Sqrt(Math.Max(halfChordSquared, 0f));
            return halfChordSquared >= 0f && distance >= 0f && distance <= maxDistance;
        });
    }

    private static IEnumerable<Collider> Colliders(int layerMask) => Host.Live<Collider>().Where(collider => collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0);
}

public class Rigidbody : Component
{
    public bool isKinematic;
    public Vector3 velocity;

    // An impulse on a body of mass 1.
    public void AddForce(Vector3 force, ForceMode mode)
    {
        if (!isKinematic)
        {
            velocity += force;
        }
    }
}

public class Renderer : Behaviour { }

// Nothing to animate.
public class Animator : Behaviour
{
    public void SetBool(string name, bool value) { }
    public void SetLayerWeight(int layerIndex, float weight) { }
    public void Play(string stateName, int layer, float normalizedTime) { }
}

#endregion
