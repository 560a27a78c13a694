using System;

namespace RepClient.Api
{
    // Point d'accès à l'API HTTP d'un service de réplication (hôte et port d'écoute).
    public class WebAPI
    {
        public readonly string Host;
        public readonly int Port;

        public WebAPI(string Host, int Port)
        {
            this.Host = string.IsNullOrEmpty(Host) ? "localhost" : Host;
            this.Port = Port;
        }

        public Uri BaseUri
        {
            get { return new UriBuilder("http", Host, Port, "/").Uri; }
        }
    }
}
