// Stand-in for the engine's frame loop, time, coroutines and message calls (UnityEngine): not the real engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host drives the game with this: scenes, frames of 1/60 s, prefabs, reset.
    public static class EngineLoop
    {
        internal const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
        static readonly HashSet<Object> dying = new HashSet<Object>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static int pendingScene = -1;
        static LoopContext context = new LoopContext();
        internal static int suspend, frameCount, loadedLevel = -1;
        internal static string loadedLevelName = "";
        internal static bool inFrame, inFixed;
        internal static double time, fixedTime;

        // When true, Run sleeps so simulated time does not run ahead of wall-clock time.
        public static bool RealTimePacing;

        // Messages of Debug.LogError and Debug.LogException (script exceptions are logged, as in the engine).
        public static readonly List<string> Errors = new List<string>();

        // Live scene objects (not destroyed, not prefab assets), active or not.
        internal static IEnumerable<GameObject> AllGameObjects => objects.Where(g => g.InScene).ToArray();

        static GameObject[] Roots => objects.Where(g => g.transform.parentT == null && !g.isPrefab).ToArray();

        public static void RegisterScene(int index, string name, Action build) => scenes[index] = (name, build);

        // Immediate load: every object not kept by DontDestroyOnLoad is destroyed, then the builder runs.
        public static void LoadScene(string nameOrIndex) => LoadScene(SceneIndex(nameOrIndex));

        public static void LoadScene(int index)
        {
            if (!scenes.ContainsKey(index))
            {
                throw new ArgumentException("No scene registered with that name or index.");
            }
            using LoopScope scope = Enter();
            foreach (GameObject go in Roots.Where(g => !g.dontDestroyOnLoad))
            {
                DestroyNow(go);
            }
            loadedLevel = index;
            loadedLevelName = scenes[index].name;
            Build(scenes[index].build);
            pendingOps.ForEach(op => op.isDone = true);
            pendingOps.Clear();
        }

        // Runs a scene builder with Awake/OnEnable held back until it returns, as when a scene is loaded.
        static void Build(Action build)
        {
            using LoopScope scope = Enter();
            suspend++;
            try
            {
                build();
            }
            finally
            {
                if (--suspend == 0)
                {
                    Array.ForEach(Roots, Refresh);
                }
            }
        }

        public static void Frame() => Frame(null);

        // One frame in which the host's UI input (a click, a slider, typed text) is delivered in the
        // Update phase, as the engine's event system does, so a Destroy it causes waits for the frame's end.
        public static void Frame(Action uiInput)
        {
            if (inFrame)
            {
                throw new InvalidOperationException("EngineLoop.Frame called from inside a frame.");
            }
            using (Enter())
            {
                inFrame = true;
                try
                {
                    frameCount++;
                    time += FrameTime;
                    Input.BeginFrame();
                    while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
                    {
                        fixedTime += Time.fixedDeltaTime;
                        RunStarts();
                        inFixed = true;
                        CallAll("FixedUpdate");
                        PhysicsWorld.Step(Time.fixedDeltaTime);
                        inFixed = false;
                    }
                    RunStarts();
                    CallAll("Update");
                    if (uiInput != null)
                    {
                        try
                        {
                            uiInput();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    ResumeCoroutines(false);
                    context.Pump();
                    CallAll("LateUpdate");
                    PhysicsWorld.AfterFrame();
                    ResumeCoroutines(true);
                    ProcessDestroys();
                    PlayerPrefs.Flush();
                }
                finally
                {
                    inFrame = inFixed = false;
                }
            }
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
            }
        }

        // Frames until that much simulated time has passed.
        public static void Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 1; i <= frames; i++)
            {
                Frame();
                double ahead = i * (double)FrameTime - clock.Elapsed.TotalSeconds;
                if (RealTimePacing && ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
        }

        // Sends OnApplicationPause(paused) to every running script.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.Where(b => b.isOn).ToArray())
            {
                Messages.Call(mb, "OnApplicationPause", paused);
            }
        }

        // Destroys every object (DontDestroyOnLoad too, not prefabs); clears time, input, coroutines, errors.
        public static void Reset()
        {
            using (Enter())
            {
                pendingScene = -1;
                pendingOps.Clear();
                doomed.Clear();
                Array.ForEach(Roots, DestroyNow);
                coroutines.Clear();
                startQueue.Clear();
                frameCount = 0;
                time = fixedTime = 0;
                Time.fixedDeltaTime = 0.02f;
                loadedLevel = -1;
                loadedLevelName = "";
                Input.Reset();
                // Continuations still pending from before go to the old context, which is never pumped again.
                context = new LoopContext();
                SynchronizationContext.SetSynchronizationContext(context);
                lock (Errors)
                {
                    Errors.Clear();
                }
            }
        }

        // The loop's SynchronizationContext is current while engine code and scripts run; it stays
        // installed on a thread that had none, so awaits in host code also resume in the loop.
        internal static LoopScope Enter()
        {
            var scope = new LoopScope(SynchronizationContext.Current);
            SynchronizationContext.SetSynchronizationContext(context);
            return scope;
        }

        internal readonly struct LoopScope : IDisposable
        {
            readonly SynchronizationContext previous;

            internal LoopScope(SynchronizationContext previous) => this.previous = previous;

            public void Dispose()
            {
                if (previous != null && !(previous is LoopContext))
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }

        internal static int SceneIndex(string nameOrIndex)
        {
            foreach (var scene in scenes.Where(s => s.Value.name == nameOrIndex))
            {
                return scene.Key;
            }
            return int.TryParse(nameOrIndex, out int index) && scenes.ContainsKey(index) ? index : -1;
        }

        // Scripts' loads happen at the end of the current (or next) frame.
        internal static AsyncOperation RequestLoad(int index, string what)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation();
            pendingScene = index;
            pendingOps.Add(op);
            return op;
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10 && startQueue.Count > 0; round++)
            {
                MonoBehaviour[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (!mb.destroyed && !mb.started && mb.isOn)
                    {
                        mb.started = true;
                        Messages.Call(mb, "Start");
                    }
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.isOn && mb.started && !mb.destroyed)
                {
                    Messages.Call(mb, message);
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.Where(c => c.endOfFrame == endOfFrame).ToArray())
            {
                if (!c.done && c.Ready)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.ForEach(c => c.done |= c.owner == (object)owner);

        // Awake / OnEnable / OnDisable for a GameObject and its children after a change of state.
        internal static void Refresh(GameObject go)
        {
            if (suspend > 0 || go.destroyed)
            {
                return;
            }
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                mb.UpdateState();
                if (!go.Running)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void MakePrefab(GameObject go)
        {
            if (go.transform.parentT == null && !go.isPrefab)
            {
                go.isPrefab = true;
                Refresh(go);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => doomed.Add((obj, time + delay));

        static void ProcessDestroys()
        {
            for (int round = 0; round < 10 && doomed.Any(d => d.due <= time + 1e-7); round++)
            {
                var due = doomed.Where(d => d.due <= time + 1e-7).ToList();
                doomed.RemoveAll(d => d.due <= time + 1e-7);
                due.ForEach(d => DestroyNow(d.obj));
            }
        }

        // OnDisable, then OnDestroy for scripts that were awake; then the objects compare equal to null.
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed || !dying.Add(obj))
            {
                return;
            }
            try
            {
                var dead = new List<Component>();
                if (obj is GameObject go)
                {
                    Gather(go, dead);
                }
                else if (obj is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                else if (obj is Component c)
                {
                    dead.Add(c);
                }
                var scripts = dead.OfType<MonoBehaviour>().ToArray();
                foreach (MonoBehaviour mb in scripts)
                {
                    StopCoroutines(mb);
                    if (mb.isOn)
                    {
                        mb.isOn = false;
                        Messages.Call(mb, "OnDisable");
                    }
                }
                foreach (MonoBehaviour mb in scripts.Where(s => s.awoken))
                {
                    Messages.Call(mb, "OnDestroy");
                }
                (obj as GameObject)?.transform.parentT?.children.Remove(((GameObject)obj).transform);
                foreach (Component c in dead)
                {
                    c.destroyed = true;
                    c.go.destroyed |= obj is GameObject;
                }
                (obj as Component)?.go.components.Remove((Component)obj);
                obj.destroyed = true;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            finally
            {
                dying.Remove(obj);
            }
        }

        static void Gather(GameObject go, List<Component> dead)
        {
            dead.AddRange(go.components);
            foreach (Transform child in go.transform.children)
            {
                Gather(child.gameObject, dead);
            }
        }
    }

    // Engine messages: a method found by name (public or private, on the script type or its bases).
    static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name) => cache.GetOrAdd((type, name), key =>
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        });

        // Exceptions are logged and the loop goes on; a returned IEnumerator runs as a coroutine.
        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null)
            {
                return;
            }
            Type[] ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].IsValueType ? Activator.CreateInstance(ps[0]) : null) };
            using (EngineLoop.Enter())
            {
                try
                {
                    // Any message method that returns an IEnumerator is started as a coroutine
                    // here, Update and LateUpdate included. In Unity only some messages, such as
                    // Start, can be coroutines.
                    if (m.Invoke(mb, args) is IEnumerator routine && !mb.destroyed)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
                catch (Exception e) when (e is TargetInvocationException || e is ArgumentException)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }

    // async/await continuations posted here run in the loop, pumped once per frame.
    sealed class LoopContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        /// <summary>
        /// Send runs the callback at once on whatever thread calls it. Unity's context, when Send
        /// is called from another thread, queues the callback for the main thread and blocks until
        /// it has run.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        // Only what was queued before the pump began, so a loop of Task.Yield cannot stall the frame.
        internal void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time, which is already advanced past the
        /// fixed step being run. Unity differs: read from FixedUpdate, Time.time returns
        /// Time.fixedTime.
        /// </summary>
        public static float time => (float)EngineLoop.time;
        // Inside FixedUpdate this is the fixed step, as in the engine.
        public static float deltaTime => EngineLoop.inFixed ? fixedDeltaTime : EngineLoop.FrameTime;
        /// <summary>
        /// Every frame here lasts exactly 1/60 s of simulated time and there is no time scale, so
        /// outside FixedUpdate deltaTime and unscaledDeltaTime always match. In Unity both follow
        /// the measured frame time, and deltaTime is scaled by Time.timeScale.
        /// </summary>
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => EngineLoop.frameCount;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        int readyFrame;
        double readyTime;
        Func<bool> waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => EngineLoop.frameCount >= readyFrame && EngineLoop.time + 1e-6 >= readyTime && (waitFor == null || waitFor());

        // Runs to the next yield: null waits a frame, nested IEnumerators run inside, WaitForSeconds uses Time.time.
        internal void Step()
        {
            using (EngineLoop.Enter())
            {
                while (!done)
                {
                    IEnumerator top = stack.Count > 0 ? stack.Peek() : null;
                    bool moved = false;
                    try
                    {
                        moved = top != null && top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        top = null;
                    }
                    if (top == null)
                    {
                        done = true;
                    }
                    else if (!moved)
                    {
                        stack.Pop();
                    }
                    else if (top.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                    }
                    else
                    {
                        object y = top.Current;
                        endOfFrame = y is WaitForEndOfFrame;
                        readyFrame = endOfFrame && EngineLoop.inFrame ? EngineLoop.frameCount : EngineLoop.frameCount + 1;
                        readyTime = y is WaitForSeconds w ? EngineLoop.time + w.seconds : 0;
                        Coroutine other = y as Coroutine;
                        AsyncOperation op = y as AsyncOperation;
                        waitFor = other != null ? () => other.done : op != null ? () => op.isDone : (Func<bool>)null;
                        return;
                    }
                }
            }
        }
    }
}
