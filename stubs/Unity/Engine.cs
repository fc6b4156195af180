// Stand-in for Unity's player loop: the loaded scene, simulated time in fixed frames, Start/Update,
// coroutines, tweens and awaited delays. Every continuation runs on the loop's own thread, in frame order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances time by exactly this step, whereas Unity's frame time varies.
        /// </summary>
        public const float FrameStep = 0.02f;
        public static readonly List<GameObject> Roots = new List<GameObject>();
        public static TextWriter Out = Console.Out;
        public static bool QuitRequested;
        public static int frameCount;
        public static double time => frameCount * (double)FrameStep;

        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Action> _tweens = new List<Action>();
        static readonly List<(double time, int frame, TaskCompletionSource<bool> done)> _waits = new List<(double, int, TaskCompletionSource<bool>)>();
        static readonly LoopContext _context = new LoopContext();

        public static void Reset()
        {
            Roots.Clear();
            _coroutines.Clear();
            _tweens.Clear();
            _waits.Clear();
            _context.queue.Clear();
            frameCount = 0;
            QuitRequested = false;
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public static void Print(string line) => Out.WriteLine(line);

        public static IEnumerable<GameObject> AllObjects() => Roots.ToList().SelectMany(Descendants);

        static IEnumerable<GameObject> Descendants(GameObject go) =>
            new[] { go }.Concat(go.transform.children.ToList().SelectMany(c => Descendants(c.gameObject)));

        public static void RunFor(double seconds)
        {
            var end = time + seconds - 1e-6;
            while (time < end && !QuitRequested)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            frameCount++;
            var behaviours = AllObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                // Only Start and Update are called, and only if they take no parameters. Unity
                // also calls Awake, OnEnable, LateUpdate and others, and it runs an IEnumerator
                // Start as a coroutine. Here that enumerator is discarded, so none of its body
                // runs.
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (var coroutine in _coroutines.ToList())
            {
                if (time + 1e-6 >= coroutine.resumeAt)
                {
                    Safely(() => Advance(coroutine));
                }
            }
            foreach (var tween in _tweens.ToList())
            {
                Safely(tween);
            }
            foreach (var wait in _waits.ToList())
            {
                if (time + 1e-6 >= wait.time && frameCount >= wait.frame)
                {
                    _waits.Remove(wait);
                    Safely(() => wait.done.SetResult(true));
                }
            }
            while (_context.queue.Count > 0)
            {
                var (callback, state) = _context.queue.Dequeue();
                Safely(() => callback(state));
            }
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            var info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (info != null)
            {
                Safely(() => info.Invoke(behaviour, null));
            }
        }

        public static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Print("[exception] " + inner.GetType().Name + ": " + inner.Message + Environment.NewLine + inner.StackTrace);
            }
        }

        internal static void StartCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
            Advance(coroutine);
        }

        static void Advance(Coroutine coroutine)
        {
            if (coroutine.stopped || !coroutine.routine.MoveNext())
            {
                _coroutines.Remove(coroutine);
                return;
            }
            // Any yielded value other than WaitForSeconds resumes on the next frame, whereas Unity
            // waits for a nested coroutine or condition to finish.
            var wait = coroutine.routine.Current as WaitForSeconds;
            coroutine.resumeAt = time + (wait != null ? wait.seconds : FrameStep / 2);
        }

        internal static void StopCoroutinesOfInactive() =>
            _coroutines.RemoveAll(c => !c.owner.gameObject.activeInHierarchy);

        public static void AddTween(Transform target, Vector3 end, float duration)
        {
            var start = target.localPosition;
            var startTime = time;
            Action step = null;
            step = () =>
            {
                var t = duration <= 0 ? 1 : (float)((time - startTime) / duration);
                target.localPosition = Vector3.Lerp(start, end, t);
                if (t >= 1)
                {
                    _tweens.Remove(step);
                }
            };
            _tweens.Add(step);
        }

        public static Task WaitFor(double seconds, int frames)
        {
            var done = new TaskCompletionSource<bool>();
            _waits.Add((time + seconds, frameCount + frames, done));
            return done.Task;
        }

        sealed class LoopContext : SynchronizationContext
        {
            internal readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((d, state));
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Engine.Roots.ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
