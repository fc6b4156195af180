/*
 * Lets code call methods on registered windows and scene components by name through C# dynamic.
 * Instance.someName yields a wrapper for that component. Calling a method on the wrapper searches
 * by reflection, on every call, for a method of that name marked [AddListenerEvent] whose
 * parameters fit the arguments, and invokes it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace DltFramework
{
    /// <summary>
    /// 标记可通过 ListenerFrameComponent 调用的方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AddListenerEventAttribute : Attribute
    {
    }

    /// <summary>
    /// 事件中心：每个场景组件与界面以类型名（首字母小写）注册，调用转发到其 [AddListenerEvent] 方法
    /// </summary>
    public class ListenerFrameComponent : DynamicObject
    {
        /// <summary>
        /// Typed dynamic so member access such as Instance.accountSelect binds at run time through
        /// TryGetMember.
        /// </summary>
        public static dynamic Instance;
        private readonly Dictionary<string, ListenerTarget> _targets = new Dictionary<string, ListenerTarget>();

        public void Register(MonoBehaviour component)
        {
            var typeName = component.GetType().Name;
            // A type named AccountSelect gets the key accountSelect. Equal type names from
            // different namespaces share a key, and the last one registered wins.
            _targets[char.ToLowerInvariant(typeName[0]) + typeName.Substring(1)] = new ListenerTarget(component);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // An unknown name returns false, which the C# runtime binder turns into a
            // RuntimeBinderException.
            var found = _targets.TryGetValue(binder.Name, out var target);
            result = target;
            return found;
        }

        private class ListenerTarget : DynamicObject
        {
            private readonly MonoBehaviour _component;

            public ListenerTarget(MonoBehaviour component) => _component = component;

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                // Looks at instance methods, public or not. Among overloads, the first in
                // reflection order whose parameters accept the arguments is used.
                var method = _component.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == binder.Name && m.IsDefined(typeof(AddListenerEventAttribute)))
                    .FirstOrDefault(m => Accepts(m.GetParameters(), args));
                result = null;
                if (method == null)
                {
                    return false;
                }
                try
                {
                    result = method.Invoke(_component, args);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the inner exception with its own stack trace, so callers see the
                    // method's exception rather than the reflection wrapper.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return true;
            }

            /// <summary>
            /// The argument count must match exactly, so optional parameters and params arrays
            /// never match with fewer arguments. For M(int, string), the args (3, null) fit, but
            /// (3L, "x") do not, because a boxed long is not an int and no numeric conversion is
            /// tried. Null fits only non-value types, so int? rejects it too.
            /// </summary>
            private static bool Accepts(ParameterInfo[] parameters, object[] args) =>
                parameters.Length == args.Length && parameters.Zip(args, (p, a) =>
                    a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(ok => ok);
        }
    }
}
