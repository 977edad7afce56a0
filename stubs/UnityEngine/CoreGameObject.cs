// Stand-in for the Unity engine (UnityEngine): GameObject (name, tag, layer, activation, components, lookups
// by name and tag) and PrimitiveType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>(4);
        internal readonly Transform m_Transform;
        internal bool m_Active = true;
        internal bool m_DontDestroy, m_Dying;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform();
            Attach(m_Transform);
            UnityHost.objects.Add(this);
        }

        public Transform transform
        {
            get
            {
                if (m_Destroyed)
                    throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
                return m_Transform;
            }
        }

        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is taken as a tag here; Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public int layer { get; set; }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_Active)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value || m_Destroyed)
                return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy)
                UnityHost.ActivationChanged(this, !was);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
            UnityHost.ComponentAdded(c);
        }

        // Components named by [RequireComponent] are added first, as Unity does.
        public Component AddComponent(Type componentType)
        {
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = ((RequireComponent)a).m_Type0;
                if (required != null && (object)GetComponent(required) == null)
                    AddComponent(required);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < components.Count; i++)
                if (type.IsInstanceOfType(components[i]))
                    return components[i];
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (c is T)
                    list.Add((T)(object)c);
            return list.ToArray();
        }

        // Depth first, this object included; only active objects (as Unity).
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default(T);
            return (T)(object)FindInChildren(m_Transform, typeof(T));
        }

        static Component FindInChildren(Transform t, Type type)
        {
            Component c = t.m_GameObject.GetComponent(type);
            if ((object)c != null)
                return c;
            foreach (Transform child in t.children)
            {
                if (!child.m_GameObject.m_Active)
                    continue;
                c = FindInChildren(child, type);
                if ((object)c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy)
                CollectInChildren(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
        {
            foreach (Component c in t.m_GameObject.components)
                if (c is T)
                    list.Add((T)(object)c);
            foreach (Transform child in t.children)
                if (includeInactive || child.m_GameObject.m_Active)
                    CollectInChildren(child, includeInactive, list);
        }

        // Active objects only.
        public static GameObject Find(string name)
        {
            // Only a whole-name match is tried here; Unity also accepts a path through the
            // hierarchy written with '/'.
            foreach (GameObject go in UnityHost.objects)
                if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag simply finds nothing here, where Unity throws.
            foreach (GameObject go in UnityHost.objects)
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in UnityHost.objects)
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                    list.Add(go);
            return list.ToArray();
        }

        // A named object with a mesh and a renderer; the quad also gets a (quad-shaped) MeshCollider, as in Unity.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Only the quad gets a collider in this stub; in Unity the sphere, capsule, cylinder,
            // cube and plane each get one too.
            if (type == PrimitiveType.Quad)
                go.AddComponent<MeshCollider>();
            return go;
        }
    }
}
