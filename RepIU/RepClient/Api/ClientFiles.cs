using System;
using System.IO;
using norroZo.Utilitaire;

namespace RepClient.Api
{
    // Fichiers servis par le service parent : paquet MEDIAGETPHOTO «no taille», réponse «type du contenu» puis, à la ligne,
    // le fichier en base64.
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
            // Splits at the first newline only. r[0] is the content type and r[1] is the rest. A
            // reply with no newline has no r[1] and throws.
            string[] r = _WebAPI.Query("MEDIAGETPHOTO", NoPhoto + " " + Taille).Split(new[] { '\n' }, 2);
            byte[] data = Convert.FromBase64String(r[1]);
            if (args?.XferInfo != null)
            {
                args.XferInfo.ContentType = r[0];
                args.XferInfo.ContentLength = data.Length;
            }
            // The stream is disposed once Callback returns, so Callback must read it before
            // returning.
            using (MemoryStream s = new MemoryStream(data))
                Callback(new Response { ResponseStream = s });
        }
    }
}
