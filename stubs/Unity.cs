// Stand-in for Unity's UnityEngine assembly: only the members that the plug-in and the other stand-ins call.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only a null reference tests false here, while in Unity a destroyed object tests false too.
    /// </summary>
    public class Object
    {
        public string name { get; set; }

        // As in Unity, a missing object tests false.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        public readonly List<GameObject> Children = new List<GameObject>();

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { name = name };
            _components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component
            => GetComponent<T>() ?? Children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        // Seconds since the host started.
        public static float time => (float)Clock.Elapsed.TotalSeconds;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Sprite : Object
    {
    }
}
