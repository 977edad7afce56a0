// Stand-in for the Unity engine (UnityEngine, UnityEngine.Serialization): script attributes, Animator,
// WWW/WWWForm (no network: a request ends at once with an error) and the Android Java bridge
// (no Java: calls are recorded).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }

    // Marks a non-public field that Unity serializes, so Instantiate copies it.
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Takes one type only; Unity's RequireComponent also has constructors for two and three
        /// required types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class Animator : Behaviour
    {
    }

    // No request is sent, so the fields are not kept.
    public class WWWForm
    {
        public void AddField(string fieldName, string value)
        {
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    // A coroutine may yield it; it is done at once. It holds nothing to dispose.
    public class WWW : IEnumerator, IDisposable
    {
        public WWW(string url, WWWForm form)
        {
        }

        public bool isDone
        {
            get { return true; }
        }

        public string error
        {
            get { return "network not available in the stand-in"; }
        }

        public string text
        {
            get { return ""; }
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return false;
        }

        void IEnumerator.Reset()
        {
        }

        public void Dispose()
        {
        }
    }

    // Each call is recorded in Calls as "<object path>.<method>(<args>)", e.g.
    // "com.unity3d.player.UnityPlayer.currentActivity.moveTaskToBack(True)". Object results are new
    // objects named by that path; other results are default values.
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> Calls = new List<string>();

        readonly string path;

        public AndroidJavaObject(string className, params object[] args)
        {
            path = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Record(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Result<T>(Record(methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Result<T>(path + "." + fieldName);
        }

        // Frees the Java reference in Unity; there is none here.
        public void Dispose()
        {
        }

        public override string ToString()
        {
            return path;
        }

        string Record(string methodName, object[] args)
        {
            string call = path + "." + methodName + "(" + string.Join(", ", args) + ")";
            Calls.Add(call);
            return call;
        }

        static T Result<T>(string resultPath)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(resultPath) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    // Only imported by src (PatrolEnemy.cs); the namespace needs a type.
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
