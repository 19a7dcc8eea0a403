// Stand-in for the game toolkit's JSON serializer: converts objects to and from JSON text with Newtonsoft.Json.
using Newtonsoft.Json;

namespace Fennelia.Utilities
{
    public interface IJsonSerializer
    {
        string ToJson(object value);

        T FromJson<T>(string json);
    }

    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            // A read gives back what was written: lists a class fills when made are replaced, not added to.
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }
    }
}
