// Stand-in for the Unity engine's objects and player loop: only what the scripts and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent) {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.Copy(copies);
            copy.name = original.name + "(Clone)";
            foreach (Object c in copies.Values.Where(c => c is Component && !(c is Transform))) {
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType) {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        object value = f.GetValue(c);
                        if (value is Object o && copies.ContainsKey(o)) {
                            f.SetValue(c, copies[o]);
                        } else if (value is Events.UnityEvent e) {
                            f.SetValue(c, e.Copy(copies));
                        }
                    }
                }
            }
            copy.transform.SetParent(parent);
            Host.Wake(copy);
            return copy;
        }

        /// <summary>
        /// Only a GameObject can be destroyed here and no OnDestroy runs, unlike Unity, whose
        /// Destroy also takes components and calls OnDestroy; removal still waits for the frame's
        /// end, as in Unity.
        /// </summary>
        public static void Destroy(GameObject obj) {
            Host.destroyed.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Component {
            return Host.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        bool active = true;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name) {
            this.name = name;
            transform = Attach(new Transform());
            Host.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is called here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) {
            active = value;
            if (value) {
                Host.Wake(this);
            } else {
                foreach (GameObject g in Tree()) {
                    foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>()) {
                        b.coroutines.Clear();
                    }
                }
            }
        }

        public T AddComponent<T>() where T : Component, new() {
            T c = Attach(new T());
            Host.Wake(this);
            return c;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        T Attach<T>(T c) where T : Component {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal IEnumerable<GameObject> Tree() {
            yield return this;
            foreach (Transform child in transform.children.ToArray()) {
                foreach (GameObject g in child.gameObject.Tree()) {
                    yield return g;
                }
            }
        }

        internal GameObject Copy(Dictionary<Object, Object> copies) {
            var copy = new GameObject(name) { active = active, layer = layer };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components.Where(c => !(c is Transform))) {
                copies[c] = copy.Attach(c.Clone());
            }
            foreach (Transform child in transform.children) {
                child.gameObject.Copy(copies).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Clone() {
            // MemberwiseClone copies every field, private and non-serialized ones too, while
            // Unity's Instantiate copies only serialized fields.
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine(routine);
            if (c.Step()) {
                coroutines.Add(c);
            }
            return c;
        }

        internal void Call(string method) {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try {
                m?.Invoke(this, null);
            } catch (TargetInvocationException e) {
                Host.Report(e.InnerException);
            }
        }

        internal override Component Clone() {
            var c = (MonoBehaviour)base.Clone();
            c.awoken = c.started = false;
            c.coroutines = new List<Coroutine>();
            return c;
        }
    }

    public class Coroutine {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        int yieldedIn;

        internal Coroutine(IEnumerator routine) {
            stack.Push(routine);
        }

        internal bool Ready => Host.frameCount > yieldedIn && Host.time >= resumeAt;

        internal bool Step() {
            try {
                while (stack.Count > 0) {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext()) {
                        stack.Pop();
                    } else if (top.Current is IEnumerator nested) {
                        stack.Push(nested);
                    } else {
                        yieldedIn = Host.frameCount;
                        // Anything yielded other than an enumerator or WaitForSeconds, a Coroutine
                        // or AsyncOperation included, waits one frame here, while Unity waits
                        // until it finishes.
                        resumeAt = top.Current is WaitForSeconds w ? Host.time + w.seconds : 0;
                        return true;
                    }
                }
            } catch (Exception e) {
                Host.Report(e);
            }
            return false;
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public N.Quaternion localRotation = N.Quaternion.Identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        const float Deg2Rad = MathF.PI / 180;

        public int childCount => children.Count;
        public Vector3 localEulerAngles {
            // Set-only here; Unity's localEulerAngles can also be read.
            set { localRotation = N.Quaternion.CreateFromYawPitchRoll(value.y * Deg2Rad, value.x * Deg2Rad, value.z * Deg2Rad); }
        }
        public Vector3 position => parent == null ? localPosition : parent.TransformPoint(localPosition);
        N.Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 right => N.Vector3.Transform(N.Vector3.UnitX, rotation);
        public Vector3 up => N.Vector3.Transform(N.Vector3.UnitY, rotation);

        public Transform GetChild(int index) {
            return children[index];
        }

        /// <summary>
        /// Local position, rotation and scale are kept, so the world pose can change, unlike
        /// Unity's SetParent, which keeps the world pose by default.
        /// </summary>
        public void SetParent(Transform newParent) {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            N.Quaternion turn = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * Deg2Rad);
            N.Vector3 moved = (N.Vector3)point + N.Vector3.Transform(position - point, turn);
            localRotation = N.Quaternion.Inverse(parent == null ? N.Quaternion.Identity : parent.rotation) * turn * rotation;
            localPosition = parent == null ? moved : parent.InverseTransformPoint(moved);
        }

        N.Vector3 TransformPoint(N.Vector3 point) {
            N.Vector3 local = (N.Vector3)localPosition + N.Vector3.Transform(localScale * point, localRotation);
            return parent == null ? local : parent.TransformPoint(local);
        }

        N.Vector3 InverseTransformPoint(N.Vector3 point) {
            N.Vector3 local = (parent == null ? point : parent.InverseTransformPoint(point)) - (N.Vector3)localPosition;
            return N.Vector3.Transform(local, N.Quaternion.Inverse(localRotation)) / localScale;
        }
    }

    // The player: the host (example/, tests) registers scenes, sets the data folder, feeds Input and steps frames.
    public static class Host {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string dataPath = ".";
        public static Action<string> log = Console.WriteLine;
        public static bool quit;
        public const float deltaTime = 1 / 30f;
        internal static float time;
        internal static int frameCount;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static string sceneToLoad;
        static bool building;

        public static IEnumerable<GameObject> roots => objects.Where(o => o.transform.parent == null).ToArray();

        public static void Frame() {
            frameCount++;
            time += deltaTime;
            MonoBehaviour[] behaviours = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
            // Start and Update alternate per behaviour, so an earlier behaviour's Update can run
            // before a later one's Start in the same frame, whereas Unity calls all pending Start
            // methods first.
            foreach (MonoBehaviour b in behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy)) {
                if (!b.started) {
                    b.started = true;
                    b.Call("Start");
                }
                if (b.enabled && b.gameObject.activeInHierarchy) {
                    b.Call("Update");
                }
            }
            foreach (MonoBehaviour b in behaviours) {
                foreach (Coroutine c in b.coroutines.ToArray()) {
                    if (b.coroutines.Contains(c) && c.Ready && !c.Step()) {
                        b.coroutines.Remove(c);
                    }
                }
            }
            Input.EndFrame();
            foreach (GameObject o in destroyed) {
                o.transform.SetParent(null);
                RemoveFromScene(o);
            }
            destroyed.Clear();
            if (sceneToLoad != null) {
                LoadScene();
            }
        }

        public static void RemoveFromScene(GameObject o) {
            foreach (GameObject g in o.Tree()) {
                objects.Remove(g);
                g.inScene = false;
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>()) {
                    b.coroutines.Clear();
                }
            }
        }

        static void LoadScene() {
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject o in objects.ToArray()) {
                RemoveFromScene(o);
            }
            if (!scenes.ContainsKey(name)) {
                Report(new ArgumentException("Scene '" + name + "' is not in the build"));
                return;
            }
            building = true;
            scenes[name]();
            building = false;
            foreach (GameObject o in objects.ToArray()) {
                Wake(o);
            }
        }

        internal static void Wake(GameObject o) {
            if (building) {
                return;
            }
            foreach (GameObject g in o.Tree().Where(g => g.inScene && g.activeInHierarchy)) {
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToArray()) {
                    b.awoken = true;
                    b.Call("Awake");
                }
            }
        }

        internal static void Report(Exception e) {
            log(e.GetType().Name + ": " + e.Message);
        }
    }
}
