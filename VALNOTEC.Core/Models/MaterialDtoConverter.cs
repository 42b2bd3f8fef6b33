using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// Reads a material as the subtype its Type names, so a case detail from the server keeps each
    /// material's own fields (the JSON carries no other type mark). Writing is left to Json.NET.
    /// </summary>
    public class MaterialDtoConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(MaterialDto).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var json = JObject.Load(reader);
            var material = objectType != typeof(MaterialDto) ? (MaterialDto)Activator.CreateInstance(objectType) : (json.GetValue("Type", StringComparison.OrdinalIgnoreCase)?.ToObject<MaterialType>() ?? default) switch
            {
                MaterialType.HikRealplay or MaterialType.HikPlayback => new HikMaterial(),
                MaterialType.LocalVideo or MaterialType.离线回放 or MaterialType.VideoBack => new VideoBackPlayMaterial(),
                MaterialType.Text or MaterialType.TextMaterial => new TextMaterial(),
                MaterialType.Mosaic => new MosaicMaterial(),
                _ => new FileMaterial()
            };
            serializer.Populate(json.CreateReader(), material);
            return material;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
