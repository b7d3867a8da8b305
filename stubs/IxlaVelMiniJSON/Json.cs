// Stand-in for the IxlaVelMiniJSON parser, which the library's maker kept under its own namespace
// and which no registry serves. It holds only the member that ServiceResult calls and hands the
// parsing on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace IxlaVelMiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Parses a JSON text: an object becomes Dictionary&lt;string, object&gt;, an array List&lt;object&gt;,
        /// a whole number long, another number double, true/false bool, a string string and null null.
        /// </summary>
        public static object Deserialize(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return ToObject(document.RootElement);
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = ToObject(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
