// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour (StartCoroutine) and the
// yield instructions (YieldInstruction, WaitForSeconds, Coroutine). UnityHost delivers the messages.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get
            {
                if (m_Destroyed)
                    throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                return m_GameObject;
            }
        }

        public Transform transform { get { return gameObject.m_Transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        internal override string GetName() { return m_GameObject.m_Name; }
        internal override void SetName(string value) { m_GameObject.m_Name = value; }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                EnabledChanged();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject.activeInHierarchy; } }

        internal virtual void EnabledChanged()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enableCalled;
        [NonSerialized] internal UnityHost.Messages messages;
        [NonSerialized] internal Action fixedUpdate, update, lateUpdate;
        [NonSerialized] internal List<Coroutine> routines;

        internal override void EnabledChanged()
        {
            if (m_Enabled)
                UnityHost.Wake(this);
            else if (enableCalled)
                UnityHost.Disable(this);
        }

        // Runs the routine up to its first yield now, as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + m_GameObject.m_Name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            if (routines == null)
                routines = new List<Coroutine>();
            routines.Add(c);
            UnityHost.coroutines.Add(c);
            UnityHost.Resume(c);
            return c;
        }

        internal void StopRoutines()
        {
            if (routines == null)
                return;
            foreach (Coroutine c in routines)
                c.done = true;
            routines.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitFor;
        internal AsyncOperation waitOp;
        internal List<Coroutine> waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }
}
