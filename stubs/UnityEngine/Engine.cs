// Stand-in for the Unity engine's player loop, not Unity itself: scenes, lifecycle messages,
// coroutines and simulated time, driven by a host (the example or the tests) frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static string pendingScene;
        static int deferring;
        internal static string activeScene = string.Empty;

        class Routine
        {
            public MonoBehaviour Owner;
            public Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public Coroutine Handle = new Coroutine();
            public object Wait;
            public int ResumeFrame;
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static string SceneName(int index)
        {
            return index >= 0 && index < scenes.Count ? scenes[index].Key : "#" + index;
        }

        internal static int SceneIndex(string name)
        {
            return scenes.FindIndex(x => x.Key == name);
        }

        internal static void RequestScene(string name)
        {
            if (SceneIndex(name) < 0)
            {
                Debug.LogError(string.Format("Scene '{0}' couldn't be loaded because it has not been added to the build settings", name));
                return;
            }
            pendingScene = name;
        }

        /// <summary>Loads a scene at once: the old scene's objects go, those kept on load stay.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (var go in objects.Where(x => x.transform.parent == null && !x.keepOnLoad).ToList())
            {
                Destroy(go);
            }
            activeScene = name;
            Build(scenes[SceneIndex(name)].Value);
        }

        /// <summary>Creates objects as a scene file would: Awake and OnEnable run once all exist.</summary>
        public static void Build(Action build)
        {
            int first = objects.Count;
            deferring++;
            try
            {
                build();
            }
            finally
            {
                deferring--;
            }
            foreach (var go in objects.Skip(first).ToList())
            {
                Refresh(go);
            }
        }

        internal static GameObject Build(Func<GameObject> build)
        {
            GameObject root = null;
            Build(() => { root = build(); });
            return root;
        }

        /// <summary>Destroys every object and forgets scenes, prefabs and plug-in state.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(x => x.transform.parent == null).ToList())
            {
                Destroy(go);
            }
            routines.Clear();
            Tween.all.Clear();
            scenes.Clear();
            Resources.prefabs.Clear();
            pendingScene = null;
            activeScene = string.Empty;
            Time.time = 0;
            Time.frameCount = 0;
            AndroidInAppPurchaseManager.Reset();
            IOSInAppPurchaseManager.Instance.Products.Clear();
            AndroidNotificationManager.Instance.CancelAllLocalNotifications();
        }

        static bool IsIdle
        {
            get
            {
                return routines.Count == 0 && Tween.all.Count == 0 && pendingScene == null
                    && !behaviours.Any(b => !b.started && b.awoken && b.isActiveAndEnabled && b is MonoBehaviour);
            }
        }

        /// <summary>Runs a frame, then more until no coroutine, tween or scene load waits, at most maxFrames.</summary>
        public static int RunUntilIdle(int maxFrames = 20000)
        {
            int frames = 0;
            do
            {
                RunFrame();
                frames++;
            }
            while (!IsIdle && frames < maxFrames);
            return frames;
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            foreach (var b in behaviours.ToList())
            {
                if (!b.destroyed && b.awoken && !b.started && b.isActiveAndEnabled && b is MonoBehaviour)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            SendAll("Update");
            ResumeRoutines(false);
            Tween.UpdateAll(Time.deltaTime);
            SendAll("LateUpdate");
            ResumeRoutines(true);
            if (pendingScene != null)
            {
                LoadScene(pendingScene);
            }
        }

        static void SendAll(string message, params object[] args)
        {
            foreach (var b in behaviours.ToList())
            {
                if (!b.destroyed && b.isActiveAndEnabled && (b.started || !(b is MonoBehaviour)))
                {
                    Send(b, message, args);
                }
            }
        }

        /// <summary>Sends a message to every active behaviour, as Unity does for OnApplicationFocus.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToList())
            {
                if (!b.destroyed && b.isActiveAndEnabled)
                {
                    Send(b, message, args);
                }
            }
        }

        internal static void Send(Behaviour target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mono)
                {
                    StartCoroutine(mono, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.FullName + ":" + name + ":" + parameterCount;
            if (!methods.TryGetValue(key, out var found))
            {
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
                }
                methods[key] = found;
            }
            return found;
        }

        /// <summary>Awake and OnEnable for what became active, OnDisable for what went inactive.</summary>
        internal static void Refresh(GameObject go)
        {
            if (deferring > 0 || go.destroyed || go.transform == null)
            {
                return;
            }
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.destroyed)
                {
                    continue;
                }
                if (go.activeInHierarchy && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                bool on = go.activeInHierarchy && b.enabled && !b.destroyed;
                if (on && !b.onEnabled)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToList())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Destroy(Object target)
        {
            if (target is null || target.destroyed)
            {
                return;
            }
            var go = target as GameObject;
            if (go == null)
            {
                var component = (Component)target;
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }
            foreach (var child in go.transform.children.ToList())
            {
                Destroy(child.gameObject);
            }
            foreach (var component in go.components.ToList())
            {
                DestroyComponent(component);
            }
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyComponent(Component component)
        {
            if (component is Behaviour b)
            {
                if (b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
                behaviours.Remove(b);
            }
            component.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { Owner = owner };
            r.Stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.Handle;
        }

        static void Step(Routine r)
        {
            while (true)
            {
                var top = r.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(r);
                    Debug.LogException(e);
                    return;
                }
                if (!moved)
                {
                    r.Stack.Pop();
                    if (r.Stack.Count == 0)
                    {
                        Finish(r);
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.Stack.Push(nested);
                    continue;
                }
                r.Wait = top.Current;
                r.ResumeFrame = Time.frameCount + 1;
                return;
            }
        }

        static void Finish(Routine r)
        {
            r.Handle.done = true;
            routines.Remove(r);
        }

        static void ResumeRoutines(bool endOfFrame)
        {
            foreach (var r in routines.ToList())
            {
                if (r.Owner.destroyed || !r.Owner.gameObject.activeInHierarchy)
                {
                    Finish(r);
                    continue;
                }
                bool ready;
                if (r.Wait is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else
                {
                    ready = !endOfFrame && Time.frameCount >= r.ResumeFrame && !(r.Wait is YieldInstruction y && y.KeepWaiting);
                }
                if (ready && routines.Contains(r))
                {
                    Step(r);
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at a thirtieth of a second, so Time.time grows by exactly that each frame; Unity
        /// measures the real length of each frame instead.
        /// </summary>
        public static float deltaTime { get; } = 1f / 30f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting
        {
            get { return false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float until;

        public WaitForSeconds(float seconds)
        {
            // The end time is taken when the object is built, not when it is yielded as in Unity,
            // so an instance kept and yielded again later does not wait again.
            until = Time.time + seconds;
        }

        internal override bool KeepWaiting
        {
            get { return Time.time < until - 0.0001f; }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;

        internal override bool KeepWaiting
        {
            get { return !done; }
        }
    }

    /// <summary>
    /// Nothing here reports progress or completion: a yielded AsyncOperation never keeps waiting,
    /// so the coroutine resumes on the next frame whatever the load.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;

        public GameObject[] GetRootGameObjects()
        {
            // Returns every root object, those kept by DontDestroyOnLoad included, whereas Unity
            // lists those under a separate scene and leaves them out of the active scene's roots.
            return Engine.objects.Where(x => x.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame; a scene not registered is refused with an error.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestScene(Engine.SceneName(sceneBuildIndex));
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.activeScene, buildIndex = Engine.SceneIndex(Engine.activeScene) };
        }
    }
}
