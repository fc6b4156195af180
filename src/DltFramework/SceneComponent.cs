/*
 * Base for scene-level controllers. FrameworkRoot registers each one and calls StartComponent once
 * after all are registered. Subclasses use the helpers here to show and hide windows by type, find
 * named entities and schedule timer tasks.
 */
using System;
using UnityEngine;

namespace DltFramework
{
    /// <summary>
    /// 场景组件：实体、界面与计时任务的入口
    /// </summary>
    public abstract class SceneComponent : MonoBehaviour
    {
        public abstract void StartComponent();

        public abstract void EndComponent();

        protected void ShowView(Type type) => ViewFrameComponent.Instance.ShowView(type);

        protected void HideView(Type type) => ViewFrameComponent.Instance.HideView(type);

        /// <summary>
        /// Gives null when no entity has that name.
        /// </summary>
        protected GameObject GetEntity(string entityName) => EntityItem.Find(entityName)?.gameObject;

        protected T GetEntity<T>(string entityName)
        {
            var entity = EntityItem.Find(entityName);
            // Gives default, null for reference types, when the entity is missing.
            return entity == null ? default : entity.GetComponent<T>();
        }

        protected void DisplayEntity(bool isDisplay, params string[] entityNames)
        {
            foreach (var entityName in entityNames)
            {
                // A missing name throws NullReferenceException here, and later names in the list
                // stay unchanged.
                GetEntity(entityName).SetActive(isDisplay);
            }
        }

        protected void AddTask(string taskName, float interval, int count, Action init, Action end, Action update) =>
            TaskFrameComponent.Instance.AddTask(taskName, interval, count, init, end, update);

        protected void DeleteTask(string taskName) => TaskFrameComponent.Instance.DeleteTask(taskName);
    }
}
