// Stand-in for the Unity engine's player loop: one call runs one frame (Start, FixedUpdate, Update, coroutines,
// LateUpdate, end of frame, destroys), with a registry of live objects and the lifecycle calls found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private enum Phase
        {
            Idle,
            Start,
            Fixed,
            Update,
            Late,
            EndOfFrame
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static Phase phase = Phase.Idle;

        public static event Action FrameStarted;

        public static event Action QuitRequested;

        internal static event Action ResetDone;

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            Time.Advance();
            if (FrameStarted != null)
            {
                foreach (Action handler in FrameStarted.GetInvocationList())
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            phase = Phase.Start;
            RunStarts();

            phase = Phase.Fixed;
            // Here FixedUpdate, and the coroutines waiting on WaitForFixedUpdate, run exactly once
            // per frame whenever timeScale is above zero. Unity runs as many fixed steps as
            // Time.fixedDeltaTime fits into the time that has passed, which can be none or several
            // in one frame.
            if (Time.timeScale > 0f)
            {
                Time.inFixedStep = true;
                CallOnAll("FixedUpdate");
                Time.inFixedStep = false;
                StepCoroutines(c => c.waitingFor is WaitForFixedUpdate);
            }

            phase = Phase.Update;
            CallOnAll("Update");
            StepCoroutines(c => !(c.waitingFor is WaitForFixedUpdate) && !(c.waitingFor is WaitForEndOfFrame));

            phase = Phase.Late;
            CallOnAll("LateUpdate");

            phase = Phase.EndOfFrame;
            StepCoroutines(c => c.waitingFor is WaitForEndOfFrame);
            // Here objects are destroyed after the WaitForEndOfFrame coroutines resume, so those
            // coroutines still see objects destroyed earlier in the frame. Unity destroys such
            // objects before rendering, which comes before its end-of-frame coroutines resume.
            RunDestroys();
            phase = Phase.Idle;
        }

        public static void Reset()
        {
            // Destroying can make new objects (a singleton asked for in OnDestroy): repeat until none is left.
            for (int pass = 0; pass < 10 && (gameObjects.Count > 0 || scriptables.Count > 0); pass++)
            {
                foreach (GameObject go in new List<GameObject>(gameObjects))
                {
                    if (go.transform.parentTransform == null)
                    {
                        DestroyNow(go);
                    }
                }
                foreach (ScriptableObject so in new List<ScriptableObject>(scriptables))
                {
                    DestroyNow(so);
                }
            }
            foreach (GameObject go in gameObjects)
            {
                go.destroyed = true;
            }
            foreach (ScriptableObject so in scriptables)
            {
                so.destroyed = true;
            }
            gameObjects.Clear();
            scriptables.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            phase = Phase.Idle;
            ResourcesStandIn.Clear();
            PlayerPrefs.Forget();
            Time.ResetClock();
            ResetDone?.Invoke();
        }

        internal static void UnloadScene()
        {
            foreach (GameObject go in new List<GameObject>(gameObjects))
            {
                if (go.transform.parentTransform == null && !go.dontDestroyOnLoad && !go.prefabAsset && !go.destroyed)
                {
                    DestroyNow(go);
                }
            }
            Time.LevelLoaded();
        }

        internal static void RequestQuit()
        {
            foreach (MonoBehaviour b in new List<MonoBehaviour>(behaviours))
            {
                if (!b.destroyed)
                {
                    Call(b, "OnApplicationQuit");
                }
            }
            QuitRequested?.Invoke();
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void ScriptableCreated(ScriptableObject so)
        {
            scriptables.Add(so);
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        internal static List<GameObject> LiveGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (!go.destroyed)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject so in scriptables)
                {
                    if (!so.destroyed && type.IsInstanceOfType(so))
                    {
                        found.Add(so);
                        if (firstOnly)
                        {
                            return found;
                        }
                    }
                }
            }
            foreach (GameObject go in gameObjects)
            {
                if (go.destroyed || !go.IsLive || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    return found;
                }
            }
            return found;
        }

        // ---- components and activation ----

        internal static void AddRequiredComponents(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in req.types)
                {
                    if (t != null && !t.IsAssignableFrom(type) && go.GetComponent(t) == null)
                    {
                        go.AddComponent(t);
                    }
                }
            }
        }

        internal static void ClonedHierarchy(Transform root)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            behaviours.AddRange(list);
            foreach (MonoBehaviour mb in list)
            {
                RefreshBehaviour(mb);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                RefreshBehaviour(mb);
            }
        }

        internal static void RefreshHierarchy(Transform root)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            foreach (MonoBehaviour mb in list)
            {
                RefreshBehaviour(mb);
            }
        }

        private static void CollectBehaviours(Transform t, List<MonoBehaviour> list)
        {
            foreach (Component c in t.gameObject.components)
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    list.Add(mb);
                }
            }
            foreach (Transform child in t.children)
            {
                CollectBehaviours(child, list);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.gameObject == null)
            {
                return;
            }
            bool active = mb.gameObject.activeInHierarchy && mb.gameObject.IsLive;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed)
                {
                    return;
                }
                active = mb.gameObject.activeInHierarchy && mb.gameObject.IsLive;
            }
            bool shouldRun = active && mb.enabled;
            if (shouldRun && !mb.enabledState)
            {
                mb.enabledState = true;
                Call(mb, "OnEnable");
            }
            else if (!shouldRun && mb.enabledState)
            {
                mb.enabledState = false;
                Call(mb, "OnDisable");
            }
            if (!active)
            {
                RemoveCoroutines(mb);
            }
        }

        // ---- destroying ----

        internal static void DestroyLater(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            while (true)
            {
                float now = Time.time;
                List<KeyValuePair<Object, float>> due = pendingDestroys.FindAll(p => p.Value <= now);
                if (due.Count == 0)
                {
                    return;
                }
                pendingDestroys.RemoveAll(p => p.Value <= now);
                foreach (KeyValuePair<Object, float> pair in due)
                {
                    DestroyNow(pair.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
                if (go.transform.parentTransform != null)
                {
                    go.transform.parentTransform.children.Remove(go.transform);
                    go.transform.parentTransform = null;
                }
            }
            else if (obj is Transform)
            {
                DestroyNow(((Transform)obj).gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else if (obj is ScriptableObject so)
            {
                Call(so, "OnDisable");
                Call(so, "OnDestroy");
                so.destroyed = true;
                scriptables.Remove(so);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // The object and its components stay usable while their OnDisable and OnDestroy run, and are gone after.
        private static void DestroyGameObject(GameObject go)
        {
            foreach (Component c in new List<Component>(go.components))
            {
                DestroyComponent(c);
            }
            foreach (Transform child in new List<Transform>(go.transform.children))
            {
                DestroyGameObject(child.gameObject);
            }
            go.components.ForEach(c => c.destroyed = true);
            go.destroyed = true;
            gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (mb.enabledState)
                {
                    mb.enabledState = false;
                    Call(mb, "OnDisable");
                }
                RemoveCoroutines(mb);
                if (mb.awoken)
                {
                    Call(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
        }

        // ---- frame phases ----

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in new List<MonoBehaviour>(behaviours))
                {
                    if (!mb.started && mb.enabledState && !mb.destroyed)
                    {
                        mb.started = true;
                        any = true;
                        MethodInfo m = Find(mb.GetType(), "Start");
                        if (m != null && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                        {
                            IEnumerator routine = (IEnumerator)Invoke(mb, m, null);
                            if (routine != null)
                            {
                                StartCoroutine(mb, routine);
                            }
                        }
                        else if (m != null)
                        {
                            Invoke(mb, m, null);
                        }
                    }
                }
            }
        }

        private static void CallOnAll(string method)
        {
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(behaviours))
            {
                if (mb.started && mb.enabledState && !mb.destroyed)
                {
                    Call(mb, method);
                }
            }
        }

        // ---- lifecycle calls ----

        internal static void Call(Object target, string method)
        {
            MethodInfo m = Find(target.GetType(), method);
            if (m != null)
            {
                Invoke(target, m, null);
            }
        }

        private static MethodInfo Find(Type type, string method)
        {
            (Type, string) key = (type, method);
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == method && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }

        private static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy || !owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && ReferenceEquals(coroutine.owner, owner))
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        internal static void RemoveCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.done = true;
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void StepCoroutines(Predicate<Coroutine> inPhase)
        {
            foreach (Coroutine c in new List<Coroutine>(coroutines))
            {
                if (c.done || !inPhase(c) || Time.frameCount < c.readyFrame)
                {
                    continue;
                }
                object w = c.waitingFor;
                if (w is WaitForSeconds && Time.time < c.readyTime)
                {
                    continue;
                }
                if (w is Coroutine other && !other.done)
                {
                    continue;
                }
                if (w is AsyncOperation op && !op.isDone)
                {
                    continue;
                }
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void Step(Coroutine c)
        {
            c.waitingFor = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other && other.done)
                {
                    continue;
                }
                c.waitingFor = y;
                c.readyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds wait)
                {
                    c.readyTime = Time.time + wait.seconds;
                }
                else if ((y is WaitForFixedUpdate && phase < Phase.Fixed) || (y is WaitForEndOfFrame && phase != Phase.Idle && phase < Phase.EndOfFrame))
                {
                    c.readyFrame = Time.frameCount;
                }
                else if (y is Coroutine)
                {
                    c.readyFrame = Time.frameCount;
                }
                return;
            }
        }
    }
}
