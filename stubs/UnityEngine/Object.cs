// Stand-in for the engine (not the engine itself): the scene objects and components that the
// scripts call, written from their callers. Engine.cs runs them a frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Only this conversion sees destruction; == is not overloaded, so a destroyed object does
        /// not equal null as it does in Unity.
        /// </summary>
        public static implicit operator bool(Object obj) { return obj != null && !obj.destroyed; }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        /// <summary>A new active scene object with its own Transform and copies of the original's
        /// other components, field values included.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name);
            copy.tag = original.tag;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component c in original.components)
                if (!(c is Transform))
                    copy.Add(c.Copy());
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Only GameObjects are accepted, and they are removed at once; Unity also takes
            // components and defers destruction to the frame's end.
            GameObject go = (GameObject)obj;
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            Engine.objects.Remove(go);
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.objects)
                if (go.activeSelf && go.GetComponent<T>() is T c) found.Add(c);
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)Add(new Transform());
            foreach (Type t in types) Add((Component)Activator.CreateInstance(t));
            Engine.objects.Add(this);
        }

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new() { return (T)Add(new T()); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public bool activeSelf { get { return active; } }
        /// <summary>
        /// Sends no OnEnable or OnDisable and stops no coroutines, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.objects)
                if (go.activeSelf && go.tag == tag) return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal Component Copy()
        {
            Component c = (Component)MemberwiseClone();
            if (c is MonoBehaviour mb) mb.started = false;
            // Arrays are the component's own, as the engine copies serialized data.
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) is Array array) f.SetValue(c, array.Clone());
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield; Engine.Frame resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(routine);
            Engine.routines.Add(c);
            c.Step();
            return c;
        }
    }

    /// <summary>Holds the world position and rotation; parent is kept as a reference only.</summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;

        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(Vector3.up, yAngle);
            Rotate(Vector3.right, xAngle);
            Rotate(Vector3.forward, zAngle);
        }
    }
}
