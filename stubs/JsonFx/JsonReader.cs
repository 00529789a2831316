// Replacement of the JsonFx JSON reader, handed on to Newtonsoft.Json.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    public class JsonDeserializationException : Exception
    {
        readonly int line;
        readonly int column;

        public JsonDeserializationException(string message, int line, int column) : base(message)
        {
            this.line = line;
            this.column = column;
        }

        public void GetLineAndColumn(string source, out int line, out int col)
        {
            // The source argument is ignored and Newtonsoft's reported position is returned;
            // JsonFx works it out from the exception's character index in source.
            line = this.line;
            col = column;
        }
    }

    public static class JsonReader
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new IgnoringResolver() };

        /// <summary>
        /// Members marked JsonIgnore are skipped and enums are read by name; a syntax error throws
        /// JsonDeserializationException with its line and column.
        /// </summary>
        public static T Deserialize<T>(string value)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(value, settings);
            }
            catch(JsonReaderException e)
            {
                throw new JsonDeserializationException(e.Message, e.LineNumber, e.LinePosition);
            }
            catch(JsonSerializationException e)
            {
                throw new JsonDeserializationException(e.Message, e.LineNumber, e.LinePosition);
            }
        }

        class IgnoringResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored |= member.IsDefined(typeof(JsonIgnoreAttribute));
                return property;
            }
        }
    }
}
