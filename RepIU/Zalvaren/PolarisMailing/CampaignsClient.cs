/*
 * Sends a campaign to the campaigns API as JSON and raises an error when the server refuses it.
 * CampaignsClient uses the HttpClient it is given, does not dispose it, and builds each URI from
 * the shared BaseUrl.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalvaren.PolarisMailing
{
    // Campagne (SMS, mail...) à créer sur l'API des campagnes.
    public class CampaignModification
    {
        public string AccountCode;
        /// <summary>
        /// The campaign type is sent as its enum name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public JobTypes CampaignType;
        public bool IsAdvertising;
        public string Name;
        public string Message;
        public string Title;
        public string Recipients;       // CSV : en-tête "number" puis un numéro par ligne
    }

    // Client de l'API des campagnes : POST {BaseUrl}campaigns?start=true|false, corps JSON.
    public class CampaignsClient
    {
        /// <summary>
        /// Shared by every client; it needs a trailing slash, or the relative path replaces its
        /// last segment.
        /// </summary>
        public static string BaseUrl = "http://127.0.0.1:8092/";

        private readonly HttpClient _Http;

        public CampaignsClient(HttpClient Http)
        {
            _Http = Http;
        }

        public async Task PostCampaignAsync(CampaignModification Campaign, bool Start)
        {
            StringContent corps = new StringContent(JsonConvert.SerializeObject(Campaign), Encoding.UTF8, "application/json");
            Uri uri = new Uri(new Uri(BaseUrl), "campaigns?start=" + (Start ? "true" : "false"));
            using (HttpResponseMessage resp = await _Http.PostAsync(uri, corps).ConfigureAwait(false))
            {
                // A failure becomes an HttpRequestException whose message is the status code
                // followed by the response body.
                if (!resp.IsSuccessStatusCode)
                    throw new HttpRequestException((int)resp.StatusCode + " " + await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
