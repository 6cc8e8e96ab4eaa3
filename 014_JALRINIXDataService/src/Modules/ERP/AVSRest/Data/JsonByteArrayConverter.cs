using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JALRINIX.DataService.Modules.ERP.AVSRest.Data
{
    /// <summary>
    /// Byte arrays as JSON arrays of numbers, as AVS sends them; a Base64 string is read as well.
    /// </summary>
    public class JsonByteArrayConverter : JsonConverter<byte[]>
    {
        public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                return Convert.FromBase64String(reader.GetString());
            }
            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException($"Byte-Array erwartet, gefunden {reader.TokenType}.");
            }

            var bytes = new List<byte>();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                bytes.Add(reader.GetByte());
            }
            return bytes.ToArray();
        }

        public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var b in value)
            {
                writer.WriteNumberValue(b);
            }
            writer.WriteEndArray();
        }
    }
}
