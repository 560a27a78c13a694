/*
 * Base for classes that name themselves as T and convert to and from JSON with Json.NET;
 * LoadFromJSON returns null for malformed JSON instead of throwing, and ToJSON serializes the
 * runtime object.
 */
using Newtonsoft.Json;

namespace TemplateObjet
{
    // Objet relu depuis du JSON ; null sur une entrée illisible.
    public class SerializableJSON<T> where T : SerializableJSON<T>
    {
        public static T LoadFromJSON(string Json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
