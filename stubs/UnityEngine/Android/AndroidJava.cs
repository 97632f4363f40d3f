// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI): static calls go to Java-side stand-ins registered by class name.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	// The Java side of one Java class: its static methods (instance calls and static fields get default values).
	public interface IJavaClassStandIn
	{
		object CallStatic(string method, object[] args);   // null for void
	}

	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		static readonly Dictionary<string, IJavaClassStandIn> standIns = new Dictionary<string, IJavaClassStandIn>();
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className ?? ""; }

		public static void RegisterStandIn(string className, IJavaClassStandIn standIn) { lock (standIns) standIns[className] = standIn; }

		// What the Java side's UnityPlayer.UnitySendMessage does: the message reaches the named object on the next frame.
		public static void UnitySendMessage(string objectName, string methodName, string message) => Engine.Post(() =>
		{
			GameObject g = GameObject.Find(objectName);
			if (g == null) Debug.LogError("UnitySendMessage: object " + objectName + " not found");
			else g.SendMessage(methodName, message);
		});

		IJavaClassStandIn StandIn { get { lock (standIns) return standIns.TryGetValue(className, out var s) ? s : null; } }

		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(s => null);
		public void CallStatic(string methodName, params object[] args) => StandIn?.CallStatic(methodName, args);
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(s => s.CallStatic(methodName, args));
		public FieldType GetStatic<FieldType>(string fieldName) => Result<FieldType>(s => null);
		public void Dispose() { }

		// A class with no stand-in answers default values (a blank object where an object is asked for).
		T Result<T>(Func<IJavaClassStandIn, object> call)
		{
			IJavaClassStandIn s = StandIn;
			if (s == null) return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;
			object r = call(s);
			if (r == null) return default;
			if (r is T t) return t;
			if (typeof(T) == typeof(string)) return (T)(object)Convert.ToString(r, CultureInfo.InvariantCulture);
			return (T)Convert.ChangeType(r, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() => 0;
		public static int PushLocalFrame(int capacity) => 0;
		public static IntPtr PopLocalFrame(IntPtr ptr) => IntPtr.Zero;
	}
}
