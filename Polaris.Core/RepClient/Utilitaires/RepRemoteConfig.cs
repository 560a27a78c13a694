using RepCommon.Constantes;
using TemplateObjet;

namespace RepClient.Utilitaires
{
    // Configuration d'un réplicateur (colonne rep_replicateur.repconf, XML) : magasin, filtrage, passerelle mail.
    public class RepRemoteConfig : SerializableXml<RepRemoteConfig>
    {
        public string NoMagasin = "";
        public JobTypes JobType = JobTypes.Standard;
        public bool RepFiltreMagasin;
        public string SmtpHost = "127.0.0.1";
        public int SmtpPort = 25;
        public bool SmtpSSL;
        public string SmtpUser = "";
        public string SmtpPassword = "";
    }
}
