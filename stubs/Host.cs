// Stand-in for the Unity player (the host program that runs the game's scripts): frames as a loaded
// scene runs them, the inspector's values, held keys and axes, and a new scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine;

public static class Host
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static HashSet<(Collider trigger, Collider other)> _touching = new HashSet<(Collider, Collider)>();

    // Awake, then Start, once each; Update on every live enabled behaviour; coroutines; agents; triggers.
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        List<MonoBehaviour> behaviours = Live<MonoBehaviour>();
        foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.awoken))
        {
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }
        foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour && behaviour.enabled && !behaviour.started))
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
        foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour && behaviour.enabled))
        {
            Call(behaviour, "Update");
        }
        Coroutine.Running.ToList().ForEach(coroutine => coroutine.Resume());
        Coroutine.Running.RemoveAll(coroutine => coroutine.done);
        Live<NavMeshAgent>().ForEach(agent => agent.Move());

        List<Collider> colliders = Live<Collider>().Where(collider => collider.enabled).ToList();
        HashSet<(Collider trigger, Collider other)> touching = colliders.Where(collider => collider.isTrigger)
            .SelectMany(trigger => colliders.Where(other => other != trigger && trigger.Touches(other.transform.position, other.radius)).Select(other => (trigger, other))).ToHashSet();
        foreach ((Collider trigger, Collider other) in touching.Except(_touching))
        {
            trigger.gameObject.SendMessage("OnTriggerEnter", other);
        }
        _touching = touching;
    }

    // The inspector's part: a serialized field, or the backing field of a [field: SerializeField] property.
    public static void Set(object target, string fieldName, object value)
    {
        FieldInfo field = Find(target.GetType(), type => type.GetField(fieldName, Members) ?? type.GetField($"<{fieldName}>k__BackingField", Members));
        (field ?? throw new MissingFieldException(target.GetType().Name, fieldName)).SetValue(target, value);
    }

    public static void Hold(KeyCode key, bool held)
    {
        if (held) Input.HeldKeys.Add(key); else Input.HeldKeys.Remove(key);
    }

    public static void SetAxis(string axisName, float value) => Input.Axes[axisName] = value;

    // Destroys every object but those kept with DontDestroyOnLoad.
    public static void NewScene()
    {
        GameObject.All.Where(gameObject => !gameObject.keptOnLoad).ToList().ForEach(Object.Destroy);
        GameObject.All.RemoveAll(gameObject => gameObject.destroyed);
        _touching.Clear();
    }

    internal static List<T> Live<T>() where T : Component => GameObject.All.SelectMany(gameObject => gameObject.components.OfType<T>()).Where(component => component).ToList();

    // Message methods are found however private.
    internal static void Call(MonoBehaviour behaviour, string methodName, object value = null)
    {
        MethodInfo method = Find(behaviour.GetType(), type => type.GetMethod(methodName, Members));
        method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
    }

    // The most derived type's member, private ones of base types included.
    private static T Find<T>(Type type, Func<Type, T> member) where T : MemberInfo => type == null ? null : member(type) ?? Find(type.BaseType, member);
}
