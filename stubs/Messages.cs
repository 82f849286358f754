// Stand-in for the Unity engine (no rendering): Messages, calling script methods by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds and calls methods by name (private ones and those of base classes included), as
    /// Unity sends its messages. An exception thrown by the called method is logged and swallowed,
    /// as Unity does, so the loop goes on.
    /// </summary>
    internal static class Messages
    {
        private const BindingFlags DeclaredInstance =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<(Type, string), MethodInfo> noArgument = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<(Type, string, Type), MethodInfo> oneArgument = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The parameterless method name of type (most derived first), or null.</summary>
        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo method;
            if (noArgument.TryGetValue((type, name), out method))
                return method;

            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                method = t.GetMethod(name, DeclaredInstance, null, Type.EmptyTypes, null);
                if (method != null)
                    break;
            }
            noArgument[(type, name)] = method;
            return method;
        }

        /// <summary>Calls target.name() if it exists; false when there is no such method.</summary>
        internal static bool Call(object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
                return false;
            Invoke(method, target, null);
            return true;
        }

        /// <summary>Calls target.name(arg) if a one-parameter method accepting arg exists.</summary>
        internal static void Send(object target, string name, object arg)
        {
            Type type = target.GetType();
            Type argType = arg == null ? typeof(object) : arg.GetType();
            MethodInfo method;
            if (!oneArgument.TryGetValue((type, name, argType), out method))
            {
                for (Type t = type; t != null && t != typeof(Object) && method == null; t = t.BaseType)
                {
                    MethodInfo[] candidates = t.GetMethods(DeclaredInstance);
                    for (int i = 0; i < candidates.Length; i++)
                    {
                        ParameterInfo[] parameters = candidates[i].GetParameters();
                        if (candidates[i].Name == name && parameters.Length == 1 &&
                            (arg == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsAssignableFrom(argType)))
                        {
                            method = candidates[i];
                            break;
                        }
                    }
                }
                oneArgument[(type, name, argType)] = method;
            }

            if (method != null)
                Invoke(method, target, new object[] { arg });
        }

        internal static void LogException(Exception e)
        {
            Debug.Write("[Exception] ", e.ToString());
        }

        private static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }
    }
}
