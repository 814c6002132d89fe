/*
 * Read-only Newtonsoft converter that builds a T by parsing a JSON token's value a second time as
 * JSON text. It handles both plain and doubly encoded strings, and writing throws
 * NotSupportedException.
 */
using Newtonsoft.Json;

namespace Inventory.Core.Adapters;

internal class JsonStringToTypeConverter<T> : JsonConverter<T>
{
    public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // The token's raw value is taken as text and parsed again as JSON below.
        var str = reader.Value.ToString();
        if (str.StartsWith('"'))
        {
            // The string came as a Json encoded string not an actual object
            return JsonConvert.DeserializeObject<T>(JsonConvert.DeserializeObject<string>(str));
        }
        return JsonConvert.DeserializeObject<T>(str);
    }
}
