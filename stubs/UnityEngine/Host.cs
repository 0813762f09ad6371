// Stand-in for the Unity engine, written for this project: the player loop (lifecycle messages, fixed steps,
// coroutines, cloning, destruction at the end of the frame) with the host's entries Frame and Clear, and Time,
// Application, Debug, Gizmos, the attributes and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<Component> components = new List<Component>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int frameCount, stepCount;
        private static double frameTime, fixedTime, realTime;

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public int frame, step;
            public double until;
        }

        // (host) Runs one frame of 1/60 s: fixed steps of scaled time, then Update, coroutines, destruction.
        public static void Frame()
        {
            frameCount++;
            // Each frame advances exactly 1/60 s of real and unscaled time, whereas Unity measures
            // how long the frame actually took.
            const float dt = 1f / 60f;
            realTime += dt;
            double scaled = dt * Time.timeScale;
            frameTime += scaled;
            while (Application.isPlaying && fixedTime + Time.fixedDeltaTime <= frameTime + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                stepCount++;
                Time.time = (float)fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Starts();
                foreach (MonoBehaviour b in Live()) if (Runs(b)) Send(b, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Resume(r => r.wait is WaitForFixedUpdate && r.step < stepCount);
            }
            Time.time = (float)frameTime;
            Time.deltaTime = (float)scaled;
            Starts();
            // With isPlaying false, ExecuteInEditMode behaviours get Update on every call of
            // Frame, whereas Unity's editor sends it only when something in the scene changes.
            foreach (MonoBehaviour b in Live()) if (Runs(b)) Send(b, "Update");
            Resume(r => (r.wait == null && r.frame < frameCount)
                || (r.wait is WaitForSeconds && frameTime >= r.until)
                || (r.wait is WaitForSecondsRealtime && realTime >= r.until));
            Resume(r => r.wait is WaitForEndOfFrame);
            Purge();
        }

        // (host) Destroys every object and sets time back to 0, between runs.
        public static void Clear()
        {
            foreach (Component c in components) c.gameObject.destroyed = c.destroyed = true;
            components.Clear();
            toDestroy.Clear();
            routines.Clear();
            frameCount = stepCount = 0;
            frameTime = fixedTime = realTime = 0;
            Time.time = 0;
            Time.timeScale = 1;
            Application.isPlaying = true;
            Physics2D.Clear();
            InputSystem.Keyboard.Clear();
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.gameObject = go;
            go.components.Add(c);
            components.Add(c);
        }

        internal static Component Add(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
            return c;
        }

        private static bool Eligible(MonoBehaviour b)
        {
            return Application.isPlaying || b.GetType().IsDefined(typeof(ExecuteInEditMode), true);
        }

        private static bool Runs(MonoBehaviour b)
        {
            return b.enabled && !b.IsDead && b.gameObject.activeInHierarchy;
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!Eligible(b)) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (Runs(b)) Send(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        // Sends OnDisable to the behaviours that stop running when go is deactivated or destroyed.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled) Send(mb, "OnDisable");
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        private static MonoBehaviour[] Live()
        {
            return components.OfType<MonoBehaviour>().Where(b => b.started && Eligible(b)).ToArray();
        }

        private static void Starts()
        {
            MonoBehaviour[] waiting;
            do
            {
                waiting = components.OfType<MonoBehaviour>().Where(b => b.awoken && !b.started && Runs(b) && Eligible(b)).ToArray();
                foreach (MonoBehaviour b in waiting)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            } while (waiting.Length > 0);
        }

        internal static void Send(MonoBehaviour b, string message, object argument = null)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType) method = t.GetMethod(message, flags);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            // An exception from a message is rethrown and ends this frame's loop, while Unity logs
            // it and goes on with the other behaviours.
            try { method.Invoke(b, argument == null ? null : new[] { argument }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        private static void Step(Routine r)
        {
            // Only a destroyed owner ends a routine here. In Unity, deactivating the owner's
            // GameObject also stops its coroutines.
            if (r.owner.IsDead || !r.body.MoveNext()) { routines.Remove(r); return; }
            r.wait = r.body.Current;
            r.frame = frameCount;
            r.step = stepCount;
            if (r.wait is WaitForSeconds w) r.until = frameTime + w.seconds;
            if (r.wait is WaitForSecondsRealtime rt) r.until = realTime + rt.seconds;
        }

        private static void Resume(Func<Routine, bool> due)
        {
            foreach (Routine r in routines.ToArray())
                if (routines.Contains(r) && due(r)) Step(r);
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go) Doom(go);
            toDestroy.Add(obj);
        }

        private static void Doom(GameObject go)
        {
            go.doomed = true;
            foreach (Transform child in go.transform.children) Doom(child.gameObject);
        }

        private static void Purge()
        {
            Object[] dying = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object obj in dying)
            {
                if (obj is GameObject go) { if (go.activeInHierarchy) Deactivate(go); Kill(go); }
                else if (obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            }
            if (dying.Length == 0) return;
            components.RemoveAll(c => c.IsDead);
            routines.RemoveAll(r => r.owner.IsDead);
        }

        private static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            go.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
            go.transform.SetParent(null);
        }

        // Clones the whole hierarchy; references into it point at the clone. The clone wakes when active.
        internal static GameObject Clone(GameObject original, Transform parent, bool worldPosition, Vector3 position)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Copy(original, map);
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent);
            if (worldPosition) clone.transform.position = position;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
            if (original.activeSelf) clone.SetActive(true);
            return clone;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer };
            copy.SetActive(false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
                if (!(c is Transform)) map[c] = Add(copy, c.GetType());
            foreach (Transform child in original.transform.children)
            {
                GameObject childCopy = Copy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform);
                if (child.gameObject.activeSelf) childCopy.SetActive(true);
            }
            return copy;
        }

        // Copies the serialized fields: public or [SerializeField].
        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            // Values that are neither Objects nor arrays of them come back unchanged. A field
            // holding a serializable class instance or a List therefore refers to the original's
            // instance in the clone, whereas Unity's Instantiate gives the clone its own copy with
            // references remapped.
            return value;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s with no setter, whereas Unity lets scripts change fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Application
    {
        /// <summary>
        /// Program.Edit sets this to false, whereas in Unity isPlaying is read-only.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        /// <summary>
        /// Draws nothing, and neither does Gizmos.DrawRay below, whereas Unity shows these lines in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class WaitForFixedUpdate { }
    public class WaitForEndOfFrame { }
    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}
