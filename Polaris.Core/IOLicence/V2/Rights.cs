using Newtonsoft.Json;

namespace IOLicence.V2
{
    // Droits propres à un accès applicatif, stockés en JSON (app_access.rights).
    public class Rights
    {
        public CSTRights Masque;

        public static Rights FromJSON(string Json)
        {
            return string.IsNullOrEmpty(Json) ? null : JsonConvert.DeserializeObject<Rights>(Json);
        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
