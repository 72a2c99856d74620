using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts from an empty scene on the stand-in host, with no saved prefs.
public abstract class HostTest
{
    protected HostTest()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(12345);
    }

    // What the scene asset would hold: an inactive object gets its components and field values,
    // then wakes up (Awake, OnEnable) as a loaded scene does.
    protected static T Spawn<T>(string name, Action<T> setup = null, params Type[] extra) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in extra) go.AddComponent(t);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    protected static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);
    protected static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

    static FieldInfo Field(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }
}
