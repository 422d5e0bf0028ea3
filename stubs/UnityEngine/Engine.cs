// Stand-in for the Unity engine: a plain replacement with only the members that the game's
// scripts, its start (example/) and its tests call. The start sets the time, input and screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class HideInInspectorAttribute : Attribute { }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class MonoBehaviour : Component { }

    public class GameObject
    {
        public string name;
        public Transform transform;
        readonly List<Component> _components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get { return _active; } }
        public void SetActive(bool value) { _active = value; }
        public T GetComponent<T>() { return _components.OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            return component;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field: a parent's moves leave its children in place, unlike Unity, where a
        /// child's world position follows its parent.
        /// </summary>
        public Vector3 position;
        Vector3 _rotation;
        Transform _parent;
        readonly List<Transform> _children = new List<Transform>();

        public void Rotate(Vector3 eulers) { _rotation = _rotation + eulers; }

        public void SetParent(Transform parent)
        {
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
        }

        // Later siblings are drawn over earlier ones.
        public void SetAsLastSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta || distance == 0 ? target : Lerp(current, target, maxDistanceDelta / distance);
        }

        /// <summary>
        /// Prints only x and y in default float form, unlike Unity, whose Vector3 also prints z,
        /// with fixed decimals.
        /// </summary>
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    /// <summary>
    /// Has no alpha and prints as (r, g, b), unlike Unity's Color, which carries a and prints as
    /// RGBA with four fixed-decimal values.
    /// </summary>
    public struct Color
    {
        public float r, g, b;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
        public override string ToString() { return "(" + r + ", " + g + ", " + b + ")"; }
    }

    public class Camera : Component
    {
        public static Camera main;
        public Color backgroundColor;
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0f, 1f); }
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) { return _random.Next(minInclusive, maxExclusive); }
    }

    public static class Time
    {
        public static float time, deltaTime, unscaledDeltaTime;
    }

    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public Vector3 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Vector3 mousePosition;
        public static bool mouseDown, mouseHeld, mouseUp;
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
    }

    public static class Screen
    {
        public static int height;
    }

    public static class Application
    {
        public static bool isMobilePlatform;
        public static int targetFrameRate;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    // Kept in playerprefs.txt in the working directory, one "key=value" a line.
    public static class PlayerPrefs
    {
        const string file = "playerprefs.txt";
        static Dictionary<string, int> _values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, int>();
                    if (File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            string[] parts = line.Split('=');
                            _values[parts[0]] = int.Parse(parts[1]);
                        }
                    }
                }
                return _values;
            }
        }

        public static int GetInt(string key) { return Values.TryGetValue(key, out int value) ? value : 0; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// Values reach the file only here, while Unity also writes them when the application
        /// quits.
        /// </summary>
        public static void Save() { File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value)); }
    }

    public class AudioSource : Component
    {
        public bool isPlaying;
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where it turns false once the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Component
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { _bools[name] = value; }
        public bool GetBool(string name) { return _bools.TryGetValue(name, out bool value) && value; }
    }

    public class Sprite
    {
        public string name;
    }
}
