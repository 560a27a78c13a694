/*
 * WebClient that decodes text as UTF-8. Once SetCredentials is called, it adds a Basic
 * Authorization header up front to every request whose host matches the given one, ignoring case.
 * Requests to any other host get no header, so the credentials go only to that host.
 */
using System;
using System.Net;
using System.Text;

namespace NetworkLayer.Utilitaires
{
    // Client HTTP (WebClient) qui présente d'emblée l'authentification Basic à l'hôte désigné par SetCredentials.
    public class HttpClient : WebClient
    {
        private string _Host;
        private string _Authorization;

        public HttpClient()
        {
            Encoding = Encoding.UTF8;
        }

        public void SetCredentials(string Host, string User, string Password)
        {
            _Host = Host;
            _Authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (_Authorization != null && string.Equals(address.Host, _Host, StringComparison.OrdinalIgnoreCase))
                request.Headers[HttpRequestHeader.Authorization] = _Authorization;
            return request;
        }
    }
}
