// Stand-in for the engine (UnityEngine): objects, the transform hierarchy, components,
// coroutines and a frame loop that the host's part drives with MonoBehaviour.RunFrame().
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        private string ownName;

        public virtual string name { get => ownName; set => ownName = value; }

        public int GetInstanceID() => id;

        /// <summary>
        /// Only a null reference is false in this stub; Unity also gives false for a destroyed
        /// object.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) => this.tag == tag;

        // Makes the component here, then calls its Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // Start and OnEnable are never called in this stub, though Unity calls both.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        internal T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// includeInactive is ignored here; Unity skips inactive objects unless it is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (GetComponent<T>() is T own) found.Add(own);
            foreach (Transform child in transform) found.AddRange(child.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// A plain value that does not follow the parent, unlike Unity's world-space position.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public bool IsChildOf(Transform t)
        {
            for (var p = this; p != null; p = p.parent)
                if (p == t) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        private static List<IEnumerator> nextFrame = new List<IEnumerator>();
        private static List<IEnumerator> endOfFrame = new List<IEnumerator>();

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Resume(routine);
            return new Coroutine();
        }

        // One frame: time moves on, routines waiting for this frame resume, then those waiting for its end.
        public static void RunFrame()
        {
            // Every frame is a fixed 1/60 second here, while Unity's frame time varies.
            Time.time += 1f / 60f;
            ResumeAll(ref nextFrame);
            ResumeAll(ref endOfFrame);
        }

        private static void ResumeAll(ref List<IEnumerator> waiting)
        {
            var now = waiting;
            waiting = new List<IEnumerator>();
            foreach (var routine in now) Resume(routine);
        }

        private static void Resume(IEnumerator routine)
        {
            // Any yielded value other than WaitForEndOfFrame resumes on the next frame here; Unity
            // would wait out a WaitForSeconds.
            if (routine.MoveNext()) (routine.Current is WaitForEndOfFrame ? endOfFrame : nextFrame).Add(routine);
        }
    }

    public class Coroutine { }

    public class WaitForEndOfFrame { }

    public class CharacterJoint : Component { }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }
}
