// Stand-in for the Unity engine (UnityEngine): Object.Instantiate as Unity copies. The whole tree is copied
// (inactive children too), each component is a new object whose serialized fields are copied: for scripts the
// public and [SerializeField] fields, for engine components all their fields. [Serializable] classes, arrays and
// List<T> are copied by value; references into the copied tree point to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        enum Kind { None, Value, Reference, Array, List, Class, Struct }

        sealed class FieldPlan
        {
            public FieldInfo field;
            public Kind kind;
        }

        static readonly Dictionary<Type, FieldPlan[]> planCache = new Dictionary<Type, FieldPlan[]>();
        static readonly Dictionary<Type, Kind> kindCache = new Dictionary<Type, Kind>();
        const int MaxDepth = 10;

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (!Object.Alive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject root = original as GameObject;
            if ((object)root == null && original is Component)
                root = ((Component)original).m_GameObject;
            if ((object)root == null)
                return original.CloneAsset();

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> originals = new List<Component>();
            BeginDefer();
            try
            {
                GameObject copy = CopyObject(root, null, map, originals);
                copy.m_Name = root.m_Name + "(Clone)";
                foreach (Component c in originals)
                    CopyFields(c, map[c], map, 0);
                if (place)
                {
                    copy.m_Transform.localPosition = position;
                    copy.m_Transform.localRotation = rotation;
                }
                return (Object)map[original];
            }
            finally
            {
                EndDefer();
            }
        }

        static GameObject CopyObject(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> originals)
        {
            GameObject copy = new GameObject(source.m_Name);
            copy.m_Active = source.m_Active;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            if ((object)parent != null)
                copy.m_Transform.AttachRaw(parent);
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.m_Destroyed)
                    continue;
                Component cc;
                if (c is Transform)
                    cc = copy.m_Transform;
                else
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                }
                map[c] = cc;
                originals.Add(c);
            }
            foreach (Transform child in source.m_Transform.children)
                if (!child.m_Destroyed)
                    CopyObject(child.m_GameObject, copy.m_Transform, map, originals);
            return copy;
        }

        static bool IsEngine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal); }

        // Fields that Unity serializes, from the type up to Object.
        static FieldPlan[] PlanOf(Type type)
        {
            FieldPlan[] plan;
            if (planCache.TryGetValue(type, out plan))
                return plan;
            List<FieldPlan> list = new List<FieldPlan>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    // [SerializeReference] is not looked at here. A field of interface or abstract
                    // type is dropped by KindOf, and a private one is dropped by this test. Unity
                    // copies such a field when it carries that attribute.
                    if (!engine && !f.IsPublic && !HasSerializeField(f))
                        continue;
                    Kind kind = KindOf(f.FieldType);
                    if (kind == Kind.None)
                    {
                        if (!engine)
                            continue;
                        kind = Kind.Value; // engine fields Unity would not copy by value are shared
                    }
                    list.Add(new FieldPlan { field = f, kind = kind });
                }
            }
            plan = list.ToArray();
            planCache[type] = plan;
            return plan;
        }

        static bool HasSerializeField(FieldInfo f)
        {
            // Any attribute whose type is named SerializeField counts here, whatever its
            // namespace. Unity honours only UnityEngine.SerializeField.
            foreach (CustomAttributeData a in f.CustomAttributes)
                if (a.AttributeType.Name == "SerializeField")
                    return true;
            return false;
        }

        static Kind KindOf(Type t)
        {
            Kind k;
            if (kindCache.TryGetValue(t, out k))
                return k;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
                k = Kind.Value;
            else if (typeof(Object).IsAssignableFrom(t))
                k = Kind.Reference;
            else if (t.IsArray)
                k = t.GetArrayRank() == 1 && IsElement(t.GetElementType()) ? Kind.Array : Kind.None;
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                k = IsElement(t.GetGenericArguments()[0]) ? Kind.List : Kind.None;
            else if (t.IsValueType)
                k = IsEngine(t) ? Kind.Value : Serializable(t) && !t.IsGenericType ? Kind.Struct : Kind.None;
            else if (t.IsClass && !t.IsAbstract && Serializable(t) && !typeof(Delegate).IsAssignableFrom(t)
                     && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal)))
                k = Kind.Class;
            else
                k = Kind.None;
            kindCache[t] = k;
            return k;
        }

        static bool Serializable(Type t) { return t.IsDefined(typeof(SerializableAttribute), false); }

        // Unity does not serialize collections of collections.
        static bool IsElement(Type t)
        {
            Kind k = KindOf(t);
            return k != Kind.None && k != Kind.Array && k != Kind.List;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldPlan p in PlanOf(source.GetType()))
                p.field.SetValue(target, CopyValue(p.field.GetValue(source), p.field.FieldType, p.kind, map, depth));
        }

        static object CopyValue(object value, Type type, Kind kind, Dictionary<object, object> map, int depth)
        {
            switch (kind)
            {
                case Kind.Reference:
                    object mapped;
                    return value != null && map.TryGetValue(value, out mapped) ? mapped : value;
                case Kind.Array:
                {
                    if (depth >= MaxDepth)
                        return null;
                    Type e = type.GetElementType();
                    Array source = (Array)value;
                    Array copy = Array.CreateInstance(e, source == null ? 0 : source.Length);
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyValue(source.GetValue(i), e, KindOf(e), map, depth + 1), i);
                    return copy;
                }
                case Kind.List:
                {
                    if (depth >= MaxDepth)
                        return null;
                    Type e = type.GetGenericArguments()[0];
                    IList copy = (IList)Activator.CreateInstance(type);
                    if (value != null)
                        foreach (object item in (IList)value)
                            copy.Add(CopyValue(item, e, KindOf(e), map, depth + 1));
                    return copy;
                }
                case Kind.Class:
                case Kind.Struct:
                {
                    // As Unity, a null serializable class comes out as a new default instance.
                    if (depth >= MaxDepth)
                        return kind == Kind.Struct ? value : null;
                    object copy = New(type);
                    if (value != null)
                        CopyFields(value, copy, map, depth + 1);
                    return copy;
                }
                default:
                    return value;
            }
        }

        static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
