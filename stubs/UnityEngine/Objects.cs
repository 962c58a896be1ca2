// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform,
// RectTransform, Behaviour and MonoBehaviour. Engine scenes and prefabs are not written: finding a
// path that does not exist makes it as blank objects (the scene's blank placeholder), Find also
// reaches inactive objects, and GetComponent adds a blank component when the object lacks it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        /// <summary>
        /// Like the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        /// <summary>
        /// Copies a GameObject with its children and components into the scene, as a root.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            return original.Clone(null);
        }

        /// <summary>
        /// Destroys the object at the end of the current frame, as the engine does.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineHost.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) EngineHost.DestroyNow(obj);
        }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();
        bool _activeSelf = true;
        internal bool isAsset;

        /// <summary>
        /// A new object is a root of the scene, like the engine's.
        /// </summary>
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            _components.Add(new RectTransform { gameObjectRef = this });
            if (!asset) EngineHost.AddRoot(this);
        }

        public Transform transform { get { return (Transform)_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || destroyed) return false;
                Transform parent = transform.parent;
                return parent == null ? EngineHost.IsRoot(this) : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            EngineHost.ActivationChanged(this, wasActive);
        }

        internal IEnumerable<Component> components { get { return _components; } }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        /// <summary>
        /// The object's component of this type, if it has one; nothing is added.
        /// </summary>
        public bool TryGetComponent<T>(out T component)
        {
            foreach (Component c in _components)
            {
                if (c is T)
                {
                    component = (T)(object)c;
                    return true;
                }
            }
            component = default(T);
            return false;
        }

        /// <summary>
        /// Gives the object's component of this type; the scene would hold it, so a blank one is
        /// added when it is absent (a blank renderer is a sprite renderer).
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            if (type == typeof(Renderer)) type = typeof(SpriteRenderer);
            return AddComponent(type);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectRef = this;
            _components.Add(c);
            EngineHost.ComponentAdded(c);
        }

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
        }

        /// <summary>
        /// Finds by name anywhere in the scene, or by path ("a/b" from any object named a, "/a/b"
        /// from the root a), inactive objects included. What is not there is made as blank
        /// objects, the placeholders of the scene that the engine would have loaded.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineHost.FindOrCreate(name);
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name, true);
            copy._activeSelf = _activeSelf;
            Transform src = transform;
            Transform dst = copy.transform;
            dst.CopyFrom(src);
            foreach (Component c in _components)
            {
                if (c is Transform) continue;
                Component cc = c.CloneComponent();
                cc.gameObjectRef = copy;
                copy._components.Add(cc);
            }
            foreach (Transform child in src.Children())
            {
                child.gameObject.Clone(dst);
            }
            if (parent != null)
            {
                dst.AttachTo(parent);
            }
            else
            {
                copy.isAsset = false;
                EngineHost.AddRoot(copy);
                EngineHost.Adopted(copy);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef.transform; } }

        public override string name
        {
            get { return gameObjectRef != null ? gameObjectRef.name : base.name; }
            set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; }
        }

        public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }

        internal virtual Component CloneComponent()
        {
            Component c = (Component)MemberwiseClone();
            c.destroyed = false;
            return c;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineHost.EnabledChanged(this);
            }
        }
    }

    /// <summary>
    /// Awake when it is added to an active object (or when its object first becomes active),
    /// OnEnable/OnDisable as it is switched, Start before its first Update, Update once a frame,
    /// OnApplicationPause/Focus/Quit when the host calls them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        internal override Component CloneComponent()
        {
            MonoBehaviour c = (MonoBehaviour)base.CloneComponent();
            c.awoken = false;
            c.started = false;
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        readonly List<Transform> _children = new List<Transform>();
        Vector3 _localPosition = Vector3.zero;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// World position: the parent's position plus the local one (the stand-in neither rotates
        /// nor scales positions).
        /// </summary>
        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.position + _localPosition; }
            set { _localPosition = _parent == null ? value : value - _parent.position; }
        }

        /// <summary>
        /// Kept as it is set: nothing is drawn.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent { get { return _parent; } }

        public int childCount { get { return _children.Count; } }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position;
            Detach();
            if (parent == null)
            {
                gameObject.isAsset = false;
                EngineHost.AddRoot(gameObject);
            }
            else
            {
                AttachTo(parent);
            }
            if (worldPositionStays) position = world;
            EngineHost.ActivationChanged(gameObject, wasActive);
        }

        internal void AttachTo(Transform parent)
        {
            _parent = parent;
            parent._children.Add(this);
            if (!parent.gameObject.isAsset) MarkInScene(this);
        }

        static void MarkInScene(Transform t)
        {
            t.gameObject.isAsset = false;
            foreach (Transform c in t._children) MarkInScene(c);
        }

        internal void Detach()
        {
            if (_parent != null)
            {
                _parent._children.Remove(this);
                _parent = null;
            }
            else
            {
                EngineHost.RemoveRoot(gameObject);
            }
        }

        internal List<Transform> Children() { return new List<Transform>(_children); }

        /// <summary>
        /// The child at index; past the last child, blank children are made up to it.
        /// </summary>
        public Transform GetChild(int index)
        {
            while (_children.Count <= index)
            {
                GameObject blank = new GameObject("Child" + _children.Count, true);
                blank.transform.AttachTo(this);
            }
            return _children[index];
        }

        /// <summary>
        /// Finds a descendant by relative path ("a/b"), inactive ones included; what is not there
        /// is made as blank objects.
        /// </summary>
        public Transform Find(string path)
        {
            return EngineHost.FindOrCreateUnder(this, path);
        }

        [Obsolete("Use Find")]
        public Transform FindChild(string path) { return Find(path); }

        /// <summary>
        /// Finds an existing descendant by relative path without making anything; "name[n]" is
        /// the n-th child of that name (the host's way to tell like-named children apart).
        /// </summary>
        internal Transform FindExisting(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                string name = part;
                int n;
                int bracket = part.LastIndexOf('[');
                if (bracket > 0 && part.EndsWith("]") && int.TryParse(part.Substring(bracket + 1, part.Length - bracket - 2), out n)) name = part.Substring(0, bracket);
                else n = 1;
                Transform next = null;
                foreach (Transform c in t._children)
                {
                    if (c.name == name && !c.destroyed && --n == 0) { next = c; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }

        internal virtual void CopyFrom(Transform other)
        {
            _localPosition = other._localPosition;
            localScale = other.localScale;
            rotation = other.rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// The stand-in has no canvas layout: the anchored position is the local position.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return localPosition; }
            set { localPosition = value; }
        }

        public Rect rect
        {
            get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            RectTransform r = other as RectTransform;
            if (r == null) return;
            sizeDelta = r.sizeDelta;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}
