/*
 * Stand-in for the Unity engine (UnityEngine), which no registry serves. It holds only what the
 * plug-in, the game's stand-ins and the example call: objects that count as null once destroyed,
 * game objects with components (AddComponent runs Awake), copies made by Instantiate, coroutines,
 * vectors, materials and shaders, and EngineLoop, the fixed-step frame loop that the host steps.
 * Nothing is rendered and there is no physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; == treats a destroyed object as null, as Unity does.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies a game object with its components, keeps its active state and places the copy at position.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject;
            GameObject copy = new GameObject(source.name);
            copy.transform.position = position;
            copy.SetActive(source.activeSelf);
            foreach (Component component in source.m_components)
            {
                copy.m_components.Add(component.CloneFor(copy));
            }
            return copy as T;
        }

        /// <summary>
        /// Destroys at once: OnDestroy runs, and from then on the object counts as null and gets no
        /// updates or coroutines; a game object takes its components with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.m_components.ToArray())
                {
                    Destroy(component);
                }
                EngineLoop.Objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                component.Send("OnDestroy");
                component.gameObject.m_components.Remove(component);
            }
            obj.m_destroyed = true;
        }

        /// <summary>
        /// The first component of type T on an active object, or null.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in EngineLoop.Objects)
            {
                T found = gameObject.activeSelf ? gameObject.GetComponent<T>() : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            EngineLoop.Objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Adds a component and runs its Awake, if it has one.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            component.Send("Awake");
            return component;
        }

        /// <summary>
        /// The first component that is a T, subclasses included, or null.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Calls this component's message method (Awake, Update, OnDestroy) where it has one.
        /// </summary>
        internal void Send(string message)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            GetType().GetMethod(message, flags, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }

        /// <summary>
        /// The copy that Instantiate gives the new object: the same field values, as Unity copies them.
        /// </summary>
        internal virtual Component CloneFor(GameObject owner)
        {
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeSelf;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the routine to its first yield now; EngineLoop resumes it once a frame after that.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            EngineLoop.Resume(this, routine);
        }
    }

    /// <summary>
    /// The frame loop that the host steps; every frame lasts DeltaTime seconds.
    /// </summary>
    public static class EngineLoop
    {
        public const float DeltaTime = 1f / 60f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static List<(MonoBehaviour owner, IEnumerator routine)> m_coroutines = new List<(MonoBehaviour, IEnumerator)>();

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner != null && routine.MoveNext())
            {
                m_coroutines.Add((owner, routine));
            }
        }

        /// <summary>
        /// Runs frames: each one updates every live, active object, then resumes the waiting coroutines.
        /// </summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                foreach (GameObject gameObject in Objects.ToArray())
                {
                    foreach (Component component in gameObject.m_components.ToArray())
                    {
                        if (gameObject.activeSelf && component != null)
                        {
                            component.Send("Update");
                        }
                    }
                }
                var waiting = m_coroutines;
                m_coroutines = new List<(MonoBehaviour, IEnumerator)>();
                foreach (var (owner, routine) in waiting)
                {
                    Resume(owner, routine);
                }
            }
        }

        /// <summary>
        /// Destroys every object and drops every coroutine, so that a new run starts clean.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in Objects.ToArray())
            {
                Object.Destroy(gameObject);
            }
            m_coroutines.Clear();
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        /// <summary>
        /// Length 1 in the same direction; the zero vector stays zero.
        /// </summary>
        public Vector2 normalized => magnitude > 0f ? this * (1f / magnitude) : new Vector2(0f, 0f);

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();
    }

    public class Shader : Object
    {
    }

    /// <summary>
    /// Keeps its shader and the float properties set on it.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader;

        public void SetFloat(string propertyName, float value)
        {
            m_floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            m_floats.TryGetValue(propertyName, out float value);
            return value;
        }
    }

    public class MeshRenderer : Component
    {
        public Material[] sharedMaterials;
    }
}
