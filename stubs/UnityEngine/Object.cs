// Stand-in for the Unity engine (not Unity itself): Object, ScriptableObject, GameObject and Component,
// with Unity's null semantics for destroyed objects. See README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        internal bool isPendingDestroy;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object equals null, as Unity's == does.
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.isDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Returns the bare name; Unity's ToString also adds the type name in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object makes this stub keep its whole root hierarchy, whereas Unity supports
            // only root objects here and warns about others.
            Engine.KeepOnLoad(go.transform.root.gameObject);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // worldPositionStays is ignored here; Unity uses it to decide whether the copy keeps
            // its world position under the new parent.
            return (T)Engine.Instantiate(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)(Object)Engine.FindComponent(typeof(T), false);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isActiveSelf = true;
        internal bool isTemplate;
        internal bool isKeptOnLoad;
        readonly Transform ownTransform;

        public GameObject(string name)
        {
            this.name = name;
            isTemplate = Engine.buildingTemplate;
            // Every object gets a RectTransform here, where Unity gives a plain GameObject an
            // ordinary Transform.
            ownTransform = new RectTransform();
            ownTransform.gameObject = this;
            components.Add(ownTransform);
            if (!isTemplate) Engine.Register(this);
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return ownTransform; } }

        public bool activeSelf { get { return isActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return isActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed) list.Add(t);
            }
            return list.ToArray();
        }

        // Searches this object and its children depth first; a child that is switched off is skipped
        // with its subtree.
        public T GetComponentInChildren<T>() { return (T)(object)FindInChildren(typeof(T), this); }

        static Component FindInChildren(Type type, GameObject go)
        {
            Component found = go.GetComponent(type);
            if (found != null) return found;
            foreach (Transform child in go.transform.children)
            {
                if (!child.gameObject.isActiveSelf) continue;
                found = FindInChildren(type, child.gameObject);
                if (found != null) return found;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

        public static GameObject Find(string name) { return Engine.Find(name); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { Engine.SetEnabled(this, value); }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }
}
