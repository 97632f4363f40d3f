/*
 * Adds coroutine-based scheduling to MonoBehaviour: run an action after some frames, repeat one
 * every interval, or call a method by name or a delegate with up to four arguments after a delay.
 * Each helper starts a coroutine on the given behaviour, so the work stops when that behaviour's
 * coroutines stop. Declared in the UnityEngine namespace, they are visible wherever that namespace
 * is imported.
 */
using System.Collections;
using System.Reflection;
using System;

namespace UnityEngine
{
    public static class ExtensionMethods
    {

        public static void InvokeAfterWaitFrame(this MonoBehaviour behaviour, Action action, int frameCount = 1)
        {
            if (behaviour != null)
            {
                behaviour.StartCoroutine(InvokeAfterWaitFrameCoroutine(action, frameCount));
            }
            else
            {
                // With no behaviour to run on, the action is dropped after logging.
                Debug.LogError("behaviour is null!!");
            }
        }

        static IEnumerator InvokeAfterWaitFrameCoroutine(Action action, int frameCount)
        {
            // The loop runs frameCount + 1 times, so the default of 1 waits for two ends of frame.
            for (int i = 0; i <= frameCount; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            action();
        }

        public static void InvokeRepeating(this MonoBehaviour behaviour, Action action, float time)
        {
            behaviour.StartCoroutine(InvokeRepeatingCoroutine(behaviour, action, time));
        }

        static IEnumerator InvokeRepeatingCoroutine(this MonoBehaviour behaviour, Action action, float time)
        {
            yield return new WaitForSeconds(time);
            action();
            // Each round starts a fresh coroutine for the next, so the repeat goes on until the
            // behaviour's coroutines are stopped or it is disabled or destroyed.
            behaviour.StartCoroutine(InvokeRepeatingCoroutine(behaviour, action, time));
        }

        /// <summary>
        /// Putting the float first keeps this apart from MonoBehaviour.Invoke(string, float).
        /// </summary>
        public static void Invoke(this MonoBehaviour behaviour, float delay, string method, params object[] options)
        {
            behaviour.StartCoroutine(_invoke(behaviour, method, delay, options));
        }

        static IEnumerator _invoke(this MonoBehaviour behaviour, string method, float delay, params object[] options)
        {
            yield return new WaitForSeconds(delay);
            Type instance = behaviour.GetType();

            // Public instance methods are tried first, then non-public ones; an overloaded name
            // makes GetMethod throw AmbiguousMatchException.
            MethodInfo mthd = instance.GetMethod(method, BindingFlags.Instance | BindingFlags.Public);

            if (mthd == null)
            {
                mthd = instance.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            }

            if (mthd == null)
            {
                // Thrown inside the coroutine after the delay, not at the call site.
                throw new Exception("Method " + method + " not found!");
            }
            // options must match the method's parameters in count and type or MethodInfo.Invoke
            // throws.
            mthd.Invoke(behaviour, options);
        }

        public static void Invoke(this MonoBehaviour behaviour, float delay, Action method)
        {
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay));
        }

        static IEnumerator _invokeAction(this MonoBehaviour behaviour, Action method, float delay)
        {
            yield return new WaitForSeconds(delay);
            method();
        }

        public static void Invoke<T>(this MonoBehaviour behaviour, float delay, Action<T> method, T param)
        {
            // Arguments are boxed into an object array and passed through DynamicInvoke, so the
            // typed overloads are still late-bound; an exception inside the method arrives wrapped
            // in TargetInvocationException.
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, new object[] { param }));
        }

        static IEnumerator _invokeAction<T>(this MonoBehaviour behaviour, Action<T> method, float delay, params object[] options)
        {
            yield return new WaitForSeconds(delay);
            method.DynamicInvoke(options);
        }

        public static void Invoke<T1, T2>(this MonoBehaviour behaviour, float delay, Action<T1, T2> method, T1 param1, T2 param2)
        {
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, new object[] { param1, param2 }));
        }

        static IEnumerator _invokeAction<T1, T2>(this MonoBehaviour behaviour, Action<T1, T2> method, float delay, params object[] options)
        {
            yield return new WaitForSeconds(delay);
            method.DynamicInvoke(options);
        }

        public static void Invoke<T1, T2, T3>(this MonoBehaviour behaviour, float delay, Action<T1, T2, T3> method, T1 param1, T2 param2, T3 param3)
        {
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, new object[] { param1, param2, param3 }));
        }

        static IEnumerator _invokeAction<T1, T2, T3>(this MonoBehaviour behaviour, Action<T1, T2, T3> method, float delay, params object[] options)
        {
            yield return new WaitForSeconds(delay);
            method.DynamicInvoke(options);
        }

        public static void Invoke<T1, T2, T3, T4>(this MonoBehaviour behaviour, float delay, Action<T1, T2, T3, T4> method, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, new object[] { param1, param2, param3, param4 }));
        }

        static IEnumerator _invokeAction<T1, T2, T3, T4>(this MonoBehaviour behaviour, Action<T1, T2, T3, T4> method, float delay, params object[] options)
        {
            yield return new WaitForSeconds(delay);
            method.DynamicInvoke(options);
        }
    }
}
