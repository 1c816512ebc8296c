// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. Plain: no rendering, no physics, no editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool _Destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null and is false as a bool, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a._Destroyed, bn = b is null || b._Destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o._Destroyed;

        public override bool Equals(object o) => o is Object other ? this == other : o == null && _Destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Returns only the name; Unity's Object.ToString also appends the type in parentheses, so
        /// log text built from it differs.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Removed at the end of the frame, then OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.DestroyLater(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Marks the root of any object's hierarchy to be kept, whereas Unity honours
            // DontDestroyOnLoad only for root objects and warns otherwise.
            if (go != null) go.transform.root.gameObject._Keep = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var go = Engine.Copy(original as GameObject ?? ((Component)original).gameObject);
            go.transform.position = position;
            go.transform.rotation = rotation;
            Engine.Awaken(go);
            return original is Component c ? go.GetComponent(c.GetType()) : go;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        internal Object CloneShallow() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _Components = new List<Component>();
        internal bool _Active = true, _Keep, _Asset;

        public int layer;

        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _Asset = Engine.BuildingAsset;
            transform = new Transform();
            Attach(transform);
            if (!_Asset) Engine.Objects.Add(this);
        }

        public GameObject gameObject => this;

        public bool activeSelf => _Active;

        public bool activeInHierarchy => !_Destroyed && _Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Deactivating only clears the flag; Unity would run OnDisable on the object's enabled
            // behaviours, which this stub never calls.
            _Active = value;
            if (value) Engine.Awaken(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _Components)
            {
                if (c is T t && !c._Destroyed) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type) => _Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._Destroyed);

        public T[] GetComponents<T>() => _Components.Where(c => !c._Destroyed).OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component
        {
            var c = Activator.CreateInstance<T>();
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain Transform.
                var old = transform;
                t._Parent = old._Parent;
                t._Children.AddRange(old._Children);
                foreach (var child in t._Children) child._Parent = t;
                if (old._Parent != null) old._Parent._Children[old._Parent._Children.IndexOf(old)] = t;
                t.localPosition = old.localPosition;
                t.rotation = old.rotation;
                _Components.Remove(old);
                transform = t;
            }
            Attach(c);
            Engine.Added(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            _Components.Add(c);
        }

        public static GameObject Find(string path) => Engine.Find(path);

        public void SendMessage(string methodName)
        {
            var found = false;
            foreach (var c in _Components.ToArray())
            {
                found |= Engine.Call(c, methodName);
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);

        internal virtual void OnCopied() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it runs no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Coroutine
    {
        internal IEnumerator Routine;
        internal MonoBehaviour Owner;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _Awoken, _Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public bool IsActive() => isActiveAndEnabled;

        internal override void OnCopied()
        {
            _Awoken = _Started = false;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _Parent;
        internal List<Transform> _Children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => _Parent;
            set => SetParent(value, true);
        }

        public Transform root => _Parent == null ? this : _Parent.root;

        /// <summary>World position: the parent's world position plus the local one.</summary>
        public Vector3 position
        {
            // Adds positions only and ignores the parent's rotation and scale, which Unity
            // applies; for example, a child at local (1,0,0) under a parent turned 90 degrees
            // still lands one unit along x.
            get => _Parent == null ? localPosition : _Parent.position + localPosition;
            set => localPosition = _Parent == null ? value : value - _Parent.position;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            _Parent?._Children.Remove(this);
            _Parent = p;
            p?._Children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// Adds the angles as Euler degrees; Unity composes quaternions in local space, so results
        /// differ when more than one axis turns.
        /// </summary>
        public void Rotate(float x, float y, float z) => rotation = Quaternion.Euler(rotation.eulerAngles + new Vector3(x, y, z));

        public int childCount => _Children.Count;

        public Transform GetChild(int index) => _Children[index];

        /// <summary>A child by name, or a path "a/b" below this one.</summary>
        public Transform FindChild(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._Children.FirstOrDefault(c => c.gameObject.name == part && !c._Destroyed);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => _Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public Vector2 offsetMin;
        public Vector2 anchoredPosition;

        public Vector2 sizeDelta
        {
            // Always the rect's size; in Unity sizeDelta equals it only when the anchors meet at
            // one point.
            get => new Vector2(rect.width, rect.height);
            set => rect = new Rect(rect.x, rect.y, value.x, value.y);
        }
    }
}

namespace UnityEngine
{
    /// <summary>A coroutine that yields this resumes on the next frame.</summary>
    public class WaitForEndOfFrame
    {
    }
}
