using System;
using System.IO;
using System.Net.Sockets;
using NetworkLayer.Comm;

namespace RepClient.Api
{
    // Point d'accès à l'API d'un service de réplication : ses paquets (VNWPacket) sur son port d'écoute.
    public class WebAPI
    {
        public readonly string Host;
        public readonly int Port;

        public WebAPI(string Host, int Port)
        {
            this.Host = string.IsNullOrEmpty(Host) ? "localhost" : Host;
            this.Port = Port;
        }

        // Envoie la requête et rend les données de la réponse 250 ; un refus ou un service injoignable lève ApiException.
        public string Query(string Commande, string Data)
        {
            RepMessage m;
            try
            {
                using (RepStream s = new RepStream(Host, Port))
                    m = s.Send(null, VNWPacket.BuildQuery(Commande, Data));
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                throw new ApiException(0, ex.Message, ex);
            }
            if (m.AnswerCode != RepMessage.CodeRéponse.TraitementOk)
                throw new ApiException((int)m.AnswerCode, m.StrErr);
            return m.StrErr;
        }
    }
}
