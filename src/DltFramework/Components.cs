/*
 * Small shared helpers: a marker that lets scene components find objects by name, two empty marker
 * components, a Newtonsoft JSON wrapper and a cast extension.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace DltFramework
{
    /// <summary>
    /// 实体标记：场景组件按名称查找实体
    /// </summary>
    public class EntityItem : MonoBehaviour
    {
        /// <summary>
        /// Searches the whole active scene, inactive objects included, and returns the first exact
        /// name match or null. With duplicate names, the one met first wins.
        /// </summary>
        public static EntityItem Find(string entityName) =>
            DataFrameComponent.Hierarchy_GetAllObjectsInScene<EntityItem>().FirstOrDefault(entity => entity.name == entityName);
    }

    public class BaseWindowGenerateScripts : MonoBehaviour
    {
    }

    public class ChildBaseWindowGenerateScripts : MonoBehaviour
    {
    }

    public static class JsonUtil
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public static class ObjectExtension
    {
        /// <summary>
        /// A wrong type throws InvalidCastException instead of giving null as the as operator
        /// would.
        /// </summary>
        public static T As<T>(this object obj) where T : class => (T)obj;
    }
}
