// Stand-in for the Unity engine's object model (Object, Component, Behaviour, MonoBehaviour, GameObject):
// a headless run of the real rules. AddComponent runs Awake and OnEnable at once on an active object,
// Start runs before the first Update, SetActive enables and disables, Destroy takes effect at the end of the frame.
// The frame loop itself is in PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        readonly int instanceId = nextInstanceId++;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public static implicit operator bool(Object o) => !IsNull(o);

        // Unity's "fake null": a destroyed object compares equal to null.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so any live object is marked
        /// destroyed at once; Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// The body is empty here, so the call has no effect; in Unity it keeps the target alive
        /// when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            go?.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            GameObject go = copy is GameObject g ? g : (copy as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.Clone(go);
            if (original is Component c) return GameObject.Clone(c.gameObject).GetComponent(c.GetType());
            var copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.AllLive())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.ComponentList.Where(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)));
            }
            return found.ToArray();
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);
        public bool CompareTag(string t) => owner.CompareTag(t);
        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => owner.BroadcastMessage(methodName);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            owner?.RemoveComponent(this);
            base.DestroyNow();
        }

        // Whether this component has had its Awake (components without one count as awoken at once).
        internal bool awoken;
    }

    public class Behaviour : Component
    {
        bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                bool wasActive = isActiveAndEnabled;
                enabledField = value;
                if (this is MonoBehaviour mb && owner != null && owner.activeInHierarchy && awoken)
                {
                    if (!wasActive && isActiveAndEnabled) mb.CallMessage("OnEnable");
                    else if (wasActive && !isActiveAndEnabled) mb.CallMessage("OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabledField && owner != null && owner.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        readonly List<PlayerLoop.InvokeEntry> invokes = new List<PlayerLoop.InvokeEntry>();

        /// <summary>
        /// This value is only stored here and nothing reads it; in Unity, setting it to false makes
        /// OnGUI skip its layout pass.
        /// </summary>
        public bool useGUILayout { get; set; }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step(PlayerLoop.Phase.Update);
            return c;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = PlayerLoop.FindMessage(GetType(), methodName, value == null ? 0 : 1);
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }

        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.Routine == routine).ToList()) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.Where(c => c.MethodName == methodName).ToList()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add(new PlayerLoop.InvokeEntry(methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add(new PlayerLoop.InvokeEntry(methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.MethodName == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.MethodName == methodName);

        internal void RunInvokes()
        {
            if (invokes.Count == 0 || !isActiveAndEnabled && invokes.All(i => i.Repeat >= 0f)) return;
            foreach (var entry in invokes.ToList())
            {
                if (entry.Due > Time.time || !invokes.Contains(entry)) continue;
                if (entry.Repeat >= 0f)
                {
                    if (!isActiveAndEnabled) continue;
                    entry.Due += Mathf.Max(entry.Repeat, 0.0001f);
                }
                else invokes.Remove(entry);
                CallMessage(entry.MethodName);
            }
        }

        internal void CallMessage(string method) => PlayerLoop.Call(this, method);

        internal object CallMessageResult(string method, object[] args)
        {
            var m = PlayerLoop.FindMessage(GetType(), method, args?.Length ?? 0);
            return m?.Invoke(this, args);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal string MethodName => Routine?.GetType().Name;
        internal object Waiting;
        internal float WaitUntilTime;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            Owner.coroutines.Remove(this);
        }

        // Whether the coroutine is waiting for something other than the given phase.
        internal bool IsReady(PlayerLoop.Phase phase)
        {
            switch (Waiting)
            {
                case null: return phase == PlayerLoop.Phase.Update;
                case WaitForEndOfFrame _: return phase == PlayerLoop.Phase.EndOfFrame;
                // A coroutine that yields WaitForFixedUpdate resumes at the Update step in this
                // stub; Unity resumes it after the fixed-timestep physics update.
                case WaitForFixedUpdate _: return phase == PlayerLoop.Phase.Update;
                case WaitForSeconds _: return phase == PlayerLoop.Phase.Update && Time.time >= WaitUntilTime;
                case WaitForSecondsRealtime _: return phase == PlayerLoop.Phase.Update && Time.realtimeSinceStartup >= WaitUntilTime;
                case CustomYieldInstruction custom: return phase == PlayerLoop.Phase.Update && !custom.keepWaiting;
                case Coroutine other: return phase == PlayerLoop.Phase.Update && other.Done;
                case AsyncOperation op: return phase == PlayerLoop.Phase.Update && op.isDone;
                case System.Threading.Tasks.Task task: return phase == PlayerLoop.Phase.Update && task.IsCompleted;
                default: return phase == PlayerLoop.Phase.Update;
            }
        }

        internal void Step(PlayerLoop.Phase phase)
        {
            if (Done || !IsReady(phase)) return;
            Waiting = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                Waiting = current;
                if (current is WaitForSeconds wfs) WaitUntilTime = Time.time + wfs.Seconds;
                else if (current is WaitForSecondsRealtime wfr) WaitUntilTime = Time.realtimeSinceStartup + wfr.waitTime;
                return;
            }
            Stop();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// keepWaiting is fixed at false in this stub. In Unity it stays true until waitTime
        /// seconds of real time have passed since the instruction was created.
        /// </summary>
        public override bool keepWaiting => false;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation starts out done here, and progress is only ever 0 or 1. In Unity, progress
        /// climbs between those values while the load runs.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// allowSceneActivation is only stored here and nothing reads it. In Unity, setting it to
        /// false holds a scene load at progress 0.9 with isDone false until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        Action<AsyncOperation> completedHandlers;

        internal void Complete()
        {
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }
}
