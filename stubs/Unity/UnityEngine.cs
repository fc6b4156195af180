// Stand-in for the Unity engine (UnityEngine): objects, components and the hierarchy with the rules the
// project's scripts rely on. Positions are plain offsets from the parent (no rotation or scale applied).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only a null reference is false here. Unity also treats a destroyed object as false and
        /// overloads == the same way, which this stub does not.
        /// </summary>
        public static implicit operator bool(Object o) => !(o is null);

        public override string ToString() => name;

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var copy = CloneTree(original, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    Serializer.CopyFields(source, (Component)pair.Value, map);
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Skip(1))
            {
                map[component] = copy.AttachComponent(component.GetType());
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = (Transform)AttachComponent(typeof(Transform));
            Engine.Roots.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public IReadOnlyList<Component> Components => components;

        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (!value)
            {
                Engine.StopCoroutinesOfInactive();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type1) == null)
                {
                    AddComponent(require.m_Type1);
                }
            }
            var component = AttachComponent(type);
            Serializer.FillDefaults(component, 0);
            return component;
        }

        internal Component AttachComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>
        /// The name is matched whole, so a name containing '/' finds nothing here, whereas Unity's
        /// Find walks such a name as a hierarchy path.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// The local position is kept, so the world position follows the new parent, unlike Unity,
        /// whose one-argument SetParent keeps the world position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (_parent != null)
            {
                _parent.children.Remove(this);
            }
            else
            {
                Engine.Roots.Remove(gameObject);
            }
            _parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                Engine.Roots.Add(gameObject);
            }
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current?.children.FirstOrDefault(c => c.name == part);
            }
            return current;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.StartCoroutine(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.stopped = true;
            }
        }

        // Unity stops by name only the coroutines started by name; the scripts start none that way.
        public void StopCoroutine(string methodName)
        {
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly System.Collections.IEnumerator routine;
        internal double resumeAt;
        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Collider : Behaviour
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class Renderer : Behaviour
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// This class derives from Component and has rect as a settable field, whereas Unity's
    /// RectTransform derives from Transform and exposes rect as a read-only property.
    /// </summary>
    public class RectTransform : Component
    {
        public Rect rect;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Nothing is played; only the clip's name is printed.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Engine.Print("[audio] " + (clip ? clip.name : "(no clip)"));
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

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", x, y, z);
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime => Engine.FrameStep;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("[log] " + message);
        public static void LogError(object message) => Engine.Print("[error] " + message);
    }

    public static class Application
    {
        /// <summary>
        /// This is a fixed relative path, whereas Unity gives a read-only, platform-dependent path.
        /// </summary>
        public static string streamingAssetsPath = "Assets/StreamingAssets";

        /// <summary>
        /// Unity closes the running player; here a flag is set and a line is printed.
        /// </summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
            Engine.Print("[app] quit");
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type1;
        /// <summary>
        /// Only one required type is taken here; Unity's attribute also accepts two or three.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type1 = requiredComponent;
    }

    // Unity's serializer: a serialized field of a List or of a [Serializable] class is never null, and a
    // copy made by Instantiate has its own serialized data, pointing at its own objects.
    internal static class Serializer
    {
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields pass this test and are filled here, whereas Unity does not
                    // serialize readonly fields.
                    if ((field.Attributes & FieldAttributes.NotSerialized) == 0 && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        yield return field;
                    }
                }
            }
        }

        static bool IsSerializableClass(Type type) =>
            type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && (type.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Delegate).IsAssignableFrom(type) && !type.IsArray;

        internal static void FillDefaults(object target, int depth)
        {
            // Fields of objects nested more than seven levels below the component stay null here,
            // whereas Unity's serializer stops at a depth of 10.
            if (depth > 7)
            {
                return;
            }
            foreach (var field in SerializedFields(target.GetType()))
            {
                var type = field.FieldType;
                if (field.GetValue(target) != null)
                {
                    continue;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (IsSerializableClass(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    var value = Activator.CreateInstance(type);
                    FillDefaults(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Every instance field is copied, including private and non-serialized ones, and delegates
        /// become null. Unity's Instantiate copies only serialized fields and leaves the rest to
        /// the new object's initializers.
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var t = source.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Type)
            {
                return value;
            }
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
            }
            if (value is Delegate)
            {
                return null;
            }
            if (value is System.Collections.IList list)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    if (!(item is Delegate))
                    {
                        copy.Add(CopyValue(item, map));
                    }
                }
                return copy;
            }
            var clone = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
