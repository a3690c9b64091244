// Replacement of the JsonFx.Json library for this project: the members that src calls, handing on
// to Newtonsoft.Json. An object is written as its public read-write properties and all its instance
// fields, private ones and those of base classes too (the client messages keep their payload in
// private fields), except members marked [JsonIgnore] (or [NonSerialized]). Enums are written as
// their names and read from names or numbers. Reading accepts single-quoted JSON, ignores unknown
// members and leaves missing ones (and nulls) as the constructor set them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonFxSettings.Writing);
        }
    }

    public static class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonFxSettings.Reading);
        }
    }

    internal static class JsonFxSettings
    {
        private static readonly MemberResolver Resolver = new MemberResolver();

        internal static readonly JsonSerializerSettings Writing = new JsonSerializerSettings
        {
            ContractResolver = Resolver,
            Converters = { new StringEnumConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        internal static readonly JsonSerializerSettings Reading = new JsonSerializerSettings
        {
            ContractResolver = Resolver,
            Converters = { new StringEnumConverter() },
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
        };
    }

    /// <summary>
    /// Chooses the members of an object: public properties with a getter and a setter, and every
    /// instance field except compiler-made ones and delegates; [JsonIgnore] (and [NonSerialized] on
    /// a field) takes a member out.
    /// </summary>
    internal sealed class MemberResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0 && property.GetMethod != null && property.SetMethod != null
                    && !property.IsDefined(typeof(JsonIgnoreAttribute), true) && names.Add(property.Name))
                    members.Add(property);
            }
            for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(CompilerGeneratedAttribute), false) || field.Name.StartsWith("<")
                        || typeof(Delegate).IsAssignableFrom(field.FieldType) || field.IsDefined(typeof(JsonIgnoreAttribute), false))
                        continue;
                    if (names.Add(field.Name))
                        members.Add(field);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = member is FieldInfo field ? !field.IsInitOnly : true;
            return property;
        }
    }
}
