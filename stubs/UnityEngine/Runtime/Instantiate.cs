// Stand-in for Unity's Object.Instantiate and its serializer rules: which fields a copy takes from the original.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// Unity's serialized fields: public (not readonly, not [NonSerialized]) or [SerializeField], of a serializable type;
		// declared on the class and its bases below the engine's own base classes.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
				&& t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
						list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.Namespace?.StartsWith("System") == true || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// An object outside any GameObject is copied with MemberwiseClone, so every field
				// is carried over, serialized or not, and reference fields stay shared; Unity's
				// Instantiate copies the object's serialized data instead.
				var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(src, map);
			foreach (var pair in map.ToList())
				if (pair.Key is Component c && !(c is Transform))
				{
					foreach (FieldInfo f in SerializedFields(c.GetType()))
						f.SetValue(pair.Value, CopyValue(f.GetValue(c), f.FieldType, map, 0));
					if (c is Behaviour b) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
				}
			root.name = src.name + "(Clone)";
			Transform rt = root.transform;
			if (pose != null) { rt.position = pose.Value.pos; rt.rotation = pose.Value.rot; }
			else if (parent == null || worldPositionStays) { rt.position = src.transform.position; rt.rotation = src.transform.rotation; }
			if (parent != null) rt.SetParent(parent, worldPositionStays || pose != null);
			Engine.Refresh(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
			g.activeSelfValue = src.activeSelf;
			map[src] = g;
			Transform st = src.transform, t = g.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.components)
				if (!(c is Transform) && !c.destroyed)
				{
					var copy = (Component)Activator.CreateInstance(c.GetType(), true);
					g.Attach(copy);
					map[c] = copy;
				}
			foreach (Transform child in st.children)
				if (!child.destroyed)
				{
					GameObject cc = CopyTree(child.gameObject, map);
					cc.transform.AttachTo(t);
				}
			return g;
		}

		static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case string _: return v;
				case Array a:
					Type et = a.GetType().GetElementType();
					Array na = Array.CreateInstance(et, a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, depth), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					Type lt = v.GetType().GetGenericArguments()[0];
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in l) nl.Add(CopyValue(e, lt, map, depth));
					return nl;
			}
			Type t = v.GetType();
			if (t.IsValueType || !IsSerializable(t) || depth > 7) return v;
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
			foreach (FieldInfo f in SerializedFields(t))
				f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
			return copy;
		}
	}
}
