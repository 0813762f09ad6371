// Stand-in for the Unity engine, written for this project: objects, components and the transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        internal virtual bool IsDead { get { return destroyed; } }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDead, bNull = b is null || b.IsDead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Host.Clone(original, parent, true, position);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            return Host.Clone(original, parent, false, Vector3.zero);
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) { Host.Destroy(obj); }

        public static T FindObjectOfType<T>()
        {
            foreach (Component c in Host.components)
                if (c is T t && c.gameObject.activeInHierarchy) return t;
            return default;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool doomed;
        private readonly Transform ownTransform;

        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get { return ownTransform; } }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            Host.Attach(this, ownTransform);
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy) Host.Activate(this);
            if (was && !activeInHierarchy) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)Host.Add(this, typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        // Self included, active objects only.
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool IsDead { get { return destroyed || gameObject.destroyed; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) Host.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>
        /// This returns nothing here, while Unity's StartCoroutine returns a Coroutine.
        /// </summary>
        public void StartCoroutine(System.Collections.IEnumerator routine) { Host.StartCoroutine(this, routine); }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>
        /// This is internal here, while Unity's lossyScale is public.
        /// </summary>
        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                if (parentTransform is null) return s;
                Vector3 p = parentTransform.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        // World position, from the parents' positions and scales.
        public Vector3 position
        {
            // Parents' rotations are not applied, since transforms here have no rotation, unlike
            // Unity.
            get
            {
                if (parentTransform is null) return localPosition;
                Vector3 o = parentTransform.position, s = parentTransform.lossyScale, l = localPosition;
                return new Vector3(o.x + l.x * s.x, o.y + l.y * s.y, o.z + l.z * s.z);
            }
            set
            {
                if (parentTransform is null) { localPosition = value; return; }
                Vector3 o = parentTransform.position, s = parentTransform.lossyScale;
                localPosition = new Vector3((value.x - o.x) / s.x, (value.y - o.y) / s.y, (value.z - o.z) / s.z);
            }
        }

        // (host) Keeps the local position.
        public void SetParent(Transform newParent)
        {
            // Unity's one-argument SetParent keeps the world position instead, changing the local
            // position to match.
            if (!(parentTransform is null)) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (!(newParent is null)) newParent.children.Add(this);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(Vector3 translation) { position = position + translation; }
    }
}
