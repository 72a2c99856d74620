// Stand-in for the Unity engine: GameObject, its components, activation and messages.
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        bool active = true;
        string goTag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneObjects.Add(this);
            AddComponentInternal(typeof(Transform));
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get => goTag; set => goTag = value; }
        /// <summary>
        /// Any layer number is kept in this stub; Unity rejects one outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => goTag == t;

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool wasActive = activeInHierarchy;
            if (!value) { if (wasActive) DeactivateTree(); active = false; }
            else { active = true; if (activeInHierarchy) ActivateTree(); }
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.Tree()) yield return go;
        }

        // Awake then OnEnable for each component of each newly active object, parents first.
        internal void ActivateTree()
        {
            foreach (GameObject go in Tree())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed) b.Activate();
            }
        }

        internal void DeactivateTree()
        {
            foreach (GameObject go in Tree())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b) b.Deactivate();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// DisallowMultipleComponent is not checked here, so a second component of such a type is
        /// added where Unity refuses it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            Component c = AddComponentInternal(type);
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serialization.ApplyDefaults(c);
            if (c is Transform t && components.Count > 0)
            {
                ((Transform)components[0]).HandOver(t);
                components[0] = t;
            }
            else components.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b) b.Deactivate(true);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (Component c in components.ToArray()) if (c is Behaviour b) b.Deactivate(true);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
            transform.SetParentRaw(null);
            sceneObjects.Remove(this);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { goTag = goTag, layer = layer, active = false };
            map[this] = clone;
            map[transform] = clone.transform;
            if (transform is RectTransform) clone.AddComponentInternal(transform.GetType());
            transform.CopyPoseTo(clone.transform);
            foreach (Component c in components.Skip(1))
            {
                Component copy = clone.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                map[c] = copy;
            }
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParentRaw(clone.transform);
            clone.active = active;
            return clone;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null) return c;
                }
            return null;
        }

        // Collision and trigger messages: to every MonoBehaviour of the object.
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed) received |= m.Message(methodName, value == null ? null : new[] { value });
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal void Broadcast(string methodName, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed) m.Message(methodName, new[] { arg });
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                // A leading slash is trimmed away, so the first name may match any active object
                // with that name, not only a root one as Unity requires for a path that starts
                // with a slash.
                string[] parts = name.Trim('/').Split('/');
                GameObject root = Find(parts[0]);
                Transform t = root?.transform;
                for (int i = 1; t != null && i < parts.Length; i++) t = t.Find(parts[i]);
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return sceneObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag just finds nothing in this stub, where Unity throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => sceneObjects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.goTag == tag);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), primitive = type };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }
    }
}
