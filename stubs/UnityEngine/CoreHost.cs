// Stand-in for the Unity engine (UnityEngine): the host side that plays Unity's part. It keeps the live
// objects, delivers the messages in Unity's order (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnDisable, OnDestroy), runs coroutines, 2D physics, delayed Destroy and scene loads, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        public static float FrameDuration = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static int deferDepth;
        internal static bool inFrame;

        // ---- host API ----

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            SceneManager.registered[buildIndex] = new KeyValuePair<string, Action>(name, build);
        }

        public static void LoadFirstScene() { SceneManager.LoadScene(0); }

        // Awake/OnEnable of everything created by `build` are delivered after it returns, in creation order.
        public static void Build(Action build)
        {
            deferDepth++;
            try
            {
                build();
            }
            finally
            {
                EndDefer();
            }
        }

        public static void Step(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                inFrame = true;
                try
                {
                    Frame();
                }
                finally
                {
                    inFrame = false;
                }
                Compact();
            }
        }

        // One frame in Unity's order.
        static void Frame()
        {
            Time.Advance(Time.captureFramerate > 0 ? 1f / Time.captureFramerate : FrameDuration);
            Input.NextFrame();
            SceneManager.AdvanceLoading();
            RunStarts();
            // FixedUpdate runs exactly once per frame here, and 2D physics then steps by the whole
            // frame's deltaTime; Unity runs a fixed-timestep loop that can call FixedUpdate zero
            // or several times in one frame.
            RunFrameMessages(0);
            Physics2D.Simulate(Time.deltaTime);
            RunFrameMessages(1);
            RunCoroutines();
            RunFrameMessages(2);
            RunDestroys();
            if (SceneManager.pendingSingle >= 0)
            {
                int index = SceneManager.pendingSingle;
                SceneManager.pendingSingle = -1;
                SceneManager.Load(index, LoadSceneMode.Single);
            }
        }

        public static void Reset()
        {
            // Loads asked for by OnDestroy handlers are dropped; objects those handlers create are destroyed too.
            inFrame = true;
            for (int i = 0; i < 3 && objects.Exists(o => !o.m_Destroyed); i++)
                DestroyScene(true);
            inFrame = false;
            foreach (GameObject go in objects)
                go.m_Destroyed = true;
            Application.DropDestroyedLogCallbacks();
            objects.Clear();
            behaviours.Clear();
            unstarted.Clear();
            deferred.Clear();
            deferDepth = 0;
            foreach (Coroutine c in coroutines)
                c.done = true;
            coroutines.Clear();
            pendingDestroys.Clear();
            SceneManager.loading.Clear();
            SceneManager.pendingSingle = -1;
            SceneManager.active = new Scene(-1, "");
            Physics2D.Clear();
            Time.Reset(FrameDuration);
            ResetInput();
        }

        // ---- messages ----

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            /// <summary>
            /// Only these four physics messages are looked up, so OnCollisionStay2D and
            /// OnCollisionExit2D are never sent here, unlike Unity.
            /// </summary>
            public MethodInfo OnTriggerEnter2D, OnTriggerStay2D, OnTriggerExit2D, OnCollisionEnter2D;
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();

        static Messages MessagesOf(Type type)
        {
            Messages m;
            if (!messageCache.TryGetValue(type, out m))
            {
                m = new Messages();
                foreach (FieldInfo f in typeof(Messages).GetFields())
                    f.SetValue(m, FindMessage(type, f.Name));
                messageCache[type] = m;
            }
            return m;
        }

        // The most-derived declaration, public or not (derived classes here hide their base's Update with `new`).
        static MethodInfo FindMessage(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsAbstract && !mi.ContainsGenericParameters
                        && mi.GetParameters().Length <= (name.EndsWith("2D", StringComparison.Ordinal) ? 1 : 0))
                        return mi;
            return null;
        }

        static Action Bind(MonoBehaviour b, MethodInfo mi)
        {
            if (mi == null)
                return null;
            if (mi.ReturnType == typeof(void) && mi.GetParameters().Length == 0)
                return (Action)mi.CreateDelegate(typeof(Action), b);
            return () => Call(b, mi, null);
        }

        // Exceptions are logged and the frame goes on, as in Unity. A message returning IEnumerator runs as a coroutine.
        internal static void Call(MonoBehaviour b, MethodInfo mi, object arg)
        {
            if (mi == null)
                return;
            try
            {
                object result = mi.Invoke(b, mi.GetParameters().Length == 0 ? null : new[] { arg });
                IEnumerator routine = result as IEnumerator;
                if (routine != null)
                    b.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                Messages m = b.messages = MessagesOf(b.GetType());
                b.fixedUpdate = Bind(b, m.FixedUpdate);
                b.update = Bind(b, m.Update);
                b.lateUpdate = Bind(b, m.LateUpdate);
                behaviours.Add(b);
                unstarted.Add(b);
                if (c.m_GameObject.activeInHierarchy)
                    Wake(b);
            }
            else
                Physics2D.ComponentAdded(c);
        }

        // Awake (once) then OnEnable, when the object is active in the hierarchy; deferred while building.
        internal static void Wake(MonoBehaviour b)
        {
            if (deferDepth > 0)
            {
                deferred.Add(b);
                return;
            }
            if (b.m_Destroyed || !b.m_GameObject.activeInHierarchy)
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, b.messages.Awake, null);
            }
            if (!b.m_Destroyed && b.m_Enabled && !b.enableCalled && b.m_GameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Call(b, b.messages.OnEnable, null);
            }
        }

        internal static void Disable(MonoBehaviour b)
        {
            b.enableCalled = false;
            Call(b, b.messages.OnDisable, null);
        }

        internal static void BeginDefer() { deferDepth++; }

        internal static void EndDefer()
        {
            if (--deferDepth > 0)
                return;
            while (deferred.Count > 0)
            {
                MonoBehaviour[] list = deferred.ToArray();
                deferred.Clear();
                foreach (MonoBehaviour b in list)
                    Wake(b);
            }
        }

        // The object's activeInHierarchy flipped: walk its subtree (children inactive by themselves stay as they are).
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_Destroyed)
                    continue;
                if (nowActive)
                    Wake(b);
                else
                {
                    b.StopRoutines();
                    if (b.enableCalled)
                        Disable(b);
                }
            }
            foreach (Transform child in go.m_Transform.children.ToArray())
                if (child.m_GameObject.m_Active && !child.m_Destroyed)
                    ActivationChanged(child.m_GameObject, nowActive);
        }

        static void RunStarts()
        {
            for (int i = 0; i < unstarted.Count; i++)
            {
                MonoBehaviour b = unstarted[i];
                if (b.started || b.m_Destroyed || !b.awoken || !b.m_Enabled || !b.m_GameObject.activeInHierarchy)
                    continue;
                b.started = true;
                Call(b, b.messages.Start, null);
            }
            unstarted.RemoveAll(b => b.started || b.m_Destroyed);
        }

        static void RunFrameMessages(int which)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                Action a = which == 0 ? b.fixedUpdate : which == 1 ? b.update : b.lateUpdate;
                if (a == null || !b.started || b.m_Destroyed || !b.m_Enabled || !b.m_GameObject.activeInHierarchy)
                    continue;
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                }
            }
        }

        // Sends a physics message to every MonoBehaviour of the object that declares it, enabled or not (as Unity).
        internal static void SendMessage(GameObject go, int which, object arg)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_Destroyed)
                    continue;
                Messages m = b.messages;
                Call(b, which == 0 ? m.OnTriggerEnter2D : which == 1 ? m.OnTriggerStay2D : which == 2 ? m.OnTriggerExit2D : m.OnCollisionEnter2D, arg);
            }
        }

        // ---- coroutines ----

        // Steps the coroutine until it yields something to wait for, or ends.
        internal static void Resume(Coroutine c)
        {
            c.waitFor = null;
            c.waitOp = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done)
                    return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                WaitForSeconds wait = y as WaitForSeconds;
                Coroutine inner = y as Coroutine;
                AsyncOperation op = y as AsyncOperation;
                IEnumerator nested = y as IEnumerator;
                if (inner != null)
                {
                    if (inner.done)
                        continue;
                    if (inner.waiters == null)
                        inner.waiters = new List<Coroutine>();
                    inner.waiters.Add(c);
                    c.waitFor = inner;
                    return;
                }
                if (op != null)
                {
                    if (op.isDone)
                        continue;
                    c.waitOp = op;
                    return;
                }
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                // null, WaitForSeconds or anything else: resume on a later frame, after Update.
                c.resumeFrame = Time.frameCount + 1;
                c.resumeTime = wait != null ? Time.preciseTime + wait.seconds - 1e-9 : 0;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.owner.routines != null)
                c.owner.routines.Remove(c);
            if (c.waiters == null)
                return;
            foreach (Coroutine w in c.waiters)
                if (!w.done && w.waitFor == c)
                    Resume(w);
        }

        static void RunCoroutines()
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done || c.waitFor != null)
                    continue;
                if (c.waitOp != null ? !c.waitOp.isDone : c.resumeFrame > Time.frameCount || c.resumeTime > Time.preciseTime)
                    continue;
                Resume(c);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.preciseTime + delay));
        }

        static void RunDestroys()
        {
            if (pendingDestroys.Count == 0)
                return;
            List<KeyValuePair<Object, double>> later = new List<KeyValuePair<Object, double>>();
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                KeyValuePair<Object, double> p = pendingDestroys[i];
                if (p.Value <= Time.preciseTime + 1e-9)
                    DestroyNow(p.Key);
                else if (!p.Key.m_Destroyed)
                    later.Add(p);
            }
            pendingDestroys.Clear();
            pendingDestroys.AddRange(later);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
                DestroyGameObject(go);
            else if (c is Transform)
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
            else if (c != null)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null)
                {
                    b.StopRoutines();
                    if (b.enableCalled)
                        Disable(b);
                    if (b.awoken)
                        Call(b, b.messages.OnDestroy, null);
                }
                c.m_Destroyed = true;
                c.m_GameObject.components.Remove(c);
            }
            else
                obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying)
                return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject g in tree)
                g.m_Dying = true;
            if (go.activeInHierarchy)
                ActivationChanged(go, false);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.m_Destroyed)
                        continue;
                    b.StopRoutines();
                    if (b.awoken)
                        Call(b, b.messages.OnDestroy, null);
                }
            }
            go.m_Transform.Detach();
            foreach (GameObject g in tree)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.components)
                    c.m_Destroyed = true;
            }
        }

        internal static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.children)
                CollectTree(child.m_GameObject, list);
        }

        // Unloading: every root object (but the DontDestroyOnLoad ones unless `all`) is destroyed with its messages.
        internal static void DestroyScene(bool all)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && (all || !go.m_DontDestroy))
                    DestroyGameObject(go);
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
            coroutines.RemoveAll(c => c.done);
            Physics2D.Compact();
        }

        // ---- lookups ----

        internal static Object[] FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            // When the type asked for is Object itself, this branch returns GameObjects only and
            // no components; Unity would list the components as well.
            bool wantsObject = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in objects)
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                    continue;
                if (wantsObject)
                    found.Add(go);
                else
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c))
                            found.Add(c);
                if (firstOnly && found.Count > 0)
                    break;
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                result.SetValue(found[i], i);
            return (Object[])result;
        }
    }
}
