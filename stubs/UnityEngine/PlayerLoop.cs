// Stand-in for the Unity player's frame loop, run by a host (the Player stand-in or a test): each frame posts
// the main thread's pending continuations, runs Start, Update, coroutines, Invoke, LateUpdate, end-of-frame
// coroutines, and then destroys what Destroy asked for. The main thread gets a SynchronizationContext,
// as in Unity, so that `await` comes back into the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public enum Phase { Update, EndOfFrame }

        internal sealed class InvokeEntry
        {
            public readonly string MethodName;
            public float Due;
            public readonly float Repeat;

            public InvokeEntry(string methodName, float due, float repeat)
            {
                MethodName = methodName;
                Due = due;
                Repeat = repeat;
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThreadId) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    Posted.Enqueue(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        static int mainThreadId = -1;

        public static bool IsQuitting { get; internal set; }
        public static int? ExitCode { get; internal set; }

        // Makes the calling thread the main thread. The host calls it once, before the scene is built.
        public static void Initialize()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        // Queues an action for the main thread's next frame.
        public static void Post(Action action) => Posted.Enqueue(action);

        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunPosted();
            var behaviours = GameObject.AllLive().SelectMany(go => go.ComponentList.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours.Where(b => b.isActiveAndEnabled && !b.started)) RunStart(mb);
            foreach (var mb in behaviours.Where(b => b.isActiveAndEnabled && b.started)) Call(mb, "Update");
            foreach (var mb in behaviours.Where(b => !b.destroyed))
            {
                mb.RunInvokes();
                foreach (var c in mb.coroutines.ToList()) c.Step(Phase.Update);
            }
            RunPosted();
            foreach (var mb in behaviours.Where(b => b.isActiveAndEnabled && b.started)) Call(mb, "LateUpdate");
            foreach (var mb in behaviours.Where(b => !b.destroyed))
                foreach (var c in mb.coroutines.ToList()) c.Step(Phase.EndOfFrame);
            RunDestroys();
        }

        static void RunPosted()
        {
            int count = Posted.Count;
            for (int i = 0; i < count && Posted.TryDequeue(out var action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void RunStart(MonoBehaviour mb)
        {
            mb.started = true;
            var m = FindMessage(mb.GetType(), "Start", 0);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is MonoBehaviour mb) mb.enabled = false;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
            foreach (var p in due)
            {
                pendingDestroy.Remove(p);
                if (p.obj is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                p.obj.DestroyNow();
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (messageCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
            messageCache[key] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            var m = FindMessage(mb.GetType(), method, 0);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                if (result is System.Collections.IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            if (!(c is MonoBehaviour mb)) return;
            Call(mb, "Awake");
            if (mb.isActiveAndEnabled) Call(mb, "OnEnable");
        }

        // The object has become active in the hierarchy: Awake what has not been, OnEnable the rest.
        internal static void Activate(GameObject go)
        {
            foreach (var g in go.SelfAndDescendants().Where(g => g.activeInHierarchy).ToList())
                foreach (var c in g.ComponentList.ToList())
                {
                    if (!c.awoken) Awake(c);
                    else if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Call(mb, "OnEnable");
                }
        }

        // The object has become inactive in the hierarchy: OnDisable each enabled behaviour, its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var mb in go.ComponentList.OfType<MonoBehaviour>().ToList())
            {
                mb.StopAllCoroutines();
                if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
            }
            foreach (var child in go.transform.Children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        // Application.Quit and the host's end: OnApplicationQuit on every behaviour, then Application.quitting.
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (var mb in GameObject.AllLive().SelectMany(go => go.ComponentList.OfType<MonoBehaviour>()).ToList())
                Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
        }
    }
}
