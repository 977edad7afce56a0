// Stand-in for the Unity engine (UnityEngine): Object (identity, fake-null once destroyed, Destroy at the end
// of the frame, Instantiate, FindObjectOfType(s)), HideFlags, Resources and MissingReferenceException.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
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

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public class Object
    {
        static int s_NextId;

        [NonSerialized] int m_InstanceID = ++s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public int GetInstanceID() { return m_InstanceID; }

        internal static bool Alive(Object o) { return (object)o != null && !o.m_Destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }

        // As Unity: a destroyed object equals null; two live objects are equal only if they are the same.
        static bool Compare(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull)
                return true;
            if (bNull)
                return a.m_Destroyed;
            if (aNull)
                return b.m_Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Compare(a, b); }
        public static bool operator !=(Object a, Object b) { return !Compare(a, b); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return Compare(this, (Object)other);
        }

        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
                UnityHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
                UnityHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
                go = ((Component)target).m_GameObject;
            // The flag is set on any GameObject, root or child. Unity applies DontDestroyOnLoad
            // only to root GameObjects and only warns for a child.
            if ((object)go != null)
                go.m_DontDestroy = true;
        }

        public static Object Instantiate(Object original) { return UnityHost.Clone(original, false, Vector3.zero, Quaternion.identity); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return UnityHost.Clone(original, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        // Other Objects (materials, textures) are copied field by field.
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextId;
            copy.m_Name = m_Name + "(Clone)";
            return copy;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = UnityHost.FindObjects(type, false, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        // The array's element type is `type`, as in Unity, so that `as T[]` works on the result.
        public static Object[] FindObjectsOfType(Type type) { return UnityHost.FindObjects(type, false, false); }

        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
    }

    public static class Resources
    {
        // Inactive objects included.
        public static Object[] FindObjectsOfTypeAll(Type type) { return UnityHost.FindObjects(type, true, false); }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here, and the operation comes back already finished. In Unity
            // this call unloads assets that nothing references and completes later.
            return new AsyncOperation { isDone = true, progress = 1f };
        }
    }
}
