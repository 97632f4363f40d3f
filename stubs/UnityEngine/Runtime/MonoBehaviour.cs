// Stand-in for Unity's MonoBehaviour, coroutines, yield instructions, Invoke and the messages sent by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		// What the coroutine waits for: resume frame, time, end of frame, or an object to finish.
		internal int readyFrame;
		internal float readyTime;
		internal bool endOfFrame;
		internal object waitFor;
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> running = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value != null ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return Engine.StartCoroutine(this, routine);
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in running) c.done = true;
			running.Clear();
		}

		public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, time = Time.time + time, repeat = -1 });
		public void InvokeRepeating(string methodName, float time, float repeatRate) =>
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, time = Time.time + time, repeat = repeatRate });
		public void CancelInvoke() => Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName);
		public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => ReferenceEquals(i.owner, this) && i.method == methodName);
	}

	// Finds and calls the methods Unity calls by name: public or private, declared on the class or a base class.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] All(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var ms)) return ms;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
						&& !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			return cache[(type, name)] = list.ToArray();
		}

		// The method taking `args` parameters, else the other arity (a 1-parameter method gets a default value).
		internal static MethodInfo Find(Type type, string name, int args)
		{
			MethodInfo[] ms = All(type, name);
			foreach (MethodInfo m in ms) if (m.GetParameters().Length == args) return m;
			// With no method of the asked arity, this falls back to the other one. A message sent
			// without a value then reaches a one-parameter method, and Invoke gives it a default
			// argument. Unity instead logs an error for that case and does not call the method.
			return ms.Length > 0 ? ms[0] : null;
		}

		internal static object Invoke(MonoBehaviour b, MethodInfo m, object arg)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] a = null;
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					if (arg != null && !pt.IsInstanceOfType(arg)) arg = Convert.ChangeType(arg, pt);
					a = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				return m.Invoke(b, a);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		// A Unity message: Start may return IEnumerator and then runs as a coroutine.
		internal static bool Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = Find(b.GetType(), name, hasArg ? 1 : 0);
			if (m == null) return false;
			object r = Invoke(b, m, arg);
			if (r is IEnumerator e && !b.destroyed) Engine.StartCoroutine(b, e);
			return true;
		}

		internal static bool Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			bool any = false;
			if (go == null) return false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed)
					any |= Call(b, name, arg, hasArg);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
			return any;
		}

		internal static bool Has(MonoBehaviour b, string name) => All(b.GetType(), name).Length > 0;
	}
}
