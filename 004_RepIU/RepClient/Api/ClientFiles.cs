using System;
using System.IO;
using System.Net;
using norroZo.Utilitaire;

namespace RepClient.Api
{
    // Fichiers servis par l'API HTTP du service parent : GET /api/media/photo/{no}?size={PhotoSize}.
    public class ClientFiles
    {
        public class Response
        {
            public Stream ResponseStream;
        }

        private readonly WebAPI _WebAPI;

        public ClientFiles(WebAPI WebAPI)
        {
            _WebAPI = WebAPI;
        }

        public void MediaGetPhoto(Action<Response> Callback, long NoPhoto, PhotoSize Taille, RestJsonApiArgs args = null)
        {
            Uri uri = new Uri(_WebAPI.BaseUri, "api/media/photo/" + NoPhoto + "?size=" + Taille);
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)WebRequest.Create(uri).GetResponse())
                using (Stream s = resp.GetResponseStream())
                {
                    if (args?.XferInfo != null)
                    {
                        args.XferInfo.ContentType = resp.ContentType;
                        args.XferInfo.ContentLength = resp.ContentLength;
                    }
                    Callback(new Response { ResponseStream = s });
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                string msg = ex.Message;
                if (resp != null)
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                        msg = sr.ReadToEnd();
                throw new ApiException(resp != null ? (int)resp.StatusCode : 0, msg, ex);
            }
        }
    }
}
