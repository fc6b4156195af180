/*
 * Holds the framework's managers, each reached through a static Instance that FrameworkRoot.Start
 * assigns. There is a window registry keyed by window type, a one-shot effect player looked up by
 * clip name, a list of named timer tasks, a quit hook, and scene-search and string helpers.
 * Windows are registered once and then shown and hidden through the registry. FrameworkRoot.Update
 * advances the tasks with each frame's delta time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DltFramework
{
    /// <summary>
    /// 界面管理：注册、显示、隐藏
    /// </summary>
    public class ViewFrameComponent
    {
        public static ViewFrameComponent Instance;
        /// <summary>
        /// One window per concrete type: registering a second window of the same type replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<Type, BaseWindow> _views = new Dictionary<Type, BaseWindow>();

        public void Register(BaseWindow view)
        {
            _views[view.GetType()] = view;
            view.ViewStartInit();
            // Windows start hidden. This deactivation skips OnViewHide, which only HideView calls.
            view.gameObject.SetActive(false);
        }

        /// <summary>
        /// An unregistered type throws KeyNotFoundException, so showing, hiding or querying it
        /// throws too.
        /// </summary>
        public BaseWindow GetView(Type type) => _views[type];

        public bool GetViewState(Type type) => GetView(type).gameObject.activeSelf;

        public void ShowView(Type type)
        {
            var view = GetView(type);
            // Showing a visible window returns early, so Init runs once for each change from
            // hidden to shown.
            if (view.gameObject.activeSelf)
            {
                return;
            }
            // Activating first means Init runs on an active window.
            view.gameObject.SetActive(true);
            view.Init();
        }

        public void HideView(Type type)
        {
            var view = GetView(type);
            if (!view.gameObject.activeSelf)
            {
                return;
            }
            view.OnViewHide();
            view.gameObject.SetActive(false);
        }
    }

    [Serializable]
    public class AudioInfo
    {
        public string audioName;
        public AudioClip audioClip;
    }

    [Serializable]
    public class AudioData
    {
        public List<AudioInfo> audioInfos;
    }

    /// <summary>
    /// 音频管理
    /// </summary>
    public class AudioFrameComponent
    {
        public static AudioFrameComponent Instance;
        public AudioData audioData;
        private readonly AudioSource _effectAudioSource;

        public AudioFrameComponent(AudioData audioData, AudioSource effectAudioSource)
        {
            this.audioData = audioData;
            _effectAudioSource = effectAudioSource;
        }

        public void PlayEffectAudio(AudioClip audioClip) => _effectAudioSource.PlayOneShot(audioClip);

        /// <summary>
        /// The first entry with that name wins. An unknown name passes a null clip on to
        /// PlayOneShot.
        /// </summary>
        public void PlayEffectAudio(string audioName) =>
            PlayEffectAudio(audioData.audioInfos.FirstOrDefault(info => info.audioName == audioName)?.audioClip);
    }

    /// <summary>
    /// 计时任务：按名称管理，init立即执行，每interval秒执行update，count次后执行end并移除，count为0时一直重复
    /// </summary>
    public class TaskFrameComponent
    {
        public static TaskFrameComponent Instance;
        private readonly Dictionary<string, TimeTask> _tasks = new Dictionary<string, TimeTask>();

        private class TimeTask
        {
            public float interval;
            public int count;
            public int updateCount;
            public float elapsed;
            public Action end;
            public Action update;
        }

        public void AddTask(string taskName, float interval, int count, Action init, Action end, Action update)
        {
            // A name already in use is replaced, which restarts its elapsed time and count. init
            // runs after the task is stored, so it may already delete or replace it.
            _tasks[taskName] = new TimeTask { interval = interval, count = count, end = end, update = update };
            init?.Invoke();
        }

        public void DeleteTask(string taskName) => _tasks.Remove(taskName);

        public void Update(float deltaTime)
        {
            // The loop iterates a snapshot because update and end callbacks may add or delete
            // tasks, which would break enumeration of the live dictionary.
            foreach (var pair in _tasks.ToList())
            {
                var task = pair.Value;
                task.elapsed += deltaTime;
                // The 0.0001 margin lets a sum that falls just short through float rounding still
                // fire. The lookup skips tasks that an earlier callback in this frame deleted or
                // replaced with a new one of the same name.
                if (task.elapsed + 0.0001f < task.interval || !_tasks.TryGetValue(pair.Key, out var current) || current != task)
                {
                    continue;
                }
                // Subtracting keeps the overshoot. With interval 0.5 and frames of 0.2, elapsed
                // goes 0.2, 0.4, 0.6, so update runs on the third frame and 0.1 carries over. At
                // most one update runs per frame, even if several intervals have passed.
                task.elapsed -= task.interval;
                task.update?.Invoke();
                // updateCount only advances when count > 0. The second lookup matters when update
                // deleted or replaced this task: end is then not run, and a new task under the
                // name is not removed.
                if (task.count > 0 && ++task.updateCount >= task.count && _tasks.TryGetValue(pair.Key, out current) && current == task)
                {
                    // Removing before end lets end add a task under the same name without it being
                    // removed here.
                    _tasks.Remove(pair.Key);
                    task.end?.Invoke();
                }
            }
        }
    }

    public class SceneLoadFrameComponent
    {
        public static SceneLoadFrameComponent Instance;

        public void SceneEsc() => Application.Quit();
    }

    public static class DataFrameComponent
    {
        /// <summary>
        /// Walks each root's whole subtree, inactive objects included, in root order and then depth
        /// first.
        /// </summary>
        public static List<T> Hierarchy_GetAllObjectsInScene<T>() =>
            SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<T>(true)).ToList();

        /// <summary>
        /// A null value appends nothing.
        /// </summary>
        public static string String_BuilderString(params string[] values)
        {
            var builder = new StringBuilder();
            foreach (var value in values)
            {
                builder.Append(value);
            }
            return builder.ToString();
        }
    }
}
