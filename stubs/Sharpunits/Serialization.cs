// Stand-in for Sharpunits.Serialization (not served): JSON over Newtonsoft.Json, property names read case-insensitively.
using Newtonsoft.Json;

namespace Sharpunits.Serialization
{
    public static class Json
    {
        public static string Serialize<T>(T obj) => JsonConvert.SerializeObject(obj);
        public static T? Deserialize<T>(string? json) => json is null ? default : JsonConvert.DeserializeObject<T>(json);
    }
}
