// Stand-in for the Unity engine's GameObject: the component list, the active state of the hierarchy,
// component lookup in children and parents, messages, and the scene's root list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list whose first entry is its Transform, and keeps every
    /// parentless, non-asset object in a static root list that the Find methods walk depth first.
    /// Objects are handed to PlayerLoop whenever they become active or inactive in the hierarchy.
    /// Clone builds the copied tree with each copy inactive, maps every original object and
    /// component to its copy, and then copies fields by reflection, so that references inside the
    /// tree point at the copies.
    /// </summary>
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> ComponentList = new List<Component>();
        bool activeSelfField = true;
        Transform transformField;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformField = rect ? new RectTransform() : new Transform();
            transformField.owner = this;
            transformField.awoken = true;
            ComponentList.Add(transformField);
            roots.Add(this);
            if (components == null) return;
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, unlike Unity, which only accepts layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, and CompareTag is a plain string comparison, unlike Unity, which
        /// rejects tags that are not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfField;
        internal bool isAsset;
        public bool activeInHierarchy => !destroyed && !isAsset && activeSelfField && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This is always the default Scene here, unlike Unity, which gives the scene the object
        /// belongs to.
        /// </summary>
        public SceneManagement.Scene scene => default;

        internal static IEnumerable<GameObject> Roots => roots;

        internal static IEnumerable<GameObject> AllLive()
        {
            foreach (var root in roots.ToList())
                foreach (var go in root.SelfAndDescendants())
                    yield return go;
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transformField.Children.ToList())
                foreach (var go in child.gameObject.SelfAndDescendants())
                    yield return go;
        }

        internal void MakeAsset()
        {
            isAsset = true;
            roots.Remove(this);
        }

        internal static void SetRoot(GameObject go, bool isRoot)
        {
            roots.Remove(go);
            if (isRoot && !go.destroyed) roots.Add(go);
        }

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfField = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive) PlayerLoop.Activate(this);
            else if (wasActive && !isActive) PlayerLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformField is RectTransform)) ReplaceTransform(new RectTransform());
                return transformField;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            ComponentList.Add(c);
            if (activeInHierarchy) PlayerLoop.Awake(c);
            return c;
        }

        void ReplaceTransform(Transform replacement)
        {
            var old = transformField;
            replacement.owner = this;
            replacement.awoken = true;
            replacement.CopyFrom(old);
            transformField = replacement;
            ComponentList[ComponentList.IndexOf(old)] = replacement;
        }

        internal void RemoveComponent(Component c) => ComponentList.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => ComponentList.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => ComponentList.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            Collect(this, type, includeInactive, found);
            return found.ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents(type));
            foreach (var child in go.transformField.Children) Collect(child.gameObject, type, includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var found = new List<T>();
            for (var t = transformField; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                var m = PlayerLoop.FindMessage(mb.GetType(), methodName, value == null ? 0 : 1) ?? PlayerLoop.FindMessage(mb.GetType(), methodName, 0);
                if (m == null) continue;
                received = true;
                m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void BroadcastMessage(string methodName)
        {
            foreach (var go in SelfAndDescendants().ToList()) go.SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var root = roots.FirstOrDefault(r => r.name == parts[0] && r.activeInHierarchy);
                var t = parts.Length > 1 ? root?.transform.Find(parts[1]) : root?.transform;
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return AllLive().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) => AllLive().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllLive().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Unity gives Capsule and Cylinder a CapsuleCollider and gives every primitive real
            // geometry. Here those two get a MeshCollider, and every mesh is an empty Mesh named
            // after the type.
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) PlayerLoop.Deactivate(this);
            foreach (var child in transformField.Children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in ComponentList.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken) mb.CallMessage("OnDestroy");
                c.destroyed = true;
            }
            transformField.parent?.Children.Remove(transformField);
            roots.Remove(this);
            destroyed = true;
        }

        // Instantiate: copies the hierarchy, each component's fields copied, references into the copied hierarchy remapped.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (copy.activeInHierarchy) PlayerLoop.Activate(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            copy.activeSelfField = false;
            copy.layer = original.layer;
            copy.tag = original.tag;
            copy.transform.CopyFrom(original.transform, false);
            if (parent != null) copy.transform.SetParent(parent, false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.ComponentList.Where(c => !(c is Transform) && !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = copy;
                copy.ComponentList.Add(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.Children) CloneTree(child.gameObject, copy.transform, map);
            copy.activeSelfField = original.activeSelfField;
            return copy;
        }

        /// <summary>
        /// Every instance field declared below MonoBehaviour is copied, private ones included, and
        /// references that are not Objects, such as lists, end up shared with the original. Unity's
        /// Instantiate goes through serialization, so only serialized fields carry over, and
        /// serialized lists and classes become separate copies.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType == false && f.FieldType != typeof(string)) continue;
                    var value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    f.SetValue(to, value);
                }
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
