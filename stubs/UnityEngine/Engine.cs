// Stand-in for the Unity player loop: the life cycle of MonoBehaviours (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy, messages by name), coroutines, Invoke, Instantiate, Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal IEnumerator m_Root;
        internal int m_Wait; // 0 next frame, 1 game time, 2 end of frame, 3 another coroutine
        internal float m_WakeTime;
        internal int m_ReadyFrame;
        internal Coroutine m_WaitFor;
        internal bool m_Done;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static bool s_LoadingTemplate;
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Tuple<MonoBehaviour, string, float>> s_Invokes = new List<Tuple<MonoBehaviour, string, float>>();
        private static readonly List<Tuple<int, Action>> s_Answers = new List<Tuple<int, Action>>();
        private static readonly List<Object> s_ToDestroy = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<int, Tuple<string, Action>> s_Scenes = new Dictionary<int, Tuple<string, Action>>();
        internal static int s_LoadedLevel = -1;
        internal static int s_PendingLevel = -1;
        internal static bool s_InFrame;

        internal static void Clear()
        {
            // as after a new start: what statics still hold is gone
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                    c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Answers.Clear();
            s_ToDestroy.Clear();
            s_Scenes.Clear();
            s_LoadedLevel = s_PendingLevel = -1;
            s_LoadingTemplate = false;
        }

        // ---- magic methods, found on the runtime type, most derived first, public or not ----
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            string key = type.FullName + "." + name + "/" + args;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == args)
                    {
                        found = m;
                        break;
                    }
            s_Methods[key] = found;
            return found;
        }

        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, args);
            }
            catch (Exception e)
            {
                Report(e is TargetInvocationException ? e.InnerException : e, mb.GetType().Name + "." + name);
                return null;
            }
        }

        internal static void Report(Exception e, string where)
        {
            StandIn.Device.Exceptions.Add(e);
            Console.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message + " (in " + where + ")");
            Console.Error.WriteLine(e);
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasArg)
        {
            // Sending a message that no component has a method for does nothing here and logs
            // nothing, unlike Unity, whose SendMessage by default requires a receiver and logs an
            // error when there is none.
            if (!Object.Alive(go) || go.m_Template || !go.activeInHierarchy)
                return;
            foreach (Component c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (!Object.Alive(mb))
                    continue;
                if (hasArg && FindMethod(mb.GetType(), name, 1) != null)
                    Call(mb, name, value);
                else
                    Call(mb, name);
            }
        }

        // ---- life cycle ----
        internal static void ComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || c.gameObject.m_Template)
                return;
            s_Behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy)
                Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && Object.Alive(mb) && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            s_Coroutines.RemoveAll(r => r.m_Owner == mb);
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (!Object.Alive(mb) || go.activeInHierarchy != active)
                    continue;
                if (active)
                    Activate(mb);
                else
                    Deactivate(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf)
                    ActivationChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.gameObject.m_Template || !mb.gameObject.activeInHierarchy || !mb.m_Awoken)
                return;
            if (mb.m_Enabled)
                Activate(mb);
            else if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        private static bool Runs(MonoBehaviour mb)
        {
            return Object.Alive(mb) && mb.m_Enabled && mb.m_Awoken && mb.gameObject.activeInHierarchy;
        }

        // one frame of the player loop
        internal static void Frame()
        {
            s_InFrame = true;
            Time.s_Frame++;
            Time.s_Time += Time.deltaTime;
            MonoBehaviour[] behaviours = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
                if (Runs(mb) && !mb.m_Started)
                {
                    mb.m_Started = true;
                    var routine = Call(mb, "Start") as IEnumerator;
                    if (routine != null)
                        StartCoroutine(mb, routine);
                }
            foreach (MonoBehaviour mb in behaviours)
                if (Runs(mb) && mb.m_Started)
                    Call(mb, "Update");
            foreach (var invoke in s_Invokes.ToArray())
                if (Time.s_Time >= invoke.Item3)
                {
                    s_Invokes.Remove(invoke);
                    if (Object.Alive(invoke.Item1))
                        Call(invoke.Item1, invoke.Item2);
                }
            foreach (var answer in s_Answers.ToArray())
                if (Time.s_Frame >= answer.Item1)
                {
                    s_Answers.Remove(answer);
                    try
                    {
                        answer.Item2();
                    }
                    catch (Exception e)
                    {
                        Report(e, "a service's answer");
                    }
                }
            StepCoroutines(false);
            foreach (GameObject go in s_Objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        var anim = c as Animation;
                        if (anim != null && anim.enabled)
                            anim.Advance(Time.deltaTime);
                    }
            foreach (MonoBehaviour mb in behaviours)
                if (Runs(mb) && mb.m_Started)
                    Call(mb, "LateUpdate");
            StepCoroutines(true);
            while (s_ToDestroy.Count > 0)
            {
                Object o = s_ToDestroy[0];
                s_ToDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            if (s_PendingLevel >= 0)
                LoadLevel(s_PendingLevel);
            Input.EndFrame();
            s_InFrame = false;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine };
            if (routine == null)
                return co;
            if (!owner.gameObject.activeInHierarchy)
            {
                Console.WriteLine("[error] Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.m_Done = true;
                return co;
            }
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (co.m_Owner == owner && (routine == null || co.m_Root == routine))
                {
                    co.m_Done = true;
                    s_Coroutines.Remove(co);
                }
        }

        private static void Step(Coroutine co)
        {
            while (co.m_Stack.Count > 0)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e, "coroutine of " + co.m_Owner.GetType().Name);
                    break;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                co.m_ReadyFrame = Time.s_Frame + 1;
                if (yielded is IEnumerator)
                {
                    co.m_Stack.Push((IEnumerator)yielded);
                    continue;
                }
                co.m_Wait = 0;
                if (yielded is WaitForSeconds)
                {
                    co.m_Wait = 1;
                    co.m_WakeTime = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    co.m_Wait = 2;
                    co.m_ReadyFrame = s_InFrame ? Time.s_Frame : Time.s_Frame + 1;
                }
                else if (yielded is Coroutine)
                {
                    co.m_Wait = 3;
                    co.m_WaitFor = (Coroutine)yielded;
                }
                return;
            }
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || (co.m_Wait == 2) != endOfFrame || Time.s_Frame < co.m_ReadyFrame)
                    continue;
                if (!Object.Alive(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    s_Coroutines.Remove(co);
                    continue;
                }
                if ((co.m_Wait == 1 && Time.s_Time < co.m_WakeTime - 1E-05f) || (co.m_Wait == 3 && !co.m_WaitFor.m_Done))
                    continue;
                if (endOfFrame && co.m_ReadyFrame < Time.s_Frame)
                    co.m_ReadyFrame = Time.s_Frame; // a wait for the end of frame started outside a frame
                Step(co);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string name, float delay)
        {
            s_Invokes.Add(Tuple.Create(owner, name, Time.s_Time + delay));
        }

        // a network service's answer: run on the next frame, as it comes back after the call
        internal static void Answer(Action answer)
        {
            s_Answers.Add(Tuple.Create(Time.s_Frame + 1, answer));
        }

        // ---- destruction ----
        internal static void DestroyLater(Object obj)
        {
            if (Object.Alive(obj) && !s_ToDestroy.Contains(obj))
                s_ToDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj) || obj.m_Asset)
                return;
            // Passing a Transform to Destroy does nothing here and logs nothing, unlike Unity,
            // which refuses to destroy a Transform and logs an error.
            var go = obj as GameObject;
            var mb = obj as MonoBehaviour;
            if (go != null)
            {
                var tree = new List<GameObject>();
                Gather(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour)
                            Finish((MonoBehaviour)c);
                foreach (GameObject g in tree)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components)
                        c.m_Destroyed = true;
                    s_Objects.Remove(g);
                }
                go.transform.SetParentRaw(null);
            }
            else if (obj is Component && !(obj is Transform))
            {
                if (mb != null)
                    Finish(mb);
                obj.m_Destroyed = true;
                ((Component)obj).gameObject.m_Components.Remove((Component)obj);
            }
            else if (!(obj is Transform))
                obj.m_Destroyed = true;
        }

        private static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.m_Children)
                Gather(child.gameObject, tree);
        }

        private static void Finish(MonoBehaviour mb)
        {
            Deactivate(mb);
            if (mb.m_Awoken)
                Call(mb, "OnDestroy");
            s_Behaviours.Remove(mb);
            s_Invokes.RemoveAll(i => i.Item1 == mb);
        }

        // ---- Instantiate: a deep copy of the object tree; references into the tree point to the copy ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var go = original as GameObject;
            var comp = original as Component;
            if (go == null && comp == null)
            {
                Object copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            if (go == null)
                go = comp.gameObject;
            var map = new Dictionary<object, object>();
            var made = new List<GameObject>();
            bool wasLoading = s_LoadingTemplate;
            s_LoadingTemplate = true;
            GameObject root;
            try
            {
                root = CopyTree(go, null, map, made);
            }
            finally
            {
                s_LoadingTemplate = wasLoading;
            }
            Func<object, object> remap = null;
            remap = v =>
            {
                object mapped;
                if (v is Object && map.TryGetValue(v, out mapped))
                    return mapped;
                var array = v as Array;
                if (array != null)
                {
                    Array copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(remap(copy.GetValue(i)), i);
                    return copy;
                }
                var list = v as IList;
                if (list != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list)
                        copy.Add(remap(item));
                    return copy;
                }
                return v;
            };
            foreach (var pair in map)
                if (pair.Key is Component)
                    ((Component)pair.Value).CopyFrom((Component)pair.Key, remap);
            root.name = go.name + "(Clone)";
            if (position.HasValue)
                root.transform.localPosition = position.Value;
            if (rotation.HasValue)
                root.transform.localRotation = rotation.Value;
            if (!wasLoading)
            {
                foreach (GameObject g in made)
                {
                    g.m_Template = false;
                    s_Objects.Add(g);
                    foreach (Component c in g.m_Components)
                        if (c is MonoBehaviour)
                            s_Behaviours.Add((MonoBehaviour)c);
                }
                if (root.m_ActiveSelf)
                    ActivationChanged(root, true);
            }
            return comp == null ? root : (Object)map[comp];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<GameObject> made)
        {
            var dst = new GameObject(src.name);
            made.Add(dst);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.transform.SetParentRaw(parent);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src.m_Components)
                if (!(c is Transform) && !c.m_Destroyed)
                {
                    var d = (Component)Activator.CreateInstance(c.GetType(), true);
                    d.m_GameObject = dst;
                    dst.m_Components.Add(d);
                    map[c] = d;
                }
            foreach (Transform child in src.transform.m_Children)
                if (!child.m_Destroyed)
                    CopyTree(child.gameObject, dst.transform, map, made);
            return dst;
        }

        // ---- scenes ----
        internal static void LoadLevel(int index)
        {
            s_PendingLevel = -1;
            Tuple<string, Action> scene;
            if (!s_Scenes.TryGetValue(index, out scene))
            {
                Console.WriteLine("[error] Level " + index + " is not registered");
                return;
            }
            foreach (GameObject go in s_Objects.ToArray())
                if (go.transform.m_Parent == null && !go.m_KeepOnLoad)
                    DestroyNow(go);
            s_LoadedLevel = index;
            scene.Item2();
        }
    }
}
