using RepGestionSQL;

namespace LienSGBDM
{
    // Liens du poste client : le pool de connexions à la base et le service de réplication (RepDaemon).
    public static partial class SGBDM
    {
        public static readonly SqlConnectionsPool ListeConnexions = new SqlConnectionsPool();
        public static Replicateur Replicateur = new Replicateur("127.0.0.1", new RepClient.RepConfig().ListenPort);
        // Licence du poste : vide sans fichier de licence (aucun droit, aucun magasin).
        public static IOLicence.IOLicence Licence = new IOLicence.IOLicence();
        public static string NoMagasin = "";
    }
}
