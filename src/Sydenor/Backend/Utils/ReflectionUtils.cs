/*
 * Reaches instance members by name through reflection, including non-public ones. When no member
 * is found, it throws ArgumentException naming the type and member.
 */
using System;
using System.Reflection;

namespace Sydenor.Backend.Utils {
    public static class ReflectionUtils {
        public static object InvokeMethod(object o, string methodName, params object[] parameters) {
            const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            // The lookup uses the object's runtime type, so these flags do not find private
            // members declared on base classes, and an overloaded name makes GetMethod throw
            // AmbiguousMatchException.
            MethodInfo methodInfo = o.GetType().GetMethod(methodName, bindingFlags);
            if (methodInfo == null) {
                throw new ArgumentException($"No method {o.GetType()}.{methodName}");
            }

            // Exceptions thrown by the invoked method arrive wrapped in TargetInvocationException.
            return methodInfo.Invoke(o, parameters);
        }

        public static void SetField(object o, string fieldName, object parameter) {
            const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo fieldInfo = o.GetType().GetField(fieldName, bindingFlags);
            if (fieldInfo == null) {
                throw new ArgumentException($"No field {o.GetType()}.{fieldName}");
            }

            fieldInfo.SetValue(o, parameter);
        }
    }
}
