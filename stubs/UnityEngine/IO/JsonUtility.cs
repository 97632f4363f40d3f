// Stand-in for Unity's JsonUtility: Unity's field rules (public or [SerializeField], no properties, [Serializable] nested classes) on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class UnityFieldsResolver : DefaultContractResolver
		{
			/// <summary>
			/// Fields whose type is a UnityEngine.Object, or an array or List of one, are left out,
			/// whereas Unity's JsonUtility writes such references as instance IDs.
			/// </summary>
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
				Cloner.SerializedFields(objectType).Where(f => !RefersToObjects(f.FieldType)).Cast<MemberInfo>().ToList();

			static bool RefersToObjects(Type t) => typeof(Object).IsAssignableFrom(t) || t.IsArray && RefersToObjects(t.GetElementType())
				|| t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && RefersToObjects(t.GetGenericArguments()[0]);

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}

			// Dictionaries and other collections that Unity cannot serialize are written as plain objects (their fields).
			protected override JsonContract CreateContract(Type objectType)
			{
				if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray
					|| objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>) || Nullable.GetUnderlyingType(objectType) != null)
					return base.CreateContract(objectType);
				JsonObjectContract c = CreateObjectContract(objectType);
				if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					c.DefaultCreatorNonPublic = false;
				}
				return c;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
		public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
	}
}
