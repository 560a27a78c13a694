using System.IO;
using RepClient.Utilitaires;
using TemplateObjet;

namespace RepClient
{
    // Réglages d'un service de réplication (fichier de réglages XML).
    public class RepConfig : SerializableXml<RepConfig>
    {
        public int ListenPort = 7200;
        public string ZonePath = Path.Combine(Path.GetTempPath(), "polaris-zone");
        public string TmpExePath = Path.Combine(Path.GetTempPath(), "polaris-tmpexe");
        public RepRemoteConfig RemoteConfiguration = new RepRemoteConfig();
        public string Proxy = "";                   // mandataire "hôte:port" des connexions sortantes, vide : direct
    }
}
