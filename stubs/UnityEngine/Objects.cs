// Stand-in for UnityEngine's object model (host: the Unity engine is not rebuilt). Object keeps a
// registry of live objects for FindObjectsByType; a destroyed object compares equal to null, as in
// Unity. Destroy acts at once. MonoBehaviour messages (Awake, Start, Update, OnGUI, OnDestroy) are
// found by name, as Unity does; EngineLoop runs the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        static int _nextId;
        readonly int _id = --_nextId;
        bool _destroyed;

        public Object() => Live.Add(this);

        public string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }
        internal bool keptAcrossScenes;

        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) =>
            IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;
        public override int GetHashCode() => _id;

        /// <summary>
        /// sortMode is ignored, so results come in creation order from the live list, whereas Unity
        /// sorts by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Live.OfType<T>().ToArray();

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        /// <summary>Marks the root object so that EngineLoop.LoadScene keeps it.</summary>
        public static void DontDestroyOnLoad(Object target) => target.keptAcrossScenes = true;

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        /// <summary>Nothing the stand-in runs deactivates an object.</summary>
        public bool activeInHierarchy => true;

        /// <summary>
        /// Only Awake is sent, whereas Unity also calls OnEnable on an added behaviour whose object
        /// is active.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.SendMessage("Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        internal override void DestroyNow()
        {
            transform.SetParent(null, false);
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (var c in components.ToArray()) c.DestroyNow();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null) { localPosition = value; return; }
                var local = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                var s = parent.lossyScale;
                localPosition = new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>
        /// When worldPositionStays is true, only world position and rotation are restored and
        /// localScale is left unchanged, whereas Unity also keeps the world scale.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        public void LookAt(Vector3 worldPosition) =>
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void SendMessage(string methodName)
        {
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(this, null);
                return;
            }
        }

        internal override void DestroyNow()
        {
            SendMessage("OnDestroy");
            base.DestroyNow();
        }
    }

    public sealed class Camera : Component
    {
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first live camera tagged MainCamera.</summary>
        public static Camera main =>
            FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.tag == "MainCamera");

        /// <summary>Viewport x and y run 0 to 1 across the view; z is the distance along the view.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = targetTexture != null
                ? (float)targetTexture.width / targetTexture.height
                : (float)Screen.width / Screen.height;
            float halfH = local.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector3(0.5f + 0.5f * local.x / (halfH * aspect), 0.5f + 0.5f * local.y / halfH, local.z);
        }
    }
}
