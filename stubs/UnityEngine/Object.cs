// Stand-in for Unity's object model: UnityEngine.Object (destroyed equals null, Instantiate as a deep clone,
// deferred Destroy), GameObject (active state, components, SendMessage), Component, Transform and RectTransform.
// Every GameObject carries a RectTransform (the game is UI throughout and casts its transforms to RectTransform).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        string objectName;
        internal bool wasDestroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool Dead(Object o) => (object)o == null || o.wasDestroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && wasDestroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) => EngineHost.DestroyLater(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneData = SceneManager.dontDestroy;
        }

        public static T FindObjectOfType<T>() where T : Object =>
            EngineHost.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, false, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                // An asset (ScriptableObject, texture...): a copy of the object with its serialized fields copied.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                Serial.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) Serial.CopyFields(c, pair.Value, map);
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.Reparent(parent, worldStays);
            else clone.sceneData = EngineHost.SceneForNew();
            if (parent == null && !position.HasValue) (position, rotation) = (source.transform.position, source.transform.rotation);
            if (position.HasValue) { clone.transform.position = position.Value; clone.transform.rotation = rotation.Value; }
            clone.suspended = false;
            EngineHost.Activate(new[] { clone });
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, true) { self = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyFrom(source.transform);
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).behaviourEnabled = b.behaviourEnabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.Reparent(go.transform, false);
                childCopy.suspended = false;
            }
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true;
        internal bool suspended;          // a root that receives no messages: a prefab, or an object being built
        internal SceneData sceneData;     // for roots: the scene the object belongs to

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool suspended)
        {
            this.name = name;
            this.suspended = suspended;
            Attach(new RectTransform());
            if (!suspended) sceneData = EngineHost.SceneForNew();
            EngineHost.objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => self;
        public bool activeInHierarchy
        {
            get
            {
                if (wasDestroyed) return false;
                for (Transform t = transform; ; t = t.parent)
                {
                    if (!t.gameObject.self) return false;
                    if (t.parent == null) return !t.gameObject.suspended;
                }
            }
        }
        public Scene scene => new Scene(transform.root.gameObject.sceneData, -1);

        public static GameObject Find(string name) => EngineHost.Find(name.TrimStart('/'), 0);

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            EngineHost.ActiveChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.attachedTo = this;
            components.Add(c);
            if (c is Behaviour b) EngineHost.Register(b);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Serial.Normalize(c, 0);
            Attach(c);
            if (c is Behaviour b) EngineHost.Wake(b);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                found.AddRange(g.components.OfType<T>());
                foreach (Transform child in g.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
                received |= EngineHost.Call(b, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject attachedTo;
        public GameObject gameObject => attachedTo;
        public Transform transform => attachedTo?.transform;
        public override string name { get => attachedTo?.name; set => attachedTo.name = value; }

        public T GetComponent<T>() => attachedTo.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => attachedTo.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => attachedTo.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, SendMessageOptions options) => attachedTo.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            attachedTo.SendMessage(methodName, value, options);
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Iterates a copy of the child list, so a child reparented during the loop is still
        /// visited once. Unity's enumerator reads children live by index, so in that case it can
        /// skip one.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t?.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        /// <summary>
        /// A root object reads as sibling index 0, and SetSiblingIndex does nothing for it. Unity
        /// gives root objects an order within their scene and lets SetSiblingIndex change it.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Reparent(p, worldPositionStays);
            EngineHost.ActiveChanged(gameObject, was);
        }

        // Moves the object in the hierarchy without sending messages.
        internal void Reparent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SceneData scene = root.gameObject.sceneData;
            parentT?.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            else gameObject.sceneData = scene;
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal virtual Vector3 GetLocalPosition() => localPos;
        internal virtual void SetLocalPosition(Vector3 v) => localPos = v;
        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition) + parentT.position;
            set
            {
                if (parentT == null) { localPosition = value; return; }
                Vector3 l = Quaternion.Inverse(parentT.rotation) * (value - parentT.position), s = parentT.lossyScale;
                localPosition = new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
            }
        }

        internal virtual void CopyFrom(Transform t)
        {
            localPos = t.localPos;
            localRot = t.localRot;
            localScl = t.localScl;
        }
    }

    // anchoredPosition is kept; localPosition follows from it and the parent's rect, as in Unity.
    public sealed class RectTransform : Transform
    {
        Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);
        Vector3 anchored;

        public Vector2 anchorMin { get => min; set => min = value; }
        public Vector2 anchorMax { get => max; set => max = value; }
        public Vector2 pivot { get => pivotV; set => pivotV = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 anchoredPosition { get => anchored; set => anchored = new Vector3(value.x, value.y, anchored.z); }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 AnchorPoint()
        {
            Rect p = ParentRect;
            return new Vector2(p.x + p.width * Mathf.Lerp(min.x, max.x, pivotV.x), p.y + p.height * Mathf.Lerp(min.y, max.y, pivotV.y));
        }
        internal override Vector3 GetLocalPosition() => anchored + (Vector3)AnchorPoint();
        internal override void SetLocalPosition(Vector3 v) => anchored = v - (Vector3)AnchorPoint();

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (max.x - min.x) + size.x, h = p.height * (max.y - min.y) + size.y;
                return new Rect(-pivotV.x * w, -pivotV.y * h, w, h);
            }
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            var r = (RectTransform)t;
            (min, max, pivotV, size, anchored) = (r.min, r.max, r.pivotV, r.size, r.anchored);
        }
    }
}
