// Stand-in for ZenFulcrum's Embedded Browser: a Browser component with no web engine behind it. It keeps the URL it is
// asked to load, becomes ready on its first Update (running the WhenReady callbacks then), keeps the functions registered
// for the page to call and records the page functions called (each answered with an undefined value).
// The host can play the page's part with HostCallRegisteredFunction; an exception that the function throws is logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public delegate void JSCallback(JSONNode args);

    // A JSON value passed between the page and Unity: a string, number, bool, null, or an array of nodes.
    public class JSONNode
    {
        public static readonly JSONNode Undefined = new JSONNode(null);

        public JSONNode(object value) { Value = value; }

        public object Value { get; }
        public bool IsUndefined => ReferenceEquals(this, Undefined);
        public int Count => Value is IList<JSONNode> list ? list.Count : 0;

        public JSONNode this[int index] => Value is IList<JSONNode> list && index >= 0 && index < list.Count ? list[index] : Undefined;

        public static JSONNode Array(params JSONNode[] items) => new JSONNode(items.Select(i => i ?? Undefined).ToList());

        public static implicit operator JSONNode(string value) => new JSONNode(value);
        public static implicit operator JSONNode(double value) => new JSONNode(value);
        public static implicit operator JSONNode(bool value) => new JSONNode(value);
        public static implicit operator string(JSONNode node) => node?.Value is string s ? s : node?.Value?.ToString();

        public override string ToString() => Value?.ToString() ?? "undefined";
    }

    public interface IPromise<T>
    {
        IPromise<T> Then(Action<T> onResolved);
        void Done();
    }

    // An already-resolved promise (the stand-in's page answers every call at once).
    public sealed class Promise<T> : IPromise<T>
    {
        readonly T value;

        Promise(T value) { this.value = value; }

        public static IPromise<T> Resolved(T value) => new Promise<T>(value);

        public IPromise<T> Then(Action<T> onResolved)
        {
            onResolved?.Invoke(value);
            return this;
        }

        public void Done()
        {
        }
    }

    public class Browser : MonoBehaviour
    {
        readonly List<Action> whenReady = new List<Action>();
        readonly Dictionary<string, JSCallback> registered = new Dictionary<string, JSCallback>();
        readonly List<(string name, JSONNode[] args)> calledFunctions = new List<(string, JSONNode[])>();
        string url;

        public bool EnableRendering = true;
        public bool EnableInput = true;

        public bool IsReady { get; private set; }

        public string Url
        {
            get => url;
            set => LoadURL(value, true);
        }

        // The page functions called so far, in order, for the host to read.
        public IReadOnlyList<(string name, JSONNode[] args)> CalledFunctions => calledFunctions;

        public void LoadURL(string newUrl, bool force)
        {
            if (!force && newUrl == url) return;
            url = newUrl;
        }

        public void WhenReady(Action callback)
        {
            if (callback == null) return;
            if (IsReady) callback();
            else whenReady.Add(callback);
        }

        public void RegisterFunction(string name, JSCallback callback) => registered[name] = callback;

        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            calledFunctions.Add((name, arguments ?? new JSONNode[0]));
            return Promise<JSONNode>.Resolved(JSONNode.Undefined);
        }

        // The host plays the page calling a function registered with RegisterFunction; false if there is none.
        public bool HostCallRegisteredFunction(string name, params JSONNode[] args)
        {
            if (!registered.TryGetValue(name, out var callback)) return false;
            // as in Unity, an exception thrown in a script callback is logged and the player goes on
            try { callback(JSONNode.Array(args ?? new JSONNode[0])); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        void Update()
        {
            if (IsReady) return;
            IsReady = true;
            var pending = whenReady.ToList();
            whenReady.Clear();
            foreach (var callback in pending) callback();
        }
    }
}
