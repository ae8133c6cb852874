/*
 * Fakes any interface T on DispatchProxy. Create builds the proxy and fills Values keyed by
 * property name. Every later call on the interface goes through Invoke, which records it in Calls
 * and answers from Values, with a completed Task, or with a default. Of casts a proxy back to its
 * Fake so a test can read Calls or change Values after creation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace DradeTra.Tests.Ble
{
    /// <summary>
    /// Interface fake: property getters return the given values, every call is recorded.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static T Create(params (string Name, object Value)[] values)
        {
            // The generated proxy class derives from Fake<T> and implements T, so the cast through
            // object reaches Values.
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            foreach (var (name, value) in values)
            {
                ((Fake<T>)(object)proxy).Values[name] = value;
            }
            return proxy;
        }

        public static Fake<T> Of(T proxy) => (Fake<T>)(object)proxy;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            // Stripping "get_" lets the key "Uuid" answer the getter get_Uuid; a stored null is
            // returned as null rather than falling through.
            if (Values.TryGetValue(method.Name.Replace("get_", ""), out var value))
            {
                return value;
            }
            // Only the non-generic Task is special-cased; a Task<T> return is a reference type and
            // reaches the last line, which yields null.
            if (method.ReturnType == typeof(Task))
            {
                return Task.CompletedTask;
            }
            // Value-type returns get their default, for example false, 0 or the first-zero enum
            // value; void and reference types get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
