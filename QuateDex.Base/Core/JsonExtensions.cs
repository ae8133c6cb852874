using System.Text.Json;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// JSON text to objects through System.Text.Json.
    /// </summary>
    public static class JsonExtensions
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Deserializes the JSON text, matching property names in any letter case.
        /// </summary>
        public static T FromJson<T>(this string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
