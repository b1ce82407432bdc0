// Stand-in for the Unity engine, the host that runs the game's scripts: only the members that
// src/ and the example call, and the frame loop that Unity runs (Engine). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }

    public enum KeyCode { D, M }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static int Clamp(int value, int min, int max) => (int)Clamp((float)value, min, max);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Every frame here lasts the same 0.02 s and FixedUpdate runs exactly once per frame,
        /// unlike Unity, where frame length varies and FixedUpdate may run zero or several times in
        /// a frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime * timeScale;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float fixedUnscaledDeltaTime => Engine.FrameTime;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Degrees about z, then x, then y, as Unity turns them.
        public static Quaternion Euler(float x, float y, float z) => About(new Vector3(0, 1, 0), y) * About(new Vector3(1, 0, 0), x) * About(new Vector3(0, 0, 1), z);

        static Quaternion About(Vector3 axis, float degrees)
        {
            double half = degrees * Math.PI / 360;
            var s = axis * (float)Math.Sin(half);
            return new Quaternion(s.x, s.y, s.z, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Unlike Unity, no Awake or OnEnable reaches the copy's scripts here, and each component
        /// is a shallow member copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static void Destroy(GameObject obj, float t) => Engine.destroys.Add((obj, Time.time + t));
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal bool destroyed;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IEnumerable<MonoBehaviour> Scripts => components.OfType<MonoBehaviour>();

        /// <summary>
        /// Hiding an object sends no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            if (destroyed)
                throw new InvalidOperationException(name + " has been destroyed");
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
                Engine.Wake(this);
        }

        /// <summary>
        /// Adding a script sends it no Awake here, unlike Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            // A RectTransform takes the place of the Transform.
            if (component is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Calls the method of that name on each script, private ones too, as Unity does.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var script in Scripts.ToList())
                Engine.Send(script, methodName, value);
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.components.Clear();
            foreach (var component in components)
            {
                var clone = (Component)component.MemberwiseCopy();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = parent;
            parent?.children.Add(copy.transform);
            foreach (var child in transform.children)
                child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal object MemberwiseCopy() => MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                var world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        /// <summary>
        /// World position is the sum of the parents' positions and ignores their rotation and
        /// scale, unlike Unity; rotation is not combined with the parent's either.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        // Moves along the transform's own axes.
        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public static void print(object message) => Console.WriteLine(message);

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Step(new Engine.Routine { owner = this, steps = routine });
        }

        public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType().GetMethod(methodName, Engine.Flags).Invoke(this, null));
    }

    public class WaitForFixedUpdate { }

    /// <summary>
    /// No gravity, mass or collisions here: velocity changes only through AddForce or by being set,
    /// while Unity's Rigidbody falls under gravity by default.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        public void AddForce(float x, float y, float z) => velocity += new Vector3(x, y, z) * Time.deltaTime;
    }

    /// <summary>
    /// Nothing detects contacts here; collisions and triggers reach scripts only through
    /// SendMessage.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider { }

    public class ParticleSystem : Component
    {
        public void Play() => Console.WriteLine(gameObject.name + " play");
    }

    public class Camera : Component
    {
        public float orthographicSize;
        /// <summary>
        /// Settable here, while in Unity these come from the screen and are read-only.
        /// </summary>
        public int pixelWidth, pixelHeight;

        public static Camera main => Engine.Objects.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();

        // An orthographic view: screen pixels span the size around the camera, z is the depth.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfWidth = orthographicSize * pixelWidth / pixelHeight;
            var local = new Vector3((position.x / pixelWidth * 2 - 1) * halfWidth, (position.y / pixelHeight * 2 - 1) * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
    }

    // Kept in a file in the working directory, so progress survives a restart of the program.
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static readonly Dictionary<string, int> values = File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => values.TryGetValue(key, out int value) ? value : 0;

        /// <summary>
        /// Each change is written to the file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            values[key] = value;
            Save();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        static void Save() => File.WriteAllLines(FileName, values.Select(pair => pair.Key + "=" + pair.Value));
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.HeldKeys.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// A settable field here so that commands can switch the network; in Unity it is read-only.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    // Unity's part: the scene's objects, the messages to scripts, and one frame of the loop.
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        public static readonly List<GameObject> Objects = new List<GameObject>();
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<(GameObject obj, float time)> destroys = new List<(GameObject, float)>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;
        static bool building;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
        }

        // The program starts: its clock starts at zero and the scene loads.
        public static void Launch(string sceneName)
        {
            Time.time = Time.unscaledTime = 0;
            SceneManagement.SceneManager.LoadScene(sceneName);
        }

        internal static void Load(Action build)
        {
            foreach (var obj in Objects.ToList())
                if (!obj.destroyed)
                    Destroy(obj);
            routines.Clear();
            destroys.Clear();
            building = true;
            build();
            building = false;
            foreach (var obj in Objects.ToList())
                if (obj.transform.parent == null)
                    Wake(obj);
        }

        public static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameTime;
            var live = Objects.Where(o => o.activeInHierarchy).ToList();
            var scripts = live.SelectMany(o => o.Scripts).ToList();
            foreach (var script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Send(script, "Start");
            }
            SendAll(scripts, "FixedUpdate");
            foreach (var body in live.Select(o => o.GetComponent<Rigidbody>()).Where(b => b != null && !b.isKinematic))
                body.transform.position += body.velocity * Time.deltaTime;
            Resume(true);
            SendAll(scripts, "Update");
            Resume(false);
            SendAll(scripts, "LateUpdate");
            foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(due);
                Destroy(due.obj);
            }
        }

        internal static void Wake(GameObject obj)
        {
            if (building || !obj.activeInHierarchy)
                return;
            foreach (var script in obj.Scripts.ToList())
            {
                if (!script.awoken)
                {
                    script.awoken = true;
                    Send(script, "Awake");
                }
                Send(script, "OnEnable");
            }
            foreach (var child in obj.transform.children.ToList())
                Wake(child.gameObject);
        }

        static void Destroy(GameObject obj)
        {
            obj.destroyed = true;
            Objects.Remove(obj);
            foreach (var script in obj.Scripts.Where(s => s.awoken))
                Send(script, "OnDestroy");
            foreach (var child in obj.transform.children)
                Destroy(child.gameObject);
        }

        static void SendAll(List<MonoBehaviour> scripts, string methodName)
        {
            foreach (var script in scripts)
                if (script.gameObject.activeInHierarchy)
                    Send(script, methodName);
        }

        // An exception in a script is printed and the loop goes on, as in Unity.
        internal static void Send(MonoBehaviour script, string methodName, object value = null)
        {
            var method = script.GetType().GetMethod(methodName, Flags);
            if (method == null)
                return;
            try
            {
                method.Invoke(script, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        internal static void Step(Routine routine)
        {
            routines.Remove(routine);
            routine.frame = frameCount;
            try
            {
                if (!routine.steps.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            routines.Add(routine);
        }

        // A coroutine waits a frame (yield null) or for the next fixed step (WaitForFixedUpdate),
        // and stops with its object.
        static void Resume(bool fixedStep)
        {
            foreach (var routine in routines.ToList())
            {
                if (!routine.owner.gameObject.activeInHierarchy)
                    routines.Remove(routine);
                else if (routine.frame < frameCount && (routine.steps.Current is WaitForFixedUpdate) == fixedStep)
                    Step(routine);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host registers a builder for each scene, since engine scenes are not written.
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();

        /// <summary>
        /// Loads at once inside the call, while Unity finishes a LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.Load(Builders[sceneName]);
    }
}
