/*
 * A write-only Json.NET converter that accepts every type and writes a value's ToString() text as
 * JSON tokens, so a string that holds JSON is embedded as structure rather than quoted; reading
 * throws.
 */
#region References

using System;
using System.IO;
using Newtonsoft.Json;

#endregion

namespace Scope.MLog.Installer.Forms.Utility
{
    public sealed class JsonPropertyConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer)
        {
            // The text has to parse as JSON; for example, text {"a":1} is written as a nested
            // object rather than as a quoted string.
            var jsonTextReader = new JsonTextReader(new StringReader(value.ToString()));
            writer.WriteToken(jsonTextReader);
        }
    }
}
