/*
 * Shared base for windows and their list items. ViewBehaviour finds child controls by transform
 * path and shows or hides groups of objects. BaseWindow adds shortcuts into the window registry
 * and the timer tasks, and ChildBaseWindow keeps the item's index plus selection hooks. For a
 * window, ViewFrameComponent.Register calls ViewStartInit once and each later show calls Init, so
 * bindings and listeners exist before the first Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DltFramework
{
    /// <summary>
    /// 界面与子项共用：控件绑定与显示
    /// </summary>
    public abstract class ViewBehaviour : MonoBehaviour
    {
        public abstract void Init();

        protected abstract void InitView();

        protected abstract void InitListener();

        /// <summary>
        /// InitView runs before InitListener because listeners attach to the controls InitView
        /// binds; swapping them would leave those fields null.
        /// </summary>
        public void ViewStartInit()
        {
            InitView();
            InitListener();
        }

        /// <summary>
        /// The path works as in Transform.Find, relative to this object with slashes for nested
        /// children. GameObject is special-cased because it is not a component; any other T comes
        /// from GetComponent. A missing child logs an error and leaves the field as it was.
        /// </summary>
        protected void BindUi<T>(ref T component, string path)
        {
            var child = transform.Find(path);
            if (child == null)
            {
                Debug.LogError(name + " 未找到控件：" + path);
                return;
            }
            component = typeof(T) == typeof(GameObject) ? (T)(object)child.gameObject : child.GetComponent<T>();
            if (component == null)
            {
                Debug.LogError(name + " 控件缺少组件：" + path + " " + typeof(T).Name);
            }
        }

        /// <summary>
        /// Fills the list from the direct children of the object at path, in hierarchy order, so
        /// three children give three entries. The list is always new and stays empty when the group
        /// is missing.
        /// </summary>
        protected void BindUi<T>(ref List<T> components, string path)
        {
            GameObject group = null;
            BindUi(ref group, path);
            components = new List<T>();
            for (int i = 0; group != null && i < group.transform.childCount; i++)
            {
                components.Add(group.transform.GetChild(i).GetComponent<T>());
            }
        }

        /// <summary>
        /// A null entry throws, leaving the later entries unchanged.
        /// </summary>
        protected void DisPlayObj(bool isDisplay, params GameObject[] objects)
        {
            foreach (var obj in objects)
            {
                obj.SetActive(isDisplay);
            }
        }

        protected void DisPlayObj(bool isDisplay, params Component[] components)
        {
            foreach (var component in components)
            {
                component.gameObject.SetActive(isDisplay);
            }
        }
    }

    public abstract class BaseWindow : ViewBehaviour
    {
        /// <summary>
        /// HideView calls this while the window is still active, just before deactivating it.
        /// </summary>
        public virtual void OnViewHide()
        {
        }

        /// <summary>
        /// These shortcuts use the singletons FrameworkRoot.Start assigns, so they throw
        /// NullReferenceException if called before that.
        /// </summary>
        protected void ShowView(Type type) => ViewFrameComponent.Instance.ShowView(type);

        protected void HideView(Type type) => ViewFrameComponent.Instance.HideView(type);

        /// <summary>
        /// GetType() gives the concrete window type, which is the same key Register stored.
        /// </summary>
        protected void HideThisView() => HideView(GetType());

        protected bool GetViewState(Type type) => ViewFrameComponent.Instance.GetViewState(type);

        /// <summary>
        /// A task with the same name is replaced.
        /// </summary>
        protected void AddTask(string taskName, float interval, int count, Action init, Action end, Action update) =>
            TaskFrameComponent.Instance.AddTask(taskName, interval, count, init, end, update);

        protected void DeleteTimeTask(string taskName) => TaskFrameComponent.Instance.DeleteTask(taskName);
    }

    public abstract class ChildBaseWindow : ViewBehaviour
    {
        public int itemIndex;

        public virtual void InitData(int itemIndexValue)
        {
            itemIndex = itemIndexValue;
        }

        public virtual void InitData(int itemIndexValue, string content)
        {
            itemIndex = itemIndexValue;
        }

        public virtual void OnSelect()
        {
        }

        public virtual void OnUnSelect()
        {
        }
    }
}
